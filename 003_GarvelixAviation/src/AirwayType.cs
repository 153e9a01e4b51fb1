namespace Garvelix.Aviation
{
    using System.ComponentModel;

    /// <summary>
    /// Enumerates types of airway.
    /// </summary>
    public enum AirwayType : byte
    {
        /// <summary>
        /// Unknown airway class.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Class A airway.
        /// </summary>
        [Description("Class A")]
        ClassA = 1,

        /// <summary>
        /// Class B airway.
        /// </summary>
        [Description("Class B")]
        ClassB = 2,

        /// <summary>
        /// Class C airway.
        /// </summary>
        [Description("Class C")]
        ClassC = 3,

        /// <summary>
        /// Class D airway.
        /// </summary>
        [Description("Class D")]
        ClassD = 4,

        /// <summary>
        /// Class E airway.
        /// </summary>
        [Description("Class E")]
        ClassE = 5,

        /// <summary>
        /// Helicopter route airway.
        /// </summary>
        [Description("Helicopter Route")]
        HeliRoute = 6,

        /// <summary>
        /// VFR route airway.
        /// </summary>
        [Description("VFR Route")]
        VfrRoute = 7,

        /// <summary>
        /// ATS route airway.
        /// </summary>
        [Description("ATS Route")]
        AtsRoute = 8,

        /// <summary>
        /// Military route airway.
        /// </summary>
        [Description("Military Route")]
        MilitaryRoute = 9,

        /// <summary>
        /// GAFOR route airway.
        /// </summary>
        [Description("GAFOR Route")]
        GaforRoute = 10,

        /// <summary>
        /// Class E and TMZ airway.
        /// </summary>
        [Description("Class E and TMZ")]
        ClassETmz = 11,

        /// <summary>
        /// Mountain pass route airway.
        /// </summary>
        [Description("Mountain Pass Route")]
        PassRoute = 12,
    }
}
