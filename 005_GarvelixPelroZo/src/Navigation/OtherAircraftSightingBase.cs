using System;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using System.Diagnostics;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Represent the last known status of an aircraft.
    /// </summary>
    internal abstract class OtherAircraftSightingBase
    {
        protected OtherAircraftSightingBase(OtherAircraftIdentifier uniqueIdentifier, AircraftSymbolType type, float altitude, float climbRateFpm, string displayIdentifier)
        {
            // Identifier value zero is reserved for GenericBearingless and must not be used by a
            // real sighting.
            Debug.Assert(uniqueIdentifier != OtherAircraftIdentifier.GenericBearingless);

            this.uniqueIdentifier = uniqueIdentifier;
            this.type = type;
            this.altitude = altitude;
            this.climbRateFpm = climbRateFpm;
            this.displayIdentifier = displayIdentifier;
            // The timestamp is taken when the object is constructed, not from the receiver, so Age
            // measures time since the report arrived here.
            this.timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets the unique identifier of the target.
        /// </summary>
        public OtherAircraftIdentifier UniqueIdentifier
        {
            get
            {
                return uniqueIdentifier;
            }
        }

        /// <summary>
        /// Gets the type of the aircraft.
        /// </summary>
        public AircraftSymbolType Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Gets the altitude of the aircraft in feet.
        /// </summary>
        public float Altitude
        {
            get
            {
                return altitude;
            }
        }

        /// <summary>
        /// Gets the climb rate of the aircraft in ft/min.
        /// </summary>
        public float ClimbRate
        {
            get
            {
                return climbRateFpm;
            }
        }

        /// <summary>
        /// Gets the string that should be displayed as an identifier in the UI.
        /// </summary>
        public string DisplayIdentifier
        {
            get
            {
                return displayIdentifier;
            }
        }

        /// <summary>
        /// Gets the age of the traffic report. i.e. time since report received.
        /// </summary>
        public TimeSpan Age
        {
            get
            {
                // Age grows on every read; callers comparing against the 5 s expiry see a live
                // value.
                return DateTime.UtcNow - timestamp;
            }
        }

        private OtherAircraftIdentifier uniqueIdentifier;
        private AircraftSymbolType type;
        private float altitude;
        private float climbRateFpm;
        private string displayIdentifier;
        private DateTime timestamp;
    }

    internal class BearinglessTarget: OtherAircraftSightingBase
    {
        /// <summary>
        /// EstimatedDistance and ThreatType come from the source as given; this class never derives
        /// them.
        /// </summary>
        public BearinglessTarget(OtherAircraftIdentifier uniqueIdentifier, AircraftSymbolType type, float altitude, float climbRate, string displayIdentifier, float estimatedDistance, AircraftThreatType threatType) : base(uniqueIdentifier, type, altitude, climbRate, displayIdentifier)
        {
            this.estimatedDistance = estimatedDistance;
            this.threatType = threatType;
        }

        /// <summary>
        /// Gets the estimated distance relative to distance from own ship.
        /// </summary>
        public float EstimatedDistance
        {
            get
            {
                return estimatedDistance;
            }
        }

        /// <summary>
        /// Gets the threat type determined from estimated distance.
        /// </summary>
        public AircraftThreatType ThreatType
        {
            get
            {
                return threatType;
            }
        }

        private float estimatedDistance;
        private AircraftThreatType threatType;
    }

    /// <summary>
    /// Positioned sighting whose Position, Track and GroundSpeed describe the moment the report
    /// arrived; consumers extrapolate using Age.
    /// </summary>
    internal class OtherAircraftSighting: OtherAircraftSightingBase
    {
        public OtherAircraftSighting(OtherAircraftIdentifier uniqueIdentifier, AircraftSymbolType type, float altitude, float climbRateFpm, string displayIdentifier, EarthPosition position, float track, float groundSpeed) : base(uniqueIdentifier, type, altitude, climbRateFpm, displayIdentifier)
        {
            this.position = position;
            this.track = track;
            this.groundSpeed = groundSpeed;
        }

        /// <summary>
        /// Gets the estimated position of the aircraft at the time the report.
        /// </summary>
        public EarthPosition Position
        {
            get
            {
                return position;
            }
        }

        /// <summary>
        /// Gets the track of the aircraft at time of time report.
        /// </summary>
        public float Track
        {
            get
            {
                return track;
            }
        }

        /// <summary>
        /// Gets the ground speed of the aircraft at the time the report.
        /// </summary>
        public float GroundSpeed
        {
            get
            {
                return groundSpeed;
            }
        }

        /// <summary>
        /// Ground/air state reported by some traffic sources.
        /// </summary>
        public GroundAirborneState AirborneState
        {
            get
            {
                return airborneState;
            }
            internal set
            {
                airborneState = value;
            }
        }

        /// <summary>
        /// Gets the alarm level the device reported: none for a positioned sighting, whose threat
        /// is the program's own analysis (only bearingless targets carry the device's level).
        /// </summary>
        public AircraftThreatType ThreatType
        {
            get
            {
                return AircraftThreatType.Unspecified;
            }
        }

        /// <summary>
        /// Should only be caled for positioned aircraft! Uses the speed of the aircraft to determine whether it is likely on the ground.
        /// </summary>
        public bool IsLikelyOnGround(Garvelix.Aviation.Managers.TerrainElevationProvider terrainElevation)
        {
            // Both conditions must hold: slower than 10 kt and within 200 ft of terrain.
            const double MaximumGroundSpeedKts = 10.0f;
            const double GroundClearanceFeet = 200.0f; // Because GA can do touch and go's pretty close to ground when they are not supposed to be!

            // Anything moving at 10 kt or faster counts as airborne without looking up terrain.
            if (GroundSpeed >= MaximumGroundSpeedKts)
                return false;

            var elevation = terrainElevation.GetPreciseElevationFeet(Position);

            // When terrain is unknown (NaN) the target is treated as airborne, so it is never
            // hidden by mistake.
            if (float.IsNaN(elevation))
                return false;
            
            return Altitude < elevation + GroundClearanceFeet;
        }

        private EarthPosition position;
        private float track;
        private float groundSpeed;
        private GroundAirborneState airborneState;
    }
}
