using System.Runtime.InteropServices;

using Sombrero.PlugIn.BusinessLogic.Som.Topology;

namespace Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology.Neighborhood {
	/// <summary>
	/// Implementation of an Euclidean neighborhood concept.
	/// </summary>
	[ComVisible(true)]
	[Guid("42c36428-ed06-497a-bbc7-bf62925609e4")]
	public sealed class EuclideanNeighborhood : INeighborhood {
		/// <summary>
		/// The identification string for this implementation of <see cref="INeighborhood"/>.
		/// </summary>
		private static readonly string NAME = "Euklidische Nachbarschaft";

		#region Construction

		/// <summary>
		/// Initializes a new <see cref="EuclideanNeighborhood"/> instance.
		/// </summary>
		public EuclideanNeighborhood() {
		}

		#endregion

		#region INeighborhood Members

		/// <summary>
		/// Calculates the distance between two neurons in Euclidean space.
		/// </summary>
		/// <param name="diffX">The difference in <c>x</c> coordinates.</param>
		/// <param name="diffY">The difference in <c>y</c> coordinates.</param>
		/// <returns>Euclidean distance between the neurons.</returns>
		public double GetDistance(double diffX, double diffY) {
			return System.Math.Sqrt(diffX * diffX + diffY * diffY);
		}
		/// <summary>
		/// Calculates the euclidean distance between two neurons referenced by their Cartesian coordinates.
		/// Can be used for arbitrary dimensions.
		/// </summary>
		/// <param name="point1">Cartesian coordinates of first neuron.</param>
		/// <param name="point2">Cartesian coordinates of second neuron.</param>
		/// <returns>The euclidean distance between neuron1 and neuron2.</returns>
		public double GetDistance(double[] point1, double[] point2) {
			double dist = 0, diff;
			for (int i=0; i<point1.Length; i++) {
				diff = point2[i] - point1[i];
				dist += diff*diff;
			}
			return System.Math.Sqrt(dist);
		}
		/// <summary>
		/// See <see cref="INeighborhood"/> for more details.
		/// </summary>
		public string Name { get { return NAME; } }

		#endregion
	}
}
