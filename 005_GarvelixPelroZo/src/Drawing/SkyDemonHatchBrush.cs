/*
 * Holds a hatch fill as a pattern and two colours, and builds a GDI+ HatchBrush from them only
 * when CreateSdb is called, so MultiplyOpacity must come before it to take effect.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Fill of a hatch pattern in a fore colour over a fill colour.
	/// </summary>
	class SkyDemonHatchBrush : SkyDemonBrush
	{
		public SkyDemonHatchBrush(SkyDemonHatchStyle hatchStyle, Color foreColor, Color fillColor)
		{
			HatchStyle = hatchStyle;
			ForeColor = foreColor;
			FillColor = fillColor;
		}

		public SkyDemonHatchStyle HatchStyle { get; private set; }
		public Color ForeColor { get; private set; }
		public Color FillColor { get; private set; }

		public override void MultiplyOpacity(float opacity)
		{
			// The alpha passed is the old one scaled and truncated by the cast, e.g. 255 at
			// opacity 0.5 gives 127.
			ForeColor = ColorUtility.FromArgb((int)(ForeColor.A * opacity), ForeColor);
			FillColor = ColorUtility.FromArgb((int)(FillColor.A * opacity), FillColor);
		}

		public override Brush CreateSdb()
		{
			return new HatchBrush(GetDrawingHatchStyle(), ForeColor, FillColor);
		}

		HatchStyle GetDrawingHatchStyle()
		{
			switch (HatchStyle)
			{
				case SkyDemonHatchStyle.LightUpwardDiagonal:
					return System.Drawing.Drawing2D.HatchStyle.LightUpwardDiagonal;
				case SkyDemonHatchStyle.DiagonalCross:
					return System.Drawing.Drawing2D.HatchStyle.DiagonalCross;
				case SkyDemonHatchStyle.Dots:
					// Dots is the one style whose GDI+ name differs; it maps to the sparse
					// Percent10 pattern.
					return System.Drawing.Drawing2D.HatchStyle.Percent10;
				case SkyDemonHatchStyle.SmallGrid:
					return System.Drawing.Drawing2D.HatchStyle.SmallGrid;
				default:
					// Both LightDownwardDiagonal and any unnamed numeric value land here.
					return System.Drawing.Drawing2D.HatchStyle.LightDownwardDiagonal;
			}
		}
	}
}
