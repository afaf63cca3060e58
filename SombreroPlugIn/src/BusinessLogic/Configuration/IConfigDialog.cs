using System.Windows.Forms;


namespace Sombrero.PlugIn.BusinessLogic.Configuration {
	/// <summary>
	/// Specifies the interface a configuration dialog implementation
	/// must provide.
	/// </summary>
	public interface IConfigDialog {

		/// <summary>
		/// Pops up the configuration dialog.
		/// </summary>
		DialogResult ShowDialog();

		/// <summary>
		/// Accesses the configuration property set that was applied
		/// by the user via the dialog.
		/// </summary>
		PropertyList Configuration {
			// Read Configuration only after ShowDialog has returned a result.
			get;
		}
	}
}
