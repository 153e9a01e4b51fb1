using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Saves a document into a folder: the user types a name (or picks an existing file to
	/// replace) and chooses one of the formats; the save itself is done by the caller's delegate,
	/// which also puts native files in the cloud when cloud saving is on.
	/// </summary>
	internal class HybridSaveScreen : SimpleTableViewController
	{
		private ConnectivityQueue connectivityQueue;
		private string directory;
		private string[] extensions;
		private Func<string, bool> saveFile;
		private bool cloudConnected;
		private string filename;
		private string extension;

		public HybridSaveScreen(ConnectivityQueue connectivityQueue, string directory, string defaultFilename, Image fileImage, string[] extensions, Func<string, bool> saveFile, bool cloudConnected)
		{
			this.connectivityQueue = connectivityQueue;
			this.directory = directory;
			this.extensions = extensions;
			this.saveFile = saveFile;
			this.cloudConnected = cloudConnected;

			// The default name keeps its format when it is one of those offered; the format itself
			// is chosen separately, so the name is shown without it.
			this.extension = extensions[0];
			foreach (string offered in extensions)
			{
				if (defaultFilename.EndsWith(offered, StringComparison.InvariantCultureIgnoreCase))
				{
					this.extension = offered;
					defaultFilename = defaultFilename.Substring(0, defaultFilename.Length - offered.Length);
					break;
				}
			}
			this.filename = defaultFilename;

			Title = LanguageStrings.ButtonSave;
			RightButton = new TableViewButton(LanguageStrings.ButtonSave, OnSaveButtonClicked);
		}

		public string Filename
		{
			get { return filename; }
			set { filename = value; }
		}

		/// <summary>
		/// The full path the document is saved to, or null when the name is blank.
		/// </summary>
		public string GetSavePath()
		{
			string name = FileSystem.GetValidFilename((filename ?? string.Empty).Trim());
			if (name.Length == 0)
			{
				return null;
			}

			return Path.Combine(directory, name + extension);
		}

		private void OnSaveButtonClicked(object sender, EventArgs e)
		{
			string path = GetSavePath();
			if (path == null)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.LabelName);
				return;
			}

			// An existing file is replaced only after the user agrees.
			if (FileSystem.FileExists(path))
			{
				UserInterfaceServices.Instance.ShowYesNo("Replace the existing file \"" + Path.GetFileName(path) + "\"?", delegate { Save(path); });
			}
			else
			{
				Save(path);
			}
		}

		private void Save(string path)
		{
			Directory.CreateDirectory(directory);
			if (saveFile(path))
			{
				Close();
			}
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			List<TableViewItem> items = new List<TableViewItem>();
			items.Add(new TableViewBoundTextFieldItem(LanguageStrings.LabelName, this, nameof(Filename)) { LiveEdit = true });
			((TableViewBoundTextFieldItem)items[items.Count - 1]).ReturnKeyPressed += OnSaveButtonClicked;
			// Native files saved into the routes folder go to the cloud as well, when that is on.
			string path = GetSavePath();
			bool toCloud = cloudConnected && path != null && DocumentManagement.WillFileBeAutomaticallySavedToCloud(path) && !connectivityQueue.Offline;
			categories.Add(new TableViewCategory(toCloud ? LanguageStrings.ButtonSaveToCloud : null, items));

			if (extensions.Length > 1)
			{
				items = new List<TableViewItem>();
				foreach (string offered in extensions)
				{
					TableViewItem item = new TableViewItem(offered);
					item.Accessory = offered == extension ? TableCellAccessory.Checkmark : TableCellAccessory.None;
					item.Tag = offered;
					item.Clicked += delegate(object o, EventArgs e)
					{
						extension = (string)((TableViewItem)o).Tag;
						Populate();
					};
					items.Add(item);
				}
				categories.Add(new TableViewCategory(null, items));
			}

			// Tapping an existing file of the chosen format takes its name, to replace it.
			items = new List<TableViewItem>();
			if (FileSystem.DirectoryExists(directory))
			{
				foreach (string file in FileSystem.GetFiles(directory, "*" + extension))
				{
					TableViewItem item = new TableViewItem(Path.GetFileNameWithoutExtension(file));
					item.Detail = FileSystem.GetLastModifiedUtc(file).ToLocalTime().ToString("g");
					item.Clicked += delegate(object o, EventArgs e)
					{
						filename = ((TableViewItem)o).Text;
						Populate();
					};
					items.Add(item);
				}
			}
			if (items.Count != 0)
			{
				categories.Add(new TableViewCategory(null, items));
			}

			return new TableViewItemSource(categories);
		}
	}
}
