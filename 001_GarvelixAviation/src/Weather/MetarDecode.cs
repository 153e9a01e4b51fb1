/*
 * Holds the decoded parts of one METAR report and fills them from its text. HydrateFrom splits the
 * bulletin into tokens and tests each against an ordered chain of patterns, so the first match
 * decides what a token means. Matched values go into the fields and lists, and unrecognised tokens
 * are collected in UndecodedTokens. Decoding stops at RMK, whose text becomes Remarks, or at a
 * trend word, from which the rest is kept undecoded. The static helpers turn day-hour-minute
 * groups into full UTC times relative to a base date.
 */
namespace Garvelix.Aviation.Weather
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;

    public class MetarDecode
    {
        private string undecodedTokens = null;
        private string remarks = null;
        private WindInformation wind = null;
        private VerticalVisibility verticalVisibility = null;
        private List<CloudInformation> cloudLayers;
        private List<WeatherInformation> weatherInformation;
        private List<VisibilityInformation> visibilityInformation;
        private TemperatureInformation temperatureInformation;
        /// <summary>
        /// The first visibility group without a direction; later groups are only added to the
        /// Visibility list.
        /// </summary>
        private VisibilityInformation prevailingVisibility;
        private List<RunwayVisualRange> runwayVisualRanges;
        private List<RunwaySurfaceConditions> runwaySurfaceConditions;

        private List<string> additionalAlerts;
        private bool closedDueSnow = false;
        private bool automatic = false;
        private bool noSignificantWeather = false;
        private MilitaryColorCode militaryColorCode = MilitaryColorCode.None;

        private DateTime observed = DateTime.MinValue;
        /// <summary>
        /// Set when the object is built, not read from the report.
        /// </summary>
        private DateTime recorded = DateTime.UtcNow;
        /// <summary>
        /// NaN means no usable pressure group was decoded. An A group is converted from hundredths
        /// of inHg to hPa, so A2992 gives 2992 × 0.338637 ≈ 1013.2.
        /// </summary>
        private float qnh = float.NaN;

        internal MetarDecode()
        {
            this.cloudLayers = new List<CloudInformation>();
            this.weatherInformation = new List<WeatherInformation>();
            this.visibilityInformation = new List<VisibilityInformation>();
            this.runwayVisualRanges = new List<RunwayVisualRange>();
            this.runwaySurfaceConditions = new List<RunwaySurfaceConditions>();
        }

        public string Remarks
        {
            get
            {
                return this.remarks;
            }
            internal set
            {
                this.remarks = value;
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
        /// Created on first read, so reports without alerts never allocate the list.
        /// </summary>
        public List<string> AdditionalAlerts
        {
            get
            {
                if (additionalAlerts == null)
                {
                    additionalAlerts = new List<string>();
                }
                return additionalAlerts;
            }
        }

        public bool Automatic
        {
            get
            {
                return this.automatic;
            }
            private set
            {
                this.automatic = value;
            }
        }

        public bool ClosedDueSnow
        {
            get
            {
                return this.closedDueSnow;
            }
            private set
            {
                this.closedDueSnow = value;
            }
        }

        public VerticalVisibility VerticalVisibility
        {
            get
            {
                return this.verticalVisibility;
            }
        }

        public CloudCoverageDescription CloudCoverage
        {
            get;
            private set;
        }

        public ICollection<RunwayVisualRange> RunwayVisualRanges
        {
            get
            {
                return this.runwayVisualRanges;
            }
        }

        public ICollection<RunwaySurfaceConditions> RunwaySurfaceConditions
        {
            get
            {
                return this.runwaySurfaceConditions;
            }
        }

        public VisibilityInformation PrevailingVisibility
        {
            get
            {
                return this.prevailingVisibility;
            }
        }

        public List<VisibilityInformation> Visibility
        {
            get
            {
                return this.visibilityInformation;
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
                return this.wind;
            }
        }

        public float Qnh
        {
            get
            {
                return this.qnh;
            }
            private set
            {
                this.qnh = value;
            }
        }

        public ICollection<CloudInformation> CloudLayers
        {
            get
            {
                return this.cloudLayers;
            }
        }

        public ICollection<WeatherInformation> Weather
        {
            get
            {
                return this.weatherInformation;
            }
        }

        public TemperatureInformation TemperatureInformation
        {
            get
            {
                return this.temperatureInformation;
            }
        }

        public static DateTime ParseWeatherReportMonth(string dayOfMonth)
        {
            return ParseWeatherReportMonth(DateTime.UtcNow.Date, dayOfMonth);
        }

        /// <summary>
        /// Resolves a day number to a date near baseDate. The day after baseDate wins if it
        /// matches. Otherwise a day not later than baseDate's day falls in baseDate's month, and a
        /// later day falls in the previous month. With base day 15: 16 gives the next day, 14 gives
        /// the 14th of the same month, and 20 gives the 20th of the previous month. A day that
        /// doesn't exist in the chosen month makes the DateTime constructor throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime ParseWeatherReportMonth(DateTime baseDate, string dayOfMonth)
        {
            int day = int.Parse(dayOfMonth);

            DateTime nextDate = baseDate.AddDays(1);

            if (day == nextDate.Day)
            {
                return nextDate;
            }

            if (day > baseDate.Day)
            {
                // Previous month.
                baseDate = baseDate.AddMonths(-1);
            }

            baseDate = new DateTime(baseDate.Year, baseDate.Month, day);
            baseDate = DateTime.SpecifyKind(baseDate, DateTimeKind.Utc);
            return baseDate;
        }

        public static DateTime ParseWeatherReportMonthHourMinute(string monthHourMinute)
        {
            return ParseWeatherReportMonthHourMinute(DateTime.UtcNow, monthHourMinute);
        }

        /// <summary>
        /// Expects six digits, DDHHMM. The day goes through ParseWeatherReportMonth and the hour
        /// and minute replace the time of day, so 151230 gives the resolved 15th at 12:30 UTC.
        /// </summary>
        public static DateTime ParseWeatherReportMonthHourMinute(DateTime baseDate, string monthHourMinute)
        {
            DateTime day = ParseWeatherReportMonth(baseDate, monthHourMinute.Substring(0, 2));
            day = new DateTime(day.Year, day.Month, day.Day, int.Parse(monthHourMinute.Substring(2, 2)), int.Parse(monthHourMinute.Substring(4, 2)), 0);
            day = DateTime.SpecifyKind(day, DateTimeKind.Utc);

            return day;
        }

        public string UndecodedTokens
        {
            get
            {
                return this.undecodedTokens;
            }
            private set
            {
                this.undecodedTokens = value;
            }
        }

        /// <summary>
        /// Joins tokens with single spaces in the order they were met.
        /// </summary>
        private void AddUndecodedToken(string part)
        {
            if (UndecodedTokens == null)
            {
                UndecodedTokens = part;
            }
            else
            {
                UndecodedTokens += " " + part;
            }
        }

        internal void HydrateFrom(string rawBulletin, string icaoCode)
        {
            MetarDecode decode = this;

            // Normalising CRLF first keeps every separator one character long, which the RMK and
            // trend offset sums below rely on.
            rawBulletin = rawBulletin.Replace("\r\n", "\n");

            // Runs before the split because the fractional group contains a space and would
            // otherwise become two tokens.
            rawBulletin = ReplaceAmericanFractionalVisibilityGroup(rawBulletin);

            // Consecutive separators produce empty tokens. They are skipped below but still
            // counted in the offset sums.
            string[] pass = rawBulletin.Split(new char[] { ' ', '\n', '\r', '\t' });

            for (int i = 0; i < pass.Length; ++i)
            {
                string s = pass[i];
                string ss = s;

                // If only '/' return
                bool returnSlash = true;
                for (int r = 0; r < ss.Length; ++r)
                {
                    if (ss[r] != '/')
                    {
                        returnSlash = false;
                        break;
                    }
                }

                // Tokens made only of slashes, such as ////, are skipped without being recorded.
                if (returnSlash || ss.Length == 0)
                {
                    continue;
                }

                if (ss == "NOSIG")
                {
                    decode.NoSignificantWeather = true;
                }
                else if (ss == "RMK")
                {
                    // Rebuilds the token's character offset as the sum of earlier token lengths
                    // plus one separator each, then skips the three letters of RMK. Everything
                    // after that becomes Remarks and decoding ends.
                    int index = 0;
                    for (int j = 0; j < i; ++j)
                    {
                        index += pass[j].Length + 1;
                    }

                    decode.Remarks = rawBulletin.Substring(index + 3).Trim();
                    return;
                }
                else if (Regex.IsMatch(ss, "TEMPO|BECMG|INTER"))
                {
                    // The pattern is not anchored, so any token that merely contains one of these
                    // words also stops decoding. The rest of the bulletin from that token on is
                    // added as a single undecoded string.
                    int index = 0;
                    for (int j = 0; j < i; ++j)
                    {
                        index += pass[j].Length + 1;
                    }

                    decode.AddUndecodedToken(rawBulletin.Substring(index));
                    return;
                }
                else if (ss == "METAR" || ss == "SPECI" || ss == icaoCode || ss == "COR" || ss == "AMD")
                {
                    // Ignore !
                    continue;
                }
                else if (ss == "WS" && i < pass.Length - 1 && pass[i + 1].StartsWith("RWY"))
                {
                    // Consumes the following token too; for example, WS RWY27 adds "Windshear
                    // runway 27".
                    string alert = "Windshear runway " + pass[i + 1].Substring(3);
                    this.AdditionalAlerts.Add(alert);
                    i++;
                }
                else if (Regex.IsMatch(ss, "^([0-9]{2})([0-9]{2})([0-9]{2})Z$", RegexOptions.IgnoreCase))
                {
                    // Only the first time group counts.
                    if (decode.observed == DateTime.MinValue)
                    {
                        decode.observed = ParseWeatherReportMonthHourMinute(ss.Substring(0, ss.Length - 1));
                    }
                }
                else if (Regex.IsMatch(ss, "^([0-9]{3}|VRB|///)([0-9]{2,3}|//)G?([0-9]{2,3})?(KT|MPS|KMH)$", RegexOptions.IgnoreCase))
                {
                    // A later wind group replaces the earlier object, and any variable range
                    // parsed onto the earlier one is lost with it.
                    decode.wind = WindInformation.Parse(ss);
                }
                else if (Regex.IsMatch(ss, "^([0-9]{3})V([0-9]{3})$", RegexOptions.IgnoreCase) && decode.wind != null)
                {
                    // Applies only once a wind group has been parsed. Before that, a group such as
                    // 180V240 falls through every branch and ends up undecoded.
                    decode.wind.ParseVariable(ss);
                }
                else if (Regex.IsMatch(ss, "^([0-9]{4})(N([EW]|DV)?|E|W|S[EW]?)?$") ||
                    Regex.IsMatch(ss, "^([0-9]{1,2})(/[0-9]{1,2})?SM$") ||
                    Regex.IsMatch(ss, "^([0-9]{1,2})KM$"))
                {
                    VisibilityInformation visibility = VisibilityInformation.Parse(ss);
                    if (!visibility.DirectionSpecified && decode.prevailingVisibility == null)
                    {
                        decode.prevailingVisibility = visibility;
                    }

                    // Every visibility group, the prevailing one included, is also appended here.
                    decode.Visibility.Add(visibility);
                }
                else if (Regex.IsMatch(ss, @"^R([0-9]{2})([A-Z]{1})?/((M|P)?([0-9]{3,4}))(V(M|P)?([0-9]{3,4}))?(D|U|N)?(FT)?$"))
                {
                    RunwayVisualRange rwyvisrange = RunwayVisualRange.Parse(ss);
                    // A range group that Parse rejects is dropped silently, unlike surface
                    // conditions below, which are recorded as undecoded.
                    if (rwyvisrange != null)
                    {
                        decode.runwayVisualRanges.Add(rwyvisrange);
                    }
                }
                else if (Regex.IsMatch(ss, "^" + global::Garvelix.Aviation.Weather.RunwaySurfaceConditions.REGEX + "$"))
                {
                    RunwaySurfaceConditions rwysurfcond = global::Garvelix.Aviation.Weather.RunwaySurfaceConditions.Parse(ss);
                    if (rwysurfcond != null)
                    {
                        decode.runwaySurfaceConditions.Add(rwysurfcond);
                    }
                    else
                    {
                        decode.AddUndecodedToken(ss);
                    }
                }
                else if (Regex.IsMatch(ss, "^Q(([0-9]{3,4})|////)$"))
                {
                    if (ss != "Q////")
                    {
                        // Q//// matches the pattern but leaves Qnh at NaN; Q1013 sets 1013.
                        decode.Qnh = float.Parse(ss.Substring(1), CultureInfo.InvariantCulture);
                    }
                }
                else if (Regex.IsMatch(ss, "^A([0-9]{4})$"))
                {
                    // Value is in hundredths of inHg
                    decode.Qnh = (float.Parse(ss.Substring(1), CultureInfo.InvariantCulture) * 0.338637f);
                }
                else if (Regex.IsMatch(ss, @"^" + CloudInformation.Regex + "$", RegexOptions.IgnoreCase))
                {
                    CloudInformation ci = CloudInformation.Parse(ss);
                    if (ci != null)
                    {
                        decode.cloudLayers.Add(ci);
                    }
                }
                else if (Regex.IsMatch(ss, "^VV((///)|([0-9]{3}))(CB|TCU)?$", RegexOptions.IgnoreCase))
                {
                    // A later VV group replaces an earlier one, so only one vertical visibility is
                    // kept; the temperature group below is handled the same way.
                    decode.verticalVisibility = global::Garvelix.Aviation.Weather.VerticalVisibility.Parse(ss);
                }
                else if (Regex.IsMatch(ss, "^" + global::Garvelix.Aviation.Weather.TemperatureInformation.Regex + "$"))
                {
                    decode.temperatureInformation = global::Garvelix.Aviation.Weather.TemperatureInformation.Parse(ss);
                }
                else if (Regex.IsMatch(ss, @"^(VC|RE)?(-|\+)?(MI|PR|BC|DR|BL|SH|TS|FZ)?((DZ|RA|SN|SG|IC|PL|GR|GS|UP)+)?(BR|FG|FU|VA|DU|SA|HZ|PY)?(PO|SQ|FC|SS)?$"))
                {
                    // Every part of this pattern is optional, which is why it comes after the more
                    // specific patterns that claim visibility, cloud and similar groups first.
                    decode.weatherInformation.AddRange(WeatherInformation.Parse(ss));
                }
                else if (Regex.IsMatch(ss, "NSC"))
                {
                    // NSC, and CAVOK below, are matched anywhere in the token and OR'ed into
                    // CloudCoverage, so several coverage flags can be set together.
                    decode.CloudCoverage |= CloudCoverageDescription.NoSignificantCloud;
                }
                else if (ss == "AUTO")
                {
                    decode.Automatic = true;
                }
                else if (Regex.IsMatch(ss, "(COR|RTD|CC[A-Z]|RR[A-Z])"))
                {
                    // Ignore these any of these tokens.
                }
                else if (Regex.IsMatch(ss, "CAVOK"))
                {
                    decode.CloudCoverage |= CloudCoverageDescription.Cavok;
                }
                else if (Regex.IsMatch(ss, "^(SKC|CLR|NCD)$", RegexOptions.IgnoreCase))
                {
                    decode.CloudCoverage |= CloudCoverageDescription.SkyClear;
                }
                else if (Regex.IsMatch(ss, "^(BLACK)?(BLU|WHT|GRN|YLO(1|2)?|AMB|RED)$", RegexOptions.IgnoreCase))
                {
                    // BLACK may prefix a colour, as in BLACKRED; ParseMilitaryColorCode strips the
                    // prefix and keeps the colour.
                    decode.MilitaryColorCode = ParseMilitaryColorCode(ss);
                }
                else if (ss == "SNOCLO")
                {
                    decode.ClosedDueSnow = true;
                }
                else
                {
                    decode.AddUndecodedToken(ss);
                }
            }
        }

        internal static string ReplaceAmericanFractionalVisibilityGroup(string metarData)
        {
            // Only a whole number and a fraction of one digit each, separated by a space, are
            // rewritten. For example, 1 1/2SM gives 1 + 1/2 = 1.5 miles × 1609.344 = 2414.016 m,
            // formatted as 2414, which then matches the four-digit visibility pattern. A lone
            // fraction such as 1/2SM is left for the SM pattern.
            Match match = Regex.Match(metarData, @"\b([0-9]{1}) ([0-9]{1})/([0-9]{1})SM\b");
            if (match.Success)
            {
                // Is there a fraction somewhere, if so load it.
                float visibility = int.Parse(match.Value.Substring(0, 1)) + (float)int.Parse(match.Value.Substring(2, 1)) / (float)int.Parse(match.Value.Substring(4, 1));
                // Convert miles to meters.
                visibility *= 1609.344f;
                metarData = Regex.Replace(metarData, @"\b([0-9]{1}) ([0-9]{1})/([0-9]{1})SM\b", visibility.ToString("0000"));
            }

            return metarData;
        }

        private static MilitaryColorCode ParseMilitaryColorCode(string code)
        {
            // The length check leaves a bare BLACK intact so it reaches its own case.
            if (code.StartsWith("BLACK") && code.Length > 5)
            {
                code = code.Substring(5);
            }

            switch (code)
            {
                case "BLACK": return global::Garvelix.Aviation.Weather.MilitaryColorCode.Black;
                case "BLU": return global::Garvelix.Aviation.Weather.MilitaryColorCode.Blue;
                case "WHT": return global::Garvelix.Aviation.Weather.MilitaryColorCode.White;
                case "GRN": return global::Garvelix.Aviation.Weather.MilitaryColorCode.Green;
                case "YLO":
                case "YLO1":
                case "YLO2": return global::Garvelix.Aviation.Weather.MilitaryColorCode.Yellow;
                case "AMB": return global::Garvelix.Aviation.Weather.MilitaryColorCode.Amber;
                case "RED": return global::Garvelix.Aviation.Weather.MilitaryColorCode.Red;
            }

            Console.WriteLine(code);

            // Thrown for any code outside the switch. Coming from HydrateFrom, it ends decoding,
            // and Metar.Decode swallows it and keeps what was decoded so far.
            throw new NotSupportedException();
        }
    }
}
