namespace Garvelix.Aviation
{
    /// <summary>
    /// The type of course (how it is displayed).
    /// </summary>
    public enum CourseType
    {
        /// <summary>
        /// How a course line is drawn.
        /// </summary>
        RhumbLine,
        GreatCircle,
    }
}
