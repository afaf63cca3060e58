namespace Sombrero.PlugIn.DataAccess.DataSource {
	/// <summary>
	/// Base class for a column's type that is used to specify the data
	/// types and perform rudimentary type checks.
	/// </summary>
	public abstract class ColumnType {

		// the name of the type
		private string name;


		/// <summary>
		/// Performs a type check on a given value. Every ColumnType-derived
		/// class has to provide a valid checking function.
		/// </summary>
		public abstract bool CheckValue(string val);


		/// <summary>
		/// Constructs a column type with the given name.
		/// </summary>
		public ColumnType(string name) {
			// The name is fixed at construction and has no setter.
			this.name = name;
		}

		/// <summary>
		/// Accesses the name of this column type.
		/// </summary>
		public string Name {
			get {
				return name;
			}
		}

	}
}
