/*
 * Traffic guidance is drawn along a polyline and tied to a runway identifier, either a single one
 * or a pair written as "A/B", plus a list of traffic levels; AirfieldCircuit pairs one guidance
 * line with one level. The static queries walk an aerodrome's mapped entities, keep the circuit
 * diagrams and narrow them to one runway end. They then split them into full circuits, whose ends
 * lie near both thresholds, and the rest, matched by hand direction. A two-point circuit diagram
 * is an orientation-only marker: its hand comes from the runway heading rather than from polygon
 * winding, and it gets a wider visibility test. The runway identifier and notes round-trip through
 * a "|"-separated string.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Pairs a lateral circuit with one of its traffic levels; the level is null when the circuit
    /// has no levels.
    /// </summary>
    public class AirfieldCircuit
    {
        private AirfieldTrafficGuidance lateralCircuit;
        private AirfieldTrafficGuidanceLevel trafficLevel;

        public AirfieldCircuit(AirfieldTrafficGuidance lateralCircuit, AirfieldTrafficGuidanceLevel trafficLevel)
        {
            this.lateralCircuit = lateralCircuit;
            this.trafficLevel = trafficLevel;
        }

        public AirfieldTrafficGuidance LateralCircuit
        {
            get { return lateralCircuit; }
        }

        public AirfieldTrafficGuidanceLevel TrafficLevel
        {
            get { return trafficLevel; }
        }
    }

    public class AirfieldTrafficGuidance : AirfieldDetail2D
    {
        private AirfieldTrafficGuidanceType guidanceType;
        private AirfieldTrafficGuidanceLevel[] trafficLevels;
        private string runwayIdentifier;
        private string notes;
        /// <summary>
        /// This flag is computed once from the traffic levels at construction and is not
        /// recomputed.
        /// </summary>
        private bool forSecondaryAircraft;

        public AirfieldTrafficGuidance(PolylineGeometry line, string runwayIdentifier, string identifier, AirfieldTrafficGuidanceType guidanceType, AirfieldTrafficGuidanceLevel[] trafficLevels)
            : base(line, AirfieldDetail2DType.TrafficGuidance, 41)
        {
            this.runwayIdentifier = runwayIdentifier;
            // The identifier argument is stored as the notes.
            this.notes = identifier;
            this.guidanceType = guidanceType;
            this.trafficLevels = trafficLevels;
            forSecondaryAircraft = DetermineForSecondaryAircraft();
        }

        public AirfieldTrafficGuidance(PolylineGeometry line, string serializedStrings, AirfieldTrafficGuidanceType guidanceType, AirfieldTrafficGuidanceLevel[] trafficLevels, bool throwExceptionForFutureData)
            : base(line, AirfieldDetail2DType.TrafficGuidance, 41)
        {
            // The input must contain at least one "|". For example, "09/27|Left" gives runway
            // "09/27" and notes "Left", and an empty second part becomes null notes.
            var strings = serializedStrings.Split('|');
            // Parts beyond the second are ignored unless the flag is set, in which case a
            // NotSupportedException is thrown.
            if (throwExceptionForFutureData && strings.Length > 2) throw new NotSupportedException();
            this.runwayIdentifier = strings[0];
            this.notes = strings[1].Length > 0 ? strings[1] : null;
            this.guidanceType = guidanceType;
            this.trafficLevels = trafficLevels;
            forSecondaryAircraft = DetermineForSecondaryAircraft();
        }
        
        /// <summary>
        /// Returns the first circuit for this runway end, orientation-only ones included, that is
        /// orientation-only or not full and whose hand, adjusted for the end, matches; it returns
        /// null when there is none.
        /// </summary>
        public static AirfieldTrafficGuidance FindNonFullLateralCircuit(Aerodrome airfield, RunwayEnd runway, CircuitDirection direction)
        {
            foreach (var lateralCircuit in GetLateralCircuitsForRunway(airfield, runway, true))
            {
                if (lateralCircuit.IsOrientationOnlyCircuit || !lateralCircuit.IsFullCircuit(runway.Runway))
                {
                    var thisDirection = GetCircuitDirection(lateralCircuit, runway);
                    if (thisDirection == direction)
                        return lateralCircuit;
                }
            }
            return null;
        }

        /// <summary>
        /// Lazily yields only the circuit diagrams among the mapped entities; two-point markers
        /// pass only when the caller asks for them.
        /// </summary>
        public static IEnumerable<AirfieldTrafficGuidance> GetLateralCircuits(Aerodrome airfield, bool includeOrientationOnly)
        {
            foreach (var detail in airfield.MappedEntities)
            {
                var circuit = detail as AirfieldTrafficGuidance;
                if (circuit != null && circuit.GuidanceType == AirfieldTrafficGuidanceType.CircuitDiagram && (!circuit.IsOrientationOnlyCircuit || includeOrientationOnly))
                    yield return circuit;
            }
        }

        public static IEnumerable<AirfieldTrafficGuidance> GetLateralCircuitsForRunway(Aerodrome airfield, RunwayEnd runway, bool includeOrientationOnly)
        {
            foreach (var circuit in GetLateralCircuits(airfield, includeOrientationOnly))
            {
                if (circuit.AppliesToRunwayIdentifier(runway.Identifier))
                    yield return circuit;
            }
        }

        /// <summary>
        /// Yields one entry per traffic level: two levels give two entries sharing the circuit, and
        /// a circuit with no levels still yields one entry with a null level.
        /// </summary>
        public static IEnumerable<AirfieldCircuit> GetCircuitsForRunway(Aerodrome airfield, RunwayEnd runway, bool includeOrientationOnly)
        {
            foreach (var circuit in GetLateralCircuitsForRunway(airfield, runway, includeOrientationOnly))
            {
                foreach (var tl in circuit.TrafficLevels)
                    yield return new AirfieldCircuit(circuit, tl);

                if (circuit.TrafficLevels.Length == 0)
                    yield return new AirfieldCircuit(circuit, null);
            }
        }

        /// <summary>
        /// Keeps the circuits whose ends lie near both runway thresholds and whose hand, adjusted
        /// for the queried end, equals the requested direction.
        /// </summary>
        public static IEnumerable<AirfieldTrafficGuidance> GetFullCircuits(Aerodrome airfield, RunwayEnd runway, CircuitDirection direction)
        {
            foreach (var circuit in GetLateralCircuitsForRunway(airfield, runway, true))
            {
                if (circuit.IsFullCircuit(runway.Runway))
                {
                    var circuitDirection = GetCircuitDirection(circuit, runway);
                    if (circuitDirection == direction)
                        yield return circuit;
                }
            }
        }

        public static CircuitDirection GetCircuitDirection(AirfieldTrafficGuidance circuit, RunwayEnd runway)
        {
            bool reversed;
            return GetCircuitDirection(circuit, runway, out reversed);
        }

        /// <summary>
        /// For a paired identifier whose first half is not the queried end, the hand is flipped and
        /// reversed is set. For example, a left-hand "09/27" queried for "27" becomes right-hand,
        /// while queried for "09" it stays left-hand; a single identifier never flips.
        /// </summary>
        public static CircuitDirection GetCircuitDirection(AirfieldTrafficGuidance circuit, RunwayEnd runway, out bool reversed)
        {
            var direction = circuit.GetCircuitDirection();
            if (circuit.RunwayIdentifier.IndexOf('/') != -1 && circuit.RunwayIdentifier.Substring(0, circuit.RunwayIdentifier.IndexOf('/')) != runway.Identifier)
            {
                reversed = true;
                direction = direction == CircuitDirection.RightHand ? CircuitDirection.LeftHand : CircuitDirection.RightHand;
            }
            else
            {
                reversed = false;
            }
            return direction;
        }

        /// <summary>
        /// Returns the first runway whose full, base or far identifier matches; a match on the full
        /// identifier reports the base end, and no match gives null with a null end.
        /// </summary>
        public static Runway FindRunway(IEnumerable<Runway> runways, string identifier)
        {
            RunwayEnd dummyEnd;
            return FindRunway(runways, identifier, out dummyEnd);
        }

        public static Runway FindRunway(IEnumerable<Runway> runways, string identifier, out RunwayEnd end)
        {
            end = null;
            foreach (var runway in runways)
            {
                if (runway.Identifier == identifier)
                {
                    end = runway.BaseEnd;
                    return runway;
                }
                if (runway.BaseIdentifier == identifier)
                {
                    end = runway.BaseEnd;
                    return runway;
                }
                if (runway.FarIdentifier == identifier)
                {
                    end = runway.FarEnd;
                    return runway;
                }
            }
            return null;
        }

        /// <summary>
        /// The result is true only if there is at least one level and no level includes the normal
        /// powered aircraft flag or is Unspecified. For example, a single gliders-only level gives
        /// true, and an empty list gives false.
        /// </summary>
        private bool DetermineForSecondaryAircraft()
        {
            var foundSecondary = TrafficLevels.Length > 0;
            foreach (var tl in TrafficLevels)
            {
                if ((tl.Traffic & AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft) == AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft
                    || tl.Traffic == AirfieldTrafficGuidanceTrafficType.Unspecified)
                {
                    foundSecondary = false;
                    break;
                }
            }
            return foundSecondary;
        }

        /// <summary>
        /// Only circuit diagrams have a hand. Three or more points use the polygon winding. With
        /// two points, the code builds a triangle from a point 1.0 back along the reciprocal of the
        /// heading parsed from the first identifier half, then the two drawn points, so the side
        /// the second point lies on sets the hand.
        /// </summary>
        public CircuitDirection GetCircuitDirection()
        {
            if (GuidanceType != AirfieldTrafficGuidanceType.CircuitDiagram) throw new InvalidOperationException();

            var points = Geometry.GetPointsUnfiltered();
            if (points.Length > 2)
                return PolygonDirectionToCircuitDirection(GeometryUtilities.GetPolygonDirection(points));

            var runwayIdentifier = RunwayIdentifier;
            if (runwayIdentifier.IndexOf('/') != -1)
                runwayIdentifier = runwayIdentifier.Substring(0, runwayIdentifier.IndexOf('/'));
            var magneticDirection = RunwayEnd.ParseRunwayIdentifierToMagneticDirection(runwayIdentifier);
            // A negative parse result falls back to left-hand.
            if (magneticDirection < 0)
                return CircuitDirection.LeftHand;
            return PolygonDirectionToCircuitDirection(
                GeometryUtilities.GetPolygonDirection(
                    new EarthPosition[] { GreatCircle.CalculatePosition(points[0], magneticDirection - 180, 1.0), points[0], points[1] }
                )
            );
        }

        private CircuitDirection PolygonDirectionToCircuitDirection(PolygonDirection polygonDirection)
        {
            // Clockwise winding means left-hand and anticlockwise means right-hand; any other
            // winding value throws.
            switch (polygonDirection)
            {
                case PolygonDirection.Clockwise:
                    return CircuitDirection.LeftHand;
                case PolygonDirection.Anticlockwise:
                    return CircuitDirection.RightHand;
                default:
                    throw new InvalidOperationException();
            }
        }

        public string GetStringsForSerialization()
        {
            // Null notes are written as an empty string, so runway "09/27" with no notes gives
            // "09/27|", which the reading constructor turns back into null notes.
            return string.Join("|", new string[] { RunwayIdentifier, Notes != null ? Notes : string.Empty });
        }

        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // The line is drawn only at scales above 5000 and up to 250000; the inherited test
            // then receives zero for both minimum detail sizes instead of the caller's values.
            if (scale > 250000 || (scale <= 5000))
                return true;
            return base.ShouldCull(clippingRegion, scale, 0, 0);
        }

        public override bool IsInside(SphereRegion clippingRegion)
        {
            // An orientation-only marker counts as inside when the view meets its own region
            // inflated by 2 nautical miles.
            if (IsOrientationOnlyCircuit)
            {
                var extendedRegion = Geometry.ClippingRegion.InflateNauticalMiles(2);
                return clippingRegion.IntersectsWith(extendedRegion);
            }
            else
            {
                return base.IsInside(clippingRegion);
            }
        }

        public bool ForSecondaryAircraft
        {
            get { return forSecondaryAircraft; }
        }

        public bool IsMultiDirection
        {
            get { return runwayIdentifier.IndexOf('/') != -1; }
        }

        /// <summary>
        /// This is false for anything other than a circuit diagram with more than two points, and
        /// when either threshold position is unknown. Otherwise the first and last points must lie
        /// near opposite thresholds, in either order.
        /// </summary>
        public bool IsFullCircuit(Runway runway)
        {
            if (GuidanceType != AirfieldTrafficGuidanceType.CircuitDiagram) return false;
            if (IsOrientationOnlyCircuit) return false;
            if (runway.BaseThresholdPosition == EarthPosition.Unknown || runway.FarThresholdPosition == EarthPosition.Unknown) return false;
            
            var points = Geometry.GetPointsUnfiltered();
            // The reverse pairing is tried only when the first point is not near the base end.
            if (IsCloseToThreshold(runway.BaseEnd, points[0]))
            {
                if (IsCloseToThreshold(runway.FarEnd, points[points.Length - 1]))
                    return true;
            }
            else if (IsCloseToThreshold(runway.BaseEnd, points[points.Length - 1]))
            {
                if (IsCloseToThreshold(runway.FarEnd, points[0]))
                    return true;
            }

            return false;
        }

        private static bool IsCloseToThreshold(RunwayEnd runway, EarthPosition position)
        {
            // Multiplying by 1852 treats the distance as nautical miles and converts it to metres,
            // so a point counts when it is within 200 m of the threshold or of a known displaced
            // threshold.
            return GreatCircle.CalculateDistance(position, runway.ThresholdPosition) * 1852.0 < 200.0
                || (runway.DisplacedThresholdPosition != EarthPosition.Unknown &&
                    GreatCircle.CalculateDistance(position, runway.DisplacedThresholdPosition) * 1852.0 < 200.0);
        }

        public bool IsOrientationOnlyCircuit
        {
            // The point count is read unfiltered on each call.
            get { return GuidanceType == AirfieldTrafficGuidanceType.CircuitDiagram && Geometry.GetPointsUnfiltered().Length == 2; }
        }

        public AirfieldTrafficGuidanceType GuidanceType
        {
            get { return guidanceType; }
        }

        public AirfieldTrafficGuidanceLevel[] TrafficLevels
        {
            get { return trafficLevels; }
        }

        public string RunwayIdentifier
        {
            get { return runwayIdentifier; }
        }

        public string Notes
        {
            get { return notes; }
        }

        public override string GetNameForDisplay()
        {
            var value = "Traffic Guidance, " + GuidanceType.ToString() + ", " + RunwayIdentifier.ToString();
            return value;
        }

        // identifier must be exactly the correct identifier
        public bool AppliesToRunwayIdentifier(string identifier)
        {
            // Without a "/", the whole stored identifier must match. Otherwise it is split at the
            // first "/" and either half may match, so "09/27" accepts "09" and "27" but not
            // "09/27" itself.
            var barindex = runwayIdentifier.IndexOf('/');
            if (barindex == -1)
                return runwayIdentifier == identifier;
            else
            {
                var circuitBaseRunwayString = runwayIdentifier.Substring(0, barindex);
                var circuitFarRunwayString = runwayIdentifier.Substring(barindex + 1);
                return identifier == circuitBaseRunwayString || identifier == circuitFarRunwayString;
            }
        }
    }
}
