using System;
using Garvelix.PelroZo.Properties;
using System.Windows.Forms;
using System.IO;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Cloud file picker for opening. By default only names present in the listing are accepted.
	/// </summary>
	internal class CloudStorageOpenDialog : CloudStorageFileSelector
	{

		bool checkFileExists = true;
		OpenFileDelegate openFile;


		public CloudStorageOpenDialog(ConnectivityQueue connectivity, string extension)
			: base(connectivity, extension)
		{
			Title = "Open File from Cloud Storage";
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
				UserInterfaceServices.Instance.ShowErrorMessage(LanguageStrings.NoticeFileNotFound);
				return false;
			}

			return base.OKPressed();
		}

		/// <summary>
		/// Pushes the picker and returns it. Once a file is picked and downloaded, openFile gets
		/// the bytes as a stream that is disposed when it returns. It also gets the listed file
		/// whose name matches ignoring case, or null if none does. Nothing is opened if the download
		/// is cancelled or fails.
		/// </summary>
		public static CloudStorageOpenDialog OpenFileShell(ConnectivityQueue connectivity, CloudStorageRoot root, string extension, bool sortByLastModified, GetDisplayFilename getDisplayFilename, OpenFileDelegate openFile)
		{
			CloudStorageOpenDialog dialog = new CloudStorageOpenDialog(connectivity, extension);
			dialog.Root = root;
			dialog.SortByLastModified = sortByLastModified;
			dialog.GetDisplayFilename = getDisplayFilename;
			dialog.openFile = openFile;
			CloudStorageFileSelector.staticFileSelector = dialog;
			UserInterfaceHelpers.PushOnStack(dialog);
			return dialog;
		}

		protected override void OnFilePicked()
		{
			base.OnFilePicked();
			using (CloudStorageWorkingDialog working = new CloudStorageWorkingDialog(Connectivity, Root))
			{
				if (!working.ShowOpenDialog(Filename))
				{
					return;
				}
				CloudStorageFile existing = null;
				foreach (CloudStorageFile file in ExistingFiles)
				{
					if (StringComparer.OrdinalIgnoreCase.Compare(file.Name, Filename) == 0)
					{
						existing = file;
						break;
					}
				}
				using (MemoryStream stream = new MemoryStream(working.Contents))
				{
					openFile(Filename, stream, existing);
				}
			}
		}
	}
}
