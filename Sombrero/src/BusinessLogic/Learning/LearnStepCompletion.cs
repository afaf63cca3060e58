using Sombrero.PlugIn.BusinessLogic;

namespace Sombrero.BusinessLogic.Learning
{
	/// <summary>
	/// 
	/// </summary>
	public class LearnStepCompletion : ICompletion
	{
		/// <summary>
		/// 
		/// </summary>
		private int numSteps;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="numSteps"></param>
		public LearnStepCompletion (int numSteps)
		{
			this.numSteps = numSteps;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="snapShot"></param>
		/// <returns></returns>
		public bool IsCompleted (ISnapShot snapShot)
		{
			// Done once the step count reaches numSteps. With 100, this is true after the 100th
			// step; numSteps of 0 or less completes before any step.
			return numSteps <= snapShot.LearnParams.LearnSteps;
		}
	}
}
