using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Garvelix.PelroZo.Properties;
using System.IO;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Form which displays a cloud storage work progress dialog.
	/// </summary>
	internal partial class CloudStorageWorkingDialog : Form
	{
		ConnectivityQueue connectivity;
		CloudStorageRoot root;
		string filename;
		byte[] contents;
		bool saving;
		/// <summary>
		/// Set once closing begins, so errors that arrive after that are not shown.
		/// </summary>
		bool dismissed;

		/// <summary>
		/// Initializes a new <see cref="CloudStorageWorkingDialog"/>.
		/// </summary>
		/// <param name="connectivity">Queue to use to execute the work upon.</param>
		/// <param name="root">Storage root to use.</param>
		public CloudStorageWorkingDialog(ConnectivityQueue connectivity, CloudStorageRoot root)
		{
			this.connectivity = connectivity;
			this.root = root;
			InitializeComponent();
		}

		/// <summary>
		/// Gets the file contents downloaded during an open operation.
		/// </summary>
		public byte[] Contents
		{
			// After a successful open this holds the downloaded bytes. After a save it holds the
			// bytes passed in.
			get { return contents; }
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			dismissed = true;
		}

		/// <summary>
		/// Opens this dialog in order to download a specific file as a blocking operation.
		/// </summary>
		/// <param name="filename">File to download.</param>
		/// <returns>true if the operation was successful, false otherwise.</returns>
		public bool ShowOpenDialog(string filename)
		{
			this.filename = filename;
			saving = false;
			this.lblStatus.Text = "Opening File...";
			return ShowDialog() == DialogResult.OK;
		}

		/// <summary>
		/// Opens this dialog in order to upload specific file contents to a remote file as a
		/// blocking operation.
		/// </summary>
		/// <param name="filename">File to create or update with the given new data.</param>
		/// <param name="contents">File contents to upload.</param>
		/// <returns>true if the operation was successful, false otherwise</returns>
		public bool ShowSaveDialog(string filename, byte[] contents)
		{
			this.filename = filename;
			this.contents = contents;
			saving = true;
			lblStatus.Text = "Saving File...";
			return ShowDialog() == DialogResult.OK;
		}

		/// <summary>
		/// The transfer starts as soon as the modal form loads. Setting DialogResult ends
		/// ShowDialog: OK on success, Cancel on any exception. Callers therefore see false both for
		/// a failure and for a user close.
		/// </summary>
		private async void CloudStorageWorkingDialog_Load(object sender, EventArgs e)
		{
			if (saving)
			{
				CloudStoragePutFileJob putFileJob = new CloudStoragePutFileJob(filename, contents, DateTime.UtcNow);
				try
				{
					
					// The upload is stamped with the current UTC time.
					await putFileJob.ExecuteAsync(connectivity.Connectivity);
					DialogResult = DialogResult.OK;
				}
				catch (Exception ex)
				{
					DialogResult = DialogResult.Cancel;
					if (!dismissed)
					{
						UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					}
				}
			}
			else
			{
				CloudStorageGetFilesJob getFilesJob = new CloudStorageGetFilesJob(root, new string[] { filename });
				try
				{
					CloudStorageFile[] files = await getFilesJob.ExecuteAsync(connectivity.Connectivity);
					// Only one name was requested, so the first result is that file.
					contents = files[0].Contents;
					DialogResult = DialogResult.OK;
				}
				catch (Exception ex)
				{
					DialogResult = DialogResult.Cancel;
					if (!dismissed)
					{
						UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					}
				}
			}
		}
	}
}
