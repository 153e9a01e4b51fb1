using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A turning point of the route as drawn in the vertical profile.
	/// </summary>
	internal class VRTurningPoint
	{
		public PointF Point { get; set; }
	}
}
