/*
 * Warns of nearby traffic, holding the other aircraft, its horizontal distance, its height above
 * (negative when below) and its relative bearing. The spoken alert is RadarService's headline
 * phrase built from these values. The notice shows the traffic type, direction and clock reading,
 * then the distance and a rounded vertical separation. The aircraft may be null, in which case a
 * generic type and the word "Traffic" are used. The notice is black and cannot be dismissed.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using System;

namespace Garvelix.PelroZo.Navigation
{
    internal class TrafficWarning : FlyingWarning
    {
        OtherAircraft aircraft;
        float horizontalDistance;
        float distanceAbove;
        float relativeBearing;

        public TrafficWarning(OtherAircraft aircraft, float horizontalDistance, float distanceAbove, float relativeBearing)
        {
            this.aircraft = aircraft;
            this.horizontalDistance = horizontalDistance;
            this.distanceAbove = distanceAbove;
            this.relativeBearing = relativeBearing;
        }

        public override SpeechItem ProduceSound(NavigationData navigationData)
        {
            // With no aircraft, the symbol type is the default and the position is not marked as
            // estimated.
            var warningParams = new AircraftWarningParameters
            {
                Type = aircraft != null ? aircraft.LastSighting.Type : default(AircraftSymbolType),
                Estimated = aircraft != null ? RadarService.IsAddressTypeEstimated(aircraft.UniqueIdentifier.Type) : false,
                RelativeBearing = relativeBearing,
                Distance = horizontalDistance,
                FeetAbove = distanceAbove,
            };

            var headline = RadarService.ProduceHeadlinePhrase(warningParams);
            return new SpeechItem(SkyDemonSound.AlarmUrgent, headline, SpeechPriority.High);
        }

        public override void GetPresentationParameters(NavigationData navigationData, out SkyDemonWarningColors colors, out String headerText, out string detailText, out bool allowDismiss, out bool allowMoreInformation)
        {
            // The header combines the traffic type, the direction category and a clock reading of
            // the same relative bearing.
            String name = this.aircraft != null
                ? SpeechFormatter.Current.FormatTrafficType(this.aircraft.LastSighting.Type)
                : "Traffic";

            var dir = BearingUtilities.CategoriseDirection(this.relativeBearing);
            var catstr = SpeechFormatter.Current.FormatDirectionCategory(dir);
            var clockReading = SpeechFormatter.Current.FormatBearingIntoClockReading(this.relativeBearing);
            headerText = name + " " + catstr + ", " + clockReading;

            detailText = FormattingOptions.Default.FormatDistance(this.HorizontalDistance);

            // Separations under 100 are rounded to the nearest 10, and larger ones to the nearest
            // 100. Math.Round rounds halves to even, so 45 gives 40 and 55 gives 60, while 260
            // gives 300.
            int rounded;
            if (Math.Abs(this.DistanceAbove) < 100)
            {
                rounded = (int)Math.Round(this.DistanceAbove / 10) * 10;
            }
            else
            {
                rounded = (int)Math.Round(this.DistanceAbove / 100) * 100;
            }

            // Any rounded separation within 50 either way reads as "Level"; for example, 45 reads
            // Level, 55 reads 60 Above, and -140 reads 100 Below.
            if (Math.Abs(rounded) <= 50)
            {
                detailText += ", Level";
            }
            else if (rounded > 0)
            {
                detailText += ", " + FormattingOptions.Default.FormatVerticalDistance(rounded) + " Above";
            }
            else if (rounded < 0)
            {
                detailText += ", " + FormattingOptions.Default.FormatVerticalDistance(-rounded) + " Below";
            }

            colors = SkyDemonColorTable.BlackWarningColors;
            allowDismiss = false;
            allowMoreInformation = false;
        }

        public OtherAircraft Aircraft
        {
            get { return this.aircraft; }
            set { this.aircraft = value; }
        }

        /// <summary>
        /// The internal setters let the same warning be updated in place as the traffic moves.
        /// </summary>
        public float HorizontalDistance { get { return this.horizontalDistance; } internal set { this.horizontalDistance = value; } }
        public float DistanceAbove { get { return this.distanceAbove; } internal set { this.distanceAbove = value; } }
        public float RelativeBearing { get { return this.relativeBearing; } internal set { this.relativeBearing = value; } }
    }
}
