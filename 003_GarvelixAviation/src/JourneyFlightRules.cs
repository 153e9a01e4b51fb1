namespace Garvelix.Aviation
{
    using System.ComponentModel;

    /// <summary>
    /// Enumerates the flight rules of a journey.
    /// </summary>
    public enum JourneyFlightRules
    {
        /// <summary>
        /// VFR.
        /// </summary>
        [Description("VFR")]
        Vfr,

        /// <summary>
        /// IFR.
        /// </summary>
        [Description("IFR")]
        Ifr,

        /// <summary>
        /// Mixed VFR and IFR.
        /// </summary>
        [Description("Mixed")]
        Mixed,

        // Members the application uses that had none here.
        Default = 3,
        [Description("Default")]
        ReventToDefault = 4,
        SVFR = 5,
    }
}
