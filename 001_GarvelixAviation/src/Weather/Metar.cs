/*
 * Reads a station, an observation time and the bulletin text from a raw METAR, and leaves the full
 * decode until it is asked for. Parse removes NUL characters, accepts an optional leading
 * timestamp line, then scans tokens until both the station and a time are known; if either is
 * missing it returns null. Decode builds a MetarDecode on first access and caches it on the
 * instance, and ShouldDiscard ages reports out after nine hours.
 */
namespace Garvelix.Aviation.Weather
{
    using System;
    using System.Globalization;

    public class Metar
    {
        public static DateTime Datum = DateTime.SpecifyKind(new DateTime(2013, 1, 1), DateTimeKind.Utc);
        public static DateTime Datum2 = DateTime.SpecifyKind(new DateTime(2016, 1, 1), DateTimeKind.Utc);

        private IcaoEntity entity;
        private DateTime observed;
        private string rawBulletin;
        private MetarDecode decode;
        private static object decodeSync = new object();

        private Metar(IcaoEntity entity, DateTime observed, string rawBulletin)
        {
            this.entity = entity;
            this.observed = observed;
            this.rawBulletin = rawBulletin;
        }

        public static Metar Parse(string rawBulletin)
        {
            if (rawBulletin.IndexOf('\0') != -1)
            {
                rawBulletin = rawBulletin.Replace("\0", string.Empty);
            }

            rawBulletin = rawBulletin.Trim();

            IcaoEntity entity = null;
            DateTime observed = DateTime.MinValue;
            // A leading 16-character line in yyyy/MM/dd HH:mm form, followed by CRLF, supplies the
            // observation time in UTC and is cut off the bulletin. If it doesn't parse, the line
            // stays in the bulletin and the time has to come from a token.
            if (rawBulletin.Length > 17 && rawBulletin[16] == '\r' && rawBulletin[17] == '\n')
            {
                string timestamp = rawBulletin.Substring(0, 16);
                if (DateTime.TryParseExact(timestamp, "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out observed))
                {
                    observed = DateTime.SpecifyKind(observed, DateTimeKind.Utc);
                    rawBulletin = rawBulletin.Substring(18);
                }
                else
                {
                    observed = DateTime.MinValue;
                }
            }

            int i = 0;

            // An empty token ends the scan; otherwise the loop runs until both the station and the
            // time are set. The first four-character token that passes IsValidIdentifier becomes
            // the station.
            do
            {
                string pass = SigmetHeader.GetNextToken(rawBulletin, ref i);
                if (pass.Length == 0)
                {
                    break;
                }

                if (pass.Length == 4 && entity == null && IcaoEntity.IsValidIdentifier(pass))
                {
                    entity = IcaoEntity.GetIcaoEntity(pass);
                }
                else if (observed == DateTime.MinValue && pass.Length == 7 && char.IsDigit(pass, 0) && char.IsDigit(pass, 1) && char.IsDigit(pass, 2) && char.IsDigit(pass, 3) && char.IsDigit(pass, 4) && char.IsDigit(pass, 5) && pass[6] == 'Z')
                {
                    // Used only when the header gave no time. For example, 121350Z gives the 12th
                    // at 13:50 UTC, with month and year resolved against the current date.
                    observed = MetarDecode.ParseWeatherReportMonthHourMinute(pass.Substring(0, pass.Length - 1));
                }
            } while (entity == null || observed == DateTime.MinValue);

            if (entity != null && observed != DateTime.MinValue)
            {
                return new Metar(entity, observed, rawBulletin);
            }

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

        public override string ToString()
        {
            return RawBulletin;
        }

        public MetarDecode Decode
        {
            get
            {
                // The lock object is static, so decodes are serialised across all Metar instances,
                // not just this one.
                lock (decodeSync)
                {
                    if (this.decode == null)
                    {
                        this.decode = new MetarDecode();
                        try
                        {
                            // Any exception is swallowed and the partly filled decode is kept.
                            // Because the field is then non-null, decoding is never tried again.
                            this.decode.HydrateFrom(this.rawBulletin, Entity.Identifier);
                        }
                        catch { }
                    }
                }

                return decode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance should be discarded.
        /// </summary>
        /// <remarks>
        /// Returns true if it's older than 9 hours
        /// </remarks>
        /// <returns>True, if this instance should be discarded; false otherwise.</returns>
        public bool ShouldDiscard()
        {
            // Measured from Observed, so a time resolved into the future gives a negative age and
            // the report is kept.
            return (DateTime.UtcNow - Observed).TotalHours >= 9d;
        }
    }
}
