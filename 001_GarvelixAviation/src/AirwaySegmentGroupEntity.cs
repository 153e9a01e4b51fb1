/*
 * Wraps an AirwaySegmentGroup as a map entity whose line runs through the group's segments and
 * whose height band spans the group's minimum and maximum altitude. The name is the owning
 * airway's identifier, and the display name adds a readable airway type in front. GetInformation
 * adds rows for height band, one-way direction and magnetic track after the base rows. ShouldCull
 * hides the entity by airway type and map scale.
 */
using System;
using Garvelix.Mapping;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Representation of an airway.
    /// </summary>
    public class AirwaySegmentGroupEntity : GeometryEntity
    {
        private VerticalGeometry verticalGeometry;
        private AirwaySegmentGroup segmentGroup;

        /// <summary>
        /// The base constructor needs the lateral geometry before any field is set, so it is built
        /// by a static helper from the argument. A null group fails inside that helper.
        /// </summary>
        public AirwaySegmentGroupEntity(AirwaySegmentGroup segmentGroup)
            : base(CreateLateralGeometry(segmentGroup))
        {
            this.segmentGroup = segmentGroup;
            this.verticalGeometry = CreateVerticalGeometry(segmentGroup);
        }

        #region Protected Methods

        /// <summary>
        /// Gets the name we're going to display.
        /// </summary>
        /// <remarks>The display name includes the type.</remarks>
        protected override string GetNameForDisplay()
        {
            string displayName = this.Name;
            // Enum.IsDefined keeps values outside AirwayType, such as a cast raw number, from
            // getting a type prefix.
            if (Enum.IsDefined(typeof(AirwayType), segmentGroup.Type))
                displayName = Obstruction.GetFriendlyEnum(typeof(AirwayType), segmentGroup.Type) + " " + displayName;
            return displayName;
        }
        public override string Name
        {
            get { return this.segmentGroup.Airway.Identifier; }
        }

        protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
            base.GetInformation(information, serviceProvider);

            // Handle vertical geometry.
            if (this.VerticalGeometry != VerticalGeometry.Empty)
            {
                information.Add(new KeyValuePair<string, string>("Vertical", AirspaceEntity.FormatVerticalGeometry(this.VerticalGeometry)));
            }
            // For GaforRoute, a Vertical first row is dropped when its bottom is zero. Otherwise
            // it is renamed Reference Level and shows only the bottom, resolved with 0 as the
            // argument to GetAltitude.
            if (this.SegmentGroup.Type == AirwayType.GaforRoute)
            {
                if (information[0].Key == "Vertical")
                {
                    if (this.VerticalGeometry.Bottom.Value == 0)
                    {
                        information.RemoveAt(0);
                    }
                    else
                    {
                        information[0] = new KeyValuePair<string, string>("Reference Level", FormattingOptions.Default.FormatVerticalDistance(this.VerticalGeometry.Bottom.GetAltitude(0)));
                    }
                }
            }

            if (this.segmentGroup.Direction == AirwayDirection.Forwards)
            {
                // Direction uses only the first segment's heading, even when the group has several
                // segments.
                double heading = GreatCircle.CalculateHeading(this.segmentGroup.Segments[0].StartPosition, this.segmentGroup.Segments[0].FinishPosition);
                information.Add(new KeyValuePair<string, string>("Direction", BearingUtilities.GetCompassPoint(heading) + " Only"));
            }
            else if (this.segmentGroup.Direction == AirwayDirection.Backwards)
            {
                double heading = GreatCircle.CalculateHeading(this.segmentGroup.Segments[0].StartPosition, this.segmentGroup.Segments[0].FinishPosition);
                // Backwards routes report the reverse of the first segment's heading, so a heading
                // of 270 gives the compass point for 90.
                information.Add(new KeyValuePair<string, string>("Direction", BearingUtilities.GetCompassPoint(heading - 180.0) + " Only"));
            }

            // Mag Track is added only when the service provider is a DataManager and the route is
            // an AtsRoute.
            DataManager manager = serviceProvider as DataManager;
            if (manager != null && segmentGroup.Type == AirwayType.AtsRoute)
            {
                Garvelix.Aviation.Managers.MagneticDeclinationWarning warning;
                // Declination is computed at the first segment's start point, at the current UTC
                // time and at zero altitude.
                float declination = manager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)segmentGroup.Segments[0].StartPosition.LatitudeInDegrees, (int)segmentGroup.Segments[0].StartPosition.LongitudeInDegrees, 0.0f, out warning);
                string text = string.Empty;
                // Each allowed direction adds one magnetic track. ForwardsAndBackwards joins both
                // as "forward / reverse", and each is the true heading minus the declination. For
                // example, a heading of 100 with a declination of 2 gives 98.
                if (this.segmentGroup.Direction == AirwayDirection.ForwardsAndBackwards || this.segmentGroup.Direction == AirwayDirection.Forwards)
                {
                    text += FormattingOptions.Default.FormatAngle(GreatCircle.CalculateHeading(this.segmentGroup.Segments[0].StartPosition, this.segmentGroup.Segments[0].FinishPosition) - declination);
                }
                if (this.segmentGroup.Direction == AirwayDirection.ForwardsAndBackwards || this.segmentGroup.Direction == AirwayDirection.Backwards)
                {
                    text += (text.Length != 0) ? " / " : string.Empty;
                    text += FormattingOptions.Default.FormatAngle(GreatCircle.CalculateHeading(this.segmentGroup.Segments[0].FinishPosition, this.segmentGroup.Segments[0].StartPosition) - declination);
                }
                information.Add(new KeyValuePair<string, string>("Mag Track", text));
            }
        }

        #endregion

        #region Properties

        public VerticalGeometry VerticalGeometry
        {
            get { return verticalGeometry; }
        }

        #endregion

        #region Private Methods

        private static VerticalGeometry CreateVerticalGeometry(AirwaySegmentGroup segmentGroup)
        {
            return new VerticalGeometry(segmentGroup.MinimumAltitude, segmentGroup.MaximumAltitude);
        }

        private static PolylineGeometry CreateLateralGeometry(AirwaySegmentGroup segmentGroup)
        {
            // The polyline has one point per segment start plus the last segment's finish, so 3
            // segments give 4 points. Only the last segment's finish is used, so any gap between
            // segments is not drawn.
            EarthPosition[] positions = new EarthPosition[segmentGroup.Segments.Length + 1];
            for (int index = 0; index < segmentGroup.Segments.Length; index++)
            {
                positions[index] = segmentGroup.Segments[index].StartPosition;
            }
            positions[positions.Length - 1] = segmentGroup.Segments[segmentGroup.Segments.Length - 1].FinishPosition;
            return new PolylineGeometry(positions);
        }

        #endregion
        public AirwaySegmentGroup SegmentGroup
        {
            get { return segmentGroup; }
        }
        public override int MapLayer
        {
            get { return 123; }
        }
        /// <summary>
        /// RNav, AtsRoute and MilitaryRoute are hidden from scale 2,000,000 upwards, and all other
        /// types only above it. At exactly 2,000,000 an RNav route is hidden while a GaforRoute can
        /// still show. GaforRoute is also hidden below scale 50,000, and the base rules decide the
        /// rest.
        /// </summary>
        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            switch (segmentGroup.Type)
            {
                case AirwayType.RNav:
                case AirwayType.AtsRoute:
                case AirwayType.MilitaryRoute:
                    if (scale >= 2000000)
                        return true;
                    break;
            }
            if (scale > 2000000)
                return true;
            if (segmentGroup.Type == AirwayType.GaforRoute && scale < 50000)
                return true;
            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }
    }
    
}
