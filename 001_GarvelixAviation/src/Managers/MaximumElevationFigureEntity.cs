/*
 * Map entity for a maximum elevation figure on layer 90. It passes every region test and is culled
 * only when the scale is below 250000 or above 2000000.
 */
namespace Garvelix.Aviation.Managers
{
	using Garvelix.Mapping;

	public class MaximumElevationFigureEntity : SpotEntity
	{
		public MaximumElevationFigureEntity()
			: base(EarthPosition.SkyDemon)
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
			return scale < 250000d || scale > 2000000d;
		}
		
		public override bool IsInside(SphereRegion clippingRegion) 
		{
			return true;
		}
	}
}
