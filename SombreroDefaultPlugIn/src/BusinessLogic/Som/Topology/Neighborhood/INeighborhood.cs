#region Using Directives


#endregion

namespace Sombrero.DefaultPlugIn.BusinessLogic.Som.Topology.Neighborhood
{
	/// <summary>
	/// Provides a method to interact with a neighborhood object.
	/// </summary>
	public interface INeighborhood
	{	
		/// <summary>
		/// Name of the neighborhood scheme.
		/// </summary>
		string Name
		{
			// Display name of the scheme.
			get;
		}

		/// <summary>
		/// Returns the distance between two points.
		/// </summary>
		/// <param name="point1">First point.</param>
		/// <param name="point2">Second point.</param>
		/// <returns>The distance between two points.</returns>
		double GetDistance(double[] point1,
			double[] point2);

        /// <summary>
        /// Overload for callers that already hold the horizontal and vertical offsets between two
        /// grid positions, so no coordinate arrays need building.
        /// </summary>
        double GetDistance(double diffX, double diffY);
	}
}
