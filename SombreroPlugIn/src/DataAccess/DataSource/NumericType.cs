using System;
using System.Globalization;


namespace Sombrero.PlugIn.DataAccess.DataSource {
	/// <summary>
	/// A ColumnType that specifies a numeric data type.
	/// </summary>
	public class NumericType : ColumnType {

		/// <summary>
		/// Constructs a numeric column type with the given name.
		/// </summary>
		public NumericType(string name) : base(name)  {
		}


		/// <summary>
		/// Checks a given value if it is a valid numeric value.
		/// </summary>
		public override bool CheckValue(string val) {
			try {
				// The invariant format means "2.5" passes and "2,5" fails. Null input is rejected.
				double.Parse(val, NumberFormatInfo.InvariantInfo);
			} catch (Exception) {
				return false;
			}
			
			return true;
		}
	}
}
