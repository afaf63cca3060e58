using Sombrero.PlugIn.BusinessLogic.Distance;
using Sombrero.PlugIn.BusinessLogic.Som.Topology;


namespace Sombrero.PlugIn.BusinessLogic.Som {
	/// <summary>
	/// Common interface for all types of SOMs
	/// </summary>
	public interface ISom {

		/// <summary>
		/// Returns the distance between to given input vectors in weight space
		/// </summary>
		double GetDataDistance(int index1, int index2);

		/// <summary>
		/// returns the index of the winner neuron
		/// </summary>
		int GetWinnerNeuron(double[] vector);

		/// <summary>
		/// Gets the index of the winner Neuron and the quantization error
		/// </summary>
		int GetWinnerNeuron(double[] vector, out double qError);

		/// <summary>
		/// Accesses the topology instance.
		/// </summary>
		ITopology Topology {
			// Topology holds the map layout and Distance holds the metric used in weight space.
			get;
		}

		/// <summary>
		/// Accesses the distance instance.
		/// </summary>
		IDistanceMetric Distance {
			get;
		}

		/// <summary>
		/// Accesses the Winners instance.
		/// </summary>
		IWinnerList Winners {
			get;
		}

		/// <summary>
		/// Accesses the winner histogram instance.
		/// </summary>
		IWinnerHistogram Histogram {
			get;
		}

		/// <summary>
		/// Retrieves the total number of neurons in the SOM
		/// </summary>
		int NumNeurons {
			get;
		}

		/// <summary>
		/// Retrieves the input dimensionality of the neurons in the SOM
		/// </summary>
		int NumInputNeurons {
			get;
		}

		/// <summary>
		/// Provides direct access to the weight vector of each neuron.
		/// </summary>
		double[] this[int neuron] {
			// The weight vector has NumInputNeurons entries, and the neuron index ranges from 0 to
			// NumNeurons - 1.
			get;
		}

		/// <summary>
		/// Provides direct access to a single weight of a neuron.
		/// </summary>
		double this[int neuron, int weight] {
			get;
		}
	}
}
