/*
 * Raises a terrain warning, holding the distance to terrain ahead, a recommended altitude to climb
 * above, and a point to mark on the virtual radar. It speaks an urgent, high-priority alert and
 * shows a red, dismissible notice with climb-above advice. It also draws an arrow on the virtual
 * radar pointing at the terrain point. Every value has a public setter, so an existing warning can
 * be updated in place.
 */
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System;

namespace Garvelix.PelroZo.Navigation
{
    internal class TerrainWarning : FlyingWarning
    {
        double distanceAhead;
        double recommendedAltitude;

        public TerrainWarning(double distanceAhead, double recommendedAltitude, double virtualRadarDistance, double virtualRadarElevation)
        {
            this.distanceAhead = distanceAhead;
            this.recommendedAltitude = recommendedAltitude;
            this.virtualRadarDistance = virtualRadarDistance;
            this.virtualRadarElevation = virtualRadarElevation;
        }

        public override SpeechItem ProduceSound(NavigationData navigationData)
        {
            var altmsg = "Terrain " + SpeechFormatter.Current.FormatAheadDistance(Distance, 1);
            return new SpeechItem(SkyDemonSound.AlarmUrgent, altmsg, SpeechPriority.High);
        }

        public override void GetPresentationParameters(NavigationData navigationData, out SkyDemonWarningColors colors, out String headerText, out String detailText, out bool allowDismiss, out bool allowMoreInformation)
        {
            // Below a distance of 1, the header leaves out the number.
            if (Distance < 1)
            {
                headerText = "Terrain Ahead";
            }
            else
            {
                headerText = "Terrain " + Garvelix.Aviation.FormattingOptions.Default.FormatDistance(Distance) + " Ahead";
            }

            // The detail text fills the climb-above notice format with the recommended altitude.
            detailText = String.Format(Properties.LanguageStrings.NoticeClimbAbove, Garvelix.Aviation.FormattingOptions.Default.FormatVerticalDistance(RecommendedAltitude));

            colors = SkyDemonColorTable.RedPlanningWarningColors;
            allowMoreInformation = false;
            allowDismiss = true;
        }

        double virtualRadarDistance;
        double virtualRadarElevation;

        public double Distance { get { return this.distanceAhead; } set { this.distanceAhead = value; } }
        public double RecommendedAltitude { get { return this.recommendedAltitude; } set { this.recommendedAltitude = value; } }

        public double VirtualRadarDistance { get { return this.virtualRadarDistance; } set { this.virtualRadarDistance = value; } }
        public double VirtualRadarElevation { get { return this.virtualRadarElevation; } set { this.virtualRadarElevation = value; } }

        /// <summary>
        /// Draws an arrow that points at the terrain point. The arrow runs at 240 degrees when the
        /// point is at or below three quarters of the radar's height in pixels, and at 300 degrees
        /// otherwise; for example, Y 80 on a 100-pixel radar gives 240. The tip stops 2 mm short of
        /// the point, and the tail lies a full radar height farther out along the same line.
        /// </summary>
        public override void DrawOnVirtualRadar(DrawingContext context, VirtualRadarBase virtualRadar)
        {
            var colors = SkyDemonColorTable.RedPlanningWarningColors;

            var altitudePoint = virtualRadar.WorldToLocalCore(this.VirtualRadarDistance, (float)this.VirtualRadarElevation);
            int arrowDirection = altitudePoint.Y >= virtualRadar.VerticalPixels * 0.75 ? 240 : 300;
            altitudePoint = PolygonUtilities.GetCirclePoint(altitudePoint, ScaledRendering.MM(2), arrowDirection + 180);

            float basePoint = virtualRadar.VerticalPixels;
            var thirdPoint = PolygonUtilities.GetCirclePoint(altitudePoint, basePoint, arrowDirection - 180);

            // The pen is 3% of the radar height but never under 2, and the arrow's dimensions are
            // 15%, 20% and 30% of that height, so it scales with the radar.
            var pen = new SkyDemonPen(colors.Text, Math.Max(basePoint * 0.03f, 2)) { RoundJoins = false };
            context.DrawArrow(new SkyDemonSolidBrush(colors.Background1), thirdPoint, altitudePoint, basePoint * 0.15f, basePoint * 0.2f, basePoint * 0.3f, pen);
        }
    }
}
