namespace Sombrero.PlugIn.BusinessLogic.Learning
{
	/// <summary>
	/// A neighbor functions calculates the neighborhood around the exciting unit.
	/// </summary>
	public interface INeighborFunction {

		/// <summary>
		/// Calculates all neighborhood factors.
		/// </summary>
		/// <param name="radius">The radius of the neighborhood.</param>
		/// <param name="distances">The distance of each neuron from the exciting one.</param>
		/// <returns>A list of factors. The factor's indices correspond with the indices of
		/// the given distances.</returns>
		double[] GetFactors(double radius, double[] distances);
	}
}
