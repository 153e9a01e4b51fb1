/*
 * Shows a live radio page in a web view. RadioScreen owns a RadioHtmlOutputInteraction only while
 * it is shown: on appearing it is created and hooked to position and penetration-result events,
 * and on disappearing it is unhooked and dropped. The interaction raises ShouldRefreshBrowser on
 * those events, and the screen reloads the HTML that the interaction generates. Commands from the
 * page return through HandleBrowserCommand to highlight positions, airspace or radio services. A
 * separate table screen lists one wind item for the whole journey and one for each leg.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Android.Webkit;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class RadioScreen : SimpleWebViewController
	{
		#region Private data

		private ApplicationEnvironment environment;

		private RadioHtmlOutputInteraction? html;
		/// <summary>
		/// Time of the last disappearance. Its default value means the first appearance never
		/// restores the scroll position.
		/// </summary>
		private DateTime lastClosed;

		#endregion Private data

		public RadioScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;

			Title = "Radio";
		}

		protected override void OnWebViewCommand(string command, string? parameters, PointF point)
		{
			if (html != null)
			{
				html.HandleBrowserCommand(command, parameters!);
			}
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			// A null interaction means the screen is not yet hooked, so repeated calls do not
			// subscribe twice.
			if (html == null)
			{
				html = new RadioHtmlOutputInteraction();
				html.Hook(environment);
				html.ShouldRefreshBrowser += ShouldRefreshBrowser;
				// Scroll is restored only on coming back within a minute. Returning 40 seconds
				// after closing restores it; returning 90 seconds after starts at the top.
				RefreshBrowser(false, DateTime.UtcNow < lastClosed.AddMinutes(1));
			}
		}

		public override void OnDisappeared()
		{
			if (html != null)
			{
				// Unhooked before being dropped, so the environment keeps no handler pointing at
				// it.
				html.Unhook();
				html.ShouldRefreshBrowser -= ShouldRefreshBrowser;
				html = null;
			}

			// We don't want to offer scroll restoration if the user has left the plog, and then come back after a while - it probably moved on since, and offering a jump back will leave them a long way down, missing stuff.
			// But if they've only navigated away for only a swift visit to the table of contents, then we do.
			lastClosed = DateTime.UtcNow;

			base.OnDisappeared();
		}

		private void ShouldRefreshBrowser(object? sender, HtmlRefreshEventArgs e)
		{
			RefreshBrowser(e.ShouldSaveScrollPosition, e.ShouldRestoreScrollPosition);
		}

		private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			LoadHtmlString(html!.GenerateHtml(), shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}
	}

	internal class RadioHtmlOutputInteraction
	{
		private ApplicationEnvironment? environment;

		public event EventHandler<HtmlRefreshEventArgs>? ShouldRefreshBrowser;
		protected virtual void OnShouldRefreshBrowser(HtmlRefreshEventArgs e)
		{
			if (ShouldRefreshBrowser != null)
			{
				ShouldRefreshBrowser(this, e);
			}
		}

		public void Hook(ApplicationEnvironment environment)
		{
			this.environment = environment;

			// Unhook removes the handler from a monitor fetched with the same 1.0 argument; the
			// two calls must keep matching.
			environment.InFlightServices.NavigationData.GetPositionMonitor(1.0).ValueChanged += OnDependentItemChanged;
			environment.InFlightServices.PenetrationCalculation.ResultsChanged += OnDependentItemChanged;
		}

		public void Unhook()
		{
			environment!.InFlightServices.NavigationData.GetPositionMonitor(1.0).ValueChanged -= OnDependentItemChanged;
			environment.InFlightServices.PenetrationCalculation.ResultsChanged -= OnDependentItemChanged;

			environment = null;
		}

		private void OnDependentItemChanged(object? sender, EventArgs e)
		{
			// Every change asks for a reload that keeps the scroll position.
			RequestRefresh(true, true);
		}

		private void RequestRefresh(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			OnShouldRefreshBrowser(new HtmlRefreshEventArgs(shouldSaveScrollPosition, shouldRestoreScrollPosition));
		}

		public void HandleBrowserCommand(string command, string parameters)
		{
			// Commands that arrive after Unhook are ignored.
			if (environment == null)
			{
				return;
			}

			switch (command)
			{
				case "highlightPosition":
					{
						// Parameters have the form "lat,lon". For example, "51.5, -0.12" gives lat
						// 51.5 and lon -0.12. EarthPosition takes longitude first.
						string latString = parameters.Substring(0, parameters.IndexOf(",")).Trim();
						string lonString = parameters.Substring(parameters.IndexOf(',') + 1).Trim();
						double lat = double.Parse(latString, CultureInfo.InvariantCulture);
						double lon = double.Parse(lonString, CultureInfo.InvariantCulture);

						environment.HighlightingService.RequestHighlight(null, new PositionGeometry(new EarthPosition(lon, lat)));
						break;
					}
				case "sendFrequency":
					SendFrequency(parameters);
					break;
			}
		}

		private void SendFrequency(string parametersString)
		{
			string? context;
			RadioService? radioService = PilotLogHtmlOutput.ParseRadioServiceFromParameters(parametersString, out context);
			if (radioService == null)
			{
				return;
			}

			// The context is only used when penetration results exist. It must then be wrapped in
			// single quotes, for example "'ABC'" becomes ABC; otherwise the method returns without
			// highlighting anything.
			if (environment!.InFlightServices.PenetrationCalculation.Results != null)
			{
				if (context.Length < 2 || context[0] != '\'' || context[context.Length - 1] != '\'')
				{
					return;
				}
				context = context.Substring(1, context.Length - 2);

				// The context is first read as a position. If that is not valid, it is looked up
				// as an approaching airspace by frequency and name.
				EarthPosition position = EarthPosition.ParseForgiving(context);
				if (EarthPosition.IsValid(position))
				{
					environment.HighlightingService.RequestHighlight(null, new PositionGeometry(position));
				}
				else
				{
					AirspaceEntity? airspace = LivePilotLog.FindAirspaceInApproachingFeatures(environment.InFlightServices.PenetrationCalculation.Results, radioService.FrequencyMhz, context);
					if (airspace != null)
					{
						Geometry geometry = Entity.GetGeometry(airspace);
						if (geometry == null)
						{
							throw new ArgumentNullException("No geometry produced for frequency callsign " + radioService.Callsign + ", designator " + radioService.Designation + ", frequency " + radioService.FrequencyMhz.ToString());
						}
						HighlightRequestedEventArgs eventArgs = new HighlightRequestedEventArgs(airspace, geometry);
						// The airspace is highlighted without buffering its polygons or moving the
						// map.
						eventArgs.BufferPolygons = false;
						eventArgs.ZoomAndScrollMap = false;
						environment.HighlightingService.RequestHighlight(eventArgs);
					}
				}
			}

			// Reached when there are no penetration results, or after any position or airspace
			// highlight.
			environment.HighlightingService.RequestHighlight(radioService);
		}

		public string GenerateHtml()
		{
			// Each call builds a fresh live log, so it needs a hooked environment.
			return HtmlOutput.CreateHtmlDocument(PilotLogHtmlOutput.GenerateLivePilotLog(LivePilotLog.Create(environment!.InFlightServices, environment.TafMetarContainer), environment.InFlightServices.CanSendFrequencyToRadio), false);
		}
	}

	/// <summary>
	/// Lists manual wind entries for a journey: one for the whole journey, then one for each leg.
	/// </summary>
	internal class EnrouteWindConditionsScreen : SimpleTableViewController
	{
		private Journey journey;
		private Garvelix.Aviation.Managers.WaypointManager waypointManager;

		public EnrouteWindConditionsScreen(Journey journey, Garvelix.Aviation.Managers.WaypointManager waypointManager)
		{
			this.journey = journey;
			this.waypointManager = waypointManager;

			Title = Properties.LanguageStrings.ButtonSetEnrouteWindConditions2;
		}

		public Garvelix.Aviation.Managers.WaypointManager WaypointManager
		{
			get { return waypointManager; }
		}

		protected override TableViewItemSource PopulateCore()
		{
			var sections = new List<TableViewCategory>();

			List<TableViewItem> wholeJourney = new List<TableViewItem>();
			// A null leg stands for the whole journey.
			wholeJourney.Add(new ManualWindItem(this, journey, null));
			sections.Add(new TableViewCategory(null!, wholeJourney));
			sections[sections.Count - 1].Footer = Properties.LanguageStrings.HelpLegWindFormat;

			List<TableViewItem> legs = new List<TableViewItem>();
			foreach (var leg in journey.AllLegs)
			{
				legs.Add(new ManualWindItem(this, journey, leg));
			}
			sections.Add(new TableViewCategory(Properties.LanguageStrings.HeadingIndividualLegs, legs));
			// The individual legs reuse the wind-format help footer of the first section.
			sections[sections.Count - 1].Footer = sections[0].Footer;

			return new TableViewItemSource(sections);
		}
	}
}
