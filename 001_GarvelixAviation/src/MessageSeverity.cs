namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents severity for a given message.
    /// </summary>
    public enum MessageSeverity
    {
        /// <summary>
        /// Severity levels, lowest first.
        /// </summary>
        Information,
        Normal,
        Severe
    }
}
