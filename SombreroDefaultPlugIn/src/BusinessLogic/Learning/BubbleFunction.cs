using Sombrero.PlugIn.BusinessLogic.Learning;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Learning {
	/// <summary>
	/// Implementation of the Bubble neighbor function
	/// </summary>
	public sealed class BubbleFunction : NeighborFunctionBase {
		/// <summary>
		/// Constructor
		/// </summary>
		public BubbleFunction(IApplicationContext context) : base(context) { }

		/// <summary>
		/// Computes the influence factor for each element
		/// </summary>
		/// <param name="radius">the current radius (>=0.0)</param>
		/// <param name="distances">An array with the distances</param>
		/// <returns>An array with the influence factors in the interval [0.0, 1.0]</returns>
		public override double[] GetFactors(double radius, double[] distances) {
			// Every neuron handed in gets full weight 1.0 regardless of its distance and of the
			// radius, so the neighbourhood edge is set only by which distances the caller passes.
			double[] influenceFactors = new double[distances.Length];
			// An empty distances array gives an empty result; the radius is never read, so a
			// radius of 0 is harmless here.
			for(int i = 0; i < distances.Length; i++) {
				influenceFactors[i] = 1.0;
			}
			return influenceFactors;
		}

		/// <summary>
		/// Configures the function
		/// </summary>
		/// <returns>Whether the configuration was successful</returns>
		public override bool Configure() { return true; }

		/// <summary>
		/// Gets the current configuration of the function
		/// </summary>
		/// <returns>The current configuration (null if the function is not configured)</returns>
		public override PropertyList GetConfiguration() { return null; }

		/// <summary>
		/// Applies a configuration to the function
		/// </summary>
		/// <param name="configuration">The configuration to apply</param>
		/// <returns>True if the configuration is valid and could be applied, false otherwise</returns>
		public override bool ApplyConfiguration(PropertyList configuration) { return true; }

		/// <summary>
		/// Gets whether the neighborhood function supports configuration
		/// </summary>
		/// <returns>true if the function supports configuration, false otherwise</returns>
		public override bool IsConfigurable {
			get { return false; }
		}

		/// <summary>
		/// Whether the neighborhood function is in a configured state, i.e. whether
		/// it can be used immediately
		/// </summary>
		/// <returns>true if the function is configured, false otherwise</returns>
		/// <remarks>
		/// If the function is not configurable then its initial state is configured, i.e.
		/// this property returns true
		/// </remarks>
		public override bool IsConfigured {
			get { return true; }
		}

		/// <summary>
		/// Name and Id identify this function to the host, so changing the Id string can break
		/// lookups of stored selections.
		/// </summary>
		private static readonly string NAME = "Bubble";
		public override string Name { get { return NAME; } }

		private static readonly string ID = "ECF9B2DD-0083-4035-8051-16948A19CCC9";
    	public override string Id { get { return ID; } }
	}
}
