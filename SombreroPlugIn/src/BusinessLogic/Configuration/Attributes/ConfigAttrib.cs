namespace Sombrero.PlugIn.BusinessLogic.Configuration.Attributes {
	/// <summary>
	/// Abstract basis class for different types of configuration
	/// values.
	/// </summary>
	public abstract class ConfigAttrib {

		// the readable name of the configuration item		
		private string name;
		// the unique identifier of the configuration item
		private string id;
		// help text telling the user, what this item can be used for
		private string helpText;
		// the default value for this item
		private string defaultValue;


		/// <summary>
		/// Constructs a configuration item with the given name and
		/// with a unique identifier.
		/// </summary>
		public ConfigAttrib(string name, string id) {
			// Name and id are required here, while help text and default start as null and are
			// filled in through their setters after construction.
			this.name = name;
			this.id = id;
			this.helpText = null;
			this.defaultValue = null;
		}

		/// <summary>
		/// Returns the unique identifier of this item.
		/// </summary>
		public string Id {
			// The id, not the name, is the key that configuration values are stored under in a
			// PropertyList.
			get {
				return id;
			}
		}

		/// <summary>
		/// Returns the readable name of this item.
		/// </summary>
		public string Name {
			get {
				return name;
			}
		}

		/// <summary>
		/// Accesses the help text explaining the usage of this item.
		/// </summary>
		public string HelpText {
			get {
				return helpText;
			}
			// A null help text is allowed and is the initial state.
			set {
				helpText = value;
			}
		}

		/// <summary>
		/// Accesses the default value of this item.
		/// </summary>
		public string Default {
			get {
				return defaultValue;
			}
			// The default is kept as a string and is not checked against IsValid here.
			set {
				defaultValue = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the given 'val' is valid
		/// for this item.
		/// </summary>
		public abstract bool IsValid(string val);
	}
}
