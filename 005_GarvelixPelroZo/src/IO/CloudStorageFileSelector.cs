using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Screen listing the cloud files of one extension, with a name field when saving. Tapping a
	/// file, or the return key in the name field, picks that name: OKPressed decides whether it
	/// may be taken, then OnFilePicked acts on it.
	/// </summary>
	internal class CloudStorageFileSelector : SimpleTableViewController
	{
		/// <summary>
		/// The selector last pushed on the stack.
		/// </summary>
		internal static CloudStorageFileSelector staticFileSelector;

		private ConnectivityQueue connectivity;
		private string extension;
		private bool showFilename;
		private string filename = string.Empty;
		private string hintText;
		private bool listed;
		private CloudStorageFile[] existingFiles = new CloudStorageFile[0];

		public CloudStorageFileSelector(ConnectivityQueue connectivity, string extension)
			: this(connectivity, extension, false)
		{
		}

		public CloudStorageFileSelector(ConnectivityQueue connectivity, string extension, bool showFilename)
		{
			this.connectivity = connectivity;
			this.extension = extension;
			this.showFilename = showFilename;
		}

		public CloudStorageRoot Root { get; set; }

		public bool SortByLastModified { get; set; }

		public GetDisplayFilename GetDisplayFilename { get; set; }

		/// <summary>
		/// Bound to the name field; holds the extension once a name has been picked.
		/// </summary>
		public string Filename
		{
			get { return filename; }
			set { filename = value ?? string.Empty; }
		}

		/// <summary>
		/// Shown above the list.
		/// </summary>
		public string HintText
		{
			get { return hintText; }
			set
			{
				hintText = value;
				HeaderView = string.IsNullOrEmpty(value) ? null : new InfoBubbleView(value);
			}
		}

		public CloudStorageFile[] ExistingFiles
		{
			get { return existingFiles; }
		}

		protected ConnectivityQueue Connectivity
		{
			get { return connectivity; }
		}

		/// <summary>
		/// The job running for this selector, or null.
		/// </summary>
		protected CloudStorageJob CurrentCloudJob { get; set; }

		public bool FileExists(string name)
		{
			return existingFiles.Any(file => StringComparer.OrdinalIgnoreCase.Compare(file.Name, name) == 0);
		}

		/// <summary>
		/// The files are listed once, when the selector first appears, so that Root and the other
		/// settings made after construction apply.
		/// </summary>
		public override void OnAppearing()
		{
			base.OnAppearing();
			if (!listed)
			{
				listed = true;
				ListFiles();
			}
		}

		private async void ListFiles()
		{
			Busy = true;
			try
			{
				existingFiles = await new CloudStorageListFilesJob(Root, string.Empty, "*" + extension, true).ExecuteAsync(connectivity.Connectivity);
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
			}
			Busy = false;
			Populate();
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			if (showFilename)
			{
				categories.Add(new TableViewCategory(null, new List<TableViewItem> { new FileNameItem(this) }));
			}

			IEnumerable<CloudStorageFile> files = SortByLastModified
				? existingFiles.OrderByDescending(file => file.LastModified)
				: existingFiles.OrderBy(file => file.Name, StringComparer.CurrentCultureIgnoreCase);
			categories.Add(new TableViewCategory(null, files.Select(file => (TableViewItem)new FileItem(this, file)).ToList()));
			return new TableViewItemSource(categories);
		}

		internal void OnFileSelected(CloudStorageFile file)
		{
			Filename = file.Name;
			if (OKPressed())
			{
				OnFilePicked();
			}
		}

		internal void OnFileNameReturnPressed()
		{
			if (OKPressed())
			{
				OnFilePicked();
			}
		}

		/// <summary>
		/// A blank name cannot be taken.
		/// </summary>
		protected virtual bool OKPressed()
		{
			return Filename.Trim().Length != 0;
		}

		/// <summary>
		/// Gives the picked name the selector's extension when it has not got it.
		/// </summary>
		protected virtual void OnFilePicked()
		{
			Filename = Filename.Trim();
			if (!Filename.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase))
			{
				Filename += extension;
			}
		}

		/// <summary>
		/// Deletes the file from the user's cloud storage; the public files are not the user's to
		/// delete.
		/// </summary>
		protected internal override async void OnDeleteClicked(TableViewItem item)
		{
			FileItem fileItem = item as FileItem;
			if (fileItem == null || Root != CloudStorageRoot.User)
			{
				return;
			}

			try
			{
				await new CloudStorageDeleteFileJob(fileItem.File.Name).ExecuteAsync(connectivity.Connectivity);
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				return;
			}
			existingFiles = existingFiles.Where(file => file != fileItem.File).ToArray();
			Populate();
		}
	}
}
