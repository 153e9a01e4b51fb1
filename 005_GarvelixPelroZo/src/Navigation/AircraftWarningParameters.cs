using Garvelix.Aviation;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// The headline details of a spoken traffic warning: what the traffic is, whether its
    /// position is estimated, its bearing relative to the aircraft's heading (degrees), its
    /// distance (NM) and how far above the aircraft it is (feet, negative below).
    /// </summary>
    struct AircraftWarningParameters
    {
        public AircraftSymbolType Type;
        public bool Estimated;
        public double RelativeBearing;
        public double Distance;
        public float FeetAbove;
    }
}
