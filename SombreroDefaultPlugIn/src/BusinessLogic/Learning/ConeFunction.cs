using Sombrero.PlugIn.BusinessLogic.Learning;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Learning {
	/// <summary>
	/// Implementation of the linear cone neighbor function
	/// </summary>
	public class ConeFunction : NeighborFunctionBase {
		/// <summary>
		/// Constructor
		/// </summary>
		public ConeFunction(IApplicationContext context) : base(context) {}

		/// <summary>
		/// Computes the influence factor for each element
		/// </summary>
		/// <param name="radius">The current radius (>=0.0)</param>
		/// <param name="distances">An array with the distances</param>
		/// <returns>An array with the influence factor in the interval [0.0, 1.0]</returns>
		public override double[] GetFactors(double radius, double[] distances) {
			// The result has one factor per distance, in the same order.
			double[] influenceFactors = new double[distances.Length];
			for(int i = 0; i < distances.Length; i++) {
				// The factor falls linearly from 1 at distance 0 to 0 at distance == radius.
				// Example: radius 4, distance 1 gives 0.75. Distances beyond the radius give
				// negative values. With a radius of 0, distance 0 gives 1 and any other distance
				// -Infinity.
				influenceFactors[i] = distances[i] == 0 ? 1.0 : 1.0 - (distances[i] / radius);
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
		private static readonly string NAME = "Kegel";
		public override string Name { get { return NAME; } }

		private static readonly string ID = "D9E6F323-3DD6-4cf9-BAD0-2208125972A4";
    	public override string Id { get { return ID; } }
	}
}
