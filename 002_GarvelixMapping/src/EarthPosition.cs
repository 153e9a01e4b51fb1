using System;
using System.Globalization;
using System.Text;

namespace Garvelix.Mapping
{
    /// <summary>
    /// A position on the surface of the Earth, held as a longitude and a latitude in degrees.
    /// Constructors take the longitude first, then the latitude.
    /// </summary>
    [Serializable]
    public struct EarthPosition
    {
        /// <summary>
        /// Marks a position that is not known; it is never valid and equals only itself.
        /// </summary>
        public static readonly EarthPosition Unknown = new EarthPosition(float.NaN, float.NaN);

        /// <summary>
        /// A fixed, valid position used where a placeholder location is needed.
        /// </summary>
        public static readonly EarthPosition SkyDemon = new EarthPosition(-1.0, 52.0);

        /// <summary>
        /// The same placeholder location under the newer name.
        /// </summary>
        public static readonly EarthPosition PelroZo = SkyDemon;

        /// <summary>
        /// Scale of the packed long form: ten-millionths of a degree.
        /// </summary>
        private const double LONGSCALE = 10000000d;

        /// <summary>
        /// Held as float, which keeps the struct to 8 bytes and resolves about a metre.
        /// </summary>
        private float longitude;
        private float latitude;

        /// <summary>
        /// Initializes a new instance of the EarthPosition structure.
        /// </summary>
        /// <param name="longitude">The longitude in degrees, east positive.</param>
        /// <param name="latitude">The latitude in degrees, north positive.</param>
        public EarthPosition(double longitude, double latitude)
        {
            this.longitude = (float)longitude;
            this.latitude = (float)latitude;
        }

        public float LongitudeInDegrees
        {
            get { return longitude; }
            set { longitude = value; }
        }

        public float LatitudeInDegrees
        {
            get { return latitude; }
            set { latitude = value; }
        }

        public double LongitudeInRadians
        {
            get { return longitude * Math.PI / 180d; }
            set { longitude = (float)(value * 180d / Math.PI); }
        }

        public double LatitudeInRadians
        {
            get { return latitude * Math.PI / 180d; }
            set { latitude = (float)(value * 180d / Math.PI); }
        }

        public static EarthPosition FromRadians(double longitude, double latitude)
        {
            return new EarthPosition(longitude * 180d / Math.PI, latitude * 180d / Math.PI);
        }

        /// <summary>
        /// Returns true if the position has a latitude within ±90 and a longitude within ±180.
        /// </summary>
        public static bool IsValid(EarthPosition position)
        {
            return !float.IsNaN(position.latitude) && !float.IsNaN(position.longitude) &&
                position.latitude >= -90d && position.latitude <= 90d &&
                position.longitude >= -180d && position.longitude <= 180d;
        }

        /// <summary>
        /// Wraps a longitude in radians into the range -PI to PI.
        /// </summary>
        public static double WrapLongitudeRadians(double longitude)
        {
            double twoPi = Math.PI * 2;
            longitude = (longitude + Math.PI) % twoPi;
            if (longitude < 0)
                longitude += twoPi;
            return longitude - Math.PI;
        }

        /// <summary>
        /// Packs a position into one long: the latitude in the high 32 bits and the longitude in the
        /// low 32 bits, each in ten-millionths of a degree.
        /// </summary>
        public static long ConvertToLong(EarthPosition position)
        {
            int lat = (int)Math.Round(position.latitude * LONGSCALE);
            int lon = (int)Math.Round(position.longitude * LONGSCALE);
            return ((long)lat << 32) | (uint)lon;
        }

        public static EarthPosition ConvertFromLong(long value)
        {
            int lat = (int)(value >> 32);
            int lon = (int)(value & 0xFFFFFFFFL);
            return new EarthPosition(lon / LONGSCALE, lat / LONGSCALE);
        }

        /// <summary>
        /// Rounds a position to whole seconds of arc.
        /// </summary>
        public static EarthPosition RoundToDms(EarthPosition position)
        {
            return new EarthPosition(Math.Round(position.longitude * 3600d) / 3600d, Math.Round(position.latitude * 3600d) / 3600d);
        }

        #region Parsing
        /// <summary>
        /// Parses a position such as "N541100.00 E0075400.00" (degrees, minutes and seconds), or the
        /// degrees-minutes and degrees forms that the ToString methods write. Throws FormatException.
        /// </summary>
        public static EarthPosition Parse(string value)
        {
            EarthPosition result;
            if (!TryParseCore(value, CultureInfo.InvariantCulture, out result))
                throw new FormatException("Not a position: " + value);
            return result;
        }

        /// <summary>
        /// Parses a position typed or scraped in any of the usual forms: hemisphere letters before or
        /// after the numbers, with or without a space between latitude and longitude, with degree,
        /// minute and second marks, or signed decimal degrees "latitude, longitude".
        /// Returns Unknown when the text is not a position.
        /// </summary>
        public static EarthPosition ParseForgiving(string value)
        {
            return ParseForgiving(value, CultureInfo.InvariantCulture);
        }

        public static EarthPosition ParseForgiving(string value, CultureInfo culture)
        {
            EarthPosition result;
            if (!TryParseCore(value, culture, out result))
                return Unknown;
            return result;
        }

        static bool TryParseCore(string value, CultureInfo culture, out EarthPosition result)
        {
            result = Unknown;
            if (string.IsNullOrWhiteSpace(value))
                return false;

            string text = value.Trim().ToUpperInvariant();
            int ns = text.IndexOfAny(new char[] { 'N', 'S' });
            int ew = text.IndexOfAny(new char[] { 'E', 'W' });
            double latitude, longitude;

            if (ns >= 0 && ew >= 0)
            {
                if (text.LastIndexOfAny(new char[] { 'N', 'S' }) != ns || text.LastIndexOfAny(new char[] { 'E', 'W' }) != ew)
                    return false;

                string latitudeText, longitudeText;
                if (ns < ew && ns == 0)
                {
                    // Letters before the numbers: N5130 W00010
                    latitudeText = text.Substring(1, ew - 1);
                    longitudeText = text.Substring(ew + 1);
                }
                else if (ns < ew && ew == text.Length - 1)
                {
                    // Letters after the numbers: 5130N 00010W
                    latitudeText = text.Substring(0, ns);
                    longitudeText = text.Substring(ns + 1, ew - ns - 1);
                }
                else
                {
                    return false;
                }

                if (!TryParseAngle(latitudeText, 2, culture, out latitude) || !TryParseAngle(longitudeText, 3, culture, out longitude))
                    return false;
                if (text[ns] == 'S')
                    latitude = -latitude;
                if (text[ew] == 'W')
                    longitude = -longitude;
            }
            else if (ns < 0 && ew < 0)
            {
                // Signed decimal degrees, latitude first.
                string[] parts = text.Split(new string[] { culture.TextInfo.ListSeparator, ";", " ", "\t" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2)
                    return false;
                if (!double.TryParse(parts[0], NumberStyles.Float, culture, out latitude) ||
                    !double.TryParse(parts[1], NumberStyles.Float, culture, out longitude))
                    return false;
            }
            else
            {
                return false;
            }

            EarthPosition position = new EarthPosition(longitude, latitude);
            if (!IsValid(position))
                return false;
            result = position;
            return true;
        }

        /// <summary>
        /// Reads one unsigned angle, either as separate numbers (51°30'15") or as packed digits whose
        /// count before the decimal point tells degrees (DD), degrees-minutes (DDMM) or
        /// degrees-minutes-seconds (DDMMSS); degreeDigits is 2 for latitude and 3 for longitude.
        /// </summary>
        static bool TryParseAngle(string text, int degreeDigits, CultureInfo culture, out double angle)
        {
            angle = 0;
            string separator = culture.NumberFormat.NumberDecimalSeparator;
            StringBuilder clean = new StringBuilder();
            foreach (char c in text.Trim())
            {
                if (char.IsDigit(c) || c == '.')
                    clean.Append(c);
                else if (separator.Length == 1 && c == separator[0])
                    clean.Append('.');
                else
                    clean.Append(' ');
            }

            string[] numbers = clean.ToString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (numbers.Length == 0 || numbers.Length > 3)
                return false;

            double degrees, minutes = 0, seconds = 0;
            if (numbers.Length == 1)
            {
                string number = numbers[0];
                int point = number.IndexOf('.');
                int whole = point < 0 ? number.Length : point;
                string fraction = point < 0 ? string.Empty : number.Substring(point);
                if (whole <= degreeDigits)
                {
                    if (!TryParseNumber(number, out degrees))
                        return false;
                }
                else if (whole == degreeDigits + 2)
                {
                    if (!TryParseNumber(number.Substring(0, degreeDigits), out degrees) ||
                        !TryParseNumber(number.Substring(degreeDigits, 2) + fraction, out minutes))
                        return false;
                }
                else if (whole == degreeDigits + 4)
                {
                    if (!TryParseNumber(number.Substring(0, degreeDigits), out degrees) ||
                        !TryParseNumber(number.Substring(degreeDigits, 2), out minutes) ||
                        !TryParseNumber(number.Substring(degreeDigits + 2, 2) + fraction, out seconds))
                        return false;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (!TryParseNumber(numbers[0], out degrees) || !TryParseNumber(numbers[1], out minutes))
                    return false;
                if (numbers.Length == 3 && !TryParseNumber(numbers[2], out seconds))
                    return false;
            }

            if (minutes >= 60 || seconds >= 60)
                return false;
            angle = degrees + minutes / 60d + seconds / 3600d;
            return true;
        }

        static bool TryParseNumber(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }
        #endregion

        #region Formatting
        /// <summary>
        /// Writes the position in the form Parse reads, e.g. "N541100.00 E0075400.00".
        /// </summary>
        public string ToPlainString()
        {
            if (!IsValid(this))
                return "Unknown";
            return FormatDms(Clean(latitude), 2, 'N', 'S', CultureInfo.InvariantCulture, 2, false) + " " +
                FormatDms(Clean(longitude), 3, 'E', 'W', CultureInfo.InvariantCulture, 2, false);
        }

        /// <summary>
        /// Degrees and decimal minutes, e.g. "N5101.92 W00221.90" with two decimals; with none
        /// the text has no decimal separator, e.g. "N5102 W00222".
        /// </summary>
        public string ToStringDm(CultureInfo culture, int decimals)
        {
            return FormatDm(Clean(latitude), 2, 'N', 'S', culture, decimals) + " " + FormatDm(Clean(longitude), 3, 'E', 'W', culture, decimals);
        }

        /// <summary>
        /// Degrees, minutes and seconds with marks, e.g. "N51°01'55" W002°21'54"".
        /// </summary>
        public string ToStringDms(CultureInfo culture, int decimals)
        {
            return FormatDms(Clean(latitude), 2, 'N', 'S', culture, decimals, true) + " " + FormatDms(Clean(longitude), 3, 'E', 'W', culture, decimals, true);
        }

        /// <summary>
        /// The float as the shortest decimal that reads back as it (51.032f gives 51.032, not
        /// 51.0320015), so the text shows the digits the position was made from.
        /// </summary>
        static double Clean(float value)
        {
            if (float.IsNaN(value) || float.IsInfinity(value))
                return value;
            return double.Parse(value.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        static string FormatDm(double angle, int degreeDigits, char positive, char negative, CultureInfo culture, int decimals)
        {
            double scale = Math.Pow(10, decimals);
            long total = (long)Math.Round(Math.Abs(angle) * 60d * scale);
            long degrees = total / (long)(60 * scale);
            double minutes = (total - degrees * (long)(60 * scale)) / scale;
            string minutesFormat = decimals > 0 ? "00." + new string('0', decimals) : "00";
            return (angle < 0 ? negative : positive) + degrees.ToString(new string('0', degreeDigits), culture) + minutes.ToString(minutesFormat, culture);
        }

        static string FormatDms(double angle, int degreeDigits, char positive, char negative, CultureInfo culture, int decimals, bool marks)
        {
            double scale = Math.Pow(10, decimals);
            long total = (long)Math.Round(Math.Abs(angle) * 3600d * scale);
            long perDegree = (long)(3600 * scale);
            long perMinute = (long)(60 * scale);
            long degrees = total / perDegree;
            long minutes = (total - degrees * perDegree) / perMinute;
            double seconds = (total - degrees * perDegree - minutes * perMinute) / scale;
            string secondsFormat = decimals > 0 ? "00." + new string('0', decimals) : "00";
            string hemisphere = (angle < 0 ? negative : positive).ToString();
            string d = degrees.ToString(new string('0', degreeDigits), culture);
            string m = minutes.ToString("00", culture);
            string s = seconds.ToString(secondsFormat, culture);
            return marks ? hemisphere + d + "°" + m + "'" + s + "\"" : hemisphere + d + m + s;
        }

        public override string ToString()
        {
            return ToPlainString();
        }
        #endregion

        #region Equality
        public override bool Equals(object obj)
        {
            return obj is EarthPosition && this == (EarthPosition)obj;
        }

        public override int GetHashCode()
        {
            return longitude.GetHashCode() ^ (latitude.GetHashCode() * 31);
        }

        /// <summary>
        /// Equal when both coordinates are the same; Unknown equals Unknown.
        /// </summary>
        public static bool operator ==(EarthPosition left, EarthPosition right)
        {
            return left.longitude.Equals(right.longitude) && left.latitude.Equals(right.latitude);
        }

        public static bool operator !=(EarthPosition left, EarthPosition right)
        {
            return !(left == right);
        }
        #endregion
    }
}
