namespace Sombrero.PlugIn.BusinessLogic.Som
{
	/// <summary>
	/// A IWinner is used as a container
	/// for data collected about the excitation of a single neuron.
	/// </summary>
	public interface IWinner {

		/// <summary>
		/// Accesses the won neuron.
		/// </summary>
		int Neuron {
			get;
		}

		/// <summary>
		/// Accesses the last quantization error.
		/// </summary>
		double QError {
			// QError is the quantization error for the last time this neuron won.
			get;
		}
	}
}
