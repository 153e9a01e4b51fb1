/*
 * Lists visibility details as colored text lines in this order: prevailing visibility, each
 * directional visibility, each runway visual range, then vertical visibility. CreateLines builds
 * the lines once from the constructor, reading the collections and warning thresholds at that
 * point. OnMeasure and Draw hand the finished list to WeatherDrawingUtilities. Horizontal values
 * below the good-visibility threshold in the warning options get the warning color.
 */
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
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo
{
    class WeatherVisibilityView : View
    {
        VisibilityInformation prevailingVisibility;
        ICollection<VisibilityInformation> visibility;
        ICollection<RunwayVisualRange> runwayVisualRanges;
        VerticalVisibility verticalVisibility;
        WeatherWarningOptions warningOptions;

        private static Font font;
        private List<WeatherDrawingLine> lines;

        static WeatherVisibilityView()
        {
            font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium);
        }

        public WeatherVisibilityView(Context context,
            VisibilityInformation prevailingVisibility, ICollection<VisibilityInformation> visibility,
            ICollection<RunwayVisualRange> runwayVisualRanges,
            VerticalVisibility verticalVisibility, WeatherWarningOptions warningOptions)
            : base(context)
        {
            this.prevailingVisibility = prevailingVisibility;
            this.visibility = visibility;
            this.runwayVisualRanges = runwayVisualRanges;
            this.verticalVisibility = verticalVisibility;
            this.warningOptions = warningOptions;
            
            lines = new List<WeatherDrawingLine>();
            CreateLines();
            SetBackgroundColor(Android.Graphics.Color.White);
        }

        private void CreateLines()
        {
            // Clearing first means CreateLines can rebuild from the fields without duplicating
            // lines.
            lines.Clear();

            if (prevailingVisibility != null)
            {
                string text = FormattingOptions.Default.FormatVisibility(prevailingVisibility.Value);
                text = "Visibility " + text;
                // Only values strictly below the threshold are flagged; a value equal to it stays
                // black.
                var color = prevailingVisibility.Value < warningOptions.GoodHorizontalVisibility ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black;

                lines.Add(new WeatherDrawingLine(text, color));
            }

            // Both collections are enumerated without a null check, so callers pass empty
            // collections when there is no data; prevailingVisibility and verticalVisibility may
            // be null.
            foreach (var item in visibility)
            {
                // Entries without a specified direction produce no line at all.
                if (item.DirectionSpecified)
                {
                    var color = item.Value < warningOptions.GoodHorizontalVisibility ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black;
                    string text = item.Direction.ToString() + ": " + FormattingOptions.Default.FormatVisibility(item.Value);

                    lines.Add(new WeatherDrawingLine(text, color));
                }
            }

            foreach (var item in runwayVisualRanges)
            {
                string value = "Runway " + item.RunwayIdentifier + ": ";
                // A NaN upper value means a single reading; otherwise the text reads as a range,
                // such as "Runway 27: Between <X and Y (increasing)".
                if (!double.IsNaN(item.UpperValueInMetres))
                    value += "Between ";
                // LessThan and MoreThan prefix the value with < or >; any other quantifier adds
                // nothing.
                if (item.ValueQuantifier == RunwayVisualRangeValueQuantifier.LessThan)
                    value += "<";
                else if (item.ValueQuantifier == RunwayVisualRangeValueQuantifier.MoreThan)
                    value += ">";
                value += FormattingOptions.Default.FormatVisibility((float)item.ValueInMetres);

                if (!double.IsNaN(item.UpperValueInMetres))
                {
                    value += " and ";
                    if (item.UpperValueQuantifier == RunwayVisualRangeValueQuantifier.LessThan)
                        value += "<";
                    else if (item.UpperValueQuantifier == RunwayVisualRangeValueQuantifier.MoreThan)
                        value += ">";
                    value += FormattingOptions.Default.FormatVisibility((float)item.UpperValueInMetres);
                }

                if (item.Tendency == RunwayVisualRangeTendency.Up)
                    value += " (increasing)";
                else if (item.Tendency == RunwayVisualRangeTendency.Down)
                    value += " (decreasing)";

                // The color is decided by the lower value alone, even when a range is shown.
                var color = item.ValueInMetres < warningOptions.GoodHorizontalVisibility ? PelroZoColorTable.WeatherWarningColor : ColorUtility.Black;
                lines.Add(new WeatherDrawingLine(value, color));
            }
            {
                if (verticalVisibility != null)
                {
                    // A value of -1 shows as Undefined; otherwise hundreds of feet are multiplied
                    // by 100, so 8 passes 800 to the formatter. This line is always black.
                    string text = "Vertical Visibility: " + (verticalVisibility.VisibilityHundredsOfFeet == -1 ? "Undefined" :
                        FormattingOptions.Default.FormatVerticalDistance(verticalVisibility.VisibilityHundredsOfFeet * 100));

                    lines.Add(new WeatherDrawingLine(text, ColorUtility.Black));
                }
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int outerWidth = width;
            // Both paddings come off the width before measuring, matching the inset bounds Draw
            // uses.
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
