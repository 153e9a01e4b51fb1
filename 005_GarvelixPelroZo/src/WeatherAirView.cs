/*
 * Shows surface wind, temperature, dewpoint with relative humidity, and pressure: a square wind
 * box on the left and a column of text lines to its right. The constructor formats each line once.
 * A line stays null when its source is null or the pressure is NaN, and the same null and NaN
 * checks in OnMeasure and Draw decide which lines take space. OnMeasure also sets windSize and
 * padding, which Draw reads, so Draw depends on a measure pass having run first.
 */
using System;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo
{
    class WeatherAirView : View
    {
        WindInformation wind;
        TemperatureInformation temperature;
        float pressure;
        WeatherWarningOptions warningOptions;

        /// <summary>
        /// This font is shared by every instance and is created once in the static constructor.
        /// </summary>
        private static Font font;

        /// <summary>
        /// These are set in OnMeasure and read in Draw; both are zero until the first measure.
        /// </summary>
        private int windSize;
        private int padding;
        private string windString;
        private string temperatureString;
        private string dewpointString;
        private string qnhString;

        static WeatherAirView()
        {
            font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium);
        }

        public WeatherAirView(Context context,
            WindInformation wind, TemperatureInformation temperature, float pressure,
            WeatherWarningOptions warningOptions)
            : base(context)
        {
            this.wind = wind;
            this.temperature = temperature;
            this.pressure = pressure;
            this.warningOptions = warningOptions;
            SetBackgroundColor(Android.Graphics.Color.White);

            if (wind != null)
                windString = "Wind: " + wind.ToString(true);

            if (temperature != null)
            {
                temperatureString = "Temp: " + temperature.Temperature + "°";
                // The "p0" format scales the fraction by 100 and shows no decimals, so 0.834
                // appears as 83 with the culture's percent sign.
                dewpointString = "Dewpoint: " + temperature.Dewpoint + "°, RH: " + temperature.RelativeHumidity.ToString("p0");
            }

            // NaN marks a missing pressure; any other value, zero included, produces a line.
            if (!float.IsNaN(pressure))
                qnhString = "Pressure: " + FormattingOptions.Default.FormatPressure(pressure);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int outerWidth = width;

            // The gap between the wind box and the text is one and a half standard paddings,
            // truncated to whole pixels.
            padding = (int)(UIElementSize.StandardPadding * 1.5f);
            // The box is capped at 15 mm and is never more than 30% of the offered width; for
            // example, 600 px offered allows at most 180 px.
            windSize = Math.Min((int)ScaledRendering.MM(15f), (int)(width * 0.3f));

            int windHeight = windSize;
            // The text column loses both outer paddings, the box and the gap, which matches the
            // bounds Draw ends up with after shifting past the box.
            width -= WeatherDrawingUtilities.HORIZONTALPADDING * 2 + windSize + padding;

            int textHeight = 0;

            if (wind != null)
                textHeight += IndependentText.MeasureText(windString, font, new SizeF(width, float.MaxValue)).Height;

            if (temperature != null)
            {
                textHeight += IndependentText.MeasureText(temperatureString, font, new SizeF(width, float.MaxValue)).Height;
                textHeight += IndependentText.MeasureText(dewpointString, font, new SizeF(width, float.MaxValue)).Height;
            }

            if (!float.IsNaN(pressure))
                textHeight += IndependentText.MeasureText(qnhString, font, new SizeF(width, float.MaxValue)).Height;

            // Because the box counts toward the height, it is shown at full size even when no text
            // lines exist.
            int height = Math.Max(windHeight, textHeight) + WeatherDrawingUtilities.VERTICALPADDING * 2;

            SetMeasuredDimension(outerWidth, height);
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            using (var context = new DrawingContext(canvas))
            {
                Rectangle bounds = new Rectangle(0, 0, Width, Height);
                bounds.Inflate(-WeatherDrawingUtilities.HORIZONTALPADDING, -WeatherDrawingUtilities.VERTICALPADDING);

                // The box is always drawn; only the arrow inside it depends on the wind data.
                DrawWind(context, new Rectangle(bounds.X, bounds.Y, windSize, windSize));
                bounds.X += windSize + padding;
                bounds.Width -= windSize + padding;

                if (wind != null)
                {
                    Size size = IndependentText.MeasureText(context, windString, font, new SizeF(bounds.Width, float.MaxValue));
                    IndependentText.DrawText(context, windString, font, new RectangleF(bounds.X, bounds.Y, bounds.Width, size.Height), TextHAlign.Left, TextVAlign.Top, PelroZoColorTable.WeatherWindColor);
                    // Each block moves the top edge down by the height just measured, so the lines
                    // stack without gaps in the order OnMeasure summed them.
                    bounds.Y += size.Height;
                    bounds.Height -= size.Height;
                }

                if (temperature != null)
                {                    
                    Size size = IndependentText.MeasureText(context, temperatureString, font, new SizeF(bounds.Width, float.MaxValue));
                    IndependentText.DrawText(context, temperatureString, font, new RectangleF(bounds.X, bounds.Y, bounds.Width, size.Height), TextHAlign.Left, TextVAlign.Top, ColorUtility.Black);
                    bounds.Y += size.Height;
                    bounds.Height -= size.Height;

                    size = IndependentText.MeasureText(context, dewpointString, font, new SizeF(bounds.Width, float.MaxValue));
                    // Only the dewpoint line can take the warning color, when the temperature
                    // check against the warning options rates it Bad; the temperature line stays
                    // black.
                    var color = WeatherWarningOptions.GetTemperatureConditions(warningOptions, temperature) == VfrConditionsType.Bad ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black;
                    IndependentText.DrawText(context, dewpointString, font, new RectangleF(bounds.X, bounds.Y, bounds.Width, size.Height), TextHAlign.Left, TextVAlign.Top, color);
                    bounds.Y += size.Height;
                    bounds.Height -= size.Height;
                }

                if (!float.IsNaN(pressure))
                {
                    Size size = IndependentText.MeasureText(context, qnhString, font, new SizeF(bounds.Width, float.MaxValue));
                    IndependentText.DrawText(context, qnhString, font, new RectangleF(bounds.X, bounds.Y, bounds.Width, size.Height), TextHAlign.Left, TextVAlign.Top, PelroZoColorTable.WeatherQnhColor);
                    bounds.Y += size.Height;
                    bounds.Height -= size.Height;                   
                }
            }
        }

        private void DrawWind(DrawingContext context, Rectangle bounds)
        {
            RectangleF windArea = bounds;
            windArea.Inflate(-0.5f, -0.5f);

            var windBackgroundBrush = new PelroZoSolidBrush(PelroZoColorTable.WeatherWindBackgroundColor);
            var windBorderPen = new PelroZoPen(PelroZoColorTable.WeatherWindBorderColor);
            context.DrawRectangle(windArea, windBackgroundBrush, windBorderPen);

            // The arrow appears only for a specific direction, so other direction types and a null
            // wind leave the box empty. It is centred and sized at 40% of the box width; for
            // example, a 180 px box gives 72.
            if (wind != null && wind.DirectionType == WindDirectionType.Specific)
                WeatherDrawing.DrawWind(context, new PointF(windArea.X + windArea.Width / 2, windArea.Y + windArea.Height / 2),
                    (int)(windArea.Width * 0.4f), new Velocity(wind.Direction, wind.Speed));
        }
    }
}
