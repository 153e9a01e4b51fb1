/*
 * Declares the read-only per-leg figures a leg model exposes: true and magnetic track and heading,
 * ground and true airspeed, time, fuel burn and wind.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation {
    public abstract class LegModelBase {
        public abstract double TrueTrack { get; }
        public abstract double MagneticTrack { get; }
        public abstract double TrueHeading { get; }
        public abstract double MagneticHeading { get; }
        public abstract double GroundSpeed { get; }
        public abstract TimeSpan Time { get; }
        public abstract double TrueAirspeed { get; }
        public abstract double FuelBurn { get; }
        public abstract Velocity Wind { get; }
    }
}
