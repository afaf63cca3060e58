/*
 * Ends training once at least one learn step per data-pool row has run and the snapshot SOM's
 * average quantization error is at or below destQError.
 */
using System;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.BusinessLogic.Som;

namespace Sombrero.BusinessLogic.Learning
{
	/// <summary>
	/// 
	/// </summary>
	public class QErrorCompletion : ICompletion
	{
		/// <summary>
		/// 
		/// </summary>
		private double destQError;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="destQError"></param>
		public QErrorCompletion (double destQError)
		{
			this.destQError = destQError;
		}

		#region ICompletion Members

		/// <summary>
		/// 
		/// </summary>
		/// <param name="snapShot"></param>
		/// <returns></returns>
		public bool IsCompleted (ISnapShot snapShot)
		{
			// With 200 rows, steps 0 to 199 return false whatever the error is.
			if (snapShot.LearnParams.LearnSteps < snapShot.DataPool.Rows.Count)
			{
				return false;
			}
			return destQError >= snapShot.Som.Winners.AverageQError;
		}

		#endregion
	}
}
