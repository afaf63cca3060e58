namespace Sombrero.PlugIn.DataAccess.DataSource {
	/// <summary>
	/// A ColumnType that specifies a string type.
	/// </summary>
	public class StringType : ColumnType {

		/// <summary>
		/// Constructs a string column type with the given name.
		/// </summary>
		public StringType(string name) : base(name) {
		}


		/// <summary>
		/// Checks a given value if it is a valid string value.
		/// </summary>
		/// <remarks>Always returns true.</remarks>
		public override bool CheckValue(string val) {
			// Every value is accepted, null included.
			return true;
		}
	}
}
