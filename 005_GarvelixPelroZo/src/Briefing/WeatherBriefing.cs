/*
 * A scaled UI control that defines HeaderItem, a list entry drawn as a section heading: a grey
 * full-width band with a darker bottom line and white text. Measure must run before Draw, because
 * it stores the text height and bottom padding that Draw relies on.
 */
using System.Drawing;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Microsoft.Win32;

namespace Garvelix.PelroZo.Briefing
{
	internal class WeatherBriefing : ScaledUIControl
	{
		public WeatherBriefing()
        {
            
        }

		#region Items

		public class HeaderItem : SimpleListItem
		{
            private string text;
            private int textHeight;
            private int bottomPadding;

			public HeaderItem(string text)
			{
				this.text = text;
			}
			private TextFormattingInformation CreateTextFormat()
			{
				return TextFormattingInformation.CreateFormattingInformation(false, true, StringAlignment.Near, StringAlignment.Near, false);
			}
			public override Size Measure(Graphics graphics, int availableWidth)
			{
				using (Font font = CreateNormalFont())
                {
                    using (TextFormattingInformation format = CreateTextFormat())
                    {
                        Size size = IndependentText.MeasureText(graphics, this.text, font, availableWidth, format);
						// The text height is enlarged by 20%, for example a measured 20 becomes
						// 24, and then 4 scaled units of padding are added. The returned width is
						// 0.
						textHeight = (int)(size.Height * 1.2);

						bottomPadding = ScaledRendering.ScaleInt(4);

						return new Size(0, textHeight + bottomPadding);
					}
				}
			}
            public override void Draw(DrawingContext context, Rectangle bounds)
            {
                Graphics graphics = context.Graphics;

                // Removing the padding keeps the band from covering the gap below the heading.
                bounds.Height -= bottomPadding;

                // The band starts at x 0 and spans the parent's full client width, whatever
                // bounds.X and bounds.Width are. parent comes from the base item class.
                Rectangle backBounds = new Rectangle(0, bounds.Y, parent.ClientRectangle.Width, bounds.Height);

				using (Brush headingBackgroundBrush = new SolidBrush(Color.FromArgb(170, 170, 170)))
				{
					graphics.FillRectangle(headingBackgroundBrush, backBounds);
				}
				using (Pen headingBackgroundPen = new Pen(Color.FromArgb(80, 80, 80), 1))
                {
                    // Drawn at Bottom - 1 so the line sits inside the band rather than on the
                    // padding.
                    graphics.DrawLine(headingBackgroundPen, backBounds.X, backBounds.Bottom - 1, backBounds.Right, backBounds.Bottom - 1);
                }
				using (Font font = CreateNormalFont())
				{
					using (TextFormattingInformation format = this.CreateTextFormat())
					{
                        IndependentText.DrawText(graphics, this.text, font, new Rectangle(bounds.X, bounds.Y, bounds.Width, this.textHeight), format, Color.White);
					}
				}
			}
        }
        #endregion Items
    }
}
