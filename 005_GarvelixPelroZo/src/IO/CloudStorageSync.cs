using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Two-way sync of the user's files of some extensions between cloud storage and their local
	/// directories. The newer copy of a file wins; a file deleted in the cloud after its local copy
	/// last changed is deleted locally, and a file deleted or renamed locally is deleted in the cloud.
	/// Local files whose name starts with NoSync_ stay local.
	/// Go starts it; it ends with Succeeded or Failed, unless cancelled.
	/// </summary>
	internal class CloudStorageSync
	{
		private const string NoSyncPrefix = "NoSync_";

		public const string HeadingLocalOnly = "Local Only";

		private InternetConnectivity connectivity;
		private ExtensionLocalDirectoryMapping[] mappings;
		private bool cancelled;

		public event EventHandler Succeeded;
		public event EventHandler<ExceptionEventArgs> Failed;
		public event EventHandler<SyncStatusEventArgs> StatusUpdated;

		public CloudStorageSync(InternetConnectivity connectivity, params ExtensionLocalDirectoryMapping[] mappings)
		{
			this.connectivity = connectivity;
			this.mappings = mappings;
		}

		public static string AddNoSyncPrefix(string title)
		{
			return title.StartsWith(NoSyncPrefix, StringComparison.OrdinalIgnoreCase) ? title : NoSyncPrefix + title;
		}

		public static string StripNoSyncPrefix(string title)
		{
			return title.StartsWith(NoSyncPrefix, StringComparison.OrdinalIgnoreCase) ? title.Substring(NoSyncPrefix.Length) : title;
		}

		public static bool IsLocalFileExemptFromSyncing(string file)
		{
			return Path.GetFileName(file).StartsWith(NoSyncPrefix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// True once the sync has written or deleted a local file.
		/// </summary>
		public bool LocalChanges { get; private set; }

		/// <summary>
		/// The cloud's timestamp as the last listing reported it; MinValue until one has.
		/// </summary>
		public DateTime CloudTimestamp { get; private set; }

		/// <summary>
		/// No event is raised after this; a request already sent still completes.
		/// </summary>
		public void Cancel()
		{
			cancelled = true;
		}

		public async void Go()
		{
			try
			{
				foreach (ExtensionLocalDirectoryMapping mapping in mappings)
				{
					await SyncMapping(mapping);
					if (cancelled)
						return;
				}
			}
			catch (Exception ex)
			{
				if (!cancelled)
					Failed?.Invoke(this, new ExceptionEventArgs(ex));
				return;
			}

			if (!cancelled)
				Succeeded?.Invoke(this, EventArgs.Empty);
		}

		private void UpdateStatus(string status)
		{
			if (!cancelled)
				StatusUpdated?.Invoke(this, new SyncStatusEventArgs(status));
		}

		private async Task SyncMapping(ExtensionLocalDirectoryMapping mapping)
		{
			// Local deletions (a rename records the old name as deleted) go to the cloud first, so the
			// listing no longer offers those names for download; a record goes once the cloud has it.
			foreach (DeletedFileEntry deleted in DeletedFileManager.GetDeletedFiles(mapping.LocalDirectory, mapping.Extension.TrimStart('.')))
			{
				await new CloudStorageDeleteFileJob(deleted.Filename, deleted.Deleted).ExecuteAsync(connectivity);
				DeletedFileManager.RemoveDeletedInformation(Path.Combine(mapping.LocalDirectory, deleted.Filename));
			}

			UpdateStatus("Checking cloud storage...");
			var list = new CloudStorageListFilesJob(CloudStorageRoot.User, string.Empty, "*" + mapping.Extension, false) { IncludeDeleted = true };
			CloudStorageFile[] cloudFiles = await list.ExecuteAsync(connectivity);
			if (list.CloudTimestamp != DateTime.MinValue)
				CloudTimestamp = list.CloudTimestamp;
			if (cancelled)
				return;

			Directory.CreateDirectory(mapping.LocalDirectory);
			var localFiles = Directory.GetFiles(mapping.LocalDirectory, "*" + mapping.Extension)
				.Where(f => f.EndsWith(mapping.Extension, StringComparison.OrdinalIgnoreCase) && !IsLocalFileExemptFromSyncing(f))
				.ToDictionary(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase);
			var cloudByName = cloudFiles.ToDictionary(f => f.Name, StringComparer.OrdinalIgnoreCase);
			var deletedByName = new Dictionary<string, CloudStorageFile>(StringComparer.OrdinalIgnoreCase);
			foreach (CloudStorageFile deleted in list.DeletedFiles ?? new CloudStorageFile[0])
				deletedByName[deleted.Name] = deleted;

			var downloads = new List<CloudStorageFile>();
			var uploads = new List<string>();
			var localDeletions = new List<string>();

			foreach (CloudStorageFile cloudFile in cloudFiles)
			{
				string localFile;
				if (IsLocalFileExemptFromSyncing(cloudFile.Name))
					continue;
				if (!localFiles.TryGetValue(cloudFile.Name, out localFile))
					downloads.Add(cloudFile);
				else
				{
					DateTime localModified = File.GetLastWriteTimeUtc(localFile);
					if (CloudStorageFile.AreFileLastModifiedDatesEquivalent(cloudFile.LastModified, localModified))
						continue;
					if (cloudFile.LastModified > localModified)
						downloads.Add(cloudFile);
					else
						uploads.Add(localFile);
				}
			}

			foreach (KeyValuePair<string, string> local in localFiles)
			{
				if (cloudByName.ContainsKey(local.Key))
					continue;
				CloudStorageFile deleted;
				if (deletedByName.TryGetValue(local.Key, out deleted) && deleted.LastModified > File.GetLastWriteTimeUtc(local.Value))
					localDeletions.Add(local.Value);
				else
					uploads.Add(local.Value);
			}

			if (downloads.Count > 0)
			{
				UpdateStatus(string.Format("Downloading {0} file(s)...", downloads.Count));
				var get = new CloudStorageGetFilesJob(CloudStorageRoot.User, downloads.Select(f => f.Name).ToArray());
				CloudStorageFile[] downloaded = await get.ExecuteAsync(connectivity);
				if (cancelled)
					return;
				foreach (CloudStorageFile file in downloaded)
				{
					if (file == null || file.Contents == null)
						continue;
					string path = Path.Combine(mapping.LocalDirectory, Path.GetFileName(file.Name));
					File.WriteAllBytes(path, file.Contents);
					File.SetLastWriteTimeUtc(path, cloudByName[file.Name].LastModified);
					LocalChanges = true;
				}
			}

			foreach (string file in localDeletions)
			{
				File.Delete(file);
				LocalChanges = true;
			}

			if (uploads.Count > 0)
			{
				UpdateStatus(string.Format("Uploading {0} file(s)...", uploads.Count));
				var put = new CloudStoragePutFileJob(uploads.Select(CloudStoragePutFileModel.FromFile).ToArray());
				await put.ExecuteAsync(connectivity);
				if (put.CloudTimestamp != DateTime.MinValue)
					CloudTimestamp = put.CloudTimestamp;
			}
		}
	}
}
