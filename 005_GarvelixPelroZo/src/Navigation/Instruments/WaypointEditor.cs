/*
 * A table screen for creating or editing a user waypoint. The create constructors start from a
 * default name and position, while the edit constructors copy the fields of an existing waypoint
 * and keep it so that saving replaces it. The Name, Position and Symbol setters re-check whether
 * Save may be enabled. PopulateCore builds rows for name, position text, symbol, identifier and
 * folder, and the symbol and folder rows push chooser screens that write their choice back. Save
 * builds a new UserWaypoint, hands it to UserWaypointShell.AddOrEditWaypoint, and then closes the
 * modal or pops back to the parent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Rectangle = System.Drawing.Rectangle;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	internal class WaypointEditor : SimpleTableViewController
	{
		/// <summary>
		/// Every public constructor chains here, so the save button and identifier field exist
		/// before any setter calls EnableSaveButton.
		/// </summary>
		private WaypointEditor(UserWaypointManager manager, UserWaypointFile destinationFolder, SimpleTableViewController parent)
		{
			if (destinationFolder == null)
				throw new ArgumentNullException("destinationFolder");

			this.manager = manager;
			this.destinationFolder = destinationFolder;
			this.parent = parent;

			// saveButton must be created before Name or Position are assigned, because their
			// setters call EnableSaveButton, which reads it.
			this.saveButton = new TableViewButton(LanguageStrings.ButtonSave, OnSaveButtonClick);
			this.RightButton = this.saveButton;

			this.identifierItem = new TableViewTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelIdentifier))
			{
				Style = TableCellLayout.Value1,
				MakeUppercase = true
			};
		}

		public WaypointEditor(UserWaypointManager manager, UserWaypointFile destinationFolder, string defaultName, EarthPosition defaultPosition, SimpleTableViewController parent)
			: this(manager, destinationFolder, parent)
		{
			// The setters skip unchanged values, so EnableSaveButton is called again at the end.
			// This sets the button correctly even when the defaults equal the initial empty name
			// or Unknown position.
			this.Title = LanguageStrings.WindowCreateUserWaypoint;
			this.Name = defaultName;
			this.Position = defaultPosition;
			this.EnableSaveButton();
		}

		public WaypointEditor(UserWaypointManager manager, UserWaypointFile sourceFolder, UserWaypoint editingWaypoint, SimpleTableViewController parent)
			: this(manager, sourceFolder, parent)
		{
			// When editing, the destination folder starts as the folder holding the waypoint, so
			// saving without choosing a folder keeps it there.
			this.sourceFolder = sourceFolder;
			this.editingWaypoint = editingWaypoint;

			this.Title = LanguageStrings.WindowEditUserWaypoint;
			this.Name = editingWaypoint.Name;
			this.Position = editingWaypoint.Position;
			// The identifier lives only in the text field item, and OnSaveButtonClick reads it
			// back from EditingText.
			this.identifierItem.EditingText = editingWaypoint.Identifier;
			this.Symbol = editingWaypoint.Symbol;
			this.EnableSaveButton();
		}

		/// <summary>
		/// Creates a waypoint at the position in the most recently updated folder, which must
		/// exist.
		/// </summary>
		public WaypointEditor(UserWaypointManager manager, EarthPosition defaultPosition, SimpleTableViewController parent)
			: this(manager, UserWaypointShell.GetMostRecentlyUpdatedWaypointFolder(manager), "New Waypoint", defaultPosition, parent)
		{
		}

		/// <summary>
		/// Edits the waypoint in the folder that holds it.
		/// </summary>
		public WaypointEditor(UserWaypointManager manager, UserWaypoint editingWaypoint, SimpleTableViewController parent)
			: this(manager, manager.FindFolder(editingWaypoint), editingWaypoint, parent)
		{
		}

		private UserWaypointManager manager;

		/// <summary>
		/// The folder the saved waypoint goes to. It can be replaced through the folder chooser in
		/// OnFolderClicked.
		/// </summary>
		private UserWaypointFile destinationFolder;
		/// <summary>
		/// Null means the editor was launched modally, so saving closes the modal instead of
		/// popping to a parent screen.
		/// </summary>
		private SimpleTableViewController parent;
		/// <summary>
		/// Null when creating a new waypoint. When editing, AddOrEditWaypoint receives it so the
		/// old waypoint is replaced.
		/// </summary>
		private UserWaypoint editingWaypoint;
		private UserWaypointFile sourceFolder;

		private TableViewTextFieldItem identifierItem;
		/// <summary>
		/// When true, PopulateCore leaves out the position text section. It starts false.
		/// </summary>
		private bool useFriendlyPicker;

		private TableViewButton saveButton;

		private string name = string.Empty;
		public string Name
		{
			get { return this.name; }
			set
			{
				// Assigning the same value does nothing, so the save state is re-checked only on a
				// real change.
				if (value != this.name)
				{
					this.name = value;
					OnFieldChanged(null, null);
				}
			}
		}

		public string PositionString
		{
			get { return FormattingOptions.Default.FormatPosition(this.Position); }
			set
			{
				// On text that does not parse to a valid position, Position becomes Unknown first,
				// which disables Save, and then an exception is thrown.
				EarthPosition parsedPosition = EarthPosition.ParseForgiving(value, CultureInfo.CurrentCulture);
				if (!EarthPosition.IsValid(parsedPosition))
				{
					this.Position = EarthPosition.Unknown;
					throw new Exception();
				}

				this.Position = parsedPosition;
			}
		}

		private EarthPosition position = EarthPosition.Unknown;
		public EarthPosition Position
		{
			get { return this.position; }
			set
			{
				if (value != this.position)
				{
					this.position = value;
					EnableSaveButton();
				}
			}
		}

		private UserWaypointSymbol symbol;
		public UserWaypointSymbol Symbol
		{
			get { return this.symbol; }
			set
			{
				if (value != this.symbol)
				{
					this.symbol = value;
					EnableSaveButton();
				}
			}
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			// Name
			List<TableViewItem> items = new List<TableViewItem>();
			// The row binds to the Name property by its name, so edits flow through the Name
			// setter.
			items.Add(new TableViewBoundTextViewItem(40, this, nameof(Name)));
			(items[items.Count - 1] as TableViewBoundTextViewItem).InputType |= Android.Text.InputTypes.TextFlagCapWords;
			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelName), items));

			// Position
			items = new List<TableViewItem>();

			if (!this.useFriendlyPicker)
			{
				items.Add(new TableViewBoundTextViewItem(40, this, nameof(PositionString))
				{
					RefreshValueFromSourceWhileEditing = false
				});
				(items[items.Count - 1] as TableViewBoundTextViewItem).InputType |= Android.Text.InputTypes.TextFlagCapCharacters;

				// This sample position is used only to render the accepted input formats in the
				// footer.
				EarthPosition pos = new EarthPosition(-2.365, 51.032);
				// The footer shows the sample as degrees and minutes with 2 decimals, then as
				// degrees, minutes and seconds with 0 decimals, then as decimal latitude and
				// longitude with 2 decimals joined by the culture's list separator.
				string footer =
					"Formats: " +
					pos.ToStringDm(CultureInfo.CurrentCulture, 2) + ", " +
					pos.ToStringDms(CultureInfo.CurrentCulture, 0) + ", " +
					pos.LatitudeInDegrees.ToString("f2", CultureInfo.CurrentCulture) + CultureInfo.CurrentCulture.TextInfo.ListSeparator + pos.LongitudeInDegrees.ToString("f2");
				categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelPosition), items)
				{
					Footer = footer
				});
			}

			// Type
			items = new List<TableViewItem>();
			// The row shows the current symbol's text, and tapping it opens the symbol list.
			items.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelSymbol), this.Symbol.ToString())
			{
				Style = TableCellLayout.Value1,
				Accessory = TableCellAccessory.RightArrow
			});
			items[items.Count - 1].Clicked += OnSymbolClicked;

			items.Add(this.identifierItem);

			// The folder row shows the destination folder's title with the no-sync prefix
			// stripped.
			items.Add(new TableViewDetailItem("Folder", CloudStorageSync.StripNoSyncPrefix(this.destinationFolder.Title))
			{
				Style = TableCellLayout.Value1,
				Accessory = TableCellAccessory.RightArrow,
				Image = PelroZoGraphicResources.FolderImage
			});
			items[items.Count - 1].Clicked += OnFolderClicked;

			categories.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(categories);
		}

		private void OnFolderClicked(object sender, EventArgs e)
		{
			// The chooser opens with the current folder selected. On selection it becomes the
			// destination and the chooser is popped.
			ChooseWaypointsFolderScreen chooser = new ChooseWaypointsFolderScreen(this.manager);
			chooser.SelectedFolder = this.destinationFolder;
			chooser.FolderSelected += delegate(object neighter, EventArgs alsoneither)
			{
				this.destinationFolder = chooser.SelectedFolder;

				UserInterfaceHelpers.PopFromStack();
			};
			UserInterfaceHelpers.PushOnStack(chooser);
		}

		private void OnSymbolClicked(object sender, EventArgs e)
		{
			List<TableViewItem> items = new List<TableViewItem>();

			// Every public static field of UserWaypointSymbol becomes an option. Each gets a
			// preview image drawn from a dummy waypoint and stores the symbol in Tag for
			// OnSymbolTypeClicked. The current symbol gets a checkmark.
			foreach (FieldInfo field in typeof(UserWaypointSymbol).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				UserWaypointSymbol symbol = (UserWaypointSymbol)field.GetValue(null);

				TableViewItem item = new TableViewItem(symbol.ToString());
				UserWaypoint waypoint = new UserWaypoint(string.Empty, string.Empty, EarthPosition.PelroZo, string.Empty, symbol);
				item.Image = ExampleMapImages.GetImageForTableView(waypoint, IdealImageHeight);
				item.Tag = symbol;
				item.Accessory = (this.Symbol == symbol) ? TableCellAccessory.Checkmark : TableCellAccessory.None;
				item.Clicked += OnSymbolTypeClicked;

				items.Add(item);
			}

			UI.PredefinedListScreen list = new UI.PredefinedListScreen(items);
			list.Title = SettingsScreen.TrimColon(LanguageStrings.LabelSymbol);
			UserInterfaceHelpers.PushOnStack(list);
		}

		private void OnSymbolTypeClicked(object sender, EventArgs e)
		{
			// The chosen symbol comes from the Tag set in OnSymbolClicked, and the list screen is
			// then popped.
			UserWaypointSymbol symbol = (UserWaypointSymbol)((TableViewItem)sender).Tag;
			this.Symbol = symbol;
			UserInterfaceHelpers.PopFromStack();
		}

		private void OnTypePositionClicked(object sender, EventArgs e)
		{
			// Switches to typed position entry and rebuilds the table so the position section
			// appears.
			this.useFriendlyPicker = false;
			Populate();
		}

		public override void OnAppeared()
		{
			base.OnAppeared();

			// Focus moves to the first field only when creating. It is posted so that it runs
			// after the current UI work finishes.
			if (this.editingWaypoint == null)
			{
				Post(() => FocusFirstItem());
			}
		}

		private void OnFieldChanged(object sender, EventArgs e)
		{
			EnableSaveButton();
		}

		private void EnableSaveButton()
		{
			// Save is enabled only with a non-empty name and a known position. The symbol never
			// affects it, even though the Symbol setter re-checks it.
			bool saveEnabled = (this.Name.Length != 0) && (this.Position != EarthPosition.Unknown);
			this.saveButton.Enabled = saveEnabled;
		}

		private void OnSaveButtonClick(object sender, EventArgs e)
		{
			// EnableSaveButton should have ensured this.
			if (this.Position == EarthPosition.Unknown)
				return;

			// The identifier is taken from the text field and the fourth argument is an empty
			// string. If AddOrEditWaypoint returns false, the editor stays open.
			UserWaypoint newWaypoint = new UserWaypoint(this.Name, this.identifierItem.EditingText, this.Position, string.Empty, this.Symbol);
			if (!UserWaypointShell.AddOrEditWaypoint(this.manager, this.editingWaypoint, this.destinationFolder, newWaypoint))
				return;

			// A null parent means the editor was shown modally by one of the static helpers.
			if (this.parent == null)
			{
				UserInterfaceHelpers.CloseModal();
			}
			else
			{
				UserInterfaceHelpers.PopTo(this.parent);
			}
		}

		public static void ShowStandaloneEdit(ApplicationEnvironment environment, View parent, UserWaypoint waypoint)
		{
			UserWaypointManager master = environment.DataManager.WaypointManager.UserWaypointManager;
			UserWaypointFile folder = master.FindFolder(waypoint);

			// Passing a null parent makes Save close the modal.
			WaypointEditor editor = new WaypointEditor(master, folder, waypoint, null);

			UserInterfaceHelpers.LaunchModally(editor, parent, true);
		}

		public static void ShowStandaloneCreate(ApplicationEnvironment environment, View parent, EarthPosition position, UserWaypointSymbol defaultSymbol, UserWaypointFile defaultFolder)
		{
			UserWaypointManager master = environment.DataManager.WaypointManager.UserWaypointManager;
			// Returns silently when the waypoint store failed to load.
			if (!master.SuccessfullyLoaded)
				return;

			// Without a given folder, the most recently updated one is used. If none exists, a
			// notice is shown and no editor opens.
			UserWaypointFile destinationFolder = defaultFolder;
			if (destinationFolder == null)
			{
				destinationFolder = UserWaypointShell.GetMostRecentlyUpdatedWaypointFolder(master);
				if (destinationFolder == null)
				{
					UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeWaypointFolderRequired);
					return;
				}
			}

			string friendlyName = PositionInstrument.GetFriendlyPosition(position, environment.DataManager.WaypointManager, environment.Options.MappingOptions.CurrentMappingOptions.EntityLabelling, false, false);
			// The default name is the friendly description of the position, or "New Waypoint" when
			// there is none.
			string defaultName = (friendlyName != null) ? friendlyName : "New Waypoint";

			WaypointEditor editor = new WaypointEditor(master, destinationFolder, defaultName, position, null);
			// The symbol is set after construction, so its setter re-checks the save button.
			editor.Symbol = defaultSymbol;

			UserInterfaceHelpers.LaunchModally(editor, parent, true);
		}
	}
}
