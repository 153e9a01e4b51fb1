using System;
using System.Threading.Tasks;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// The callback form of a cloud job: Go runs the job and hands its outcome to the delegate
	/// given to the job's constructor. A job built with a delegate runs through its ExecuteAsync;
	/// an older job gives a queued query whose reply it reads in JobFinished.
	/// </summary>
	abstract partial class CloudStorageJob
	{
		private Func<InternetConnectivity, Task> execute;
		private Action<CloudStorageResponseType> finished;
		private CloudStorage cloudStorage;

		/// <summary>
		/// The older single-file requests, which name their action in the query string.
		/// </summary>
		protected string ServiceUrl
		{
			get { return InternetConnectivity.GetUrlForApi(ServiceUrlNew) + "GetFile?na" + ServiceUrlSuffix; }
		}

		protected void SetFinishedDelegate(Func<InternetConnectivity, Task> execute, Action<CloudStorageResponseType> finished)
		{
			this.execute = execute;
			this.finished = finished;
		}

		/// <summary>
		/// Runs the job for the cloud storage service, which is freed for its next job before the
		/// outcome is reported.
		/// </summary>
		public void Go(CloudStorage cloudStorage)
		{
			this.cloudStorage = cloudStorage;
			Go(cloudStorage.ConnectivityQueue);
		}

		/// <summary>
		/// A CloudException reports its own status; any other failure, the connection or
		/// subscription error.
		/// </summary>
		public async void Go(ConnectivityQueue connectivity)
		{
			if (execute == null)
			{
				QueuedServerQuery query = (QueuedServerQuery)CreateDownloadDataJob();
				query.FinishedUiThread += (sender, e) =>
				{
					Release();
					JobFinished(e);
				};
				connectivity.EnqueueJob(query);
				return;
			}

			CloudStorageResponseType status = CloudStorageResponseType.OK;
			try
			{
				await execute(connectivity.Connectivity);
			}
			catch (CloudException ex)
			{
				status = ex.ResponseType;
			}
			catch (Exception)
			{
				status = CloudStorageResponseType.ConnectionOrSubscriptionError;
			}
			Release();
			// The user's storage changed elsewhere since the last sync when its timestamp differs; none is
			// reported while a sync runs (that sync records its own).
			if (status == CloudStorageResponseType.OK && root == CloudStorageRoot.User && CloudTimestamp != DateTime.MinValue && CloudStorageSyncManager.Instance?.IsSyncing == false)
				CloudStorageSyncManager.Instance.NotifyCloudTimestamp(CloudTimestamp);
			finished(status);
		}

		private void Release()
		{
			if (cloudStorage != null)
			{
				cloudStorage.CurrentJob = null;
			}
		}

		protected virtual void JobFinished(ServerQueryFinishedEventArgs e)
		{
		}
	}

	partial class CloudStoragePutFileJob
	{
		public CloudStoragePutFileJob(string filename, byte[] contents, DateTime lastModified, CloudStorageDelegate<CloudStoragePutFileJob> finishedDelegate)
			: this(filename, contents, lastModified)
		{
			SetFinishedDelegate(ExecuteAsync, status => finishedDelegate(this, status));
		}
	}

	partial class CloudStorageListFilesJob
	{
		public CloudStorageListFilesJob(CloudStorageRoot root, string directory, string pattern, CloudStorageDelegate<CloudStorageListFilesJob> finishedDelegate)
			: this(root, directory, pattern, false)
		{
			SetFinishedDelegate(ExecuteAsync, status => finishedDelegate(this, status));
		}
	}

	partial class CloudStorageGetFilesJob
	{
		public CloudStorageGetFilesJob(CloudStorageRoot root, string[] filenames, CloudStorageDelegate<CloudStorageGetFilesJob> finishedDelegate)
			: this(root, filenames)
		{
			SetFinishedDelegate(ExecuteAsync, status => finishedDelegate(this, status));
		}
	}

	partial class CloudStorageMoveFileJob
	{
		public CloudStorageMoveFileJob(string oldFilename, string newFilename, CloudStorageDelegate<CloudStorageMoveFileJob> finishedDelegate)
			: this(oldFilename, newFilename)
		{
			SetFinishedDelegate(ExecuteAsync, status => finishedDelegate(this, status));
		}
	}

	partial class CloudStorageDeleteFileJob
	{
		public CloudStorageDeleteFileJob(string filename, CloudStorageDelegate<CloudStorageDeleteFileJob> finishedDelegate)
			: this(filename)
		{
			SetFinishedDelegate(ExecuteAsync, status => finishedDelegate(this, status));
		}
	}
}
