/*
 * Holds the padding and line helpers shared by the weather views. A line list is measured as a
 * stack of wrapped text blocks at one width, then drawn top-down in the same order, each line in
 * its own color. Callers pass the same font and width to both helpers, so the drawn lines fill
 * exactly the height that was measured.
 */
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation.Weather;
using Android.Graphics;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;

namespace Garvelix.PelroZo
{
    class WeatherDrawingUtilities
    {
        public static readonly int HORIZONTALPADDING = UIElementSize.StandardPadding * 2;
        public static readonly int VERTICALPADDING = (int)(UIElementSize.StandardPadding * 0.75);

        /// <summary>
        /// Returns the given width together with the sum of each line's wrapped height; an empty
        /// list gives a height of zero.
        /// </summary>
        public static Size MeasureLines(List<WeatherDrawingLine> lines, Font uiFont, int availableWidth)
        {
            int height = 0;

            foreach (var line in lines)
                height += IndependentText.MeasureText(line.Text, uiFont, new SizeF(availableWidth, float.MaxValue)).Height;

            return new Size(availableWidth, height);
        }

        public static void DrawLines(DrawingContext context, List<WeatherDrawingLine> lines, RectangleF bounds, Font font)
        {
            foreach (var line in lines)
            {
                var size = IndependentText.MeasureText(context, line.Text, font, new SizeF(bounds.Width, float.MaxValue));
                IndependentText.DrawText(context, line.Text, font, new RectangleF(bounds.X, bounds.Y, bounds.Width, size.Height), TextHAlign.Left, TextVAlign.Top, line.Color);
                bounds.Y += size.Height;
                bounds.Height -= size.Height;
            }
        }
    }

    class WeatherDrawingLine
    {
        public string Text;
        public Color Color;

        public WeatherDrawingLine(string text, Color color)
        {
            Text = text;
            Color = color;
        }
    }
}
