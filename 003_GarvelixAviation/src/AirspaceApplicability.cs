namespace Garvelix.Aviation
{
    using System;
    
    /// <summary>
    /// Enumerates types of aircraft an airspace applies to.
    /// </summary>
    [Flags]
    public enum AirspaceApplicability : UInt16
    {
        /// <summary>
        /// No aircraft are specified, or it is otherwise unclear.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// Gliders.
        /// </summary>
        Gliders = 1,

        /// <summary>
        /// Helicopters.
        /// </summary>
        Helicopters = 2,

        /// <summary>
        /// Microlights.
        /// </summary>
        Microlights = 4,

        /// <summary>
        /// Night.
        /// </summary>
        NightFlying = 8,
    }
}
