using System;

using Sombrero.PlugIn.BusinessLogic.Distance;

namespace Sombrero.BusinessLogic.Distance
{
	/// <summary>
	/// 
	/// </summary>
	class AbsoluteDistance : IDistanceMetric
	{
		/// <summary>
		/// 
		/// </summary>
		public AbsoluteDistance ()
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public double GetDistance (double[] a, double[] b)
		{
			// Sum of absolute component differences: a = {1, 2} and b = {4, 0} give 3 + 2 = 5. The
			// length is taken from a, so a shorter b throws and extra entries in b are ignored.
			double distance = 0;
			for (int i = 0, n = a.Length; i < n; i++)
			{
				distance += Math.Abs (b [i] - a [i]);
			}
			return distance;
		}
	}
}
