using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// Represents a leg of a journey with attached navigational
    /// information.
    /// </summary>
    internal struct NavigatingCourse
    {
        public RhumbLineLeg Leg;

        public CourseBase Course;

        /// <summary>
        /// Gets the distance along the course of the position.
        /// </summary>
        public double DistanceAlongTrack;

        /// <summary>
        /// Gets the cross track error of the position.
        /// </summary>
        public double CrossTrackError;

        /// <summary>
        /// Gets the relative proximity of the position to the course.
        /// </summary>
        public double Proximity;

        #region IsEmpty stuff

        /// <summary>
        /// Gets a flag indicating whether this instance is considered empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Emptiness depends only on Leg, so Empty is the default value of this struct,
                // with a null Leg.
                return this.Leg == null;
            }
        }

        public static NavigatingCourse Empty = new NavigatingCourse();

        #endregion

        /// <summary>
        /// The measurement fields start at zero; the caller fills them in with the values for the
        /// current position.
        /// </summary>
        public NavigatingCourse(RhumbLineLeg leg)
        {
            Leg = leg;
            // Requires a non-null leg, because CreateCourse is called on it immediately.
            Course = leg.CreateCourse();

            DistanceAlongTrack = 0;
            CrossTrackError = 0;
            Proximity = 0;
        }
    }
}
