using System.ComponentModel;

namespace Garvelix.Aviation
{
    /// <summary>
    /// The kind of flight rules applied to a journey.
    /// </summary>
    public enum JourneyFlightRules
    {
        /// <summary>
        /// Descriptions give the display text.
        /// </summary>
        [Description("VFR")]
        Vfr,
        [Description("IFR")]
        Ifr,
        [Description("Mixed")]
        Mixed,
    }
}
