using System;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Sunrise and sunset for a place and UTC date, after the NOAA solar equations: the sun's
    /// declination and the equation of time for the day give the hour angle at which its centre
    /// is 90.833 degrees from the zenith (refraction and its radius), or 96 degrees for the
    /// morning and evening civil twilight. Times are UTC; at western or eastern longitudes an
    /// event may fall on the next or the previous date. DateTime.MinValue stands for an event that
    /// does not happen that day (polar day or night).
    /// </summary>
    public class SunCalculations
    {
        private const double SunriseZenith = 90.833;
        private const double CivilTwilightZenith = 96.0;

        private double latitude;
        private double longitude;
        private double zenith;
        private DateTime sunrise;
        private DateTime sunset;

        private SunCalculations(double latitude, double longitude, double zenith)
        {
            this.latitude = latitude;
            this.longitude = longitude;
            this.zenith = zenith;
        }

        /// <summary>
        /// Sunrise, or the start of morning civil twilight; DateTime.MinValue when there is none.
        /// </summary>
        public DateTime Sunrise { get { return sunrise; } }

        /// <summary>
        /// Sunset, or the end of evening civil twilight; DateTime.MinValue when there is none.
        /// </summary>
        public DateTime Sunset { get { return sunset; } }

        /// <summary>
        /// Works out the events of the UTC date of <paramref name="date"/> at a position in degrees
        /// (east and north positive); with <paramref name="civilTwilight"/> the events are the start
        /// of morning and the end of evening civil twilight.
        /// </summary>
        public static SunCalculations ForDate(double latitude, double longitude, DateTime date, bool civilTwilight)
        {
            SunCalculations result = new SunCalculations(latitude, longitude, civilTwilight ? CivilTwilightZenith : SunriseZenith);
            DateTime day = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0, DateTimeKind.Utc);

            double declination, equationOfTime;
            GetSolarParameters(day.AddHours(12), out declination, out equationOfTime);
            double lat = latitude * Math.PI / 180;
            double cosHourAngle = Math.Cos(result.zenith * Math.PI / 180) / (Math.Cos(lat) * Math.Cos(declination)) - Math.Tan(lat) * Math.Tan(declination);
            if (cosHourAngle >= -1 && cosHourAngle <= 1)
            {
                double hourAngle = Math.Acos(cosHourAngle) * 180 / Math.PI;
                result.sunrise = day.AddMinutes(720 - 4 * (longitude + hourAngle) - equationOfTime);
                result.sunset = day.AddMinutes(720 - 4 * (longitude - hourAngle) - equationOfTime);
            }
            else
            {
                result.sunrise = DateTime.MinValue;
                result.sunset = DateTime.MinValue;
            }
            return result;
        }

        /// <summary>
        /// Whether the sun is above the calculation's horizon (the sunrise or the civil twilight
        /// one) at the given UTC time, at this position.
        /// </summary>
        public bool IsDaytime(DateTime time)
        {
            double declination, equationOfTime;
            GetSolarParameters(time, out declination, out equationOfTime);
            double minutes = time.TimeOfDay.TotalMinutes + equationOfTime + 4 * longitude;
            double hourAngle = (minutes / 4 - 180) * Math.PI / 180;
            double lat = latitude * Math.PI / 180;
            double cosZenith = Math.Sin(lat) * Math.Sin(declination) + Math.Cos(lat) * Math.Cos(declination) * Math.Cos(hourAngle);
            return cosZenith > Math.Cos(zenith * Math.PI / 180);
        }

        /// <summary>
        /// The sun's declination (radians) and the equation of time (minutes) at a UTC time.
        /// </summary>
        private static void GetSolarParameters(DateTime time, out double declination, out double equationOfTime)
        {
            int daysInYear = DateTime.IsLeapYear(time.Year) ? 366 : 365;
            double gamma = 2 * Math.PI / daysInYear * (time.DayOfYear - 1 + (time.TimeOfDay.TotalHours - 12) / 24);
            equationOfTime = 229.18 * (0.000075 + 0.001868 * Math.Cos(gamma) - 0.032077 * Math.Sin(gamma) - 0.014615 * Math.Cos(2 * gamma) - 0.040849 * Math.Sin(2 * gamma));
            declination = 0.006918 - 0.399912 * Math.Cos(gamma) + 0.070257 * Math.Sin(gamma) - 0.006758 * Math.Cos(2 * gamma) + 0.000907 * Math.Sin(2 * gamma) - 0.002697 * Math.Cos(3 * gamma) + 0.00148 * Math.Sin(3 * gamma);
        }
    }
}
