/*
 * Draws a small map-scale readout that follows a MapView's projection. On large devices it draws a
 * scale bar using the pixel width and distance text computed by MapScaleUtilities. On other
 * devices it draws a short zoom-level label over a background rectangle. Projection changes
 * recompute the cached bar values and repaint only when one of them differs. Formatting-option
 * changes repaint directly.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Font = System.Drawing.Font;

using Garvelix.Aviation;

using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// A view which draws the small-scale display or the scale bar.
    /// </summary>
    /// <seealso cref="Android.Views.View" />
    internal class ScaleView : View
    {
        private MapView mapView;
        private int pixelWidth;
        private string formattedDistance;
        private double scale;

        public ScaleView(Context context, MapView mapView)
            : base(context)
        {
            this.mapView = mapView;
            mapView.Projection.VisibleAreaChanged += OnProjectionChanged;
            mapView.Projection.ScaleChanged += OnProjectionChanged;
            // Formatting changes only repaint; the cached bar values are recomputed on the next
            // projection change or layout.
            FormattingOptions.Default.OptionsChanged += (sender, e) => { Invalidate(); };
        }

        private void OnProjectionChanged(object sender, System.EventArgs e)
        {
            CalculateFields();
        }
        /// <summary>
        /// Things only change when the map view's visible area changes.
        /// </summary>
        private void CalculateFields()
        {
            double rawDistance;
            string newFormattedDistance;
            // Asks MapScaleUtilities for a bar that fits in the current Width, getting back its
            // pixel length and distance text; rawDistance is not used here.
            int newPixelWidth = MapScaleUtilities.GetScalePixelWidth(mapView.Projection, 
                Width, out rawDistance, out newFormattedDistance);

            // Scale is compared as well, because the small-device label is built from
            // Projection.Scale. Scale can change while the bar width and text stay the same.
            if (newPixelWidth != pixelWidth || mapView.Projection.Scale != scale
                || newFormattedDistance != formattedDistance)
            {
                pixelWidth = newPixelWidth;
                formattedDistance = newFormattedDistance;
                scale = mapView.Projection.Scale;
                Invalidate();
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            System.Drawing.Size textSize;
            using (Font f = CreateFont())
            {
                // Height comes from a sample string in the same font the view draws with, measured
                // against an unbounded size.
                textSize = IndependentText.MeasureText("AaBbCc", f, 
                   new System.Drawing.SizeF(float.MaxValue, float.MaxValue));
            }

            // Width is a fixed 10 and the measure specs are ignored. Height is the sample text
            // height plus the int-truncated value of ScaledRendering.MM(1.5f).
            System.Drawing.Size size = new System.Drawing.Size(10, textSize.Height + 
                (int)ScaledRendering.MM(1.5f));

            SetMeasuredDimension(size.Width, size.Height);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
            // Width is only known after layout, so the bar values are recomputed here.
            CalculateFields();
            Invalidate();
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            using(DrawingContext context = new DrawingContext(canvas))
            {
                using (Font f = CreateFont())
                {
                    System.Drawing.RectangleF bounds = new System.Drawing.RectangleF(
                        0, 0, Width, Height);
                    if (ScaledRendering.IsLargeDevice)
                    {
                       // double.NaN is passed in place of a number, and the bar uses the
                       // pixelWidth and formattedDistance cached by CalculateFields.
                       MapScaleUtilities.DrawScale(context, bounds, f, 
                           double.NaN,
                           pixelWidth, formattedDistance, true);
                    }
                    else
                    {
                        string text = MapScaleUtilities.GetShortZoomLevel(this.mapView.Projection.Scale);
                        System.Drawing.Size textSize = context.MeasureText(text, f);
                        // Centres the label vertically at the left edge. With Height 40 and a text
                        // height of 20, top = 0 + 20 - 10 = 10.
                        System.Drawing.Rectangle textBounds = new System.Drawing.Rectangle((int)bounds.X, (int)(bounds.Y + bounds.Height / 2 - textSize.Height / 2), textSize.Width, textSize.Height);
                        MapScaleUtilities.DrawRectangleBehindText(context, textBounds);
                        context.DrawText(text, f, textBounds, TextHAlign.Left, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.White);
                    }
                }
            }
        }

        /// <summary>
        /// A new font is created on each call, and each caller disposes it through a using block.
        /// </summary>
        private Font CreateFont()
        {
            return FontSizing.CreateReadingFont(SdFontSize.Medium);
        }
    }
}
