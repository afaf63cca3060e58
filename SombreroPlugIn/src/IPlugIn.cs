namespace Sombrero.PlugIn {
	/// <summary>
	/// The IPlugIn interface defines the essential attributes of a
	/// PlugIn implementation.
	/// </summary>
	/// <remarks>
	/// Every implementation of a IPlugIn instance must have a
	/// default-parameterless constructor.
	/// </remarks>
	public interface IPlugIn {
		/// <summary>
		/// Provides in the name of this PlugIn implementation. This
		/// name must be valid for file names on your target system.
		/// </summary>
		string Name {
			// The Name must be valid as a file name on the target system.
			get;
		}

		/// <summary>
		/// Provides a unique identifier that identifies this PlugIn implementation.
		/// </summary>
		string Id {
			// The Id should stay the same across runs so that saved settings can find the plug-in.
			get;
		}
	}
}
