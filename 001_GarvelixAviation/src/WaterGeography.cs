#region Using Directives
using Garvelix.Mapping;
#endregion

namespace Garvelix.Aviation
{
	/// <summary>
	/// A layer of aeronautical charts containing water information.
	/// </summary>
	public class WaterGeography : GeographyEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="WaterGeography"/> class.
		/// </summary>
		/// <param name="geometry">The geometry.</param>
		public WaterGeography(MultiplePointsGeometry geometry)
            : base(geometry)
		{
		}

        /// <summary>
        /// Gets the map layer with which this geography is associated.
        /// </summary>
        public override int MapLayer
        {
            // This number fixes which layer water is drawn on, so changing it moves water relative
            // to the other layers.
            get { return 5; } // Water map layer is 5
        }

        /// <summary>
        /// Override which culls the geography when the map is zoomed out
        /// beyond a scale of 2,000,000.
        /// </summary>
        /// <param name="clippingRegion">The clipping region.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="smallestDetailSize">The smallest detail size.</param>
        /// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.</param>
        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            // Water shapes are dropped at any scale above 2,000,000 no matter what the base checks
            // would decide; at exactly 2,000,000 they still go through the normal checks.
            if (scale > 2000000.0d)
            {
                return true;
            }

            // Below the threshold, water follows the same clipping and detail-size rules as every
            // other geography entity.
            return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
        }
	}
}
