using System.ComponentModel;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents classification of the airspace.
    /// </summary>
    public enum AirspaceClassification : byte
    {
        /// <summary>
        /// Unknown is zero, so an unset value means no class; the descriptions are display letters.
        /// </summary>
        [Description("Unknown")]
        Unknown,
        [Description("A")]
        A,
        [Description("B")]
        B,
        [Description("C")]
        C,
        [Description("D")]
        D,
        [Description("E")]
        E,
        [Description("F")]
        F,
        [Description("G")]
        G,
    }
}
