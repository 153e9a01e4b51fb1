namespace Garvelix.Aviation
{
    public enum CruisingSpeedType
    {
        /// <summary>
        /// Units for cruising speed.
        /// </summary>
        Knots,
        Mach,
        Kmph,
    }
}
