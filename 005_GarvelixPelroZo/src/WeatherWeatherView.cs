/*
 * Turns each present-weather entry into one text line colored by a bad-conditions check, and draws
 * the list with the shared weather line helpers. A line is built from an optional "Recent ", the
 * strength and variant names when they are not the default, the type name, and an optional " in
 * vicinity". The lines are built only once, in the constructor, so later changes to the passed
 * collection do not show until a new view is created.
 */
using System;
using System.Collections.Generic;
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
    class WeatherWeatherView : View
    {
        private ICollection<WeatherInformation> weather;
        private WeatherWarningOptions warningOptions;

        private static Font font;
        private List<WeatherDrawingLine> lines;

        static WeatherWeatherView()
        {
            font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium);
        }

        public WeatherWeatherView(Context context,
           ICollection<WeatherInformation> weather,
            ICollection<CloudInformation> cloudLayers, CloudCoverageDescription cloudCoverage,
            WeatherWarningOptions warningOptions)
            : base(context)
        {
            // The weather collection must be non-null, because the loop below enumerates it
            // directly.
            this.weather = weather;
            this.warningOptions = warningOptions;
            lines = new List<WeatherDrawingLine>();

            SetBackgroundColor(Android.Graphics.Color.White);
            lines.Clear();

            foreach (var item in this.weather)
            {
                // Each optional part ends with a space, so the parts join cleanly before the type
                // name, which always comes last ahead of the vicinity suffix.
                string text = string.Empty;
                if (item.Recent)
                    text += "Recent ";
                // Moderate strength and the Normal variant add no words, so a plain moderate entry
                // reads as just its type name.
                if (item.Strength != WeatherStrength.Moderate)
                    text += item.Strength.ToString() + " ";
                if (item.Variant != WeatherVariant.Normal)
                    text += item.Variant.ToString() + " ";
                text += item.Type.ToString();

                if (item.Vicinity)
                    text += " in vicinity";

                // The bad-conditions check is given only the entry itself, and a Bad result
                // selects the warning color; any other result stays black.
                var color = WeatherWarningOptions.GetWeatherConditions(item) == VfrConditionsType.Bad ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black;

                lines.Add(new WeatherDrawingLine(text, color));
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int outerWidth = width;
            // The width excludes both horizontal paddings, the same inset Draw applies before
            // drawing the lines.
            width -= WeatherDrawingUtilities.HORIZONTALPADDING * 2;

            Size size = WeatherDrawingUtilities.MeasureLines(lines, font, width);

            int height = size.Height + WeatherDrawingUtilities.VERTICALPADDING * 2;

            SetMeasuredDimension(outerWidth, height);
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            using (var context = new DrawingContext(canvas))
            {
                Rectangle bounds = new Rectangle(0, 0, Width, Height);
                bounds.Inflate(-WeatherDrawingUtilities.HORIZONTALPADDING, -WeatherDrawingUtilities.VERTICALPADDING);

                WeatherDrawingUtilities.DrawLines(context, lines, bounds, font);
            }
        }
    }
}
