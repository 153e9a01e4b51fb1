/*
 * Pairs the outline pen with an optional solid fill brush for drawing a waypoint symbol; with the
 * one-argument constructor, Brush stays null.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	class SkyDemonWaypointSymbol
	{
		public SkyDemonWaypointSymbol(SkyDemonPen pen)
		{
			this.Pen = pen;
		}

		public SkyDemonWaypointSymbol(SkyDemonPen pen, SkyDemonSolidBrush brush) : this(pen)
		{
			this.Brush = brush;
		}

		public SkyDemonSolidBrush Brush;
		public SkyDemonPen Pen;
	}
}
