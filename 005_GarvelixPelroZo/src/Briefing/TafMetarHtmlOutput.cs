/*
 * Builds an HTML weather briefing from cached SIGMET, METAR and TAF bulletins, returned as a
 * title, a CSS header and a body. GenerateHtmlBriefing can write a route and time header, then
 * appends the SIGMET section and the TAF/METAR section, each built in its own StringBuilder and
 * returned as a string. weatherOptions.Decode picks raw text or decoded fragments. Decoded
 * fragments come from the Create* helpers, whose markup relies on the wh, nobreak and inch classes
 * defined in WeatherBriefingHtmlHeader. The class keeps no state between calls; every method only
 * builds and returns strings or appends to the builder it is given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Bitmap = Android.Graphics.Bitmap;

namespace Garvelix.PelroZo.Briefing
{
    static class TafMetarHtmlOutput
    {
		/// <summary>
		/// Returns the body together with the CSS from WeatherBriefingHtmlHeader, so a caller must
		/// emit both for the class names used in the fragments to take effect.
		/// </summary>
		public static HtmlParts GenerateHtmlBriefing(PlanningServices planningServices, DataManager dataManager, Journey journey, BulletinDownloadManager bulletinDownloadManager, WeatherWarningOptions weatherOptions, bool includeBriefingOverview)
		{
			StringBuilder html = new StringBuilder();
			// Tracks only the two bulletin sections, not the overview header, so with
			// includeBriefingOverview set and no bulletins the page shows both the header and the
			// empty-state message.
			bool empty = true;

			if (includeBriefingOverview)
			{
				html.AppendLine("<h1>TAF/METAR/SIGMET Briefing</h1>");

				// Briefing header to include route and briefing date/time
				html.AppendLine("<p><table cellspacing='2' cellpadding='2' border='0' style='font-size: 90%'>");
				html.AppendLine("<tr><th style='text-align: left'>Route:</th><td>" + journey.ToString(dataManager.WaypointManager) + "</td></tr>");
				html.AppendLine("<tr><th style='text-align: left'>Generated:</th><td>" + FormattingOptions.Default.FormatDateTime(DateTime.UtcNow, false) + "</td></tr>");
				html.AppendLine("</table></p>");
			}

			string sigmetBriefing = GenerateSigmetBriefing(dataManager, journey, bulletinDownloadManager, weatherOptions);
			// An empty string means no SIGMET was found for any listed FIR, and this section then
			// adds nothing to the page.
			if (sigmetBriefing.Length > 0)
			{
				html.AppendLine(sigmetBriefing);
				empty = false;
			}

			string tafMetarBriefing = GenerateTafMetarBriefing(planningServices, dataManager, journey, bulletinDownloadManager, weatherOptions);
			if (tafMetarBriefing.Length > 0)
			{
				html.AppendLine(tafMetarBriefing);
				empty = false;
			}

			if (empty)
			{
				html.Append("<div style='margin: 4mm; text-align: center; color: #888888'>");
				// The help text's CRLF line breaks become br tags, because HTML would otherwise
				// collapse them into spaces.
				html.Append(LanguageStrings.HelpWeatherDecodeEmpty.Replace("\r\n", "<br />"));
				html.AppendLine("</div>");
			}

			return new HtmlParts("SkyDemon Weather Briefing", WeatherBriefingHtmlHeader, html.ToString());
		}

		/// <summary>
		/// CSS shared by every fragment: wh styles the small grey uppercase labels, nobreak makes a
		/// span inline-block so one value is never split across lines, and inch gives inline air
		/// items their right and bottom spacing.
		/// </summary>
		public static string WeatherBriefingHtmlHeader
		{
			get
			{
				return
					"<style type='text/css'>\r\n" +
					"span.wh\r\n" +
					"{\r\n" +
					"\tfont-size: 75%;\r\n" +
					"\tcolor: #666666;\r\n" +
					"\ttext-transform: uppercase;\r\n" +
					"}\r\n" +
					"span.nobreak\r\n" +
					"{\r\n" +
					"\tdisplay: inline-block;\r\n" +
					"}\r\n" +
					"div.inch\r\n" +
					"{\r\n" +
					"\tmargin-right: 3mm;\r\n" +
					"\tmargin-bottom: 1mm;\r\n" +
					"}\r\n" +
					"</style>";
			}
		}
		#region SIGMET

        /// <summary>
        /// Walks the FIRs from GetPermanentFirs in order and, for each one, the SIGMETs the
        /// container finds for it, so output is grouped by FIR. Each SIGMET is followed by a 2 mm
        /// spacer div.
        /// </summary>
        static string GenerateSigmetBriefing(DataManager dataManager, Journey journey, BulletinDownloadManager bulletinDownloadManager, WeatherWarningOptions weatherOptions)
        {
			StringBuilder html = new StringBuilder();

			// Sort SIGMETs by FIR so that approximate order follows route
			foreach (IcaoEntity fir in bulletinDownloadManager.GetPermanentFirs())
			{
				foreach (Sigmet sigmet in bulletinDownloadManager.SigmetContainer.FindForFir(fir))
				{
					AddSigmet(html, dataManager, weatherOptions, sigmet);
					html.AppendLine("<div style='width: 2mm; height: 2mm'></div>");
				}
			}

			return html.ToString();
		}

		static void AddSigmet(StringBuilder html, DataManager dataManager, WeatherWarningOptions weatherOptions, Sigmet sigmet)
		{
            // The lookup can return null for an unknown FIR, and the header then falls back to the
            // bare FIR identifier.
            AirspaceEntity fir = dataManager.AirspaceManager.GetFlightInformationRegion(sigmet.TargetFir);
            string header = "SIGMET " + sigmet.SequenceNumber + " for " + (fir != null ? fir.ToString(EntityInformationFormattingType.Full) : sigmet.TargetFir.Identifier);
            string subHeader = FormattingOptions.Default.FormatDateTime(sigmet.ValidFrom, true) + " - ";
            // The end time is shown without a date only when it is no later than midnight after
            // the start day. For example, valid from day 5 14:00 to day 6 00:00 shows a time only,
            // but to day 6 02:00 shows a full date and time.
            if (sigmet.ValidTo <= sigmet.ValidFrom.Date.AddDays(1))
            {
				subHeader += FormattingOptions.Default.FormatTime(sigmet.ValidTo, true);
            }
            else
            {
				subHeader += FormattingOptions.Default.FormatDateTime(sigmet.ValidTo, true);
            }

			// A SIGMET title has no condition image. Its click link passes the ATS unit, the
			// issuing MWO and the sequence number so the page can identify the SIGMET.
			html.Append(CreateWeatherTitle(header, subHeader, null, SkyDemonColorTable.SigmetHeadingGradientColor, "highlightSigmet(" + sigmet.AtsUnit.Identifier + "," + sigmet.IssuingMwo.Identifier + "," + sigmet.SequenceNumber + ")"));
			html.Append("<div style='padding-left: 1.5mm; padding-right: 1.5mm'>");
            // Encoding makes characters such as < and & in the bulletin appear as text instead of
            // being read as markup.
            html.Append(HtmlOutput.HtmlEncode(weatherOptions.Decode ? sigmet.DecodedBody : sigmet.Body));
			html.Append("</div>");
		}
		#endregion
		#region Public METAR/TAF

        /// <summary>
        /// Airfields are visited in the order TafMetarSorter returns for the chosen sort type. For
        /// each one the cached METAR is written before the TAF, and an airfield with neither adds
        /// nothing, not even an anchor.
        /// </summary>
        static string GenerateTafMetarBriefing(PlanningServices planningServices, DataManager dataManager, Journey journey, BulletinDownloadManager bulletinDownloadManager, WeatherWarningOptions weatherOptions)
        {
			StringBuilder html = new StringBuilder();
			
			// Sort airfields according to the chosen sort type
			ICollection<IcaoEntity> airfields = TafMetarSorter.GetSortedAirfieldsForBulletinList(planningServices, weatherOptions.SortType);

			foreach (IcaoEntity icao in airfields)
			{
				Metar metar = bulletinDownloadManager.TafMetarContainer.GetCachedMetar(icao);
				Taf taf = bulletinDownloadManager.TafMetarContainer.GetCachedTaf(icao);
				if (metar != null || taf != null)
				{
					// The id and name anchors let the page jump straight to one airfield's
					// bulletins by its identifier.
					html.Append("<a id='icao" + icao.Identifier + "' name='" + icao.Identifier + "'></a>");
				}
				if (metar != null)
				{
					if (weatherOptions.Decode)
					{
						AddDecodedMetarItems(html, dataManager, weatherOptions, metar);
					}
					else
					{
						AddRawMetarItems(html, dataManager, metar);
					}
					html.AppendLine("<div style='height: 2mm'></div>");
				}
				if (taf != null)
				{
					if (weatherOptions.Decode)
					{
						AddDecodedTafItems(html, dataManager, weatherOptions, taf);
					}
					else
					{
						AddRawTafItems(html, dataManager, taf);
					}
					html.AppendLine("<div style='height: 2mm'></div>");
				}
			}

			return html.ToString();
		}

		/// <summary>
		/// Normalises line endings, trims each line, drops empty lines and rejoins them with CRLF
		/// plus one space. Example: "A B\n  C \r\n\r\nD" becomes the parts "A B", "C" and "D", then
		/// "A B\r\n C\r\n D".
		/// </summary>
		static string MakeRawBulletinFriendly(string s)
		{
			// Replace CRLF to simplify things - also cannot just replace LF since space node separator
			// is followed immediately by CRLF when on its own line, but then would get double spaces.
			s = s.Replace("\r\n", "\n").Replace("\n", "\r\n");

			// Also remove any extraneous spaces from before or after lines
			string[] parts = s.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = parts[i].Trim();
			}

			// Every line after the first starts with a single space. Empty parts were already
			// removed, so blank lines never come back.
			return string.Join("\r\n ", parts);
		}

		#region TAF

        /// <summary>
        /// Raw mode passes null options to the title, which then draws no condition image, and
        /// shows the whole TAF text encoded in one block.
        /// </summary>
        static public void AddRawTafItems(StringBuilder html, DataManager dataManager, Taf taf)
        {
			html.AppendLine(CreateTafTitle(dataManager.WaypointManager.AerodromeManager, null, taf));

			html.Append("<div style='padding-left: 1.5mm; padding-right: 1.5mm'>");
			html.Append(HtmlOutput.HtmlEncode(MakeRawBulletinFriendly(taf.ToString())));
			html.Append("</div>");
		}
        /// <summary>
        /// Decoded TAF order is title with condition image, parsing and undecoded-token notices,
        /// the base forecast, and then each change group under its own tinted header.
        /// </summary>
        static public void AddDecodedTafItems(StringBuilder html, DataManager dataManager, WeatherWarningOptions weatherOptions, Taf taf)
        {
			// Base TAF header and divider
			html.AppendLine(CreateTafTitle(dataManager.WaypointManager.AerodromeManager, weatherOptions, taf));

			// Notices
			if (taf.ParsingErrors != null)
			{
				// Only the parser's text is encoded here; the surrounding notice string comes from
				// the language resources and is inserted as markup.
				html.AppendLine(CreateAnnotatedNotice(SkyDemonGraphicResources.WarningImage, "4mm", string.Format(LanguageStrings.NoticeBulletinParsingError, HtmlOutput.HtmlEncode(taf.ParsingErrors))));
			}
			if (taf.UndecodedTokens != null)
			{
				html.AppendLine(CreateAnnotatedNotice(SkyDemonGraphicResources.WarningImage, "4mm", string.Format(LanguageStrings.NoticeBulletinExtraItems2, HtmlOutput.HtmlEncode(taf.UndecodedTokens))));
			}

			// Base items
			AddTafPartItems(html, weatherOptions, taf);
			foreach (TafPart part in taf.Parts)
			{
                // Every part type other than Becoming is labelled "Occasional".
                string partHeader = part.Type == TafPartType.Becoming ? "Becoming " : "Occasional ";
                // The date is added only when the part starts after midnight following the TAF's
                // start day. For example, with a TAF from day 12 06:00, a part from day 13 03:00
                // shows date and time, while one from day 12 22:00 shows the time only.
                if (part.FromDate > taf.FromDate.Date.AddDays(1))
                {
                    partHeader += FormattingOptions.Default.FormatDateTime(part.FromDate, true);
                }
                else
                {
                    partHeader += FormattingOptions.Default.FormatTime(part.FromDate, true);
                }
                // DateTime.MaxValue marks a part with no end, and such a part gets no " - end"
                // text.
                if (part.ToDate != DateTime.MaxValue)
                {
                    partHeader += " - ";
                    if (part.ToDate > taf.FromDate.Date.AddDays(1))
                    {
                        partHeader += FormattingOptions.Default.FormatDateTime(part.ToDate, true);
                    }
                    else
                    {
                        partHeader += FormattingOptions.Default.FormatTime(part.ToDate, true);
                    }
                }
				// Probabilities under 100 are shown as two-digit percentages. For example, 30
				// gives " (30% chance)" and 5 gives " (05% chance)".
				if (part.Probability < 100)
				{
					partHeader += " (" + part.Probability.ToString("00") + "% chance)";
				}
				// Halfway between the TAF heading colour and white, so change-group headers look
				// lighter than the main TAF title.
				System.Drawing.Color partHeaderColor = ColorUtility.InterpolateColors(SkyDemonColorTable.TafHeadingGradientColor, ColorUtility.White, 0.5f);
				html.AppendLine("<div style='font-style: italic; padding-left: 1mm; padding-right: 1mm; padding-top: 0.5mm; padding-bottom: 0.5mm; background: " + ColorUtility.GetHtmlColor(partHeaderColor) + "'>" + partHeader + "</div>");

				// Output items for this TAF section
				AddTafPartItems(html, weatherOptions, part);
			}
		}

		/// <summary>
		/// Renders one forecast period. The air, cloud and weather blocks appear only when that
		/// part has data for them. Icing layers are written as their plain ToString text, one div
		/// each.
		/// </summary>
		static void AddTafPartItems(StringBuilder html, WeatherWarningOptions weatherOptions, TafPart part)
		{
			html.Append("<div style='padding-left: 1.5mm; padding-right: 1.5mm'>");
			if(part.Wind != null || part.TemperatureInformation != null || !float.IsNaN(part.Pressure) || part.PrevailingVisibility != null || part.VerticalVisibility != null)
			{
				// TAF parts carry no runway visual ranges, so an empty array is passed.
				html.AppendLine(CreateAirInformation(part.Wind, part.TemperatureInformation, part.Pressure, part.PrevailingVisibility, part.Visibility, new RunwayVisualRange[0], part.VerticalVisibility, weatherOptions));
			}
			if (part.CloudLayers.Count > 0 || part.CloudCoverage != CloudCoverageDescription.None)
			{
				html.AppendLine(CreateCloudInformation(part.CloudLayers, part.CloudCoverage, weatherOptions));
			}
			if (part.Weather.Count > 0 || part.NoSignificantWeather)
			{
				html.AppendLine(CreateWeatherInformation(part.Weather, part.NoSignificantWeather, weatherOptions));
			}
			foreach (IcingLayer layer in part.IcingLayers)
			{
				html.Append("<div>");
				html.Append(layer.ToString());
				html.Append("</div>");
			}
			// Clears the floated wind image from CreateAirInformation so that it stays inside this
			// part and does not overlap the next block.
			html.Append("<div style='clear: both'></div>");
			html.Append("</div>");
		}
		#endregion
		#region METAR

		/// <summary>
		/// Raw METAR counterpart of AddRawTafItems: a title without a condition image, then the
		/// encoded bulletin text.
		/// </summary>
		static public void AddRawMetarItems(StringBuilder html, DataManager dataManager, Metar metar)
		{
			html.AppendLine(CreateMetarTitle(dataManager.WaypointManager.AerodromeManager, null, metar));

			html.Append("<div style='padding-left: 1.5mm; padding-right: 1.5mm'>");
			html.Append(HtmlOutput.HtmlEncode(MakeRawBulletinFriendly(metar.ToString())));
			html.Append("</div>");
		}
		/// <summary>
		/// Decoded METAR order is title, notices (automatic report, military colour bar, snow
		/// closure), air, cloud and weather blocks, extra alerts, then undecoded tokens, with a
		/// closing clear div for the floated wind image.
		/// </summary>
		static public void AddDecodedMetarItems(StringBuilder html, DataManager dataManager, WeatherWarningOptions weatherOptions, Metar metar)
		{
			// Base METAR title
			html.AppendLine(CreateMetarTitle(dataManager.WaypointManager.AerodromeManager, weatherOptions, metar));

			html.Append("<div style='padding-left: 1.5mm; padding-right: 1.5mm'>");
			// Notices
			if (metar.Automatic)
			{
				html.AppendLine(CreateAnnotatedNotice(SkyDemonGraphicResources.InformationImage, "4mm", LanguageStrings.NoticeBulletinAutomatic));
			}
			if (metar.MilitaryColorCode != MilitaryColorCode.None)
			{
				html.AppendLine(CreateMilitaryColorBlock(metar.MilitaryColorCode));
			}
			if (metar.ClosedDueSnow)
			{
				html.AppendLine(CreateAnnotatedNotice(SkyDemonGraphicResources.WarningImage, "4mm", LanguageStrings.NoticeSnowClosed));
			}
			if (metar.Wind != null || metar.TemperatureInformation != null || !float.IsNaN(metar.Qnh) || metar.PrevailingVisibility != null || metar.Visibility.Count > 0 || metar.RunwayVisualRanges.Count > 0 || metar.VerticalVisibility != null)
			{
				html.AppendLine(CreateAirInformation(metar.Wind, metar.TemperatureInformation, metar.Qnh, metar.PrevailingVisibility, metar.Visibility, metar.RunwayVisualRanges, metar.VerticalVisibility, weatherOptions));
			}
			if (metar.CloudLayers.Count > 0 || metar.CloudCoverage != CloudCoverageDescription.None)
			{
				html.AppendLine(CreateCloudInformation(metar.CloudLayers, metar.CloudCoverage, weatherOptions));
			}
			if (metar.Weather.Count > 0)
			{
				// Passes false for no-significant-weather, so that line is only ever produced for
				// TAF parts.
				html.AppendLine(CreateWeatherInformation(metar.Weather, false, weatherOptions));
			}
			foreach (string alert in metar.AdditionalAlerts)
			{
				// Each alert string goes into the notice as it is, without encoding.
				html.AppendLine(CreateAnnotatedNotice(SkyDemonGraphicResources.InformationImage, "4mm", alert));
			}

			if (metar.UndecodedTokens != null)
			{
				html.AppendLine(CreateAnnotatedNotice(SkyDemonGraphicResources.WarningImage, "4mm", string.Format(LanguageStrings.NoticeBulletinExtraItems2, HtmlOutput.HtmlEncode(metar.UndecodedTokens))));
			}

			html.Append("<div style='clear: both'></div>");
			html.Append("</div>");
		}
		/// <summary>
		/// Lists the weather items in bold, separated by commas. The counter i leaves the comma off
		/// after the last item, and an item is shown in the warning colour when its conditions rate
		/// as Bad.
		/// </summary>
		static string CreateWeatherInformation(ICollection<WeatherInformation> weather, bool nsw, WeatherWarningOptions warningOptions)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("<div style='margin-top: 1mm; margin-bottom: 1mm'>");

			if (weather.Count > 0)
			{
				builder.Append("<div>");
				int i = 0;
				foreach (WeatherInformation weatherInformation in weather)
				{
					builder.Append("<span style='font-weight: bold;" + GetWarningStyle(WeatherWarningOptions.GetWeatherConditions(weatherInformation) == VfrConditionsType.Bad) + "'>");
					builder.Append(weatherInformation.ToString() + "</span>");
					i++;
					if (i < weather.Count)
					{
						builder.Append(", ");
					}
				}
				builder.Append("</div>");
			}
			if (nsw)
			{
				builder.Append("<div style='color: " + ColorUtility.GetHtmlColor(SkyDemonColorTable.WeatherOKColor) + "'>No Significant Weather</div>");
			}

			builder.Append("</div>");
			return builder.ToString();
		}
		/// <summary>
		/// Lists cloud layers from lowest to highest, each in a nobreak span that is coloured when
		/// IsBadCloud is true, followed by a green summary line for CAVOK, no significant cloud or
		/// sky clear.
		/// </summary>
		static string CreateCloudInformation(ICollection<CloudInformation> cloudLayersC, CloudCoverageDescription cloudCoverage, WeatherWarningOptions weatherOptions)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("<div style='margin-top: 1mm; margin-bottom: 1mm'>");

			if (cloudLayersC.Count > 0)
			{
				builder.Append("<div><span class='wh'>Cloud</span> ");
				// Sorting a copy leaves the caller's collection in its original order.
				List<CloudInformation> cloudLayers = new List<CloudInformation>(cloudLayersC);
				cloudLayers.Sort(
					delegate(CloudInformation s1, CloudInformation s2)
					{
						// Sorts ascending by base, so for example layers based at 3000 and 1200
						// are listed as 1200 first.
						return s1.Bottom.CompareTo(s2.Bottom);
					});
				for (int i = 0; i < cloudLayers.Count; i++)
				{
					CloudInformation cloud = cloudLayers[i];
					builder.Append(CreateNoBreakSpan(WeatherWarningOptions.IsBadCloud(weatherOptions, cloud)) + cloud.ToString() + "</span>");
					if (i < cloudLayers.Count - 1)
					{
						builder.Append(", ");
					}
				}
				builder.Append("</div>");
			}

			if (cloudCoverage != CloudCoverageDescription.None)
			{
				builder.Append("<div style='color: " + ColorUtility.GetHtmlColor(SkyDemonColorTable.WeatherOKColor) + "'>");
				// A coverage value other than these three still writes the coloured div, but with
				// no text.
				if (cloudCoverage == CloudCoverageDescription.ClearOfCloudUnlimitedVisibility)
				{
					builder.Append("CAVOK");
				}
				else if (cloudCoverage == CloudCoverageDescription.NoSignificantCloud)
				{
					builder.Append("No Significant Cloud");
				}
				else if (cloudCoverage == CloudCoverageDescription.SkyClear)
				{
					builder.Append("Sky Clear");
				}
				builder.Append("</div>");
			}

			builder.Append("</div>");
			return builder.ToString();
		}
		/// <summary>
		/// Builds the air block: a floated wind image, then the wind, temperature, pressure,
		/// visibility, each runway visual range and vertical visibility lines. Each line appears
		/// only when its input is present, and values below the options' thresholds take the
		/// warning colour.
		/// </summary>
		static string CreateAirInformation(WindInformation wind, TemperatureInformation temperature, float pressure, VisibilityInformation prevailingVisibility, List<VisibilityInformation> visibility, ICollection<RunwayVisualRange> runwayVisualRanges, VerticalVisibility verticalVisibility, WeatherWarningOptions weatherOptions)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("<div style='margin-top: 1mm; margin-bottom: 1mm'>");

			// Add wind highlight image on right
			if (wind != null && wind.DirectionType == WindDirectionType.Specific)
			{
				// The bitmap is disposed when the using block ends, after it has been encoded into
				// the embedded image source.
				using (Bitmap windBitmap = ExampleMapImages.CreateExampleImage(64, 64, delegate(DrawingContext context, Rectangle bounds)
										  {
											  // A 60 by 60 box inset by 2 pixels inside the 64
											  // pixel bitmap centres the arrow at (32, 32) with a
											  // length of 0.4 × 60 = 24 pixels.
											  RectangleF box = new RectangleF(2f, 2f, 60f, 60f);
											  WeatherDrawing.DrawWind(context, new PointF(box.X + box.Width / 2, box.Y + box.Height / 2), (int)(box.Width * 0.4f), new Garvelix.Mapping.Velocity(wind.Direction, wind.Speed), ColorUtility.White, ColorUtility.Black, 96);
										  }))
				{
					builder.Append("<div style='float: right; width: 12mm; padding-left: 1mm'>");
					builder.Append("<img src='" + HtmlOutput.GenerateEmbeddedImageSource(windBitmap) + "' style='width: 12mm; margin-right: 1mm' />");
					builder.Append("</div>");
				}
			}

			if (wind != null)
			{
				string windInformation = wind.ToString(true, " @ ");
				// The degree sign becomes an HTML entity so it renders whatever the page encoding
				// is.
				windInformation = windInformation.Replace("°", "&deg;");
				builder.Append("<div class='inch'><span class='wh'>Wind</span> " + windInformation + "</div>");
			}
			if (temperature != null)
			{
				// Opens a div with class inch, coloured when the temperature conditions rate as
				// Bad. The next Append closes it.
				builder.Append(CreateDiv(WeatherWarningOptions.GetTemperatureConditions(weatherOptions, temperature) == VfrConditionsType.Bad, true));
				// The p0 format shows the fractional humidity as a whole percentage, so 0.87
				// becomes 87 percent.
				builder.Append("<span class='wh'>Temp</span> " + temperature.Temperature + "&deg; / " + temperature.Dewpoint + "&deg;, " + temperature.RelativeHumidity.ToString("p0") + "</div>");
			}
			if (!float.IsNaN(pressure))
			{
				builder.Append("<div class='inch' style='color: " + ColorUtility.GetHtmlColor(SkyDemonColorTable.WeatherQnhColor) + "'>");
				builder.Append("<span class='wh'>Pressure</span> " + FormattingOptions.Default.FormatPressure(pressure) + " </div>");
			}
			if (prevailingVisibility != null || visibility.Count > 0)
			{
				builder.Append(CreateDiv(false));
				builder.Append("<span class='wh'>Visibility</span> ");
				// A first pass finds whether any directional entry exists, so a comma is written
				// after the prevailing value only when something follows it.
				bool hasIndividual = false;
				foreach (VisibilityInformation visibilityInformation in visibility)
				{
					if (visibilityInformation.DirectionSpecified)
					{
						hasIndividual = true;
					}
				}
				if (prevailingVisibility != null)
				{
					// A value below GoodHorizontalVisibility is coloured as a warning.
					builder.Append(CreateNoBreakSpan(prevailingVisibility.Value < weatherOptions.GoodHorizontalVisibility));
					builder.Append(FormattingOptions.Default.FormatVisibility(prevailingVisibility.Value) + "</span>");
					if (hasIndividual)
					{
						builder.Append(", ");
					}
				}
				// Only entries with a direction are printed; entries without one are skipped in
				// this list.
				for(int i = 0; i < visibility.Count; ++i)
				{
				    VisibilityInformation vis = visibility[i];
					if (vis.DirectionSpecified)
					{
						builder.Append(CreateNoBreakSpan(vis.Value < weatherOptions.GoodHorizontalVisibility));
						builder.Append(vis.Direction.ToString() + ": " + FormattingOptions.Default.FormatVisibility(vis.Value) + "</span>");
						if (i < visibility.Count - 1)
						{
							builder.Append(", ");
						}
					}
				}
				builder.Append("</div>");
			}
			foreach (RunwayVisualRange rvr in runwayVisualRanges)
			{
				// Builds text such as "Runway 27: Between <600 and >1500 (increasing)", with each
				// value formatted by FormatVisibility.
				string rvrText = "Runway " + rvr.RunwayIdentifier + ": ";
				// A NaN upper value means a single reading, so "Between" and the " and" part are
				// left out.
				if (!double.IsNaN(rvr.UpperValueInMetres))
				{
					rvrText += "Between ";
				}
				if (rvr.ValueQuantifier == RunwayVisualRangeValueQuantifier.LessThan)
				{
					rvrText += "<";
				}
				else if (rvr.ValueQuantifier == RunwayVisualRangeValueQuantifier.MoreThan)
				{
					rvrText += ">";
				}
				rvrText += FormattingOptions.Default.FormatVisibility((float)rvr.ValueInMetres);
				if (!double.IsNaN(rvr.UpperValueInMetres))
				{
					rvrText += " and ";
					if (rvr.UpperValueQuantifier == RunwayVisualRangeValueQuantifier.LessThan)
					{
						rvrText += "<";
					}
					else if (rvr.UpperValueQuantifier == RunwayVisualRangeValueQuantifier.MoreThan)
					{
						rvrText += ">";
					}
					rvrText += FormattingOptions.Default.FormatVisibility((float)rvr.UpperValueInMetres);
				}
				if (rvr.Tendency == RunwayVisualRangeTendency.Increasing)
				{
					rvrText += " (increasing)";
				}
				else if (rvr.Tendency == RunwayVisualRangeTendency.Decreasing)
				{
					rvrText += " (decreasing)";
				}
				// The warning colour depends only on the lower value.
				builder.Append(CreateDiv(rvr.ValueInMetres < weatherOptions.GoodHorizontalVisibility));
				builder.Append(rvrText + "</div>");
			}
			if (verticalVisibility != null)
			{
				builder.Append("<div><span class='wh'>Vertical Visibility</span> ");
				// -1 shows as "Undefined"; any other value is in hundreds of feet, so 3 is passed
				// as 300.
				builder.Append(verticalVisibility.VisibilityHundredsOfFeet == -1 ? "Undefined" : FormattingOptions.Default.FormatVerticalDistance(verticalVisibility.VisibilityHundredsOfFeet * 100.0));
				builder.Append("</div>");
			}
			builder.Append("</div>");
			return builder.ToString();
		}
		/// <summary>
		/// Draws a 2 by 15 pixel vertical gradient from 30 brighter to 30 darker than the colour
		/// code's colour, then stretches it to fill a 2 mm bar.
		/// </summary>
		static string CreateMilitaryColorBlock(MilitaryColorCode colorCode)
		{
			Color colorCodeColor = WeatherDrawing.GetMilitaryColor(colorCode);
			using (Bitmap colorBitmap = ExampleMapImages.CreateExampleImage(2, 15, delegate (DrawingContext context, Rectangle bounds)
			{
				// The rectangle reaches past every edge of the bitmap so the gradient fills it
				// completely, edges included.
				RectangleF rect = new RectangleF(-1, -2f, 4f, 17f);
				DrawingExtensions.DrawVerticalGradient(context, rect,
					new Color[] {
						ColorUtility.AdjustColorBrightness(colorCodeColor, 30),
						ColorUtility.AdjustColorBrightness(colorCodeColor, -30) },
					new float[] { 0f, 1f });
			}))
			{
				return "<div style='height: 2mm; border: 1px solid #666666; margin-top: 1mm; margin-bottom: 1mm; background: url(" + HtmlOutput.GenerateEmbeddedImageSource(colorBitmap) + ") no-repeat; background-size: 100% 100%'></div>";
			}
		}
		/// <summary>
		/// Places the icon at the top left of the notice text in a one-row table. The notice is
		/// inserted as markup, so callers encode any bulletin text inside it.
		/// </summary>
		static string CreateAnnotatedNotice(Bitmap image, string imageWidth, string notice)
		{
			return "<table cellspacing='0' cellpadding='0' border='0' style='margin-top: 1mm; margin-bottom: 1mm; padding: 0px'><tr valign='top'><td><img src='" + HtmlOutput.GenerateEmbeddedImageSource(image) + "' style='width: " + imageWidth + "; margin-top: 0.5mm; margin-right: 1mm' /></td><td>" + notice + "</td></tr></table>";
		}

		/// <summary>
		/// The heading is the aerodrome name and identifier when the aerodrome is known, otherwise
		/// the bare identifier. Observations less than 12 hours old show a time only and older ones
		/// a date and time, and both are followed by how long ago the observation was made.
		/// </summary>
		static string CreateMetarTitle(Aviation.Managers.AerodromeManager aerodromeManager, WeatherWarningOptions weatherOptions, Metar metar)
		{
			Aerodrome airfield = aerodromeManager.FindByIcao(metar.Entity);
			string header;
			if (airfield != null)
			{
				header = airfield.Name + " (" + airfield.IcaoEntity.Identifier + ")";
			}
			else
			{
				header = metar.Entity.Identifier;
			}
			header = "METAR for " + header;
			TimeSpan observedAgo = System.DateTime.UtcNow - metar.Observed;
			string subHeader = observedAgo.TotalHours < 12 ? FormattingOptions.Default.FormatTime(metar.Observed, true) : FormattingOptions.Default.FormatDateTime(metar.Observed, true);

			// Add "ago" message to second title
			subHeader += " (" + String.Format(LanguageStrings.DataObservationDateAgo, FormattingOptions.Default.FormatTimeSpan(observedAgo)) + ")";

			// Draw image to indicate visibility
			Bitmap conditionImage = weatherOptions == null ? null : WeatherDrawing.GetConditionsImage(WeatherWarningOptions.GetVfrConditions(metar, weatherOptions));

			// Create the title
			return CreateWeatherTitle(header, subHeader, conditionImage, SkyDemonColorTable.MetarHeadingGradientColor, "entityClick(" + metar.Entity + ")");
		}
		/// <summary>
		/// The validity period follows the same midnight rule as SIGMETs. A second line, after a br
		/// tag, gives how long ago the forecast was issued, measured from ForecastDate.
		/// </summary>
		static string CreateTafTitle(Aviation.Managers.AerodromeManager aerodromeManager, WeatherWarningOptions weatherOptions, Taf taf)
		{
			Aerodrome airfield = aerodromeManager.FindByIcao(taf.Entity);
			string header;
			if (airfield != null)
			{
				header = airfield.Name + " (" + airfield.IcaoEntity.Identifier + ")";
			}
			else
			{
				header = taf.Entity.Identifier;
			}
			header = "TAF for " + header;

			string subHeader = FormattingOptions.Default.FormatDateTime(taf.FromDate, true) + " - ";
			if (taf.ToDate <= taf.FromDate.Date.AddDays(1))
			{
				subHeader += FormattingOptions.Default.FormatTime(taf.ToDate, true);
			}
			else
			{
				subHeader += FormattingOptions.Default.FormatDateTime(taf.ToDate, true);
			}

			TimeSpan forecastAge = System.DateTime.UtcNow - taf.ForecastDate;
			subHeader += "<br />" + "Updated " + String.Format(LanguageStrings.DataObservationDateAgo, FormattingOptions.Default.FormatTimeSpan(forecastAge));

			// Draw image to indicate visibility
			Bitmap conditionImage = weatherOptions == null ? null : WeatherDrawing.GetConditionsImage(WeatherWarningOptions.GetVfrConditions(taf, weatherOptions));

			// Create the header
			return CreateWeatherTitle(header, subHeader, conditionImage, SkyDemonColorTable.TafHeadingGradientColor, "entityClick(" + taf.Entity + ")");
		}
		#endregion
		#endregion
		#region Helpers

		/// <summary>
		/// Builds a clickable coloured heading bar. Clicking sets window.location to "ios:"
		/// followed by clickLink, and the optional image floats right at 6 mm. The title and
		/// subtitle are inserted as markup, which CreateTafTitle relies on for its br tag.
		/// </summary>
		static string CreateWeatherTitle(string title, string subtitle, Bitmap image, System.Drawing.Color dividerColor, string clickLink)
		{
			string imageHtml = image != null ? "<img src='" + HtmlOutput.GenerateEmbeddedImageSource(image) + "' style='float: right; width: 6mm; padding-left: 1mm; padding-top: 1mm' />" : string.Empty;
			
			return "<div style='cursor: pointer; background: " + ColorUtility.GetHtmlColor(dividerColor) + "; padding-left: 1mm; padding-right: 1mm; padding-top: 0.5mm; padding-bottom: 0.5mm; margin-bottom: 1.5mm' onclick=\"window.location='ios:" + clickLink + "';\">" +
				imageHtml +
				"<div style='font-weight: bold; font-size: 110%'>" + title + "</div>" +
				"<div style='color: #666666;'>" + subtitle + "</div></div>";
		}
		/// <summary>
		/// Opens the span only; the caller appends the content and the closing tag.
		/// </summary>
		static string CreateNoBreakSpan(bool warning)
		{
			return "<span class='nobreak' style='" + GetWarningStyle(warning) + "'>";
		}
		static string CreateDiv(bool warning)
		{
			return CreateDiv(warning, false);
		}
		/// <summary>
		/// Opens the div only, with the inch class when requested; the caller must close it.
		/// </summary>
		static string CreateDiv(bool warning, bool inch)
		{
			return "<div " + (inch ? "class='inch' " : "") + "style='" + GetWarningStyle(warning) + "'>";
		}

		/// <summary>
		/// With no warning it returns an empty string, which leaves an empty style attribute on the
		/// element.
		/// </summary>
		static string GetWarningStyle(bool warning)
		{
			if (warning)
			{
				return "color: " + ColorUtility.GetHtmlColor(SkyDemonColorTable.WeatherWarningColor);
			}
			else
			{
				return String.Empty;
			}
		}
		#endregion
	}
}
