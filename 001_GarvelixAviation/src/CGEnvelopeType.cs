using System.Diagnostics.CodeAnalysis;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Represents the type of an AircraftCGEnvelope, which can be described in either datum distance or moment-arm.
    /// </summary>
    public enum CGEnvelopeType
    {
        /// <summary>
        /// Whether envelope points are datum distances or moments, the two ways the envelope can be
        /// given.
        /// </summary>
        DatumDistance,
        Moment
    }
}
