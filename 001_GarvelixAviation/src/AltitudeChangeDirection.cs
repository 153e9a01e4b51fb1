namespace Garvelix.Aviation
{
    public enum AltitudeChangeDirection
    {
        /// <summary>
        /// Direction of a change in altitude.
        /// </summary>
        None,
        Forward,
        Backward
    }
}
