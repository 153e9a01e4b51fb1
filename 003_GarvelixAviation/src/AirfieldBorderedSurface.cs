/*
 * Holds a surface area that also carries a border type; it keeps the surface detail's culling but
 * sits on base layer 12 (map layer 62) instead of 11.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirfieldBorderedSurface : AirfieldSurfaceDetail, IAirfieldDetailBorder
	{
		private AirfieldSurfaceBorderType border;
		
		public AirfieldBorderedSurface(MultiplePointsGeometry geometry, AirfieldSurfaceType surface, AirfieldSurfaceBorderType border)
			: base(geometry, surface, AirfieldDetail2DType.BorderedSurface, 12)
		{
			this.border = border;
		}

		public AirfieldSurfaceBorderType Border
		{
			get { return border; }
		}
    }
}
