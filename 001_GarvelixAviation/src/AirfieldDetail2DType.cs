namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the type of airfield detail.
    /// </summary>
    public enum AirfieldDetail2DType : byte
    {
        /// <summary>
        /// Stored as a byte; TrafficGuidance is pinned at 24 and Unknown at 255, so new members
        /// must not reuse those values.
        /// </summary>
        Surface,
        Building,
        YellowMarking,
        MainPerimeter,
        SignalSquare,
        BorderedSurface,
        BorderLine,
        LineLabel,
        Hold,
        TaxiwayCentreline,
        NoiseSensitiveArea,
        ReservedString1,
        ReservedString2,
        ReservedString3,
        ReservedByte1,
        ReservedByte2,
        ReservedByte3,
        ReservedByteString1,
        ReservedByteString2,
        ReservedByteString3,
        ReservedEmpty1,
        ReservedEmpty2,
        ReservedEmpty3,
        TrafficGuidance = 24,
        Unknown = 255
    }
}
