using System;
using Garvelix.PelroZo.Properties;
using System.Windows.Forms;
using System.IO;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Cloud file picker for opening. By default only names present in the listing are accepted.
	/// </summary>
	internal class CloudStorageOpenDialog : CloudStorageFileSelector
	{

		bool checkFileExists = true;


		public CloudStorageOpenDialog(ConnectivityQueue connectivity, string extension)
			: base(connectivity, extension)
		{
			Text = "Open File from Cloud Storage";
		}


		public bool CheckFileExists
		{
			get { return checkFileExists; }
			set { checkFileExists = value; }
		}

		protected override bool OKPressed()
		{
			// A typed name missing from the listing is refused here with a message. The base
			// handling runs only when the check is off or the file exists.
			if (CheckFileExists && !FileExists(Filename))
			{
				MessageBox.Show(this, LanguageStrings.NoticeFileNotFound, ApplicationEnvironment.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			return base.OKPressed();
		}

		/// <summary>
		/// Returns false if the picker or the download is cancelled or fails. openFile gets the
		/// bytes as a stream that is disposed when it returns. It also gets the listed file whose
		/// name matches ignoring case, or null if none does.
		/// </summary>
		public static bool OpenFileShell(ConnectivityQueue connectivity, CloudStorageRoot root, string extension, bool sortByLastModified, GetDisplayFilename getDisplayFilename, OpenFileDelegate openFile)
		{
			using (CloudStorageOpenDialog dialog = new CloudStorageOpenDialog(connectivity, extension))
			{
				dialog.Root = root;
				dialog.SortByLastModified = sortByLastModified;
				dialog.GetDisplayFilename = getDisplayFilename;
				if (dialog.ShowDialog() != DialogResult.OK)
				{
					return false;
				}

				using (CloudStorageWorkingDialog working = new CloudStorageWorkingDialog(connectivity, dialog.Root))
				{
					if (!working.ShowOpenDialog(dialog.Filename))
					{
						return false;
					}
					CloudStorageFile existing = null;
					foreach (CloudStorageFile file in dialog.ExistingFiles)
					{
						if (StringComparer.OrdinalIgnoreCase.Compare(file.Name, dialog.Filename) == 0)
						{
							existing = file;
							break;
						}
					}
					using (MemoryStream stream = new MemoryStream(working.Contents))
					{
						openFile(dialog.Filename, stream, existing);
					}
					return true;
				}
			}
		}
	}
}
