namespace Sombrero.PlugIn.BusinessLogic.Som {
	/// <summary>
	/// This interface provides information about those neurons 
	/// that won an excitation.
	/// </summary>
	public interface IWinnerList {

		/// <summary>
		/// Retrieves the average quantization error of those recorded winners.
		/// </summary>
		double AverageQError {
			// AverageQError is taken over the Count winners recorded in this list.
			get;
		}

		/// <summary>
		/// Retrieves the number of winners stored in this list.
		/// </summary>
		int Count {
			get;
		}

		/// <summary>
		/// Provides access to this list's winners.
		/// </summary>
		IWinner this[int index] {
			get;
		}
	}
}
