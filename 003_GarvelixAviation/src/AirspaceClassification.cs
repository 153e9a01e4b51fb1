namespace Garvelix.Aviation
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Enumerates classifications of airspace.
    /// </summary>
    public enum AirspaceClassification : Byte
    {
        /// <summary>
        /// The classification is unknown.
        /// </summary>
        [Description("Unknown")]
        Unknown = 0,

        /// <summary>
        /// The airspace is classified as Class A.
        /// </summary>
        [Description("A")]
        A = 1,

        /// <summary>
        /// The airspace is classified as Class B.
        /// </summary>
        [Description("B")]
        B = 2,

        /// <summary>
        /// The airspace is classified as Class C.
        /// </summary>
        [Description("C")]
        C = 3,

        /// <summary>
        /// The airspace is classified as Class D.
        /// </summary>
        [Description("D")]
        D = 4,

        /// <summary>
        /// The airspace is classified as Class E.
        /// </summary>
        [Description("E")]
        E = 5,

        /// <summary>
        /// The airspace is classified as Class F.
        /// </summary>
        [Description("F")]
        F = 6,

        /// <summary>
        /// The airspace is classified as Class G.
        /// </summary>
        [Description("G")]
        G = 7,

        // Members the application uses that had none here.
        GlidingSector = 8,
    }
}
