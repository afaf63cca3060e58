using System;
using System.Globalization;


namespace Sombrero.PlugIn.BusinessLogic.Configuration.Attributes {
	/// <summary>
	/// Implements a configuration attribute for values of type double.
	/// </summary>
	public class DoubleAttrib : ConfigAttrib {
	
		// the maximum value for this item
		private double maximum;
		// the minimum value for this item
		private double minimum;


		/// <summary>
		/// Constructs a configuration item with the given name and
		/// with a unique identifier. 
		/// </summary>
		public DoubleAttrib(string name, string id) : base(name, id) {
			// With the full double range as bounds, only parse errors make a value invalid until
			// Minimum or Maximum are set.
			this.maximum = double.MaxValue;
			this.minimum = double.MinValue;
		}

		/// <summary>
		/// Gets a value indicating whether the given 'val' is valid
		/// for this item.
		/// </summary>
		public override bool IsValid(string val) {
			// check for parse errors
			double number;
			try {
				// The invariant format always expects a period as the decimal separator, whatever
				// the user's culture, so "1,5" never parses as one and a half.
				number = double.Parse(val, NumberFormatInfo.InvariantInfo);
			} catch (Exception) {
				// A null input, bad text or a value out of the double range all report invalid
				// instead of throwing.
				return false;
			}

			// check for bounds
			return number >= minimum && number <= maximum;
		}

		/// <summary>
		/// Accesses the maximum value for this item.
		/// </summary>
		public double Maximum {
			get {
				return maximum;
			}
			// Nothing keeps Maximum at or above Minimum. If the bounds cross, no value passes.
			set {
				maximum = value;
			}
		}

		/// <summary>
		/// Accesses the minimum value for this item.
		/// </summary>
		public double Minimum {
			get {
				return minimum;
			}
			set {
				minimum = value;
			}
		}
	}
}
