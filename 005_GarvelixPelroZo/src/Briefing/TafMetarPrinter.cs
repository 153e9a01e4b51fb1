/*
 * Builds and paginates a printed weather briefing page that lists SIGMETs and then the METAR and
 * TAF of each airfield, either as raw bulletin text or decoded into headed, colour-coded
 * paragraphs. CreateFlowDocument assembles every item into a StackFlow wrapped in a ColumnFlow,
 * and the base class's flow helpers lay that out. The result is cached in the document field.
 * CalculateNumberOfPages builds it to count pages, and DrawPage rebuilds it on page 0 and reuses
 * it for later pages. Two nested flow elements draw the coloured bulletin headers and the military
 * colour-code bar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
    internal class TafMetarPrinter : PelroZoPrintDocument
    {
        /// <summary>
        /// Only the licence and printing options go to the base class. The remaining services and
        /// containers are kept in readonly fields and read each time the flow document is rebuilt.
        /// </summary>
        public TafMetarPrinter(PlanningServices planningServices, BulletinDownloadManager bulletinDownloadManager, SigmetContainer sigmetContainer, TafMetarContainer tafMetarContainer, WeatherWarningOptions weatherOptions, DeviceLogin license, BriefingPackOptions printingOptions)
          : base(license, printingOptions)
        {
            this.planningServices = planningServices;
            this.bulletinDownloadManager = bulletinDownloadManager;
            this.sigmetContainer = sigmetContainer;
            this.tafMetarContainer = tafMetarContainer;
            this.weatherOptions = weatherOptions;
        }

        public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
        {
            // Takes off one item spacing for the top and one for the bottom, the same reduction
            // DrawPage applies below the title. This keeps the counted page area equal to the
            // drawn one, so the page count matches the pages actually produced.
            availableSize.Height -= Printing.ItemSpacingPixels * 2;
            var contentArea = new Rectangle(0, 0, availableSize.Width, availableSize.Height);
            // Shrinks the content area by the space the title block will take, since DrawPage
            // draws that title on every page before the flow content.
            Printing.AdjustRectangleForTitle(context, planningServices.DataManager, ref contentArea);

			// Builds a fresh document and stores it so that DrawPage can lay out pages from the
			// same content that was counted here.
			document = CreateFlowDocument();
			return CalculateNumberOfPagesFromFlowDocument(context, document, contentArea);
        }

        protected override void DrawPage(DrawingContext context, int pageNumber, Rectangle bounds)
        {
            // Page 0 rebuilds the document so a print starts from current weather data. Later
            // pages reuse that instance, so pages after 0 depend on page 0 or
            // CalculateNumberOfPages having run first on this printer.
            if (pageNumber == 0)
                document = CreateFlowDocument();

			Printing.DrawTitle(context, planningServices.DataManager, ref bounds, Printing.GetPrintedJourneyTitle(planningServices), LanguageStrings.HeadingWeather, SaveInk, EarthPosition.Unknown);
			// Matches the spacing taken off in CalculateNumberOfPages: the content is pushed down
			// by one spacing and loses two in height.
			bounds.Y += Printing.ItemSpacingPixels;
			bounds.Height -= Printing.ItemSpacingPixels * 2;

            // The bounds are passed by reference so the flow helper can work from the area left
            // after the title.
            DrawPageFromFlowDocument(context, document, ref bounds);
        }
		
        private FlowParentElement CreateFlowDocument()
        {
            // SIGMETs are appended before any airfield, so they always appear at the start of the
            // flow.
            var result = new StackFlow();

            AppendSigmet(result);
            AppendTafAndMetar(result);
			
			// The stacked items are wrapped in a ColumnFlow, with the 60 mm value scaled through
			// ScaledRendering.MM and the standard item spacing.
			return new ColumnFlow(result, (int)ScaledRendering.MM(60), Printing.ItemSpacingPixels);
        }
		
        private void AppendSigmet(StackFlow result)
        {
            // Only SIGMETs for the FIRs returned by GetPermanentFirs are printed, in the order
            // that call and FindForFir return them.
            foreach (IcaoEntity fir in bulletinDownloadManager.GetPermanentFirs())
                foreach (Sigmet sigmet in sigmetContainer.FindForFir(fir))
                    AddSigmet(result, planningServices.DataManager, weatherOptions, sigmet);
        }

        private static void AddSigmet(StackFlow result, DataManager dataManager, WeatherWarningOptions weatherOptions, Sigmet sigmet)
        {
            // When the airspace data has no region for the SIGMET's FIR, the title falls back to
            // the bare FIR identifier.
            AirspaceEntity fir = dataManager.AirspaceManager.GetFlightInformationRegion(sigmet.TargetFir);
            string title = "SIGMET " + sigmet.Header.SequenceNumber + " for " + (fir != null ? fir.GetNameForDisplay() : sigmet.TargetFir.Identifier);
            string subtitle = FormattingOptions.Default.FormatDateTime(sigmet.Header.ValidFrom, true) + " - ";
            // The end time is shown as a time only when it falls no later than midnight after the
            // start day. For example, valid from 14:00 to 20:00 on the same day gives "…14:00 -
            // 20:00", but an end at 02:00 the next day is after that midnight and is printed with
            // its date.
            if (sigmet.Header.ValidTo <= sigmet.Header.ValidFrom.Date.AddDays(1))
                subtitle += FormattingOptions.Default.FormatTime(sigmet.Header.ValidTo, true);
            else
                subtitle += FormattingOptions.Default.FormatDateTime(sigmet.Header.ValidTo, true);

            result.Children.Add(CreateWeatherTitle(title, subtitle, null, PelroZoColorTable.SigmetHeadingGradientColor, sigmet.TargetFir));
            result.Children.Add(new FlowParagraph(weatherOptions.Decode ? sigmet.Body : sigmet.Body));
        }
		
		private void AppendTafAndMetar(StackFlow result)
        {
            // Airfields come in the order chosen by weatherOptions.SortType. For each one the
            // METAR is added before the TAF, and a missing cached bulletin is simply skipped.
            foreach (IcaoEntity airfield in TafMetarSorter.GetSortedAirfieldsForBulletinList(planningServices, weatherOptions.SortType))
            {
                Metar metar = tafMetarContainer.GetCachedMetar(airfield);
                Taf taf = tafMetarContainer.GetCachedTaf(airfield);

                if (metar != null)
                {
                    if (weatherOptions.Decode)
                        AddDecodedMetarItems(result, planningServices.DataManager, weatherOptions, metar);
                    else
                        AddRawMetarItems(result, planningServices.DataManager, metar);
                }

                if (taf != null)
                {
                    if (weatherOptions.Decode)
                        AddDecodedTafItems(result, planningServices.DataManager, weatherOptions, taf);
                    else
                        AddRawTafItems(result, planningServices.DataManager, taf);
                }
            }
        }

        /// <summary>
        /// In raw mode no pictogram is drawn, because the title helpers receive null options.
        /// </summary>
        private void AddRawMetarItems(StackFlow result, DataManager dataManager, Metar metar)
        {
            result.Children.Add(CreateMetarTitle(dataManager.WaypointManager.AerodromeManager, null, metar));
            result.Children.Add(new FlowParagraph(MakeRawBulletinFriendly(metar.ToString())));
        }

        private void AddRawTafItems(StackFlow result, DataManager dataManager, Taf taf)
        {
            result.Children.Add(CreateTafTitle(dataManager.WaypointManager.AerodromeManager, null, taf));
            result.Children.Add(new FlowParagraph(MakeRawBulletinFriendly(taf.ToString())));
        }

        /// <summary>
        /// Turns a multi-line bulletin into one line with single spaces. CRLF pairs are first
        /// reduced to LF so each line break becomes one space and not two. The loop then repeats
        /// because one Replace pass only halves runs of spaces: "A\r\n  B" becomes "A   B", then "A
        /// B", then "A B". Other whitespace such as tabs is left as it is.
        /// </summary>
        private static string MakeRawBulletinFriendly(string s)
        {
            s = s.Replace("\r\n", "\n").Replace("\n", " ");
            while (s.IndexOf("  ") != -1)
                s = s.Replace("  ", " ");
            return s;
        }
		
        private static void AddDecodedTafItems(StackFlow result, DataManager dataManager, WeatherWarningOptions weatherOptions, Taf taf)
        {
            try
            {
                result.Children.Add(CreateTafTitle(dataManager.WaypointManager.AerodromeManager, weatherOptions, taf));

                // A cancelled TAF still gets its remarks, warnings and any decoded groups printed
                // below the "Cancelled" line.
                if (taf.Decode.Cancelled)
                    result.Children.Add(new FlowParagraph("Cancelled"));

                if (taf.Decode.Remarks != null)
                    result.Children.Add(new FlowImageParagraph(PelroZoGraphicResources.InfoImage, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1), taf.Decode.Remarks));
                if (taf.Decode.ParsingErrors != null)
                    result.Children.Add(new FlowImageParagraph(PelroZoGraphicResources.WarningImage, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1), String.Format(LanguageStrings.NoticeBulletinParsingError, taf.Decode.ParsingErrors)));
                if (taf.Decode.UndecodedTokens != null)
                    result.Children.Add(new FlowImageParagraph(PelroZoGraphicResources.WarningImage, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1), String.Format(LanguageStrings.NoticeBulletinExtraItems2, taf.Decode.UndecodedTokens)));

                // The main (base) forecast period is printed first, directly under the title and
                // notices, before any change groups.
                AddTafPartItems(result, weatherOptions, taf.Decode);

                foreach (TafPart part in taf.Decode.Parts)
                {
                    // Any part type other than Becoming is labelled as occasional.
                    string description = (part.Type == TafPartType.Becoming ? LanguageStrings.LabelBecoming : LanguageStrings.LabelOccasional) + " ";
                    // Dates are compared with the midnight after the TAF's own start day, not the
                    // part's. A part starting at 03:00 on the day after a TAF that began at 18:00
                    // is past that midnight and so is printed with its date.
                    if (part.FromDate > taf.Decode.FromDate.Date.AddDays(1))
                        description += FormattingOptions.Default.FormatDateTime(part.FromDate, true);
                    else
                        description += FormattingOptions.Default.FormatTime(part.FromDate, true);
                    // DateTime.MaxValue marks a part with no end time, so the " - end" section is
                    // left off.
                    if (part.ToDate != DateTime.MaxValue)
                    {
                        description += " - ";
                        if (part.ToDate > taf.Decode.FromDate.Date.AddDays(1))
                            description += FormattingOptions.Default.FormatDateTime(part.ToDate, true);
                        else
                            description += FormattingOptions.Default.FormatTime(part.ToDate, true);
                    }
                    // A probability below 100 is appended with two digits: 30 gives " (30%
                    // chance)" and 5 gives " (05% chance)".
                    if (part.Probability < 100)
                        description += " (" + part.Probability.ToString("00") + "% chance)";
                    // The change-group banner uses a colour halfway between the TAF heading colour
                    // and white, so it stands apart from the main TAF header.
                    Color backColor = ColorUtility.InterpolateColors(PelroZoColorTable.TafHeadingGradientColor, ColorUtility.White, 0.5f);
                    result.Children.Add(new FlowParagraph(description) { BackColor = backColor });

                    AddTafPartItems(result, weatherOptions, part);
                }
            }
            catch (Exception ex)
            {
                // Any failure while decoding or laying out the TAF is re-thrown with the airfield
                // identifier, keeping the original as the inner exception. It is not caught here,
                // so it ends the whole document build.
                throw new NotSupportedException("TAF for " + taf.Entity.Identifier, ex);
            }
        }

        /// <summary>
        /// Each block is added only when its part holds data, so an empty part adds nothing. TAF
        /// parts carry no runway visual range, so an empty array is passed in its place.
        /// </summary>
        private static void AddTafPartItems(StackFlow result, WeatherWarningOptions weatherOptions, TafPart part)
        {
            // Unlike the METAR check, this test does not look at the directional visibility list.
            // Directional visibility alone therefore does not cause an air block to be printed.
            if (part.Wind != null || part.TemperatureInformation != null || !Single.IsNaN(part.Pressure) || part.PrevailingVisibility != null || part.VerticalVisibility != null)
                AddAirInformation(result, part.Wind, part.TemperatureInformation, part.Pressure, part.PrevailingVisibility, part.Visibility, new RunwayVisualRange[0], part.VerticalVisibility, weatherOptions);

            if (part.CloudLayers.Count > 0 || part.CloudCoverage != CloudCoverageDescription.NotAvailable)
                AddCloudInformation(result, part.CloudLayers, part.CloudCoverage, weatherOptions);

            if (part.Weather.Count > 0 || part.NoSignificantWeather)
                AddWeatherInformation(result, part.Weather, part.NoSignificantWeather, weatherOptions);

            foreach (IcingLayer layer in part.IcingLayers)
                result.Children.Add(new FlowParagraph(layer.ToString()));
        }

        /// <summary>
        /// Notices go first: automatic station, the military colour bar and snow closure. Air,
        /// cloud, weather and runway surface blocks follow, each only when it has data. Alerts,
        /// remarks and undecoded tokens come last.
        /// </summary>
        public static void AddDecodedMetarItems(StackFlow result, DataManager dataManager, WeatherWarningOptions weatherOptions, Metar metar)
        {
            result.Children.Add(CreateMetarTitle(dataManager.WaypointManager.AerodromeManager, weatherOptions, metar));
            if (metar.Decode.Automatic)
                result.Children.Add(new FlowImageParagraph(PelroZoGraphicResources.InfoImage, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1), LanguageStrings.NoticeBulletinAutomatic));
            if (metar.Decode.MilitaryColorCode != MilitaryColorCode.NotSpecified)
                result.Children.Add(new FlowMilitaryColorBlock(WeatherDrawing.GetMilitaryColor(metar.Decode.MilitaryColorCode)));
            if (metar.Decode.ClosedDueSnow)
                result.Children.Add(new FlowImageParagraph(PelroZoGraphicResources.WarningImage, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1), LanguageStrings.NoticeSnowClosed));

            if (metar.Decode.Wind != null || metar.Decode.TemperatureInformation != null || !Single.IsNaN(metar.Decode.Qnh) || metar.Decode.PrevailingVisibility != null || metar.Decode.Visibility.Count > 0 || metar.Decode.RunwayVisualRanges.Count > 0 || metar.Decode.VerticalVisibility != null)
                AddAirInformation(result, metar.Decode.Wind, metar.Decode.TemperatureInformation, metar.Decode.Qnh, metar.Decode.PrevailingVisibility, metar.Decode.Visibility, metar.Decode.RunwayVisualRanges, metar.Decode.VerticalVisibility, weatherOptions);

            if (metar.Decode.CloudLayers.Count > 0 || metar.Decode.CloudCoverage != CloudCoverageDescription.NotAvailable)
                AddCloudInformation(result, metar.Decode.CloudLayers, metar.Decode.CloudCoverage, weatherOptions);

            // METARs have no "no significant weather" flag here, so false is passed.
            if (metar.Decode.Weather.Count > 0)
                AddWeatherInformation(result, metar.Decode.Weather, false, weatherOptions);

            if (metar.Decode.RunwaySurfaceConditions.Count > 0)
                AddRunwaySurfaceConditions(result, metar.Decode.RunwaySurfaceConditions);

            foreach (string s in metar.Decode.AdditionalAlerts)
                result.Children.Add(new FlowImageParagraph(PelroZoGraphicResources.InfoImage, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1), s));

            if (metar.Decode.Remarks != null)
                result.Children.Add(new FlowImageParagraph(PelroZoGraphicResources.InfoImage, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1), metar.Decode.Remarks));
            if (metar.Decode.UndecodedTokens != null)
                result.Children.Add(new FlowImageParagraph(PelroZoGraphicResources.WarningImage, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1), String.Format(LanguageStrings.NoticeBulletinExtraItems2, metar.Decode.UndecodedTokens)));
        }

        private static void AddRunwaySurfaceConditions(StackFlow result, ICollection<RunwaySurfaceConditions> runwaySurfaceConditions)
        {
            foreach (var rwyConditions in runwaySurfaceConditions)
            {
                var heading = new FlowWrap();
                heading.AddHeading("Runway " + rwyConditions.RunwayIdentifier + " Surface Conditions");
                result.Children.Add(heading);
                result.Children.Add(new FlowParagraph(rwyConditions.ToString()));
            }
        }

        /// <summary>
        /// Weather groups share one wrapped paragraph, separated by ", " with none after the last.
        /// Groups rated Bad by GetWeatherConditions are drawn in the warning colour. The index
        /// counter is needed because an ICollection has no indexer.
        /// </summary>
        private static void AddWeatherInformation(StackFlow result, ICollection<WeatherInformation> weather, bool nsw, WeatherWarningOptions warningOptions)
        {
            if (weather.Count > 0)
            {
                var paragraph = new FlowWrap();
                int index = 0;
                foreach (WeatherInformation wx in weather)
                {
                    bool bad = WeatherWarningOptions.GetWeatherConditions(wx) == VfrConditionsType.Bad;
                    var wxText = wx + (index < weather.Count - 1 ? ", " : String.Empty);
                    paragraph.Inlines.Add(new FlowInline(wxText) { Bold = true, ForeColor = bad ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black });
                    index++;
                }
                result.Children.Add(paragraph);
            }

            // "No Significant Weather" is a separate paragraph, so it can appear along with listed
            // weather if both are present.
            if (nsw)
                result.Children.Add(new FlowParagraph("No Significant Weather") { ForeColor = PelroZoColorTable.WeatherOKColor });
        }

        private static FlowWrap CreateInlineHeading(string heading)
        {
            return FlowWrap.CreateInlineHeading(heading);
        }

        private static FlowWrap CreateInlineHeading(string heading, string value)
        {
            return CreateInlineHeading(heading, value, false);
        }

        /// <summary>
        /// The value is added as one extra inline after the heading, in the warning colour when bad
        /// is true and otherwise black.
        /// </summary>
        private static FlowWrap CreateInlineHeading(string heading, string value, bool bad)
        {
            var result = CreateInlineHeading(heading);
            result.Inlines.Add(new FlowInline(value) { ForeColor = bad ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black });
            return result;
        }
		
        /// <summary>
        /// Collects wind, temperature, pressure, visibility, RVR and vertical visibility lines into
        /// a list. That list is added as one FlowImageJustify element next to an optional 12 mm
        /// wind image, which stays null when no specific wind direction is known.
        /// </summary>
        private static void AddAirInformation(StackFlow result, WindInformation wind, TemperatureInformation temperature, float pressure, VisibilityInformation prevailingVisibility, List<VisibilityInformation> visibility, ICollection<RunwayVisualRange> runwayVisualRanges, VerticalVisibility verticalVisibility, WeatherWarningOptions weatherOptions)
        {
            var items = new List<FlowContentElement>();
			
            Image image = null;
            // A variable or missing wind direction gets no arrow image. The 64×64 image draws the
            // wind in a 60-pixel square inset by 2, centred at (32, 32), with length 0.4 × 60 = 24
            // pixels.
            if (wind != null && wind.DirectionType == WindDirectionType.Specific)
            {
                image = ExampleMapImages.CreateExampleImage(64, 64, (context, bounds) =>
				{
					RectangleF betweenRect = new RectangleF(2,2,60,60);
					WeatherDrawing.DrawWind(context, new PointF(betweenRect.X + betweenRect.Width / 2, betweenRect.Y + betweenRect.Height / 2), (int)(betweenRect.Width * 0.4f), new Velocity(wind.Direction, wind.Speed), ColorUtility.White, ColorUtility.Black, 96);
				});
            }

            if (wind != null)
            {
                string windText = wind.ToString(true, " @ ");
                items.Add(CreateInlineHeading("Wind", windText));
            }

            if (temperature != null)
                items.Add(CreateInlineHeading("Temp", temperature.Temperature + "° / " + temperature.Dewpoint + "°, " + temperature.RelativeHumidity.ToString("p0")));

            if (!Single.IsNaN(pressure))
            {
                var item = CreateInlineHeading("Pressure", FormattingOptions.Default.FormatPressure(pressure));
                ((FlowInline)item.Inlines[1]).ForeColor = PelroZoColorTable.WeatherQnhColor;
                items.Add(item);
            }

            if (prevailingVisibility != null || visibility.Count > 0)
            {
                var item = CreateInlineHeading("Visibility");

                // When any directional visibility follows, a comma is placed after the prevailing
                // value to separate it from them.
                bool commaBefore = false;
                foreach (VisibilityInformation visibilityInfo in visibility)
                    if (visibilityInfo.DirectionSpecified)
                        commaBefore = true;

                if (prevailingVisibility != null)
                {
                    // A reported 9999 means 10 km or more, so it is compared as 10000. With
                    // GoodHorizontalVisibility at 10000, 9999 is not bad, but 8000 is shown in the
                    // warning colour.
                    bool bad = (prevailingVisibility.Value == 9999 ? 10000 : prevailingVisibility.Value) < weatherOptions.GoodHorizontalVisibility;
                    var text = FormattingOptions.Default.FormatVisibility(prevailingVisibility.Value) + (commaBefore ? ", " : String.Empty);
                    item.Inlines.Add(new FlowInline(text) { ForeColor = bad ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black });
                }

                // Only entries with a direction are printed, as "direction: value".
                for (int i = 0; i < visibility.Count; i++)
                {
                    var visibilityInfo = visibility[i];
                    if (visibilityInfo.DirectionSpecified)
                    {
                        bool bad = (visibilityInfo.Value == 9999 ? 10000 : visibilityInfo.Value) < weatherOptions.GoodHorizontalVisibility;
                        var text = visibilityInfo.Direction + ": " + FormattingOptions.Default.FormatVisibility(visibilityInfo.Value) + (i < visibility.Count - 1 ? ", " : String.Empty);
                        item.Inlines.Add(new FlowInline(text) { ForeColor = bad ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black });
                    }
                }

                items.Add(item);
            }
			
            // Each runway visual range gets its own heading line. The text is built as "[Between]
            // [<|>] value [and [<|>] upper] [(increasing|decreasing)]". For example, a lower value
            // of 600 with LessThan, no upper value and a Down tendency gives "< " plus the
            // formatted 600 plus " (decreasing)".
            foreach (var rvr in runwayVisualRanges)
            {
                var item = CreateInlineHeading("RVR " + rvr.RunwayIdentifier);

                string itemString = String.Empty;
                if (!Double.IsNaN(rvr.UpperValueInMetres)) // Between
                    itemString += "Between ";

                if (rvr.ValueQuantifier == RunwayVisualRangeValueQuantifier.LessThan)
                    itemString += "< ";
                else if (rvr.ValueQuantifier == RunwayVisualRangeValueQuantifier.MoreThan)
                    itemString += "> ";
                itemString += FormattingOptions.Default.FormatVisibility((float)rvr.ValueInMetres);

                if (!Double.IsNaN(rvr.UpperValueInMetres)) // Between
                {
                    itemString += " and ";
                    if (rvr.UpperValueQuantifier == RunwayVisualRangeValueQuantifier.LessThan)
                        itemString += "< ";
                    else if (rvr.UpperValueQuantifier == RunwayVisualRangeValueQuantifier.MoreThan)
                        itemString += "> ";
                    itemString += FormattingOptions.Default.FormatVisibility((float)rvr.UpperValueInMetres);
                }

                if (rvr.Tendency == RunwayVisualRangeTendency.Up)
                    itemString += " (increasing)";
                else if (rvr.Tendency == RunwayVisualRangeTendency.Down)
                    itemString += " (decreasing)";

                // Only the lower value is compared with the horizontal visibility limit, even when
                // a range is given.
                bool bad = rvr.ValueInMetres < weatherOptions.GoodHorizontalVisibility;
                item.Inlines.Add(new FlowInline(itemString) { ForeColor = bad ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black });

                items.Add(item);
            }

            if (verticalVisibility != null)
            {
                // A value of -1 is printed as "Undefined". Any other value is in hundreds of feet,
                // so 3 is formatted as 300.
                var text = verticalVisibility.VisibilityHundredsOfFeet == -1 ? "Undefined" : FormattingOptions.Default.FormatVerticalDistance(verticalVisibility.VisibilityHundredsOfFeet * 100);
                items.Add(CreateInlineHeading("Vertical Visibility", text));
            }

            result.Children.Add(new FlowImageJustify(image, new Size((int)ScaledRendering.MM(12), (int)ScaledRendering.MM(12)), items));
        }
		
        private static void AddCloudInformation(StackFlow result, ICollection<CloudInformation> cloudLayersC, CloudCoverageDescription cloudCoverage, WeatherWarningOptions weatherOptions)
        {
            if (cloudLayersC.Count > 0)
            {
                // Sorting works on a copy so the caller's collection order is left unchanged.
                // Layers are ordered by Bottom, lowest first.
                var cloudLayers = new List<CloudInformation>(cloudLayersC);
                cloudLayers.Sort(delegate(CloudInformation s1, CloudInformation s2) { return s1.Bottom.CompareTo(s2.Bottom); });

                var paragraph = CreateInlineHeading(LanguageStrings.HeadingCloud);

                for (int i = 0; i < cloudLayers.Count; i++)
                {
                    var cloud = cloudLayers[i];
                    // Each layer is judged on its own through IsBadCloud and drawn in the warning
                    // colour when it fails.
                    bool bad = WeatherWarningOptions.IsBadCloud(weatherOptions, cloud);
                    var formattedCloud = cloud + (i < cloudLayers.Count - 1 ? ", " : String.Empty);
                    paragraph.Inlines.Add(new FlowInline(formattedCloud) { ForeColor = bad ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black });
                }

                result.Children.Add(paragraph);
            }

            // Only CAVOK, no significant cloud and sky clear add a green line; any other coverage
            // value adds nothing beyond the layer list.
            if (cloudCoverage != CloudCoverageDescription.NotAvailable)
            {
                if (cloudCoverage == CloudCoverageDescription.Cavok)
                    result.Children.Add(new FlowParagraph("CAVOK") { ForeColor = PelroZoColorTable.WeatherOKColor });
                else if (cloudCoverage == CloudCoverageDescription.NoSignificantCloud)
                    result.Children.Add(new FlowParagraph("No Significant Cloud") { ForeColor = PelroZoColorTable.WeatherOKColor });
                else if (cloudCoverage == CloudCoverageDescription.SkyClear)
                   result.Children.Add(new FlowParagraph("Sky Clear") { ForeColor = PelroZoColorTable.WeatherOKColor });
            }
        }

        private static FlowContentElement CreateMetarTitle(AerodromeManager aerodromeManager, WeatherWarningOptions weatherOptions, Metar metar)
        {
            // The title shows the aerodrome's name and ICAO code when the aerodrome database knows
            // it, otherwise just the identifier.
            var aerodrome = aerodromeManager.FindByIcao(metar.Entity);
            string title;
            if (aerodrome != null)
                title = aerodrome.Name + " (" + aerodrome.IcaoEntity.Identifier + ")";
            else
                title = metar.Entity.Identifier;
            title = "METAR for " + title;

            var ago = DateTime.UtcNow - metar.Observed;
            // Age is measured against the current UTC time. Observations under 12 hours old show
            // the time only, while older ones include the date so a stale report is not mistaken
            // for today's.
            string subtitle = ago.TotalHours < 12 ? FormattingOptions.Default.FormatTime(metar.Observed, true) : FormattingOptions.Default.FormatDateTime(metar.Observed, true);
            subtitle += " (" + String.Format(LanguageStrings.DataObservationDateAgo, FormattingOptions.Default.FormatTimeSpan(ago)) + ")";

            // Null options, as passed in raw mode, mean no conditions pictogram.
            Image pictogram = weatherOptions == null ? null : WeatherDrawing.GetConditionsImage(WeatherWarningOptions.GetVfrConditionsWithUnknown(metar, weatherOptions));
            return CreateWeatherTitle(title, subtitle, pictogram, PelroZoColorTable.MetarHeadingGradientColor, metar.Entity);
        }

        private static FlowContentElement CreateTafTitle(AerodromeManager aerodromeManager, WeatherWarningOptions weatherOptions, Taf taf)
        {
            var aerodrome = aerodromeManager.FindByIcao(taf.Entity);
            string title;
            if (aerodrome != null)
                title = aerodrome.Name + " (" + aerodrome.IcaoEntity.Identifier + ")";
            else
                title = taf.Entity.Identifier;
            title = "TAF for " + title;

            // Uses the same rule as the SIGMET subtitle: the end shows a date only when it is
            // later than midnight after the start day.
            var subtitle = FormattingOptions.Default.FormatDateTime(taf.FromDate, true) + " - ";
			if (taf.ToDate <= taf.FromDate.Date.AddDays(1))
				subtitle += FormattingOptions.Default.FormatTime(taf.ToDate, true);
			else
				subtitle += FormattingOptions.Default.FormatDateTime(taf.ToDate, true);

            // The age is taken from the forecast issue time and added on a second subtitle line.
            var ago = DateTime.UtcNow - taf.Forecast;
            subtitle += Environment.NewLine + "Updated " + String.Format(LanguageStrings.DataObservationDateAgo, FormattingOptions.Default.FormatTimeSpan(ago));

            // The pictogram rates the main TAF part only, not the change groups.
            var pictogram = weatherOptions == null ? null : WeatherDrawing.GetConditionsImage(WeatherWarningOptions.GetVfrConditionsForMainTafPartWithUnknown(taf, weatherOptions));

            return CreateWeatherTitle(title, subtitle, pictogram, PelroZoColorTable.TafHeadingGradientColor, taf.Entity);
        }
		
        private static FlowContentElement CreateWeatherTitle(string title, string subtitle, Image image, Color dividerColor, IcaoEntity entity)
        {
            return new FlowWeatherHeader(dividerColor, title, subtitle, image, Printing.ImageAnnotationSize);
        }

        private readonly PlanningServices planningServices;
        private readonly BulletinDownloadManager bulletinDownloadManager;
        private readonly SigmetContainer sigmetContainer;	
		private readonly TafMetarContainer tafMetarContainer;
        private readonly WeatherWarningOptions weatherOptions;
        private FlowParentElement document;

        /// <summary>
        /// Draws a 4 mm full-width bar, filled with the military colour code as a gradient.
        /// </summary>
        private class FlowMilitaryColorBlock : FlowContentElement
        {
            Color color;

            public FlowMilitaryColorBlock(Color color)
            {
                this.color = color;
            }
			
            public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
            {
                return new Size(availableWidth, (int)ScaledRendering.MM(4));
            }
			
            public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
            {
                // The bottom 1 mm of the measured height is left empty as a gap below the bar.
                bounds.Height -= (int)ScaledRendering.MM(1);

                // The gradient runs from 30 brightness steps lighter at the top to 30 darker at
                // the bottom, with a black outline.
                Color lighter = ColorUtility.AdjustColorBrightness(color, 30);
                Color darker = ColorUtility.AdjustColorBrightness(color, -30);
                context.DrawVerticalGradient(bounds, new [] {lighter,darker}, new [] {0.0f, 1.0f});
                context.DrawRectangle(bounds, null, new PelroZoPen(ColorUtility.Black));
            }
        }
		
		/// <summary>
		/// Draws a bulletin header: a filled background, a bold title slightly larger than the base
		/// font, a grey subtitle below it, and an optional image at the top right.
		/// </summary>
		private class FlowWeatherHeader : FlowContentElement
		{
            /// <summary>
            /// Margins are fixed millimetre sizes converted to pixels once through
            /// ScaledRendering.MM, shared by all headers.
            /// </summary>
            static int bottomMargin = (int)ScaledRendering.MM(1);
            static int padding = (int)ScaledRendering.MM(1);
            static int imageTextSpacing = (int)ScaledRendering.MM(1);
            static Color foreColor = ColorUtility.Black;
            static Color subColor = ColorUtility.Gray;

            private Color backColor;
            private string title;
            private string subtitle;
            private Image image;
            private Size imageSize;

            public FlowWeatherHeader(Color backColor, string title, string subtitle, Image image, Size imageSize)
            {
                this.backColor = backColor;
                this.title = title;
                this.subtitle = subtitle;
                this.image = image;
                this.imageSize = imageSize;
            }

            private Font CreateHeadingFont(Font baseFont)
            {
                return CreateFont(baseFont, true, 1.1f);
            }
			
            /// <summary>
            /// With an image, the text width is reduced by the image width, image spacing and both
            /// paddings. Height is title plus subtitle height plus top and bottom padding plus the
            /// bottom margin.
            /// </summary>
            public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
            {
                if (image != null)
                    availableWidth -= imageSize.Width + imageTextSpacing + padding * 2;

                using (Font headingFont = CreateHeadingFont(baseFont))
                {
                    Size size1 = context.MeasureText(title, headingFont, new Size(availableWidth, Int32.MaxValue));
                    Size size2 = context.MeasureText(subtitle, baseFont, new Size(availableWidth, Int32.MaxValue));
                    return new Size(availableWidth, size1.Height + size2.Height + padding * 2 + bottomMargin);
                }
            }
			
            public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
            {
                // The bottom margin is left unfilled so consecutive items do not touch.
                bounds.Height -= bottomMargin;
                // A fully transparent back colour skips the fill.
                if (backColor.A != 0)
                    context.DrawRectangle(bounds, new PelroZoSolidBrush(backColor), null);
                // Text and image are inset by the padding on all four sides.
                bounds.Inflate(-padding, -padding);

                using (Font headingFont = CreateHeadingFont(baseFont))
                {
                    if (image != null)
                    {
                        context.DrawImage(image, new Rectangle(bounds.Right - imageSize.Width, bounds.Y, imageSize.Width, imageSize.Height));
                        // Text wraps in the width left of the image, so long titles do not run
                        // under it.
                        bounds.Width -= imageSize.Width + imageTextSpacing;
                    }

                    Size size = context.MeasureText(title, headingFont, new Size(bounds.Width, Int32.MaxValue));
                    context.DrawText(title, headingFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, size.Height), TextHAlign.Left, TextVAlign.Middle, true, foreColor, ColorUtility.Transparent);

                    // The subtitle starts directly below the measured height of the title.
                    bounds.Y += size.Height;
                    bounds.Height -= size.Height;
                    size = context.MeasureText(subtitle, baseFont, new Size(bounds.Width, Int32.MaxValue));
                    context.DrawText(subtitle, baseFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, size.Height), TextHAlign.Left, TextVAlign.Middle, true, subColor, ColorUtility.Transparent);
                }
            }
		}
    }
}
