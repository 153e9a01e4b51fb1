namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the type of a line label.
    /// </summary>
    public enum LineLabelType : byte
    {
        /// <summary>
        /// Byte-sized placement of a line label.
        /// </summary>
        Flow,
        TextLeft,
        TextRight,
        TextBehind,
    }
}
