/*
 * Runs background download jobs one at a time while the device is idle: online, no GPS device
 * open, no job running, and at least two minutes since the last failure. When a connectivity
 * change, GPS change or NotifyChange finds it ready, it raises FishForJobs repeatedly, passing
 * each handler's State into the next round, and awaits each job it is given. A failure records the
 * time and starts a two-minute timer that checks readiness again. The loop ends when no handler
 * supplies a job or readiness is lost.
 */
using System;
using System.Threading.Tasks;
using Garvelix.Aviation;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Briefing
{
	class IdleFileDownloader
	{
		private ConnectivityQueue connectivity;
		private GpsServices gpsServices;
		private IDataManagerHost host;
		private IdleJob currentJob;
		/// <summary>
		/// MinValue means no failure yet, so the first readiness check passes this test.
		/// </summary>
		private DateTime lastDownloadError = DateTime.MinValue;
		private IndependentTimer retryTimer;

		public event EventHandler<IdleFileDownloadFishEventArgs> FishForJobs;

		public IdleFileDownloader(ConnectivityQueue connectivity, GpsServices gpsServices, IDataManagerHost host)
		{
			this.connectivity = connectivity;
			this.gpsServices = gpsServices;
			this.host = host;

			connectivity.OfflineChanged += OnEligibilityChanged;
			gpsServices.DeviceStateChanged += OnEligibilityChanged;

			retryTimer = new IndependentTimer(TimeSpan.FromMinutes(2));
			retryTimer.Tick += OnRetryTimerTick;
		}

		protected virtual void OnFishForJobs(IdleFileDownloadFishEventArgs e)
		{
			if (FishForJobs != null)
			{
				FishForJobs(this, e);
			}
		}

		public ConnectivityQueue ConnectivityQueue => connectivity;

		public IDataManagerHost Host => host;

		private bool ReadyToDownload()
		{
			return
				!connectivity.Offline && currentJob == null && DateTime.UtcNow > lastDownloadError.AddMinutes(2) && !gpsServices.IsDeviceOpen
				;
		}

		private void OnRetryTimerTick(object sender, EventArgs e)
		{
			// Stopped first, so it fires once per failure and restarts only after another failure.
			retryTimer.Stop();
			OnEligibilityChanged(sender, e);
		}

		void OnEligibilityChanged(object sender, EventArgs e)
		{
			if (ReadyToDownload())
			{
				GoFishing();
			}
		}

		public void NotifyChange()
		{
			OnEligibilityChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Called without awaiting; while a job runs, currentJob is set and ReadyToDownload is
		/// false, so no second loop starts.
		/// </summary>
		private async void GoFishing()
		{
			object state = null;

			while (true)
			{
				IdleFileDownloadFishEventArgs e = new IdleFileDownloadFishEventArgs(state);

				OnFishForJobs(e);

				if (e.Job == null)
				{
					// OK all done.
					return;
				}

				// State carries whatever the previous handler stored, so handlers can continue
				// from where the last job left off.
				state = e.State;

				currentJob = e.Job;

				Exception exception = null;

				try
				{
					await currentJob.ExecuteJob(state);
				}
				catch (Exception ex)
				{
					exception = ex;
				}

				// Cleared before the readiness check below, which requires no current job.
				currentJob = null;

				if (exception != null)
				{
					// A failure ends the loop and the timer retries later. Success fishes again
					// straight away while still ready.
					lastDownloadError = DateTime.UtcNow;
					retryTimer.Start();
					break;
				}
				else
				{
					exception = null;
					if (!ReadyToDownload())
					{
						break;
					}
				}
			}
		}
	}

	class IdleFileDownloadFinishedEventArgs : EventArgs
	{
		private ServerQueryFinishedEventArgs finishedEventArgs;
		private bool retryImmediately;

		public IdleFileDownloadFinishedEventArgs(ServerQueryFinishedEventArgs finishedEventArgs)
		{
			this.finishedEventArgs = finishedEventArgs;
		}

		public ServerQueryFinishedEventArgs FinishedEventArgs => finishedEventArgs;

		public bool RetryImmediately { get { return retryImmediately; } set { retryImmediately = value; } }
	}

	abstract class IdleJob
	{
		public abstract Task ExecuteJob(object state);
	}

	/// <summary>
	/// A handler sets Job to supply work and may update State; leaving Job null ends the loop.
	/// </summary>
	class IdleFileDownloadFishEventArgs : EventArgs
	{
		public object State { get; set; }

		public IdleJob Job { get; set; }

		public IdleFileDownloadFishEventArgs(object state)
		{
			State = state;
		}
	}
}
