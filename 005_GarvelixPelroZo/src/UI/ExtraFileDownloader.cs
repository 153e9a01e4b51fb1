using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Downloads one extra file (for example the UK postcode list) to a given path, showing its
	/// progress. The file is written under a temporary name and moved into place only when the
	/// download completes, so a failed or cancelled download leaves any earlier copy alone.
	/// Success is raised once the file is in place.
	/// </summary>
	internal class ExtraFileDownloader : Form
	{
		private string url;
		private string path;
		private WebClient client;
		private ProgressBar progressBar;
		private Label label;
		private Button cancelButton;

		public event EventHandler Success;

		public ExtraFileDownloader(string url, string path)
		{
			this.url = url;
			this.path = path;

			Text = "Downloading";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new System.Drawing.Size(360, 100);

			label = new Label { Text = Path.GetFileName(path), Left = 12, Top = 12, Width = 336 };
			progressBar = new ProgressBar { Left = 12, Top = 36, Width = 336, Height = 20 };
			cancelButton = new Button { Text = "Cancel", Left = 273, Top = 66, Width = 75, DialogResult = DialogResult.Cancel };
			Controls.Add(label);
			Controls.Add(progressBar);
			Controls.Add(cancelButton);
			CancelButton = cancelButton;
		}

		private string TemporaryPath
		{
			get { return path + ".download"; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			client = new WebClient();
			client.DownloadProgressChanged += OnDownloadProgressChanged;
			client.DownloadFileCompleted += OnDownloadFileCompleted;
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
				client.DownloadFileAsync(new Uri(url), TemporaryPath);
			}
			catch (Exception ex)
			{
				ShowFailure(ex);
			}
		}

		private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			progressBar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
		}

		private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			if (e.Cancelled)
			{
				File.Delete(TemporaryPath);
				return;
			}
			if (e.Error != null)
			{
				File.Delete(TemporaryPath);
				ShowFailure(e.Error);
				return;
			}

			try
			{
				if (File.Exists(path))
					File.Delete(path);
				File.Move(TemporaryPath, path);
			}
			catch (Exception ex)
			{
				ShowFailure(ex);
				return;
			}

			DialogResult = DialogResult.OK;
			if (Success != null)
				Success(this, EventArgs.Empty);
		}

		private void ShowFailure(Exception ex)
		{
			label.Text = "The download failed: " + ex.Message;
			cancelButton.Text = "Close";
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Closing while the download runs cancels it; the completion handler then removes the
			// partial file.
			if (client != null && client.IsBusy)
				client.CancelAsync();
			base.OnFormClosing(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && client != null)
			{
				client.Dispose();
				client = null;
			}
			base.Dispose(disposing);
		}
	}
}
