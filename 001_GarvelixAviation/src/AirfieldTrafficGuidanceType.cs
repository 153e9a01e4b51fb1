namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents type of the airfield guidance
    /// </summary>
    public enum AirfieldTrafficGuidanceType : byte
    {
        /// <summary>
        /// Byte-sized kinds of traffic guidance drawing.
        /// </summary>
        CircuitDiagram,
        DepartureRoute,
        ArrivalRoute,
        BiDirectionalRoute,
        Hold
    }
}
