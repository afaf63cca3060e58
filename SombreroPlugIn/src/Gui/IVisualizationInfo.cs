namespace Sombrero.PlugIn.Gui {
	/// <summary>
	/// Provides information about the visual simulation.
	/// The following properties are constant for a given simulation 
	/// (in effect until the next Reset() call): 
	/// DataDimension, NumDimensions, Dimensions, NumNeurons, NumInputNeurons, TopologyId.
	/// </summary>
	public interface IVisualizationInfo {

		/// <summary>
		/// Accesses the unique identifier of the topology type of the active topology.
		/// </summary>
		string TopologyId {
			// The values below stay fixed until the next Reset call, so they can be cached between
			// updates.
			get;
		}

		/// <summary>
		/// Accesses the dimensionality of the design space.
		/// </summary>
		int NumDimensions {
			get;
		}

		/// <summary>
		/// Accesses the size of the design space as an integer array,
		/// e.g. if the array contains the values {10,12}, there will be 10 nodes 
		/// in the first dimension and 12 nodes in the second dimension.
		/// </summary>
		int[] Dimensions {
			get;
		}

		/// <summary>
		/// Accesses a value indicating whether this topology is a cyclic
		/// virtual space or not.
		/// </summary>
		bool[] IsCyclic {
			get;
		}

		/// <summary>
		/// Accesses the number of neurons in the som network.
		/// </summary>
		int NumNeurons {
			get;
		}

		/// <summary>
		/// Accesses the number of weights in each neuron.
		/// </summary>
		int NumInputNeurons {
			// NumInputNeurons is the length of each neuron's weight vector, while DataDimension is
			// the dimensionality of the imported data.
			get;
		}

		/// <summary>
		/// Accesses the dimensionality of the imported data.
		/// </summary>
		int DataDimension {
			get;
		}
	}
}
