/*
 * Builds the HTML body for an airfield's approach-information page and returns it wrapped in an
 * HtmlParts with its stylesheets. GenerateApproachInformation is the entry point. It first gathers
 * QNH, density altitude and surface wind into a key/value strip. It then writes a header, the
 * frequencies, a circuits summary, one panel per runway, nearby radio aids and visual reporting
 * points, in that order. Surface wind comes from GetSurfaceWind, and the same wind also drives the
 * per-runway wind components. Circuit heights are first tried as one airfield-wide summary, and
 * the resulting flag is passed down through the runway and runway-end helpers so that heights
 * already stated are left out of each runway end.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Briefing {
    internal static class ApproachInformationHtmlOutput {
        /// <summary>
        /// Picks a surface wind in two steps and reports where it came from through windSource. The
        /// first choice is the cached METAR for the airfield's own ICAO entity. The fallback is the
        /// atmospheric model at the airfield position, at surface level and the current UTC time.
        /// </summary>
        public static WindInformation GetSurfaceWind(Aerodrome airfield, TafMetarContainer tafMetarContainer, AtmosphericModelManager atmosphericModel, out WindSource windSource) {
            windSource = WindSource.None;
            // Only the airfield's own station is consulted here, so an airfield without an ICAO
            // entity always falls through to the model wind.
            Metar metar = ((airfield.IcaoEntity != null) ? tafMetarContainer.GetCachedMetar(airfield.IcaoEntity) : null);
            if (metar != null && metar.Decode.Wind != null) {
                windSource = WindSource.Metar;
                return metar.Decode.Wind;
            }
            // The model's direction and speed are rounded to whole numbers to fit WindInformation;
            // for example 243.6 and 12.4 become 244 and 12.
            Velocity wind = atmosphericModel.GetWind(DateTime.UtcNow, airfield.Position, VerticalPosition.Surface);
            if (wind != Velocity.Invalid) {
                windSource = WindSource.Gfs;
                return new WindInformation((int)Math.Round(wind.Direction), (int)Math.Round(wind.Speed));
            }
            // Returns null when neither source has a wind; windSource then stays None, and callers
            // skip the wind entry and the runway wind components.
            return null;
        }

        /// <summary>
        /// Writes the page into one StringBuilder in display order. The key/value strip is filled
        /// first, because its HTML is only emitted later inside the sections block, and only if it
        /// has entries.
        /// </summary>
        public static HtmlParts GenerateApproachInformation(ApplicationEnvironment environment, Aerodrome airfield) {
            StringBuilder stringBuilder = new StringBuilder();
            HtmlKeyValueStrip htmlKeyValueStrip = new HtmlKeyValueStrip(HtmlKeyValueStripStyle.Horizontal);
            Metar metar = null;
            WindInformation surfaceWind = GetSurfaceWind(airfield, environment.TafMetarContainer, environment.AtmosphericModelManager, out WindSource windSource);
            // Unlike the wind lookup, FindBestMetar can return a report from another aerodrome.
            // Later steps therefore compare metar.Entity with the airfield's ICAO entity to decide
            // whether values are marked or corrected.
            metar = environment.TafMetarContainer.FindBestMetar(airfield, environment.DataManager.WaypointManager.AerodromeManager);
            if (metar != null && !float.IsNaN(metar.Decode.Qnh)) {
                // The third argument names the reporting station only when the METAR belongs to a
                // different aerodrome; it is null for the airfield's own report.
                htmlKeyValueStrip.Entries.Add(new HtmlKeyValue("QNH", FormattingOptions.Default.FormatPressure(metar.Decode.Qnh), (metar.Entity != airfield.IcaoEntity) ? metar.Entity.Identifier : null));
            }
            // Density altitude needs all three of airfield elevation, a METAR temperature and a
            // valid QNH; if any is missing, the entry is silently omitted.
            if (airfield.HasElevation && metar != null && metar.Decode.TemperatureInformation != null && !float.IsNaN(metar.Decode.Qnh)) {
                float pressureAltitude = Altimetry.ConvertAltitudeToPressureAltitude(airfield.Elevation, metar.Decode.Qnh);
                float temperature = metar.Decode.TemperatureInformation.Temperature;
                // A temperature reported elsewhere is adjusted by the estimated difference for the
                // elevation gap. For example, an airfield at 800 and a station at 300 pass a
                // difference of 500 to EstimateTemperatureDifference.
                if (metar.Entity != airfield.IcaoEntity) {
                    Aerodrome aerodrome = environment.DataManager.WaypointManager.AerodromeManager.FindByIcao(metar.Entity);
                    if (aerodrome != null && aerodrome.HasElevation) {
                        temperature -= (float)Altimetry.EstimateTemperatureDifference(airfield.Elevation - aerodrome.Elevation);
                    } else {
                        // Without the reporting station's elevation the correction cannot be made,
                        // so NaN is used as a marker to suppress the density-altitude entry below.
                        temperature = float.NaN;
                    }
                }
                if (!float.IsNaN(temperature)) {
                    float densityAltitude = Altimetry.ConvertPressureAltitudeToDensityAltitude(pressureAltitude, temperature);
                    // A density altitude computed from a corrected foreign temperature is labelled
                    // "Estimated".
                    htmlKeyValueStrip.Entries.Add(new HtmlKeyValue(AbbreviateAltitude(LanguageStrings.LabelDensityAlt), FormattingOptions.Default.FormatVerticalDistance(densityAltitude), (metar.Entity != airfield.IcaoEntity) ? "Estimated" : null));
                }
            }
            if (surfaceWind != null) {
                // Wind components are joined with the current culture's list separator plus a
                // space. Model wind is labelled "Forecast" so it is not mistaken for an
                // observation.
                htmlKeyValueStrip.Entries.Add(new HtmlKeyValue(LanguageStrings.LabelWind, surfaceWind.ToString(true, CultureInfo.CurrentCulture.TextInfo.ListSeparator + " "), (windSource == WindSource.Gfs) ? "Forecast" : null));
            }
            // The whole header (image, name, identifiers, position) is wrapped in one
            // ios:showLocation() link.
            stringBuilder.AppendLine("<a class=\"noattributes\" href=\"ios:showLocation()\">");
            stringBuilder.AppendLine("<div class=\"pageheader\">");
            Bitmap bitmap = AirfieldHtmlOutput.ProduceAirfieldImage(airfield, new Size(96, 96), null);
            stringBuilder.AppendLine("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(bitmap) + "\" />");
            stringBuilder.AppendLine("<div class=\"textcontainer\">");
            stringBuilder.AppendLine("<div class=\"title\">" + HtmlOutput.HtmlEncode(airfield.Name) + "</div>");
            // Uses the ICAO identifier when there is one, otherwise the local identifier. The
            // comma is added only when an identifier exists, so an airfield with neither shows
            // just its elevation.
            string subtitle = ((airfield.IcaoEntity != null) ? airfield.IcaoEntity.Identifier : airfield.LocalIdentifier);
            if (subtitle.Length > 0) {
                subtitle += ", ";
            }
            subtitle += airfield.GetFriendlyElevation();
            stringBuilder.AppendLine("<div class=\"subtitle\">");
            stringBuilder.AppendLine(HtmlOutput.HtmlEncode(subtitle) + "<br />");
            // Declination is computed for the current date at the airfield's position and
            // elevation. The warning output is discarded.
            float declination = environment.DataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)airfield.Position.LatitudeInDegrees, (float)airfield.Position.LongitudeInDegrees, (float)airfield.GetElevation(environment.DataManager.TerrainElevation), out MagneticDeclinationWarning _);
            // West is shown for negative values and east otherwise, with one decimal; for example
            // -2.34 gives " (W2.3&deg;)". This text is appended after encoding, so the degree
            // entity reaches the HTML unchanged.
            string declinationText = " (" + ((declination < 0f) ? "W" : "E") + Math.Abs(declination).ToString("f1") + "&deg;)";
            stringBuilder.AppendLine(HtmlOutput.HtmlEncode(FormattingOptions.Default.FormatPosition(airfield.Position)) + declinationText + "<br />");
            stringBuilder.AppendLine("</div>");
            stringBuilder.AppendLine("</div>");
            stringBuilder.AppendLine("</div>");
            stringBuilder.AppendLine("</a>");
            stringBuilder.AppendLine("<div class=\"sections\">");
            // The strip is emitted only if at least one of QNH, density altitude or wind was
            // found.
            if (htmlKeyValueStrip.Entries.Count > 0) {
                stringBuilder.AppendLine(htmlKeyValueStrip.GenerateHtml());
            }
            if (airfield.RadioServices.Length != 0) {
                stringBuilder.AppendLine("<div class=\"frequencygroup\">");
                // The services are copied into a new list before sorting, so the airfield's own
                // array order is left untouched.
                List<RadioStation> radioStations = new List<RadioStation>(airfield.RadioServices);
                radioStations.Sort(AirfieldPrinter.CompareFrequencies);
                List<PlogFrequency> frequencies = new List<PlogFrequency>();
                foreach (RadioStation radioStation in radioStations) {
                    PlogFrequency frequency = PlogFrequency.FromRadioService(radioStation, separateQualifier: true);
                    frequencies.Add(frequency);
                }
                // Frequencies are written in the sorted order. The host's CanSendFrequencyToRadio
                // setting is passed through to the helper.
                PilotLogHtmlOutput.AppendCommFrequencyGroup(stringBuilder, frequencies, string.Empty, environment.InFlightServices.CanSendFrequencyToRadio);
                stringBuilder.AppendLine("</div>");
            }
            bool circuitHeightsSummarised;
            // Returns the airfield-wide circuit text and sets circuitHeightsSummarised when every
            // circuit agrees on its heights. That flag is what stops AppendRunways from repeating
            // the heights per runway end.
            string circuitsDescription = GetCircuitsDescription(airfield, out circuitHeightsSummarised);
            if (circuitsDescription.Length > 0) {
                stringBuilder.AppendLine("<div class=\"panel infopanel\">" + HtmlOutput.HtmlEncode(circuitsDescription) + "</div>");
            }
            AppendRunways(stringBuilder, airfield, surfaceWind, windSource, circuitHeightsSummarised);
            AppendRadioAids(stringBuilder, airfield, environment.DataManager.WaypointManager.RadioAidManager, interactiveWaypoints: true);
            AppendVisualReportingPoints(stringBuilder, airfield, environment.DataManager.WaypointManager, interactiveWaypoints: true);
            stringBuilder.AppendLine("</div>");
            HtmlParts htmlParts = new HtmlParts(LanguageStrings.WindowApproachInformation, string.Empty, stringBuilder.ToString());
            // These four stylesheets supply the classes used in the markup above, such as
            // pageheader, runwayheader and keyvaluecontainer.
            htmlParts.EmbeddedStylesheets = new string[4] { "general.css", "pilotlog.css", "airfields.css", "buttons.css" };
            htmlParts.NoBorder = true;
            return htmlParts;
        }

        /// <summary>
        /// Replaces a trailing " Altitude" (nine characters, matched case-insensitively) with "
        /// Alt.". For example, "Density Altitude" becomes "Density Alt.", and any other label is
        /// returned unchanged.
        /// </summary>
        private static string AbbreviateAltitude(string s) {
            if (s.EndsWith(" Altitude", StringComparison.InvariantCultureIgnoreCase)) {
                return s.Substring(0, s.Length - 9) + " Alt.";
            }
            return s;
        }

        /// <summary>
        /// Lists the airfield's visual reporting points alphabetically by name. Each entry has a
        /// 48-pixel icon, an optional highlight link around the label, and the formatted position.
        /// Nothing is written when the airfield has no points.
        /// </summary>
        private static void AppendVisualReportingPoints(StringBuilder html, Aerodrome airfield, WaypointManager waypointManager, bool interactiveWaypoints) {
            List<VisualReportingPoint> list = new List<VisualReportingPoint>(airfield.GetVisualReportingPoints(waypointManager.VisualReportingPointManager));
            list.Sort((VisualReportingPoint s1, VisualReportingPoint s2) => s1.Name.CompareTo(s2.Name));
            if (list.Count == 0) {
                return;
            }
            html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.OptionVisualReportingPoints) + "</div>");
            html.AppendLine("<div class=\"list\">");
            foreach (VisualReportingPoint item in list) {
                html.Append("<div class=\"listentry\">");
                Bitmap orCreateEntityImage = ExampleMapImages.GetOrCreateEntityImage(item, 48);
                html.Append("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(orCreateEntityImage) + "\" />");
                html.Append("<div style=\"flex-grow: 1\">");
                if (interactiveWaypoints) {
                    string[] linkParts = new string[5]
                    {
                        "<a href='ios:highlightPosition(",
                        null,
                        null,
                        null,
                        null
                    };
                    // The coordinates are written with the invariant culture so the decimal
                    // separator is always '.'. A culture using ',' would otherwise clash with the
                    // comma that separates latitude and longitude in the link.
                    EarthPosition position = item.Position;
                    linkParts[1] = position.LatitudeInDegrees.ToString(CultureInfo.InvariantCulture);
                    linkParts[2] = ",";
                    position = item.Position;
                    linkParts[3] = position.LongitudeInDegrees.ToString(CultureInfo.InvariantCulture);
                    linkParts[4] = ")'>";
                    html.Append(string.Concat(linkParts));
                }
                // The label text comes from the chart renderer's own labelling rule; the second
                // output is not needed here.
                GermanDfsChartRenderer.GetLabelTextFromReportingPoint(item, out string labelText, out string _);
                html.Append(HtmlOutput.HtmlEncode(labelText));
                if (interactiveWaypoints) {
                    html.Append("</a>");
                }
                html.Append("</div>");
                html.Append("<div class=\"insignificantvalue\">" + HtmlOutput.HtmlEncode(FormattingOptions.Default.FormatPosition(item.Position)) + "</div>");
                html.AppendLine("</div>");
            }
            html.AppendLine("</div>");
        }

        /// <summary>
        /// Lists the radio aids that FindWithin returns around the airfield position for the radius
        /// argument 2.0. Each entry shows its identifier, Morse and frequency, and nothing is
        /// written when none are found.
        /// </summary>
        private static void AppendRadioAids(StringBuilder html, Aerodrome airfield, RadioAidManager radioAidManager, bool interactiveWaypoints) {
            List<RadioAid> list = new List<RadioAid>(radioAidManager.FindWithin(airfield.Position, 2.0));
            if (list.Count == 0) {
                return;
            }
            html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(LanguageStrings.OptionRadioNavigationAids) + "</div>");
            html.AppendLine("<div class=\"list\">");
            foreach (RadioAid item in list) {
                string identifierText;
                string morse;
                // A single identifier gets its Morse formatted for HTML. An identifier such as
                // "ABC / XY" is split at the first '/', trimmed to "ABC/XY", and each part's Morse
                // is joined with '/'.
                if (item.Identifier.IndexOf('/') == -1) {
                    identifierText = item.Identifier;
                    morse = PilotLogHtmlOutput.FormatMorseHtml(MorseCode.GetMorseForRadioAidIdentifier(item.Identifier));
                } else {
                    string firstIdentifier = item.Identifier.Substring(0, item.Identifier.IndexOf('/')).Trim();
                    string secondIdentifier = item.Identifier.Substring(item.Identifier.IndexOf('/') + 1).Trim();
                    identifierText = firstIdentifier + "/" + secondIdentifier;
                    morse = MorseCode.GetMorseForRadioAidIdentifier(firstIdentifier) + "/" + MorseCode.GetMorseForRadioAidIdentifier(secondIdentifier);
                }
                html.Append("<div class=\"listentry\">");
                Bitmap orCreateEntityImage = ExampleMapImages.GetOrCreateEntityImage(item, 48);
                html.Append("<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(orCreateEntityImage) + "\" />");
                html.Append("<div style=\"flex-grow: 1\">");
                if (interactiveWaypoints) {
                    string[] linkParts = new string[5]
                    {
                        "<a href='ios:highlightPosition(",
                        null,
                        null,
                        null,
                        null
                    };
                    EarthPosition position = item.Position;
                    linkParts[1] = position.LatitudeInDegrees.ToString(CultureInfo.InvariantCulture);
                    linkParts[2] = ",";
                    position = item.Position;
                    linkParts[3] = position.LongitudeInDegrees.ToString(CultureInfo.InvariantCulture);
                    linkParts[4] = ")'>";
                    html.Append(string.Concat(linkParts));
                }
                html.Append(HtmlOutput.HtmlEncode(identifierText));
                if (interactiveWaypoints) {
                    html.Append("</a>");
                }
                html.Append("<br />");
                html.Append(morse + "</div>");
                // The format pads to three integer and three decimal digits; for example 112.5
                // gives "112.500" and 98.5 gives "098.500".
                html.Append("<div>" + item.Frequency.ToString("000.000") + "</div>");
                html.AppendLine("</div>");
            }
            html.AppendLine("</div>");
        }

        /// <summary>
        /// Writes one panel per runway: a coloured header, an optional heights line, a
        /// wind-components line, and side-by-side base-end and far-end details. The
        /// circuitHeightsSummarised flag says whether airfield-wide heights have already been
        /// printed.
        /// </summary>
        private static void AppendRunways(StringBuilder html, Aerodrome airfield, WindInformation wind, WindSource windSource, bool circuitHeightsSummarised) {
            foreach (Runway runway in airfield.Runways) {
                html.AppendLine("<div class=\"runwayinformationpanel\">");
                AirfieldDetailRendering.GetRunwayColors(runway.SurfaceType, out Color fill, out Color border, out Color foreground);
                // Fill, border and text colours depend only on the surface type, so runways with
                // the same surface look alike.
                html.AppendLine("<div class=\"runwayheader\" style=\"background: " + ColorUtility.GetHtmlColor(fill) + "; border-color: " + ColorUtility.GetHtmlColor(border) + "; color: " + ColorUtility.GetHtmlColor(foreground) + "\">");
                html.AppendLine("<div class=\"runwaynumbers baserunwaynumbers\"><a href=\"ios:zoomToRunwayThreshold(" + HtmlOutput.HtmlEncode(runway.BaseIdentifier) + ")\">" + HtmlOutput.HtmlEncode(runway.BaseIdentifier) + "</a></div>");
                html.AppendLine("<div class=\"runwaymarkings\" style=\"border-color: " + ColorUtility.GetHtmlColor(foreground) + ";\"></div>");
                // Shows "length × width" when a width is known, otherwise just the length.
                string dimensionsText = (runway.HasWidth ? (FormattingOptions.Default.FormatLength(runway.Length) + " &times; " + FormattingOptions.Default.FormatLength(runway.Width)) : FormattingOptions.Default.FormatLength(runway.Length));
                // A second line is added only when there is a known surface or notes. When both
                // are present they are joined by ", ".
                if (!string.IsNullOrEmpty(runway.Notes) || runway.SurfaceType != RunwaySurfaceType.Unknown) {
                    dimensionsText += "<br />";
                    if (runway.SurfaceType != RunwaySurfaceType.Unknown) {
                        dimensionsText += runway.SurfaceType;
                    }
                    if (runway.SurfaceType != RunwaySurfaceType.Unknown && !string.IsNullOrEmpty(runway.Notes)) {
                        dimensionsText += ", ";
                    }
                    if (!string.IsNullOrEmpty(runway.Notes)) {
                        dimensionsText += HtmlOutput.HtmlEncode(runway.Notes);
                    }
                }
                html.AppendLine("<div class=\"runwaydimensions\">" + dimensionsText + "</div>");
                html.AppendLine("<div class=\"runwaymarkings\" style=\"border-color: " + ColorUtility.GetHtmlColor(foreground) + ";\"></div>");
                html.AppendLine("<div class=\"runwaynumbers farrunwaynumbers\"><a href=\"ios:zoomToRunwayThreshold(" + HtmlOutput.HtmlEncode(runway.FarIdentifier) + ")\">" + HtmlOutput.HtmlEncode(runway.FarIdentifier) + "</a></div>");
                html.AppendLine("</div>");
                // When the heights were not summarised for the whole airfield, this runway gets
                // its own attempt. If all of its circuits agree, the heights are printed once here
                // and the runway ends no longer repeat them.
                bool runwayHeightsSummarised = circuitHeightsSummarised;
                if (!runwayHeightsSummarised) {
                    List<AirfieldTrafficGuidanceLevel> list = SummariseCircuitTrafficLevels(airfield.GetLateralCircuitsForRunway(runway, alternateType: true));
                    if (list != null) {
                        string s = SummariseCircuitTrafficLevels(list);
                        html.AppendLine("<div class=\"runwayinformation\">" + HtmlOutput.HtmlEncode(s) + "</div>");
                        runwayHeightsSummarised = true;
                    }
                }
                // Components are shown only for a specific wind direction, a speed of at least 5
                // and a valid runway bearing. Variable or calm winds are skipped.
                float baseTrueBearing = runway.EstimateBaseTrueBearing(airfield.Position);
                if (!double.IsNaN(baseTrueBearing) && wind != null && wind.DirectionType == WindDirectionType.Specific && wind.Speed >= 5) {
                    string windComponentsText = string.Empty;
                    // The crosswind is |sin(bearing − direction)| × speed. For example, bearing
                    // 270 with wind 240 at 20 gives sin 30° × 20 = 10.0.
                    double crosswind = Math.Abs(Math.Sin((double)(baseTrueBearing - wind.Direction) * (Math.PI / 180.0)) * (double)wind.Speed);
                    if (crosswind >= 5.0) {
                        windComponentsText = FormattingOptions.Default.FormatSpeed(crosswind, includeSuffix: true, UnitFormatDecimals.One) + " " + LanguageStrings.LabelCrosswind;
                    }
                    // The same example gives cos 30° × 20 ≈ 17.3. The absolute value does not say
                    // whether this is headwind or tailwind, hence the combined label. Each
                    // component is listed only when it reaches 5.
                    double headOrTailwind = Math.Abs(Math.Cos((double)(baseTrueBearing - wind.Direction) * (Math.PI / 180.0)) * (double)wind.Speed);
                    if (headOrTailwind >= 5.0) {
                        windComponentsText = ((windComponentsText.Length != 0) ? (windComponentsText + ", ") : string.Empty) + FormattingOptions.Default.FormatSpeed(headOrTailwind, includeSuffix: true, UnitFormatDecimals.One) + " Head/Tailwind";
                    }
                    if (windComponentsText.Length > 0) {
                        html.AppendLine("<div class=\"runwayinformation\">" + HtmlOutput.HtmlEncode(windComponentsText) + "</div>");
                    }
                }
                // Each end is rendered into its own scratch builder first, because the two-column
                // block is emitted only if at least one end produced content.
                StringBuilder baseEndHtml = new StringBuilder();
                StringBuilder farEndHtml = new StringBuilder();
                bool baseEndHasContent = AppendRunwayEndInformation(baseEndHtml, airfield, runway.BaseEnd, runwayHeightsSummarised);
                bool farEndHasContent = false;
                // A runway with no far identifier has its far end skipped. The right column then
                // has an empty header and no details.
                if (!string.IsNullOrEmpty(runway.FarIdentifier)) {
                    farEndHasContent = AppendRunwayEndInformation(farEndHtml, airfield, runway.FarEnd, runwayHeightsSummarised);
                }
                if (baseEndHasContent || farEndHasContent) {
                    html.AppendLine("<div style=\"display: flex; text-align: center; align-items: stretch;\">");
                    html.AppendLine("<div style=\"width: 50%\">" + GenerateRunwayEndHeader(runway.BaseIdentifier) + baseEndHtml.ToString() + "</div>");
                    html.AppendLine("<div class=\"runwayendinformationseparator\"></div>");
                    html.AppendLine("<div style=\"width: 50%\">" + GenerateRunwayEndHeader(runway.FarIdentifier) + farEndHtml.ToString() + "</div>");
                    html.AppendLine("</div>");
                }
                html.AppendLine("</div>");
            }
        }

        private static string GenerateRunwayEndHeader(string identifier) {
            return "<div class=\"runwayendheader\">" + HtmlOutput.HtmlEncode(identifier) + "</div>";
        }

        /// <summary>
        /// Writes circuits and then declared distances for one runway end inside a
        /// keyvaluecollection wrapper. Returns whether either wrote anything; the wrapper itself is
        /// always written.
        /// </summary>
        private static bool AppendRunwayEndInformation(StringBuilder html, Aerodrome airfield, RunwayEnd runwayEnd, bool circuitHeightsSummarised) {
            html.AppendLine("<div class=\"keyvaluecollection\">");
            bool hasCircuits = AppendRunwayCircuits(html, airfield, runwayEnd, circuitHeightsSummarised);
            AerodromeMetadataSection distancesMetadataSection = runwayEnd.GetDistancesMetadataSection(airfield.Metadata);
            bool hasDeclaredDistances = false;
            if (distancesMetadataSection != null) {
                hasDeclaredDistances = AppendRunwayDeclaredDistances(html, distancesMetadataSection);
            }
            html.AppendLine("</div>");
            // Both helpers have already run, so the non-short-circuit | simply combines their
            // results.
            return hasCircuits | hasDeclaredDistances;
        }

        /// <summary>
        /// Copies only the TORA, TODA, ASDA and LDA entries, formatted as lengths. Other keys and
        /// values that do not parse as invariant-culture floats are ignored. Returns true if at
        /// least one was written.
        /// </summary>
        private static bool AppendRunwayDeclaredDistances(StringBuilder html, AerodromeMetadataSection distancesMetadata) {
            bool result = false;
            foreach (AerodromeMetadataEntry entry in distancesMetadata.Entries) {
                switch (entry.Key) {
                    case "TORA":
                    case "TODA":
                    case "ASDA":
                    case "LDA":
                        if (float.TryParse(entry.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var distance)) {
                            html.Append("<div class=\"keyvaluecontainer\">");
                            html.Append("<div class=\"key\">" + HtmlOutput.HtmlEncode(entry.Key) + "</div>");
                            html.Append("<div class=\"value\">" + HtmlOutput.HtmlEncode(FormattingOptions.Default.FormatLength(distance)) + "</div>");
                            html.AppendLine("</div>");
                            result = true;
                        }
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Succeeds only when every circuit at the base end has one direction, every circuit at the
        /// far end has one direction, and the two directions differ. In that case summary names the
        /// hand for each end; otherwise summary stays null. An end with no circuits also makes it
        /// fail.
        /// </summary>
        public static bool SummariseRunwayCircuitDirections(Aerodrome airfield, Runway runway, out string summary) {
            summary = null;
            List<AirfieldTrafficGuidance> baseEndCircuits = new List<AirfieldTrafficGuidance>(airfield.GetLateralCircuitsForRunway(runway.BaseEnd, alternateType: true));
            // The cast value 255 serves as an "unset" marker: the first circuit's direction
            // replaces it, and any later circuit that differs ends the check.
            CircuitDirection baseEndDirection = (CircuitDirection)255;
            foreach (AirfieldTrafficGuidance baseCircuit in baseEndCircuits) {
                CircuitDirection baseCircuitDirection = AirfieldTrafficGuidance.GetCircuitDirection(baseCircuit, runway.BaseEnd);
                if (baseEndDirection == (CircuitDirection)255) {
                    baseEndDirection = baseCircuitDirection;
                } else if (baseCircuitDirection != baseEndDirection) {
                    return false;
                }
            }
            if (baseEndDirection == (CircuitDirection)255) {
                return false;
            }
            List<AirfieldTrafficGuidance> farEndCircuits = new List<AirfieldTrafficGuidance>(airfield.GetLateralCircuitsForRunway(runway.FarEnd, alternateType: true));
            CircuitDirection farEndDirection = (CircuitDirection)255;
            foreach (AirfieldTrafficGuidance farCircuit in farEndCircuits) {
                CircuitDirection farCircuitDirection = AirfieldTrafficGuidance.GetCircuitDirection(farCircuit, runway.FarEnd);
                if (farEndDirection == (CircuitDirection)255) {
                    farEndDirection = farCircuitDirection;
                } else if (farCircuitDirection != farEndDirection) {
                    return false;
                }
            }
            if (farEndDirection == (CircuitDirection)255) {
                return false;
            }
            // The same direction at both ends fails, so a summary is produced only for opposite
            // hands at the two ends.
            if (baseEndDirection == farEndDirection) {
                return false;
            }
            // The far end, when it exists, is always given the hand opposite to the base end's
            // label.
            summary = runway.BaseIdentifier + " " + ((baseEndDirection != 0) ? "RH" : "LH");
            if (runway.FarIdentifier.Length > 0) {
                summary = summary + ", " + runway.FarIdentifier + " " + ((baseEndDirection == CircuitDirection.LeftHand) ? "RH" : "LH");
            }
            return true;
        }

        /// <summary>
        /// Reports true when no circuit has notes and all circuits give the same direction for this
        /// runway end. Circuits with notes fail because their notes would be lost when
        /// AppendRunwayCircuits collapses them into one line.
        /// </summary>
        private static bool GetConsistentDirectionForCircuits(IEnumerable<AirfieldTrafficGuidance> circuits, RunwayEnd runway, out CircuitDirection consistentDirection) {
            consistentDirection = (CircuitDirection)255;
            foreach (AirfieldTrafficGuidance circuit in circuits) {
                if (!string.IsNullOrEmpty(circuit.Notes)) {
                    return false;
                }
                CircuitDirection circuitDirection = AirfieldTrafficGuidance.GetCircuitDirection(circuit, runway);
                if (consistentDirection == (CircuitDirection)255) {
                    consistentDirection = circuitDirection;
                } else if (circuitDirection != consistentDirection) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes one "Circuits" row per circuit for this runway end, showing the hand and, unless
        /// heights were summarised, each valid level with its traffic and qualifier. Returns false
        /// only when the end has no circuits.
        /// </summary>
        private static bool AppendRunwayCircuits(StringBuilder html, Aerodrome airfield, RunwayEnd runway, bool circuitHeightsSummarised) {
            List<AirfieldTrafficGuidance> circuits = new List<AirfieldTrafficGuidance>(airfield.GetLateralCircuitsForRunway(runway, alternateType: true));
            if (circuits.Count == 0) {
                return false;
            }
            // With heights already shown elsewhere and a single, note-free direction, the list is
            // collapsed to one synthetic circuit. It copies the first circuit's geometry, runway
            // and levels with empty notes, so a single hand indicator is printed.
            if (circuitHeightsSummarised && GetConsistentDirectionForCircuits(circuits, runway, out var consistentDirection)) {
                AirfieldTrafficGuidance firstCircuit = circuits[0];
                circuits.Clear();
                circuits.Add(new AirfieldTrafficGuidance((PolylineGeometry)firstCircuit.Geometry, firstCircuit.RunwayIdentifier, string.Empty, AirfieldTrafficGuidanceType.CircuitDiagram, firstCircuit.TrafficLevels));
            }
            foreach (AirfieldTrafficGuidance circuit in circuits) {
                html.Append("<div class=\"keyvaluecontainer\">");
                html.Append("<div class=\"key\">" + HtmlOutput.HtmlEncode(LanguageStrings.LabelCircuits));
                if (!string.IsNullOrEmpty(circuit.Notes)) {
                    html.Append(" (" + HtmlOutput.HtmlEncode(circuit.Notes) + ")");
                }
                html.Append("</div>");
                html.Append("<div class=\"value\">");
                CircuitDirection circuitDirection = AirfieldTrafficGuidance.GetCircuitDirection(circuit, runway);
                html.Append((circuitDirection == CircuitDirection.LeftHand) ? LeftHandCircuitIndicator : RightHandCircuitIndicator);
                // The level details are skipped only when heights are summarised and just one
                // circuit remains. With several circuits, the traffic and qualifier text is still
                // needed to tell them apart.
                if (!circuitHeightsSummarised || circuits.Count > 1) {
                    foreach (AirfieldTrafficGuidanceLevel trafficLevel in circuit.TrafficLevels) {
                        // Heights are printed only when not summarised; entries with an invalid
                        // level contribute no height.
                        if (!circuitHeightsSummarised && trafficLevel.Level != VerticalPosition.Invalid) {
                            html.Append(", " + AirfieldTrafficGuidanceLevel.FormatCircuitLevel(trafficLevel.Level));
                        }
                        // A non-zero traffic value adds the applicable traffic names in
                        // parentheses.
                        if (trafficLevel.Traffic != 0) {
                            html.Append(" (" + trafficLevel.GetFriendlyApplicableTraffic(", ") + ")");
                        }
                        if (trafficLevel.Qualifier != null) {
                            html.Append(" (" + HtmlOutput.HtmlEncode(trafficLevel.Qualifier) + ")");
                        }
                    }
                }
                html.Append("</div>");
                html.AppendLine("</div>");
            }
            return true;
        }

        /// <summary>
        /// HTML snippets for the hand indicator; the circuitarrow class lets the stylesheet style
        /// the arrow separately from the "LH"/"RH" text.
        /// </summary>
        private static string LeftHandCircuitIndicator => "LH <span class=\"circuitarrow\">&#8630;</span>";

        private static string RightHandCircuitIndicator => "RH <span class=\"circuitarrow\">&#8631;</span>";

        /// <summary>
        /// Turns the agreed levels into sentences. A level with unspecified traffic uses the plain
        /// circuit-level notice; otherwise the traffic names are joined with "/" and lowercased.
        /// Each sentence is added with AddSentence.
        /// </summary>
        private static string SummariseCircuitTrafficLevels(IEnumerable<AirfieldTrafficGuidanceLevel> trafficLevels) {
            string summary = string.Empty;
            foreach (AirfieldTrafficGuidanceLevel trafficLevel in trafficLevels) {
                if (trafficLevel.Traffic == AirfieldTrafficGuidanceTrafficType.Unspecified) {
                    summary = AddSentence(summary, string.Format(LanguageStrings.NoticeCircuitLevel, AirfieldTrafficGuidanceLevel.FormatCircuitLevel(trafficLevel.Level)));
                } else {
                    string trafficNames = trafficLevel.GetFriendlyApplicableTraffic("/").ToLower();
                    summary = AddSentence(summary, string.Format(LanguageStrings.NoticeCircuitTrafficLevel, trafficNames, AirfieldTrafficGuidanceLevel.FormatCircuitLevel(trafficLevel.Level)));
                }
                // A qualifier goes inside the last sentence: a trailing "." is removed and "
                // (qualifier)." appended, so "X." becomes "X (q).".
                if (trafficLevel.Qualifier != null && trafficLevel.Qualifier.Length > 0) {
                    if (summary.EndsWith(".")) {
                        summary = summary.Substring(0, summary.Length - 1);
                    }
                    summary = summary + " (" + trafficLevel.Qualifier + ").";
                }
            }
            return summary;
        }

        /// <summary>
        /// Builds the airfield-level circuits text. It holds the summarised heights if every
        /// circuit agrees, a pointer to the map if any drawn circuit exists, and the airfield's
        /// free-text circuits string. It returns an empty string when none apply.
        /// </summary>
        public static string GetCircuitsDescription(Aerodrome airfield, out bool circuitHeightsSummarised) {
            string description = string.Empty;
            circuitHeightsSummarised = false;
            List<AirfieldTrafficGuidanceLevel> summarisedLevels = SummariseCircuitTrafficLevels(airfield.GetLateralCircuits(alternateType: true));
            if (summarisedLevels != null) {
                description = SummariseCircuitTrafficLevels(summarisedLevels);
                circuitHeightsSummarised = true;
            }
            bool hasDrawnCircuits = false;
            // Any mapped traffic guidance that is not orientation-only counts as a drawn circuit.
            foreach (Entity mappedEntity in airfield.MappedEntities) {
                if (mappedEntity is AirfieldTrafficGuidance airfieldTrafficGuidance && !airfieldTrafficGuidance.IsOrientationOnlyCircuit) {
                    hasDrawnCircuits = true;
                }
            }
            if (hasDrawnCircuits) {
                description = AddSentence(description, LanguageStrings.NoticeCircuitsReferToMap);
            }
            // The free-text circuits string is added only when it is longer than one character.
            if (airfield.Circuits.Length > 1) {
                description = AddSentence(description, airfield.Circuits);
            }
            return description;
        }

        /// <summary>
        /// Collects one level per traffic/qualifier pair across all circuits. Returns null when the
        /// circuits disagree or give nothing usable, so that callers fall back to showing heights
        /// per runway end.
        /// </summary>
        private static List<AirfieldTrafficGuidanceLevel> SummariseCircuitTrafficLevels(IEnumerable<AirfieldTrafficGuidance> circuits) {
            List<AirfieldTrafficGuidanceLevel> list = new List<AirfieldTrafficGuidanceLevel>();
            foreach (AirfieldTrafficGuidance circuit in circuits) {
                foreach (AirfieldTrafficGuidanceLevel trafficLevel in circuit.TrafficLevels) {
                    // An entry that names traffic types but has no level is passed over. Any other
                    // entry without a level makes a single summary impossible.
                    if (trafficLevel.Level == VerticalPosition.Invalid && trafficLevel.Traffic == AirfieldTrafficGuidanceTrafficType.SpecifiesType) {
                        continue;
                    }
                    if (trafficLevel.Level == VerticalPosition.Invalid) {
                        return null;
                    }
                    // A pair seen for the first time is added. The same pair with a different
                    // level, for example 1000 in one circuit and 1200 in another, gives null.
                    AirfieldTrafficGuidanceLevel airfieldTrafficGuidanceLevel = FindExistingTrafficLevelEntry(list, trafficLevel.Traffic, trafficLevel.Qualifier);
                    if (airfieldTrafficGuidanceLevel == null) {
                        list.Add(trafficLevel);
                    } else if (airfieldTrafficGuidanceLevel.Level != trafficLevel.Level || airfieldTrafficGuidanceLevel.Qualifier != trafficLevel.Qualifier) {
                        return null;
                    }
                }
            }
            // An empty result, for example when there are no circuits or only level-less type
            // entries, is also reported as null, so "no summary" always means null.
            if (list.Count == 0) {
                return null;
            }
            return list;
        }

        /// <summary>
        /// Finds the entry with exactly the same traffic type and qualifier. It uses ordinal string
        /// equality, so null and "" are different qualifiers.
        /// </summary>
        private static AirfieldTrafficGuidanceLevel FindExistingTrafficLevelEntry(List<AirfieldTrafficGuidanceLevel> results, AirfieldTrafficGuidanceTrafficType traffic, string qualifier) {
            foreach (AirfieldTrafficGuidanceLevel result in results) {
                if (result.Traffic == traffic && result.Qualifier == qualifier) {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Joins sentences with one space, and avoids a leading space when s is still empty.
        /// </summary>
        private static string AddSentence(string s, string sentence) {
            if (s.Length > 0) {
                return s + " " + sentence;
            }
            return sentence;
        }
    }
}
