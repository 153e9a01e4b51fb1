/*
 * Wraps one raw METAR or SPECI bulletin together with its reporting station and observation time,
 * which Parse pulls from the text. Parse accepts an optional first line carrying the observation
 * time; without it, the first day-hour-minute group ending in Z supplies the time. The full decode
 * is built on the first access to Decode and then reused. A bulletin whose station or time cannot
 * be found yields null instead of a Metar.
 */
using Garvelix.Aviation.Managers;
using System;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
    public class Metar
    {
        private IcaoEntity entity;
        private DateTime observed;
        private string rawBulletin;

        private MetarDecode decode;
        public static DateTime Datum = DateTime.SpecifyKind(new DateTime(2013, 1, 1), DateTimeKind.Utc);
        public static DateTime Datum2 = DateTime.SpecifyKind(new DateTime(2016, 1, 1), DateTimeKind.Utc);

        private Metar(IcaoEntity entity, DateTime observed, string rawBulletin)
        {
            this.entity = entity;
            this.observed = observed;
            this.rawBulletin = rawBulletin;
        }

        public static Metar Parse(string rawBulletin)
        {
            // NUL characters are removed before trimming, so padding cannot upset the header and
            // token checks below.
            if (rawBulletin.IndexOf('\0') != -1)
                rawBulletin = rawBulletin.Replace("\0", string.Empty);
            rawBulletin = rawBulletin.Trim();

            IcaoEntity entity = null;
            DateTime observed = DateTime.MinValue;
            // Look for a header with the observation time, such as "2013/01/17 15:45".
            if (rawBulletin.Length > 17 && rawBulletin[16] == '\r' && rawBulletin[17] == '\n')
            {
                // The header must fill exactly sixteen characters followed by CRLF. Only when it
                // parses are those eighteen characters cut from the stored bulletin; otherwise the
                // text is kept whole.
                string firstLine = rawBulletin.Substring(0, 16);
                if (DateTime.TryParseExact(firstLine, "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out observed))
                {
                    observed = DateTime.SpecifyKind(observed, DateTimeKind.Utc);
                    rawBulletin = rawBulletin.Substring(18);
                }
                else
                {
                    observed = DateTime.MinValue;
                }
            }
            // Grab the ICAO identifier for the reporting station and a timestamp.
            for (int index = 0; ; )
            {
                string token = SigmetHeader.GetNextToken(rawBulletin, ref index);
                if (token.Length == 0)
                    break;
                // Only the first four-character token that passes IsValidIdentifier becomes the
                // station.
                if (token.Length == 4 && entity == null && IcaoEntity.IsValidIdentifier(token))
                    entity = IcaoEntity.GetIcaoEntity(token);
                // This is used only when no header time was found. A token such as "171545Z"
                // becomes day 17 at 15:45 UTC, with month and year worked out relative to the
                // current UTC date by ParseWeatherReportMonthHourMinute.
                if (observed == DateTime.MinValue && token.Length == 7 && Char.IsDigit(token, 0) && Char.IsDigit(token, 1) && Char.IsDigit(token, 2) && Char.IsDigit(token, 3) && Char.IsDigit(token, 4) && Char.IsDigit(token, 5) && token[6] == 'Z')
                {
                    observed = MetarDecode.ParseWeatherReportMonthHourMinute(token.Substring(0, token.Length - 1));
                }
                // Scanning stops once both values are known, so later groups are not examined
                // here.
                if (entity != null && observed != DateTime.MinValue)
                    break;
            }
            // Either value missing gives null, including for an empty or whitespace-only bulletin.
            if (entity != null && observed != DateTime.MinValue)
                return new Metar(entity, observed, rawBulletin);
            return null;
        }

        public IcaoEntity Entity
        {
            get
            {
                return entity;
            }
        }

        public DateTime Observed
        {
            get
            {
                return observed;
            }
        }

        public string RawBulletin
        {
            get
            {
                return rawBulletin;
            }
        }

        /// <summary>
        /// The kind of report, "SPECI" for a special report and otherwise "METAR".
        /// </summary>
        public string BulletinType
        {
            get { return rawBulletin.StartsWith("SPECI", StringComparison.Ordinal) ? "SPECI" : "METAR"; }
        }

        public override string ToString()
        {
            return RawBulletin;
        }

        /// <summary>
        /// Static, so every instance's lazy decode shares this one lock.
        /// </summary>
        private static object decodeSync = new Object();

        /// <summary>
        /// Passing the station identifier lets HydrateFrom skip that token. Any exception from
        /// decoding is swallowed and the partly filled decode is cached anyway, so later calls
        /// return the same object and never retry.
        /// </summary>
        public MetarDecode Decode
        {
            get
            {
                lock (decodeSync)
                {
                    if (decode == null)
                    {
                        decode = new MetarDecode();
                        try
                        {
                            decode.HydrateFrom(rawBulletin, Entity.Identifier);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return decode;
            }
        }

        /// <summary>
        /// True once nine hours or more have passed between the observation time and the current
        /// UTC clock.
        /// </summary>
        public bool ShouldDiscard()
        {
            return (DateTime.UtcNow - Observed).TotalHours >= 9;
        }
    }
}
