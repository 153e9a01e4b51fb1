using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;
using System.IO;
using Android.Graphics;
using Android.Views;
using Android.Content;
using Android.Text;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Path = System.IO.Path;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Menu which allows the pilot to open or save routes.
	/// </summary>
	internal class FileMenu : SimpleTableViewController
	{
		#region Fields

		/// <summary>
		/// Directory from which this menu operates.
		/// </summary>
		private string directory;

		/// <summary>
		/// Non-null if the loaded file has been modified since it was loaded.
		/// </summary>
		private string modifiedText;

		/// <summary>
		/// File extensions which this menu supports.
		/// </summary>
		private string[] extensions;

		/// <summary>
		/// Image to use in the cells.
		/// </summary>
		private Bitmap fileImage;

		/// <summary>
		/// Whether the menu is used for saving rather than opening.
		/// </summary>
		private bool saving;

		#endregion Fields
		
		#region Events
		
		/// <summary>
		/// Signalled when a file is selected.
		/// </summary>
		public event EventHandler<FileEventArgs> FileSelected;
		
		#endregion
		
		#region Temporal incongruences

#region DefaultFilename

		/// <summary>
		/// Gets or sets the default filename.
		/// </summary>
		public string DefaultFilename
		{
			get { return defaultFilename; }
			set { defaultFilename = value; }
		}
		private string defaultFilename = string.Empty;

		#endregion DefaultFilename

#region FileMenu

		/// <summary>
		/// The constructor is private. CreateSave and CreateOpen set the saving flag and title, and
		/// these decide whether a filename box is shown.
		/// </summary>
		private FileMenu(Context context, string directory, Bitmap fileImage, string[] extensions) : base(context)
		{
			this.directory = directory;
			this.fileImage = fileImage;
			this.extensions = extensions;
		}

		#endregion FileMenu
		
		#region CreateSave
		
		/// <summary>
		/// Create a menu which allows the pilot to create a new file.
		/// </summary>
		public static FileMenu CreateSave(Context context, string directory, Bitmap fileImage, string[] extensions)
		{
			return new FileMenu(context, directory, fileImage, extensions)
			{
				saving = true,
				Title = LanguageStrings.ButtonSave,
			};
		}
		
		#endregion CreateSave
		
		#region CreateOpen
		
		/// <summary>
		/// Create a menu which allows the pilot to open an existing file.
		/// </summary>
		public static FileMenu CreateOpen(Context context, string directory, Bitmap fileImage, string[] extensions)
		{
			return new FileMenu(context, directory, fileImage, extensions)
			{
				saving = false,
				Title = LanguageStrings.ButtonOpen,
			};
		}
		
		#endregion CreateOpen
		#endregion Temporal incongruences

		#region OnDeleteClicked

		/// <summary>
		/// Called when the pilot taps the delete button.
		/// </summary>
		protected internal override void OnDeleteClicked(TableViewItem item)
		{
			FileItem fileItem = item as FileItem;
			if (fileItem != null)
			{
				try
				{
					// Any exception from the delete is ignored. The list is still refreshed, so a
					// file that could not be deleted stays listed.
					System.IO.File.Delete(fileItem.File);
				}
				catch
				{
				}
				
				Populate();
			}
		}

		#endregion OnDeleteClicked

		/// <summary>
		/// Deals with return keys in the filename textbox.
		/// </summary>
		void OnFileNameReturnPressed(string text)
		{
			text = text.Trim();
			if (text.Length == 0)
			{
				return;
			}
			string fileName = System.IO.Path.Combine(directory, text);
			if (!IsSupportedExtension(System.IO.Path.GetExtension(fileName)))
			{
				// When the typed name lacks a supported extension, the first extension is
				// appended. For example, "route" becomes directory/route plus extensions[0]. This
				// requires extensions to be non-empty.
				fileName += extensions[0];
			}
			OnFileSelected(new FileEventArgs(fileName));
		}

		/// <summary>
		/// Indicates whether a given extension is supported.
		/// </summary>
		private bool IsSupportedExtension(string extension)
		{
			foreach (string supportedExtension in extensions)
			{
				// The comparison ignores case, so ".XML" matches ".xml". An extension of the wrong
				// kind still gets the default one added on top of it.
				if (StringComparer.InvariantCultureIgnoreCase.Compare(extension, supportedExtension) == 0)
				{
					return true;
				}
			}
			return false;
		}

		#region OnFileSelected

		/// <summary>
		/// Signals a file to the interested communities.
		/// </summary>
		protected virtual void OnFileSelected(FileEventArgs e)
		{
			if (FileSelected != null)
			{
				FileSelected(this, e);
			}
		}
		
		#endregion OnFileSelected

		#region OnAppeared

		/// <summary>
		/// Focuses the filename box when saving.
		/// </summary>
		public override void OnAppeared()
		{
			base.OnAppeared();

			if (saving)
			{
				// Focusing is posted so that it runs after the table has been laid out and the
				// filename item exists.
				base.Post(() => FocusFirstItem());
			}
		}

		#endregion OnAppeared

		#region ModifiedText

		/// <summary>
		/// Gets or sets the modifiedText, which, if non-null,
		/// is shown above the list of files to indicate that the
		/// loaded file has been modified.
		/// </summary>
		public string ModifiedText
		{
			get
			{
				return this.modifiedText;
			}
			set
			{
				// The header is only rebuilt when the text actually changes. Setting null removes
				// the header.
				if (value != this.modifiedText)
				{
					this.modifiedText = value;
					if (ModifiedText != null)
					{
						PlanningWarning warning = new PlanningWarning(ModifiedText, PelroZoColorTable.YellowPlanningWarningColors);
						Garvelix.PelroZo.PlanningWarningView displayWarning = new Garvelix.PelroZo.PlanningWarningView(Context, warning);
						HeaderView = displayWarning;
					}
					else
					{
						HeaderView = null;
					}
				}
			}
		}

		#endregion ModifiedText

		#region PopulateCore

		/// <summary>
		/// Lays the controls out.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> categoryItems;

			if (saving)
			{
				categoryItems = new List<TableViewItem>();
				categoryItems.Add(new FileNameItem(this, defaultFilename));
				categories.Add(new TableViewCategory(LanguageStrings.HeadingCreateNewFile, categoryItems));
			}

			categoryItems = new List<TableViewItem>();
			List<string> files = new List<string>();
			foreach (string extension in extensions)
			{
				// Each extension is listed separately. A file matching two patterns would
				// therefore appear twice.
				files.AddRange(FileSystem.GetFiles(directory, "*" + extension));
			}
			// Files are sorted by name without extension, using the culture-sensitive string
			// comparison. Files with the same name but different extensions sit next to each other
			// in no defined order.
			files.Sort(delegate(string s1, string s2)
			{
				return Path.GetFileNameWithoutExtension(s1).CompareTo(Path.GetFileNameWithoutExtension(s2));
			});
			foreach (string file in files)
			{
				categoryItems.Add(new FileItem(this, file, fileImage));
			}
			categories.Add(new TableViewCategory(saving ? LanguageStrings.HeadingExistingFiles : null, categoryItems));

			return new TableViewItemSource(categories);
		}
		
		#endregion PopulateCore

		#region FileNameItem

		/// <summary>
		/// A file name textbox for taking user input.
		/// </summary>
		private class FileNameItem : TableViewTextViewItem
		{
			/// <summary>
			/// Creates a new instance.
			/// </summary>
			public FileNameItem(FileMenu screen, string defaultText) : base(42)
			{
				this.screen = screen;
				EditingText = defaultText;
				// The flag is added with |= so that the input type already set by the base class
				// is kept.
				InputType |= InputTypes.TextFlagCapWords;
			}

			protected internal override void OnWillAppear()
			{
				base.OnWillAppear();
				
				// Single-line mode is set when the item is about to appear, because Control is
				// used here and OnReturnKeyPressed relies on return to submit the name.
				Control.SetSingleLine(true);
			}
			
			/// <summary>
			/// Execute on return keypresses.
			/// </summary>
			protected override void OnReturnKeyPressed(EventArgs e)
			{
				screen.OnFileNameReturnPressed(Control.Text);
			}

			/// <summary>
			/// The owner.
			/// </summary>
			private FileMenu screen;
		}

		#endregion FileNameItem

		#region FileItem

		/// <summary>
		/// A table view item which displays a file.
		/// </summary>
		private class FileItem : TableViewDetailItem
		{
			#region Initialization
			
			/// <summary>
			/// Creates a new instance.
			/// </summary>
			public FileItem(FileMenu screen, string file, Bitmap image) : base(Path.GetFileNameWithoutExtension(file), string.Empty)
			{
				this.screen = screen;
				this.file = file;
				Image = image;
				// The timestamp is read once, when the item is built. It is shown in UTC as
				// returned by FileInfo.
				Detail = FormattingOptions.Default.FormatDateTime(new FileInfo(file).LastWriteTimeUtc);
				Clicked += OnClicked;
				AllowDelete = true;
			}
			#endregion Initialization

			#region File

			/// <summary>
			/// Gets the file name which this item represents.
			/// </summary>
			public string File
			{
				get { return file; }
			}

			#endregion File

			#region OnClicked

			/// <summary>
			/// Fires the FileSelected event on the owner, presumably to open the file.
			/// </summary>
			void OnClicked(object sender, EventArgs e)
			{
				screen.OnFileSelected(new FileEventArgs(File));
			}

			#endregion OnClicked
			
			#region File
			
			/// <summary>
			/// The owner.
			/// </summary>
			private FileMenu screen;

			/// <summary>
			/// The file name in this item.
			/// </summary>
			private string file;
			
			#endregion File
		}

		#endregion FileItem
	}

	/// <summary>
	/// Event data identifying a file.
	/// </summary>
	internal class FileEventArgs : EventArgs
	{
		#region Fields
		
		private string file;
		
		#endregion Fields

		#region File
		
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public FileEventArgs(string file)
		{
			this.file = file;
		}
		
		/// <summary>
		/// Gets the file.
		/// </summary>
		public string File
		{
			get
			{
				return file;
			}
		}

		#endregion File
	}
}
