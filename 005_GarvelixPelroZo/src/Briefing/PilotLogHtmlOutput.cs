/*
 * Turns pilot log models into HTML fragments wrapped in HtmlParts: GeneratePilotLog writes a
 * printable log with header, waypoint table and frequency columns, and GenerateLivePilotLog writes
 * radio sections in a fixed order. Both build one shared StringBuilder through the Append helpers,
 * which each write balanced div or table markup. Frequency entries and waypoint rows get onclick
 * handlers that navigate to ios: URLs carrying their values, and ParseRadioServiceFromParameters
 * reads back a comma-separated frequency, quoted callsign and container text.
 */
namespace Garvelix.PelroZo.Briefing
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;

	using Garvelix.Aviation;
	using Garvelix.Mapping;
	using Garvelix.PelroZo.Drawing;
	using Garvelix.PelroZo.Mapping;
	using Garvelix.PelroZo.Navigation;
	using Garvelix.PelroZo.Planning;
	using Garvelix.PelroZo.Properties;

	using global::System.Xml;

	using GarvelixEntity = Garvelix.Mapping.Entity;

	internal static class PilotLogHtmlOutput
	{
		/// <summary>
		/// Script sent with the printed log: it sets the background of the row with id
		/// navigatingrow to a two-colour gradient split at the given CSS length (for example
		/// "40%"), and does nothing when no row has that id.
		/// </summary>
		private static string PilotLogScript = @"
<script>
	function updateNavigatingPercentage(percentage)
	{
		var row = document.getElementById('navigatingrow');
		if (!row)
			return;
		row.style.background = 'linear-gradient(90deg, rgba(255, 192, 255, 255) ' + percentage + ', rgb(255, 230, 255, 255) ' + percentage + ')';
	}
</script>
";

		private static string LivePlogCss = @"
<style>
</style>
";

		/// <summary>
		/// Header first, then waypoints and frequencies only when present; a null Waypoints or
		/// Frequencies simply leaves that section out. The page width decides the frequency column
		/// count.
		/// </summary>
		public static HtmlParts GeneratePilotLog(PilotLog plog, NavigationServices navigationServices, float pageWidthMM, bool canSendFrequencyToRadio)
		{
			StringBuilder html = new StringBuilder();
			AppendHeader(html, plog.Header);
			if (plog.Waypoints != null)
				AppendWaypoints(html, plog.Waypoints);
			if (plog.Frequencies != null)
				AppendFrequencies(html, plog.Frequencies, pageWidthMM, canSendFrequencyToRadio);
			var parts = new HtmlParts(plog.Header.Title, PilotLogScript, html.ToString());
			parts.EmbeddedStylesheets = new[] { "general.css", "pilotlog.css" };
			return parts;
		}


		/// <summary>
		/// Sections appear in this order: pressure setting, takeoff, now, next, nearby ATIS,
		/// landing, alternate. Takeoff, landing and alternate are single containers wrapped in
		/// one-element arrays to reuse AppendCommFrequenciesBlock. The Now, Next and NearbyAtis
		/// arrays have their Length read directly, so they must not be null.
		/// </summary>
		public static HtmlParts GenerateLivePilotLog(LivePilotLog livePlog, bool canSendFrequencyToRadio)
		{
			StringBuilder html = new StringBuilder();
			if (livePlog.PressureSetting != null)
			{
				// The pressure setting is written as a bare entry with no onclick handler, unlike
				// the frequencies written through AppendCommFrequencyGroup.
				html.AppendLine("<div class=\"frequencygroup\">");
				html.Append("<div class=\"frequencyentry\">");
				html.Append("<div class=\"frequencycallsign\">" + HtmlOutput.HtmlEncode(livePlog.PressureSetting.Callsign) + "</div>");
				html.Append("<div class=\"frequencyspacer\"></div>");
				html.Append("<div class=\"frequencyfrequency\">" + HtmlOutput.HtmlEncode(livePlog.PressureSetting.FormattedFrequency) + "</div>");
				html.AppendLine("</div>");
				html.AppendLine("</div>");
			}

			if (livePlog.TakeoffFrequencies != null)
			{
				html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.LabelTakeoff) + "</div>");
				AppendCommFrequenciesBlock(html, new CommFrequencyContainer[] { livePlog.TakeoffFrequencies }, canSendFrequencyToRadio);
			}

			if (livePlog.NowFrequencies.Length != 0)
			{
				html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingFlightInformationNow) + "</div>");
				AppendCommFrequenciesBlock(html, livePlog.NowFrequencies, canSendFrequencyToRadio);
			}

			if (livePlog.NextFrequencies.Length != 0)
			{
				html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingFlightInformationNext) + "</div>");
				AppendCommFrequenciesBlock(html, livePlog.NextFrequencies, canSendFrequencyToRadio);
			}

			if (livePlog.NearbyAtis.Length != 0)
			{
				html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.HeadingNearbyATIS) + "</div>");
				html.AppendLine("<div class=\"frequencygroup\">");
				// Nearby ATIS entries have no owning container, so they get an empty container
				// text in their click URL.
				AppendCommFrequencyGroup(html, livePlog.NearbyAtis, string.Empty, canSendFrequencyToRadio);
				html.AppendLine("</div>");
			}

			if (livePlog.LandingFrequencies != null)
			{
				html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.LabelLanding) + "</div>");
				AppendCommFrequenciesBlock(html, new CommFrequencyContainer[] { livePlog.LandingFrequencies }, canSendFrequencyToRadio);
			}

			if (livePlog.AlternateFrequencies != null)
			{
				html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.LabelAlternate) + "</div>");
				AppendCommFrequenciesBlock(html, new CommFrequencyContainer[] { livePlog.AlternateFrequencies }, canSendFrequencyToRadio);
			}

			var parts = new HtmlParts("Radio", LivePlogCss, html.ToString());
			parts.EmbeddedStylesheets = new[] { "general.css", "pilotlog.css" };
			return parts;
		}


		private static void AppendFrequencies(StringBuilder html, PilotLogFrequencies plogFrequencies, float pageWidthMM, bool canSendFrequencyToRadio)
		{
			// Each column needs about 60 mm. A 190 mm page gives floor(3.17) = 3 columns, 50 mm
			// gives 0 and is raised to 1, and NaN or 0 keeps the default of 2.
			int maxColumns = 2;
			if (!float.IsNaN(pageWidthMM) && pageWidthMM != 0)
				maxColumns = Math.Max((int)Math.Floor((double)(pageWidthMM / 60)), 1);

			if (plogFrequencies.CommContainers.Length != 0)
			{
				// Captured by the delegate below, which advances it once per call to walk the
				// containers in order.
				int currentContainerIndex = 0;
				html.AppendLine("<div class=\"frequencycolumns\">");
				HtmlOutput.CreateDynamicColumnFlex(
						html, maxColumns, GetCommContainersFakeRowCount(plogFrequencies.CommContainers),
						() => {},
						() => {},
						delegate()
							{
								CommFrequencyContainer container = plogFrequencies.CommContainers[currentContainerIndex];
								AppendCommFrequencyContainer(html, container, canSendFrequencyToRadio);
								// Returns the weight of the container just written (one header row
								// plus one per frequency, the same count
								// GetCommContainersFakeRowCount sums), or -1 after the last
								// container has been written.
								if (++currentContainerIndex < plogFrequencies.CommContainers.Length)
									return 1 + container.Frequencies.Count;
								return -1;
							});
				html.AppendLine("</div>");
			}

			if (plogFrequencies.NavContainers.Length != 0)
			{
				int currentContainerIndex = 0;
				html.AppendLine("<div class=\"frequencycolumns\">");
				HtmlOutput.CreateDynamicColumnFlex(
						html, maxColumns, plogFrequencies.NavContainers.Length,
						() => { },
						() => { },
						delegate()
						{
							AppendNavFrequencyContainer(html, plogFrequencies.NavContainers[currentContainerIndex]);
							// Navigation containers each weigh one row, matching the
							// NavContainers.Length total passed above.
							if (++currentContainerIndex < plogFrequencies.NavContainers.Length)
								return 1;
							return -1;
						});
				html.AppendLine("</div>");
			}
		}


		/// <summary>
		/// Sums one row per container header plus one per frequency. Two containers with 3 and 2
		/// frequencies give 4 + 3 = 7.
		/// </summary>
		private static int GetCommContainersFakeRowCount(CommFrequencyContainer[] containers)
		{
			int count = 0;
			foreach (var container in containers)
			{
				++count;
				count += container.Frequencies.Count;
			}
			return count;
		}


		private static void AppendNavFrequencyContainer(StringBuilder html, NavFrequencyContainer container)
		{
			html.AppendLine("<div class=\"frequencygroup\">");

			html.Append("<div class=\"navigationfrequency\">");
			// Only aerodromes, non-aerial-sport airspace and radio aids get an image; any other
			// entity yields null and no img tag.
			var image = GenerateFrequencyImageForEntity(container.RadioAid);
			if (image != null)
				html.Append("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(image) + "\" />");
			html.Append("<div style=\"flex-grow: 1\">" + HtmlOutput.HtmlEncode(container.RadioAid.Identifier));
			// The name is added in brackets only when non-empty, for example "ABC (Name)".
			if (container.RadioAid.Name.Length != 0)
				html.Append(" (" + HtmlOutput.HtmlEncode(container.RadioAid.Name) + ")");
			html.Append("</div>");
			html.Append("<div style=\"flex-grow: 1\">" + FormatMorseHtml(MorseCode.GetMorseForRadioAidIdentifier(container.RadioAid.Identifier)) + "</div>");
			html.Append("<div class=\"frequencyfrequency\">" + HtmlOutput.HtmlEncode(container.FormattedFrequency) + "</div>");

			html.AppendLine("</div>");
			html.AppendLine("</div>");
		}


		private static void AppendCommFrequenciesBlock(StringBuilder html, IEnumerable<CommFrequencyContainer> containers, bool canSendFrequencyToRadio)
		{
			html.AppendLine("<div>");
			foreach (var container in containers)
				AppendCommFrequencyContainer(html, container, canSendFrequencyToRadio);
			html.AppendLine("</div>");
		}


		private static void AppendCommFrequencyContainer(StringBuilder html, CommFrequencyContainer container, bool canSendFrequencyToRadio)
		{
			html.AppendLine("<div class=\"frequencygroup\">");

			html.AppendLine("<div class=\"frequencyheader\">");
			// The header background and text use the label style colours of the entity.
			html.Append("<div class=\"entityimageandtext\" style=\"background: " + ColorUtility.GetHtmlColor(container.Entity.LabelStyle.BackColor) + "\">");
			var image = GenerateFrequencyImageForEntity(container.Entity.Entity);
			if (image != null)
				html.Append("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(image) + "\" />");
			html.Append("<div style=\"color: " + ColorUtility.GetHtmlColor(container.Entity.LabelStyle.ForeColor) + "\">" + HtmlOutput.HtmlEncode(container.Entity.Text) + "</div>");
			if (!string.IsNullOrEmpty(container.Details))
				html.Append("<div style=\"flex-grow: 1\"></div><div class=\"frequencydetail\">" + HtmlOutput.HtmlEncode(container.Details) + "</div>");
			html.AppendLine("</div>");
			html.AppendLine("</div>");

			// For an aerodrome the click URL carries its position as plain text rather than its
			// label text.
			string containerText;
			var aerodrome = container.Entity.Entity as Aerodrome;
			if (aerodrome != null)
				containerText = aerodrome.Position.ToPlainString();
			else
				containerText = container.Entity.Text;

			AppendCommFrequencyGroup(html, container.Frequencies, containerText, canSendFrequencyToRadio);

			html.AppendLine("</div>");
		}


		/// <summary>
		/// Expects exactly three comma-separated parts, for example "121.5, 'Info', Field": the
		/// frequency parsed with the invariant culture, a callsign wrapped in single quotes
		/// (stripped here), and the container text. A wrong part count, an unparsable number or an
		/// unquoted callsign returns null, and containerText then stays null. A comma inside the
		/// callsign or container text changes the part count, so that input is rejected.
		/// </summary>
		public static RadioService ParseRadioServiceFromParameters(string parametersString, out string containerText)
		{
			containerText = null;
			var parameters = parametersString.Split(',');
			if (parameters.Length != 3)
				return null;

			decimal frequencyMhz;
			if (!decimal.TryParse(parameters[0], NumberStyles.Float, CultureInfo.InvariantCulture, out frequencyMhz))
				return null;
			string callsign = parameters[1].Trim();
			// The length check of at least 2 means a lone quote character is rejected before the
			// quotes are stripped.
			if (callsign.Length < 2 || callsign[0] != '\'' || callsign[callsign.Length - 1] != '\'')
				return null;
			callsign = callsign.Substring(1, callsign.Length - 2);
			containerText = parameters[2].Trim();

			return new RadioService(string.Empty, callsign, frequencyMhz);
		}


		public static void AppendCommFrequencyGroup(StringBuilder html, IEnumerable<PlogFrequency> frequencies, string containerText, bool canSendFrequencyToRadio)
		{
			foreach (var f in frequencies)
			{
				// The values sit inside a single-quoted JavaScript string within a double-quoted
				// onclick attribute. Single quotes are backslash-escaped so they cannot end the
				// string, and double quotes are dropped so they cannot end the attribute.
				string callsign = f.Callsign.Replace("\'", "\\\'").Replace("\"", string.Empty);
				string container = containerText.Replace("\'", "\\\'").Replace("\"", string.Empty);

				// The frequency is formatted with the invariant culture, so the decimal separator
				// is always '.' and never a comma that would add a parameter.
				// event.stopPropagation keeps the click from reaching enclosing elements.
				html.Append("<div class=\"frequencyentry\" onclick=\"event.stopPropagation();window.location.href='ios:sendFrequency(" + f.RadioService.FrequencyMhz.ToString(CultureInfo.InvariantCulture) + ", \\'" + callsign + "\\', \\'" + container + "\\')'\">");
				html.Append("<div class=\"frequencycallsign\">");
				html.Append(HtmlOutput.HtmlEncode(f.Callsign));
				if (!string.IsNullOrEmpty(f.Qualifier))
					html.Append("<br /><span class=\"qualifier\">" + HtmlOutput.HtmlEncode(f.Qualifier) + "</span>");
				html.Append("</div>");
				html.Append("<div class=\"frequencyspacer\"></div>");
				// The cansendtoradio class is added to the frequency cell only when the caller
				// says a radio can receive it.
				html.Append("<div class=\"frequencyfrequency " + (canSendFrequencyToRadio ? "cansendtoradio" : string.Empty) + "\">" + HtmlOutput.HtmlEncode(f.FormattedFrequency) + "</div>");
				html.AppendLine("</div>");
			}
		}


		public static string FormatMorseHtml(string morse)
		{
			// Replaces &#xb7; with a styled span character with a bullet point at the required size
			// &#8211; = N dash
			return morse
				.Replace(" ", "&nbsp;&nbsp;&nbsp;")
				.Replace("·", "<span style='padding: 0.05em'>&#8226;</span>")
				.Replace("-", "<span style='padding: 0.1em'>&#8211</span>");
		}


		/// <summary>
		/// All three accepted kinds use the same 32-pixel image size.
		/// </summary>
		private static Image GenerateFrequencyImageForEntity(GarvelixEntity entity)
		{
			if (entity is Aerodrome)
				return ExampleMapImages.GetOrCreateEntityImage(entity, 32);
			var airspace = entity as AirspaceEntity;
			if (airspace != null && airspace.Type != AirspaceType.AerialSport)
				return ExampleMapImages.GetOrCreateEntityImage(entity, 32);
			if (entity is RadioAid)
				return ExampleMapImages.GetOrCreateEntityImage(entity, 32);
			return null;
		}


		public static void AppendHeader(StringBuilder html, PilotLogHeader header)
		{
			// An empty header writes nothing, not even the surrounding container div.
			if (header.Entries.Length == 0)
				return;

			html.AppendLine("<div class=\"headerkeyvalues\">");
			foreach (var he in header.Entries)
				AppendHeaderKeyValue(html, he.Key, he.Value, he.Warning);
			html.AppendLine("</div>");
		}


		public static void AppendHeaderKeyValue(StringBuilder html, string key, string value, bool warning)
		{
			html.AppendLine("<div class=\"headerkeyvaluecontainer\">");
			html.AppendLine("<div class=\"headerkey\">" + HtmlOutput.HtmlEncode(key) + "</div>");
			html.Append("<div class=\"headervalue\"");
			// Warning entries get the warning cell colours inline, overriding the stylesheet.
			if (warning)
				html.Append(" style=\"background-color: " + ColorUtility.GetHtmlColor(SkyDemonColorTable.WarningCellBackColor) + "; color: " + ColorUtility.GetHtmlColor(SkyDemonColorTable.WarningCellForeColor) + "\"");
			html.Append(">");
			// An empty value is written as &nbsp; so the value cell is never empty.
			html.AppendLine((value.Length != 0 ? HtmlOutput.HtmlEncode(value) : "&nbsp;") + "</div>");
			html.AppendLine("</div>");
		}


		public static void AppendWaypoints(StringBuilder html, PilotLogWaypoints plogWaypoints)
		{
			html.AppendLine("<div class=\"waypoints\">");
			// Counts rows as they are written. It chooses header cells for the first row and gives
			// each click URL its position, for example "plogRowClicked(3/12)" for the fourth of
			// twelve rows.
			int tableRowIndex = 0;
			html.AppendLine("<table class=\"waypoints\">");
			foreach (var tr in plogWaypoints.Rows)
			{
				var legTableRow = tr as LegTableRow;
				var waypointTableRow = tr as WaypointTableRow;

				html.Append("<tr class=\"" + (waypointTableRow != null ? "legrow" : string.Empty) + "\" ");
				// A leg row with a navigation percentage becomes the navigatingrow that the
				// embedded script restyles. It gets the progress gradient instead of its own
				// background colour, and other rows keep a non-transparent BackColor.
				if (legTableRow != null && !double.IsNaN(legTableRow.NavigationPercentage))
				{
					html.Append("id=\"navigatingrow\" ");
					AppendNavigationProgressBarStyle(html, legTableRow.NavigationPercentage);
				}
				else if (tr.BackColor.A != 0)
					html.Append("style=\"background-color: " + ColorUtility.GetHtmlColor(tr.BackColor) + ";\"");
				html.AppendLine(" onclick=\"window.location.href='ios:plogRowClicked(" + tableRowIndex.ToString(CultureInfo.InvariantCulture) + "/" + plogWaypoints.Rows.Length.ToString(CultureInfo.InvariantCulture) + ")'\">");

				for (int columnIndex = 0; columnIndex < tr.Cells.Length; ++columnIndex)
				{
					// The first row becomes table headers except in column 0, which is always an
					// ordinary padding cell.
					string cellElement = tableRowIndex == 0 && columnIndex > 0 ? "th" : "td";

					var cell = tr.Cells[columnIndex];
					html.Append("<" + cellElement);
					if (columnIndex == 0)
						html.Append(" class=\"paddingcolumn\"");
					else if (cell.Tag is string && (string)cell.Tag == "etaata")
						html.Append(" class=\"etaata\"");
					if (cell.ColumnSpan != 1)
						html.Append(" colspan=\"" + cell.ColumnSpan.ToString(CultureInfo.InvariantCulture) + "\"");
					html.Append(" style=\"");
					if (cell.Bold)
						html.Append("font-weight: bold;");
					// Cell backgrounds apply only on waypoint rows. While a navigation percentage
					// is set, only the warning colour is kept so the row gradient stays visible.
					if (cell.BackColor.A != 0 && waypointTableRow != null)
					{
						if (double.IsNaN(legTableRow.NavigationPercentage) || cell.BackColor == SkyDemonColorTable.WarningCellBackColor)
							html.Append("background-color: " + ColorUtility.GetHtmlColor(cell.BackColor) + ";");
					}
					// Transparent and black foreground colours are left to the stylesheet.
					if (cell.ForeColor.A != 0 && cell.ForeColor != ColorUtility.Black)
						html.Append("color: " + ColorUtility.GetHtmlColor(cell.ForeColor) + ";");
					if (cell.HorizontalAlignment != TextHAlign.Left)
						html.Append("text-align: " + cell.HorizontalAlignment.ToString() + ";");
					// A multiplier of 1.25 is written as "font-size: 125%;"; 1.0 writes nothing.
					if (cell.FontSizeMultiplier != 1.0f)
						html.Append("font-size: " + (cell.FontSizeMultiplier * 100).ToString("0.##", CultureInfo.InvariantCulture) + "%;");
					html.Append(		"\">");
					// Column 0 of a waypoint row holds the waypoint image and text instead of the
					// cell text. Cells tagged "reminder" are wrapped in their own div.
					if (waypointTableRow != null && columnIndex == 0)
						AppendWaypointCellContent(html, waypointTableRow);
					else if (cell.Tag is string && (string) cell.Tag == "reminder")
						html.Append("<div class=\"turningpointreminder\">" + HtmlOutput.HtmlEncode(cell.Text) + "</div>");
					else
						html.Append(HtmlOutput.HtmlEncode(cell.Text));
					html.Append("</" + cellElement + ">");
				}
				html.AppendLine("</tr>");

				++tableRowIndex;
			}
			html.AppendLine("</table>");
			html.AppendLine("</div>");
		}


		/// <summary>
		/// Writes a 64-pixel waypoint image when a waypoint exists, then the styled waypoint text,
		/// then one div per extra information entry.
		/// </summary>
		private static void AppendWaypointCellContent(StringBuilder html, WaypointTableRow waypointRow)
		{
			html.AppendLine("<div class=\"waypointcellcontainer\">");
			html.Append("<div class=\"waypointimageandtext\">");
			if (waypointRow.Waypoint != null)
			{
				Bitmap waypointImage = Mapping.ExampleMapImages.GetOrCreateEntityImage(waypointRow.Waypoint, 64);
				html.Append("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(waypointImage) + "\" />");
			}
			// The "p0" format writes the font size multiplier as a whole percentage, for example
			// 1.5 as 150 with a percent sign.
			html.Append("<span style=\"color: " + ColorUtility.GetHtmlColor(waypointRow.WaypointStyle.ForeColor) + "; font-size: " + waypointRow.WaypointStyle.FontSizeMultiplier.ToString("p0") + "\">");
			html.Append(HtmlOutput.HtmlEncode(waypointRow.WaypointText));
			html.Append("</span>");
			html.AppendLine("</div>");

			foreach (var extra in waypointRow.ExtraWaypointInformation)
				html.AppendLine("<div class=\"extrainformation\">" + HtmlOutput.HtmlEncode(extra.Text) + "</div>");
			html.AppendLine("</div>");
		}

		/// <summary>
		/// Builds the same gradient as the embedded script, but from a fraction rather than a
		/// ready-made CSS length, and adds a border.
		/// </summary>
		private static void AppendNavigationProgressBarStyle(StringBuilder html, double percentage)
		{
			html.Append("style=\"");
			html.Append("border: 1px solid rgb(160, 0, 160);");
			// percentage is a fraction. 0.4 formats as "40%", which is where the two
			// colours split.
			html.Append(@"background: linear-gradient(90deg, rgba(255, 192, 255, 255) " + (percentage * 100).ToString("0.##", CultureInfo.InvariantCulture) + "%, rgb(255, 230, 255, 255) " + (percentage * 100).ToString("0.##", CultureInfo.InvariantCulture) + "%)");
			html.Append("\"");
		}
	}
}
