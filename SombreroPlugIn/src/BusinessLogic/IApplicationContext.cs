using System.Windows.Forms;
using System.Threading;
using Microsoft.DirectX.Direct3D;
using Sombrero.PlugIn.DataAccess.Logging;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Configuration.Attributes;


namespace Sombrero.PlugIn.BusinessLogic {
	/// <summary>
	/// Provides a context for the application framework that gives access to
	/// the low-level abstractions laying below. The context comprises logging
	/// facilities and factories for dialogs, 3d-devices and threads.
	/// </summary>
	/// <remarks>Every PlugIn must have access to this context.</remarks>
	public interface IApplicationContext {
		/// <summary>
		/// Creates a default configuration dialog using the given attribute list.
		/// </summary>
		IConfigDialog CreateConfigDialog(string title, params ConfigAttrib[] attributes);

		/// <summary>
		/// Creates a 3d-device with the given presentation parameters and assigns
		/// it to the control given by the 'display' reference.
		/// </summary>
		Device CreateDevice(Control display, PresentParameters parameters);

		/// <summary>
		/// Creates a new thread with the given ThreadStart delegate.
		/// </summary>
		Thread CreateThread(string id, ThreadStart threadStart);

		/// <summary>
		/// Accesses the error logging facility.
		/// </summary>
		ILogger ErrorLog {
			// ErrorLog and OutputLog cache their text for display in a text box, which can check
			// HasChanged to see new content.
			get;
		}

		/// <summary>
		/// Accesses the output logging facility.
		/// </summary>
		ILogger OutputLog {
			get;
		}

	}
}
