using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Sombrero.PlugIn.BusinessLogic;


namespace Sombrero.PlugIn.Gui {
	/// <summary>
	/// Base class for a IVisualization.
	/// </summary>
	public class VisualizationBase : Form, IVisualization, IPlugIn {

		/// <summary>
		/// The timeout is in milliseconds and is used for each lock attempt on the snapshot slot.
		/// </summary>
		protected static readonly int LOCKING_TIMEOUT = 100;

		/// <summary>
		/// The UpdateControl delegate is declared for marshalling drawing calls onto the UI thread.
		/// </summary>
		private delegate void UpdateControl();

		// designer components container
		private Container components;

		// the PlugIn's ApplicationContext 
		private IApplicationContext context;

		// the visualization's snapShot 
		private ISnapShot snapShot;
		/// <summary>
		/// The lock guards the single pending snapshot slot shared by Update and the worker thread.
		/// Only writer locks are taken, because both sides modify the slot.
		/// </summary>
		private ReaderWriterLock snapShotLock;

		// background thread to produce the designated Images
		private Thread workerThread;
		/// <summary>
		/// 1 while the worker sleeps for want of a snapshot. Update takes it back to 0 when it wakes
		/// the worker, so only that sleep is interrupted, never a wait for a lock while drawing.
		/// </summary>
		private int sleeping;

		/// <summary>
		/// Default constructor. 
		/// </summary>
		public VisualizationBase() : this(null) {
		}

		/// <summary>
		/// Constructs a IVisualization using the given ApplicationContext instance.
		/// </summary>
		public VisualizationBase(IApplicationContext context) {
			// InitializeComponent must run before the event handlers are attached, because it sets
			// up the form they act on.
			InitializeComponent();

			// member initialization
			this.context = context;
			this.snapShot = null;
			// The lock is created before any Update call can arrive, because both Update and the
			// worker use it.
			this.snapShotLock = new ReaderWriterLock();
			this.workerThread = null;

			// event handling
			Closing += new CancelEventHandler(VisualizationBase_Closing);
			// Painting calls DrawDisplay on the UI thread, so DrawDisplay runs on both the UI
			// thread and the worker.
			Paint += new PaintEventHandler(VisualizationBase_Paint);
		}

		/// <summary>
		/// Cleans up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Only managed components are disposed here. The worker thread is not stopped by
			// Dispose.
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}
				
		/// <summary>
		/// Sets the properties of the form during
		/// the initialization phase.
		/// </summary>
		private void InitializeComponent() {
			this.SuspendLayout();

			AutoScaleBaseSize = new Size(5, 13);
			ClientSize = new Size(288, 270);
			DoubleBuffered = true;
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;

			this.ResumeLayout(false);
		}

		/// <summary>
		/// Accesses the ApplicationContext that is used for GUI and threading related tasks.
		/// </summary>
		protected IApplicationContext Context {
			get {
				return context;
			}
		}

		/// <summary>
		/// Must return true, if the current IVisualizationInfo is supported
		/// by this visualization method. Returns always true.
		/// </summary>
		public virtual bool IsSupported(IVisualizationInfo info) {
			return true;
		}

		/// <summary>
		/// Called once per update cycle.
		/// Default implementation ignores the call if there is still an image 
		/// calculation process running. Normally, this should never happen - 
		/// this is mainly just for protection against system or programming errors.
		/// </summary>
		public virtual void Update(ISnapShot snapShot) {
			// copy reference into a free slot

			try {
				// If the lock times out, AcquireWriterLock throws ApplicationException, which is
				// caught below.
				snapShotLock.AcquireWriterLock(LOCKING_TIMEOUT);
				try {
					// Only the latest snapshot is kept. A snapshot the worker has not yet taken is
					// overwritten, so intermediate cycles can be skipped.
					this.snapShot = snapShot;
				} finally {
					snapShotLock.ReleaseWriterLock();
				}
			} catch (ApplicationException) {
				// When the lock is busy, this update is dropped and the next Update call delivers
				// a newer snapshot.
				return;		// lock could not be obtained
							// ignore current snapshot
			}

			// The worker is created lazily on the first Update and is reused for every later
			// Update.
			if (workerThread == null) {
				// start background thread for image drawing
				workerThread = context.CreateThread(Name, new ThreadStart(CalculationProcess));
				// The thread comes from the context factory, which lets the application track and
				// name it.
				workerThread.Start();

				// This loop spins until the thread reports alive.
				do {
					// busy waiting for worker thread to start
				} while (!workerThread.IsAlive);
			} else {
				// if worker is asleep, get it up
				if (Interlocked.Exchange(ref sleeping, 0) == 1) {
					// Only a sleeping worker is woken. A busy worker picks up the new snapshot on
					// its next loop.
					workerThread.Interrupt();	// wake up the calculation process
				}
			}
		}

		/// <summary>
		/// Called once per update cycle. The default implementation does nothing.
		/// </summary>
		public virtual void DrawDisplay() {
		}

		/// <summary>
		/// (always runs in a background thread; issue: no access to gui-controls!)
		/// Called once per update cycle for performing all relevant computations
		/// that may take some time. The default implementation does nothing.
		/// Our suggestion: Compute display data here and hold it in some internal member(s). 
		/// Then use control.Invoke(update_control_delegate) 
		/// for On-Screen drawing of the data.
		/// </summary>
		public virtual void CalculateDisplay(ISnapShot snapShot) {
		}

		/// <summary>
		/// Typically called when some specific configuration or uservalue was changed: 
		/// When some things in your visuals are far from real-time update, 
		/// this allows you to react even in resting simulation state. It's also the 
		/// way to externally update if auto-update is turned off.
		/// This default implementation simply does nothing.
		/// </summary>
		public virtual void Reset() {
		}

		/// <summary>
		/// Called when the application is closing. The default implementation does nothing.
		/// </summary>
		public virtual void Terminate() {
		}

		/// <summary>
		/// Gets the name of this <c>IVisualization</c> that is used for the associated
		/// menu entry.
		/// </summary>
		public virtual string Name {
			// Subclasses should override Name, because the menu entry uses it and it must be valid
			// as a file name.
			get {
				return "VisualizationBase";
			}
		}

		/// <summary>
		/// Gets the unique identifier of this <c>IVisualization</c>.
		/// </summary>
		public virtual string Id {
			// Subclasses need their own Id, because the base value would make every plug-in look
			// alike.
			get {
				return "9FE86D6A-86C4-4906-BDFC-89934B559FD8";
			}
		}

		/// <summary>
		/// Runs as a background thread and handles the update cycle.
		/// </summary>
		private void CalculationProcess() {
			try {
				ISnapShot currentSnapShot;
				while (true) {
					// get snapshot
					try {
						// The writer lock is used because the worker clears the slot after reading
						// it.
						snapShotLock.AcquireWriterLock(LOCKING_TIMEOUT);
						try {
							currentSnapShot = this.snapShot;
							// Clearing the slot marks the snapshot as taken, so it is processed
							// only once.
							this.snapShot = null;
						} finally {
							snapShotLock.ReleaseWriterLock();
						}
					} catch (ApplicationException) {
						// A lock timeout means the loop retries at once without sleeping.
						continue;	// try again until the lock is obtained
					}

					if (currentSnapShot == null) {
						try {
							// The worker sleeps with no time limit. Only an Interrupt from Update
							// or an abort wakes it.
							Interlocked.Exchange(ref sleeping, 1);
							// A snapshot stored before the flag was set sent no interrupt, so it is
							// taken now unless Update has just claimed the flag to wake this sleep.
							if (this.snapShot != null && Interlocked.Exchange(ref sleeping, 0) == 1) {
								continue;
							}
							Thread.Sleep(System.Threading.Timeout.Infinite);
							continue;
						} catch (ThreadInterruptedException) {
							continue;  // jump out of sleep
						}
					}

					// calculate and draw the display
					CalculateDisplay(currentSnapShot);
					DrawDisplay();
				}
			} catch (ThreadAbortException) {
				// ResetAbort cancels the automatic rethrow of the abort, so the thread ends
				// quietly.
				Thread.ResetAbort();	// in order to avoid ugly exception messages
			}
		}

		/// <summary>
		/// Handles the closing of the visualization window.
		/// </summary>
		private void VisualizationBase_Closing(object sender, CancelEventArgs e) {
			// hide the window instead of closing it
			Hide();
			// Cancelling the close keeps the form and its worker alive, so the window can be shown
			// again.
			e.Cancel = true;
		}

		/// <summary>
		/// Handles the repaint request by calling the <c>DrawDisplay</c> method.
		/// </summary>
		private void VisualizationBase_Paint(object sender, PaintEventArgs e) {
			// DrawDisplay runs here and on the worker thread, so overrides must handle both
			// callers.
			DrawDisplay();
		}
	}
}
