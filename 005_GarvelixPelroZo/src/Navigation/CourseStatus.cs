namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Defines the status of the aircraft relative to the course.
    /// </summary>
    internal enum CourseStatus
    {
        /// <summary>
        /// There is no course to report on.
        /// </summary>
        NoCourse,

        /// <summary>
        /// The aircraft is on course.
        /// </summary>
        OnCourse,

        /// <summary>
        /// The aircraft is diverging from course.
        /// </summary>
        OffCourseDiverging,

        /// <summary>
        /// The aircraft is converging on course.
        /// </summary>
        OffCourseConverging,
    }
}
