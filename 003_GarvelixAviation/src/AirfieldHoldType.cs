namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the types of airfield holds.
    /// </summary>
    public enum AirfieldHoldType : byte
    {
        /// <summary>
        /// Hold for unidirectional runways.
        /// </summary>
        UnidirectionalRunwayHold = 0,

        /// <summary>
        /// Hold for intermediate runways.
        /// </summary>
        IntermediateRunwayHold = 1,

        /// <summary>
        /// Hold for bidirectional runways.
        /// </summary>
        BidirectionalRunwayHold = 2,

        /// <summary>
        /// Standard hold.
        /// </summary>
        StandardHold = 3,

        // Members the application uses that had none here.
        Extended = 4,
        Temporary = 5,
    }
}
