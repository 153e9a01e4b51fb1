/*
 * Page counting and drawing share state through the document and summaryPages fields.
 * CalculateNumberOfPages builds the summary flow, counts its pages, then adds one page for the
 * chart and the profile's pages as the debriefing options ask. DrawPage picks each page's content
 * by its number: the summary, then the chart page, then the profile. BeforePrintStarted must run
 * before any profile document is built, because CreateProfileDocument reads virtualRadar.
 * AfterPrintFinished ends the geography print job and releases the radar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Analysis
{
	/// <summary>
	/// Prints a flight log for the debriefing pack: the log's aircraft, pilot and times, then each
	/// flight's times, distance and speeds, then the notes; then, as the pack's options ask, the
	/// track over the chart on a page of its own and the flown profile.
	/// </summary>
	internal class FlightLogPrinter : SkyDemonPrintDocument
	{
		SavedFlightLog flightLog;
		DataManager dataManager;
		Options options;
		SelectiveGeographyLoader geographyLoader;
		TerrainTileDiskCache terrainTileDiskCache;
		/// <summary>
		/// The flow document being printed, kept across DrawPage calls so that each page goes on
		/// from where the last one stopped; DrawPage replaces it at page 0 and at the first profile
		/// page.
		/// </summary>
		FlowParentElement document;
		FlightLogsOverlay flightLogsOverlay;
		TrackLogVirtualRadar virtualRadar;
		/// <summary>
		/// Pages taken by the summary flow, set by CalculateNumberOfPages; DrawPage uses it to find
		/// the chart page and the first profile page.
		/// </summary>
		int summaryPages;

		public FlightLogPrinter(SavedFlightLog flightLog, DataManager dataManager, Options options, SelectiveGeographyLoader geographyLoader, DeviceLogin license, TerrainTileDiskCache terrainTileDiskCache)
			: base(license, options.DebriefingPackOptions)
		{
			this.flightLog = flightLog;
			this.dataManager = dataManager;
			this.options = options;
			this.geographyLoader = geographyLoader;
			this.terrainTileDiskCache = terrainTileDiskCache;
		}

		/// <summary>
		/// Labels from the language resources may end in a colon, which is dropped where the label
		/// stands as a title or a table cell. For example, "Takeoff:" becomes "Takeoff".
		/// </summary>
		public static string TrimColon(string label)
		{
			return label.EndsWith(":") ? label.Substring(0, label.Length - 1) : label;
		}

		public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
		{
			Rectangle bounds = new Rectangle(0, 0, availableSize.Width, availableSize.Height);

			// Reduced exactly as DrawPage reduces it, so the counted and the drawn pages agree.
			Printing.AdjustRectangleForTitle(context, dataManager, ref bounds);
			// Inflate with a negative height trims 2 mm from both the top and the bottom.
			bounds.Inflate(0, -(int)ScaledRendering.MM(2));

			document = CreateFlowDocument();
			summaryPages = CalculateNumberOfPagesFromFlowDocument(context, document, bounds);
			// For example, a 2-page summary with the chart gives pages 0 and 1 for the summary,
			// page 2 for the chart, and the profile from page 3 onward.
			int pages = summaryPages + (options.DebriefingPackOptions.IncludeChart ? 1 : 0);
			if (options.DebriefingPackOptions.IncludeVirtualRadar)
				pages += CalculateNumberOfPagesFromFlowDocument(context, CreateProfileDocument(), bounds);
			return pages;
		}

		/// <summary>
		/// The profile is drawn by the flight log's own virtual radar, given its calculation at once
		/// rather than in the background, as VirtualRadarPrinter gives the plan's.
		/// </summary>
		public override void BeforePrintStarted()
		{
			geographyLoader.BeginPrintJob();
			flightLogsOverlay = new FlightLogsOverlay(dataManager, options.AircraftDisplayOptions, flightLog, true);
			if (options.DebriefingPackOptions.IncludeVirtualRadar)
			{
				// The data manager's host must be the ApplicationEnvironment, since the cast
				// throws otherwise; the radar is given its main screen.
				ApplicationEnvironment environment = (ApplicationEnvironment)dataManager.Host;
				virtualRadar = new TrackLogVirtualRadar(environment, environment.Interface.MainScreen, flightLog, false, flightLogsOverlay);
				virtualRadar.ignoreZoomLimits = true;
				// The results are calculated here, before printing, so the profile pages can be
				// counted and drawn at once.
				virtualRadar.Results = TrackLogVirtualRadar.Calculate(flightLog, dataManager);
			}
		}

		public override void AfterPrintFinished()
		{
			geographyLoader.EndPrintJob();
			// The radar exists only when the profile was included.
			if (virtualRadar != null)
			{
				virtualRadar.Dispose();
				virtualRadar = null;
			}
		}

		protected override void DrawPage(DrawingContext context, int pageNumber, Rectangle bounds)
		{
			// Page 0 starts a fresh summary document, so the pagination of an earlier run of the
			// same printer is not carried over.
			if (pageNumber == 0)
			{
				document = CreateFlowDocument();
			}
			else if (pageNumber == summaryPages + (options.DebriefingPackOptions.IncludeChart ? 1 : 0))
			{
				document = CreateProfileDocument();
			}

			// Every page, the chart page included, has the same title: the trimmed log file name
			// and the day the log started.
			Printing.DrawTitle(context, dataManager, ref bounds, SavedFlightLog.TrimFilename(System.IO.Path.GetFileName(flightLog.Filename)),
				flightLog.LogStartTime.ToString("dddd d MMMM yyyy"), this.SaveInk, EarthPosition.Unknown);
			bounds.Inflate(0, -(int)ScaledRendering.MM(2));

			// The chart takes the page right after the summary, and only when IncludeChart is set;
			// every other page continues the current flow document.
			if (pageNumber == summaryPages && options.DebriefingPackOptions.IncludeChart)
			{
				DrawChart(context, bounds);
			}
			else
			{
				DrawPageFromFlowDocument(context, document, ref bounds);
			}
		}

		/// <summary>
		/// The whole track on one page, over the chart loaded for it, as the chart index page of the
		/// briefing pack is printed.
		/// </summary>
		private void DrawChart(DrawingContext context, Rectangle bounds)
		{
			// Only valid positions go into the region that the projection fits into the page
			// bounds.
			MercatorProjection projection = MercatorProjection.CreateProjectionFor(new SphereRegion(flightLog.Positions.Where(EarthPosition.IsValid)), 5, bounds.Size, ScaledRendering.DotsPerInch);
			// The chart geography for the projected area and scale is loaded before the map is
			// drawn, and the call waits until it has loaded.
			geographyLoader.LoadSync(projection.ClippingRegion, (float)projection.Scale);
			using (Font baseFont = CreateBaseFont(context))
			{
				ChartPrinting.PrintMapInContext(context, bounds, projection, baseFont, null, null, flightLogsOverlay, dataManager, options.MappingOptions,
					options.NotamMappingOptions, true, false, true, SaveInk, false, null, terrainTileDiskCache);
			}
		}

		private FlowParentElement CreateProfileDocument()
		{
			return new VirtualRadarStripFlow(virtualRadar.Results, options.EnrouteChartPrintingOptions, virtualRadar, SaveInk);
		}

		private FlowParentElement CreateFlowDocument()
		{
			StackFlow doc = new StackFlow();

			List<TableRow> summary = new List<TableRow>();
			// An empty registration or pilot name leaves out its row, so the table has no blank
			// values.
			if (flightLog.AircraftRegistration.Length != 0)
			{
				summary.Add(CreateRow(TrimColon(LanguageStrings.LabelAircraft), flightLog.AircraftRegistration));
			}
			if (flightLog.PilotName.Length != 0)
			{
				summary.Add(CreateRow(TrimColon(LanguageStrings.LabelPilot), flightLog.PilotName));
			}
			summary.Add(CreateRow("Log", FormatTimes(flightLog.LogStartTime, flightLog.LogStopTime)));
			if (flightLog.EngineLog != null)
			{
				summary.Add(CreateRow("Engine", FormatTimes(flightLog.EngineLog)));
			}
			if (flightLog.BlocksLog != null)
			{
				summary.Add(CreateRow("Blocks", FormatTimes(flightLog.BlocksLog)));
			}
			doc.Children.Add(new ColumnFlow(new StackFlow(new FlowPaginatedTable(summary)), (int)ScaledRendering.MM(100), Printing.ItemSpacingPixels));

			// The number is used before it is incremented, so the headings read "Flight 1",
			// "Flight 2" and so on, in the order of the log's flights.
			int number = 1;
			foreach (FlightLogFlight flight in flightLog.Flights)
			{
				doc.Children.Add(new FlowHeading("Flight " + number++) { PaddingTop = (int)ScaledRendering.MM(3) });

				List<TableRow> rows = new List<TableRow>();
				rows.Add(CreateRow("From", dataManager.WaypointManager.GetPositionName(flight.FlightTimes.StartPosition)));
				rows.Add(CreateRow("To", dataManager.WaypointManager.GetPositionName(flight.FlightTimes.StopPosition)));
				// Block times are optional per flight, and their row is left out when there are
				// none.
				if (flight.BlockTimes != null)
				{
					rows.Add(CreateRow("Blocks", FormatTimes(flight.BlockTimes)));
				}
				rows.Add(CreateRow("Flight", FormatTimes(flight.FlightTimes)));
				rows.Add(CreateRow(TrimColon(LanguageStrings.LabelDistance), FormattingOptions.Default.FormatDistance(flight.FlightTimes.TotalDistance)));
				rows.Add(CreateRow(TrimColon(LanguageStrings.LabelMaximumAltitude), FormattingOptions.Default.FormatVerticalDistance(flight.MaximumAltitude)));
				rows.Add(CreateRow(TrimColon(LanguageStrings.LabelMaximumSpeed), FormattingOptions.Default.FormatSpeed(flight.MaximumSpeed)));
				rows.Add(CreateRow(TrimColon(LanguageStrings.LabelAverageSpeed), FormattingOptions.Default.FormatSpeed(flight.FlightTimes.AverageSpeedKnots)));
				doc.Children.Add(new ColumnFlow(new StackFlow(new FlowPaginatedTable(rows)), (int)ScaledRendering.MM(100), Printing.ItemSpacingPixels));
			}

			// Notes that are only white space produce no Notes heading.
			if (flightLog.Notes.Trim().Length != 0)
			{
				doc.Children.Add(new FlowHeading("Notes") { PaddingTop = (int)ScaledRendering.MM(3) });
				doc.Children.Add(new FlowParagraph(flightLog.Notes.Trim()));
			}

			return doc;
		}

		private static TableRow CreateRow(string label, string value)
		{
			// The true flag marks the label cell, which is set apart from the value cell.
			return new TableRow(new[] { new TableCell(label, true), new TableCell(value) });
		}

		private static string FormatTimes(FlightLogEventPair times)
		{
			return FormatTimes(times.StartTime, times.StopTime);
		}

		/// <summary>
		/// For example "10:05 - 11:20 (1:15)".
		/// </summary>
		private static string FormatTimes(DateTime start, DateTime stop)
		{
			// The span in brackets is stop minus start, so a stop earlier than the start gives a
			// negative span.
			return FormattingOptions.Default.FormatTime(start) + " - " + FormattingOptions.Default.FormatTime(stop)
				+ " (" + FormattingOptions.Default.FormatTimeSpan(stop - start, false) + ")";
		}
	}
}
