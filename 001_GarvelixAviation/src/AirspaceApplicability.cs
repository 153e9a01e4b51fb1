using System;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents applicability of air space rules.
    /// </summary>
    [Flags()]
    public enum AirspaceApplicability : ushort
    {
        /// <summary>
        /// Bits may be combined; Unspecified is no bits set.
        /// </summary>
        Unspecified = 0x00,
        Gliders = 0x01,
        Helicopters = 0x02,
        Microlights = 0x04,
        NightFlying = 0x08
    }
}
