namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents a type of measurement of mass.
    /// </summary>
    public enum MassType
    {
        /// <summary>
        /// Units for mass.
        /// </summary>
        Kilograms,
        Pounds,
    }
}
