/*
 * Holds one run of profile points in screen pixels, plus whether that run marks a gap in the
 * recorded log.
 */
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal class FlightLogProfileGeometryPart
	{
		private PointF[] points;
		private bool broken;
		
		public FlightLogProfileGeometryPart(PointF[] points, bool broken)
		{
			this.points = points;
			this.broken = broken;
		}
		
		public PointF[] Points
		{
			get { return this.points; }
		}
		
		public bool Broken
		{
			get { return this.broken; }
		}
	}
}
