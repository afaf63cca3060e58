using System;


namespace Sombrero.PlugIn.BusinessLogic.Configuration.Attributes {
	/// <summary>
	/// Implements a configuration attribute for boolean values that
	/// can either be true or false.
	/// </summary>
	public class BoolAttrib : ConfigAttrib {

		/// <summary>
		/// Constructs a configuration item with the given name and
		/// with a unique identifier.
		/// </summary>
		public BoolAttrib(string name, string id) : base(name, id) {
		}

		/// <summary>
		/// Gets a value indicating whether the given 'val' is valid
		/// for this item.
		/// </summary>
		public override bool IsValid(string val) {

			// Any parse failure counts as invalid, including a null input. Parsing ignores case
			// and surrounding white space, so "TRUE" and " false " both pass.
			try {
				bool.Parse(val);
			} catch (Exception) {
				return false;
			}

			return true;
		}
	}
}
