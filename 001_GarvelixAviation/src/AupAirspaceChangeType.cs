namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents whether the airspace is activated or deactivated.
    /// </summary>
    public enum AupAirspaceChangeType
    {
        /// <summary>
        /// Whether an AUP entry switches airspace on or off.
        /// </summary>
        Activation,
        Deactivation
    }
}
