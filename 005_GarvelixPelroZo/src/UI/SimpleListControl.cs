/*
 * Serves as the base for single-row interactive list entries, supplying a shared row height and a
 * bevelled border helper used by the check box and stepper rows.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal abstract class SimpleListControl : SimpleListItem
    {
        protected SimpleListControl()
        {
        }

        /// <summary>
        /// Height is the sample string's height plus 20%, plus two scaled pixels at top and bottom,
        /// raised to at least the minimum button height; width is the sample's width, and
        /// availableWidth is not used. For 20-pixel text at scale 1 this gives 24 + 4 = 28.
        /// </summary>
        public override System.Drawing.Size Measure(System.Drawing.Graphics graphics, int availableWidth)
        {
            using (Font largeFont = CreateLargeFont())
            {
                var size = IndependentText.MeasureText(graphics, "AaBbCcWw", largeFont, TextFormattingInformation.LeftCentreTextFormat);
                size.Height = (int)(size.Height * 1.2);
                size.Height += ScaledRendering.ScaleInt(2) * 2;
                int contentHeight = size.Height;

                // make sure it's not too small for interaction
                Size minButtonSize = Primitives.SkdColorButton.MinimumButtonSize;
                size.Height = Math.Max(contentHeight, minButtonSize.Height);

                return size;
            }
        }

        /// <summary>
        /// Line width is 5% of the shorter side, so a 40x20 box gives 1.0. Top and left edges are
        /// drawn lighter and bottom and right darker, both gray when disabled, and the width is
        /// returned so callers can inset content past the border.
        /// </summary>
        public static float DrawControlBorder(Graphics graphics, Rectangle bounds, bool isEnabled)
        {
            float lineWidth = Math.Min(bounds.Width, bounds.Height) * 0.05F;
            using (var topLeftPen = new Pen(isEnabled ? ColorUtility.AdjustColorBrightness(Color.CornflowerBlue, 50) : Color.Gray, lineWidth))
                graphics.DrawLines(
                    topLeftPen,
                    new PointF[]
						{
                            new PointF(bounds.X, bounds.Bottom - 1),
							new PointF(bounds.X, bounds.Y + 1),
							new PointF(bounds.X + 1, bounds.Y),
							new PointF(bounds.Right - 1, bounds.Y)
						});
            using (var bottomRightPen = new Pen(isEnabled ? ColorUtility.AdjustColorBrightness(Color.CornflowerBlue, -50) : Color.Gray, lineWidth))
                graphics.DrawLines(
                    bottomRightPen,
                    new PointF[]
						{
							new PointF(bounds.X, bounds.Bottom - 1),
							new PointF(bounds.Right - 2, bounds.Bottom - 1),
							new PointF(bounds.Right - 1, bounds.Bottom - 2),
							new PointF(bounds.Right - 1, bounds.Y)
						});
            return lineWidth;
        }
    }
}
