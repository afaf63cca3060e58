/*
 * Holds the application-wide state behind one lazily created instance: the current data source,
 * standardizer, SOM and learn parameters, plus the error and output loggers.
 * BusinessManager.CreateSom writes the data source, standardizer and SOM here. GetSnapShot reads
 * all four fields and returns null until each is set. The class also creates configuration dialogs
 * and Direct3D devices, and registers threads by id. Registering a new thread under an existing id
 * aborts the old one, and AbortAllThreads stops the trainer and every registered thread.
 */
using System.Windows.Forms;
using System.Threading;
using System.Collections;

using Microsoft.DirectX.Direct3D;

using Sombrero.PlugIn.DataAccess.DataSource;
using Sombrero.PlugIn.DataAccess.Standardization;
using Sombrero.PlugIn.DataAccess.Logging;
using Sombrero.PlugIn.BusinessLogic;
using Sombrero.PlugIn.BusinessLogic.Configuration;
using Sombrero.PlugIn.BusinessLogic.Configuration.Attributes;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.BusinessLogic.Learning;
using Sombrero.BusinessLogic.Som;
using Logger = Sombrero.DataAccess.Logging.Logger;
using ConfigDialog = Sombrero.Gui.Dialogs.ConfigDialog;

namespace Sombrero.BusinessLogic
{
	/// <summary>
	/// 
	/// </summary>
	public class ApplicationContext : IApplicationContext
	{
		/// <summary>
		/// 
		/// </summary>
		private static ApplicationContext instance;
		/// <summary>
		/// 
		/// </summary>
		private Hashtable threads;
		/// <summary>
		/// 
		/// </summary>
		private IDataSource dataSource;
		/// <summary>
		/// 
		/// </summary>
		private IStandardizer standardizer;
		/// <summary>
		/// 
		/// </summary>
		private ILearnParams learnParams;
		/// <summary>
		/// 
		/// </summary>
		private ISom som;
		/// <summary>
		/// 
		/// </summary>
		private Logger errorLog;
		/// <summary>
		/// 
		/// </summary>
		private Logger outputLog;

		/// <summary>
		/// 
		/// </summary>
		private ApplicationContext ()
		{
			// Maps an id string to the last Thread created under it; entries are overwritten but
			// never removed here, so AbortAllThreads visits one thread per distinct id ever used.
			this.threads		= new Hashtable ();
			// These four stay null until assigned through their properties, and GetSnapShot
			// returns null while any of them is null.
			this.dataSource		= null;
			this.standardizer	= null;
			this.som			= null;
			this.learnParams	= null;
			// The loggers are taken from Logger's static instances once, at construction, and
			// exposed read-only through ErrorLog and OutputLog.
			this.errorLog		= Logger.ErrorLog;
			this.outputLog		= Logger.OutputLog;
		}

		/// <summary>
		/// 
		/// </summary>
		public static ApplicationContext Instance
		{
			get
			{
				// The instance is created on first access, so the constructor runs the first time
				// any caller reads Instance.
				if (instance == null) 
				{
					instance = new ApplicationContext ();
				}
				return instance;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="title"></param>
		/// <param name="attributes"></param>
		/// <returns></returns>
		public IConfigDialog CreateConfigDialog (string title, params ConfigAttrib[] attributes)
		{
			return new ConfigDialog (title, attributes);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="display"></param>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public Microsoft.DirectX.Direct3D.Device CreateDevice (Control display, PresentParameters parameters)
		{
			Device device;
			try
			{
				// Creates a hardware device on the default adapter with software vertex
				// processing, bound to the given control.
				device = new Microsoft.DirectX.Direct3D.Device (Manager.Adapters.Default.Adapter, 
					Microsoft.DirectX.Direct3D.DeviceType.Hardware, 
					display, 
					Microsoft.DirectX.Direct3D.CreateFlags.SoftwareVertexProcessing, 
					parameters);
			}
			catch (Microsoft.DirectX.DirectXException e)
			{
				// A DirectXException is logged with message and stack trace and then swallowed, so
				// callers get null instead of an exception and must check the result.
				errorLog.WriteLine ("An error occured while initializing Direct3D device!\r\nMessage: {0}\r\nTrace: {1}", 
					e.Message,
					e.StackTrace);
				device = null;
			}
			return device;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="id"></param>
		/// <param name="threadStart"></param>
		/// <returns></returns>
		public Thread CreateThread (string id, ThreadStart threadStart)
		{
			// The Hashtable indexer yields null for an unknown id, so only a reused id leads to an
			// abort.
			if (threads [id] != null)
			{
				// AbortThread returns at once if the old thread was never started or has already
				// ended; otherwise it aborts the thread and blocks until it exits.
				AbortThread ((Thread)threads [id]);
			}
			// The thread is returned unstarted; the caller must call Start on it.
			Thread thread = new Thread (threadStart);
			threads [id] = thread;
			return thread;
		}

		/// <summary>
		/// 
		/// </summary>
		public ISom Som
		{
			get
			{
				return som;
			}
			set
			{
				som = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IDataSource DataSource
		{
			get
			{
				return dataSource;
			}
			set
			{
				dataSource = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public IStandardizer Standardizer
		{
			get
			{
				return standardizer;
			}
			set
			{
				standardizer = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public ILearnParams LearnParams
		{
			get
			{
				return learnParams;
			}
			set
			{
				learnParams = value;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public ILogger ErrorLog
		{
			get
			{
				return errorLog;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public ILogger OutputLog
		{
			get
			{
				return outputLog;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="thread"></param>
		public void AbortThread (Thread thread)
		{
			// Threads that are unstarted, already stopped or aborted are skipped, so Abort and Join
			// only run on threads started and not yet finished.
			ThreadState state = thread.ThreadState;
			// Unstarted is a flag that can be combined with other states, so it is tested bitwise,
			// while Stopped and Aborted are compared exactly.
			if ((state & ThreadState.Unstarted) != 0 ||
				state == ThreadState.Stopped || 
				state == ThreadState.Aborted)
			{
				return;
			}
			thread.Abort ();
			thread.Join (); // wait for the thread to really finish
		}

		/// <summary>
		/// 
		/// </summary>
        public void AbortAllThreads()
        {
            // The trainer runs on a BackgroundWorker that is not in the threads table, so it is
            // stopped separately; Trainer.Stop blocks until the worker reports Stopped. Reading
            // BusinessManager.Instance here creates that manager, and loads its plug-in lists, if
            // it does not exist yet.
            BusinessManager.Instance.Trainer.Stop();
            foreach (Thread thread in threads.Values)
            {
                AbortThread(thread);
            }
        }
        public ISnapShot GetSnapShot()
        {
            if (som == null || learnParams == null || dataSource == null || standardizer == null)
            {
                return null;
            }
            // CurrentIndex can be negative, for example -1 before the data source has advanced; it
            // is clamped to 0 so the snapshot holds a usable row index.
            int currentIndex = this.dataSource.CurrentIndex;
            if (currentIndex < 0)
            {
                currentIndex = 0;
            }
            // The references returned by the properties are passed without calling Clone or Copy,
            // which Trainer.TakeSnapShot does.
            return new SnapShot(som, this.learnParams, this.dataSource.DataPool, this.standardizer.StandardizedPool, currentIndex, this.standardizer.NameColumn);
        }
    }
}
