using System.Data;


namespace Sombrero.PlugIn.DataAccess.DataSource {
	/// <summary>
	/// Specifies the interface a data source PlugIn must implement.
	/// </summary>
	public interface IDataSource {
		
		/// <summary>
		/// Seeks to the next element of the data source and returns true 
		/// if the move was successful or if there is no more data to read.
		/// </summary>
		bool Next();
	

		/// <summary>
		/// Accesses the data source's columns' (there most be at least one) 
		/// ColumnTypes dictionary. An entry of this array at a given index
		/// belongs to the corresponding column of the data source.
		/// Note that if a connected Standardizer implementation outputs more
		/// than one column for a column here, than the additional type information
		/// should be provided by the Standardizer.
		/// </summary>
		ColumnType[] ColumnTypes {
			// The array must hold at least one entry, and index i describes column i of DataPool.
			get;
		}

		/// <summary>
		/// Returns the current DataRow. Null, if Next() hasn't been called yet.
		/// </summary>
		DataRow CurrentRow {
			// CurrentRow is null until the first successful Next call.
			get;
		}

		/// <summary>
		/// Returns the current index.  
		/// </summary>
		int CurrentIndex {
			get;
		}

		/// <summary>
		/// Accesses the underlying data pool as a <c>DataTable</c>.
		/// </summary>
		DataTable DataPool {
			get;
		}

		/// <summary>
		/// Gets whether the configured data source allows adding 
		/// new datarows.
		/// </summary>
		bool IsAddAllowed {
			// IsAddAllowed, IsDeleteAllowed and IsEditAllowed describe the source as currently
			// configured, so they may change after ApplyConfiguration.
			get;
		}

		/// <summary>
		/// Gets whether the configured data source allows deleting datarows.
		/// </summary>
		bool IsDeleteAllowed {
			get;
		}
		
		/// <summary>
		/// Gets whether the configured data source allows editing the underlying
		/// collection.
		/// </summary>
		bool IsEditAllowed {
			get;
		}
	}
}
