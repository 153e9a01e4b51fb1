namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates NOTAM purposes.
    /// </summary>
    public enum NotamPurpose : byte
    {
        /// <summary>
        /// Unknown purpose.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Purpose N.
        /// </summary>
        N = 1,

        /// <summary>
        /// Purpose B.
        /// </summary>
        B = 2,

        /// <summary>
        /// Purpose O.
        /// </summary>
        O = 3,

        /// <summary>
        /// Purpose M.
        /// </summary>
        M = 4,

        /// <summary>
        /// Checklist.
        /// </summary>
        Checklist = 5,

        /// <summary>
        /// Purposes B and O.
        /// </summary>
        BO = 6,

        /// <summary>
        /// Purposes N and B.
        /// </summary>
        NB = 7,

        /// <summary>
        /// Purposes N, B and O.
        /// </summary>
        NBO = 8,

        // Members the application uses that had none here.
        DoWhatYouWant = 9,
    }
}
