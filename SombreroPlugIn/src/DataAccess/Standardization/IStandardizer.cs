using System.Data;
using Sombrero.PlugIn.DataAccess.DataSource;


namespace Sombrero.PlugIn.DataAccess.Standardization
{
	/// <summary>
	/// Specifies the interface a Standardizer must implement.
	/// </summary>
	public interface IStandardizer {

		/// <summary>
		/// Standardizes the specified DataRow.
		/// </summary>
		double[] Standardize(DataRow dataRow);

		/// <summary>
		/// Returns the data of the standardized data for the specified index.
		/// </summary>
		double[] GetData(int index);

		/// <summary>
		/// Returns the data of the standardized data for the specified index.
		/// </summary>
		void GetData(int index, double[] dataVector);

		/// <summary>
		/// Accesses the index of the name-column.
		/// If there is no column set this to -1.  
		/// </summary>
		int NameColumn {
			// NameColumn is -1 when there is no name column.
			get;
		}

		/// <summary>
		/// Accesses the dimension of a standardized data pool entry.
		/// </summary>
		int OutputDim {
			// OutputDim is the length of each standardized vector and can be larger than the
			// number of source columns.
			get;
		}

		/// <summary>
		/// Accesses the data source of this instance.
		/// </summary>
		IDataSource DataSource {
			get;
		}

		/// <summary>
		/// Accesses the standardized pool.
		/// </summary>
		DataTable StandardizedPool {
			get;
		}

	}
}
