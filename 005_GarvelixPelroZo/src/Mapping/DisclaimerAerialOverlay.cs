/*
 * Lays out a translucent dark box sized to the wrapped disclaimer text and draws the text centred
 * inside it. The box sits on the bottom edge of the client area, centred in the strip to the right
 * of an adjustable left margin. Changing that margin triggers a redraw.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Android.Graphics;

namespace Garvelix.PelroZo.Mapping
{
    // Draws the text of the aerial disclaimer in the bottom center of the map
    internal class DisclaimerAerialOverlay : MapOverlay
    {
        private string text;
        private int leftMargin;

        public DisclaimerAerialOverlay(string text)
        {
            this.text = text;
        }

        public int LeftMargin
        {
            get { return leftMargin; }
            set
            {
                // Only a real change redraws; assigning the same margin again does nothing.
                if (value != leftMargin)
                {
                    leftMargin = value;
                    Invalidate();
                }
            }
        }

        protected override internal void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            RectangleF bounds = e.Projection.GetClientBoundsInPlatformCoordinates();
            bounds.X += LeftMargin;
            bounds.Width -= LeftMargin;
            bounds.Inflate(-UIElementSize.StandardPadding, 0);

            // The measuring width leaves a further padding on each side inside the already padded
            // bounds, and the height limit is left unbounded.
            Size size = e.Context.MeasureText(text, mapFonts.SmallFont, new Size((int)(bounds.Width - UIElementSize.StandardPadding * 2), int.MaxValue));

            // The width gets its padding back but is capped at the bounds, so a long disclaimer
            // never exceeds the available strip.
            size.Width = Math.Min(size.Width + UIElementSize.StandardPadding * 2, (int)bounds.Width);
            size.Height += UIElementSize.StandardPadding;

            Rectangle rect = new RectangleF(bounds.X + bounds.Width / 2 - size.Width / 2, bounds.Bottom - size.Height, size.Width, size.Height).Round();

            e.Context.DrawRectangle(
                rect,
                new PelroZoSolidBrush(ColorUtility.FromArgb(96, 0, 0, 0)), 
                null);

            e.Context.DrawText(text, mapFonts.SmallFont, rect, TextHAlign.Center, TextVAlign.Middle, true, ColorUtility.White, ColorUtility.Black);
        }
    }
}
