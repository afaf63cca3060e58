namespace Sombrero.PlugIn.BusinessLogic.Som.Topology
{
	/// <summary>
	/// Specifies the required operations for a topology-PlugIn.
	/// </summary>
	public interface ITopology {

		/// <summary>
		/// Gets the indices of the neuron's neighbors.
		/// </summary>
		int[] GetNeighbors(int index);

		/// <summary>
		/// Gets the indices of the neuron's neighbors.
		/// </summary>
		int[] GetNeighbors(int index, bool ignoreCyclic);

		/// <summary>
		/// Selects all Neurons within a given radius and optionally returns their indices
		/// and distances of each neuron from the node given by 'index'.
		/// </summary>
		void GetNeighborsAndDistances(int index, double radius, out int[] indices, out double[] distances);

		/// <summary>
		/// Calculates and returns the distance between the to specified Neurons
		/// using this topology's internal rules.
		/// </summary>
		double GetDistance(int index1, int index2);
	
		/// <summary>
		/// Returns an n-dimensional coordinate of the Neuron identified by 'index'.
		/// </summary>
		double[] GetLocation(int index);
	
		/// <summary>
		/// Gets a value indicating in which dimensions this topology is cyclic.
		/// </summary>
		bool[] IsCyclic {
			// The array has one entry per design-space dimension, so its length should equal
			// NumDimensions, as should the length of Dimensions.
			get;
		}

		/// <summary>
		/// Returns the total number of neurons.
		/// </summary>
		int NumNeurons {
			// For a grid, NumNeurons should be the product of Dimensions. For example, {10,12}
			// gives 120 neurons.
			get;
		}

		/// <summary>
		/// Returns the dimensionality of the design space.
		/// </summary>
		int NumDimensions {
			get;
		}

		/// <summary>
		/// Returns an array of integers indicating the number of nodes in each 
		/// dimension of the design space.
		/// eg. if the array looks like az = [10,12], there will be 10 nodes 
		/// in the first dimension ( denoted by az[0] ), 12 nodes in the second
		/// dimension ( az[1] ).
		/// </summary>
		int[] Dimensions {
			get;
		}
	}
}
