using System;


namespace Sombrero.PlugIn.BusinessLogic.Configuration.Attributes {
	/// <summary>
	/// Implements a configuration attribute for enumerated values.
	/// </summary>
	public class EnumAttrib : ConfigAttrib {
		
		// the values allowed for this item
		private string[] enumValues;


		/// <summary>
		/// Constructs a configuration item with the given name and
		/// with a unique identifier. Only values specified in 'enumValues'
		/// are valid for this item.
		/// </summary>
		public EnumAttrib(string name, string id, string[] enumValues) : base(name, id) {
			// The array is stored by reference, so later changes to the caller's array change
			// which values are valid.
			this.enumValues = enumValues;
		}

		/// <summary>
		/// Gets a value indicating whether the given 'val' is valid
		/// for this item.
		/// </summary>
		public override bool IsValid(string val) {
			
			// Matching is exact and case-sensitive. A null value matches only if the array holds a
			// null entry.
			return Array.IndexOf(enumValues, val) > -1;
		}

		/// <summary>
		/// Accesses the allowed values for this item.
		/// </summary>
		public string[] EnumValues {
			get {
				return enumValues;
			}
		}
	}
}
