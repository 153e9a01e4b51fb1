namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates message severities.
    /// </summary>
    public enum MessageSeverity
    {
        /// <summary>
        /// Informational message.
        /// </summary>
        Information,

        /// <summary>
        /// Normal message.
        /// </summary>
        Normal,

        /// <summary>
        /// Severe message.
        /// </summary>
        Severe,

        // Members the application uses that had none here.
        Warning = 3,
    }
}
