/*
 * Lists the user's saved waypoints grouped by category and handles creating, editing, deleting,
 * importing and exporting them. WaypointsScreen fills its table from the user waypoint manager,
 * skipping temporary waypoints, and repopulates whenever that manager raises EntitiesChanged
 * between appearing and disappearing. The Create button offers manual entry at the map centre,
 * entry relative to a waypoint picked in a finder, or entry at the current position when it is
 * known. The Tools button loads a GPX file from cloud storage, replacing all non-temporary user
 * waypoints, saves one there, or emails an export. UserWaypointItem rows open the editor when
 * tapped and can be deleted, and WaypointSymbolItem maps a stepper value onto one of six symbols.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Navigation.Instruments;
using SkyDemon = Garvelix.PelroZo;

namespace Garvelix.PelroZo.UI
{
#region Waypoints Screen Implementation

	/// <summary>
	/// Passes itself to the waypoint editor and relative-waypoint screens it opens.
	/// </summary>
	internal class WaypointsScreen : SimpleTableViewController, IRelativeWaypointParent
	{
		DataManager dataManager;
		IO.PostCodeSearch postCodeSearch;
		NavigationData navigationData;
		MapHighlightingService highlightingService;
		ConnectivityQueue connectivity;

		/// <summary>
		/// Captured once at construction and used as the starting position when the user chooses
		/// manual entry.
		/// </summary>
		EarthPosition mapCentrePosition;

		TableViewButton addButton, toolsButton;

		/// <summary>
		/// Each launch replaces the instance held in these fields with a new one.
		/// </summary>
		WaypointFinder waypointFinder;
		WaypointEditor waypointEditor;
		RelativeWaypointScreen relativeWaypointScreen;

		public WaypointsScreen(DataManager dataManager, IO.PostCodeSearch postCodeSearch, NavigationData navigationData, MapHighlightingService highlightingService, ConnectivityQueue connectivity ,EarthPosition mapCentrePosition)
		{
			this.dataManager = dataManager;
			this.postCodeSearch = postCodeSearch;
			this.navigationData = navigationData;
			this.highlightingService = highlightingService;
			this.connectivity = connectivity;

			this.mapCentrePosition = mapCentrePosition;

			this.Title = SkyDemon.Properties.LanguageStrings.WindowUserWaypoints;

			addButton = new TableViewButton(SkyDemon.Properties.LanguageStrings.ButtonCreate , OnAddButtonClick);
			toolsButton = new TableViewButton(SkyDemon.Properties.LanguageStrings.ButtonTools, OnToolsButtonClick);
			this.RightButton = addButton;
			this.LeftButton = toolsButton;
		}

		public Garvelix.Aviation.DataManager DataManager
		{
			get
			{
				return dataManager;
			}
		}

		/// <summary>
		/// The finder only picks the base position and closes; the relative screen is pushed from
		/// the selection handler.
		/// </summary>
		internal void LaunchCreateRelative()
		{
			waypointFinder = new WaypointFinder(this.dataManager, this.postCodeSearch, WaypointFinderDismissType.Modal);
			waypointFinder.Title = "Find Base Waypoint";
			waypointFinder.WaypointSelected += (sender, e) =>
			{
				// Only the selected position is handed on, as the base for the relative waypoint.
				relativeWaypointScreen = new RelativeWaypointScreen(e.Position, this);

				UserInterfaceHelpers.PushOnStack(relativeWaypointScreen);
			};

			waypointFinder.ShowDialog();
		}

		void OnAddButtonClick(object sender, EventArgs e)
		{
			SimpleActionSheet actionSheet = new SimpleActionSheet(SkyDemon.Properties.LanguageStrings.WindowCreateUserWaypoint);
			actionSheet.AddButton(SkyDemon.Properties.LanguageStrings.ButtonEnterPositionManually);
			actionSheet.AddButton(SkyDemon.Properties.LanguageStrings.ButtonRelativeToExistingWaypoint);
			// The third button exists only when a position was known as the sheet was built, so
			// index 2 can be reported only then; the position itself is read again at click time.
			if (this.navigationData.Position != EarthPosition.Unknown)
			{
				actionSheet.AddButton("At This Location");
			}

			actionSheet.ButtonClicked += (object s, ActionSheetButtonEventArgs ev) =>
			{
				// Button indexes follow the order in which AddButton was called.
				if (ev.ButtonIndex == 0)
				{
					LaunchCreateManually(mapCentrePosition);
				}

				else if (ev.ButtonIndex == 1)
				{
					LaunchCreateRelative();
				}

				else if (ev.ButtonIndex == 2)
				{
					LaunchCreateManually(navigationData.Position);
				}
			};

			actionSheet.Show(this, addButton);
		}

		public void LaunchCreateManually(EarthPosition position)
		{
			waypointEditor = new WaypointEditor(dataManager.WaypointManager.UserWaypointManager, position, this);
			UserInterfaceHelpers.PushOnStack(waypointEditor);
		}

		void OnToolsButtonClick(object sender, EventArgs e)
		{
			SimpleActionSheet actionSheet = new SimpleActionSheet(string.Empty);
			actionSheet.AddButton(SkyDemon.Properties.LanguageStrings.ButtonOpenFromCloud);
			actionSheet.AddButton(SkyDemon.Properties.LanguageStrings.ButtonSaveToCloud);
			actionSheet.AddButton(SkyDemon.Properties.LanguageStrings.ButtonSendByEmail);

			actionSheet.ButtonClicked += (object s, ActionSheetButtonEventArgs ev) =>
			{
				if (ev.ButtonIndex == 0)
				{
					this.ShowOpenFromCloud();
				}

				else if (ev.ButtonIndex == 1)
				{
					this.ShowSaveToCloud();
				}

				else if (ev.ButtonIndex == 2)
				{
					this.ShowSendByEmail();
				}
			};

			actionSheet.Show(this, toolsButton);
		}

		void ShowSendByEmail()
		{
			UserInterfaceHelpers.DismissPopovers();

			// The export goes to a Temp folder under the documents path, created on demand, and
			// FileMode.Create overwrites any waypoints.gpx left from an earlier send.
			var temporaryFolder = Path.Combine(StorageServices.Instance.DocumentsPath, "Temp");
			if (!Directory.Exists(temporaryFolder))
			{
				Directory.CreateDirectory(temporaryFolder);
			}

			var waypointOutputFile = Path.Combine(temporaryFolder, "waypoints.gpx");
			using (var outputStream = new FileStream(waypointOutputFile, FileMode.Create, FileAccess.Write))
			{
				// Here the manager itself is passed as the waypoint collection, with the product
				// name and version as the text argument.
				UserWaypointManager.ExportToGpx(dataManager.WaypointManager.UserWaypointManager, outputStream, ApplicationEnvironment.ProductName + " v" + ApplicationEnvironment.ProductVersion);
			}

			Intent emailIntent = new Intent(Android.Content.Intent.ActionSendMultiple);
			emailIntent.SetType("text/plain");
			emailIntent.PutExtra(Android.Content.Intent.ExtraSubject, "My SkyDemon Waypoints");

			var s =
			"Attached to this email are all my user waypoints, exported from " + ApplicationEnvironment.ProductName +
			" and in GPX format for importing into other software.";

			emailIntent.PutExtra(Android.Content.Intent.ExtraText, s);

			var attachments = new List<Android.OS.IParcelable>();
			// The file is read back into memory after the using block has closed it, then attached
			// with the GPX MIME type.
			EmailUtilities.AttachTemporaryFile(attachments, Path.GetFileName(waypointOutputFile), GpxFileImportExport.MimeType, File.ReadAllBytes(waypointOutputFile));

			// The attachments go in ExtraStream, and the intent is launched through a chooser
			// using the host's interface cast to an Android Context.
			emailIntent.PutParcelableArrayListExtra(Android.Content.Intent.ExtraStream, attachments);

			((Context)((ApplicationEnvironment)dataManager.Host).Interface).StartActivity(Android.Content.Intent.CreateChooser(emailIntent, SkyDemon.Properties.LanguageStrings.ButtonSendByEmail));
		}

		protected internal override void OnDeleteClicked(TableViewItem item)
		{
			// The base class handles the row first; only UserWaypointItem rows then remove their
			// waypoint from the manager.
			base.OnDeleteClicked(item);

			UserWaypointItem ti = item as UserWaypointItem;
			if (ti != null)
			{
				dataManager.WaypointManager.UserWaypointManager.RemoveLooseItemsForegroundThread(new UserWaypoint[] { ti.Waypoint });
			}
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// Subscribing here and unsubscribing in OnDisappeared keeps repopulation to the time
			// the screen is shown, and keeps the manager from holding this screen after it
			// disappears; the two must stay paired.
			dataManager.WaypointManager.UserWaypointManager.EntitiesChanged += OnWaypointsChanged;
		}

		public override void OnDisappeared()
		{
			dataManager.WaypointManager.UserWaypointManager.EntitiesChanged -= OnWaypointsChanged;
			base.OnDisappeared();
		}

		public void EditWaypoint(UserWaypoint waypoint)
		{
			waypointEditor = new WaypointEditor(dataManager.WaypointManager.UserWaypointManager, waypoint, this);
			UserInterfaceHelpers.PushOnStack(waypointEditor);
		}

		public void HighlightWaypoint(UserWaypoint waypoint)
		{
		}

		void OnWaypointsChanged(object sender, EventArgs e)
		{
			Populate();
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			// Waypoints are grouped by their Category string, and categories appear in dictionary
			// enumeration order rather than sorted.
			Dictionary<string, List<UserWaypoint>> categoryDictionary = new Dictionary<string, List<UserWaypoint>>();
			foreach (UserWaypoint waypoint in dataManager.WaypointManager.UserWaypointManager)
			{
				if (!waypoint.Temporary)
				{
					List<UserWaypoint> waypoints;
					if (!categoryDictionary.TryGetValue(waypoint.Category, out waypoints))
					{
						waypoints = new List<UserWaypoint>();
						categoryDictionary[waypoint.Category] = waypoints;
					}

					waypoints.Add(waypoint);
				}
			}

			foreach (KeyValuePair<string, List<UserWaypoint>> userWaypoints in categoryDictionary)
			{
				List<TableViewItem> items = new List<TableViewItem>();

				// Within a category, rows are sorted by Name with string.CompareTo, a
				// culture-aware comparison.
				userWaypoints.Value.Sort((UserWaypoint s1, UserWaypoint s2) =>
				                         {
					return s1.Name.CompareTo(s2.Name);
				});

				foreach (UserWaypoint waypoint in userWaypoints.Value)
				{
					items.Add(new UserWaypointItem(this, waypoint));
				}

				string title = userWaypoints.Key;
				// Waypoints with an empty category are shown under the General heading.
				if (title.Length == 0)
				{
					title = SkyDemon.Properties.LanguageStrings.HeadingGeneral;
				}

				categories.Add(new TableViewCategory(title, items));
			}

			return new TableViewItemSource(categories);
		}

		void ShowOpenFromCloud()
		{
			if (this.connectivity.Offline)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(SkyDemon.Properties.LanguageStrings.NoticeOfflineMode);
				return;
			}

			CloudStorage cloud = new CloudStorage(this.connectivity);

			// Nothing is downloaded until the user confirms, and the screen is marked busy only
			// after that.
			UserInterfaceServices.Instance.ShowYesNo(
			SkyDemon.Properties.LanguageStrings.NoticeWaypointLoadCloudConfirmation, () =>
			{
				this.Busy = true;

				cloud.GetFile(CloudStorageRoot.User, "default.waypoints.gpx", (job, status) =>
				              {
					// Busy is cleared for every status; a connection or subscription error shows
					// nothing here, while any other failure shows its message.
					this.Busy = false;
					switch (status)
					{
						case CloudStorageResponseType.OK:
							this.OpenFromCloudCore(job.DownloadedBytes);
							break;
						case CloudStorageResponseType.ConnectionOrSubscriptionError:
							break;
						default:
							string error = CloudStorage.GetCloudStorageErrorMessage(status);
							UserInterfaceServices.Instance.ShowWarningMessage(error);
							break;
					}
				});
			});
		}

		void OpenFromCloudCore(byte[] contents)
		{
			// If parsing throws, the message is shown and waypoints stays null, so the method
			// returns below with the existing waypoints untouched; an empty file returns the same
			// way.
			List<UserWaypoint> waypoints = null;
			using (MemoryStream stream = new MemoryStream(contents))
			{
				try
				{
					waypoints = new List<UserWaypoint>(UserWaypointManager.ImportFromGpx(stream));
				}
				catch (Exception x)
				{
					UserInterfaceServices.Instance.ShowWarningMessage(x.Message);
				}
			}

			if (waypoints == null || waypoints.Count == 0)
			{
				return;
			}

			// ToArray takes a snapshot so removals do not change the collection being enumerated;
			// temporary waypoints are kept, and every other one is removed before the imported
			// list is added in a single call.
			foreach (UserWaypoint existing in this.dataManager.WaypointManager.UserWaypointManager.ToArray())
			{
				if (!existing.Temporary)
				{
					this.dataManager.WaypointManager.UserWaypointManager.RemoveLooseItemsForegroundThread(new UserWaypoint[] { existing });
				}
			}

			this.dataManager.WaypointManager.UserWaypointManager.AddLooseItemsForegroundThread(waypoints.ToArray());
		}

		void ShowSaveToCloud()
		{
			if (this.connectivity.Offline)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(SkyDemon.Properties.LanguageStrings.NoticeOfflineMode);
				return;
			}

			CloudStorage cloud = new CloudStorage(this.connectivity);
			UserInterfaceServices.Instance.ShowYesNo(
			SkyDemon.Properties.LanguageStrings.NoticeWaypointSaveCloudConfirmation, () =>
			{
				byte[] contents;
				using (MemoryStream stream = new MemoryStream())
				{
					// Only non-temporary waypoints are exported, under the same file name that
					// loading reads, so a save can later be loaded back.
					List<UserWaypoint> list = new List<UserWaypoint>();
					foreach (UserWaypoint waypoint in this.dataManager.WaypointManager.UserWaypointManager)
					{
						if (!waypoint.Temporary)
						{
							list.Add(waypoint);
						}
					}

					UserWaypointManager.ExportToGpx(list, stream, ApplicationEnvironment.ProductName);
					// The bytes are copied out before the stream is disposed, and the upload
					// starts only after that.
					contents = stream.ToArray();
				}

				this.Busy = true;

				cloud.PutFile("default.waypoints.gpx", contents, (job, status) =>
				              {
					this.Busy = false;
					switch (status)
					{
						case CloudStorageResponseType.OK:
							// Popovers are dismissed only after a successful upload.
							UserInterfaceHelpers.DismissPopovers();
							break;
						case CloudStorageResponseType.ConnectionOrSubscriptionError:
							break;
						default:
							string error = CloudStorage.GetCloudStorageErrorMessage(status);
							UserInterfaceServices.Instance.ShowWarningMessage(error);
							break;
					}
				});
			});
		}
	}
#endregion

#region Action Sheet Waypoint Editing Implementation

	/// <summary>
	/// A stepper row whose numeric value is used as an index into the six-entry symbols array.
	/// </summary>
	internal class WaypointSymbolItem : TableViewStepperItem
	{
		WaypointEditor editor;

		UserWaypointSymbol symbol;

		public WaypointSymbolItem(WaypointEditor editor)
			: base(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelSymbol), 0, 5, 0, 1)
		{
			this.editor = editor;
			Style = TableCellLayout.Value1;
		}

		static UserWaypointSymbol[] symbols = new UserWaypointSymbol[]
		{
			UserWaypointSymbol.Bank, UserWaypointSymbol.Cone, UserWaypointSymbol.Dot,
			UserWaypointSymbol.Pole, UserWaypointSymbol.Priority, UserWaypointSymbol.View,
		};

		/// <summary>
		/// Before the control exists, the cached symbol is returned; afterwards, the stepper value
		/// is rounded to the nearest index, so 2.4 gives index 2, which is Dot. The setter always
		/// caches the value and moves the control only when the control exists.
		/// </summary>
		public UserWaypointSymbol SelectedSymbol
		{
			get
			{
				if (Control == null)
				{
					return symbol;
				}

				return symbols[(int) Math.Round(Control.Value)];
			}

			set
			{
				symbol = value;
				if (Control != null)
				{
					Control.Value = Array.IndexOf(symbols, value);
				}
			}
		}

		protected internal override void OnWillAppear()
		{
			base.OnWillAppear();

			// The value is set before the handler is attached, so this initial assignment is not
			// forwarded to the editor.
			Control.Value = Array.IndexOf(symbols, symbol);
			Control.ValueChanged += OnControlValueChanged;
		}

		void OnControlValueChanged(object sender, EventArgs e)
		{
			this.editor.Symbol = this.SelectedSymbol;
		}

		protected override string FormatEditorValue(double editorValue)
		{
			// The editorValue argument is ignored; the text is the enum name of the symbol the
			// control currently selects.
			return this.SelectedSymbol.ToString();
		}
	}

	internal class UserWaypointItem : TableViewDetailItem
	{
		WaypointsScreen screen;
		UserWaypoint waypoint;

		/// <summary>
		/// The detail text is the waypoint's position, formatted with the default formatting
		/// options.
		/// </summary>
		public UserWaypointItem(WaypointsScreen screen, UserWaypoint waypoint) : base(GetWaypointTitle(waypoint), FormattingOptions.Default.FormatPosition(waypoint.Position))
		{
			this.screen = screen;
			this.waypoint = waypoint;

			AllowDelete = true;
			Clicked += OnClicked;
		}

		public UserWaypoint Waypoint
		{
			get
			{
				return waypoint;
			}
		}

		void OnClicked(object sender, EventArgs e)
		{
			this.screen.EditWaypoint(this.waypoint);
		}

		static string GetWaypointTitle(UserWaypoint waypoint)
		{
			string title = waypoint.Name;
			// An identifier is appended in brackets only when it is non-empty, so name Farm and
			// identifier FS1 give "Farm (FS1)".
			if (waypoint.Identifier.Length != 0)
			{
				title += " (" + waypoint.Identifier + ")";
			}

			return title;
		}
	}
#endregion
}
