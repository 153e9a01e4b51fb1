/*
 * Declares enums for choosing radar tiles by set and forecast or actual, and for weather icon
 * kinds.
 */
namespace Garvelix.PelroZo.Briefing {

    enum RadarTileSet
    {
        Europe
    }

    enum RadarTileType
    {
        Forecast,
        Actual
    }

    public enum WeatherIconType
    {
        /// <summary>
        /// As the zero value, this is what an unassigned icon type holds.
        /// </summary>
        None,
        Sunny,
        SunnyFewClouds,
        PartialSun,
        Overcast,
        OvercastRain,
        PartialRain,
        OvercastSnow,
        PartialSnow,
        Thunderstorm,
        Hail
    }
}
