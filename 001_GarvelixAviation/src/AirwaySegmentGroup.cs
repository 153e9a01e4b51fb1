using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a continuous group of airway segments that are of the same type.
    /// </summary>
    /// <remarks>
    /// An airway can contain segments of different types, allowing the designers
    /// of a map to cater for the user that is trying to file a flight plan under
    /// IFR rules at a point where available airways switch from AirRoutes to Rnav.
    /// 
    /// AirwaySegmentGroups are created by loaders.
    /// </remarks>
    public class AirwaySegmentGroup
    {
        #region Fields

        private Airway airway;
        private AirwayRawSegment[] segments;
        private AirspaceEntity airspace;
        private bool isEmbedded;
        private AirwaySegmentGroup previousSegmentGroup;
        private AirwaySegmentGroup nextSegmentGroup;

        #endregion

        #region Constructor

        internal AirwaySegmentGroup(AirwayRawSegment[] segments)
        {
            // A group must hold at least one segment, since the properties below index the first
            // and last.
            if (segments == null || segments.Length == 0)
                throw new InvalidOperationException();

            this.segments = segments;
        }
        internal void SetAirspace(AirspaceEntity airspace)
        {
            this.airspace = airspace;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the airspace that corresponds to the lateral extents of the airway segment group.
        /// </summary>
        public AirspaceEntity GetAirspace()
        {
            // The corridor polygon is built once and cached; SetAirspace can supply it in advance.
            if (airspace == null)
            {
                // Work out the origin position, that is the average of the different extents so that we don't create false boundaries when
                // consecutive airways overlap.
                List<EarthPosition> inwardPositions = new List<EarthPosition>();
                List<EarthPosition> outwardPositions = new List<EarthPosition>();
                // First pass walks forward along the outward edge, adding a segment's finish
                // corner only when it does not match the next segment's start corner, so shared
                // junctions are not duplicated.
                for (int index = 0; index < segments.Length; index++)
                {
                    inwardPositions.Add(segments[index].StartPosition);
                    outwardPositions.Add(segments[index].OutwardPosition1);
                    if (index == segments.Length - 1 || segments[index].OutwardPosition2 != segments[index + 1].OutwardPosition1)
                    {
                        inwardPositions.Add(segments[index].FinishPosition);
                        outwardPositions.Add(segments[index].OutwardPosition2);
                    }
                }
                // Second pass walks backward along the inward edge to close the ring; the same
                // rule skips inward corners shared with the previous segment.
                for (int index = segments.Length - 1; index >= 0; index--)
                {
                    inwardPositions.Add(segments[index].FinishPosition);
                    outwardPositions.Add(segments[index].InwardPosition1);
                    if (index == 0 || segments[index].InwardPosition2 != segments[index - 1].InwardPosition1)
                    {
                        inwardPositions.Add(segments[index].StartPosition);
                        outwardPositions.Add(segments[index].InwardPosition2);
                    }
                }

                // Create the airspace.
                VerticalGeometry verticalGeometry = new VerticalGeometry(this.MinimumAltitude, this.MaximumAltitude);
                // Only the outward list, which by then holds both edges in ring order, forms the
                // polygon; the inward list is built but never used here.
                PolygonGeometry lateralGeometry = new PolygonGeometry(outwardPositions.ToArray());
                // The airway type is cast directly to an airspace classification, so the two enums
                // must share numeric values.
                airspace = new AirspaceEntity(AirspaceType.Airway, (AirspaceClassification)Type, AirspaceActive.Unspecified, AirspaceApplicability.Unspecified, airway.Identifier, airway.Identifier, string.Empty, string.Empty, string.Empty, string.Empty, lateralGeometry, verticalGeometry);
            }
            return airspace;
        }

        #endregion

        #region Properties

        public Airway Airway
        {
            get { return airway; }
            internal set { airway = value; }
        }
        public AirwayRawSegment FirstSegment
        {
            get { return segments[0]; }
        }
        public AirwayRawSegment LastSegment
        {
            get { return segments[segments.Length - 1]; }
        }
        public AirwaySegmentGroup PreviousSegmentGroup
        {
            get { return previousSegmentGroup; }
            internal set { previousSegmentGroup = value; }
        }
        public AirwaySegmentGroup NextSegmentGroup
        {
            get { return nextSegmentGroup; }
            internal set { nextSegmentGroup = value; }
        }
        /// <summary>
        /// Gets the segments valid for this segment group.
        /// </summary>
        public AirwayRawSegment[] Segments
        {
            get { return segments; }
        }
        /// <summary>
        /// Gets/sets a value that tells us if the segment group is embedded, that is if it is between other groups with the same properties.
        /// </summary>
        public bool IsEmbedded
        {
            get { return isEmbedded; }
            set { isEmbedded = value; }
        }
        /// <summary>
        /// Heights, widths, type and direction are read from the first segment; a group is expected
        /// to hold segments that agree on these.
        /// </summary>
        public VerticalPosition MinimumAltitude
        {
            get { return segments[0].MinimumAltitude; }
        }
        public VerticalPosition MaximumAltitude
        {
            get { return segments[0].MaximumAltitude; }
        }
        public double LeftWidth
        {
            get { return segments[0].LeftWidth; }
        }
        public double RightWidth
        {
            get { return segments[0].RightWidth; }
        }
        public AirwayType Type
        {
            get { return segments[0].Type; }
        }
        public AirwayDirection Direction
        {
            get { return segments[0].Direction; }
        }

        #endregion
    }
}
