using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Handler for max altitude required by a rule in a given parameter set.
    /// </summary>
    public delegate float GetAltitudeDelegate(PenetrationCalculationParameters parameters, EarthPosition position, double distance);
}
