/*
 * Lists cloud layers from lowest base upward, each colored as a warning or black according to the
 * warning options. When there are no layers, it shows a single line in the OK color for CAVOK, no
 * significant cloud or sky clear. The lines are built once in the constructor, and OnMeasure and
 * Draw pass them to WeatherDrawingUtilities with the same font and padding, so the measured and
 * drawn heights agree.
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
    class WeatherCloudView : View
    {
        List<CloudInformation> cloudLayers;
        CloudCoverageDescription cloudCoverage;
        WeatherWarningOptions warningOptions;

        private static Font font;
        private List<WeatherDrawingLine> lines;

        static WeatherCloudView()
        {
            font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium);
        }

        public WeatherCloudView(Context context,
            ICollection<CloudInformation> cloudLayers, CloudCoverageDescription cloudCoverage,
            WeatherWarningOptions warningOptions)
            : base(context)
        {
            // The layers are copied into a new list, so the sort below does not reorder the
            // caller's collection.
            this.cloudLayers = new List<CloudInformation>(cloudLayers);
            this.cloudCoverage = cloudCoverage;
            this.warningOptions = warningOptions;
            // Sorting ascending by Bottom puts the lowest layer on the first line; for example,
            // bases 5000, 1200 and 3000 are drawn as 1200, 3000, 5000.
            this.cloudLayers.Sort(new Comparison<CloudInformation>((s1, s2) => s1.Bottom.CompareTo(s2.Bottom)));
            lines = new List<WeatherDrawingLine>();

            // Any layer present takes priority over the coverage value; the coverage text is used
            // only when there are no layers.
            if (cloudLayers.Count != 0)
            {
                foreach (var item in this.cloudLayers)
                {
                    var color = WeatherWarningOptions.IsBadCloud(warningOptions, item) ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black;
                    string text = item.ToString();

                    lines.Add(new WeatherDrawingLine(text, color));
                }
            }
            else if (cloudCoverage == CloudCoverageDescription.Cavok)
            {
                lines.Add(new WeatherDrawingLine("CAVOK", PelroZoColorTable.WeatherOKColor));
            }
            else if (cloudCoverage == CloudCoverageDescription.NoSignificantCloud)
            {
                lines.Add(new WeatherDrawingLine("No Significant Cloud", PelroZoColorTable.WeatherOKColor));
            }
            else if (cloudCoverage == CloudCoverageDescription.SkyClear)
            {
                lines.Add(new WeatherDrawingLine("Sky Clear", PelroZoColorTable.WeatherOKColor));
            }

            // With no layers and any other coverage value, lines stays empty and the view measures
            // to its top and bottom padding alone.
            SetBackgroundColor(Android.Graphics.Color.White);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int outerWidth = width;
            width -= WeatherDrawingUtilities.HORIZONTALPADDING * 2;

            // The width passed here already excludes left and right padding, matching the inset
            // bounds that Draw hands to DrawLines.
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
