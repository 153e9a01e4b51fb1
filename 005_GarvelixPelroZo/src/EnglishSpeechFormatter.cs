/*
 * Turns traffic, direction, speed, bearing, level, distance and runway values into short English
 * phrases for speech, rounding numbers to steps that are easy to hear. Speed and distance are
 * first converted into the units chosen in the default formatting options. Unit names come from
 * the same options, so the number and the unit agree. Every number is printed with a fixed en-GB
 * culture, so the decimal separator does not follow the machine's locale.
 */
using System;
using System.Globalization;

using Garvelix.Mapping;
using Garvelix.Aviation;

namespace Garvelix.PelroZo
{
    internal class EnglishSpeechFormatter : SpeechFormatter
    {
        /// <summary>
        /// This is the only state the formatter keeps, so one shared instance can serve every
        /// caller.
        /// </summary>
        private CultureInfo cultureInfo;

        public EnglishSpeechFormatter()
            : base()
        {
            this.cultureInfo = new CultureInfo("en-GB");
        }

        public override string Language => "en";

        public override string FormatTrafficType(AircraftSymbolType type)
        {
            switch(type)
            {
                case AircraftSymbolType.Balloon: return "Balloon";
                case AircraftSymbolType.Glider: return "Glider";
                case AircraftSymbolType.Helicopter: return "Helicopter";
                case AircraftSymbolType.RPAS: return "Drone";
                case AircraftSymbolType.AutoGyro: return "Auto-Gyro";
                case AircraftSymbolType.ClampedObstacle: return "Obstacle";
                // Any other symbol type is spoken as plain "Aircraft" rather than throwing.
                default: return "Aircraft";
            }
        }

        public override string FormatDirectionCategory(DirectionCategory dc)
        {
            switch (dc)
            {
                case DirectionCategory.Ahead: return "Ahead";
                case DirectionCategory.Left: return "Left";
                case DirectionCategory.Right: return "Right";
                case DirectionCategory.Behind: return "Behind";
                default:
                    // Unlike traffic types, an unknown direction category throws instead of
                    // falling back to a default word.
                    throw new System.NotSupportedException();
            }
        }

        public override string FormatSpeed(double speedKt)
        {
            // Converted from knots into the selected unit before rounding, so the step of 10
            // applies in the user's units.
            double speed = FormattingOptions.Default.ConvertSpeed(speedKt);

            // Round speed up to the next 10.
            speed = Math.Ceiling(speed / 10.0) * 10.0;

            // For example, 93 in the selected unit gives Ceiling(9.3) = 10, then 100, and is
            // spoken as "100 knots" when knots are selected. An exact 90 stays 90.
            return speed.ToString("f0", this.cultureInfo) + " " + this.FormatSpeedUnits(FormattingOptions.Default.SpeedType);
        }

        /// <summary>
        /// Formats the name of the set of units being used for the provided speed type
        /// </summary>
        public override string FormatSpeedUnits(SpeedType speedType)
        {
            switch (speedType)
            {
                case SpeedType.KilometresPerHour:
                    return "kilometres per hour";
                case SpeedType.Knots:
                    return "knots";
                case SpeedType.MilesPerHour:
                    return "miles per hour";
                default:
                    // An unknown speed type throws, and FormatSpeed above throws with it.
                    throw new NotSupportedException();
            }
        }

        public override string FormatBearingIntoClockReading(double bearing)
        {
            int reading;

            bearing = BearingUtilities.Normalize(bearing);

            // Each clock hour covers 30 degrees. 100 gives 3.33 and rounds to 3. 75 gives 2.5,
            // which Math.Round's default round-half-to-even takes to 2.
            reading = (int)Math.Round(bearing / 30.0);

            // Bearings near dead ahead round to 0 and are spoken as 12. For example, 10 gives
            // 0.33, which rounds to 0 and becomes 12. 355 gives 11.83, which already rounds to 12.
            if (reading == 0)
                reading = 12;

            return reading.ToString(this.cultureInfo) + " O'Clock";

        }

        public override string FormatRelativeLevel(float feetAbove)
        {
            int absFeet;

            // Rounds the size of the difference to the nearest 100 feet. For example, -340 gives
            // 3.4, which rounds to 3, so the result is 300 with the sign handled below.
            absFeet = ((int)Math.Round(Math.Abs(feetAbove) / 100.0f)) * 100;

            // Differences up to 50 feet either way round to 0 and are spoken as level, whatever
            // the sign. 50 gives 0.5, which rounds to even 0.
            if (absFeet == 0)
                return "Same Level";

            // The sign of the raw input picks Above or Below; the rounded value has no sign.
            return absFeet.ToString(this.cultureInfo) + " Feet " + (feetAbove > 0.0f ? "Above" : "Below");
        }

        public override string FormatAheadDistance(double distanceNm, double closeThresholdNm)
        {
            // Reuses FormatDistance, so a target under the threshold is spoken as "Close Ahead".
            return FormatDistance(distanceNm, closeThresholdNm) + " Ahead";
        }

        public override string FormatDistance(double distanceNm, double closeThresholdNm)
        {
            double distanceValue = FormattingOptions.Default.ConvertDistance(distanceNm);

            // Below the threshold, the figure is dropped and only "Close" is spoken.
            if (distanceValue < closeThresholdNm)
                return "Close";

            // Round to nearest 0.5
            distanceValue = Math.Round(distanceValue / 0.5) * 0.5;

            // With miles selected, 2.3 gives 4.6, which rounds to 5 and then becomes 2.5, spoken
            // as "2.5 miles". 1.1 gives 2.2, which rounds to 2 and becomes 1.0, spoken as "1
            // mile". The 0.01 tolerance absorbs floating-point error left by the multiply.
            if (Math.Abs(distanceValue - (int)distanceValue) > 0.01)
                return distanceValue.ToString("f1", this.cultureInfo) + " " + this.FormatDistanceUnits(FormattingOptions.Default.DistanceType, distanceValue);
            else
                return distanceValue.ToString("f0", this.cultureInfo) + " " + this.FormatDistanceUnits(FormattingOptions.Default.DistanceType, distanceValue);
        }

        public override string FormatDistanceUnits(DistanceType distanceType, double howMany)
        {
            // Singular is used only within 0.01 of 1, so 1.0 reads "mile" and 1.5 reads "miles".
            bool isOne = Math.Abs(howMany - 1.0) < 0.01;

            switch (distanceType)
            {
                // Nautical and statute miles are both spoken as plain miles.
                case DistanceType.NauticalMiles:
                case DistanceType.StatuteMiles:
                    return isOne ? "mile" : "miles";

                case DistanceType.Kilometres:
                    return isOne ? "kilometre" : "kilometres";

                default:
                    throw new System.NotSupportedException();
            }
        }

        public override string FormatRunwayIdentifier(string identifier)
        {
            // Expands only capital L, R and C and puts a space between every character. "27L"
            // becomes "2 7 left", and "09C" becomes "0 9 centre". An empty identifier gives an
            // empty string.
            string result = String.Empty;
            for (int n = 0; n < identifier.Length; n++)
            {
                if (identifier[n] == 'L')
                    result += "left";
                else if (identifier[n] == 'R')
                    result += "right";
                else if (identifier[n] == 'C')
                    result += "centre";
                else
                    result += identifier[n];
                if (n < identifier.Length - 1)
                    result += " ";
            }
            return result;
        }
    }
}
