namespace Sombrero.PlugIn.BusinessLogic.Som
{
	/// <summary>
	/// Provides information about the Excitations of all neurons.
	/// </summary>
	public interface IWinnerHistogram {

		/// <summary>
		/// Retrieves a specified Neuron's number of hits.
		/// </summary>
		int this[int index] {
			get;
		}

		/// <summary>
		/// Accesses the smallest number of hits all over the Som's network.
		/// </summary>
		/// <remarks>This value is required for histogram pseudo coloring.</remarks>
		int Minimum {
			// Minimum and Maximum bound the hit counts used to scale histogram colors. When they
			// are equal, that range is zero.
			get;
		}

		/// <summary>
		/// Accesses the biggest number of hits all over the Som's network.
		/// </summary>
		/// <remarks>This value is required for histogram pseudo coloring.</remarks>
		int Maximum {
			get;
		}
	}
}
