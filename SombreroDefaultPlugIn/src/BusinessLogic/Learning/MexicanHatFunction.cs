using System;
using Sombrero.PlugIn.BusinessLogic.Learning;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Learning {
	/// <summary>
	/// Implementation of the "Mexican Hat" function
	/// </summary>
	public sealed class MexicanHatFunction : NeighborFunctionBase {
		/// <summary>
		/// Constructor
		/// </summary>
		public MexicanHatFunction(IApplicationContext context) : base(context) { }

		/// <summary>
		/// Computes the influence factor for each element
		/// </summary>
		/// <param name="radius">the current radius (>=0.0)</param>
		/// <param name="distances">An array with the distances</param>
		/// <returns>An array with the influence factors in the interval [0.0, 1.0]</returns>
		public override double[] GetFactors(double radius, double[] distances) {
			// With a radius of 0, only distance 0 is handed in, and it gets the full factor 1.
			double[] influenceFactors = new double[distances.Length];

			for(int i = 0; i < distances.Length; i++) {
				double d = distances[i];
				// This uses the same scaling as the Gauss function: distance == radius gives frac
				// = 4.
				double frac = d == 0 ? 0 : 2*d/radius;
				frac *= frac;
				// The (1 - frac) term turns the factor negative once frac > 1, i.e. for distances
				// above radius/2, so neurons there are pushed away rather than pulled in. Example:
				// radius 4, distance 3 gives frac = 2.25 and a factor of -1.25 * exp(-2.25) ≈
				// -0.13.
				influenceFactors[i] = (1 - frac) * Math.Exp(-frac);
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
		private static readonly string NAME = "Mexican Hat";
		public override string Name { get { return NAME; } }

		private static readonly string ID = "2208e5d8-8d90-487d-93b9-3ce71e06f74f";
    	public override string Id { get { return ID; } }
	}
}
