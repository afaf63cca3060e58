namespace Sombrero.PlugIn.BusinessLogic.Distance
{
	/// <summary>
	/// Basis for Distance Metric.
	/// </summary>
	public interface IDistanceMetric {

		/// <summary>
		/// Calculates and returns the Distance of the given vectors.
		/// </summary>
		double GetDistance(double[] a, double[] b);
	}
}
