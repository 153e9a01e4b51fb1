/*
 * Shows a pilot log as HTML in a web view and rebuilds it when the GPS device state, the course,
 * the selected journey, the generation options or the penetration results change, and on timers
 * while a GPS device is open. OnAppearing subscribes to those events and starts the timers;
 * OnDisappearing stops and detaches them, so the two lists must be kept in step. Every rebuild
 * goes through RefreshBrowser, which also keeps the log's waypoint rows, so that a
 * "plogRowClicked" command coming back from the page can be mapped to a popup of actions for that
 * turningpoint. The other classes here toggle log columns and generation options, and print the
 * log as a PDF.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Views;
using Android.OS;
using Garvelix.PelroZo;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Android.Webkit;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	internal class PilotLogViewer : SimpleWebViewController
	{
		#region Private data

		private ApplicationEnvironment environment;
		/// <summary>
		/// NaN means the width is not yet known, and it forces the next RecalculateScreenWidth call
		/// to rebuild the page.
		/// </summary>
		private float screenWidthMM = float.NaN;
		/// <summary>
		/// Rows of the log from the last rebuild. A row click is only acted on when its row count
		/// matches this array's length.
		/// </summary>
		private PilotLogWaypoints plogWaypoints;

		private IndependentTimer slowUpdateTimer;
		private IndependentTimer fastUpdateTimer;

		/// <summary>
		/// Set once the viewer has popped itself because there is nothing to show, so later events
		/// do not pop it again. Nothing here resets it.
		/// </summary>
		private bool closed;

		#endregion Private data

		public PilotLogViewer(ApplicationEnvironment environment)
		{
			this.environment = environment;

			Title = Properties.LanguageStrings.WindowPilotLog;
			RightButton = new TableViewButton(Properties.LanguageStrings.ButtonSettings, OnSettingsButtonClicked);

			ToolBarButton printButton = new ToolBarButton(Properties.LanguageStrings.ButtonPrint, OnPrintButtonClick);
			printButton.Alignment = ToolBarButtonAlignment.Right;
			ToolBar.AddView(printButton);

			LayoutChange += OnLayoutChange;
		}

		private void OnLayoutChange(object? sender, LayoutChangeEventArgs e)
		{
			RecalculateScreenWidth(Width);
		}

		private void RecalculateScreenWidth(int widthPixels)
		{
			// Pixels are converted to millimetres through the rendering DPI. For example, 1080 px
			// at 160 dpi gives 1080 / 160 * 25.4 = 171.45 mm.
			float widthMm = (float)widthPixels / (float)Drawing.ScaledRendering.DotsPerInch * 25.4f;
			// Widths within 1 mm of the last one are ignored, so layout passes that barely change
			// the width do not reload the HTML. The NaN check forces the first measurement
			// through.
			if (float.IsNaN(screenWidthMM) || Math.Abs(widthMm - screenWidthMM) > 1.0f)
			{
				screenWidthMM = widthMm;

				// The whole document is regenerated because the HTML generator takes the width as
				// an input.
				RefreshBrowser(true, true);
			}
		}

		private void OnPrintButtonClick(object? sender, EventArgs e)
		{
			// The cast holds because this handler is only attached to the print button built in
			// the constructor.
			ToolBarButton button = (ToolBarButton)sender!;
			UserInterfaceHelpers.LaunchInPopup(new PrintPilotLogScreen(environment), button, true);
		}

		private void OnSettingsButtonClicked(object? sender, EventArgs e)
		{
			// While a GPS device is open the navigation column set is edited, otherwise the
			// planning set. The settings screen compares what it receives with its planning
			// columns to decide whether to show the generation switches.
			PlogColumnOptions columns = (environment.InFlightServices.GpsServices.IsDeviceOpen) ? environment.Options.PlogNavigationColumns : environment.Options.PlogPlanningColumns;
			var screen = new CustomisePilotLogScreen(environment.Options.PlogGenerationOptions, columns);
			UserInterfaceHelpers.LaunchInPopup(screen, RightButton, false);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// Cleared so that the recalculation below always rebuilds the page on appearing, even
			// when the width has not changed.
			screenWidthMM = float.NaN;
			// Here the width comes from the main screen; later layout changes use this view's own
			// Width.
			RecalculateScreenWidth(environment.Interface.MainScreen.Width);

			environment.InFlightServices.GpsServices.DeviceStateChanged += OnDependentItemChanged;
			environment.InFlightServices.CourseGuard.CourseChanged += OnDependentItemChanged;
			environment.Trip.SelectedJourneyChanged += OnDependentItemChanged;
			environment.Options.PlogGenerationOptions.OptionsChanged += OnDependentItemChanged;
			environment.PlanningServices.PenetrationCalculation.ResultsChanged += OnDependentItemChanged;

			// The timers are only started if the device is already open on appearing. If the
			// device opens later, DeviceStateChanged rebuilds the page but does not start them
			// until the next appearance.
			if (environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				if (slowUpdateTimer == null)
				{
					// The slow timer triggers a full rebuild every 30 s. The fast timer, every 5
					// s, only pushes the progress percentage into the page without reloading it.
					slowUpdateTimer = new IndependentTimer(TimeSpan.FromSeconds(30));
					slowUpdateTimer.Tick += OnDependentItemChanged;
				}
				slowUpdateTimer.Start();

				if (fastUpdateTimer == null)
				{
					fastUpdateTimer = new IndependentTimer(TimeSpan.FromSeconds(5));
					fastUpdateTimer.Tick += OnFastUpdateTimerTick;
				}
				fastUpdateTimer.Start();
			}
		}

		public override void OnDisappearing()
		{
			// Each timer is stopped, detached and nulled, so the next OnAppearing builds a fresh
			// one.
			if (slowUpdateTimer != null)
			{
				slowUpdateTimer.Stop();
				slowUpdateTimer.Tick -= OnDependentItemChanged;
				slowUpdateTimer = null;
			}
			if (fastUpdateTimer != null)
			{
				fastUpdateTimer.Stop();
				fastUpdateTimer.Tick -= OnFastUpdateTimerTick;
				fastUpdateTimer = null;
			}

			// These detachments mirror the subscriptions in OnAppearing; an event left attached
			// would keep rebuilding a hidden view.
			environment.InFlightServices.GpsServices.DeviceStateChanged -= OnDependentItemChanged;
			environment.InFlightServices.CourseGuard.CourseChanged -= OnDependentItemChanged;
			environment.Trip.SelectedJourneyChanged -= OnDependentItemChanged;
			environment.Options.PlogGenerationOptions.OptionsChanged -= OnDependentItemChanged;
			environment.PlanningServices.PenetrationCalculation.ResultsChanged -= OnDependentItemChanged;

			base.OnDisappearing();
		}

		private void OnFastUpdateTimerTick(object? sender, EventArgs e)
		{
			Garvelix.PelroZo.Navigation.NavigatingCourse navigationStatus = environment.InFlightServices.CourseGuard.CourseDetails;
			if (!navigationStatus.IsEmpty)
			{
				// Fraction of the course flown. For example, 12 of 40 gives 0.3, sent as "30%".
				// 0/0 gives NaN and is skipped.
				double completeness = navigationStatus.DistanceAlongTrack / navigationStatus.Course.Distance;
				if (!double.IsNaN(completeness))
				{
					// Formatting uses the invariant culture so the decimal separator in the
					// JavaScript string is always '.'. "0.##" keeps at most two decimals, so
					// 0.33333 gives "33.33%".
					WebView.EvaluateJavascript("updateNavigatingPercentage('" + (completeness * 100).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%')", null!);
				}
			}
		}

		private void OnDependentItemChanged(object? sender, EventArgs e)
		{
			// An empty journey with no valid local flight centre leaves nothing to show in the
			// log.
			if (environment.Trip.SelectedJourney.Legs.Count == 0 && !EarthPosition.IsValid(environment.PlanningServices.LocalFlightCentre))
			{
				// When the last leg is deleted from a journey, we can find ourselves in a state where we want to maintain our nav/CoG, but could not reasonably display a meaningful PLOG.
				// Close down, popping ourselves off the parent.
				if (!closed)
				{
					// The viewer only pops itself when it is the view currently shown by a
					// NavigationController parent. Either way it is marked closed, so later events
					// simply return.
					if (Parent is NavigationController navigationController)
					{
						if (navigationController.DisplayingView == this)
						{
							navigationController.Pop();
						}
					}
					closed = true;
				}
				return;
			}

			// Otherwise the page is rebuilt in full, keeping the scroll position.
			RefreshBrowser(true, true);
		}

		private void RefreshBrowser(bool saveScrollPosition, bool restoreScrollPosition)
		{
			// A new log is built from the in-flight services on every refresh, and the window
			// title follows its header.
			PilotLog plog = PilotLog.Create(environment.InFlightServices);
			Title = plog.Header.Title;
			// Kept so that row indices sent back by the page refer to this same set of rows.
			plogWaypoints = plog.Waypoints;
			// In-flight services are only passed when a GPS device is open; while planning the
			// generator receives null.
			string body = HtmlOutput.CreateHtmlDocument(PilotLogHtmlOutput.GeneratePilotLog(plog, (environment.InFlightServices.GpsServices.IsDeviceOpen) ? environment.InFlightServices : null, screenWidthMM, environment.InFlightServices.CanSendFrequencyToRadio), false);
			LoadHtmlString(body, saveScrollPosition, restoreScrollPosition);
		}

		protected override void OnWebViewCommand(string command, string? parameters, PointF point)
		{
			if (command == "plogRowClicked")
			{
				// Parameters have the form "index/count". For example, "3/12" gives rowIndex 3 and
				// rowCount 12.
				int rowIndex = int.Parse(parameters!.Substring(0, parameters.IndexOf('/')), System.Globalization.CultureInfo.InvariantCulture);
				int rowCount = int.Parse(parameters.Substring(parameters.IndexOf('/') + 1), System.Globalization.CultureInfo.InvariantCulture);
				OnPlogRowClicked(rowIndex, rowCount, point);
				return;
			}
			else if (command == "sendFrequency")
			{
				string? context;
				// Here only the radio service is highlighted; the parsed context is not used.
				RadioService? radioService = PilotLogHtmlOutput.ParseRadioServiceFromParameters(parameters!, out context);
				if (radioService != null)
				{
					environment.HighlightingService.RequestHighlight(radioService);
				}
				return;
			}
		}

		private void OnPlogRowClicked(int rowIndex, int rowCount, PointF point)
		{
			// A click from a page built before the rows changed carries a different count and is
			// ignored.
			if (plogWaypoints == null || rowCount != plogWaypoints.Rows.Length)
			{
				return;
			}
			// Only waypoint rows open the popup; other row types are ignored.
			WaypointTableRow? waypointRow = plogWaypoints.Rows[rowIndex] as WaypointTableRow;
			if (waypointRow != null)
			{
				OnWaypointRowClicked(waypointRow, point);
			}
		}

		private void OnWaypointRowClicked(WaypointTableRow turningpointRow, PointF point)
		{
			PlogTurningpointScreen screen = new PlogTurningpointScreen(this, environment.DataManager, environment.InFlightServices, turningpointRow.Turningpoint, turningpointRow.Waypoint);
			// The popup is anchored to a 1×1 rectangle at the tap point.
			System.Drawing.RectangleF rect = new System.Drawing.RectangleF(point.X, point.Y, 1, 1);
			UserInterfaceHelpers.LaunchInPopup(screen, Content, rect, true);
		}
	}

	/// <summary>
	/// Popup of actions for one turningpoint of the pilot log. The leg sections only appear when
	/// the turningpoint ends a leg.
	/// </summary>
	internal class PlogTurningpointScreen : SimpleTableViewController
	{
		private PilotLogViewer parent;
		private DataManager dataManager;
		private Garvelix.PelroZo.Navigation.NavigationServices navigationServices;
		private Turningpoint turningpoint;
		/// <summary>
		/// The leg finishing at the turningpoint. When it is null, the leg section is left out of
		/// the list.
		/// </summary>
		private RhumbLineLeg? leg;
		private Waypoint waypoint;

		public PlogTurningpointScreen(PilotLogViewer parent, DataManager dataManager, Garvelix.PelroZo.Navigation.NavigationServices navigationServices, Turningpoint turningpoint, Waypoint waypoint)
		{
			this.parent = parent;
			this.dataManager = dataManager;
			this.navigationServices = navigationServices;
			this.turningpoint = turningpoint;
			leg = turningpoint.RouteFinishingAt;
			this.waypoint = waypoint;

			Title = dataManager.WaypointManager.GetPositionName(turningpoint);
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> result = new List<TableViewCategory>();

			List<TableViewItem> items = new List<TableViewItem>();

			// Remove is always offered, in its own untitled first section.
			items.Add(new TableViewItem(Properties.LanguageStrings.ButtonRemove));
			items[items.Count - 1].Clicked += OnRemoveClicked;

			result.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			// A shortcut needs a valid current position and CanTakeShortcut's approval for this
			// turningpoint.
			if (EarthPosition.IsValid(navigationServices.NavigationData.Position) && Garvelix.PelroZo.Navigation.NavigationServices.CanTakeShortcut(navigationServices.CourseGuard, turningpoint.Position))
			{
				items.Add(new TableViewItem(Properties.LanguageStrings.ButtonTakeShortcut));
				items[items.Count - 1].Clicked += OnTakeShortcut;
			}
			// Empty sections are not added.
			if (items.Count > 0)
			{
				result.Add(new TableViewCategory(null, items));
			}

			if (leg != null)
			{
				items = new List<TableViewItem>();

				// Inserting a turningpoint is not offered for the journey's alternate leg, but its
				// leg properties still are.
				if (leg != turningpoint.Journey.Alternate)
				{
					items.Add(new TableViewItem(Properties.LanguageStrings.ButtonInsertTurningpoint));
					items[items.Count - 1].Clicked += OnInsertTurningpointClicked;
				}

				items.Add(new TableViewItem(Properties.LanguageStrings.WindowLegProperties));
				items[items.Count - 1].Clicked += OnLegPropertiesClicked;

				result.Add(new TableViewCategory("Leg to " + dataManager.WaypointManager.GetPositionName(turningpoint), items));
			}

			return new TableViewItemSource(result);
		}

		private void OnLegPropertiesClicked(object? sender, EventArgs e)
		{
			// The popover is dismissed before the leg properties open modally over the pilot log
			// viewer.
			UserInterfaceHelpers.DismissPopovers();
			UserInterfaceHelpers.LaunchModally(new Garvelix.PelroZo.Planning.LegPropertiesTableView(leg!, dataManager.WaypointManager), parent, true);
		}

		private void OnInsertTurningpointClicked(object? sender, EventArgs e)
		{
			// Dismiss this popover...
			UserInterfaceHelpers.DismissPopovers();

			// ...present the waypoint finder...
			WaypointFinder finder = new WaypointFinder(dataManager, null, WaypointFinderDismissType.Modal);
			finder.WaypointSelected += OnWaypointSelected;

			finder.ShowDialog();
		}

		private void OnWaypointSelected(object? sender, WaypointFinderEventArgs e)
		{
			// ...to insert a point into the leg.
			int index = turningpoint.Journey.Legs.IndexOf(leg!);
			if (index == -1)
			{
				return;
			}
			RhumbLineLeg insertedLeg = new RhumbLineLeg(new Turningpoint(e.Waypoint), leg!);
			// The new leg takes the old leg's index, so it comes just before the old leg in the
			// list.
			turningpoint.Journey.Legs.Insert(index, insertedLeg);
		}

		private void OnTakeShortcut(object? sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			navigationServices.TakeShortcut(turningpoint.Position);
		}

		private void OnRemoveClicked(object? sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			// The turningpoint may already have been detached from its journey, in which case
			// nothing is deleted.
			if (turningpoint != null && turningpoint.Journey != null)
			{
				turningpoint.Journey.DeleteTurningpoint(turningpoint, true);
			}
		}
	}

	/// <summary>
	/// Switches for the pilot log's columns and generation options. Each switch is bound by a
	/// property-name string to the options object it is given, so the strings must match those
	/// properties' names.
	/// </summary>
	internal class CustomisePilotLogScreen : SimpleTableViewController
	{
		private PlogGenerationOptions generationOptions;
		private PlogColumnOptions columnOptions;

		public CustomisePilotLogScreen(PlogGenerationOptions generationOptions, PlogColumnOptions columnOptions)
		{
			this.generationOptions = generationOptions;
			this.columnOptions = columnOptions;
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> allCategories = new List<TableViewCategory>();

			{
				List<TableViewItem> workingCategory = new List<TableViewItem>();
				// The generation switches only appear when the column set being edited is the
				// generation options' planning set.
				if (columnOptions == generationOptions.PlanningColumns)
				{
					workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowWindCalculationOutput, generationOptions, "ShowWindCalculations"));
					workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckPopulateEta, generationOptions, "PopulateEta"));
					workingCategory.Add(new TableViewBoundSwitchItem("Start Frequencies on New Page", generationOptions, "FrequenciesOnNewPage"));
				}

				if (workingCategory.Count > 0)
				{
					allCategories.Add(new TableViewCategory(null!, workingCategory));
				}
			}

			{
				List<TableViewItem> workingCategory = new List<TableViewItem>();

				workingCategory.Add(new TableViewBoundSwitchItem("Airspace Above", columnOptions, "ShowAirspaceAbove"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowPlannedCruiseLevel, columnOptions, "ShowPlannedCruiseLevel"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowPlannedCruiseSpeed, columnOptions, "ShowPlannedCruisePower"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowTrueTrack, columnOptions, "ShowTrueTrack"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowMagneticTrack, columnOptions, "ShowMagTrack"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckWind, columnOptions, "ShowWind"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowMagneticHeading, columnOptions, "ShowMagHeading"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowGroundspeed, columnOptions, "ShowGroundSpeed"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowCumulativeDistance, columnOptions, "ShowCumulativeDistance"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowTime, columnOptions, "ShowTime"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowCumulativeTime, columnOptions, "ShowCumulativeTime"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowFuelRemaining, columnOptions, "ShowFuelRemaining"));
				workingCategory.Add(new TableViewBoundSwitchItem("Minimum Fuel", columnOptions, "ShowMinimumFuel"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowETAAndATA, columnOptions, "ShowEtaAta"));

				allCategories.Add(new TableViewCategory(Properties.LanguageStrings.ButtonColumns, workingCategory));
			}

			{
				List<TableViewItem> workingCategory = new List<TableViewItem>();

				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowPosition, columnOptions, "ShowPosition"));
				workingCategory.Add(new TableViewBoundSwitchItem(Properties.LanguageStrings.CheckShowRNavVectors, columnOptions, "ShowRNav"));

				allCategories.Add(new TableViewCategory("Extra Turningpoint Information", workingCategory));
			}

			return new TableViewItemSource(allCategories);
		}
	}

	/// <summary>
	/// Print screen that builds the pilot log document and names its PDF file.
	/// </summary>
	internal class PrintPilotLogScreen : PrintItemScreen
	{
		#region Private data

		private ApplicationEnvironment environment;

		#endregion Private data

		public PrintPilotLogScreen(ApplicationEnvironment environment)
			: base(environment)
		{
			this.environment = environment;

			Title = "Print PLOG";
		}

		protected override Drawing.SkyDemonPrintDocument CreateDocument(ApplicationEnvironment environment)
		{
			// Usage is recorded each time a document is created.
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PrintedPilotLog);

			Drawing.SkyDemonPrintDocument document = new PilotLogPrinter(environment.InFlightServices, environment.Licensing.DeviceLogin, environment.Options.BriefingPackOptions);

			// With TwoPerPage, the single log document is wrapped in a MultiPrintDocument.
			if (environment.Options.BriefingPackOptions.TwoPerPage)
			{
				document = new Drawing.MultiPrintDocument(new Drawing.SkyDemonPrintDocument[] { document }, true);
			}

			return document;
		}

		protected override string GetFilename()
		{
			// For example, a default name "Trip" gives "PLOG Trip.pdf".
			return "PLOG " + environment.DocumentManagement.GetDefaultFilenameForSaving() + ".pdf";
		}
	}
}
