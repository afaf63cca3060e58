/*
 * Holds one training configuration: the neighbor function, the rate and radius reduction
 * strategies, the completion rule, and the running step count, rate and radius. The trainer reads
 * the rate and radius in each step, then calls ReduceLearnRadius and ReduceLearnRate and
 * increments LearnSteps, so these numbers change while training runs. Clone copies the numbers but
 * shares the strategy objects.
 */
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Learning;

namespace Sombrero.BusinessLogic.Learning
{
	/// <summary>
	/// 
	/// </summary>
	public class LearnParams : ILearnParams
	{
		/// <summary>
		/// 
		/// </summary>
		private INeighborFunction neighborFunction;
		/// <summary>
		/// 
		/// </summary>
		private IReduction rateReduction;
		/// <summary>
		/// 
		/// </summary>
		private IReduction radiusReduction;
		/// <summary>
		/// 
		/// </summary>
		private ICompletion completion;
		/// <summary>
		/// 
		/// </summary>
		private int learnSteps;
		/// <summary>
		/// 
		/// </summary>
		private double learnRate;
		/// <summary>
		/// 
		/// </summary>
		private double learnRadius;

		/// <summary>
		/// 
		/// </summary>
		public LearnParams ()
		{
			// With the null defaults, rate and radius never change and IsCompleted returns false.
			this.neighborFunction   = null;
			this.rateReduction      = null;
			this.radiusReduction    = null;
			this.completion         = null;
			this.learnSteps         = 0;
			this.learnRate          = 0;
			this.learnRadius        = 0;
		}

		#region ILearnParams Members

		/// <summary>
		/// 
		/// </summary>
		public INeighborFunction NeighborFunction
		{
			get
			{
				return neighborFunction;
			}
			set
			{
				neighborFunction = value;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public IReduction RateReduction
		{
			get
			{
				return rateReduction;
			}
			set
			{
				rateReduction = value;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public IReduction RadiusReduction
		{
			get
			{
				return radiusReduction;
			}
			set
			{
				radiusReduction = value;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public ICompletion Completion
		{
			get
			{
				return completion;
			}
			set
			{
				completion = value;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public int LearnSteps
		{
			get
			{
				return learnSteps;
			}
			set
			{
				learnSteps = value;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public double LearnRate
		{
			get
			{
				return learnRate;
			}
			set
			{
				learnRate = value;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		public double LearnRadius
		{
			get
			{
				return learnRadius;
			}
			set
			{
				learnRadius = value;
			}
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public double ReduceLearnRate ()
		{
			// The reduced value is stored, so calls compound: a rate of 0.5 with ExpReduction(0.9)
			// becomes 0.45, then 0.405; a null strategy leaves the rate unchanged.
			if (rateReduction != null)
			{
				this.learnRate = rateReduction.Reduce (learnRate);
			}
			return learnRate;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public double ReduceLearnRadius ()
		{
			if (radiusReduction != null)
			{
				this.learnRadius = radiusReduction.Reduce (learnRadius);
			}
			return learnRadius;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="snapShot"></param>
		/// <returns></returns>
		public bool IsCompleted (ISnapShot snapShot)
		{
			// With no completion rule, training is never complete by this check and only
			// cancellation ends the trainer's loop.
			if (completion == null)
			{
				return false;
			}
			return completion.IsCompleted (snapShot);
		}

		#endregion

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public LearnParams Clone ()
		{
			// The copy is shallow: neighbor function, reductions and completion are shared with
			// the original, while the step count, rate and radius are independent values.
			LearnParams clone = new LearnParams ();
			clone.completion		= this.completion;
			clone.learnRadius		= this.learnRadius;
			clone.learnRate			= this.learnRate;
			clone.learnSteps		= this.learnSteps;
			clone.neighborFunction	= this.neighborFunction;
			clone.radiusReduction	= this.radiusReduction;
			clone.rateReduction		= this.rateReduction;
			return clone;
		}
	}
}
