/*
 * Warns about an airfield near the aircraft, holding the passed airfield entity, its distance
 * ahead and the aircraft's track. It turns these into a spoken alert, the text and colours for an
 * on-screen notice, and a pair of arrows drawn on the map around the airfield. ProduceSound and
 * GetPresentationParameters both cast the passed entity to Aerodrome, so it must be one. Update
 * replaces all three values on the existing warning and raises the warning-updated event, so the
 * same notice can be refreshed while the airfield stays in range.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation
{
    internal class AirfieldProximityWarning : FlyingWarning
    {
        PassedPositionedEntity passedEntity;
        double distance;
        float currentTrack;

        public AirfieldProximityWarning(PassedPositionedEntity passedEntity, double distance, float currentTrack)
        {
            this.passedEntity = passedEntity;
            this.distance = distance;
            this.currentTrack = currentTrack;
        }

        public override SpeechItem ProduceSound(NavigationData navigationData)
        {
            // The cast throws if the passed entity is not an Aerodrome.
            var aerodrome = (Aerodrome)this.PassedEntity.Entity;

            var msg = "Airfield " + SpeechFormatter.Current.FormatAheadDistance(distance, 1);

            // The relative level is spoken only when both heights are known; for example, an
            // elevation of 500 and an altitude of 2500 passes -2000 to FormatRelativeLevel.
            if (!Single.IsNaN(aerodrome.Elevation) && !Single.IsNaN(navigationData.Altitude))
            {
                msg += ", " + SpeechFormatter.Current.FormatRelativeLevel(aerodrome.Elevation - navigationData.Altitude);
            }

            return new SpeechItem(SkyDemonSound.AlarmNonUrgent, msg, SpeechPriority.Normal);
        }

        public override void GetPresentationParameters(NavigationData navigationData, out SkyDemonWarningColors colors, out String headerText, out string detailText, out bool allowDismiss, out bool allowMoreInformation)
        {
            var aerodrome = (Aerodrome)this.PassedEntity.Entity;

            // The header reuses the airspace-in-distance notice format, filled with the airfield's
            // display name and the formatted distance.
            headerText = String.Format(LanguageStrings.NoticeAirspaceInDistance, aerodrome.GetNameForDisplay(), FormattingOptions.Default.FormatDistance(distance));
            if (!Single.IsNaN(aerodrome.Elevation))
            {
                detailText = "Elevation is " + FormattingOptions.Default.FormatVerticalDistance(aerodrome.Elevation);
            }
            else
            {
                detailText = null;
            }

            colors = SkyDemonColorTable.YellowPlanningWarningColors;
            allowMoreInformation = false;
            allowDismiss = true;
        }

        public override void DrawOnMap(DrawingContext context, PortableProjection projection, FontCache mapFonts, Boolean printing)
        {
            const int LocatorRadiusMM = 5;
            const int LocatorThicknessMM = 10;
            const double LocatorMapScaleThreshold = 1000000;

            // Above a scale of 1,000,000 nothing is drawn.
            if (projection.Scale > LocatorMapScaleThreshold)
            {
                // The locator arrows are not shown when the map is zoomed this far out.
                return;
            }

            // Subtracting the map rotation keeps the arrows aligned with the track on a rotated
            // map, and 90 degrees is added to that. For example, track 30 with rotation 10 gives
            // 110.
            var arrowAngle = this.currentTrack - projection.Rotation + 90;

            var radius = ScaledRendering.MM(LocatorRadiusMM);
            // The arrow length is the larger of 10 mm and a tenth of the minimum screen size
            // converted to pixels.
            var maximumRadius = Math.Max(ScaledRendering.MM(LocatorThicknessMM), ScaledRendering.MinimumScreenSizeInches * ScaledRendering.DotsPerInch / 10f);

            var tipPoint = projection.WorldToLocalPlatform(this.PassedEntity.Entity.Position);

            // Two arrows sit on opposite sides of the airfield at angles 180 degrees apart. Each
            // has its tip 5 mm from the airfield point and its base a further arrow length out, so
            // both point inward at the airfield.
            DrawObstructionWarningArrow(context, PolygonUtilities.GetCirclePoint(tipPoint, radius, arrowAngle), PolygonUtilities.GetCirclePoint(tipPoint, radius + maximumRadius, arrowAngle));
            DrawObstructionWarningArrow(context, PolygonUtilities.GetCirclePoint(tipPoint, radius, arrowAngle + 180), PolygonUtilities.GetCirclePoint(tipPoint, radius + maximumRadius, arrowAngle + 180));
        }

        /// <summary>
        /// Draws a four-point arrowhead: the tip, two barbs at 1.3 times the tip-to-base length and
        /// 18 degrees either side, and the base between them, which forms a notch. It is filled
        /// yellow and outlined in a yellow-black blend at 5% of the arrow's length.
        /// </summary>
        void DrawObstructionWarningArrow(DrawingContext context, PointF tipPoint, PointF basePoint)
        {
            float distance = PolygonUtilities.CalculateDistance(tipPoint, basePoint);
            float trackRight = PolygonUtilities.GetAngleBetween(tipPoint, basePoint);

            PointF[] points = new PointF[]
            {
                tipPoint,
                PolygonUtilities.GetCirclePoint(tipPoint, distance * 1.3f, trackRight - 18),
                basePoint,
                PolygonUtilities.GetCirclePoint(tipPoint, distance * 1.3f, trackRight + 18),
            };

            const double highlightPower = 0.8;
            var color = ColorUtility.InterpolateColors(ColorUtility.Yellow, ColorUtility.Black, (Single)highlightPower);
            var pen = new SkyDemonPen(color, distance * 0.05f) { RoundJoins = false };

            context.DrawPolygon(points, new SkyDemonSolidBrush(ColorUtility.Yellow), pen);
        }

        public PassedPositionedEntity PassedEntity
        {
            get
            {
                return this.passedEntity;
            }
        }

        /// <summary>
        /// Replaces the warning's values in place and then notifies listeners, so observers see all
        /// three new values together.
        /// </summary>
        internal void Update(PassedPositionedEntity passedEntity, double distance, float currentTrack)
        {
            this.passedEntity = passedEntity;
            this.distance = distance;
            this.currentTrack = currentTrack;

            this.OnWarningUpdated(EventArgs.Empty);
        }
    }
}
