using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;


namespace Sombrero.PlugIn.DataAccess.DataSource {
	/// <summary>
	/// Base class for a IDataSource.
	/// </summary>
	public abstract class DataSourceBase : IDataSource, IConfigurable, IPlugIn {
		
		// the ApplicationContext of this instance
		private IApplicationContext context;
		

		/// <summary>
		/// Seeks to the next element of the data source and returns true 
		/// if the move was successful or if there is no more data to read.
		/// </summary>
		public abstract bool Next();


		/// <summary>
		/// Accesses the data source's columns' (there most be at least one) 
		/// ColumnTypes dictionary. An entry of this array at a given index
		/// belongs to the corresponding column of the data source.
		/// Note that if a connected Standardizer implementation outputs more
		/// than one column for a column here, than the additional type information
		/// should be provided by the Standardizer.
		/// </summary>
		public abstract ColumnType[] ColumnTypes {
			// The array must hold at least one entry, and index i describes column i of DataPool.
			get;
		}

		/// <summary>
		/// Returns the current DataRow. Null, if Next() hasn't been called yet.
		/// </summary>
		public abstract DataRow CurrentRow {
			// CurrentRow is null until the first successful Next call.
			get;
		}

		/// <summary>
		/// Returns the current index.  
		/// </summary>
		public abstract int CurrentIndex {
			get;
		}

		/// <summary>
		/// Accesses the underlying data pool as a <c>DataTable</c>.
		/// </summary>
		public abstract DataTable DataPool {
			// DataPool is the raw table that a standardizer turns into its StandardizedPool.
			get;
		}

		/// <summary>
		/// Gets whether the configured data source allows adding 
		/// new datarows.
		/// </summary>
		public abstract bool IsAddAllowed {
			// IsAddAllowed, IsDeleteAllowed and IsEditAllowed describe the source as currently
			// configured, so they may change after ApplyConfiguration.
			get;
		}

		/// <summary>
		/// Gets whether the configured data source allows deleting datarows.
		/// </summary>
		public abstract bool IsDeleteAllowed {
			get;
		}
		
		/// <summary>
		/// Gets whether the configured data source allows editing the underlying
		/// collection.
		/// </summary>
		public abstract bool IsEditAllowed {
			get;
		}


		/// <summary>
		/// Starts the configuration process for this <c>IConfigurable</c>
		/// and returns a value indicating whether the user canceled the process or not.
		/// </summary>
		public abstract bool Configure();

		/// <summary>
		/// Gets the configuration properties of this <c>IDataSource</c>.
		/// </summary>
		public abstract PropertyList GetConfiguration();

		/// <summary>
		/// Applies the configuration given by the <c>PropertyList</c>.
		/// </summary>
		public abstract bool ApplyConfiguration(PropertyList configuration);

		/// <summary>
		/// Gets a value indicating wether this <c>IDataSource</c> is configurable
		/// or not.
		/// </summary>
		public abstract bool IsConfigurable {
			// IsConfigurable tells whether the plug-in has options to set in a dialog.
			// IsConfigured tells whether it has been completely configured.
			get;
		}

		/// <summary>
		/// Gets a value indicating wether this <c>IDataSource</c> has been configured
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
		/// Constructs a <c>IPlugIn</c> and passes the given ApplicationContext to
		/// the <c>ApplicationContext</c> property.
		/// </summary>
		public DataSourceBase(IApplicationContext context) {
			// The context is stored as given. A null context is accepted here, and subclasses must
			// check it before use.
			this.context = context;
		}

		/// <summary>
		/// Accesses the ApplicationContext of this <c>IPlugIn</c>.
		/// </summary>
		protected IApplicationContext Context {
			// Subclasses reach the dialog, thread and logging factories only through this context.
			get {
				return context;
			}
		}
	}
}
