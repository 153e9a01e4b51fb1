using System;
using System.Windows.Forms;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// A small window that downloads one plate into the plate cache, showing its progress. It
	/// closes with OK once the plate is saved, and with Cancel when the user stops it or the
	/// download fails (after saying why).
	/// </summary>
	internal class PlateDownloadingWindow : Form
	{
		private PlateFileManager plateFileManager;
		private ConnectivityQueue connectivityQueue;
		private AirfieldPlate plate;
		private PlateDownloadQuery query;
		private ProgressBar progressBar;

		public PlateDownloadingWindow(PlateFileManager plateFileManager, ConnectivityQueue connectivityQueue, AirfieldPlate plate)
		{
			this.plateFileManager = plateFileManager;
			this.connectivityQueue = connectivityQueue;
			this.plate = plate;

			Text = "Downloading " + plate.Name;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new System.Drawing.Size(320, 80);

			progressBar = new ProgressBar { Left = 12, Top = 12, Width = 296, Height = 20, Maximum = 100 };
			Button cancel = new Button { Text = "Cancel", Left = 233, Top = 44, Width = 75, DialogResult = DialogResult.Cancel };
			Controls.Add(progressBar);
			Controls.Add(cancel);
			CancelButton = cancel;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			query = new PlateDownloadQuery(plate);
			query.DownloadProgressBackgroundThread += OnDownloadProgress;
			query.FinishedBackgroundThread += OnDownloadFinished;
			query.Execute(connectivityQueue.Connectivity);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Closing before the download ends stops it; its end is then ignored.
			if (query != null)
			{
				query.DownloadProgressBackgroundThread -= OnDownloadProgress;
				query.FinishedBackgroundThread -= OnDownloadFinished;
				query.Cancel();
				query = null;
			}
			base.OnFormClosing(e);
		}

		private void OnDownloadProgress(object sender, ServerDownloadProgressEventArgs e)
		{
			// More bytes than the plate's size may arrive, so the bar stops at full.
			int percent = (int)Math.Min(100, 100L * e.BytesDownloaded / Math.Max(1, plate.Size));
			BeginInvoke(new Action(() => progressBar.Value = percent));
		}

		private void OnDownloadFinished(object sender, ServerQueryFinishedEventArgs e)
		{
			BeginInvoke(new Action(() =>
			{
				PlateDownloadQuery finished = query;
				if (finished == null)
					return;
				query = null;

				if (e.Exception != null)
				{
					finished.DeleteFile();
					UserInterfaceServices.Instance.ShowErrorMessage(e.Exception.Message);
					DialogResult = DialogResult.Cancel;
					return;
				}

				try
				{
					plateFileManager.SavePlateFile(plate, finished.TempFile);
				}
				catch (Exception ex)
				{
					UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					DialogResult = DialogResult.Cancel;
					return;
				}
				DialogResult = DialogResult.OK;
			}));
		}
	}
}
