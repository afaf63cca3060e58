namespace Sombrero.PlugIn.DataAccess.Logging {
	/// <summary>
	/// A ILogger instance is used to cache important messages and
	/// make them available for an outer TextBox.
	/// </summary>
	public interface ILogger {
		/// <summary>
		/// Writes a line feed to the cache.
		/// </summary>
		void WriteLine();
		/// <summary>
		/// Writes a line of text to the cache.
		/// </summary>
		void WriteLine(string text);
		/// <summary>
		/// Writes a formatted line of text to the cache.
		/// </summary>
		void WriteLine(string text, object arg0);
		/// <summary>
		/// Writes a formatted line of text to the cache.
		/// </summary>
		void WriteLine(string text, params object[] args);

		/// <summary>
		/// Gets a value indicating whether there has been new content
		/// written to the log or not.
		/// </summary>
		bool HasChanged {
			// HasChanged tells a text box whether new log content has been written since it last
			// looked.
			get;
		}

	}
}
