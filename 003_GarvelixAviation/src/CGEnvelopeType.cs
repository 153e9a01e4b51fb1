namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates types of CG envelope values.
    /// </summary>
    public enum CGEnvelopeType
    {
        /// <summary>
        /// Datum distance value type.
        /// </summary>
        DatumDistance = 0,

        /// <summary>
        /// Moment value type.
        /// </summary>
        Moment
    }
}
