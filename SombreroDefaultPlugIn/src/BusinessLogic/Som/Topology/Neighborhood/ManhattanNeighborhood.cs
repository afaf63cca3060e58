using System.Runtime.InteropServices;

using Sombrero.PlugIn.BusinessLogic.Som.Topology;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology.Neighborhood {
	/// <summary>
	/// Implementation of an Manhattan neighborhood concept.
	/// </summary>
	[ComVisible(true)]
	[Guid("f71bc71f-7d10-4f48-9d2c-8cc0bb5e8c80")]
	public class ManhattanNeighborhood : INeighborhood {
		/// <summary>
		/// The identification string for this implementation of <see cref="INeighborhood"/>.
		/// </summary>
		private static readonly string NAME = "Manhattan-Nachbarschaft";

		#region Construction

		/// <summary>
		/// Initializes a new <see cref="ManhattanNeighborhood"/> instance.
		/// </summary>
		public ManhattanNeighborhood() {
		}

		#endregion

		#region INeighborhood Members

		/// <summary>
		/// Calculates the distance between two neurons in taxicab geometry.
		/// </summary>
		/// <param name="diffX">The difference in <c>x</c> coordinates.</param>
		/// <param name="diffY">The difference in <c>y</c> coordinates.</param>
		/// <returns>Distance between the neurons.</returns>
		public double GetDistance(double diffX, double diffY) {
			return System.Math.Abs(diffX) + System.Math.Abs(diffY);
		}
		/// <summary>
		/// Calculates the manhattan distance between two neurons referenced by their Cartesian coordinates.
		/// Can be used for arbitrary dimensions.
		/// </summary>
		/// <param name="point1">Cartesian coordinates of first neuron.</param>
		/// <param name="point2">Cartesian coordinates of second neuron.</param>
		/// <returns>The manhattan distance between neuron1 and neuron2.</returns>
		public double GetDistance(double[] point1, double[] point2) {
			double dist = 0;
			for (int i=0; i<point1.Length; i++) {
				dist += System.Math.Abs(point2[i] - point1[i]);
			}
			return dist;
		}
		/// <summary>
		/// See <see cref="INeighborhood"/> for more details.
		/// </summary>
		public string Name { get { return NAME; } }

		#endregion
	}
}
