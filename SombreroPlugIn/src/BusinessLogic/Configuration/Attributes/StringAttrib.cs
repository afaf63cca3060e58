using System;


namespace Sombrero.PlugIn.BusinessLogic.Configuration.Attributes {
	/// <summary>
	/// Implements a configuration attribute for values of type string.
	/// </summary>
	public class StringAttrib : ConfigAttrib {
		
		// specifies whether an empty string is allowed
		private bool isEmptyAllowed;


		/// <summary>
		/// Constructs a configuration item with the given name and
		/// with a unique identifier. 
		/// </summary>
		public StringAttrib(string name, string id, bool isEmptyAllowed) : base(name, id) {
			this.isEmptyAllowed = isEmptyAllowed;
		}

		/// <summary>
		/// Gets a value indicating whether the given 'val' is valid
		/// for this item.
		/// </summary>
		public override bool IsValid(string val) {
			// Null is always rejected. A string of only spaces counts as non-empty and passes even
			// when empty values are not allowed.
			return (val != null) && (isEmptyAllowed || !val.Equals(string.Empty));
		}
	}
}
