/*
 * Parses, stores and reloads aviation weather bulletins, meaning SIGMET headers with their bodies
 * and TAF bulletins. SigmetHeader.Parse reads the header through GetNextToken, a tokenizer that
 * moves a shared position index forward by reference, and Taf.Parse uses the same tokenizer.
 * Sigmet writes itself to a versioned binary layout, and Deserialize must read the fields back in
 * exactly the order Serialize writes them. Sigmet also derives readable text and a vertical extent
 * from the free-text body. Taf scans tokens until it has a station, an issue time and a validity
 * window, and it builds its decode lazily under one lock shared by every instance.
 */
using Garvelix.Mapping;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Weather
{
    public class SigmetHeader
    {
        private DateTime received;
        private IcaoEntity atsUnit;
        private IcaoEntity issuingMwo;
        private string sequenceNumber;
        private DateTime validFrom;
        private DateTime validTo;

        public SigmetHeader(DateTime received, IcaoEntity atsUnit, string sequenceNumber, DateTime validFrom, DateTime validTo, IcaoEntity issuingMwo)
        {
            this.received = received;
            this.atsUnit = atsUnit;
            this.sequenceNumber = sequenceNumber;
            this.validFrom = validFrom;
            this.validTo = validTo;
            this.issuingMwo = issuingMwo;
        }

        /// <summary>
        /// Expects these tokens in a fixed order: an ATS unit identifier, the literal SIGMET, a
        /// sequence number, the literal VALID, a DDHHMM/DDHHMM timegroup and the issuing MWO. A
        /// FormatException is thrown for a missing one, except the MWO, which gets a fallback.
        /// </summary>
        public static SigmetHeader Parse(DateTime received, string header)
        {
            int position = 0;

            string token = SigmetHeader.GetNextToken(header, ref position);
            if (!IcaoEntity.IsValidIdentifier(token))
                throw new FormatException("No ATS unit.");
            IcaoEntity atsUnit = IcaoEntity.GetIcaoEntity(token);

            token = SigmetHeader.GetNextToken(header, ref position);
            if (token != "SIGMET")
                throw new FormatException("No SIGMET token.");

            string sequenceNumber = SigmetHeader.GetNextToken(header, ref position);

            token = SigmetHeader.GetNextToken(header, ref position);
            if (token != "VALID")
                throw new FormatException("No VALID token.");

            string validityToken = SigmetHeader.GetTimegroupToken(header, ref position);
            // MetarDecode resolves the first six characters of the 13-character timegroup against
            // the received time, and the result is then marked as UTC.
            DateTime start = MetarDecode.ParseWeatherReportMonthHourMinute(received, validityToken.Substring(0, 6));
            start = DateTime.SpecifyKind(start, DateTimeKind.Utc);
            // Index 6 holds the slash, so the end group is characters 7 to 12. For example,
            // "291800/300200" gives "291800" as the start and "300200" as the end.
            DateTime end = SigmetHeader.GetValidUntilDateTimeDHM(start, validityToken.Substring(7, 6));
            // Swapping makes sure ValidFrom is never later than ValidTo. An end equal to the start
            // swaps to the same pair.
            if (end <= start)
            {
                DateTime ex = end;
                end = start;
                start = ex;
            }

            // A trailing dash is trimmed, so "ABCD-" becomes "ABCD". An unrecognised identifier
            // falls back to the literal "XXXX" rather than failing the whole header.
            token = SigmetHeader.GetNextToken(header, ref position).TrimEnd('-');
            if (!IcaoEntity.IsValidIdentifier(token))
                token = "XXXX";
            IcaoEntity issuingMwo = IcaoEntity.GetIcaoEntity(token);

            return new SigmetHeader(received, atsUnit, sequenceNumber, start, end, issuingMwo);
        }

        /// <summary>
        /// Accepts three spacings of the same group: one token "DDHHMM/DDHHMM", three tokens
        /// "DDHHMM / DDHHMM", or two tokens "DDHHMM /DDHHMM". Any result that is not 13 characters
        /// with the slash at index 6 throws, so "DDHHMM/ DDHHMM" fails because its first token is 7
        /// characters long.
        /// </summary>
        public static string GetTimegroupToken(string header, ref int position)
        {
            string token = SigmetHeader.GetNextToken(header, ref position);
            if (token.Length == 6)
            {
                string tokenPart = SigmetHeader.GetNextToken(header, ref position);
                if (tokenPart == "/")
                {
                    token += tokenPart;
                    tokenPart = SigmetHeader.GetNextToken(header, ref position);
                    if (tokenPart.Length == 6)
                        token += tokenPart;
                    else
                        throw new FormatException("Broken valid from/to.");
                }
                else if ((tokenPart.Length == 7) && (tokenPart[0] == '/'))
                    token += tokenPart;
                else
                    throw new FormatException("Broken valid from/to.");
            }
            if ((token.Length != (6 + 1 + 6)) || (token[6] != '/'))
                throw new FormatException("No timegroup token.");
            return token;
        }

        /// <summary>
        /// Builds the end time from a DDHHMM group by walking forward from validFrom. Hour 24 is
        /// rolled over to 00 on the next day, wrapping to day 1 after the last day of validFrom's
        /// month.
        /// </summary>
        public static DateTime GetValidUntilDateTimeDHM(DateTime validFrom, string timegroupDayHourMinute)
        {
            if (timegroupDayHourMinute.Length != 6) throw new ArgumentException();
            int day = Int32.Parse(timegroupDayHourMinute.Substring(0, 2), CultureInfo.InvariantCulture);
            if ((day < 1) || (day > 31)) throw new InvalidOperationException();
            int hour = Int32.Parse(timegroupDayHourMinute.Substring(2, 2), CultureInfo.InvariantCulture);
            if ((hour < 0) || (hour > 24)) throw new InvalidOperationException();
            int minute = Int32.Parse(timegroupDayHourMinute.Substring(4, 2), CultureInfo.InvariantCulture);
            if ((minute < 0) || (minute > 59)) throw new InvalidOperationException();
            if (hour == 24)
            {
                day++;
                if (day > DateTime.DaysInMonth(validFrom.Year, validFrom.Month))
                    day = 1;
                hour = 0;
            }
            // Stepping a day at a time finds the first date on or after validFrom with the wanted
            // day number. For example, validFrom 30 Jan 22:00 with "010600" gives 1 Feb 06:00. If
            // validFrom's own day matches, the result can fall earlier than validFrom on that same
            // date, and Parse then swaps the two.
            DateTime dt = validFrom;
            while (dt.Day != day)
                dt = dt.AddDays(1);
            // Hour is 0 to 23 here because of the rollover above, and seconds are always zero.
            dt = new DateTime(dt.Year, dt.Month, dt.Day, hour, minute, 0);
            dt = DateTime.SpecifyKind(dt, DateTimeKind.Utc);
            return dt;
        }

        /// <summary>
        /// Skips leading spaces, CRs and LFs, then returns the text up to the next space, CR, LF or
        /// '='. The delimiter itself is consumed. Tabs are not separators. It returns an empty
        /// string at the end of the input, and also when a second '=' follows the first, which
        /// callers treat as the end.
        /// </summary>
        internal static string GetNextToken(string s, ref int position)
        {
            // check for done
            if ((position >= s.Length))
                return string.Empty;

            // eat whitespace
            while ((position < s.Length) && ((s[position] == ' ') || (s[position] == '\r') || (s[position] == '\n')))
                position++;

            // find end point
            int next = s.IndexOfAny(new char[] { ' ', '\r', '\n', '=' }, position);
            // Without a delimiter, the token runs to the end of the string.
            if (next == -1)
                next = s.Length;

            // return token
            string token = s.Substring(position, next - position);
            // Moving past the delimiter can put position at Length + 1, and the first check then
            // ends any further calls with an empty string.
            position = next + 1;
            return token;
        }

        public DateTime Received
        {
            get { return received; }
        }
        public IcaoEntity AtsUnit
        {
            get { return atsUnit; }
        }
        public string SequenceNumber
        {
            get { return sequenceNumber; }
        }
        public DateTime ValidFrom
        {
            get { return validFrom; }
        }
        public DateTime ValidTo
        {
            get { return validTo; }
        }
        public IcaoEntity IssuingMwo
        {
            get { return issuingMwo; }
        }
    }

    public class Sigmet
    {
        public static DateTime Datum  = DateTime.SpecifyKind(new DateTime(2015, 1, 1), DateTimeKind.Utc);
        public static DateTime Datum2 = DateTime.SpecifyKind(new DateTime(2016, 1, 1), DateTimeKind.Utc);

        private SigmetHeader header;
        private IcaoEntity targetFir;
        private string affectedAreaName;
        private string body;

        public Sigmet(SigmetHeader header, IcaoEntity targetFir, string affectedAreaName, string body)
        {
            this.header = header;
            this.targetFir = targetFir;
            this.affectedAreaName = affectedAreaName;
            this.body = body;
        }

        /// <summary>
        /// True once the validity end is more than one hour earlier than the current UTC time.
        /// </summary>
        public bool ShouldDiscard()
        {
            return header.ValidTo < DateTime.UtcNow.AddHours(-1);
        }

        /// <summary>
        /// Times are written as Windows file times. Entities are written as raw bytes with no
        /// length prefix, and strings use BinaryWriter's length prefix. Deserialize reads exactly
        /// three bytes per entity, so the two stay aligned only if ToBytes produces three.
        /// </summary>
        public void Serialize(BinaryWriter writer, int version)
        {
            writer.Write(header.Received.ToFileTimeUtc());
            writer.Write(header.AtsUnit.ToBytes());
            writer.Write(header.SequenceNumber);
            writer.Write(header.ValidFrom.ToFileTimeUtc());
            writer.Write(header.ValidTo.ToFileTimeUtc());
            writer.Write(header.IssuingMwo.ToBytes());
            writer.Write(TargetFir.ToBytes());
            // Version 1 has no area field, so a non-empty area name is folded into the body as
            // "FIR AREA BODY". Reading that data back gives an empty area name and this combined
            // text as the body. Versions below 1 write nothing after the target FIR.
            if (version == 1)
            {
                if (AffectedAreaName.Length == 0)
                    writer.Write(Body);
                else
                    writer.Write(targetFir.Identifier + " " + AffectedAreaName + " " + Body);
            }
            else if (version >= 2)
            {
                writer.Write(AffectedAreaName);
                writer.Write(Body);
            }
        }

        /// <summary>
        /// Mirrors Serialize field by field. Versions below 1 throw NotSupportedException, but only
        /// after the header and target FIR have already been consumed from the reader.
        /// </summary>
        public static Sigmet Deserialize(BinaryReader reader, int version)
        {
            DateTime received = DateTime.FromFileTimeUtc(reader.ReadInt64());
            IcaoEntity atsUnit = IcaoEntity.FromBytes(reader.ReadBytes(3), 0);
            string seqNumber = reader.ReadString();
            DateTime validFrom = DateTime.FromFileTimeUtc(reader.ReadInt64());
            DateTime validTo = DateTime.FromFileTimeUtc(reader.ReadInt64());
            IcaoEntity issuingMwo = IcaoEntity.FromBytes(reader.ReadBytes(3), 0);
            SigmetHeader header = new SigmetHeader(received, atsUnit, seqNumber, validFrom, validTo, issuingMwo);
            IcaoEntity targetFir = IcaoEntity.FromBytes(reader.ReadBytes(3), 0);
            if (version == 1)
            {
                string body = reader.ReadString();
                return new Sigmet(header, targetFir, string.Empty, body);
            }
            else if (version >= 2)
            {
                string affectedAreaName = reader.ReadString();
                string body = reader.ReadString();
                return new Sigmet(header, targetFir, affectedAreaName, body);
            }
            else throw new NotSupportedException();
        }

        public SigmetHeader Header
        {
            get { return header; }
        }
        public IcaoEntity TargetFir
        {
            get { return targetFir; }
        }
        public string AffectedAreaName
        {
            get { return affectedAreaName; }
        }
        public string Body
        {
            get { return body; }
        }

        /// <summary>
        /// The body in its friendly form (see GetFriendlyParts): the phenomenon, then the rest.
        /// </summary>
        public string DecodedBody
        {
            get
            {
                // When no FORECAST or OBSERVED keyword is found, the phenomenon comes back null
                // and the body is returned unchanged.
                string decodedPhenomenon, decodedBody;
                GetFriendlyParts(body, out decodedPhenomenon, out decodedBody);
                return decodedPhenomenon == null ? decodedBody : decodedPhenomenon + ": " + decodedBody;
            }
        }

        /// <summary>
        /// Splits the body at the first " FORECAST ", searched case-insensitively, or failing that
        /// at the first " OBSERVED ". The text before the split is lower-cased and then
        /// title-cased. The rest starts at the keyword and gets an upper-case first letter. For
        /// example, "SEV TURB FORECAST AT FL300" gives "Sev Turb" and "FORECAST AT FL300". FORECAST
        /// wins even when OBSERVED appears earlier.
        /// </summary>
        public static void GetFriendlyParts(string originalBody, out string decodedPhenomenon, out string decodedBody)
        {
            decodedBody = originalBody;
            int forecast = decodedBody.IndexOf(" FORECAST ", StringComparison.InvariantCultureIgnoreCase);
            if (forecast == -1)
                forecast = decodedBody.IndexOf(" OBSERVED ", StringComparison.InvariantCultureIgnoreCase);
            if (forecast != -1)
            {
                decodedPhenomenon = decodedBody.Substring(0, forecast);
                decodedPhenomenon = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(decodedPhenomenon.ToLowerInvariant());
                decodedBody = decodedBody.Substring(forecast + 1);
                if (Char.IsLower(decodedBody, 0))
                {
                    char upper = Char.ToUpper(decodedBody[0]);
                    decodedBody = upper + decodedBody.Substring(1);
                }
            }
            else
            {
                decodedPhenomenon = null;
            }
        }

        /// <summary>
        /// Line endings are normalised to LF first so that the index arithmetic below can assume
        /// single-character separators.
        /// </summary>
        public VerticalGeometry GetVerticalGeometry(bool defaultToSurfaceToUnlimited)
        {
            string body = this.body.Replace("\r\n", "\n");
            try
            {
                VerticalGeometry? retval = null;
                // Alternation binds loosest, so the leading \b applies only to the SFC branch and
                // the trailing \b only to the FT branch. The FL and M branches can match inside
                // longer words.
                MatchCollection matches = Regex.Matches(body, @"\bSFC|FL([0-9]{1,3})|([0-9]{1,4})M|([0-9]{1,5})FT\b");
                // Two matches count as a range only when one character separates them, as in
                // "SFC/FL100", or when exactly " AND " separates them. Otherwise the result stays
                // null.
                if (matches.Count == 2)
                {
                    bool nextToEachOther = matches[1].Index == (matches[0].Index + matches[0].Length + 1);
                    string between = body.Substring(matches[0].Index + matches[0].Length, matches[1].Index - matches[0].Index - matches[0].Length);
                    bool and = (between == " AND ");
                    if (nextToEachOther || and)
                    {
                        VerticalPosition lower = VerticalPosition.Parse(matches[0].Value);
                        VerticalPosition upper = VerticalPosition.Parse(matches[1].Value);
                        // The pair is sorted by altitude, so the textual order of the two levels
                        // does not matter.
                        retval = CorrectLowerAndUpper(lower, upper);
                    }
                }
                else if ((matches.Count == 1) && matches[0].Value.StartsWith("FL") && (body.Length > matches[0].Index + matches[0].Value.Length) && (body[matches[0].Index + matches[0].Value.Length] == '/'))
                {
                    // Reads a shortened second flight level after the slash, running up to the
                    // next whitespace. For example, "FL250/300" gives FL250 and FL300. Non-numeric
                    // text after the slash leaves the result null.
                    int secondSlash = body.IndexOfAny(new char[] { ' ', '\r', '\n', '\t' }, matches[0].Index);
                    if (secondSlash == -1)
                        secondSlash = body.Length;
                    string bottomString = body.Substring(matches[0].Index + matches[0].Length + 1, secondSlash - matches[0].Index - matches[0].Length - 1);
                    int bottom;
                    if (Int32.TryParse(bottomString, NumberStyles.Integer, CultureInfo.InvariantCulture, out bottom))
                    {
                        VerticalPosition lower = VerticalPosition.Parse(matches[0].Value);
                        VerticalPosition upper = VerticalPosition.FlightLevel(bottom);
                        retval = CorrectLowerAndUpper(lower, upper);
                    }
                }
                else if ((matches.Count == 1) && (matches[0].Value.EndsWith("FT") || matches[0].Value.EndsWith("M")) && (matches[0].Index >= 10) && (body[matches[0].Index - 1] == '/'))
                {
                    // Handles a bare number before a slash followed by a unit, as in "
                    // 1000/5000FT". The backward search starts two characters before the match so
                    // that it skips the slash, and the index guard keeps that start non-negative.
                    int secondSpace = body.LastIndexOfAny(new char[] { ' ', '\r', '\n', '\t' }, matches[0].Index - 2);
                    if (secondSpace != -1)
                    {
                        string bottomString = body.Substring(secondSpace + 1, matches[0].Index - secondSpace - 2);
                        int bottom;
                        if (Int32.TryParse(bottomString, NumberStyles.Integer, CultureInfo.InvariantCulture, out bottom))
                        {
                            VerticalPosition upper = VerticalPosition.Parse(matches[0].Value);
                            VerticalPosition lower;
                            // The lower value takes the upper value's unit: metres are re-parsed
                            // with an M suffix, and otherwise VerticalPosition.Altitude is used.
                            if (matches[0].Value.EndsWith("M"))
                                lower = VerticalPosition.Parse(bottomString + "M");
                            else
                                lower = VerticalPosition.Altitude(bottom);
                            retval = CorrectLowerAndUpper(lower, upper);
                        }
                    }
                }
                else if (matches.Count == 1)
                {
                    // A single level is qualified by the word right before it, which is assumed to
                    // be separated by exactly one character. ABV gives level to unlimited, and TOP
                    // or BLW gives surface to level. A level standing alone as a
                    // whitespace-bounded word gives a zero-thickness range at that level.
                    int secondSpace = body.LastIndexOfAny(new char[] { ' ', '\r', '\n', '\t' }, matches[0].Index - 2);
                    if (secondSpace != -1)
                    {
                        string previous = body.Substring(secondSpace + 1, matches[0].Index - secondSpace - 2);
                        if (previous == "ABV")
                            retval = new VerticalGeometry(VerticalPosition.Parse(matches[0].Value), VerticalPosition.Unlimited);
                        else if (previous == "TOP" || previous == "BLW")
                            retval = new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Parse(matches[0].Value));
                        else if (((body.Length > matches[0].Index + matches[0].Length) && Char.IsWhiteSpace(body, matches[0].Index + matches[0].Length) || (body.Length == matches[0].Index + matches[0].Length)) && (matches[0].Index > 0) && Char.IsWhiteSpace(body, matches[0].Index - 1))
                        {
                            VerticalPosition vp = VerticalPosition.Parse(matches[0].Value);
                            retval = new VerticalGeometry(vp, vp);
                        }
                    }
                }
                // With nothing recognised, the result is null unless the caller asked for the
                // surface-to-unlimited default.
                if ((retval == null) && defaultToSurfaceToUnlimited)
                    retval = new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Unlimited);
                return retval;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the normalised body as its message and the original
                // exception kept as the inner exception.
                throw new Exception(body, ex);
            }
        }

        /// <summary>
        /// Puts the position with the smaller GetAltitude(0) first. On a tie, vp2 becomes the lower
        /// bound.
        /// </summary>
        private static VerticalGeometry CorrectLowerAndUpper(VerticalPosition vp1, VerticalPosition vp2)
        {
            if (vp1.GetAltitude(0) < vp2.GetAltitude(0))
                return new VerticalGeometry(vp1, vp2);
            else
                return new VerticalGeometry(vp2, vp1);
        }
    }

    public class Taf
    {
        private IcaoEntity entity;
        private DateTime forecast;
        private DateTime fromDate;
        private DateTime toDate;
        private string rawBulletin;
        private TafDecode decode;

        private Taf(IcaoEntity entity, DateTime forecast, DateTime fromDate, DateTime toDate, string rawBulletin)
        {
            this.entity = entity;
            this.forecast = forecast;
            this.fromDate = fromDate;
            this.toDate = toDate;
            this.rawBulletin = rawBulletin;
        }

        /// <summary>
        /// Strips NUL characters and trims the text, then takes the station, issue time and
        /// validity window from the first matching tokens. It returns null if any of the three is
        /// never found.
        /// </summary>
        public static Taf Parse(string rawBulletin)
        {
            if (rawBulletin.IndexOf('\0') != -1)
                rawBulletin = rawBulletin.Replace("\0", string.Empty);
            rawBulletin = rawBulletin.Trim();
            IcaoEntity entity = null;
            DateTime forecast = DateTime.MinValue;
            DateTime fromDate = DateTime.MinValue;
            DateTime toDate = DateTime.MinValue;
            // An optional first line of exactly 16 characters in "yyyy/MM/dd HH:mm" form, followed
            // by CRLF, gives the issue time directly.
            if ((rawBulletin.Length > 17) && (rawBulletin[16] == '\r') && (rawBulletin[17] == '\n'))
            {
                string xapTime = rawBulletin.Substring(0, 16);
                if (DateTime.TryParseExact(xapTime, "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out forecast))
                {
                    forecast = DateTime.SpecifyKind(forecast, DateTimeKind.Utc);
                    // The date line and its CRLF, 18 characters in all, are removed from the
                    // stored bulletin.
                    rawBulletin = rawBulletin.Substring(18);
                }
                else
                    forecast = DateTime.MinValue;
            }
            int position = 0;
            while (true)
            {
                string token = SigmetHeader.GetNextToken(rawBulletin, ref position);
                if (token.Length == 0)
                    break;
                // Only the first 4-character valid identifier is taken as the station, and later
                // ones are ignored.
                if (token.Length == 4 && entity == null && IcaoEntity.IsValidIdentifier(token))
                    entity = IcaoEntity.GetIcaoEntity(token);
                if (forecast == DateTime.MinValue)
                {
                    // A DDHHMMZ token, such as "291130Z", supplies the issue time only when the
                    // optional date line did not.
                    if (token.Length == 7 && Char.IsDigit(token, 0) && Char.IsDigit(token, 1) && Char.IsDigit(token, 2) && Char.IsDigit(token, 3) && Char.IsDigit(token, 4) && Char.IsDigit(token, 5) && token[6] == 'Z')
                        forecast = MetarDecode.ParseWeatherReportMonthHourMinute(token.Substring(0, token.Length - 1));
                }
                if ((fromDate == DateTime.MinValue) && (toDate == DateTime.MinValue))
                {
                    // The first DDHH/DDHH token, such as "2912/3018", sets both ends of the
                    // validity window.
                    if (token.Length == 9 && Char.IsDigit(token, 0) && Char.IsDigit(token, 1) && Char.IsDigit(token, 2) && Char.IsDigit(token, 3) && token[4] == '/' && Char.IsDigit(token, 5) && Char.IsDigit(token, 6) && Char.IsDigit(token, 7) && Char.IsDigit(token, 8))
                    {
                        int fromDateDay = Int32.Parse(token.Substring(0, 2));
                        int fromDateHour = Int32.Parse(token.Substring(2, 2));
                        int toDateDay = Int32.Parse(token.Substring(5, 2));
                        int toDateHour = Int32.Parse(token.Substring(7, 2));
                        // If the validity group comes before the issue-time group, forecast is
                        // still DateTime.MinValue here, and both the month length and the forward
                        // resolution below then use that value.
                        if (fromDateHour == 24)
                        {
                            fromDateDay++;
                            if (fromDateDay > DateTime.DaysInMonth(forecast.Year, forecast.Month))
                                fromDateDay = 1;
                            fromDateHour = 0;
                        }
                        if (toDateHour == 24)
                        {
                            toDateDay++;
                            if (toDateDay > DateTime.DaysInMonth(forecast.Year, forecast.Month))
                                toDateDay = 1;
                            toDateHour = 0;
                        }
                        if (!(fromDateHour >= 0 && fromDateHour <= 24 && toDateHour >= 0 && toDateHour <= 24
                            && fromDateDay >= 1 && fromDateDay <= 31 && toDateDay >= 1 && toDateDay <= 31))
                        {
                            // Skipping leaves both dates unset, so a later well-formed group can
                            // still be used.
                            continue; // skip bogus format
                        }
                        // Both ends are resolved forward from the issue time, so a day number can
                        // land in the following month.
                        fromDate = TafDecode.GetForwardDateTime(forecast, fromDateDay, fromDateHour);
                        toDate = TafDecode.GetForwardDateTime(forecast, toDateDay, toDateHour);
                    }
                }
                // Stops scanning as soon as all four values are known, so later tokens are never
                // examined.
                if (entity != null && forecast != DateTime.MinValue && fromDate != DateTime.MinValue && toDate != DateTime.MinValue)
                {
                    break;
                }
            }
            if (entity != null && forecast != DateTime.MinValue && fromDate != DateTime.MinValue && toDate != DateTime.MinValue)
                return new Taf(entity, forecast, fromDate, toDate, rawBulletin);
            else
                return null;
        }

        public IcaoEntity Entity
        {
            get { return entity; }
        }
        public DateTime Forecast
        {
            get { return forecast; }
        }
        public DateTime FromDate
        {
            get { return fromDate; }
        }
        public DateTime ToDate
        {
            get { return toDate; }
        }
        public string RawBulletin
        {
            get { return rawBulletin; }
        }
        public override string ToString()
        {
            return RawBulletin;
        }
        public TafDecode Decode
        {
            get
            {
                // The decode is built at most once per instance, under a lock shared by all
                // instances, so decodes of different bulletins wait on each other.
                lock (Taf.decodeSync)
                {
                    if (decode == null)
                    {
                        decode = new TafDecode();
                        try
                        {
                            // Without a debugger attached, a hydration failure is swallowed and
                            // the partly filled decode is cached and returned. Even when the
                            // exception is rethrown, the field is already set, so later calls
                            // return that decode without retrying.
                            decode.HydrateFrom(this, rawBulletin);
                        }
                        catch
                        {
                            if (Debugger.IsAttached)
                                throw;
                        }
                    }
                }
                return decode;
            }
        }

        public bool ShouldDiscard()
        {
            // True once at least an hour has passed since ToDate. Sigmet's check is strict, while
            // this one includes exactly one hour.
            return (DateTime.UtcNow - ToDate).TotalHours >= 1;
        }

        /// <summary>
        /// A single static lock object guards lazy decoding for every Taf.
        /// </summary>
        static private object decodeSync = new object();
    }
}
