/*
 * Draws a thin horizontal bar in the color mapped from a military color code. It is shaded with a
 * vertical gradient from 30 brighter at the top to 30 darker at the bottom and outlined in a shade
 * 120 darker. Its height is fixed at 2 mm plus vertical padding, and it takes the full offered
 * width.
 */
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo
{
    class WeatherMilitaryColorView : View
    {
        private MilitaryColorCode colorCode;
        private Color color;

        public WeatherMilitaryColorView(Context context, MilitaryColorCode colorCode)
            : base(context)
        {
            // The base color is resolved once here, and Draw derives the two gradient ends and the
            // border shade from it.
            this.color = WeatherDrawing.GetMilitaryColor(colorCode);
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            
            using (var context = new DrawingContext(canvas))
            {
                RectangleF bounds = new RectangleF(0, 0, Width, Height);
                bounds.Inflate(-HPADDING, -VPADDING);

                context.DrawVerticalGradient(bounds, new Color[] { ColorUtility.AdjustColorBrightness(color, 30), ColorUtility.AdjustColorBrightness(color, -30) }, new float[] { 0, 1 });

                // The border rectangle sits half a pixel inside the gradient area on every side.
                bounds.Inflate(-0.5F, -0.5F);
                context.DrawRectangle(bounds, null, new PelroZoPen(ColorUtility.AdjustColorBrightness(color, -120)));
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int outerWidth = width;
            width -= HPADDING * 2;

            int height = (int)ScaledRendering.MM(2f) + VPADDING * 2;

            SetMeasuredDimension(outerWidth, height);
        }

        /// <summary>
        /// These are declared after their use, but static initializers run before any instance
        /// exists, so OnMeasure and Draw always see the set values.
        /// </summary>
        private static int HPADDING = UIElementSize.StandardPadding * 2;
        private static int VPADDING = UIElementSize.StandardPadding * 1;
    }
}
