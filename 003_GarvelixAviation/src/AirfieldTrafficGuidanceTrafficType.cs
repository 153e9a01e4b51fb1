namespace Garvelix.Aviation
{
    using System;

    /// <summary>
    /// Enumerates the types of traffic a traffic guidance applies to.
    /// </summary>
    [Flags]
    public enum AirfieldTrafficGuidanceTrafficType : byte
    {
        /// <summary>
        /// The guidance type traffic type is unspecified.
        /// </summary>
        Unspecified = 0,

        /// <summary>
        /// The guidance type is for normal powered aircraft.
        /// </summary>
        NormalPoweredAircraft = 1,

        /// <summary>
        /// The guidance type is for microlights.
        /// </summary>
        Microlights = 2,

        /// <summary>
        /// The guidance type is for helicopters.
        /// </summary>
        Helicopters = 4,

        /// <summary>
        /// The guidance type is for gliders.
        /// </summary>
        Gliders = 8,

        /// <summary>
        /// The guidance types is for auto gyros.
        /// </summary>
        AutoGyros = 16,

        // Members the application uses that had none here.
        PowerGlider = 32,
        SpecifiesType = 64,
    }
}
