using System;
using System.Data;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.DataAccess.DataSource;


namespace Sombrero.PlugIn.DataAccess.Standardization
{
	/// <summary>
	/// Base class for an IStandardizer.
	/// </summary>
	public abstract class StandardizerBase : IStandardizer, IConfigurable, IPlugIn {
		// the ApplicationContext instance
		private IApplicationContext context;
		// the associated DataSource
		private IDataSource dataSource;

		/// <summary>
		/// Standardizes the specified DataRow.
		/// </summary>
		public abstract double[] Standardize(DataRow dataRow);


		/// <summary>
		/// Starts the configuration process for this <c>IConfigurable</c>
		/// and returns a value indicating whether the user canceled the process or not.
		/// </summary>
		public abstract bool Configure();

		/// <summary>
		/// Gets the configuration properties of this <c>IStandardizer</c>.
		/// </summary>
		public abstract PropertyList GetConfiguration();

		/// <summary>
		/// Applies the configuration given by the <c>PropertyList</c>.
		/// </summary>
		public abstract bool ApplyConfiguration(PropertyList configuration);

		/// <summary>
		/// Gets a value indicating wether this <c>IStandardizer</c> is configurable
		/// or not.
		/// </summary>
		public abstract bool IsConfigurable {
			get;
		}

		/// <summary>
		/// Gets a value indicating wether this <c>IStandardizer</c> has been configured
		/// or not.
		/// </summary>
		public abstract bool IsConfigured {
			get;
		}

		/// <summary>
		/// Accesses the name of this <c>IPlugIn</c>.
		/// </summary>
		public abstract string Name {
			get;
		}

		/// <summary>
		/// Accesses the unique identifier of this <c>IPlugIn</c>.
		/// </summary>
		public abstract string Id {
			get;
		}

		/// <summary>
		/// Accesses the index of the name-column.
		/// If there is no column set this to -1.  
		/// </summary>
		public abstract int NameColumn {
			get;
		}

		/// <summary>
		/// Accesses the dimension of a standardized data pool entry.
		/// </summary>
		public abstract int OutputDim {
			get;
		}

		/// <summary>
		/// Accesses the standardized pool.
		/// </summary>
		public abstract DataTable StandardizedPool {
			get;
		}


		/// <summary>
		/// Constructs a Standardizer instance with the given ApplicationContext.
		/// </summary>
		public StandardizerBase(IApplicationContext context) {
			// The data source stays null until Initialize is called, so DataSource returns null
			// before that.
			this.context = context;
			dataSource = null;
		}

		/// <summary>
		/// Initializes the standardizer with a data source instance.
		/// </summary>
		public virtual void Initialize(IDataSource dataSource) {
			this.dataSource = dataSource;
		}

		/// <summary>
		/// The ApplicationContext of this instance.
		/// </summary>
		protected IApplicationContext Context {
			get {
				return context;
			}
		}

		/// <summary>
		/// Returns the data for the specified index.
		/// </summary>
		public double[] GetData(int index) {
			// The result length follows OutputDim, not the row width. A row wider than OutputDim
			// makes CopyTo throw.
			double[] ret = new double[OutputDim];
			// CopyTo only succeeds if every cell already holds a double. An integer or DBNull cell
			// throws an exception.
			StandardizedPool.Rows[index].ItemArray.CopyTo(ret, 0);

			return ret;
		}

		/// <summary>
		/// Returns the data for the specified index.
		/// </summary>
		public void GetData(int index, double[] dataVector) {
			// The caller's array must hold at least as many entries as the row, and reusing it
			// avoids an allocation per row.
			StandardizedPool.Rows[index].ItemArray.CopyTo(dataVector, 0);
		}

		/// <summary>
		/// The DataSource of this instance.
		/// </summary>
		public IDataSource DataSource {
			get {
				return dataSource;
			}
		}
	}
}
