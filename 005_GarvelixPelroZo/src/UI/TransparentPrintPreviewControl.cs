/*
 * Paints a vertical grey gradient over the client area, then lets the base print preview draw on
 * top.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
	internal class TransparentPrintPreviewControl : PrintPreviewControl
	{
		protected override void OnPaint(PaintEventArgs pevent)
		{
			using (var br = new LinearGradientBrush(this.ClientRectangle, Color.Red, Color.Red, LinearGradientMode.Vertical))
			{
				// These three stops replace the brush's red end colours: light grey at the top,
				// darkest two-thirds down, slightly lighter at the bottom.
				var cb = new ColorBlend(3);
				cb.Positions[0] = 0f;
				cb.Colors[0] = Color.FromArgb(172, 172, 172);
				cb.Positions[1] = 0.66f;
				cb.Colors[1] = Color.FromArgb(114, 114, 114);
				cb.Positions[2] = 1f;
				cb.Colors[2] = Color.FromArgb(133, 133, 133);
				br.InterpolationColors = cb;
				pevent.Graphics.FillRectangle(br, this.ClientRectangle);
			}
			base.OnPaint(pevent);
		}
	}
}
