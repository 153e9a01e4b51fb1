namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of aircraft courses.
    /// </summary>
    public enum CourseType
    {
        /// <summary>
        /// Rhumb line course type.
        /// </summary>
        RhumbLine = 0,

        /// <summary>
        /// Great circle course type.
        /// </summary>
        GreatCircle = 1,
    }
}
