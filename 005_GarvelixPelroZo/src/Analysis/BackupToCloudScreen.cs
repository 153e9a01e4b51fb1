using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Analysis
{
	/// <summary>
	/// Backs up the flight logs to cloud storage: each local log that the cloud lacks, or holds an
	/// older copy of, is uploaded one at a time. When all are up, the logs are marked clean and
	/// FinishedAction runs.
	/// </summary>
	internal class BackupToCloudScreen : ProgressViewController
	{
		private InternetConnectivity connectivity;

		public BackupToCloudScreen(InternetConnectivity connectivity)
		{
			this.connectivity = connectivity;
			this.Title = Properties.LanguageStrings.ButtonBackupAllToCloud;
		}

		/// <summary>
		/// Runs after a successful backup; null for none.
		/// </summary>
		public Action FinishedAction { get; set; }

		/// <summary>
		/// The local logs (full paths) that are not in the cloud with the same or a later time.
		/// </summary>
		public static List<string> GetLogsToUpload(string[] localFiles, CloudStorageFile[] cloudFiles)
		{
			Dictionary<string, DateTime> inCloud = new Dictionary<string, DateTime>(StringComparer.InvariantCultureIgnoreCase);
			foreach (CloudStorageFile file in cloudFiles)
			{
				inCloud[file.Name] = file.LastModified;
			}

			List<string> result = new List<string>();
			foreach (string file in localFiles)
			{
				DateTime cloudModified;
				if (!inCloud.TryGetValue(Path.GetFileName(file), out cloudModified)
					|| !CloudStorageFile.AreFileLastModifiedDatesEquivalent(cloudModified, File.GetLastWriteTimeUtc(file)) && cloudModified < File.GetLastWriteTimeUtc(file))
				{
					result.Add(file);
				}
			}

			return result;
		}

		/// <summary>
		/// async void: every failure is shown on the screen instead of escaping.
		/// </summary>
		public async override void OnAppearing()
		{
			base.OnAppearing();

			ProgressVisible = true;
			Status = Properties.LanguageStrings.StatusPleaseWait;

			try
			{
				CloudStorageFile[] cloudFiles = await new CloudStorageListFilesJob(CloudStorageRoot.User, string.Empty, "*.flightlog", false).ExecuteAsync(connectivity);
				List<string> toUpload = GetLogsToUpload(FileSystem.GetFiles(StorageServices.Instance.LogsPath, "*.flightlog"), cloudFiles);

				for (int i = 0; i < toUpload.Count; i++)
				{
					if (Dismissed)
					{
						return;
					}

					Status = Path.GetFileNameWithoutExtension(toUpload[i]);
					Progress = (float)i / toUpload.Count;
					await new CloudStoragePutFileJob(new[] { CloudStoragePutFileModel.FromFile(toUpload[i]) }).ExecuteAsync(connectivity);
				}
			}
			catch (Exception ex)
			{
				ShowFinishedWithError(ex.Message);
				return;
			}

			if (Dismissed)
			{
				return;
			}

			Progress = 1;
			SavedFlightLog.MarkFlightlogsClean();
			ShowFinishedWithSuccess(string.Empty);

			if (FinishedAction != null)
			{
				FinishedAction();
			}
		}
	}
}
