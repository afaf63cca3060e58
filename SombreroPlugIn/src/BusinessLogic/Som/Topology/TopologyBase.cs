using Sombrero.PlugIn.BusinessLogic.Configuration;


namespace Sombrero.PlugIn.BusinessLogic.Som.Topology
{
	/// <summary>
	/// Serves as an abstract foundation for a topology.
	/// </summary>
	public abstract class TopologyBase : ITopology, IConfigurable, IPlugIn {

		// contains the ApplicationContext of this instance
		private IApplicationContext context;

		/// <summary>
		/// Gets the indices of the neuron's neighbors.
		/// </summary>
		public abstract int[] GetNeighbors(int index);

		/// <summary>
		/// Gets the indices of the neuron's neighbors.
		/// </summary>
		public abstract int[] GetNeighbors(int index, bool ignoreCyclic);

		/// <summary>
		/// Selects all Neurons within a given radius and optionally returns their indices
		/// and distances of each neuron from the node given by 'index'.
		/// </summary>
		public abstract void GetNeighborsAndDistances(int index, double radius, out int[] indices, out double[] distances);

		/// <summary>
		/// Calculates and returns the distance between the to specified Neurons
		/// using this topology's internal rules.
		/// </summary>
		public abstract double GetDistance(int index1, int index2);
	
		/// <summary>
		/// Returns an n-dimensional coordinate of the Neuron identified by 'index'.
		/// </summary>
		public abstract double[] GetLocation(int index);
	
		/// <summary>
		/// Gets a value indicating in which dimensions this topology is cyclic.
		/// </summary>
		public abstract bool[] IsCyclic {
			// The array has one entry per design-space dimension, so its length should equal
			// NumDimensions, as should the length of Dimensions.
			get;
		}

		/// <summary>
		/// Returns the total number of neurons.
		/// </summary>
		public abstract int NumNeurons {
			// For a grid, NumNeurons should be the product of Dimensions. For example, {10,12}
			// gives 120 neurons.
			get;
		}

		/// <summary>
		/// Returns the dimensionality of the design space.
		/// </summary>
		public abstract int NumDimensions {
			get;
		}

		/// <summary>
		/// Returns an array of integers indicating the number of nodes in each 
		/// dimension of the design space.
		/// eg. if the array looks like az = [10,12], there will be 10 nodes 
		/// in the first dimension ( denoted by az[0] ), 12 nodes in the second
		/// dimension ( az[1] ).
		/// </summary>
		public abstract int[] Dimensions {
			// Neuron indices passed to GetNeighbors, GetDistance and GetLocation are expected to
			// lie in the range 0 to NumNeurons - 1.
			get;
		}

		/// <summary>
		/// Starts the configuration process for this <c>IConfigurable</c>
		/// and returns a value indicating whether the user canceled the process or not.
		/// </summary>
		public abstract bool Configure();

		/// <summary>
		/// Gets the configuration properties of this <c>ITopology</c>.
		/// </summary>
		public abstract PropertyList GetConfiguration();

		/// <summary>
		/// Applies the configuration given by the <c>PropertyList</c>.
		/// </summary>
		public abstract bool ApplyConfiguration(PropertyList configuration);

		/// <summary>
		/// Gets a value indicating wether this <c>ITopology</c> is configurable
		/// or not.
		/// </summary>
		public abstract bool IsConfigurable {
			// IsConfigurable tells whether the plug-in has options to set in a dialog.
			// IsConfigured tells whether it has been completely configured.
			get;
		}

		/// <summary>
		/// Gets a value indicating wether this <c>ITopology</c> has been configured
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
		public TopologyBase(IApplicationContext context) {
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
