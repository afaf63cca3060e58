namespace Sombrero.BusinessLogic.Learning
{
	/// <summary>
	/// 
	/// </summary>
	public class LinReduction : IReduction
	{
		/// <summary>
		/// 
		/// </summary>
		private double minimum;
		/// <summary>
		/// 
		/// </summary>
		private double decrease;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="decrease"></param>
		public LinReduction (double decrease)
		{
			// Without an explicit minimum the value floors at 0.
			this.decrease	= decrease;
			this.minimum	= 0;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="decrease"></param>
		/// <param name="minimum"></param>
		public LinReduction (double decrease, double minimum)
		{
			this.decrease	= decrease;
			this.minimum	= minimum;
		}

		/// <summary>
		/// 
		/// </summary>
		public double Minimum
		{
			get
			{
				return minimum;
			}
			set
			{
				minimum = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		public double Reduce (double val)
		{
			// Subtracts a fixed step, floored at minimum: 0.5 less 0.2 gives 0.3. With minimum
			// 0.35 the result is 0.35.
			double newVal = val - decrease;
			if (newVal > minimum)
			{
				return newVal;
			}
			return minimum;
		}
	}
}
