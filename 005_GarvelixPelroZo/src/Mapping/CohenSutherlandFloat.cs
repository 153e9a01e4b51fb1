using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Cohen-Sutherland line clipping against a rectangle of the screen; the screen twin of
	/// Garvelix.Mapping's CohenSutherlandDouble, which clips in degrees.
	/// </summary>
	internal class CohenSutherlandFloat
	{
		private const int INSIDE = 0;
		private const int LEFT = 1;
		private const int RIGHT = 2;
		private const int BOTTOM = 4;
		private const int TOP = 8;
		private float xmin;
		private float xmax;
		private float ymin;
		private float ymax;

		public CohenSutherlandFloat(RectangleF bounds)
		{
			xmin = bounds.Left;
			xmax = bounds.Right;
			ymin = bounds.Top;
			ymax = bounds.Bottom;
		}

		int ComputeOutCode(PointF p)
		{
			int code = INSIDE;
			if (p.X < xmin)
				code |= LEFT;
			else if (p.X > xmax)
				code |= RIGHT;
			if (p.Y < ymin)
				code |= TOP;
			else if (p.Y > ymax)
				code |= BOTTOM;
			return code;
		}

		/// <summary>
		/// Returns true when some part of the segment lies within the rectangle; p0 and p1 are then
		/// moved to the clipped ends.
		/// </summary>
		public bool Clip(ref PointF p0, ref PointF p1)
		{
			int c0 = ComputeOutCode(p0);
			int c1 = ComputeOutCode(p1);

			while (true)
			{
				if ((c0 | c1) == 0)
					return true;
				if ((c0 & c1) != 0)
					return false;

				// An outside end moves onto the edge it lies beyond.
				int c = c0 != 0 ? c0 : c1;
				PointF p;
				if ((c & TOP) != 0)
					p = new PointF(p0.X + (p1.X - p0.X) * (ymin - p0.Y) / (p1.Y - p0.Y), ymin);
				else if ((c & BOTTOM) != 0)
					p = new PointF(p0.X + (p1.X - p0.X) * (ymax - p0.Y) / (p1.Y - p0.Y), ymax);
				else if ((c & RIGHT) != 0)
					p = new PointF(xmax, p0.Y + (p1.Y - p0.Y) * (xmax - p0.X) / (p1.X - p0.X));
				else
					p = new PointF(xmin, p0.Y + (p1.Y - p0.Y) * (xmin - p0.X) / (p1.X - p0.X));

				if (c == c0)
				{
					p0 = p;
					c0 = ComputeOutCode(p0);
				}
				else
				{
					p1 = p;
					c1 = ComputeOutCode(p1);
				}
			}
		}
	}
}
