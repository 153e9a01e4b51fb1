namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates ways of measuring fuel.
    /// </summary>
    public enum FuelMeasurementType
    {
        /// <summary>
        /// Fuel measured by volume.
        /// </summary>
        Volume,

        /// <summary>
        /// Fuel measured by weight.
        /// </summary>
        Weight,
    }
}
