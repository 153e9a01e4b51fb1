/*
 * A black-backed message box that shows a bold heading and a message inside a two-tone border,
 * with a "touch to dismiss" label in its bottom-right corner. It disposes itself when released
 * with a left click inside it. LayoutMessageControls sizes and centres each MessageControl child
 * of a parent by calling Measure. Measure also stores the dismiss label size that OnPaint reads,
 * so Measure must run before painting; otherwise the label and the content area are computed from
 * a zero size. OnPaint draws the heading at full size, then shrinks the message font until the
 * message fits the space that remains.
 */
using System.Drawing;
using System;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Implements a GPS message
	/// </summary>
	internal class MessageControl : Control
	{
		public MessageControl(string heading, string message, Color borderColor, Color foregroundColor)
		{
			this.heading = heading;
			this.message = message;
			this.borderColor = borderColor;
			this.foregroundColor = foregroundColor;
			BackColor = Color.Black;
		}
		
		/// <summary>
		/// Shared by every instance: Measure measures it and OnPaint draws it in the bottom-right
		/// corner.
		/// </summary>
		private static string dismissText = "touch to dismiss";
		
		private string heading;
		private string message;
		private Color borderColor;
		private Color foregroundColor;
		/// <summary>
		/// Written only by Measure. OnPaint takes its height off the content area and builds the
		/// label box from it.
		/// </summary>
		private Size dismissTextSize;
		
		/// <summary>
		/// Lays out message controls child of a control
		/// </summary>
		/// <param name="parentControl"></param>
		public static void LayoutMessageControls(Control parentControl)
		{
			foreach (object o in parentControl.Controls) {
				MessageControl mc = o as MessageControl;
				if (mc != null) {
					// Each message is limited to 80% of the parent's client area; a 400x300 parent
					// gives a 320x240 maximum.
					int maximumWidth = (int) (parentControl.ClientRectangle.Width * 0.8);
					int maximumHeight = (int) (parentControl.ClientRectangle.Height * 0.8);
					Size size = mc.Measure(maximumWidth, maximumHeight);
					// Centred in the parent: with a 400-wide parent and a 320-wide message, X is
					// 400/2 - 320/2 = 40.
					Rectangle rectangle = new Rectangle(parentControl.ClientRectangle.X + parentControl.ClientRectangle.Width / 2 - size.Width / 2, parentControl.ClientRectangle.Y + parentControl.ClientRectangle.Height / 2 - size.Height / 2, size.Width, size.Height);
					// Bounds is assigned only when it differs, so an unchanged layout causes no
					// resize.
					if (rectangle != mc.Bounds)
						mc.Bounds = Rectangle.Round(rectangle);
				}
			}
		}
		
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Only a left-button release inside the client area dismisses; releasing after
			// dragging out leaves the message shown.
			if (e.Button == MouseButtons.Left)
				if (ClientRectangle.Contains(e.X, e.Y))
					Dispose();
		}
		
		public Size Measure(int maximumWidth, int maximumHeight)
		{
			Size size = new Size(0, 0);
			// Text wraps within the maximum width less a scaled 6-pixel margin on each side.
			int contentWidth = maximumWidth - ScaledRendering.ScaleInt(6) * 2; // 6 is the margins
			using (Graphics graphics = CreateGraphics())
			using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, false))
			{
				using (Font font = CreateHeadingFont())
				{
					// Heading and message heights add up, and the width is the wider of the two.
					Size hs = IndependentText.MeasureText(graphics, heading, font, contentWidth, format);
					size.Width = Math.Max(size.Width, hs.Width);
					size.Height += hs.Height;
				}
				using (Font font = CreateMessageFont())
				{
					Size ms = IndependentText.MeasureText(graphics, message, font, contentWidth, format);
					size.Width = Math.Max(size.Width, ms.Width);
					size.Height += ms.Height;
				}
				using (Font font = FontSizing.CreateReadingFont(SdFontSize.Small))
				{
					// The dismiss label is measured with its own format and kept for OnPaint; only
					// its height adds to the size.
					dismissTextSize = IndependentText.MeasureText(graphics, dismissText, font, TextFormattingInformation.LeftCentreTextFormat);
				}
			}
			// Margins are added back, then each dimension is capped. Text taller than the cap is
			// handled by OnPaint shrinking the message font.
			size.Width += ScaledRendering.ScaleInt(6) * 2;
			size.Width = Math.Min(size.Width, maximumWidth);
			size.Height += ScaledRendering.ScaleInt(6) * 2;
			size.Height += dismissTextSize.Height;
			size.Height = Math.Min(size.Height, maximumHeight);
			return size;
		}
		
		private Font CreateHeadingFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Large, FontStyle.Bold);
		}

		private Font CreateMessageFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Medium, FontStyle.Bold);
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			int bw = ScaledRendering.ScaleInt(1);
			int bw2 = ScaledRendering.ScaleInt(2);
			// Top and left strips are lightened and right and bottom strips darkened. Each strip
			// is bw2 thick and inset by bw.
			using (Brush b = new SolidBrush(ColorUtility.AdjustColorBrightness(borderColor, 30)))
			{
				g.FillRectangle(b, bw, bw, ClientRectangle.Width - bw * 2, bw2);
				g.FillRectangle(b, bw, bw, bw2, ClientRectangle.Height - bw * 2);
			}
			using (Brush b = new SolidBrush(ColorUtility.AdjustColorBrightness(borderColor, -40)))
			{
				g.FillRectangle(b, ClientRectangle.Right - bw2 - bw, bw, bw2, ClientRectangle.Height - bw * 2);
				g.FillRectangle(b, bw, ClientRectangle.Bottom - bw2 - bw, ClientRectangle.Width - bw * 2, bw2);
			}
			Rectangle contentRectangle = ClientRectangle;
			// Content area is the client area less the 6-pixel margin on all sides, less the
			// dismiss label height at the bottom.
			contentRectangle.Inflate(-ScaledRendering.ScaleInt(6), -ScaledRendering.ScaleInt(6));
			contentRectangle.Height -= dismissTextSize.Height;
			using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, false))
			{
				using (Font f = CreateHeadingFont())
				{
					Size size = IndependentText.MeasureText(g, heading, f, contentRectangle.Width, format);
					Rectangle rectangle = new Rectangle(contentRectangle.X, contentRectangle.Y, contentRectangle.Width, size.Height);
					IndependentText.DrawText(g, heading, f, rectangle, format, Color.White);
					// The heading keeps its measured height at the top, and the message gets what
					// is left.
					contentRectangle.Y += size.Height;
					contentRectangle.Height -= size.Height;
				}
				
				float fontSize = FontSizing.GetNormalFontSize(SdFontSize.Medium);
				// Starting at the normal medium size, each pass measures the message and draws it
				// vertically centred once it fits. Otherwise the size drops by 0.25. A start of 10
				// allows at most 21 tries (10, 9.75 … 5.0), after which nothing is drawn.
				while (true) {
					using (Font f = FontSizing.CreateReadingFont(fontSize, FontStyle.Regular))
					{
						Size size = IndependentText.MeasureText(g, message, f, contentRectangle.Width, format);
						if (size.Height <= contentRectangle.Height) {
							IndependentText.DrawText(g, message, f, new Rectangle(contentRectangle.X, contentRectangle.Y + contentRectangle.Height / 2 - size.Height / 2, contentRectangle.Width, size.Height), format, Color.White);
							break;
						} else {
							fontSize -= 0.25f;
							if (fontSize < 5.0f)
								break;
						}
					}
				}
			}
			using (Font f = FontSizing.CreateReadingFont(SdFontSize.Small))
			{
				// The label box is the dismiss text size plus 4 pixels each way, anchored to the
				// bottom-right. It is filled with the back colour so the border strips under it
				// are covered.
				Size s = dismissTextSize;
				s.Width += 4;
				s.Height += 4;
				Rectangle labelRectangle = new Rectangle(ClientRectangle.Right - s.Width, ClientRectangle.Bottom - s.Height, s.Width, s.Height);
				using (Brush b = new SolidBrush(BackColor))
				e.Graphics.FillRectangle(b, labelRectangle);
				labelRectangle.Height -= 2;
				IndependentText.DrawText(e.Graphics, dismissText, f, labelRectangle, TextFormattingInformation.CentreCentreTextFormat, Color.DeepSkyBlue);
				// DrawRectangle outlines one pixel beyond width and height, so shrinking both
				// keeps the outline inside the control.
				labelRectangle.Height++;
				labelRectangle.Width--;
				using (Pen p = new Pen(borderColor)) {
					e.Graphics.DrawRectangle(p, labelRectangle);
				}
			}
		}
	}
}
