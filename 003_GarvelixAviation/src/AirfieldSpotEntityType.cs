namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the types of airfield spot entities.
    /// </summary>
    public enum AirfieldSpotEntityType
    {
        /// <summary>
        /// A windsock.
        /// </summary>
        Windsock,

        /// <summary>
        /// A yellow C marking.
        /// </summary>
        YellowC,

        /// <summary>
        /// A beacon.
        /// </summary>
        Beacon,

        /// <summary>
        /// A spot where fuel is available.
        /// </summary>
        FuelPump,

        /// <summary>
        /// Marked out landing areas suitable for helicopters.
        /// </summary>
        HelicopterLandingArea,

        /// <summary>
        /// A business at the airfield.
        /// </summary>
        Business,

        /// <summary>
        /// Reserved.
        /// </summary>
        Reserved1,

        /// <summary>
        /// Reserved.
        /// </summary>
        Reserved2,

        /// <summary>
        /// Reserved.
        /// </summary>
        Reserved3,

        /// <summary>
        /// Reserved.
        /// </summary>
        Reserved4,

        /// <summary>
        /// Reserved.
        /// </summary>
        Reserved5,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByte1,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByte2,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByte3,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedString1,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedString2,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedString3,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByteString1,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByteString2,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByteString3,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedObstacle,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedEmpty1,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedEmpty2,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedEmpty3,

        // Members the application uses that had none here.
        Building = 24,
        Freetext = 25,
        Holding = 26,
        Parking = 27,
        Utility = 28,
    }
}
