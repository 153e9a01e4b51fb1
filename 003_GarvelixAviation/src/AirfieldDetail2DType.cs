namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of two-dimensional airfield details.
    /// </summary>
    public enum AirfieldDetail2DType : byte
    {
        /// <summary>
        /// A surface.
        /// </summary>
        Surface = 0,

        /// <summary>
        /// A building.
        /// </summary>
        Building = 1,

        /// <summary>
        /// A yellow marking.
        /// </summary>
        YellowMarking = 2,

        /// <summary>
        /// The airport's main perimeter.
        /// </summary>
        MainPerimeter = 3,

        /// <summary>
        /// A signal square.
        /// </summary>
        SignalSquare = 4,

        /// <summary>
        /// A bordered surface.
        /// </summary>
        BorderedSurface = 5,

        /// <summary>
        /// A border line.
        /// </summary>
        BorderLine = 6,

        /// <summary>
        /// A line label.
        /// </summary>
        LineLabel = 7,

        /// <summary>
        /// A hold.
        /// </summary>
        Hold = 8,

        /// <summary>
        /// A taxiway centreline.
        /// </summary>
        TaxiwayCentreline = 9,

        /// <summary>
        /// A noise-sensitive area.
        /// </summary>
        NoiseSensitiveArea = 10,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedString1 = 11,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedString2 = 12,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedString3 = 13,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByte1 = 14,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByte2 = 15,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByte3 = 16,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByteString1 = 17,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByteString2 = 18,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedByteString3 = 19,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedEmpty1 = 20,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedEmpty2 = 21,

        /// <summary>
        /// Reserved.
        /// </summary>
        ReservedEmpty3 = 22,

        /// <summary>
        /// Traffic Guidance.
        /// </summary>
        TrafficGuidance = 24,

        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 255,

        // Members the application uses that had none here.
        Hardpan = 25,
        LeadInLine = 26,
        Runway = 27,
        Text = 28,
    }
}
