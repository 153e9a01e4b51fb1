namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumeration of radio aid types.
    /// </summary>
    public enum RadioAidType
    {
        /// <summary>
        /// VOR beacon type.
        /// </summary>
        Vor,

        /// <summary>
        /// NDB beacon type.
        /// </summary>
        Ndb,

        /// <summary>
        /// DME beacon type.
        /// </summary>
        Dme,

        /// <summary>
        /// VOR/DME beacon type.
        /// </summary>
        VorDme,

        /// <summary>
        /// Locator beacon type.
        /// </summary>
        Locator,

        /// <summary>
        /// TACAN beacon type.
        /// </summary>
        Tacan,

        /// <summary>
        /// VOR/TAC beacon type.
        /// </summary>
        VorTac,

        /// <summary>
        /// Instrument approach fan beacon type.
        /// </summary>
        InstrumentApproachFan,

        /// <summary>
        /// ILS beacon type.
        /// </summary>
        Ils,

        // Members the application uses that had none here.
        AmplitudeModulation = 9,
        DVOR = 10,
        Localiser = 11,
        NdbDme = 12,
        VordmeCollocated = 13,
    }
}
