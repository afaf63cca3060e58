namespace Sombrero.BusinessLogic.Learning
{
	/// <summary>
    /// 
	/// </summary>
	public class ExpReduction : IReduction
	{
		/// <summary>
		/// 
		/// </summary>
		private double minimum;
		/// <summary>
		/// 
		/// </summary>
		private double factor;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="factor"></param>
		public ExpReduction (double factor)
		{
			// Without an explicit minimum the value can shrink down to 0.
			this.factor		= factor;
			this.minimum	= 0;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="factor"></param>
		/// <param name="minimum"></param>
		public ExpReduction (double factor, double minimum)
		{
			this.factor		= factor;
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
			// Multiplies by factor, floored at minimum: 1.0 with factor 0.9 gives 0.9. When the
			// product is at or below minimum, minimum itself is returned.
			double newVal = val * factor;
			if (newVal > minimum)
			{
				return newVal;
			}
			return minimum;
		}
	}
}
