namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of AUP airspace changes.
    /// </summary>
    public enum AupAirspaceChangeType
    {
        /// <summary>
        /// Airspace activation.
        /// </summary>
        Activation,

        /// <summary>
        /// Airspace deactivation.
        /// </summary>
        Deactivation,
    }
}
