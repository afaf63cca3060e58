using System;
using Sombrero.PlugIn.BusinessLogic.Learning;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Learning {
	/// <summary>
	/// Implementation of the cosine function
	/// </summary>
	public class CosineFunction : NeighborFunctionBase {
		/// <summary>
		/// Constructur
		/// </summary>
		public CosineFunction(IApplicationContext context) : base(context) {}

		/// <summary>
		/// Computes the influence factor for each element
		/// </summary>
		/// <param name="radius">The radius of the neighborhood (>=0.0)</param>
		/// <param name="distances">An array with the distances</param>
		/// <returns>An array with the influence factor in the interval [0.0, 1.0]</returns>
		public override double[] GetFactors(double radius, double[] distances) {
			// The result has one factor per distance, in the same order.
			double[] influenceFactors = new double[distances.Length];
			for(int i = 0; i < distances.Length; i++) {
				// The argument reaches pi/2 at distance == radius, so the factor falls from 1 to 0
				// across the radius. Example: radius 2, distance 1 gives cos(pi/4) ≈ 0.707. Beyond
				// the radius the cosine turns negative. With a radius of 0, distance 0 gives 1 and
				// any other distance NaN.
				influenceFactors[i] = distances[i] == 0 ? 1.0 : Math.Cos(Math.PI * distances[i] / (2.0 * radius));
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
		private static readonly string NAME = "Kosinus";
		public override string Name { get { return NAME; } }

		private static readonly string ID = "F06A05E5-AA35-40cd-BF05-EC5EF0A36228";
    	public override string Id { get { return ID; } }
	}
}
