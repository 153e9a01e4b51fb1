namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates the types of traffic guidance.
    /// </summary>
    public enum AirfieldTrafficGuidanceType : byte
    {
        /// <summary>
        /// The guidance is a circuit diagram.
        /// </summary>
        CircuitDiagram = 0,

        /// <summary>
        /// The guidance is for a departure route.
        /// </summary>
        DepartureRoute = 1,

        /// <summary>
        /// The guidance is for an arrival route.
        /// </summary>
        ArrivalRoute = 2,

        /// <summary>
        /// The guidance is for a bi-directional route.
        /// </summary>
        BiDirectionalRoute = 3,

        /// <summary>
        /// The guidance is for a hold.
        /// </summary>
        Hold = 4,

        // Members the application uses that had none here.
        OneWayCircuit = 5,
        Standard = 6,
        TwoWayCircuit = 7,
        Unknown = 8,
    }
}
