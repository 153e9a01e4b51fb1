/*
 * Round button that shows the map's current zoom level as short text, and repaints whenever the
 * map projection's scale changes because the constructor subscribes to ScaleChanged.
 */
using System;
using Garvelix.PelroZo.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using PocketCC.Android;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
    class ZoomButton : RoundButton
    {
        readonly MapView map;

        public ZoomButton(MapView map)
            : base(map.Context, 2130837615, 0)
        {   
            this.map = map;
            map.Projection.ScaleChanged += OnMapScaleChanged;
        }

        private void OnMapScaleChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        protected override void DrawForeground(DrawingContext context, System.Drawing.RectangleF bounds)
        {

            string text = MapScaleUtilities.GetShortZoomLevel(map.Projection.Scale);
            // bounds is a struct copy, so shrinking it affects only this drawing; each side moves
            // in by 6% of the size, so a 100-wide box becomes 88 wide, and then by the standard
            // padding.
            bounds.Inflate(-bounds.Width * 0.06f, -bounds.Height * 0.06f);
            bounds.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding);
            using (Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium, TypefaceStyle.Bold))
            {
                IndependentText.DrawTextToFit(context, text, font, bounds, TextHAlign.Center, TextVAlign.Middle,
                    ColorUtility.White, ColorUtility.Gray);
            }
        }
    }
}
