namespace Garvelix.Aviation
{
    using System;
    using Garvelix.Aviation.Managers;
    using Garvelix.Mapping;

    /// <summary>
    /// Defines the expected interface of a data supply for flight modelling.
    /// </summary>
    public interface IFlightModelDataSupply
    {
        /// <summary>
        /// Gets the wind at the given time, position and level.
        /// </summary>
        /// <param name="time">
        /// The time.
        /// </param>
        /// <param name="position">
        /// The position.
        /// </param>
        /// <param name="level">
        /// The level.
        /// </param>
        /// <param name="leg">
        /// The leg.
        /// </param>
        /// <param name="outOfBounds">
        /// Set when the request is out of bounds.
        /// </param>
        /// <returns>
        /// The wind.
        /// </returns>
        Velocity GetWind(DateTime time, EarthPosition position, VerticalPosition level, RhumbLineLeg leg, out bool outOfBounds);

        /// <summary>
        /// Gets the altitude at the given position.
        /// </summary>
        /// <param name="position">
        /// The position.
        /// </param>
        /// <returns>
        /// The altitude.
        /// </returns>
        double GetAltitude(EarthPosition position);

        /// <summary>
        /// Gets the elevation to take off from or land at, at the given position.
        /// </summary>
        double GetTakeoffOrLandingElevation(EarthPosition position);

        /// <summary>
        /// Calculates the magnetic declination.
        /// </summary>
        /// <param name="date">
        /// The date.
        /// </param>
        /// <param name="latitude">
        /// The latitude.
        /// </param>
        /// <param name="longitude">
        /// The longitude.
        /// </param>
        /// <param name="altitude">
        /// The altitude.
        /// </param>
        /// <param name="warning">
        /// Any warning about the calculation.
        /// </param>
        /// <returns>
        /// The magnetic declination.
        /// </returns>
        double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning);
    }
}
