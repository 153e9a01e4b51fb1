/*
 * Shows the pilot log as HTML in a web view and keeps it current. The constructor builds the view
 * and toolbar, works out the screen size in millimetres and schedules a first population. While
 * the view is on screen, a 20-second timer and change events from the options, trip, penetration
 * results and course guard all lead to OnDependentItemChanged, which regenerates the HTML through
 * HtmlPlogGenerator. Taps in the page come back as "name(params)" commands that open waypoint
 * tools or highlight a radio service.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.Mapping;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Webkit;
using Android.Views;
using Android.Widget;
using Android.Print;
using Android.Net;
using Android.Views.InputMethods;
using System.Drawing;


namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// An ApplicationView for displaying and controlling the PLOG.
	/// </summary>
	class PlogViewer : DisplayViewGroup
	{
		private ApplicationEnvironment environment;
		/// <summary>
		/// Stays null when the WebView cannot be built; Populate and the zoom handler return early
		/// in that case.
		/// </summary>
		private WebViewWithTouch webView;
		private ToolBarButton settingsButton;
		private ToolBarButton columnsButton;
		private ToolBarButton printButton;
		private ToolBarButton zoomInButton;
		private ToolBarButton zoomOutButton;
		/// <summary>
		/// Created in OnAppearing, then stopped, disposed and cleared in OnDisappeared, so it only
		/// runs while the view is shown.
		/// </summary>
		private IndependentTimer updateTimer;
		/// <summary>
		/// Size handed to the HTML generator, first taken from the main screen and later from the
		/// view's own layout; e.g. 1080 px at 160 dpi gives 1080 / 160 * 25.4 = 171.45 mm.
		/// </summary>
		private SizeF screenSizeMM;

		public PlogViewer(ApplicationEnvironment environment)
		{
			this.environment = environment;
			this.Title = LanguageStrings.WindowPilotLog;

			this.LayoutChange += OnLayoutChange;

			// If any step here throws, a centred message becomes the content instead.
			try
			{
				webView = new WebViewWithTouch(Context, OnWebViewCommand);
				webView.Settings.BuiltInZoomControls = true;
				webView.Settings.JavaScriptEnabled = true;
				webView.SetWebChromeClient(new Android.Webkit.WebChromeClient());

				// TextZoom exists from API level 14; the stored factor is scaled by 100 and
				// truncated to a whole percentage.
				if ((int)Android.OS.Build.VERSION.SdkInt >= 14)
				{
					webView.Settings.TextZoom = (int)(environment.Options.PlogGenerationOptions.TextZoomFactor * 100);
				}

				Content = webView;
			}
			catch
			{
				string text = "WebView is not available on this device.";

				TextView textView = new TextView(Context);
				textView.Text = text;
				textView.TextAlignment = Android.Views.TextAlignment.Center;
				textView.Gravity = GravityFlags.Center;
				textView.SetTextColor(Android.Graphics.Color.Black);

				Content = textView;
			}

			settingsButton = new ToolBarButton(LanguageStrings.ButtonSettings, OnOptionsButtonClick);
			ToolBar.AddView(settingsButton);

			columnsButton = new ToolBarButton(LanguageStrings.ButtonColumns, OnColumnsButtonClick);
			ToolBar.AddView(columnsButton);

			// Both zoom buttons share one handler, which tells them apart by sender.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 14)
			{
				zoomOutButton = new ToolBarButton(PelroZoGraphicResources.MinusIcon, OnZoomButtonClick);
				ToolBar.AddView(zoomOutButton);

				zoomInButton = new ToolBarButton(PelroZoGraphicResources.PlusIcon, OnZoomButtonClick);
				ToolBar.AddView(zoomInButton);
			}

			// Printing relies on the Android print framework, which starts at API level 19.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
			{
				printButton = new ToolBarButton(LanguageStrings.ButtonPrint, OnPrintButtonClick);
				printButton.Alignment = ToolBarButtonAlignment.Right;
				ToolBar.AddView(printButton);
			}

			// Ask for one as-we-go population, now that we know the screen dimensions.
			screenSizeMM = new SizeF(((float)environment.Interface.MainScreen.Width / ((float)ScaledRendering.DotsPerInch) * 25.4f),
				((float)environment.Interface.MainScreen.Height / ((float)ScaledRendering.DotsPerInch) * 25.4f));

			// The first population waits 100 ms rather than running inside the constructor; later
			// ones come from the timer, events and layout changes.
			PostDelayed(() => Populate(), 100);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// Every 20 s the PLOG is refreshed even if no event fired.
			this.updateTimer = new IndependentTimer(TimeSpan.FromSeconds(20));
			this.updateTimer.Tick += OnUpdateTimerTick;
			this.updateTimer.Start();

			// Each subscription here has a matching removal in OnDisappeared; keep them paired so
			// a hidden view is not refreshed.
			environment.Options.PlogGenerationOptions.OptionsChanged += OnDependentItemChanged;
			environment.Trip.SelectedJourneyChanged += OnDependentItemChanged;
			environment.PlanningServices.PenetrationCalculation.ResultsChanged += OnDependentItemChanged;
			environment.InFlightServices.CourseGuard.CourseChanged += OnDependentItemChanged;
		}

		public override void OnDisappeared()
		{
			if (this.updateTimer != null)
			{
				this.updateTimer.Tick -= OnUpdateTimerTick;
				this.updateTimer.Stop();
				this.updateTimer.Dispose();
				this.updateTimer = null;
			}

			environment.Options.PlogGenerationOptions.OptionsChanged -= OnDependentItemChanged;
			environment.Trip.SelectedJourneyChanged -= OnDependentItemChanged;
			environment.PlanningServices.PenetrationCalculation.ResultsChanged -= OnDependentItemChanged;
			environment.InFlightServices.CourseGuard.CourseChanged -= OnDependentItemChanged;

			base.OnDisappeared();
		}

		private void OnUpdateTimerTick(object sender, EventArgs e)
		{
			// Keep screen on if in-flight.
			this.KeepScreenOn = environment.InFlightServices.GpsServices.IsDeviceOpen;

			// Refresh our data.
			OnDependentItemChanged(sender, e);
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			// With no legs and no known local flight centre there is nothing to show, so the view
			// pops itself.
			if (environment.Trip.SelectedJourney.Legs.Count == 0 && environment.PlanningServices.LocalFlightCentre == EarthPosition.Unknown)
			{
				Close();
				return;
			}

			// Null results mean the calculation has not finished; the next event or tick tries
			// again.
			if (environment.PlanningServices.PenetrationCalculation.Results == null)
			{
				// Not ready yet.
				return;
			}

			Populate();
		}

		private void Close()
		{
			NavigationController navigationController = Parent as NavigationController;
			// Pops only when this view is the one currently displayed, so a covered view leaves
			// the stack untouched.
			if (navigationController != null && navigationController.DisplayingView == this)
			{
				navigationController.Pop();
			}
		}

		void OnZoomButtonClick(object sender, EventArgs e)
		{
			if (webView == null) return;

			if (sender == zoomInButton)
			{
				// The change is stored in the shared options, so later populations and new viewers
				// keep the same zoom.
				environment.Options.PlogGenerationOptions.TextZoomFactor += 0.1f;
			}
			else if (sender == zoomOutButton)
			{
				environment.Options.PlogGenerationOptions.TextZoomFactor -= 0.1f;
			}
			webView.Settings.TextZoom = (int)(environment.Options.PlogGenerationOptions.TextZoomFactor * 100);
		}

		void OnLayoutChange(object sender, View.LayoutChangeEventArgs e)
		{
			SizeF newScreenSizeMM = new SizeF(((float)Width / ((float)ScaledRendering.DotsPerInch) * 25.4f),
				((float)Height / ((float)ScaledRendering.DotsPerInch) * 25.4f));

			// Regenerates only when a dimension moves by more than 1 mm; e.g. a change from 171.45
			// to 172.0 mm is ignored.
			if (Math.Abs(newScreenSizeMM.Width - screenSizeMM.Width) > 1 ||
				Math.Abs(newScreenSizeMM.Height - screenSizeMM.Height) > 1)
			{
				screenSizeMM = newScreenSizeMM;
				Populate();
			}
		}

		private void OnPrintButtonClick(object sender, EventArgs e)
		{
			UserInterfaceHelpers.LaunchInPopup(new PrintPlogScreen(environment), printButton, true);
		}

		private void OnOptionsButtonClick(object sender, EventArgs e)
		{
			UserInterfaceHelpers.LaunchInPopup(new PlogSettingsScreen(environment.Options.PlogGenerationOptions), settingsButton, true);
		}

		private void OnColumnsButtonClick(object sender, EventArgs e)
		{
			// The columns edited are the navigation ones while the GPS device is open and the
			// planning ones otherwise.
			UserInterfaceHelpers.LaunchInPopup(new PlogColumnsScreen(environment.InFlightServices.GpsServices.IsDeviceOpen ? environment.Options.PlogGenerationOptions.NavigationColumns : environment.Options.PlogGenerationOptions.PlanningColumns), columnsButton, true);
		}

		private string GenerateHtml()
		{
			if (environment == null)
			{
				return string.Empty;
			}

			// Apply a title.
			environment.Options.PlogGenerationOptions.Heading = environment.Trip.SelectedJourney.ToString(environment.DataManager.WaypointManager);

			// Generate
			HtmlPlogGenerator generator = new HtmlPlogGenerator(
				environment.PlanningServices,
				environment.InFlightServices,
				environment.Options.PlogGenerationOptions,
				screenSizeMM);

			return HtmlOutput.CreateHtmlDocument(generator.GenerateFlightPlan(), false);
		}

		private void Populate()
		{
			if (webView == null) return;

			string html = GenerateHtml();
			// PopulateWithHtml saves the scroll position before loading and restores it
			// afterwards, so periodic refreshes keep the reader's place.
			webView.PopulateWithHtml(html);
		}

		private bool OnWebViewCommand(string command)
		{
			// Without a "(" or a closing ")" at the end, nothing is dispatched, though true is
			// still returned.
			if (!command.EndsWith(")") || command.IndexOf('(') == -1)
			{
				// No parameters.
				return true;
			}
			else
			{
				// Has parameters.
				string parameters = command.Substring(command.IndexOf('(') + 1);
				// e.g. "plogClick(3)": parameters first becomes "3)", is cut to "3", and command
				// becomes "plogClick".
				parameters = parameters.Substring(0, parameters.Length - 1);
				command = command.Substring(0, command.IndexOf('('));

				// Handle in event handler.
				OnWebViewCommand(command, parameters, webView.LastTouchPoint);

				return true;
			}
		}

		private void OnWebViewCommand(string command, string parameters, PointF lastTouchPoint)
		{
			switch (command)
			{
				// The parameter is an invariant-culture integer index into the journey's AllLegs.
				case "plogClick":
				{
					// Waypoint or link on PLOG.

					int legIndex = int.Parse(parameters, System.Globalization.CultureInfo.InvariantCulture);

					OnPlogClick(legIndex);
					break;
				}
				case "sendFrequency":
				{
					// Radio service link on PLOG.
					RadioService service = AirfieldDetailHtmlOutputInteraction.ParseRadioServiceFromParameters(parameters);
					// If parsing yields no service, nothing is highlighted.
					if (service != null)
					{
						environment.HighlightingService.RequestHighlight(service);
					}
					break;
				}
			}
		}

		private void OnPlogClick(int legIndex)
		{
			// Copied into a list so it can be counted and indexed; indices at or beyond the count
			// are ignored.
			List<RhumbLineLeg> allLegs = new List<RhumbLineLeg>(environment.Trip.SelectedJourney.AllLegs);
			if (legIndex >= allLegs.Count) return;

			RhumbLineLeg leg = allLegs[legIndex];

			// Resolve.
			Waypoint waypoint = environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(leg.Finish.Position);
			// A 1 x 1 region at the last touch point anchors the popup where the user tapped.
			RectangleF anchorRegion = new RectangleF(webView.LastTouchPoint, new SizeF(1, 1));

			UserInterfaceHelpers.LaunchInPopup(new PlogWaypointToolsScreen(this, environment.DataManager, environment.InFlightServices, leg.Finish, waypoint), webView, anchorRegion, true);
		}
	}
}
