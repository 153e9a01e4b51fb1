namespace Garvelix.Aviation
{
    public enum NotamPurpose
    {
        /// <summary>
        /// Unknown is zero, the default.
        /// </summary>
        Unknown,
        N,
        B,
        O,
        M,
        Checklist,
        BO,
        NB,
        NBO,
    }
}
