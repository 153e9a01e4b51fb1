/*
 * Builds spoken phrases for relative levels, distances and runway identifiers, using invariant
 * digits for levels and the current culture for distances.
 */
using System;
using System.Globalization;
using Garvelix.Aviation;

namespace Garvelix.PelroZo
{
    internal static class SpeechFormatting
    {
        public static string FormatRelativeLevel(float feetAbove)
        {
            // Rounds the magnitude to the nearest hundred feet with Math.Round's default to-even
            // rounding: 149 gives 100, and -250 gives 2.5, which becomes 2 and then 200.
            var altitude = (int)Math.Round(Math.Abs(feetAbove)/100) * 100;

            // Anything from 0 to 50 feet either way rounds to zero.
            if (altitude == 0)
                return "same level";
            return altitude.ToString(CultureInfo.InvariantCulture) + " feet " + (feetAbove > 0 ? "above" : "below");
        }

        public static string FormatDistance(double distanceNm, double closeThresholdNm)
        {
            double distance = FormattingOptions.Default.ConvertDistance(distanceNm);
            // The threshold is compared with the converted value, so it applies in the display
            // unit.
            if (distance < closeThresholdNm)
                return "Close";

            // Rounds to the nearest half unit: 2.3 becomes 2.5 and is spoken with one decimal,
            // while 2.8 becomes 3 and is spoken without one.
            distance = (Math.Round((distance / 0.5))) * 0.5;
            if (Math.Abs(distance - (int) distance) > 0.01)
                return distance.ToString("f1", CultureInfo.CurrentCulture) + " " + FormatDistanceUnits(FormattingOptions.Default.DistanceType);
            return distance.ToString("f0", CultureInfo.CurrentCulture) + " " + FormatDistanceUnits(FormattingOptions.Default.DistanceType);
        }

        public static string FormatDistanceUnits(DistanceType distanceType)
        {
            switch (distanceType)
            {
                case DistanceType.NauticalMiles:
                case DistanceType.StatuteMiles:
                    return "miles";
                case DistanceType.Kilometres:
                    return "kilometres";
                default:
                    throw new NotSupportedException();
            }
        }

        public static string FormatRunwayIdentifier(string identifier)
        {
            var formatted = string.Empty;
            // Each character is spoken separately, with L, R and C expanded, so "09L" gives "0 9
            // left".
            for (int i = 0; i < identifier.Length; i++)
            {
                if (identifier[i] == 'L')
                    formatted += "left";
                else if (identifier[i] == 'R')
                    formatted += "right";
                else if (identifier[i] == 'C')
                    formatted += "centre";
                else
                    formatted += identifier[i].ToString();
                if (i < identifier.Length - 1)
                    formatted += " ";
            }
            return formatted;
        }
    }
}
