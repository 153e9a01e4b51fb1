namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a type of airfield holding area.
    /// </summary>
    public enum AirfieldHoldType : byte
    {
        /// <summary>
        /// Byte-sized kinds of hold marking.
        /// </summary>
        UnidirectionalRunwayHold,
        IntermediateRunwayHold,
        BidirectionalRunwayHold,
        StandardHold
    }
}
