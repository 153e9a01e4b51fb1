namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a type of distance unit
    /// </summary>
    public enum DistanceType
    {
        /// <summary>
        /// Units for distances.
        /// </summary>
        NauticalMiles,
        StatuteMiles,
        Kilometres,
    }
}
