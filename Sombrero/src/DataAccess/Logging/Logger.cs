using System;
using System.IO;
using System.Text;

using Sombrero.PlugIn.DataAccess.Logging;

namespace Sombrero.DataAccess.Logging
{
	/// <summary>
	/// Caches the lines written to it for a text box; as no window shows the logs, each line
	/// also goes to the console. Safe to use from several threads.
	/// </summary>
	public class Logger : ILogger
	{
		/// <summary>
		/// 
		/// </summary>
		private static readonly Logger errorLog = new Logger (Console.Error);
		/// <summary>
		/// 
		/// </summary>
		private static readonly Logger outputLog = new Logger (Console.Out);
		/// <summary>
		/// 
		/// </summary>
		private StringBuilder text;
		/// <summary>
		/// 
		/// </summary>
		private TextWriter console;
		/// <summary>
		/// 
		/// </summary>
		private bool hasChanged;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="console"></param>
		private Logger (TextWriter console)
		{
			this.text		= new StringBuilder ();
			this.console	= console;
			this.hasChanged	= false;
		}

		/// <summary>
		/// 
		/// </summary>
		public static Logger ErrorLog
		{
			get
			{
				return errorLog;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public static Logger OutputLog
		{
			get
			{
				return outputLog;
			}
		}

		/// <summary>
		/// The cached text; reading it clears HasChanged.
		/// </summary>
		public string Text
		{
			get
			{
				lock (this)
				{
					hasChanged = false;
					return text.ToString ();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void WriteLine ()
		{
			WriteLine ("");
		}

		/// <summary>
		/// 
		/// </summary>
		public void WriteLine (string text)
		{
			lock (this)
			{
				this.text.AppendLine (text);
				this.hasChanged = true;
				console.WriteLine (text);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void WriteLine (string text, object arg0)
		{
			WriteLine (string.Format (text, arg0));
		}

		/// <summary>
		/// 
		/// </summary>
		public void WriteLine (string text, params object[] args)
		{
			WriteLine (string.Format (text, args));
		}

		/// <summary>
		/// 
		/// </summary>
		public bool HasChanged
		{
			get
			{
				lock (this)
				{
					return hasChanged;
				}
			}
		}
	}
}
