/*
 * Builds the HTML page for a saved flight log. The page has a title banner whose minimum height a
 * small script keeps in proportion to its width, action links using an "ios:" scheme, an aircraft
 * and pilot strip, an optional simulated warning, a summary timings table when there are several
 * flights, one statistics block per flight, and the notes. GenerateHtmlOutput writes the body into
 * one StringBuilder and wraps it, together with the script and style block and three stylesheet
 * names, in HtmlParts. The AppendTimings overloads each write one table row. WidthDivisor, chosen
 * from the screen size, is shared by the banner script and GetImageHeight so an image built at
 * that size matches the banner's proportions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Analysis;

internal static class TrackLogHtmlOutput
{
	/// <summary>
	/// The string is interpolated once, when the class is first initialized, so WidthDivisor is
	/// read at that moment and never again. The doubled braces produce literal braces for the
	/// script and CSS. For example, with a divisor of 3, a 600px-wide banner gets a minimum height
	/// of 200px.
	/// </summary>
	private static string trackLogCss = $@"
	<script>
		window.addEventListener('DOMContentLoaded', setTitleHeight);
		window.addEventListener('resize', onWindowResize);
		function setTitleHeight() {{
			el = document.getElementById('titlecontainer');
			var bannerHeight = el.offsetWidth / {WidthDivisor};
			el.style.minHeight = bannerHeight + ""px"";
		}}
		function onWindowResize() {{
			setTitleHeight();
		}}
	</script>

<style>
	div.titlecontainer
	{{
		width: 100%;
		background-color: #B9D7FF;
		background-image: url('skydemon:tracklogimage');
		background-size: cover;
		background-position: center;
		border-bottom: 2px solid black;
		margin: 0em 0em 1em 0em;
		padding: 1em;
		color: white;
	}}

	div.timingsgroup
	{{
		padding: 0.75em;
		margin: 0.5em 0em;
		background: white;
		border-radius: 0.5em;
		filter: drop-shadow(1px 1px 2px rgba(0, 0, 0, 0.3));
	}}

	div.fromandto
	{{
		display: flex;
		gap: 0.25em;
		margin-bottom: 0.5em;
		font-size: 120%;
		align-items: center;
	}}

	div.fromandto > img
	{{
		width: 1.75em;
	}}

	div.fromandtospacer
	{{
		flex-grow: 1;
		height: 2px;
		border-bottom: 2px dotted #ccc;
	}}

	span.wh
	{{
		font-size: 80%;
		color: #666666;
		text-transform: uppercase;
	}}

	table.logtimings
	{{
		width: 100%;
	}}

	table.logtimings td, table.logtimings th
	{{
		padding: 0.25em 0.5em;
		text-align: left;
		font-weight: normal;
		text-align: center;
	}}

	table.logtimings th
	{{
		font-size: 110%;
	}}

	table.logtimings tr:nth-child(2n)
	{{
		background: #f8f8f8;
	}}

	div.flightstatistics
	{{
		margin-top: 1em;
		text-align: center;
		font-size: 110%;
	}}

	div.logdate
	{{
		background-color: rgba(0, 0, 0, 0.66);
		display: inline-block;
		padding: 0em 0.25em;
		border-radius: 0.25em;
	}}

	div.statisticsandbuttons
	{{
		width: 100%;
		display: flex;
		gap: 1em;
		align-items: end;
	}}

	div.inlinebuttons
	{{
		justify-content: end; /* not set by default */
		flex-wrap: wrap;
	}}
</style>
";

	public static HtmlParts GenerateHtmlOutput(SavedFlightLog flightLog, bool showMerge, DataManager dataManager, Options options, int imageWidth)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine("<div id=\"titlecontainer\" class=\"titlecontainer\">");
		stringBuilder.AppendLine("<div class=\"logdate\">" + (flightLog.LogStartTime.Date.ToString("dddd d MMMM yyyy", CultureInfo.InvariantCulture) ?? "") + "</div>");
		stringBuilder.AppendLine("</div>");
		stringBuilder.AppendLine("<div class=\"sections\" style=\"margin: 0em 1em\">");
		// The explore and debriefing buttons are emitted only when the log reports it is worth
		// exploring.
		if (flightLog.IsWorthExploring())
		{
			stringBuilder.Append("<div class=\"horizontalbuttonstrip\">");
			stringBuilder.Append("<a class=\"button\" href='ios:exploreSkyDemon()'>Explore in SkyDemon</a>");
			// This check always returns true, so the second explore button is always included
			// inside this branch.
			if (ShouldOfferGoogleEarth())
			{
				stringBuilder.Append("<a class=\"button\" href=\"ios:exploreGoogleEarth()\">Explore in Google Earth</a>");
			}
			stringBuilder.Append("<a class=\"button\" href=\"ios:flyThroughGoogleEarth()\">Fly-Through in Google Earth</a>");
			stringBuilder.AppendLine("<a class=\"button\" href='ios:createDebriefingPack()'>Create Debriefing Pack</a>");
			stringBuilder.AppendLine("</div>");
		}
		stringBuilder.AppendLine("<div class=\"statisticsandbuttons\">");
		HtmlKeyValueStrip htmlKeyValueStrip = new HtmlKeyValueStrip(HtmlKeyValueStripStyle.Horizontal);
		stringBuilder.AppendLine("<div class=\"logstatistics\">");
		// Empty registration or pilot strings add no entry, and the strip is written only if at
		// least one entry exists. A null string here would throw.
		if (flightLog.AircraftRegistration.Length != 0)
		{
			htmlKeyValueStrip.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelAircraft, flightLog.AircraftRegistration));
		}
		if (flightLog.PilotName.Length != 0)
		{
			htmlKeyValueStrip.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelPilot, flightLog.PilotName));
		}
		if (htmlKeyValueStrip.Entries.Count != 0)
		{
			stringBuilder.AppendLine(htmlKeyValueStrip.GenerateHtml());
		}
		stringBuilder.AppendLine("</div>");
		stringBuilder.AppendLine("<div style=\"flex-grow: 1\"></div>");
		stringBuilder.AppendLine("<div class=\"inlinebuttons\">");
		stringBuilder.AppendLine("<a class=\"inlinebutton\" href=\"ios:edit()\">" + HtmlOutput.HtmlEncode(LanguageStrings.ButtonEdit) + "</a>");
		stringBuilder.AppendLine("<a class=\"inlinebutton\" href=\"ios:export()\">Export</a>");		
		if (showMerge)
		{
			stringBuilder.AppendLine("<a class=\"inlinebutton\" href=\"ios:merge()\">" + HtmlOutput.HtmlEncode("Merge") + "</a>");
		}
		stringBuilder.AppendLine("<a class=\"inlinebutton\" href=\"ios:delete()\">&#128465;</a>");
		stringBuilder.AppendLine("</div>");
		stringBuilder.AppendLine("</div>");
		if (flightLog.Simulated)
		{
			stringBuilder.AppendLine("<div class=\"panel warningpanel\" style=\"text-align: center\">" + (HtmlOutput.HtmlEncode("Simulated") ?? "") + "</div>");
		}
		// The flag is never changed, so every timings row shows only HH:mm Z times and never a
		// date.
		bool flag = true;
		List<FlightLogFlight> list = new List<FlightLogFlight>(flightLog.Flights);
		// The summary table appears only for two or more flights. It prefers the engine log.
		// Otherwise it falls back to the overall log start and stop, and NaN leaves the distance
		// cell empty.
		if (list.Count > 1)
		{
			stringBuilder.AppendLine("<div class=\"timingsgroup\">");
			stringBuilder.AppendLine("<div style=\"overflow-x: auto\"><table class=\"logtimings\">");
			stringBuilder.AppendLine("<tr><th></th><th>Start</th><th>Duration</th><th>Stop</th></tr>");
			if (flightLog.EngineLog != null)
			{
				AppendTimings(stringBuilder, "Engine", flightLog.EngineLog, flag);
			}
			else
			{
				AppendTimings(stringBuilder, "Log", flightLog.LogStartTime, flightLog.LogStopTime, double.NaN, flag);
			}
			if (flightLog.BlocksLog != null)
			{
				AppendTimings(stringBuilder, "Blocks", flightLog.BlocksLog, flag);
			}
			stringBuilder.AppendLine("</table></div>");
			stringBuilder.AppendLine("</div>");
		}
		foreach (FlightLogFlight item in list)
		{
			// When there is exactly one flight, the engine row and the log-wide blocks row move
			// into that flight's own table instead of a summary table.
			AppendFlightStatistics(stringBuilder, flightLog, item, flag, dataManager, options, list.Count == 1);
		}
		// Notes are trimmed, and CRLF is normalized to LF before encoding. LF is replaced with <br
		// /> only after encoding, so the tags are not escaped. For example, "a\r\nb " becomes
		// "a<br />b".
		string text = flightLog.Notes.Trim().Replace("\r\n", "\n");
		if (text.Length != 0)
		{
			stringBuilder.AppendLine("<div class=\"timingsgroup\">");
			stringBuilder.AppendLine("<div class=\"fromandto\">Notes</div>");
			stringBuilder.AppendLine("<div>" + (HtmlOutput.HtmlEncode(text).Replace("\n", "<br />") ?? "") + "</div>");
			stringBuilder.AppendLine("</div>");
		}
		stringBuilder.AppendLine("</div>");
		HtmlParts htmlParts = new HtmlParts("SkyDemon Track Log", trackLogCss, stringBuilder.ToString());
		htmlParts.EmbeddedStylesheets = new string[3] { "general.css", "buttons.css", "pilotlog.css" };
		htmlParts.NoBorder = true;
		return htmlParts;
	}

	private static bool ShouldOfferGoogleEarth() => true;

	/// <summary>
	/// Writes one flight's block in this order: a from/to header with waypoint icons, then the
	/// engine row (single flight only), then the blocks row, then the flight row with distance, and
	/// finally maximum altitude, maximum speed and average speed.
	/// </summary>
	private static void AppendFlightStatistics(StringBuilder html, SavedFlightLog flightLog, FlightLogFlight flight, bool timesOnly, DataManager dataManager, Options options, bool singleFlight)
	{
		html.AppendLine("<div class=\"timingsgroup\">");
		html.Append("<div class=\"fromandto\">");
		GenerateWaypointName(flight.FlightTimes.StartPosition, dataManager, options, out var imageString, out var text);
		if (imageString != null)
		{
			html.Append(imageString);
		}
		html.AppendLine(text);
		html.Append("<div class=\"fromandtospacer\"></div>");
		GenerateWaypointName(flight.FlightTimes.StopPosition, dataManager, options, out var imageString2, out var text2);
		if (imageString2 != null)
		{
			html.Append(imageString2);
		}
		html.AppendLine(text2);
		html.AppendLine("</div>");
		html.AppendLine("<div style=\"overflow-x: auto\"><table class=\"logtimings\">");
		html.AppendLine("<tr><th></th><th>Start</th><th>Duration</th><th>Stop</th><th>Distance</th></tr>");
		if (singleFlight && flightLog.EngineLog != null)
		{
			AppendTimings(html, "Engine", flightLog.EngineLog, timesOnly);
		}
		// The flight's own block times win. The log-wide blocks log is used only when this is the
		// only flight, because with several flights it appears in the summary table instead.
		if (flight.BlockTimes != null)
		{
			AppendTimings(html, "Blocks", flight.BlockTimes, timesOnly);
		}
		else if (singleFlight && flightLog.BlocksLog != null)
		{
			AppendTimings(html, "Blocks", flightLog.BlocksLog, timesOnly);
		}
		AppendTimings(html, "Flight", flight.FlightTimes, timesOnly, showDistance: true);
		html.AppendLine("</table></div>");
		html.AppendLine("<div class=\"flightstatistics\">");
		AppendKeyValuePair(html, LanguageStrings.LabelMaximumAltitude, FormattingOptions.Default.FormatVerticalDistance(flight.MaximumAltitude));
		html.Append(", ");
		AppendKeyValuePair(html, LanguageStrings.LabelMaximumSpeed, FormattingOptions.Default.FormatSpeed(flight.MaximumSpeed));
		html.Append(", ");
		AppendKeyValuePair(html, LanguageStrings.LabelAverageSpeed, FormattingOptions.Default.FormatSpeed(flight.FlightTimes.AverageSpeedKnots));
		html.AppendLine("</div>");
		html.AppendLine("</div>");
	}

	private static void AppendKeyValuePair(StringBuilder html, string key, string value)
	{
		html.Append("<span class='wh'>" + HtmlOutput.HtmlEncode(key) + "</span> " + HtmlOutput.HtmlEncode(value));
	}

	/// <summary>
	/// Finds the waypoint nearest the position, passing the helicopter option from the current
	/// mapping options. If none is found, the text is "Unknown" and there is no image. Otherwise it
	/// embeds a 64-pixel entity image and sets the text to a bold span coloured like that entity's
	/// chart label. The output text is already HTML, and the caller appends it without encoding it
	/// again.
	/// </summary>
	private static void GenerateWaypointName(EarthPosition startPosition, DataManager dataManager, Options options, out string imageString, out string text)
	{
		imageString = null;
		Waypoint waypoint = FlightLogSerialization.FindNearestWaypointForFlightLogFilename(dataManager.WaypointManager, startPosition, options.MappingOptions.CurrentMappingOptions.HelicopterThingsEnabled);
		if (waypoint == null)
		{
			text = "Unknown";
			return;
		}
		System.Drawing.Bitmap orCreateEntityImage = ExampleMapImages.GetOrCreateEntityImage(waypoint, 64);
		imageString = "<img src='" + HtmlOutput.GenerateEmbeddedImageSource(orCreateEntityImage) + "' />";
		SkyDemonLabelStyle entityLabelStyle = ChartRenderer.Current.GetEntityLabelStyle(waypoint);
		text = waypoint.FriendlyNameAndIdentifier;
		text = "<span style='font-weight: bold; color: " + ColorUtility.GetHtmlColor(entityLabelStyle.ForeColor) + "'>" + HtmlOutput.HtmlEncode(text) + "</span>";
	}

	private static void AppendTimings(StringBuilder html, string header, FlightLogEventPair timings, bool timesOnly, bool showDistance = false)
	{
		// Uses the rounded start and stop times. The distance is passed only when showDistance is
		// set; otherwise NaN tells the row writer to leave the cell blank.
		AppendTimings(html, header, timings.RoundedStartTime, timings.RoundedStopTime, showDistance ? timings.TotalDistance : double.NaN, timesOnly);
	}

	private static void AppendTimings(StringBuilder html, string header, DateTime time1, DateTime time2, double distance, bool timesOnly)
	{
		// The duration cell shows the formatted span plus decimal hours to one place; for example,
		// 90 minutes gives "(1.5h)". The "f1" format uses the current culture, while the times use
		// the invariant culture. A stop time earlier than the start gives a negative span.
		TimeSpan timeSpan = time2 - time1;
		html.Append("<tr>");
		html.Append("<th>" + HtmlOutput.HtmlEncode(header) + "</th>");
		html.Append("<td>" + (timesOnly ? FormatTime(time1) : FormatDateTime(time1)) + "</td>");
		html.Append("<td>" + FormattingOptions.Default.FormatTimeSpan(timeSpan, true) + " (" + timeSpan.TotalHours.ToString("f1") + "h)</td>");
		html.Append("<td>" + (timesOnly ? FormatTime(time2) : FormatDateTime(time2)) + "</td>");
		html.Append("<td>" + (double.IsNaN(distance) ? string.Empty : FormattingOptions.Default.FormatDistance(distance)) + "</td>");
		html.AppendLine("</tr>");
	}

	public static string FormatDateTime(DateTime dateTime)
	{
		return FormatDate(dateTime) + " " + FormatTime(dateTime);
	}

	public static string FormatTime(DateTime time)
	{
		// Uses a 24-hour clock with " Z" appended whatever the DateTime's Kind is, so 14:05
		// becomes "14:05 Z".
		return time.ToString("HH:mm", CultureInfo.InvariantCulture) + " Z";
	}

	public static string FormatDate(DateTime dateTime)
	{
		try
		{
			return dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}
		catch
		{
		}
		return dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
	}

	public static int GetImageHeight(int imageWidth)
	{
		// Integer division truncates; for example, width 1000 with divisor 3 gives 333.
		return imageWidth / WidthDivisor;
	}

	private static int WidthDivisor
	{
		get
		{
			// Screens under 3 inches get divisor 2, those under 7 inches get 3, and larger screens
			// get 4. A 5-inch screen therefore gives a banner height of one third of its width.
			if (ScaledRendering.MinimumScreenSizeInches < 3f)
			{
				return 2;
			}
			if (ScaledRendering.MinimumScreenSizeInches < 7f)
			{
				return 3;
			}
			return 4;
		}
	}
}
