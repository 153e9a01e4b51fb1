/*
 * Decodes the body of a METAR into structured fields. HydrateFrom splits the bulletin into tokens
 * and tests each one against a chain of patterns; the first pattern that matches decides which
 * field the token fills, and tokens matching none are collected in UndecodedTokens. Decoding stops
 * at RMK, whose text goes to Remarks, or at a trend keyword, whose text onward is kept undecoded.
 * Day-hour-minute groups become UTC times relative to the current date. Static helpers convert US
 * fractional visibility and military colour codes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Weather
{
    public enum MilitaryColorCode
    {
        NotSpecified,
        Black,
        Blue,
        White,
        Green,
        Yellow,
        Amber,
        Red,
    }
    
    public class MetarDecode
    {
        /// <summary>
        /// Holds the tokens HydrateFrom could not place, space-separated and in input order; it is
        /// null when every token was placed.
        /// </summary>
        private string undecodedTokens;
        private DateTime observed = DateTime.MinValue;
        /// <summary>
        /// Set when the decode object is created, not taken from the bulletin.
        /// </summary>
        private DateTime recorded = DateTime.UtcNow;
        private string remarks;
        /// <summary>
        /// Stays NaN until a usable Q or A group is seen.
        /// </summary>
        private float qnh = Single.NaN;
        private WindInformation wind;
        private VerticalVisibility verticalVisibility;
        private List<CloudInformation> cloudLayers;
        private List<WeatherInformation> weatherInformation;
        private List<VisibilityInformation> visibilityInformation;
        private TemperatureInformation temperatureInformation;
        /// <summary>
        /// Holds the first visibility group without a direction; every visibility group,
        /// directional or not, also goes into visibilityInformation.
        /// </summary>
        private VisibilityInformation prevailingVisibility;
        private List<RunwayVisualRange> runwayVisualRanges;
        private List<RunwaySurfaceConditions> runwaySurfaceConditions;
        private List<string> additionalAlerts;
        private MilitaryColorCode militaryColorCode = MilitaryColorCode.NotSpecified;
        private bool closedDueSnow;
        private bool automatic;

        private bool noSignificantWeather;

        /// <summary>
        /// The lists start empty, so the collection properties never return null; additionalAlerts
        /// is left for AdditionalAlerts to create.
        /// </summary>
        internal MetarDecode()
        {
            cloudLayers = new List<CloudInformation>();
            weatherInformation = new List<WeatherInformation>();
            visibilityInformation = new List<VisibilityInformation>();
            runwayVisualRanges = new List<RunwayVisualRange>();
            runwaySurfaceConditions = new List<RunwaySurfaceConditions>();
        }

        public string Remarks
        {
            get
            {
                return remarks;
            }
            internal set
            {
                remarks = value;
            }
        }

        public bool NoSignificantWeather
        {
            get
            {
                return noSignificantWeather;
            }
            private set
            {
                noSignificantWeather = value;
            }
        }

        public MilitaryColorCode MilitaryColorCode
        {
            get
            {
                return militaryColorCode;
            }
            private set
            {
                militaryColorCode = value;
            }
        }

        /// <summary>
        /// Creates the list on first access, so callers never get null.
        /// </summary>
        public List<string> AdditionalAlerts
        {
            get
            {
                if (additionalAlerts == null)
                    additionalAlerts = new List<string>();
                return additionalAlerts;
            }
        }

        public bool Automatic
        {
            get
            {
                return automatic;
            }
            private set
            {
                automatic = value;
            }
        }

        public bool ClosedDueSnow
        {
            get
            {
                return closedDueSnow;
            }
            private set
            {
                closedDueSnow = value;
            }
        }

        public VerticalVisibility VerticalVisibility
        {
            get
            {
                return verticalVisibility;
            }
        }

        /// <summary>
        /// Flags are combined with |= as NSC, CAVOK and SKC/CLR/NCD tokens appear, so several can
        /// be set at once.
        /// </summary>
        public CloudCoverageDescription CloudCoverage
        { get; private set; }

        public ICollection<RunwayVisualRange> RunwayVisualRanges
        {
            get
            {
                return runwayVisualRanges;
            }
        }

        public ICollection<RunwaySurfaceConditions> RunwaySurfaceConditions
        {
            get
            {
                return runwaySurfaceConditions;
            }
        }

        public VisibilityInformation PrevailingVisibility
        {
            get
            {
                return prevailingVisibility;
            }
        }

        public List<VisibilityInformation> Visibility
        {
            get
            {
                return visibilityInformation;
            }
        }

        public DateTime Recorded
        {
            get
            {
                return recorded;
            }
        }

        public DateTime Observed
        {
            get
            {
                return observed;
            }
        }

        public WindInformation Wind
        {
            get
            {
                return wind;
            }
        }

        public float Qnh
        {
            get
            {
                return qnh;
            }
            private set
            {
                qnh = value;
            }
        }

        public ICollection<CloudInformation> CloudLayers
        {
            get
            {
                return cloudLayers;
            }
        }

        public ICollection<WeatherInformation> Weather
        {
            get
            {
                return weatherInformation;
            }
        }

        public TemperatureInformation TemperatureInformation
        {
            get
            {
                return temperatureInformation;
            }
        }

        /// <summary>
        /// Uses today's UTC date as the base.
        /// </summary>
        public static DateTime ParseWeatherReportMonth(string dayOfMonth)
        {
            return ParseWeatherReportMonth(DateTime.UtcNow.Date, dayOfMonth);
        }

        /// <summary>
        /// Turns a two-digit day of month into a date near baseDate. Tomorrow's day gives tomorrow,
        /// a day above today's gives that day in the previous month, and anything else gives that
        /// day in the current month. With baseDate on the 3rd, "04" gives the 4th, "28" the 28th of
        /// the previous month and "02" the 2nd of this month.
        /// </summary>
        public static DateTime ParseWeatherReportMonth(DateTime baseDate, string dayOfMonth)
        {
            int day = Int32.Parse(dayOfMonth);
            DateTime tomorrow = baseDate.AddDays(1);
            if (day == tomorrow.Day)
            {
                return tomorrow;
            }
            else
            {
                if (day > baseDate.Day)
                {
                    // Previous month.
                    baseDate = baseDate.AddMonths(-1);
                }
                baseDate = new DateTime(baseDate.Year, baseDate.Month, day);
                baseDate = DateTime.SpecifyKind(baseDate, DateTimeKind.Utc);
                return baseDate;
            }
        }

        public static DateTime ParseWeatherReportMonthHourMinute(string monthHourMinute)
        {
            return ParseWeatherReportMonthHourMinute(DateTime.UtcNow, monthHourMinute);
        }

        /// <summary>
        /// The string holds day, hour and minute, two digits each. "171545" gives day 17 via
        /// ParseWeatherReportMonth, then 15:45:00 on that date, marked UTC; the time of day in
        /// baseDate is discarded.
        /// </summary>
        public static DateTime ParseWeatherReportMonthHourMinute(DateTime baseDate, string monthHourMinute)
        {
            DateTime timeOfReport = ParseWeatherReportMonth(baseDate, monthHourMinute.Substring(0, 2));
            timeOfReport = new DateTime(timeOfReport.Year, timeOfReport.Month, timeOfReport.Day, Int32.Parse(monthHourMinute.Substring(2, 2)), Int32.Parse(monthHourMinute.Substring(4, 2)), 0);
            timeOfReport = DateTime.SpecifyKind(timeOfReport, DateTimeKind.Utc);
            return timeOfReport;
        }

        public String UndecodedTokens
        {
            get
            {
                return undecodedTokens;
            }
            private set
            {
                undecodedTokens = value;
            }
        }

        /// <summary>
        /// Joins tokens with single spaces; the first token starts the string.
        /// </summary>
        private void AddUndecodedToken(string part)
        {
            if (UndecodedTokens == null)
                UndecodedTokens = part;
            else
                UndecodedTokens = UndecodedTokens + " " + part;
        }

        /// <summary>
        /// Each token is tested against the branches in order and the first match wins, so a token
        /// that fits two patterns takes the earlier branch. The station code and the report-type
        /// words are passed over without being recorded.
        /// </summary>
        internal void HydrateFrom(string rawBulletin, string icaoCode)
        {
            MetarDecode decode = this;
            // Line breaks become single newlines, which the split below treats like spaces.
            rawBulletin = rawBulletin.Replace("\r\n", "\n");
            // This has to run before splitting, because the fractional group spans two tokens.
            rawBulletin = ReplaceAmericanFractionalVisibilityGroup(rawBulletin);
            // Consecutive separators yield empty tokens, which the slash check below skips.
            string[] parts = rawBulletin.Split(new char[] { ' ', '\n', '\r', '\t' });
            for (int index = 0; index < parts.Length; ++index)
            {
                string part = parts[index];
                // Empty tokens and tokens made up only of slashes carry no information.
                if (part.Trim('/').Length == 0)
                    continue;
                switch (part)
                {
                    case "NOSIG":
                        decode.NoSignificantWeather = true;
                        break;

                    case "RMK":
                        // The start offset is the sum of each earlier token's length plus one,
                        // since each separator is one character, and the +3 skips "RMK". With
                        // parts "METAR", "ABCD", "RMK", remarks start at 6 + 5 + 3 = 14.
                        int remarksStart = 0;
                        for (int remarksCounter = 0; remarksCounter < index; ++remarksCounter)
                            remarksStart += parts[remarksCounter].Length + 1;
                        decode.Remarks = rawBulletin.Substring(remarksStart + 3).Trim();
                        // RMK ends decoding, so nothing after it reaches the patterns below.
                        return;

                    default:

                        // The match is unanchored, so it fires anywhere in a token; everything
                        // from that token onward is kept as one undecoded string and decoding
                        // stops.
                        if (Regex.IsMatch(part, @"TEMPO|BECMG|INTER"))
                        {
                            int tIndex = 0;
                            for (int counter = 0; counter < index; ++counter)
                                tIndex += parts[counter].Length + 1;
                            decode.AddUndecodedToken(rawBulletin.Substring(tIndex));
                            return;
                        }
                        else if (part == "METAR" || part == "SPECI" || part == icaoCode || part == "COR" || part == "AMD")
                        {
                            // No-op.
                        }
                        else if (part == "WS" && index < parts.Length - 1 && parts[index + 1].StartsWith("RWY"))
                        {
                            // WS followed by RWY27 adds the alert "Windshear runway 27". The
                            // runway token is then skipped so it is not decoded again.
                            string windshearDesc = "Windshear runway " + parts[index + 1].Substring(3);
                            decode.AdditionalAlerts.Add(windshearDesc);
                            index++; // Skip windshear detail part.
                        }
                        else if (Regex.IsMatch(part, @"^([0-9]{2})([0-9]{2})([0-9]{2})Z$", RegexOptions.IgnoreCase))
                        {
                            // Only the first day-hour-minute group sets the time.
                            if (decode.observed == DateTime.MinValue)
                                decode.observed = ParseWeatherReportMonthHourMinute(part.Substring(0, part.Length - 1));
                        }
                        else if (Regex.IsMatch(part, @"^([0-9]{3}|VRB|///)([0-9]{2,3}|//)G?([0-9]{2,3})?(KT|MPS|KMH)$", RegexOptions.IgnoreCase))
                        {
                            // A later wind group replaces an earlier one.
                            decode.wind = WindInformation.Parse(part);
                        }
                        else if (Regex.IsMatch(part, @"^([0-9]{3})V([0-9]{3})$", RegexOptions.IgnoreCase) && decode.wind != null)
                        {
                            // A variable-direction group such as 240V300 applies only once a wind
                            // group has been parsed; without one, the token falls through to the
                            // later branches.
                            decode.wind.ParseVariable(part);
                        }
                        else if (Regex.IsMatch(part, @"^([0-9]{4})(N([EW]|DV)?|E|W|S[EW]?)?$") || Regex.IsMatch(part, @"^([0-9]{1,2})(/[0-9]{1,2})?SM$") || Regex.IsMatch(part, @"^([0-9]{1,2})KM$"))
                        {
                            // Matches four digits with an optional direction, whole or fractional
                            // statute miles, or kilometres; a converted fractional group arrives
                            // here as four digits.
                            VisibilityInformation vis = VisibilityInformation.Parse(part);
                            // A group like 9999 becomes prevailing if no earlier undirected group
                            // did, while 4000NE only goes into the list.
                            if (!vis.DirectionSpecified && decode.prevailingVisibility == null)
                                decode.prevailingVisibility = vis;
                            decode.Visibility.Add(vis);
                        }
                        else if (Regex.IsMatch(part, @"^R([0-9]{2})([A-Z]{1})?/((M|P)?([0-9]{3,4}))(V(M|P)?([0-9]{3,4}))?(D|U|N)?(FT)?$"))
                        {
                            RunwayVisualRange rvr = RunwayVisualRange.Parse(part);
                            // When Parse returns null the token is dropped without being recorded
                            // as undecoded; the cloud branch below does the same.
                            if (rvr != null)
                                decode.runwayVisualRanges.Add(rvr);
                        }
                        else if (Regex.IsMatch(part, "^" + Garvelix.Aviation.Weather.RunwaySurfaceConditions.REGEX + "$"))
                        {
                            RunwaySurfaceConditions cond = Garvelix.Aviation.Weather.RunwaySurfaceConditions.Parse(part);
                            if (cond != null)
                                decode.runwaySurfaceConditions.Add(cond);
                            else
                                decode.AddUndecodedToken(part);
                        }
                        else if (Regex.IsMatch(part, @"^Q(([0-9]{3,4})|////)$"))
                        {
                            // Q//// means the pressure was not reported, so Qnh keeps its previous
                            // value, which is NaN unless an earlier group set it.
                            if (part != "Q////")
                                decode.Qnh = Single.Parse(part.Substring(1), CultureInfo.InvariantCulture);
                        }
                        else if (Regex.IsMatch(part, @"^A([0-9]{4})$"))
                        {
                            // A groups are scaled to the same scale as Q groups: A2992 gives 2992
                            // × 0.338637 ≈ 1013.2.
                            decode.Qnh = Single.Parse(part.Substring(1), CultureInfo.InvariantCulture) * 0.338637f;
                        }
                        else if (Regex.IsMatch(part, "^" + CloudInformation.Regex + "$", RegexOptions.IgnoreCase))
                        {
                            CloudInformation cloud = CloudInformation.Parse(part);
                            if (cloud != null)
                                decode.cloudLayers.Add(cloud);
                        }
                        else if (Regex.IsMatch(part, @"^VV((///)|([0-9]{3}))(CB|TCU)?$", RegexOptions.IgnoreCase))
                        {
                            // A later vertical visibility group replaces an earlier one; the same
                            // holds for temperature below.
                            decode.verticalVisibility = Garvelix.Aviation.Weather.VerticalVisibility.Parse(part);
                        }
                        else if (Regex.IsMatch(part, "^" + Garvelix.Aviation.Weather.TemperatureInformation.Regex + '$'))
                        {
                            decode.temperatureInformation = Garvelix.Aviation.Weather.TemperatureInformation.Parse(part);
                        }
                        else if (Regex.IsMatch(part, "^(VC|RE)?(-|\\+)?(MI|PR|BC|DR|BL|SH|TS|FZ)?((DZ|RA|SN|SG|IC|PL|GR|GS|UP)+)?(BR|FG|FU|VA|DU|SA|HZ|PY)?(PO|SQ|FC|SS)?$"))
                        {
                            // One token can hold several phenomena, so Parse returns a sequence
                            // that is appended whole.
                            decode.weatherInformation.AddRange(WeatherInformation.Parse(part));
                        }
                        else if (Regex.IsMatch(part, "NSC"))
                        {
                            // This test and the CAVOK test below are unanchored, so any token
                            // containing NSC that reaches this point sets the flag.
                            decode.CloudCoverage |= CloudCoverageDescription.NoSignificantCloud;
                        }
                        else if (part == "AUTO")
                        {
                            decode.Automatic = true;
                        }
                        else if (Regex.IsMatch(part, "(COR|RTD|CC[A-Z]|RR[A-Z])"))
                        {
                            // No-op.
                        }
                        else if (Regex.IsMatch(part, "CAVOK"))
                        {
                            // Ceiling and visibility OK - means no clouds <5000ft, visibility 10000m+.
                            decode.CloudCoverage |= CloudCoverageDescription.Cavok;
                        }
                        else if (Regex.IsMatch(part, "^(SKC|CLR|NCD)$", RegexOptions.IgnoreCase))
                        {
                            decode.CloudCoverage |= CloudCoverageDescription.SkyClear;
                        }
                        else if (Regex.IsMatch(part, "^(BLACK)?(BLU|WHT|GRN|YLO(1|2)?|AMB|RED)$", RegexOptions.IgnoreCase))
                        {
                            decode.MilitaryColorCode = ParseMilitaryColorCode(part);
                        }
                        else if (part == "SNOCLO")
                        {
                            decode.ClosedDueSnow = true;
                        }
                        else
                        {
                            // Unplaced tokens keep their input order in UndecodedTokens.
                            decode.AddUndecodedToken(part);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rewrites a whole-plus-fraction statute-mile visibility, which the split would cut into
        /// two tokens, as a four-digit metre value without SM. "1 1/2SM" becomes 1.5 × 1609.344 =
        /// 2414.016, written as "2414", which the four-digit visibility pattern then accepts. Input
        /// without such a group comes back unchanged.
        /// </summary>
        internal static string ReplaceAmericanFractionalVisibilityGroup(string metarData)
        {
            Match match = Regex.Match(metarData, @"\b([0-9]{1}) ([0-9]{1})/([0-9]{1})SM\b");
            if (match.Success)
            {
                float newValue = Int32.Parse(match.Value.Substring(0, 1)) +
                    (float)Int32.Parse(match.Value.Substring(2, 1)) / Int32.Parse(match.Value.Substring(4, 1));
                newValue *= 1609.344f;
                metarData = Regex.Replace(metarData, @"\b([0-9]{1}) ([0-9]{1})/([0-9]{1})SM\b", newValue.ToString("0000"));
            }
            return metarData;
        }

        /// <summary>
        /// A BLACK prefix followed by more text is removed and the rest decides the value, so
        /// "BLACKRED" gives Red. A code outside the switch is written to the console and throws
        /// NotSupportedException, which propagates out of HydrateFrom.
        /// </summary>
        private static MilitaryColorCode ParseMilitaryColorCode(string code)
        {
            if (code.StartsWith("BLACK") && code.Length > 5)
                code = code.Substring(5);
            switch (code)
            {
                case "BLACK": return MilitaryColorCode.Black;
                case "BLU": return MilitaryColorCode.Blue;
                case "WHT": return MilitaryColorCode.White;
                case "GRN": return MilitaryColorCode.Green;
                case "YLO":
                case "YLO1":
                case "YLO2":
                    return MilitaryColorCode.Yellow;
                case "AMB": return MilitaryColorCode.Amber;
                case "RED": return MilitaryColorCode.Red;
                default:
                    Console.WriteLine(code);
                    throw new NotSupportedException();
            }
        }

    }
}
