/*
 * Works out the geographic footprint of one georeferenced airfield plate. The four corners of the
 * unit plate square are mapped to world positions, and these give a clipping region and an area. A
 * second, padded outline and region surround the plate. Everything is computed once in the
 * constructor and held in public fields.
 */
using Garvelix.Mapping;
using System;
using System.Linq;

namespace Garvelix.PelroZo.Briefing
{
    using Garvelix.Aviation;

    class AirfieldVectorPlate
    {
        public Aerodrome Airfield;
        public AirfieldPlate Plate;
        public CachedPlateFile CachedPlate;
        public GeoReferencingInformation Georef;
        public EarthPosition[] OutlinePolygon;
        public EarthPosition[] ExpandedOutlinePolygon;
        public SphereRegion ClippingRegion;
        public SphereRegion ExpandedClippingRegion;
        public double AreaCoveredInMiles;

        public AirfieldVectorPlate(Aerodrome airfield, AirfieldPlate plate, CachedPlateFile cachedPlate, GeoReferencingInformation georef)
        {
            this.Airfield = airfield;
            this.Plate = plate;
            this.CachedPlate = cachedPlate;
            this.Georef = georef;

            // Plate coordinates (0,0), (1,0), (1,1), (0,1) trace the plate's edge in order, so
            // edges 0-1 and 1-2 are two adjacent sides.
            OutlinePolygon = new EarthPosition[] {
                georef.PlateToWorld(0f, 0f),
                georef.PlateToWorld(1f, 0f),
                georef.PlateToWorld(1f, 1f),
                georef.PlateToWorld(0f, 1f) };

            ClippingRegion = new SphereRegion(OutlinePolygon);
            AreaCoveredInMiles = GeometryUtilities.AreaOfPolygonInMiles(OutlinePolygon);

            // Construct polygon that represents 4nm border surrounding the plate.
            double expansionDistance = 4.0;
            // The padding is capped at twice the shorter of the two adjacent sides. For example,
            // sides of 10 and 1.5 give min(4, 3) = 3, while sides of 10 and 6 keep the full 4.
            double minimumDimension = Math.Min(
                GreatCircle.CalculateDistance(OutlinePolygon[0], OutlinePolygon[1]),
                GreatCircle.CalculateDistance(OutlinePolygon[1], OutlinePolygon[2]));
            expansionDistance = Math.Min(expansionDistance, minimumDimension * 2);

            // Corner 0 is pushed west and north, corner 1 north and east, corner 2 east and south,
            // and corner 3 south and west, giving eight points. These enclose the plate as a
            // padded box when corner 0 is its north-west corner and the corners run clockwise.
            ExpandedOutlinePolygon = new EarthPosition[] {
                GreatCircle.CalculatePosition(OutlinePolygon[0], 270, expansionDistance),
                GreatCircle.CalculatePosition(OutlinePolygon[0], 0, expansionDistance),
                GreatCircle.CalculatePosition(OutlinePolygon[1], 0, expansionDistance),
                GreatCircle.CalculatePosition(OutlinePolygon[1], 90, expansionDistance),
                GreatCircle.CalculatePosition(OutlinePolygon[2], 90, expansionDistance),
                GreatCircle.CalculatePosition(OutlinePolygon[2], 180, expansionDistance),
                GreatCircle.CalculatePosition(OutlinePolygon[3], 180, expansionDistance),
                GreatCircle.CalculatePosition(OutlinePolygon[3], 270, expansionDistance) };

            ExpandedClippingRegion = new SphereRegion(ExpandedOutlinePolygon);
        }
    }
}
