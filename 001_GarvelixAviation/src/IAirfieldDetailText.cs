namespace Garvelix.Aviation
{
    /// <summary>
    /// Handles detail which has text.
    /// </summary>
    public interface IAirfieldDetailText
    {
        /// <summary>
        /// Gets the text.
        /// </summary>
        string Text { get; }
    }
}
