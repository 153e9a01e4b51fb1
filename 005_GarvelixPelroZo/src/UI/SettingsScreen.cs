/*
 * Provides the app's settings screen and the small editors it leads to. SettingsScreen renders its
 * row icons once in a static constructor, then builds its table rows from the GPS device state:
 * while the device is open, the chart, aircraft, planning, connectivity, language, cloud and
 * logout entries are left out. Its cloud menu turns the options into a "settings.xml" file and
 * loads or saves it through cloud storage jobs. TimersScreen lists the service's timers in two
 * sections by display type and rebuilds the list when the timers change or the screen reappears; a
 * timer row opens EditTimerScreen, which binds the timer's name, duration and style.
 * AircraftTypeSelector is a segmented strip that draws one aircraft symbol per segment and raises
 * SymbolTypeChanged when a segment is tapped.
 */
#nullable disable
using Android.Views;
using Android.Widget;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;
using IO = System.IO;
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using Garvelix.Aviation;
using AircraftSymbolType = Garvelix.Aviation.AircraftSymbolType;

namespace Garvelix.PelroZo.UI
{
	internal class SettingsScreen : SimpleTableViewController
	{
		ApplicationEnvironment environment;
		PlanningScreen mainScreen;

		TableViewButton cloudButton;
		
		/// <summary>
		/// Static, so every SettingsScreen instance and the in-flight menu share one set of
		/// bitmaps, created once by the static constructor.
		/// </summary>
		private static Android.Graphics.Bitmap chartsImage;
		private static Android.Graphics.Bitmap aircraftImage;
		private static Android.Graphics.Bitmap waypointsImage;
		private static Android.Graphics.Bitmap hiddenFolderImage;

		/// <summary>
		/// Each icon is drawn into a square of IdealImageHeight pixels, except the folder image,
		/// which keeps the folder resource's own size. All four are converted with the same 255
		/// argument.
		/// </summary>
		static SettingsScreen()
		{
			int size = IdealImageHeight;
			var charts = ExampleMapImages.CreateExampleImage(size, size,
				(context, bounds) =>
				{
					context.DrawImage(PelroZoGraphicResources.ChartValidImage, new RectangleF(bounds.Width * 0.2f, bounds.Height * 0.2f, bounds.Width * 0.6f, bounds.Height * 0.6f));
				});
			var aircraft = ExampleMapImages.CreateExampleImage(size, size,
				(context, bounds) =>
				{
					// Converts the pixel width to millimetres: pixels / DPI gives inches, and
					// inches × 25.4 gives mm. For example, 96 px at 160 dpi is 0.6 in, or 15.24
					// mm, and the 0.8 factor below makes the symbol 12.19 mm.
					float symbolSizeMM = (float)bounds.Width / (float)ScaledRendering.DotsPerInch * 25.4f;
					AircraftDisplayOptions displayOptions = new AircraftDisplayOptions()
					{
						ConstrainSize = false,
						SymbolSizeMM = symbolSizeMM * 0.8f,
						ShadowDetails = RectangleF.Empty,
					};

					AircraftRendering.DrawPlanAircraft(context, AircraftSymbolType.Single, displayOptions, new PointF(bounds.Width / 2, bounds.Height / 2), 20);

				});
			var waypoints = ExampleMapImages.CreateExampleImage(size, size,
				(context, bounds) =>
				{
					SpotEntityRendering.DrawUserWaypoint(context, new RectangleF(bounds.Width * 0.25f, bounds.Height * 0.25f, bounds.Width * 0.5f, bounds.Height * 0.5f), default(UserWaypointSymbol));
				});
			// The canvas matches the folder bitmap, so the copy drawn into it below fills it
			// exactly without scaling.
			Size imageSize = new Size(PelroZoGraphicResources.FolderImage.Width, PelroZoGraphicResources.FolderImage.Height);
			var hiddenImage = ExampleMapImages.CreateExampleImage(imageSize.Width, imageSize.Height,
				(context, bounds) =>
				{
					context.DrawImage((System.Drawing.Bitmap)PelroZoGraphicResources.FolderImage, new RectangleF(0, 0, imageSize.Width, imageSize.Height), 96);
				});

            chartsImage = DrawingContext.ToAndroidBitmap(charts, 255);
			aircraftImage = DrawingContext.ToAndroidBitmap(aircraft, 255);
			waypointsImage = DrawingContext.ToAndroidBitmap(waypoints, 255);
			hiddenFolderImage = DrawingContext.ToAndroidBitmap(hiddenImage, 255);
		}

		public static Android.Graphics.Bitmap HiddenFolderImage => hiddenFolderImage;

		/// <summary>
		/// The user-waypoint row image, for the in-flight settings menu.
		/// </summary>
		internal static Android.Graphics.Bitmap waypointImage => waypointsImage;

		/// <summary>
		/// The Language and cloud buttons exist only when the GPS device is closed at construction
		/// time. Otherwise cloudButton stays null, and that is fine because the cloud menu that
		/// uses it as an anchor can only be opened from that button.
		/// </summary>
		public SettingsScreen(ApplicationEnvironment environment, PlanningScreen mainScreen)
		{
			this.environment = environment;
			this.mainScreen = mainScreen;		
			this.Title = LanguageStrings.ButtonSetup;

			if (!environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				LeftButton = new TableViewButton("Language", OnLanguageButtonClick);
			}
			if (!environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				cloudButton = new TableViewButton(LanguageStrings.ButtonCloud, OnCloudButtonClick);
				this.RightButton = cloudButton;
			}
		}



		/// <summary>
		/// Dismisses any open popover before handing over to the welcome screen, so no popover
		/// stays on screen over it.
		/// </summary>
		private void OnLanguageButtonClick(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			mainScreen.LaunchFeature(MajorFeature.BackToWelcomeScreen);
		}

		/// <summary>
		/// The subscription here is paired with the removal in OnDisappeared. Keeping them paired
		/// stops a hidden screen from being updated and stops handlers from piling up on repeated
		/// appearances.
		/// </summary>
		public override void OnAppearing()
		{
			base.OnAppearing();

			environment.InternetUsageManager.StatusChanged += OnInternetUsageStatusChanged;

			ShowInternetStatusHeader();
		}

		public override void OnDisappeared()
		{
			base.OnDisappeared();

			environment.InternetUsageManager.StatusChanged -= OnInternetUsageStatusChanged;
		}

		private void OnInternetUsageStatusChanged(object sender, EventArgs e)
		{
			ShowInternetStatusHeader();
		}

		/// <summary>
		/// A fresh warning view, with its own click handler, is built on each call while the status
		/// is OfflineDueToException. Any other status removes the header.
		/// </summary>
		private void ShowInternetStatusHeader()
		{
			if (environment.InternetUsageManager.Status == InternetUsageStatus.OfflineDueToException)
			{
				string exceptionMessage = environment.InternetUsageManager.LastException.Message;

				HeaderView = new Planning.PlanningWarningView(exceptionMessage, PelroZoColorTable.RedWarningColors, WarningActionType.Fix, (float)this.Width);
				((Planning.PlanningWarningView)HeaderView).Click += new EventHandler(OnInternetUsageWarningClick);
			}
			else
			{
				if (HeaderView != null)
				{
					HeaderView = null;
				}
			}
		}

		/// <summary>
		/// Clicking the warning has three outcomes. With no stored exception it does nothing. An
		/// invalid data token leads to the logout prompt and no retry. Any other exception triggers
		/// a retry, but only if the manager allows one.
		/// </summary>
		private void OnInternetUsageWarningClick(object sender, EventArgs e)
		{
			if (environment.InternetUsageManager.LastException == null)
				return;

			UserInterfaceHelpers.DismissPopovers();

			if (environment.InternetUsageManager.LastException is DataTokenInvalidException)
			{
				// If the data token is invalid, then we assume the user has logged in on some other device and
				// therefore they need to login here too. We trigger a logout to let them do that.

				ShowLogOut();

				return;
			}

			if (environment.InternetUsageManager.CanRetry())
			{
				environment.InternetUsageManager.Retry();
			}
		}

		/// <summary>
		/// The handler relies on button indexes following the order of the AddButton calls: 0
		/// loads, 1 saves, 2 opens custom data. If the calls are reordered, the indexes must be
		/// changed to match.
		/// </summary>
		private void OnCloudButtonClick(object sender, EventArgs e)
		{
			var ash = new SimpleActionSheet(string.Empty);

			ash.AddButton("Load Settings from Cloud");
			ash.AddButton("Save Settings to Cloud");

			ash.AddButton("Load Custom Data from Cloud");

			ash.ButtonClicked += (s, ev) =>
			{
				if (ev.ButtonIndex == 0)
				{
					ShowOpenFromCloud();
				}
				else if (ev.ButtonIndex == 1)
				{
					ShowSaveToCloud();
				}
				else if (ev.ButtonIndex == 2)
				{
					UserInterfaceHelpers.DismissPopovers();
					PlanningShellFunctions.OpenCustomDataFromCloud(environment);
				}
			};
			ash.Show(this, cloudButton);
		}

		/// <summary>
		/// Busy is cleared in the finally block on both success and failure. A failed download
		/// returns before the options are touched.
		/// </summary>
		private async void ShowOpenFromCloud()
		{
			if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}
			this.Busy = true;

			var job = new CloudStorageGetFilesJob(CloudStorageRoot.User, new string[] { "settings.xml" });
			try
			{
				await job.ExecuteAsync(environment.InternetConnectivity);
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage("Failed to get settings file: " + ex.Message);
				return;
			}
			finally
			{
				this.Busy = false;
			}

			// Reads only the first downloaded file; the job was created for the single name
			// "settings.xml".
			using (var mStream = new System.IO.MemoryStream(job.DownloadedFiles[0].Contents))
			{
				try
				{
					// Timers are cleared before the downloaded options are applied, and they stay
					// cleared even if deserialization then throws. A deserialization error is
					// shown, and the popovers are still dismissed afterwards.
					environment.InFlightServices.TimerService.ClearTimers();

					XmlOptionsSerializer.DeserializeOptions(environment.Options, mStream, environment, true);
				}
				catch (Exception ex)
				{
					UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				}
			}

			UserInterfaceHelpers.DismissPopovers();
		}

		/// <summary>
		/// The options are serialized into a byte array before Busy is set, so the upload sends the
		/// options as they stood at the click, stamped with the current UTC time.
		/// </summary>
		private async void ShowSaveToCloud()
		{
			if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}
			byte[] data;
			using (System.IO.MemoryStream mStream = new System.IO.MemoryStream())
			{
				XmlOptionsSerializer.SerializeOptions(environment.Options, mStream, environment);
				data = mStream.ToArray();
			}

			this.Busy = true;

			var job = new CloudStoragePutFileJob("settings.xml", data, DateTime.UtcNow);
			try
			{
				await job.ExecuteAsync(environment.InternetConnectivity);
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage("Failed to save settings file: " + ex.Message);
				return;
			}
			finally
			{
				this.Busy = false;
			}

			UserInterfaceHelpers.DismissPopovers();
		}

		/// <summary>
		/// Removes one trailing ":" or, failing that, one trailing "...". For example, "Aircraft:"
		/// becomes "Aircraft", "Name..." becomes "Name", and "a:..." becomes "a:". Other text is
		/// returned unchanged. The text must not be null.
		/// </summary>
		public static string TrimColon(string text)
		{
			if (text.EndsWith(":"))
			{
				text = text.Substring(0, text.Length - 1);
			}
			else if (text.EndsWith("..."))
			{
				text = text.Substring(0, text.Length - 3);
			}
			return text;
		}

		/// <summary>
		/// Builds the sections in this order: an icon section (charts and aircraft only when the
		/// GPS device is closed, waypoints always), a breadcrumb switch only when it is open, an
		/// options section, flight plans, and logout only when the device is closed. The device
		/// state is read again on every populate.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;

			// App settings

			items = new List<TableViewItem>();
			if (!environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				items.Add(new TableViewItem(LanguageStrings.ButtonAddRemoveCharts) { Image = chartsImage });
				// Each handler is attached to the last item added, so every Add must come directly
				// before its Clicked line.
				items[items.Count - 1].Clicked += OnChartsButtonClicked;

				items.Add(new TableViewItem(TrimColon(LanguageStrings.ButtonAircraft)) { Image = aircraftImage });
				items[items.Count - 1].Clicked += OnAircraftButtonClicked;
			}
			items.Add(new TableViewItem(LanguageStrings.WindowUserWaypoints) { Image = waypointsImage });
			items[items.Count - 1].Clicked += OnWaypointsButtonClicked;
			categories.Add(new TableViewCategory(null, items));

			if (environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				items = new List<TableViewItem>();

				// The switch binds to the property by name; nameof keeps that name correct if the
				// property is renamed.
				items.Add(new TableViewBoundSwitchItem(LanguageStrings.MenuShowBreadcrumbs, environment.Options.BreadcrumbOptions, nameof(BreadcrumbOptions.ShowBreadcrumbs)));
				categories.Add(new TableViewCategory(null, items));
			}
			items = new List<TableViewItem>();

			if (!environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				items.Add(new TableViewItem(LanguageStrings.WindowPlanningOptions));
				items[items.Count - 1].Clicked += (sender, e) => ShowPlanningOptionsScreen();
			}
			
			items.Add(new TableViewItem(LanguageStrings.MenuNavigationOptions));
			items[items.Count - 1].Clicked += (sender, e) => ShowNavigationOptionsScreen();

			if (!environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				// Rows that push a screen onto the stack (connectivity, units) show a right arrow.
				// Rows that launch a screen modally (planning, navigation) do not.
				items.Add(new TableViewItem(LanguageStrings.MenuConnectivityOptions) { Accessory = TableCellAccessory.RightArrow });
				items[items.Count - 1].Clicked += (sender, e) => ShowCommunicationOptionsScreen();
			}

			items.Add(new TableViewItem(LanguageStrings.MenuOptionsChangeUnits) { Accessory = TableCellAccessory.RightArrow });
			items[items.Count - 1].Clicked += (sender, e) => ShowChangeUnitsScreen();

			categories.Add(new TableViewCategory(null, items));

			// Data management

			items = new List<TableViewItem>();

			items.Add(new TableViewItem(LanguageStrings.MenuManageFiledFlightplans));
			items[items.Count - 1].Clicked += (sender, e) => ShowManageFlightplans();

			categories.Add(new TableViewCategory(null, items));

			if (!environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				items = new List<TableViewItem>();
				items.Add(new TableViewItem(LanguageStrings.ButtonLogOut) { Image = PelroZoGraphicResources.ExitImage });
				items[items.Count - 1].Clicked += (sender, e) => ShowLogOut();
				categories.Add(new TableViewCategory(null, items));
			}

			return new TableViewItemSource(categories);
		}

		private void OnAircraftButtonClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			mainScreen.ShowAircraftManagement(false);
		}

		/// <summary>
		/// Popovers are dismissed before the load check, so the error message appears with the menu
		/// already closed.
		/// </summary>
		private void OnWaypointsButtonClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			if (!environment.DataManager.WaypointManager.UserWaypointManager.SuccessfullyLoaded)
			{
				UserInterfaceServices.Instance.ShowErrorMessage("User waypoints have not yet been loaded.");
				return;
			}

			var screen = new WaypointFoldersScreen(environment);

			UserInterfaceHelpers.LaunchModally(screen, mainScreen, true);
		}

		/// <summary>
		/// LogOut is passed as the action for the yes/no confirmation. The same prompt is reached
		/// from the logout row and from the invalid data token warning.
		/// </summary>
		private void ShowLogOut()
		{
			UserInterfaceHelpers.DismissPopovers();
			UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.NoticeLogoutConfirmation, new Action(LogOut));
		}

		private void LogOut()
		{
			mainScreen.LaunchFeature(MajorFeature.LogOutCore);
		}

		/// <summary>
		/// Needs a connection because the screen shows the server page at the "Flightplans" API
		/// URL. It is launched over environment.Interface.MainScreen, not over the mainScreen
		/// field.
		/// </summary>
		private void ShowManageFlightplans()
		{
			UserInterfaceHelpers.DismissPopovers();
			if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}

			ServerPageBrowser screen = new ServerPageBrowser(environment, true, InternetConnectivity.GetUrlForApi("Flightplans"));

			UserInterfaceHelpers.LaunchModally(screen, environment.Interface.MainScreen, true);
		}

		private void ShowCommunicationOptionsScreen()
		{
			UserInterfaceHelpers.PushOnStack(new ConnectivityScreen(environment));
		}

		/// <summary>
		/// These hold the most recently opened screen and are replaced each time a row is tapped.
		/// </summary>
		private NavigationOptionsScreen navigationOptionsScreen;
		private PlanningOptionsScreen planningOptionsScreen;

		private void ShowNavigationOptionsScreen()
		{
			UserInterfaceHelpers.DismissPopovers();

			navigationOptionsScreen = new NavigationOptionsScreen(environment, environment.Options, environment.InFlightServices);

			UserInterfaceHelpers.LaunchModally(navigationOptionsScreen, mainScreen, true);
		}

		/// <summary>
		/// The login is checked before popovers are dismissed, so the error appears with the menu
		/// still open. DeviceLogin must not be null because its LicenseType is passed to the
		/// screen.
		/// </summary>
		private void ShowPlanningOptionsScreen()
		{
			if (environment.Licensing.DeviceLogin == null)
			{
				UserInterfaceServices.Instance.ShowErrorMessage("You are not logged in.");
				return;
			}

			UserInterfaceHelpers.DismissPopovers();

			planningOptionsScreen = new PlanningOptionsScreen(environment.Options, environment.DataManager, environment.Licensing.DeviceLogin.LicenseType);

			UserInterfaceHelpers.LaunchModally(planningOptionsScreen, mainScreen, true);
		}

		private ChangeUnitsScreen changeUnitsScreen;

		/// <summary>
		/// Edits FormattingOptions.Default, the same instance TableViewTimerItem uses to format
		/// timer durations.
		/// </summary>
		private void ShowChangeUnitsScreen()
		{
			changeUnitsScreen = new ChangeUnitsScreen(FormattingOptions.Default);

			UserInterfaceHelpers.PushOnStack(changeUnitsScreen);
		}

		private void OnChartsButtonClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			mainScreen.ShowChartSetup(null);
		}
	}

	class TimersScreen : SimpleTableViewController
	{
		private TimerService timerService;
		TableViewButton addButton;

		private EditTimerScreen editTimerScreen;

		public TimersScreen(TimerService timerService)
		{
			this.timerService = timerService;
			this.Title = LanguageStrings.ButtonInFlightTimers;

			this.addButton = new TableViewButton(LanguageStrings.ButtonNew, OnAddButtonClicked);
			this.RightButton = addButton;
		}

		/// <summary>
		/// The new timer (5 minutes, Warning type) is added to the service before the editor opens,
		/// so it stays in the list even if the user leaves the editor without changes.
		/// </summary>
		void OnAddButtonClicked(object sender, EventArgs e)
		{
			ScheduledTimer timer = new ScheduledTimer("New Timer", 5, ScheduledTimerDisplayType.Warning);
			timerService.AddTimer(timer);
			LaunchEditor(timer);
		}

		public void LaunchEditor(ScheduledTimer timer)
		{
			editTimerScreen = new EditTimerScreen(Context, timer);
			UserInterfaceHelpers.PushOnStack(editTimerScreen);
		}

		/// <summary>
		/// Only timer rows are removed from the service; "no results" placeholder rows are ignored.
		/// </summary>
		protected internal override void OnDeleteClicked(TableViewItem item)
		{
			TableViewTimerItem timerItem = item as TableViewTimerItem;
			if (timerItem != null)
			{
				timerService.RemoveTimer(timerItem.Timer);
			}
		}

		/// <summary>
		/// Repopulates each time the screen becomes visible, for example on return from
		/// EditTimerScreen, on top of the TimersChanged refreshes that happen while it is shown.
		/// </summary>
		public override void OnAppeared()
		{
			base.OnAppeared();

			Populate();
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			timerService.TimersChanged += OnDependentItemChanged;
		}

		public override void OnDisappeared()
		{
			timerService.TimersChanged -= OnDependentItemChanged;
			base.OnDisappeared();
		}

		void OnDependentItemChanged(object sender, EventArgs e)
		{
			Populate();
		}

		/// <summary>
		/// Makes two passes over Timers. Warning timers go under "Persistent Timers" and Alert
		/// timers under "Transient Timers", matching FormatStyle; a timer of any other display type
		/// appears in neither section. An empty section gets a single placeholder row that cannot
		/// be clicked.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;

			items = new List<TableViewItem>();
			foreach (ScheduledTimer timer in timerService.Timers)
			{
				if (timer.DisplayType == ScheduledTimerDisplayType.Warning)
				{
					items.Add(new TableViewTimerItem(this, timer));
				}
			}
			if (items.Count == 0)
			{
				items.Add(new TableViewItem(LanguageStrings.LabelNoResults));
			}
			categories.Add(new TableViewCategory("Persistent Timers", items));

			items = new List<TableViewItem>();
			foreach (ScheduledTimer timer in timerService.Timers)
			{
				if (timer.DisplayType == ScheduledTimerDisplayType.Alert)
				{
					items.Add(new TableViewTimerItem(this, timer));
				}
			}
			if (items.Count == 0)
			{
				items.Add(new TableViewItem(LanguageStrings.LabelNoResults));
			}
			categories.Add(new TableViewCategory("Transient Timers", items));

			return new TableViewItemSource(categories);
		}
	}

	/// <summary>
	/// The detail text is formatted once, from Duration in minutes (5 becomes
	/// TimeSpan.FromMinutes(5)). Later edits show only after the list is repopulated.
	/// </summary>
	class TableViewTimerItem : TableViewDetailItem
	{
		private TimersScreen timersScreen;
		private ScheduledTimer timer;

		public TableViewTimerItem(TimersScreen timersScreen, ScheduledTimer timer)
			: base(timer.Text, FormattingOptions.Default.FormatTimeSpan(TimeSpan.FromMinutes(timer.Duration)))
		{
			this.timersScreen = timersScreen;
			this.timer = timer;
			this.AllowDelete = true;
			Accessory = TableCellAccessory.RightArrow;
			Clicked += OnClicked;
		}

		void OnClicked(object sender, EventArgs e)
		{
			timersScreen.LaunchEditor(timer);
		}

		public ScheduledTimer Timer
		{
			get
			{
				return timer;
			}
		}
	}

	/// <summary>
	/// Binds to the timer by property name strings. The stepper keeps Duration between 1 and 60
	/// minutes in steps of 1.
	/// </summary>
	class EditTimerScreen : SimpleTableViewController
	{
		private ScheduledTimer timer;

		public EditTimerScreen(Android.Content.Context context, ScheduledTimer timer)
			: base(context)
		{
			this.timer = timer;
			Title = "Edit Timer";
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;

			items = new List<TableViewItem>();
			items.Add(new TableViewBoundTextFieldItem(SettingsScreen.TrimColon(LanguageStrings.LabelName), timer, "Text"));

			items.Add(new TableViewBoundStepperItem("Duration", 1, 60, 1, timer, "Duration") { FormatString = "{0} min" });

			// The object initializer runs after the constructor, so Value1 replaces the Value2 set
			// there.
			items.Add(new TableViewTimerDurationItem(timer) { Style = TableCellLayout.Value1 });

			categories.Add(new TableViewCategory(null, items));

			return new TableViewItemSource(categories);
		}
	}

	/// <summary>
	/// A row that shows the timer's display type as "Persistent" or "Transient" and switches
	/// between the two when clicked.
	/// </summary>
	class TableViewTimerDurationItem : TableViewDetailItem
	{
		private ScheduledTimer timer;

		public TableViewTimerDurationItem(ScheduledTimer timer)
			: base("Style", FormatStyle(timer.DisplayType))
		{
			this.timer = timer;
			Style = TableCellLayout.Value2;
			Clicked += OnClicked;
		}

		/// <summary>
		/// Any type other than Warning becomes Warning, and Warning becomes Alert. The detail text
		/// is refreshed at once.
		/// </summary>
		void OnClicked(object sender, EventArgs e)
		{
			if (timer.DisplayType == ScheduledTimerDisplayType.Warning)
			{
				timer.DisplayType = ScheduledTimerDisplayType.Alert;
			}
			else
			{
				timer.DisplayType = ScheduledTimerDisplayType.Warning;
			}
			Detail = FormatStyle(timer.DisplayType);
		}

		/// <summary>
		/// Any display type other than Warning or Alert throws NotSupportedException. Because the
		/// constructor calls this method, such a timer cannot be shown in the editor.
		/// </summary>
		static string FormatStyle(ScheduledTimerDisplayType displayType)
		{
			switch (displayType)
			{
				case ScheduledTimerDisplayType.Warning: return "Persistent";
				case ScheduledTimerDisplayType.Alert: return "Transient";
				default: throw new NotSupportedException();
			}
		}
	}

	class AircraftTypeSelector : BasicView
	{
		private AircraftSymbolType[] options;
		private Rectangle[] optionBounds;
		private AircraftSymbolType symbolType;

		public event EventHandler SymbolTypeChanged;

		/// <summary>
		/// The five fixed symbols come first, and Aeroplane is added last only when allowFastJet is
		/// true. optionBounds has one slot per option and is filled during Draw.
		/// </summary>
		public AircraftTypeSelector(bool allowFastJet)
		{
			List<AircraftSymbolType> optionsList
				= new List<AircraftSymbolType>(new AircraftSymbolType[] { AircraftSymbolType.Single, AircraftSymbolType.SingleTurbo, AircraftSymbolType.Multi, AircraftSymbolType.MultiTurbo, AircraftSymbolType.Helicopter });
			if (allowFastJet)
			{
				optionsList.Add(AircraftSymbolType.Aeroplane);
			}
			options = optionsList.ToArray();
			optionBounds = new Rectangle[options.Length];

			SetBackgroundColor(Color.Transparent);
		}

		protected virtual void OnSymbolTypeChanged(EventArgs e)
		{
			if (SymbolTypeChanged != null)
			{
				SymbolTypeChanged(this, e);
			}
		}

		/// <summary>
		/// The bounds are inset by half the border width, rounded up, so the stroke stays inside
		/// the view. Each segment's width is the remaining width divided by the remaining count, so
		/// the rounding remainder goes to the later segments and the widths add up exactly. For
		/// example, 100 px across 6 options gives 16, 16, 17, 17, 17 and 17.
		/// </summary>
		protected override void Draw(DrawingContext context)
		{
			Rectangle bounds = Bounds;
			float borderSize = ScaledRendering.MM(0.25f);
			bounds.Inflate(-(int)Math.Ceiling(borderSize / 2), -(int)Math.Ceiling(borderSize / 2));

			int width = bounds.Width;
			int x = 0;
			for (int i = 0; i < options.Length; i++)
			{
				int count = options.Length - i;
				int segmentWidth = width / count;
				Rectangle segmentBounds = new Rectangle(x, bounds.Y, segmentWidth, bounds.Height);

				DrawSegment(context, segmentBounds, i, borderSize);

				optionBounds[i] = segmentBounds;
				x += segmentWidth;
				width -= segmentWidth;
			}
		}

		/// <summary>
		/// The first and last segments get the corner radius in different argument positions, and
		/// the middle segments get none. The selected segment is filled with a translucent blue and
		/// gets a solid, shadowed symbol.
		/// </summary>
		void DrawSegment(DrawingContext context, Rectangle bounds, int i, float borderSize)
		{
			Android.Graphics.Path path;
			float cornerRadius = ScaledRendering.MM(3);

			if (i == 0)
			{
				path = DrawingExtensions.CreateRoundedRectangle(bounds, cornerRadius, 0, 0, cornerRadius);
			}
			else if (i == options.Length - 1)
			{
				path = DrawingExtensions.CreateRoundedRectangle(bounds, 0, cornerRadius, cornerRadius, 0);
			}
			else
			{
				path = DrawingExtensions.CreateRoundedRectangle(bounds, 0, 0, 0, 0);
			}
			bool selected = symbolType == options[i];

			PelroZoPen pen = new PelroZoPen(ColorUtility.Gray, borderSize);
			context.DrawPath(path, selected ? new PelroZoSolidBrush(ColorUtility.FromArgb(128, 21, 115, 216)) : null, pen);

			AircraftDisplayOptions planeOptions = new AircraftDisplayOptions();
			// Takes 95% of the segment's shorter side in pixels, converts it to millimetres and
			// scales by 0.95 again. For example, a 100×60 segment at 160 dpi gives 57 px, which is
			// 9.05 mm, or 8.6 mm after scaling.
			float planeSize = Math.Min(bounds.Width, bounds.Height) * 0.95f;
			planeOptions.SymbolSizeMM = planeSize / ScaledRendering.DotsPerInch * 25.4f * 0.95f;
			if (selected)
			{
				planeOptions.ShadowDetails = new RectangleF(2, 2, 2, 2);
			}
			else
			{
				planeOptions.ShadowDetails = RectangleF.Empty;
			}
			planeOptions.SolidFill = selected;

			AircraftRendering.DrawPlanAircraft(context, options[i], planeOptions,
				new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2), 40);
		}

		/// <summary>
		/// Hit-testing uses the bounds stored by the last Draw; before the first draw every
		/// rectangle is empty, so taps do nothing. Tapping the selected segment still raises the
		/// event, though the setter then skips Invalidate.
		/// </summary>
		protected override void OnTap(PointF point)
		{
			for (int i = 0; i < optionBounds.Length; i++)
			{
				if (optionBounds[i].Contains(Point.Round(point)))
				{
					SymbolType = options[i];
					OnSymbolTypeChanged(EventArgs.Empty);
					return;
				}
			}
		}

		public AircraftSymbolType SymbolType
		{
			get
			{
				return symbolType;
			}
			set
			{
				if (value != symbolType)
				{
					symbolType = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Takes the full available width. The height is 12 mm, capped by availableHeight unless
		/// that is 0, which is treated as no limit.
		/// </summary>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			float width = availableWidth;
			float height = ScaledRendering.MM(12);
			if (availableHeight != 0)
			{
				height = Math.Min(height, availableHeight);
			}
			return new SizeF(width, height);
		}
	}
}
