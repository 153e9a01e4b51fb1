/*
 * Holds a wind value picked from the map with its time, level and position, and registers the
 * altitude levels that the atmospheric model needs for this spot. The minimum level comes from
 * terrain elevation and the maximum from the aircraft's service ceiling, and IncreaseAltitude
 * steps between them.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo
{
    internal class WindDrawnItem : Entity
    {
        public EarthPosition Position;
        public Velocity Velocity;

        public WindDrawnItem(DateTime time, VerticalPosition level, EarthPosition position, Velocity velocity)
        {
            Time = time;
            Level = level;
            Position = position;
            Velocity = velocity;
        }

        public override string GetNameForDisplay()
        {
            return "Wind at " + FormattingOptions.Default.FormatTime(Time);
        }

        public VerticalPosition Level { get; private set; }
        public DateTime Time { get; private set; }

        /// <summary>
        /// Both are set only by EnsureAllForecastData and stay 0 until it runs.
        /// </summary>
        public int MinimumAltitude { get; private set; }
        public int MaximumAltitude { get; private set; }

        public override bool IsInside(SphereRegion clippingRegion)
        {
            // Never counts as inside a clipping region, and ShouldCull always returns true.
            return false;
        }

        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSizePixels, float smallestDetailSizeNm)
        {
            return true;
        }

        public void EnsureAllForecastData(AtmosphericModelManager atmosphericModel, TerrainElevationProvider terrainElevationProvider, Aircraft aircraft)
        {
            double elevation = terrainElevationProvider.Srtm30.GetElevationFeet(Position);
            // Elevation is rounded up to whole thousands of feet, with a floor of 1000; missing
            // elevation (NaN) also gives 1000. For example, 2300 ft gives 3000.
            MinimumAltitude = double.IsNaN(elevation) ? 1000 : (int)Math.Ceiling(elevation / 1000) * 1000;
            MinimumAltitude = Math.Max(MinimumAltitude, 1000);
            int maximum = (int)Math.Ceiling(aircraft.ServiceCeiling / 1000.0) * 1000;
            MaximumAltitude = Math.Max(0, MinimumAltitude + 1000);
            // The ceiling is rounded up to thousands and capped at 25,000; for example, 12,500
            // gives 13,000.
            MaximumAltitude = Math.Min(maximum, 25000);

            // Registrations are grouped in bulk-change calls; levels below 18,000 ft are
            // altitudes, and from 18,000 they are flight levels (18,000 becomes FL180).
            atmosphericModel.Requirements.BeginBulkChanges();
            for (int level = MinimumAltitude; level <= MaximumAltitude; level = IncreaseAltitude(level))
            {
                VerticalPosition vp = level < 18000 ? VerticalPosition.Altitude(level) :
                    VerticalPosition.FlightLevel(level / 100);
                atmosphericModel.Requirements.RegisterLevelRequirement(vp);
            }
            atmosphericModel.Requirements.EndBulkChanges();
        }

        /// <summary>
        /// Steps are 1000 ft below 3000, then to 6000, then 3000 ft up to 18,000, then 2000 ft.
        /// Values between steps snap forward: 4000 gives 6000 and 16,000 gives 18,000.
        /// </summary>
        public static int IncreaseAltitude(int altitude)
        {
            if (altitude < 3000)
                return altitude + 1000;
            else if (altitude < 6000)
                return 6000;
            else if (altitude <= 15000)
                return altitude + 3000;
            else if (altitude < 18000)
                return 18000;
            else
                return altitude + 2000;
        }
    }
}
