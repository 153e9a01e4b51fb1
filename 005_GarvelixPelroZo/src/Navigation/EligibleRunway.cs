using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    /// <summary>
    /// A runway of the nearest airfield with the polygon (runway plus overrun) inside which the
    /// aircraft counts as on it.
    /// </summary>
    class EligibleRunway
    {
        public Runway Runway;
        public EarthPosition[] Polygon;
    }
}
