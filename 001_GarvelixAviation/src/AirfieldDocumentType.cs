namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the type of document related to an airfield.
    /// </summary>
    public enum AirfieldDocumentType : byte
    {
        /// <summary>
        /// Byte-sized; Unknown is zero, the default for an unset value.
        /// </summary>
        Unknown,
        AerodromeChart,
        TextualInformation,
        InstrumentApproachChart,
        VisualApproachChart,
        SidChart,
        StarChart,
        ParkingDockingChart,
        AipDocument,
        AipChart,
        InstrumentSupportingDocument,
        GeneralInformation,
    }
}
