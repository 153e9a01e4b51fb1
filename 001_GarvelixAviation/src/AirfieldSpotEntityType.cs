namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents type of the airfield spot entity.
    /// </summary>
    public enum AirfieldSpotEntityType
    {
        /// <summary>
        /// Members are ordered by position, so inserting one shifts every later value.
        /// </summary>
        Windsock,
        YellowC,
        Beacon,
        FuelPump,
        HelicopterLandingArea,
        Business,
        Reserved1,
        Reserved2,
        Reserved3,
        Reserved4,
        Reserved5,
        ReservedByte1,
        ReservedByte2,
        ReservedByte3,
        ReservedString1,
        ReservedString2,
        ReservedString3,
        ReservedByteString1,
        ReservedByteString2,
        ReservedByteString3,
        ReservedObstacle,
        ReservedEmpty1,
        ReservedEmpty2,
        ReservedEmpty3
    }
}
