/*
 * Warns of an obstruction ahead. It stores the passed entity, the distance to it, a recommended
 * altitude to climb above, the virtual radar distance and the current track. Speech, notice text
 * and drawings all read the entity as an Obstruction, so the entity must be one or the casts
 * throw. Update refreshes every value except the entity and raises WarningUpdated.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Represent a FlyingState.Warning condition relating to a distant obstruction.
	/// </summary>
	class ObstructionWarning : FlyingWarning
	{
		#region Member variables

		private PassedPositionedEntity passedEntity;
        private double distance;
        private int recommendedAltitude;
        private float virtualRadarDistance;
        private float currentTrack;

		#endregion

		#region Constructors

		/// <summary>
		/// Stores all values as given with no checks.
		/// </summary>
		public ObstructionWarning(PassedPositionedEntity passedEntity, double distance, int recommendedAltitude, float virtualRadarDistance, float currentTrack)
		{
			this.passedEntity = passedEntity;
			this.distance = distance;
			this.recommendedAltitude = recommendedAltitude;
            this.virtualRadarDistance = virtualRadarDistance;
            this.currentTrack = currentTrack;
		}

		#endregion

		#region Attributes

        public int RecommendedAltitude
        {
            get
            {
                return recommendedAltitude;
            }
        }

        public PassedPositionedEntity PassedEntity
        {
            get
            {
                return passedEntity;
            }
        }
        public double Distance
        {
            get
            {
                return distance;
            }
        }

        public float VirtualRadarDistance
        {
            get
            {
                return virtualRadarDistance;
            }
        }

        public float CurrentTrack
        {
            get
            {
                return currentTrack;
            }
        }
		
		#endregion

		#region Methods

		#region FlyingWarning overrides

		public override SpeechItem ProduceSound(NavigationData navigationData)
		{
			// Speaks the obstruction type and its distance ahead with the urgent alarm at High
			// priority, above the Normal priority used by the airspace warning.
			string speech = ((Obstruction)PassedEntity.Entity).FriendlyType + " " +  SpeechFormatter.Current.FormatAheadDistance(Distance, 0.5);
            return new SpeechItem(SkyDemonSound.AlarmUrgent, speech, SpeechPriority.High);
		}

		public override void GetPresentationParameters(NavigationData navigationData, out SkyDemonWarningColors colors, out string headerText, out string detailText, out bool allowDismiss, out bool allowMoreInformation)
		{
			Obstruction obstruction = (Obstruction) PassedEntity.Entity;

			// Reuses the airspace "in distance" format with the obstruction type in place of an
			// airspace name. The detail line asks the pilot to climb above the recommended
			// altitude, and the colours are always red.
			headerText = string.Format(Properties.LanguageStrings.NoticeAirspaceInDistance, obstruction.FriendlyType, FormattingOptions.Default.FormatDistance(Distance));
			detailText = string.Format(Properties.LanguageStrings.NoticeClimbAbove, FormattingOptions.Default.FormatVerticalDistance(RecommendedAltitude));
			colors = SkyDemonColorTable.RedPlanningWarningColors;

            allowMoreInformation = true;
			allowDismiss = true;
		}

        public override void DrawOnMap(DrawingContext context, PortableProjection projection, FontCache mapFonts, bool printing)
		{
            if (projection.Scale > 1000000)
            {
                return;
            }
            
			// Arrows are placed at right angles to the current track, relative to the map
			// rotation. Example: track 30 with rotation 0 gives 120, and the second arrow uses
			// 300, on the opposite side of the obstruction.
			float angle = CurrentTrack - projection.Rotation + 90;
			float arrowOffset = ScaledRendering.MM(5);
            // The arrow length is at least 10 mm and grows with the minimum screen size. Each
            // arrow runs from 5 mm out to 5 mm plus that length, so both stay clear of the
            // obstruction symbol.
            float arrowLength = Math.Max(ScaledRendering.MM(10), ScaledRendering.MinimumScreenSizeInches * ScaledRendering.DotsPerInch / 10f);

			PointF location = projection.WorldToLocalPlatform(PassedEntity.Entity.Position);
			DrawObstructionWarningArrow(context, PolygonUtilities.GetCirclePoint(location, arrowOffset, angle), 
										   PolygonUtilities.GetCirclePoint(location, (arrowOffset+arrowLength), angle));

			DrawObstructionWarningArrow(context, PolygonUtilities.GetCirclePoint(location, arrowOffset, angle + 180), 
										   PolygonUtilities.GetCirclePoint(location, (arrowOffset+arrowLength), angle + 180));
		}

        public override void DrawOnVirtualRadar(DrawingContext context, VirtualRadarBase virtualRadar)
        {
            Color warningColor = ColorUtility.Red;
            Color borderColor = ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.8f);

            // Places the arrow at the stored virtual radar distance and the obstruction's own
            // altitude in feet.
            PointF location = virtualRadar.WorldToLocalCore(VirtualRadarDistance, ((Obstruction)PassedEntity.Entity).AltitudeFeet);

            float bearing = 180 + 70;

            float pixels = virtualRadar.VerticalPixels;
            // Moves the point 2 mm away along bearing 70 so the arrow does not cover the
            // obstruction. The tip is then a full radar height further in the same direction.
            location = PolygonUtilities.GetCirclePoint(location, ScaledRendering.MM(2), bearing - 180);
            PointF tipLocation = PolygonUtilities.GetCirclePoint(location, pixels, bearing - 180);

            SkyDemonPen borderPen = new SkyDemonPen(borderColor, Math.Max(pixels * 0.03f, 2)) { RoundJoins = false };
            context.DrawArrow(new SkyDemonSolidBrush(warningColor), tipLocation, location, pixels * 0.15f, pixels * 0.2f, pixels * 0.3f, borderPen);

        }


		/// <summary>
		/// Draws a four-point notched arrowhead: the tip, two barbs at 1.3 times the tip-to-base
		/// length and 18 degrees either side, and the base point between the barbs. Example: a
		/// length of 100 puts the barbs at 130 and makes the border 5 wide.
		/// </summary>
		private void DrawObstructionWarningArrow(DrawingContext context, PointF tipPoint, PointF basePoint)
		{
			float distance = PolygonUtilities.CalculateDistance(tipPoint, basePoint);
			float angle = PolygonUtilities.GetAngleBetween(tipPoint, basePoint);

			PointF[] arrowPoints = new PointF[] 
			{
				tipPoint,
				PolygonUtilities.GetCirclePoint(tipPoint, distance*1.3f, angle - 18),
				basePoint, PolygonUtilities.GetCirclePoint(tipPoint, distance*1.3f,angle + 18)
			};

            SkyDemonPen borderPen = new SkyDemonPen(ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.8f), distance * 0.05f) { RoundJoins = false };
			context.DrawPolygon(arrowPoints, new SkyDemonSolidBrush(ColorUtility.Red), borderPen);
		}
        #endregion
        
        /// <summary>
        /// Refreshes only the numeric values; the passed entity stays the one given to the
        /// constructor. WarningUpdated is then raised for listeners.
        /// </summary>
        internal void Update(double distance, int recommendedAltitude, float virtualRadarDistance, float currentTrack)
        {
            this.distance = distance;
            this.recommendedAltitude = recommendedAltitude;
            this.virtualRadarDistance = virtualRadarDistance;
            this.currentTrack = currentTrack;
            OnWarningUpdated(EventArgs.Empty);
        }

        #endregion
	}
}
