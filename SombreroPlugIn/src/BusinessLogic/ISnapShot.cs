using System.Data;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Learning;


namespace Sombrero.PlugIn.BusinessLogic {
	/// <summary>
	/// A ISnapShot instance holds all relevant data of a single
	/// iteration cycle.
	/// </summary>
	public interface ISnapShot {

		/// <summary>
		/// Accesses the SOM instance.
		/// </summary>
		ISom Som {
			// All values belong to one iteration cycle, so they should be read from the same
			// snapshot.
			get;
		}

		/// <summary>
		/// Accesses the LearnParams instance.
		/// </summary>
		ILearnParams LearnParams {
			get;
		}

		/// <summary>
		/// Accesses the data pool as a <c>DataTable</c>.
		/// </summary>
		DataTable DataPool {
			get;
		}

		/// <summary>
		/// Accesses the standardized data of the data pool as a 
		/// <c>DataTable</c>.
		/// </summary>
		DataTable StandardPool {
			get;
		}

		/// <summary>
		/// Accesses the index of the current data vector.
		/// </summary>
		int CurrentIndex {
			// CurrentIndex is a row index into DataPool and StandardPool.
			get;
		}

		/// <summary>
		/// Accesses the index of the name column.
		/// </summary>
		int NameColumn {
			// NameColumn is -1 when there is no name column, following IStandardizer.
			get;
		}
	}
}
