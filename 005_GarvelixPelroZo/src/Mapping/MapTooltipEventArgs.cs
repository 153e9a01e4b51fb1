/*
 * Carries a tooltip request for a point on the map. The point and base font are set at
 * construction; a handler can fill in the Element to show and change the Width, which starts at
 * 100.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal class MapTooltipEventArgs : EventArgs
	{
		private Point point;
		private FlowParentElement element;
		private Font baseFont;
		private int width = 100;

		public MapTooltipEventArgs(Point point, Font baseFont)
		{
			this.point = point;
			this.baseFont = baseFont;
		}

		public Point Point
		{
			get { return this.point; }
		}

		public FlowParentElement Element
		{
			get { return this.element; }
			set { this.element = value; }
		}

		public Font BaseFont
		{
			get { return this.baseFont; }
			set { this.baseFont = value; }
		}

		public int Width
		{
			get { return width; }
			set { width = value; }
		}
	}
}
