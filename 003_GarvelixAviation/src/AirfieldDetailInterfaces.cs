namespace Garvelix.Aviation
{
    /// <summary>
    /// Defines the expected interface of 2D surface details,
    /// that is, those details that are solely on a surface.
    /// </summary>
    public interface IAirfieldDetailSurface
    {
        /// <summary>
        /// Gets the details surface.
        /// </summary>
        AirfieldSurfaceType Surface { get; }
    }

    /// <summary>
    /// Defines the expected interface of 2D border details.
    /// </summary>
    public interface IAirfieldDetailBorder
    {
        /// <summary>
        /// Gets the details' border.
        /// </summary>
        AirfieldSurfaceBorderType Border { get; }
    }

    /// <summary>
    /// Defines the expected interface of 2D text-containing details.
    /// </summary>
    public interface IAirfieldDetailText
    {
        /// <summary>
        /// Gets the text of the detail.
        /// </summary>
        public string Text { get; }
    }

    /// <summary>
    /// Enumerates the types of line labels.
    /// </summary>
    public enum LineLabelType : byte
    {
        /// <summary>
        /// Labels the line with a flow arrow.
        /// </summary>
        Flow = 0,

        /// <summary>
        /// Labels the line with text to the left of the line.
        /// </summary>
        TextLeft = 1,

        /// <summary>
        /// Labels the line with text to the right of the line.
        /// </summary>
        TextRight = 2,

        /// <summary>
        /// Labels the line with text behind the line.
        /// </summary>
        TextBehind = 3,

        // Members the application uses that had none here.
        DownArrow = 4,
        OneWay = 5,
        Text = 6,
        UpArrow = 7,
    }
}
