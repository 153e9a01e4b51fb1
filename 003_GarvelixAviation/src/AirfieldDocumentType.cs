namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the types of airfield documents.
    /// </summary>
    public enum AirfieldDocumentType : byte
    {
        /// <summary>
        /// Unknown type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// An aerodrome chart.
        /// </summary>
        AerodromeChart = 1,

        /// <summary>
        /// An aerodrome's textual information.
        /// </summary>
        TextualInformation = 2,

        /// <summary>
        /// An instrument approach chart.
        /// </summary>
        InstrumentApproachChart = 3,

        /// <summary>
        /// A visual approach chart.
        /// </summary>
        VisualApproachChart = 4,

        /// <summary>
        /// An SID chart.
        /// </summary>
        SidChart = 5,

        /// <summary>
        /// A STAR chart.
        /// </summary>
        StarChart = 6,

        /// <summary>
        /// A parking and docking chart.
        /// </summary>
        ParkingDockingChart = 7,

        /// <summary>
        /// An AIP document.
        /// </summary>
        AipDocument = 8,

        /// <summary>
        /// An AIP chart.
        /// </summary>
        AipChart = 9,

        /// <summary>
        /// An instrument supporting document (e.g. DME minima list).
        /// </summary>
        InstrumentSupportingDocument = 10,

        /// <summary>
        /// A document with general information.
        /// </summary>
        GeneralInformation = 11,

        // Members the application uses that had none here.
        AirfieldData = 12,
        AlternativeLayout = 13,
        Approach = 14,
        AreaChart = 15,
        Chart = 16,
        DataTable = 17,
        Diagram = 18,
        EnrouteChart = 19,
        GroundManoeuvring = 20,
        GroundMovementChart = 21,
        IacChart = 22,
        Image = 23,
        InstrumentApproachProcedure = 24,
        LevelsChart = 25,
        Minima = 26,
        MinimumSafeAltitude = 27,
        MinimumSectorAltitude = 28,
        NonAerodromeDocument = 29,
        ObstacleSafeguarding = 30,
        Other = 31,
        Pdf = 32,
        Plate = 33,
        RNavInstrumentApproachProcedure = 34,
        Sketch = 35,
        SpecialInformationText = 36,
        SupportingDocument = 37,
        SurfaceMovementGuidanceImage = 38,
        VerticalProfileImage = 39,
        Warning = 40,
    }
}
