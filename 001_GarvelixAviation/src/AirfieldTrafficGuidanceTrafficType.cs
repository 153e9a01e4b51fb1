using System;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents type of traffic for traffic guidance.
    /// </summary>
    [Flags]
    public enum AirfieldTrafficGuidanceTrafficType : byte
    {
        /// <summary>
        /// Bits may be combined; Unspecified is no bits set.
        /// </summary>
        Unspecified = 0,
        NormalPoweredAircraft = 1 << 0,
        Microlights = 1 << 1,
        Helicopters = 1 << 2,
        Gliders = 1 << 3,
        AutoGyros = 1 << 4
    }
}
