/*
 * Lists the files in one directory whose names end in any of the given extensions, in a table
 * screen built through one of two factories. The save variant puts an editable filename row above
 * the list and shows a Save button, while the open variant shows a Sort button offering
 * alphabetical or newest-first order. Tapping a file, pressing return in the name row or pressing
 * Save raises FileSelected with a full path. A typed name without a supported extension gets the
 * first extension appended. Deleting a row deletes the file and repopulates, and setting
 * ModifiedText shows or removes a yellow warning header.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Garvelix.PelroZo.UI
{
	internal class FileMenu : SimpleTableViewController
	{
		/// <summary>
		/// Copied into the name row when the list is populated, so it has to be set before
		/// population to show up.
		/// </summary>
		private string defaultFilename = string.Empty;
		public event EventHandler<FileEventArgs> FileSelected;

		private string directory;
		private string modifiedText;
		private string[] extensions;
		private Bitmap fileImage;
		/// <summary>
		/// Set only by the factories; it decides whether the name row, its heading, the focus on
		/// appearing and the Save button exist.
		/// </summary>
		private bool saving;
		private bool sortByLastModified;
		private TableViewButton sortButton;
		private TableViewButton saveButton;

		private FileMenu(string directory, Bitmap fileImage, string[] extensions)
			: base(UserInterfaceHelpers.CurrentActivity)
		{
			this.directory = directory;
			this.fileImage = fileImage;
			this.extensions = extensions;
		}

		private void OnSaveButtonClicked(object sender, EventArgs e)
		{
			TableViewItemSource source = Source;
			// Depends on PopulateCore putting the FileNameItem first in the first category in save
			// mode; the cast fails if that layout changes.
			if (source != null && source.Categories.Count != 0 && source.Categories[0].Items.Count != 0)
			{
				FileNameItem item = (FileNameItem)source.Categories[0].Items[0];
				OnFileNameReturnPressed(((TextView)item.Control).Text);
			}
		}

		private void OnSortButtonClicked(object sender, EventArgs e)
		{
			SimpleActionSheet sheet = new SimpleActionSheet("Sort");
			sheet.AddButton("A-Z");
			sheet.AddButton("Date");
			sheet.ButtonClicked += delegate(object o, ActionSheetButtonEventArgs e2)
			{
				// Index 0 is A-Z and 1 is Date; any other index leaves the order as it is.
				if (e2.ButtonIndex == 0)
				{
					SortByLastModified = false;
				}
				else if (e2.ButtonIndex == 1)
				{
					SortByLastModified = true;
				}
			};
			sheet.Show(this, sortButton.GetToolBarButton(Context));
		}

		public bool SortByLastModified
		{
			get
			{
				return sortByLastModified;
			}
			set
			{
				// Repopulates only when the order actually changes.
				if (value != sortByLastModified)
				{
					sortByLastModified = value;
					Populate();
				}
			}
		}

		public static FileMenu CreateSave(Context context, string directory, Bitmap fileImage, string[] extensions)
		{
			FileMenu menu = new FileMenu(directory, fileImage, extensions);
			menu.saving = true;
			menu.Title = SettingsScreen.TrimColon(Properties.LanguageStrings.MenuSaveAsEllipsis);
			menu.saveButton = new TableViewButton(Properties.LanguageStrings.ButtonSave, menu.OnSaveButtonClicked);
			menu.RightButton = menu.saveButton;
			return menu;
		}

		public static FileMenu CreateOpen(Context context, string directory, Bitmap fileImage, string[] extensions)
		{
			FileMenu menu = new FileMenu(directory, fileImage, extensions);
			menu.saving = false;
			menu.Title = Properties.LanguageStrings.ButtonOpen;
			menu.EmptyText = "There are no existing files to open.";
			menu.sortButton = new TableViewButton("Sort", menu.OnSortButtonClicked);
			menu.RightButton = menu.sortButton;
			return menu;
		}

		public string DefaultFilename
		{
			get
			{
				return defaultFilename;
			}
			set
			{
				defaultFilename = value;
			}
		}

		protected internal override void OnDeleteClicked(TableViewItem item)
		{
			FileItem fileItem = item as FileItem;
			if (fileItem != null)
			{
				try
				{
					System.IO.File.Delete(fileItem.File);
				}
				catch
				{
					// Ignore IO issues deleting the file, since the listing will be refreshed
				}
				// The listing is read from disk again, so the row goes away only if the delete
				// succeeded.
				Populate();
			}
		}

		private void OnFileNameReturnPressed(string text)
		{
			// Names that are empty or only whitespace are ignored.
			text = text.Trim();
			if (text.Length != 0)
			{
				string fullPath = System.IO.Path.Combine(directory, text);
				// With extensions {".abc"}, "Route" becomes Route.abc and "Route.txt" becomes
				// Route.txt.abc, while "Route.ABC" is kept because the match ignores case.
				if (!IsSupportedExtension(System.IO.Path.GetExtension(fullPath)))
				{
					// extensions needs at least one entry here.
					fullPath += extensions[0];
				}
				OnFileSelected(new FileEventArgs(fullPath));
			}
		}

		private bool IsSupportedExtension(string extension)
		{
			foreach (string ext in extensions)
			{
				if (StringComparer.InvariantCultureIgnoreCase.Compare(extension, ext) == 0)
				{
					return true;
				}
			}
			return false;
		}

		protected virtual void OnFileSelected(FileEventArgs e)
		{
			if (FileSelected != null)
			{
				FileSelected(this, e);
			}
		}

		public override void OnAppeared()
		{
			base.OnAppeared();
			if (saving)
			{
				// Focus is queued with Post instead of being set inside OnAppeared; only save mode
				// has a name field to focus.
				Post(delegate
				{
					FocusFirstItem();
				});
			}
		}

		public string ModifiedText
		{
			get
			{
				return modifiedText;
			}
			set
			{
				if (value != modifiedText)
				{
					modifiedText = value;

					// Any non-null text, even an empty one, gets a header view, and only null
					// removes it.
					if (ModifiedText != null)
					{
						Garvelix.PelroZo.PlanningWarningView view = new Garvelix.PelroZo.PlanningWarningView(Context, new Planning.PlanningWarning(ModifiedText, Drawing.PelroZoColorTable.YellowPlanningWarningColors));
						HeaderView = view;
					}
					else
					{
						HeaderView = null;
					}
				}
			}
		}

		protected override UI.TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;

			// In save mode the name row sits alone in the first category, which
			// OnSaveButtonClicked relies on.
			if (saving)
			{
				items = new List<TableViewItem>();
				items.Add(new FileNameItem(this, defaultFilename));
				categories.Add(new TableViewCategory(Properties.LanguageStrings.HeadingCreateNewFile, items));
			}

			items = new List<TableViewItem>();

			List<string> files = new List<string>();
			// Matches are gathered pattern by pattern and concatenated without removing
			// duplicates.
			foreach (string ext in extensions)
			{
				files.AddRange(Aviation.FileSystem.GetFiles(directory, "*" + ext));
			}

			if (SortByLastModified)
			{
				files.Sort(delegate(string s1, string s2)
				{
					// Comparing s2 against s1 reverses the order, so the newest write time comes
					// first.
					return System.IO.File.GetLastWriteTime(s2).CompareTo(System.IO.File.GetLastWriteTime(s1));
				});
			}
			else
			{
				files.Sort(delegate(string s1, string s2)
				{
					// Names are compared without their extensions using the culture-sensitive
					// string CompareTo.
					return System.IO.Path.GetFileNameWithoutExtension(s1).CompareTo(System.IO.Path.GetFileNameWithoutExtension(s2));
				});
			}
			foreach (string file in files)
			{
				items.Add(new FileItem(this, file, fileImage));
			}
			// Only save mode gives the existing files a heading.
			categories.Add(new TableViewCategory(saving ? Properties.LanguageStrings.HeadingExistingFiles : null, items));

			return new TableViewItemSource(categories);
		}

		private class FileNameItem : TableViewTextViewItem
		{
			private FileMenu screen;

			public FileNameItem(FileMenu screen, string defaultText)
				: base(42f)
			{
				this.screen = screen;
				EditingText = defaultText;
				// Adds word capitalization to the existing input type flags.
				InputType |= Android.Text.InputTypes.TextFlagCapWords;
			}

			protected internal override void OnWillAppear()
			{
				base.OnWillAppear();

				((TextView)Control).SetSingleLine(true);
			}

			protected override void OnReturnKeyPressed(EventArgs e)
			{
				screen.OnFileNameReturnPressed(((TextView)Control).Text);
			}
		}

		private class FileItem : TableViewDetailItem
		{
			private FileMenu screen;
			private string file;

			public FileItem(FileMenu screen, string file, Bitmap image)
				: base(System.IO.Path.GetFileNameWithoutExtension(file), string.Empty)
			{
				this.screen = screen;
				this.file = file;
				Image = image;
				// The detail text is the file's last write time in UTC, formatted by the shared
				// formatting options.
				Detail = Aviation.FormattingOptions.Default.FormatDateTime(new FileInfo(file).LastWriteTimeUtc);
				Clicked += OnClicked;
				AllowDelete = true;
			}

			public string File
			{
				get
				{
					return file;
				}
			}

			/// <summary>
			/// Tapping an existing file passes its full path to FileSelected unchanged.
			/// </summary>
			private void OnClicked(object sender, EventArgs e)
			{
				screen.OnFileSelected(new FileEventArgs(File));
			}
		}
	}

	/// <summary>
	/// Carries the full path of the file that was tapped or typed.
	/// </summary>
	internal class FileEventArgs : EventArgs
	{
		private string file;
		public FileEventArgs(string file)
		{
			this.file = file;
		}

		public string File
		{
			get
			{
				return file;
			}
		}
	}
}
