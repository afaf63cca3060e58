using System;


namespace Sombrero.PlugIn.DataAccess.DataSource {
	/// <summary>
	/// A ColumnType that specifies a nominal, non-numeric data type.
	/// Note: If the 'values' list is null, all values are allowed.
	/// </summary>
	public class NominalType : ColumnType {

		// a list of valid nominal values.
		private string[] values;


		/// <summary>
		/// Constructs a column type with the given name and
		/// value list.
		/// </summary>
		public NominalType(string name, string[] values) : base(name) {
			// A null list means any value is accepted, as CheckValue shows.
			this.values = values;
		}

		/// <summary>
		/// Checks a given value using the 'values' list.
		/// </summary>
		public override bool CheckValue(string val) {
			
			// A null value is accepted even when a value list is set.
			if (values == null || val == null) {
				return true;
			}

			// Comparison is exact and case-sensitive, so "Red" does not match "red".
			if (Array.IndexOf(values, val) < 0) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Accesses the valid values for this column type.
		/// </summary>
		public string[] Values {
			get {
				return values;
			}
			// Replacing the list changes validation for every column that shares this instance.
			set {
				values = value;
			}
		}

	}
}
