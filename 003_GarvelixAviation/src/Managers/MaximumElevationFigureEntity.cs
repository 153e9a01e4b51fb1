/*
 * A map spot entity for maximum elevation figures on map layer 90, culled at scales below 250000
 * or above 2000000, and reported inside every clipping region.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
    public class MaximumElevationFigureEntity : SpotEntity
    {
        public MaximumElevationFigureEntity()
            :base(EarthPosition.SkyDemon)
        {
        }

        public override int MapLayer
        {
            get
            {
                return 90;
            }
        }

        public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            return scale < 250000 || scale > 2000000;
        }

        public override bool IsInside(SphereRegion clippingRegion)
        {
            return true;
        }
    }
}
