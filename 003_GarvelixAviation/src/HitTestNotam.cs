using System;

using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// An airspace entity used solely for hit testing on NOTAM regions
    /// </summary>
    public class HitTestNotam : AirspaceEntity
    {
        Notam originalNotam;

        /// <summary>
        /// extraRadius widens the circle. extraHundredsOfFeet widens the vertical band, clamped to
        /// flight levels 0–999; for example, lower 10 with extra 20 gives 0.
        /// </summary>
        public HitTestNotam(Notam originalNotam, double extraRadius, int extraHundredsOfFeet)
            : base(
            AirspaceType.Notam, AirspaceClassification.Unknown, AirspaceActive.Unspecified, AirspaceApplicability.Unspecified,
            string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
            Notam.CreateNotamLateralGeometry(originalNotam.Position, originalNotam.Radius + extraRadius),
            Notam.CreateNotamVerticalGeometry(Math.Max(originalNotam.LowerFlightLevel - extraHundredsOfFeet, 0), Math.Min(originalNotam.UpperFlightLevel + extraHundredsOfFeet, 999), string.Empty, string.Empty))
        {
            this.originalNotam = originalNotam;
            // When we expand radii etc. of circle geometry, it sets a MilesPerPoint based on
            // their maximum radius calc. But since the NOTAM has a reasonable radius and the
            // route does not, the routes end up overly triangularised. So do the calcs again
            // with the new object, now that we've set it.

            CircleGeometry circle = Geometry as CircleGeometry;
            if (circle != null)
            {
                // Circles with a radius over 100 get 5 per point and smaller ones get 2.5.
                if (circle.Radius > 100)
                    circle.MilesPerPoint = 5;
                else circle.MilesPerPoint = 2.5;
            }

        }

        public Notam OriginalNotam { get { return originalNotam; } }
    }
}
