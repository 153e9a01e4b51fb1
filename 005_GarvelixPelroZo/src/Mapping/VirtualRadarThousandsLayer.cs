/*
 * Draws faint dotted horizontal lines at each whole thousand of the display's vertical unit,
 * starting at 1000, across the visible part of the virtual radar. The visible altitude range is
 * converted to display units and a line is placed at each multiple of 1000 inside it. Each line's
 * value is converted back to world altitude to find its pixel row. Changes to the default
 * formatting options redraw the layer.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Mapping
{
    class VirtualRadarThousandsLayer : VirtualRadarLayer
    {
        public VirtualRadarThousandsLayer()
        {
            this.DrawingOrder = 18;
        }

        protected internal override void Draw(VirtualRadarRenderingContext context, FontCache fonts,
            RectangleF clippingRectangle, bool printing)
        {
            // The top of the clipping rectangle gives the highest altitude and its bottom the
            // lowest, both in display units.
            float maxElevation = (float)FormattingOptions.Default.ConvertVerticalDistance(
                this.VirtualRadar.LocalToWorldCore(new PointF(clippingRectangle.X, clippingRectangle.Y)).Y);
            float minElevation = (float)FormattingOptions.Default.ConvertVerticalDistance(
                this.VirtualRadar.LocalToWorldCore(new PointF(clippingRectangle.X, clippingRectangle.Bottom)).Y);

            using (GraphicsPath graphicsPath = new GraphicsPath())
            {
                // Starts at the first multiple of 1000 at or above the bottom, never below 1000,
                // and stops before the top. For example, a view from 2300 to 6000 draws lines at
                // 3000, 4000 and 5000.
                for (int elevation = Math.Max(1000, (int)Math.Ceiling(minElevation / 1000) * 1000);
                    elevation < maxElevation; elevation += 1000)
                {
                    // Rounded to a whole pixel row; the half-pixel adjustments that follow cancel
                    // each other out.
                    float y = (float)Math.Round(this.VirtualRadar.WorldToLocalCore(0,
                        (float)FormattingOptions.Default.ConvertVerticalDistanceBack(elevation)).Y) + 0.5f;
                    // The +0.5 and -0.5 correction here is to do with pen widths at
                    // non-whole coordinates.
                    y -= 0.5f;
                    graphicsPath.AddLineSegment(new PointF(clippingRectangle.X, y), new PointF(clippingRectangle.Right, y));
                }

                // Draw the drawing paths
                var pen = new PelroZoPen(ColorUtility.FromArgb(75, 0, 0, 128),
                    PelroZoDashStyle.DotSpace);
                context.Context.DrawPath(graphicsPath, null, pen);
            }
        }

        protected override void OnAddedToVirtualRadar()
        {
            // Subscribed on attach and unsubscribed on detach, because FormattingOptions.Default
            // is shared and would otherwise keep invalidating a detached layer.
            FormattingOptions.Default.OptionsChanged += this.OnFormattingOptionsChanged;
        }

        protected override void OnRemovedFromVirtualRadar()
        {
            FormattingOptions.Default.OptionsChanged -= this.OnFormattingOptionsChanged;
        }

        private void OnFormattingOptionsChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }
    }
}
