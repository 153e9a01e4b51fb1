using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
    public interface IFlightModelDataSupply
    {
        /// <summary>
        /// Wind for a given time, position, altitude and leg.
        /// </summary>
        Velocity GetWind(System.DateTime time, EarthPosition position, double altitude, RhumbLineLeg leg);

        double GetAltitude(EarthPosition position);

        /// <summary>
        /// Declination for a date and position; a warning is returned alongside the value.
        /// </summary>
        double CalculateMagneticDeclination(System.DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning);
    }
}
