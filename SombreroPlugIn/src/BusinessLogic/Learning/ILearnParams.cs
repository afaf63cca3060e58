namespace Sombrero.PlugIn.BusinessLogic.Learning
{
	/// <summary>
	/// A ILearnParams instance provide information needed in the adaption
	/// process.
	/// </summary>
	public interface ILearnParams {

		/// <summary>
		/// Accesses the neighbor function.
		/// </summary>
		INeighborFunction NeighborFunction {
			get;
		}

		/// <summary>
		/// Accesses the learn steps.
		/// </summary>
		int LearnSteps {
			// LearnSteps, LearnRate and LearnRadius apply to one adaption step of the snapshot's
			// cycle.
			get;
		}

		/// <summary>
		/// Accesses the learn rate.
		/// </summary>
		double LearnRate {
			get;
		}

		/// <summary>
		/// Accesses the learn radius.
		/// </summary>
		double LearnRadius {
			get;
		}
	}
}
