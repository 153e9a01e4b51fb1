namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates units of mass.
    /// </summary>
    public enum MassType
    {
        /// <summary>
        /// Mass measured in kilograms.
        /// </summary>
        Kilograms,

        /// <summary>
        /// Mass measured in pounds.
        /// </summary>
        Pounds,

        // Members the application uses that had none here.
        Gram = 2,
    }
}
