namespace Sombrero.PlugIn.BusinessLogic.Configuration
{
	/// <summary>
	/// The IConfigurable interface declares the essential configuration mechanisms
	/// each PlugIn implementation must provide. 
	/// </summary>
	/// <remarks>
	/// Implementations of this interface create and use their own dialogs. However, the
	/// default dialog created by the application context can be used as a generic starting point.
	/// </remarks>
	public interface IConfigurable {
		/// <summary>
		/// Starts the configuration process and returns a value indicating whether
		/// the user canceled the process or not.
		/// </summary>
		bool Configure();

		/// <summary>
		/// Gets the configuration for use in other parts of the application.
		/// </summary>
		PropertyList GetConfiguration();

		/// <summary>
		/// Applies the given configuration file to this IConfigurable instance
		/// and returns a value indicating whether the configuration could be
		/// applied successfully.
		/// </summary>
		bool ApplyConfiguration(PropertyList configuration);

		/// <summary>
		/// Returns a value indicating if this IConfigurable object
		/// has got any options to set in a dialog. 
		/// Use this method to generate configuration dialog menu entries.
		/// </summary>
		bool IsConfigurable {
			// IsConfigurable decides whether a configuration menu entry is offered.
			get;
		}

		/// <summary>
		/// Returns a value indicating if this IConfigurable object
		/// has been completely configured and can be initialized.
		/// </summary>
		bool IsConfigured {
			// IsConfigured must be true before the plug-in can be initialized.
			get;
		}
	}
}
