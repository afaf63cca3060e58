using System;
using System.Threading;
using System.ComponentModel;
using System.Data;

using Sombrero.PlugIn.BusinessLogic;
using Sombrero.DataAccess.Logging;
using Sombrero.PlugIn.BusinessLogic.Som;
using Sombrero.PlugIn.DataAccess.DataSource;
using Sombrero.PlugIn.DataAccess.Standardization;
using Sombrero.BusinessLogic.Som;

namespace Sombrero.BusinessLogic.Learning
{
	/// <summary>
	/// 
	/// </summary>
	public class Trainer
	{
		/// <summary>
		/// 
		/// </summary>
		private TrainerState state;
		/// <summary>
		/// 
		/// </summary>
		private BackgroundWorker worker;
		/// <summary>
		/// 
		/// </summary>
		private ReaderWriterLock stateLock;
		/// <summary>
		/// 
		/// </summary>
		private ReaderWriterLock pauseLock;
		/// <summary>
		/// 
		/// </summary>
		private Som.Som som;
		/// <summary>
		/// 
		/// </summary>
		private LearnParams learnParams;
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
		private bool pauseRequested;
		/// <summary>
		/// Set once the GUI thread has handled the last step's progress report.
		/// </summary>
		private AutoResetEvent stepShown;
		/// <summary>
		/// Set by Start when the stopped worker is still busy; its completion callback then starts the new run.
		/// </summary>
		private bool restartPending;
		/// <summary>
		/// The context of the thread that called Start, where StateChanged is raised like the worker's events.
		/// </summary>
		private SynchronizationContext guiContext;

		/// <summary>
		/// 
		/// </summary>
		public Trainer ()
		{
			// The state is guarded by stateLock and the pause flag by pauseLock; each acquire
			// times out after RW_TIMEOUT milliseconds.
			this.state			= TrainerState.NotStarted;
			this.stateLock		= new ReaderWriterLock ();
			this.pauseLock		= new ReaderWriterLock ();
			this.som			= null;
			this.learnParams	= null;
			this.dataSource		= null;
			this.standardizer	= null;
			this.pauseRequested	= false;
			this.stepShown		= new AutoResetEvent (false);

			// Cancellation is cooperative: DoWork polls CancellationPending between steps.
			this.worker = new BackgroundWorker ();
			this.worker.WorkerReportsProgress		= true;
			this.worker.WorkerSupportsCancellation	= true;
			this.worker.DoWork				+= new DoWorkEventHandler			(worker_DoWork);
			this.worker.ProgressChanged		+= new ProgressChangedEventHandler	(worker_ProgressChanged);
			this.worker.RunWorkerCompleted	+= new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public TrainerState State
		{
			get
			{
				try
				{
					this.stateLock.AcquireReaderLock (RW_TIMEOUT);
					try
					{
						return this.state;
					}
					finally
					{
						this.stateLock.ReleaseReaderLock ();
					}
				}
				catch (ApplicationException e)
				{
					Logger.ErrorLog.WriteLine ("A timeout occured when trying to read trainer state. " +
						"Trace: {0}", e.StackTrace);
					// On a lock timeout this logs and returns Unknown instead of throwing. Stop
					// matches no case for Unknown and does nothing; Start matches none either and
					// goes on to start the worker.
					return TrainerState.Unknown;
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		protected bool PauseRequested
		{
			get
			{
				try
				{
					this.pauseLock.AcquireReaderLock (RW_TIMEOUT);
					try
					{
						return this.pauseRequested;
					}
					finally
					{
						this.pauseLock.ReleaseReaderLock ();
					}
				}
				catch (ApplicationException e)
				{
					Logger.ErrorLog.WriteLine ("A timeout occured when trying to read from pause requested state. " +
						"Trace: {0}", e.StackTrace);
					// A timed-out read counts as no pause request, so a paused worker would
					// resume.
					return false;
				}
			}
			set
			{
				try
				{
					this.pauseLock.AcquireWriterLock (RW_TIMEOUT);
					try
					{
						this.pauseRequested = value;
					}
					finally
					{
						this.pauseLock.ReleaseWriterLock ();
					}
				}
				catch (ApplicationException e)
				{
					Logger.ErrorLog.WriteLine ("A timeout occured when trying to write to pause requested state. " +
						"Trace: {0}", e.StackTrace);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public event TrainingEventHandler StepComplete;
		/// <summary>
		/// 
		/// </summary>
		public event TrainingEventHandler TrainingComplete;
		/// <summary>
		/// 
		/// </summary>
		public event StateEventHandler StateChanged;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="som"></param>
		/// <param name="learnParams"></param>
		/// <param name="dataSource"></param>
		/// <param name="standardizer"></param>
		public void Start (Som.Som som, LearnParams learnParams, IDataSource dataSource, IStandardizer standardizer)
		{
			TrainerState state = this.State;
			switch (state)
			{
			case TrainerState.NotStarted: 
				break;
			case TrainerState.Running: 
			case TrainerState.Paused: 
				// Stop blocks until the worker reaches Stopped, but the worker stays busy until
				// its completion callback has run on this thread.
				Stop ();
				break;
			case TrainerState.Stopped: 
				break;
			}
			this.som			= som;
			this.learnParams	= learnParams;
			this.dataSource		= dataSource;
			this.standardizer	= standardizer;
			this.guiContext		= AsyncOperationManager.SynchronizationContext;
			lock (this.worker)
			{
				// A worker still busy is started again by its completion callback.
				this.restartPending = this.worker.IsBusy;
				if (!this.restartPending)
				{
					this.worker.RunWorkerAsync ();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void Stop ()
		{
			// A run that Start left to the busy worker's completion callback is not started.
			this.restartPending = false;
			TrainerState state = this.State;
			switch (state)
			{
			case TrainerState.NotStarted: 
				break;
			case TrainerState.Running: 
			case TrainerState.Paused: 
				// The pause flag is cleared after cancelling so a paused worker leaves its wait
				// loop and sees the cancellation. Without this, the wait below never ends.
				this.worker.CancelAsync ();
				this.PauseRequested = false;
				// Spins until the worker writes Stopped. The calling thread is blocked until then.
				while (this.State != TrainerState.Stopped) 
				{
					Thread.Sleep (0);
				}
				break;
			case TrainerState.Stopped: 
				break;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void Pause ()
		{
			TrainerState state = this.State;
			// Only a running trainer can pause. The request takes effect after the current step
			// finishes.
			if (state != TrainerState.Running)
			{
				return;
			}
			this.PauseRequested = true;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="learnParams"></param>
		public void Continue (LearnParams learnParams)
		{
			TrainerState state = this.State;
			if (state != TrainerState.Paused)
			{
				return;
			}
			// The new parameters replace the old ones before the flag is released, so the resumed
			// steps use them.
			this.learnParams = learnParams;
			this.PauseRequested = false;
		}

		#region Event Handling

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected void OnStepComplete (TrainingEventArgs e)
		{
			if (StepComplete != null)
			{
				StepComplete (this, e);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected void OnTrainingComplete (TrainingEventArgs e)
		{
			if (TrainingComplete != null)
			{
				TrainingComplete (this, e);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="e"></param>
		protected void OnStateChanged (StateEventArgs e)
		{
			if (StateChanged != null)
			{
				StateChanged (this, e);
			}
		}

		#endregion

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		private ISnapShot TakeSnapShot ()
		{
			// Copies are taken so event handlers on another thread do not see the worker's later
			// changes. The learn parameters are cloned shallowly.
			return new SnapShot (this.som.Clone (), this.learnParams.Clone (), this.dataSource.DataPool.Copy (), this.standardizer.StandardizedPool.Copy (), dataSource.CurrentIndex, standardizer.NameColumn);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="state"></param>
		private void UpdateState (TrainerState state)
		{
			TrainerState oldState = this.State;
			if (oldState != state)
			{
				try
				{
					this.stateLock.AcquireWriterLock (RW_TIMEOUT);
					try
					{
						this.state = state;
					}
					finally
					{
						this.stateLock.ReleaseWriterLock ();
					}
					// Posted to the starting thread, as the worker's progress and completion are.
					StateEventArgs args = new StateEventArgs (state, oldState);
					this.guiContext.Post (delegate { this.OnStateChanged (args); }, null);
				}
				catch (ApplicationException e)
				{
					Logger.ErrorLog.WriteLine ("A timeout occured when trying to write to trainer state. " +
						"Trace: {0}", e.StackTrace);
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void worker_DoWork (object sender, DoWorkEventArgs e)
		{
			try
			{
				// The state becomes Running only here on the worker thread, so just after
				// RunWorkerAsync the State property may still report the earlier state.
				this.UpdateState (TrainerState.Running);
				BackgroundWorker worker = sender as BackgroundWorker;

				double[] input		= new double [this.standardizer.OutputDim];
				// Takes an initial snapshot so the completion check has data before the first step.
				ISnapShot snapShot = this.TakeSnapShot ();

				while (!worker.CancellationPending) // do training until the worker gets cancelled
				{
					// Check if training is completed
					if (this.learnParams.IsCompleted (snapShot))
					{
						break;
					}
				
					// Learn ...
					double radius = this.learnParams.LearnRadius;
					double rate = this.learnParams.LearnRate;

					// Spins until the data source yields a row.
					while (!this.dataSource.Next ())
					{
						Thread.Sleep (0);
					}
					int currentIndex		 = this.dataSource.CurrentIndex;
					this.standardizer.GetData (currentIndex, input);

					// 1. Find winner + distance
					double distance;
					int winner = this.som.GetWinnerNeuron (input, out distance);

					// 2. Determine neighbors + factors
					int[] neighbors;
					double[] neighborDistances;
					this.som.Topology.GetNeighborsAndDistances (winner, radius, out neighbors, out neighborDistances);
					double[] factors = this.learnParams.NeighborFunction.GetFactors (radius, neighborDistances);

					// 3. Updates neighbors + winner
					for (int i = 0, n = neighbors.Length; i < n; i++)
					{
						double factor = factors [i];
						double[] neuron = this.som [neighbors [i]];
						for (int j = 0, m = neuron.Length; j < m; j++)
						{
							double diff = input [j] - neuron [j];
							// Moves each neuron toward the input: a neuron value of 0.2, input 1.0,
							// factor 0.5 and rate 0.1 gives 0.2 + 0.8 × 0.05 = 0.24.
							neuron [j] += diff * factor * rate;
						}
					}
					this.som.UpdateWinners (this.standardizer);
					WinnerHistogram histogram = this.som.Histogram as WinnerHistogram;
					// The cast assumes the histogram is a WinnerHistogram; any other type gives null
					// here.
					histogram.Increase (winner);

					// 4. Reduce radius + rate
					this.learnParams.ReduceLearnRadius ();
					this.learnParams.ReduceLearnRate ();
					// The count is raised after both reductions, so the next completion check sees the
					// new count.
					this.learnParams.LearnSteps++;

					// Raise step complete event in gui thread
					snapShot = this.TakeSnapShot ();
					// Result keeps the latest snapshot for RunWorkerCompleted.
					e.Result = snapShot;
					// The percentage is a fixed 50 and does not measure progress; the snapshot carries
					// the data.
					worker.ReportProgress (50, snapShot);
					// Waits until the GUI has shown the step, so reports don't pile up in its message
					// queue faster than it handles them; Stop's cancellation ends the wait.
					while (!this.stepShown.WaitOne (10) && !worker.CancellationPending)
					{
					}

					// pause request?
					if (this.PauseRequested)
					{
						// Pause requests are checked only between steps.
						this.UpdateState (TrainerState.Paused);
						while (this.PauseRequested)
						{
							Thread.Sleep (0); // give up the rest of the time slice
						}
						this.UpdateState (TrainerState.Running);
					}
				} // while (!worker.CancellationPending)

				if (worker.CancellationPending)
				{
					// Marks the run as cancelled, so RunWorkerCompleted passes a null snapshot.
					e.Cancel = true;
				}
			}
			finally
			{
				// Stopped is written last, also when a step throws; Stop spins until it sees this value.
				this.UpdateState (TrainerState.Stopped);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void worker_ProgressChanged (object sender, ProgressChangedEventArgs e)
		{
			TrainingEventArgs ea = new TrainingEventArgs (e.UserState as ISnapShot);
			this.OnStepComplete (ea);
			this.stepShown.Set ();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void worker_RunWorkerCompleted (object sender, RunWorkerCompletedEventArgs e)
		{
			// Cancelled and Error are checked first because reading Result on such a run throws.
			if (e.Error != null)
			{
				Logger.ErrorLog.WriteLine ("The training stopped on an error: {0}", e.Error);
			}
			ISnapShot snapShot = e.Cancelled || e.Error != null ? null : e.Result as ISnapShot;
			TrainingEventArgs ea = new TrainingEventArgs (snapShot);
			this.OnTrainingComplete (ea);
			lock (this.worker)
			{
				if (this.restartPending)
				{
					this.restartPending = false;
					this.worker.RunWorkerAsync ();
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private static readonly int RW_TIMEOUT = 100;
	}
}
