using System;
using System.Globalization;


namespace Sombrero.PlugIn.BusinessLogic.Configuration.Attributes {
	/// <summary>
	/// Implements a configuration attribute for values of type integer.
	/// </summary>
	public class IntAttrib : ConfigAttrib {
	
		// the maximum value for this item
		private int maximum;
		// the minimum value for this item
		private int minimum;


		/// <summary>
		/// Constructs a configuration item with the given name and
		/// with a unique identifier. 
		/// </summary>
		public IntAttrib(string name, string id) : base(name, id) {
			// With the full int range as bounds, only parse errors make a value invalid until
			// Minimum or Maximum are set.
			this.maximum = int.MaxValue;
			this.minimum = int.MinValue;
		}

		/// <summary>
		/// Gets a value indicating whether the given 'val' is valid
		/// for this item.
		/// </summary>
		public override bool IsValid(string val) {
			// check for parse errors
			int number;
			try {
				// Parsing with the invariant culture only accepts whole numbers. "3.0" and values
				// beyond the int range throw and are reported invalid.
				number = int.Parse(val, NumberFormatInfo.InvariantInfo);
			} catch (Exception) {
				return false;
			}

			// check for bounds
			if (number < minimum || number > maximum) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Accesses the maximum value for this item.
		/// </summary>
		public int Maximum {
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
		public int Minimum {
			get {
				return minimum;
			}
			set {
				minimum = value;
			}
		}
	}
}
