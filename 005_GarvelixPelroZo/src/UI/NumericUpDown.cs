/*
 * Draws and drives a stepper row, laid out left to right: an optional leading label, a minus
 * button, a boxed value, a plus button and an optional trailing label. Draw records the button
 * rectangles, and ProcessMouseDown hit-tests against those stored rectangles, so clicks register
 * only after a Draw. Handlers of the FormatValue event can replace the digit text for the current
 * value and also for the minimum and maximum, which set the size of the value box.
 */
using System;
using System.Drawing;
using System.Linq;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class NumericUpDownFormatEventArgs : EventArgs
    {
        private int value;
        private string text;

        /// <summary>
        /// Text starts as invariant-culture digits, so with no handler 7 shows as "7" and -3 as
        /// "-3"; a handler may overwrite Text.
        /// </summary>
        public NumericUpDownFormatEventArgs(int value)
        {
            this.value = value;
            this.text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public int Value
        {
            get { return value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
    }

    internal class SimpleNumericUpDown : SimpleListControl
    {
        private int value;
        private int minimum;
        /// <summary>
        /// The only constructor overwrites these defaults; increment stays 1 unless Increment is
        /// set.
        /// </summary>
        private int maximum = 10;
        private int increment = 1;
        private string text;
        private string text2;
        /// <summary>
        /// Draw sets both rectangles and ProcessMouseDown reads them; before the first Draw they
        /// are empty, so no click hits them.
        /// </summary>
        private Rectangle minusButtonBounds;
        private Rectangle plusButtonBounds;

        public event EventHandler<NumericUpDownFormatEventArgs> FormatValue;

        /// <summary>
        /// The value is stored as given, with no clamping to minimum..maximum; clamping happens
        /// only on button clicks.
        /// </summary>
        public SimpleNumericUpDown(string text, string text2, int value, int minimum, int maximum)
        {
            this.text = text;
            this.text2 = text2;
            this.value = value;
            this.minimum = minimum;
            this.maximum = maximum;
        }

        protected virtual void OnFormatValue(NumericUpDownFormatEventArgs e)
        {
            if (FormatValue != null)
                FormatValue(this, e);
        }

        /// <summary>
        /// The plus button is tested before the minus button. The method returns true when a button
        /// took the click, and otherwise defers to the base class.
        /// </summary>
        protected internal override bool ProcessMouseDown(Point point)
        {
            if (plusButtonBounds.Contains(point))
            {
                // Each step is clamped: with Value 9, Increment 3 and maximum 10 the result is 10,
                // and a further click stays at 10, so the setter skips the redraw.
                Value = Math.Min(Value + Increment, maximum);
                SkdButtonBase.PlayActivationSound();
                return true;
            }
            if (minusButtonBounds.Contains(point))
            {
                Value = Math.Max(Value - Increment, minimum);
                SkdButtonBase.PlayActivationSound();
                return true;
            }
            return base.ProcessMouseDown(point);
        }

        public int Increment
        {
            get { return increment; }
            set { increment = value; }
        }

        /// <summary>
        /// The setter redraws only on a change and checks no range, so setting Value directly can
        /// put it outside minimum..maximum.
        /// </summary>
        public int Value
        {
            get { return value; }
            set
            {
                if (value != this.value)
                {
                    this.value = value;
                    Redraw();
                }
            }
        }

        /// <summary>
        /// FormatValue is raised afresh on every call, so each Draw raises it three times: for the
        /// maximum, the minimum and the current value.
        /// </summary>
        string GetValueText(int value)
        {
            var e = new NumericUpDownFormatEventArgs(value);
            OnFormatValue(e);
            return e.Text;
        }

        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            var graphics = context.Graphics;
            using (var largeFont = CreateLargeFont())
            using (var smallFont = FontSizing.CreateButtonFont(SdFontSize.Large, FontStyle.Regular))
            {
                // Trims two scaled pixels from the top and bottom; every later part is centred
                // vertically within what remains.
                bounds.Inflate(0, -ScaledRendering.ScaleInt(2));

                if (text != null && text.Length > 0)
                {
                    Size textSize = IndependentText.MeasureText(graphics, text, largeFont, TextFormattingInformation.LeftCentreTextFormat);
                    DrawForegroundText(graphics, text, largeFont, new Rectangle(bounds.X, bounds.Y, textSize.Width, bounds.Height), TextFormattingInformation.LeftCentreTextFormat);
                    // bounds works as a cursor: each part moves X right and shrinks Width by its
                    // own width plus a gap.
                    bounds.X += textSize.Width + ScaledRendering.ScaleInt(4);
                    bounds.Width -= textSize.Width + ScaledRendering.ScaleInt(4);
                }

                Size minButtonSize = Primitives.SkdColorButton.MinimumButtonSize;
                // The buttons keep the minimum button width but are never taller than the row.
                minButtonSize.Height = Math.Min(minButtonSize.Height, bounds.Height);

                minusButtonBounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - minButtonSize.Height / 2, minButtonSize.Width, minButtonSize.Height);
                Primitives.SkdColorButton.DrawGrayButton(graphics, minusButtonBounds, "-", smallFont);
                bounds.X += minButtonSize.Width + ScaledRendering.ScaleInt(2);
                bounds.Width -= minButtonSize.Width + ScaledRendering.ScaleInt(2);

                // The box is sized from the formatted minimum and maximum, not from the current
                // value, so its size does not follow Value; for 0..100 with default text it fits
                // "100" even while showing 5.
                Size maximumSize = IndependentText.MeasureText(graphics, GetValueText(maximum), largeFont, TextFormattingInformation.LeftCentreTextFormat);
                Size minimumSize = IndependentText.MeasureText(graphics, GetValueText(minimum), largeFont, TextFormattingInformation.LeftCentreTextFormat);
                Size valueSize = new Size(Math.Max(maximumSize.Width, minimumSize.Width), Math.Max(maximumSize.Height, minimumSize.Height));
                // Adds a two-pixel scaled margin on each side of the measured text.
                valueSize.Width += ScaledRendering.ScaleInt(2) * 2;
                valueSize.Height += ScaledRendering.ScaleInt(2) * 2;

                Rectangle valueBounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - valueSize.Height / 2, valueSize.Width, valueSize.Height);
                DrawControlBorder(graphics, valueBounds, IsEnabled);
                DrawForegroundText(graphics, GetValueText(Value), largeFont, valueBounds, TextFormattingInformation.CentreCentreTextFormat);
                bounds.X += valueBounds.Width + ScaledRendering.ScaleInt(2);
                bounds.Width -= valueBounds.Width + ScaledRendering.ScaleInt(2);

                plusButtonBounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - minButtonSize.Height / 2, minButtonSize.Width, minButtonSize.Height);
                Primitives.SkdColorButton.DrawGrayButton(graphics, plusButtonBounds, "+", smallFont);
                bounds.X += minButtonSize.Width + ScaledRendering.ScaleInt(4);
                bounds.Width -= minButtonSize.Width + ScaledRendering.ScaleInt(4);

                if (text2 != null && text2.Length > 0)
                {
                    Size textSize = IndependentText.MeasureText(graphics, text2, largeFont, TextFormattingInformation.LeftCentreTextFormat);
                    DrawForegroundText(graphics, text2, largeFont, new Rectangle(bounds.X, bounds.Y, textSize.Width, bounds.Height), TextFormattingInformation.LeftCentreTextFormat);
                }
            }
        }
    }
}
