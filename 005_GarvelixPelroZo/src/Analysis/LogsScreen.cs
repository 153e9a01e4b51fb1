/*
 * Builds the track-log menu: cloud backup, opening logs, a heatmap, flight times, the online
 * logbook, the scratchpad and up to ten recent flights. Each time the screen appears, it cleans up
 * partial logs and then analyses the logs folder on a worker thread. If that finds an airfield, it
 * shows a tappable header asking for feedback on it. The closed flag, cleared in OnAppearing and
 * set in OnDisappearing, keeps the late analysis result from touching a screen the user has left.
 * Opening any log collects neighbouring cloud and local logs, sorts them by start time and shows
 * them modally with the chosen log.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Analysis
{
	class LogsScreen : SimpleTableViewController
	{
		/// <summary>
		/// Source of the environment (options, waypoint data, connectivity, licensing) that every
		/// handler reads.
		/// </summary>
		PlanningScreen mainScreen;
		/// <summary>
		/// Read after the await so that a result arriving once the screen has disappeared is
		/// ignored.
		/// </summary>
		bool closed;

		public LogsScreen(PlanningScreen mainScreen)
		{
			this.mainScreen = mainScreen;

			Title = LanguageStrings.WindowTrackLogs;
		}

		/// <summary>
		/// This is async void because it overrides a void lifecycle method, so base.OnAppearing
		/// runs only after the analysis task has returned.
		/// </summary>
		public override async void OnAppearing()
		{
			// Runs on the UI thread before the analysis task starts reading the logs folder.
			RecordingFlightLog.CleanUpPartialFlightLogs(mainScreen.Environment.DataManager.WaypointManager,
				mainScreen.Environment.Options.MappingOptions.CurrentMappingOptions.HelicopterThingsEnabled);

			// Drops a warning left from an earlier appearance; a new one is set only if this
			// analysis returns an airfield.
			if (HeaderView != null)
				HeaderView = null;

			closed = false;
			// Stays true until the analysis returns; if the screen closed meanwhile, it is not
			// reset here.
			Busy = true;

			// Spawn this off to another thread
			FeedbackSuggestions processor = new FeedbackSuggestions(mainScreen.Environment);
			VisitedAirfield visitedAirfield = await Task.Run(() =>
				{
					return processor.AnalyseLogs(StorageServices.Instance.LogsPath, mainScreen.Environment.Options.PlanningOptions.HomeAirfieldPosition);
				});

			// This isn't cancellable, but don't do anything if closed
			if (!closed)
			{
				Busy = false;
				// A null result means no airfield was picked, so no header is shown.
				if (visitedAirfield != null)
				{
					Planning.PlanningWarningView warning = new Planning.PlanningWarningView(
						string.Format(LanguageStrings.NoticeFeedbackNeeded, visitedAirfield.Airfield.Name),
						PelroZoColorTable.BlueWarningColors,
						WarningActionType.Fix,
						Width);
					// The delegate captures this run's airfield, so a tap asks for feedback on the
					// airfield named in the warning.
					warning.Click += delegate
						{
							ShowSendFeedback(visitedAirfield.Airfield);
						};

					HeaderView = warning;
				}
			}

			base.OnAppearing();
		}

		void ShowSendFeedback(Aerodrome airfield)
		{
			UserInterfaceHelpers.DismissPopovers();
			AirfieldScreen.ShowSendFeedback(mainScreen.Environment, airfield);
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();
			closed = true;
		}

		/// <summary>
		/// Categories are added in a fixed order: backup (only when logs are dirty), open, general
		/// tools, scratchpad, recent flights (only if any exist), then backup again only when
		/// nothing is dirty. So the backup row appears exactly once, at the top when backing up is
		/// pending and at the bottom otherwise.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;

			// Upload unsynced logs

			bool dirtyLogsExist = SavedFlightLog.AreFlightlogsDirty;
			if (dirtyLogsExist)
			{
				items = new List<TableViewItem>();
				items.Add(new TableViewItem(LanguageStrings.ButtonBackupAllToCloud)
				{
					Image = PelroZoGraphicResources.SyncWithCloudImage,
					Accessory = TableCellAccessory.RightArrow
				});
				// items[items.Count - 1] is the item just added, so the handler binds to that row.
				items[items.Count - 1].Clicked += OnBackupAllToCloud;

				categories.Add(new TableViewCategory(null, items)
				{
					Footer = LanguageStrings.NoticeNewLogs
				});
			}

			// Open

			items = new List<TableViewItem>();
			items.Add(new TableViewItem(LanguageStrings.ButtonAllMyLogs)
			{
				Image = PelroZoGraphicResources.OpenImage,
				Accessory = TableCellAccessory.RightArrow
			});
			items[items.Count - 1].Clicked += OnOpenClicked;

			categories.Add(new TableViewCategory(null, items));

			// General:

			items = new List<TableViewItem>();

			items.Add(new TableViewItem("Explore Heatmap")
			{
				Accessory = TableCellAccessory.RightArrow,
				Image = PelroZoGraphicResources.HeatmapImage
			});
			items[items.Count - 1].Clicked += OnGeneratedHeatmapClicked;

			items.Add(new TableViewItem(LanguageStrings.ButtonViewAllFlightTimes)
			{
				Image = PelroZoGraphicResources.PencilImage,
				Style = TableCellLayout.Subtitle,
			});
			items[items.Count - 1].Detail = "For copying into a paper logbook";
			items[items.Count - 1].Clicked += OnLogSummaryClicked;

			items.Add(new TableViewItem(LanguageStrings.ButtonUpdateDigitalLogbook)
			{
				Image = PelroZoGraphicResources.LogSummaryImage,
			});
			items[items.Count - 1].Clicked += OnUpdateLogbook;

			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();

			items.Add(new TableViewItem(LanguageStrings.WindowScratchpad)
			{
				Image = PelroZoGraphicResources.EditDocumentImage
			});
			items[items.Count - 1].Clicked += OnScratchpadClicked;

			categories.Add(new TableViewCategory(null, items));

			// Recents

			List<string> flightslist = GetRecentFlights();

			if (flightslist.Count > 0)
			{
				items = new List<TableViewItem>();

				foreach (string path in flightslist)
				{
					// Each recent row keeps its file path, which OnRecentTrackLogClicked reads
					// back, and a date parsed from the file name.
					TrackLogItem trackLogItem = new TrackLogItem(path, LegacyFlightLogDeserialization.GetFlightLogDateFromFilename(path));
					trackLogItem.Clicked += OnRecentTrackLogClicked;

					items.Add(trackLogItem);
				}

				categories.Add(new TableViewCategory(LanguageStrings.HeadingRecentFlights, items));
			}

			// Same backup row as above, moved to the end because no logs are waiting.
			if (!dirtyLogsExist)
			{
				items = new List<TableViewItem>();
				items.Add(new TableViewItem(LanguageStrings.ButtonBackupAllToCloud)
				{
					Image = PelroZoGraphicResources.SyncWithCloudImage,
					Accessory = TableCellAccessory.RightArrow
				});
				items[items.Count - 1].Clicked += OnBackupAllToCloud;
				categories.Add(new TableViewCategory(null, items));
			}

			return new TableViewItemSource(categories);
		}

		void OnScratchpadClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			mainScreen.ShowScratchPad();
		}

		void OnGeneratedHeatmapClicked(object sender, EventArgs e)
		{
			ApplicationEnvironment env = mainScreen.Environment;

			// With no device login, or an evaluation licence, only a message is shown and no
			// heatmap screen is pushed.
			if ((env.Licensing.DeviceLogin == null) || (env.Licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation))
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeSubscribersOnly);
				return;
			}

			GenerateHeatmapScreen screen = new Analysis.GenerateHeatmapScreen(env);
			PushViewController(screen);
		}

		void OnUpdateLogbook(object sender, EventArgs e)
		{
			UpdateLogbook(promptForBackupIfNecessary: true);
		}

		/// <summary>
		/// Connectivity is checked first. If logs are dirty and prompting is allowed, a yes/no
		/// dialog replaces the browser: yes backs up and then re-enters with prompting off, no
		/// re-enters at once with prompting off. Either way the question is asked at most once
		/// before the logbook page opens.
		/// </summary>
		void UpdateLogbook(bool promptForBackupIfNecessary)
		{
			if (!mainScreen.Environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}

			if (SavedFlightLog.AreFlightlogsDirty && promptForBackupIfNecessary)
			{
				string str = "You have flight logs on this device that have not yet been backed up to the cloud. Backing your logs up to the cloud makes it easier to update your logbook." +
					System.Environment.NewLine +
					System.Environment.NewLine +
					"Would you like to backup your logs before updating your logbook?";

				UserInterfaceServices.Instance.ShowYesNo(str, () =>
					{
						BackupThenUpdateLogbook();
					}, () =>
					{
						UpdateLogbook(promptForBackupIfNecessary: false);
					});
				return;
			}

			UserInterfaceHelpers.DismissPopovers();
			UserInterfaceHelpers.PushOnStack(new ServerPageBrowser(mainScreen.Environment, false, InternetConnectivity.GetUrlForApi("Logbook")));
		}

		void BackupThenUpdateLogbook()
		{
			// FinishedAction calls back with prompting off, so finishing the backup cannot start
			// the prompt again.
			UserInterfaceHelpers.PushOnStack(new BackupToCloudScreen(mainScreen.Environment.InternetConnectivity)
			{
				FinishedAction = () =>
				{
					UpdateLogbook(promptForBackupIfNecessary: false);
				},
			});
		}

		void OnLogSummaryClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			// Popovers are dismissed even when the missing connection stops the page from opening.
			if (!mainScreen.Environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}

			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedCloudLogSummary);
			// The distance type goes as its enum's integer value, formatted with the invariant
			// culture so the digits don't depend on the device locale.
			string url = InternetConnectivity.GetUrlForApi(
				"LogSummary?distanceType=" + ((int)FormattingOptions.Default.DistanceType).ToString(CultureInfo.InvariantCulture));
			UserInterfaceHelpers.PushOnStack(new ServerPageBrowser(mainScreen.Environment, false, url));
		}

		void OnRecentTrackLogClicked(object sender, EventArgs e)
		{
			TrackLogItem trackLogItem = (TrackLogItem)sender;

			// The recent list is read again on click, so the log screen gets the files as they are
			// now rather than as they were when the table was built.
			string[] localFiles = GetRecentFlights().ToArray();

			PushFlightLog(trackLogItem.Path, null, localFiles);
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedRecentLog);
		}

		public static List<string> GetRecentFlights()
		{
			// Static so that other code can list recent logs too; it takes the path from
			// StorageServices, passes TimeSpan.MaxValue and 10, and uses no instance state.
			return FeedbackSuggestions.GetRecentTrackLogs(StorageServices.Instance.LogsPath, TimeSpan.MaxValue, 10);
		}

		void OnBackupAllToCloud(object sender, EventArgs e)
		{
			SyncWithCloud();
		}

		void SyncWithCloud()
		{
			if (!mainScreen.Environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}

			// The same cleanup as in OnAppearing, done right before the backup screen is pushed.
			RecordingFlightLog.CleanUpPartialFlightLogs(mainScreen.Environment.DataManager.WaypointManager,
				mainScreen.Environment.Options.MappingOptions.CurrentMappingOptions.HelicopterThingsEnabled);
			UserInterfaceHelpers.PushOnStack(new BackupToCloudScreen(mainScreen.Environment.InternetConnectivity));
		}

		/// <summary>
		/// On a null result or an exception while reading, it shows an error and launches nothing.
		/// Otherwise cloudFiles and localFiles may each be null and are skipped if so; together
		/// they make up the sibling list passed to FlightLogScreen.
		/// </summary>
		public void PushFlightLog(string path, CloudStorageFile[] cloudFiles, string[] localFiles)
		{
			FlightLogSerialization.UpgradeIfNecessary(path);

			SavedFlightLog flightLog;
			try
			{
				flightLog = FlightLogSerialization.Deserialize(path, headersOnly: false);
				if (flightLog == null)
				{
					UserInterfaceServices.Instance.ShowErrorMessage("The selected log file appears to be corrupted.");
					return;
				}
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				return;
			}

			List<TrackLogFile> logs = new List<TrackLogFile>();

			if (cloudFiles != null)
				foreach (CloudStorageFile f in cloudFiles)
				{
					// Cloud entries that are not flight-log files are dropped silently.
					CloudStorageFlightLogFile cloudFlightLog = f as CloudStorageFlightLogFile;
					if (cloudFlightLog != null)
						logs.Add(TrackLogFile.FromCloudFile(cloudFlightLog));
				}

			if (localFiles != null)
				foreach (string f in localFiles)
					logs.Add(TrackLogFile.FromLocalFile(f));

			// Sorted ascending by start time, e.g. logs starting at 09:00 and 07:30 are listed
			// 07:30 first.
			logs.Sort((TrackLogFile s1, TrackLogFile s2) => { return s1.LogStartTime.CompareTo(s2.LogStartTime); });

			UserInterfaceHelpers.DismissPopovers();
			UserInterfaceHelpers.LaunchModally(new FlightLogScreen(mainScreen.Environment, flightLog, logs), mainScreen, true);
		}

		void OnOpenClicked(object sender, EventArgs e)
		{
			// Limits the picker to .flightlog files; the chosen file comes back through OpenFile.
			HybridOpenScreen openScreen = new HybridOpenScreen(mainScreen.Environment.InternetConnectivity, StorageServices.Instance.LogsPath, null, new string[] { ".flightlog" }, OpenFile);
			openScreen.ConfigureForFlightLogs();
			openScreen.ShowDialog();
		}

		void OpenFile(object sender, System.IO.Stream stream, string filename)
		{
			// The sender is the open screen, and it is cast so its CloudFiles list can be read.
			HybridOpenScreen screen = (HybridOpenScreen)sender;

			// File paths will be absolute, absolutes start with a special char
			if (!Path.IsPathRooted(filename))
				filename = Path.Combine(StorageServices.Instance.LogsPath, filename);

			// Get all the local files
			string[] localFiles = FileSystem.GetFiles(StorageServices.Instance.LogsPath, "*.flightlog");

			// We jump to a flight log when opening them. Since cloud files are shown additionally, make a union of
			// them and not pass the cloud file if it can be found in local files. This presents us from creating duplicate
			// entries (same file appearing in both SD and cloud).
			List<CloudStorageFile> cloudFiles = new List<CloudStorageFile>(screen.CloudFiles ?? new CloudStorageFile[0]);

			// Drops any cloud file whose name matches a local file name, ignoring case, so that
			// e.g. cloud "A.flightlog" and local ".../a.flightlog" give one entry, the local one.
			cloudFiles.RemoveAll(t => FindMatchingLocalFile(localFiles, t.Name) != null);

			// If the opened file is local, it is also among localFiles and so appears in its own
			// sibling list.
			PushFlightLog(filename, cloudFiles.ToArray(), localFiles);
		}

		/// <summary>
		/// Compares only the file-name part of each local path with the given name, using
		/// invariant-culture case-insensitive matching. It returns the first matching full path, or
		/// null if none match or the array is empty.
		/// </summary>
		string FindMatchingLocalFile(string[] localFiles, string name)
		{
			foreach (string s in localFiles)
			{
				if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetFileName(s), name) == 0)
					return s;
			}

			return null;
		}
	}
}
