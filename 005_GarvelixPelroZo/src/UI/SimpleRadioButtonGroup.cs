/*
 * Stacks radio options vertically in one list entry and keeps at most one checked. Measure gives
 * each option its row height, and Draw lays the options out from those heights and records each
 * option's hit rectangle. ProcessMouseDown selects the first option whose rectangle holds the
 * point, so Measure must run before Draw, and Draw before clicks register. Selection goes through
 * SelectedOption, which rewrites every option's IsChecked and redraws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class SimpleRadioButtonGroup : SimpleListControl
    {
        /// <summary>
        /// Holds the same list instance that was passed to the constructor, and Options returns it.
        /// </summary>
        private List<SimpleRadioOption> options;
        private SimpleRadioOption selectedOption;

        public SimpleRadioButtonGroup(List<SimpleRadioOption> options)
        {
            this.options = options;
        }

        public List<SimpleRadioOption> Options
        {
            get { return options; }
        }

        protected internal override bool ProcessMouseDown(Point point)
        {
            // Options are tested in list order and the first hit wins; clicking the option that is
            // already selected still plays the sound, but the setter skips the redraw.
            foreach (SimpleRadioOption option in options)
            {
                if (option.hitTestBounds.Contains(point))
                {
                    SelectedOption = option;
                    SkdButtonBase.PlayActivationSound();
                    return true;
                }
            }
            return base.ProcessMouseDown(point);
        }

        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            using (var font = CreateLargeFont())
            {
                bounds.Inflate(0, -ScaledRendering.ScaleInt(2));

                // Each option gets the full trimmed width and its measured height, and is placed
                // directly below the previous option.
                int optionY = bounds.Y;

                foreach (var option in options)
                {
                    option.bounds = new Rectangle(bounds.X, optionY, bounds.Width, option.desiredSize.Height);
                    DrawOption(context.Graphics, option, font);
                    optionY += option.desiredSize.Height;
                }
            }
        }

        void DrawOption(Graphics graphics, SimpleRadioOption option, Font font)
        {
            Rectangle remainingBounds = option.bounds;
            remainingBounds.Inflate(0, -ScaledRendering.ScaleInt(2));
            // The circle's diameter is the option height minus two scaled pixels at top and
            // bottom.
            int radioSize = remainingBounds.Height;
            Rectangle radioBounds = new Rectangle(remainingBounds.X, remainingBounds.Y + remainingBounds.Height / 2 - radioSize / 2, radioSize, radioSize);
            DrawRadioButton(graphics, radioBounds, option.IsChecked);
            remainingBounds.X += radioSize + ScaledRendering.ScaleInt(4);
            remainingBounds.Width -= radioSize + ScaledRendering.ScaleInt(4);

            var textSize = IndependentText.MeasureText(graphics, option.Text, font, remainingBounds.Width, TextFormattingInformation.LeftCentreTextFormat);
            Rectangle textBounds = new Rectangle(remainingBounds.X, remainingBounds.Y + remainingBounds.Height / 2 - textSize.Height / 2, textSize.Width, textSize.Height);
            DrawForegroundText(graphics, option.Text, font, textBounds, TextFormattingInformation.LeftCentreTextFormat);
            remainingBounds.X += textSize.Width + ScaledRendering.ScaleInt(2);
            remainingBounds.Width -= textSize.Width + ScaledRendering.ScaleInt(2);

            // The hit area spans from the circle's left edge to the end of the text, over the
            // option's trimmed height.
            option.hitTestBounds = new Rectangle(radioBounds.X, remainingBounds.Y, textBounds.Right - radioBounds.X, remainingBounds.Height);
        }

        void DrawRadioButton(Graphics graphics, Rectangle bounds, bool isChecked)
        {
            float lineWidth = Math.Min(bounds.Width, bounds.Height) * 0.05F;
            using (var pen = new Pen(Color.CornflowerBlue, lineWidth))
            {
                graphics.DrawEllipse(pen, bounds);
            }
            bounds.Inflate(-(int)Math.Round(lineWidth * 3), -(int)Math.Round(lineWidth * 3));
            if (isChecked)
            {
                using (var brush = new SolidBrush(Color.FromArgb(41, 170, 24)))
                {
                    graphics.FillEllipse(brush, bounds);
                }
                bounds.Inflate(-(int)Math.Round(lineWidth * 2), -(int)Math.Round(lineWidth * 2));
                using (var brush = new SolidBrush(Color.FromArgb(140, 207, 115)))
                {
                    graphics.FillEllipse(brush, bounds);
                }
            }
        }

        /// <summary>
        /// Every option gets the same height, computed as for the base row. The total adds two
        /// scaled pixels at top and bottom to match the trim in Draw, so three 28-pixel options
        /// give 84 + 4 = 88, and an empty list gives 4. Width is returned as 0.
        /// </summary>
        public override Size Measure(Graphics graphics, int availableWidth)
        {
            int optionHeight = 0;

            using (var largeFont = CreateLargeFont())
            {
                optionHeight = 0;
                foreach (var option in options)
                {
                    var size = IndependentText.MeasureText(graphics, "AaBbCcWw", largeFont, TextFormattingInformation.LeftCentreTextFormat);
                    size.Height = (int)(size.Height * 1.2);
                    size.Height += ScaledRendering.ScaleInt(2) * 2;
                    int contentHeight = size.Height;

                    // make sure it's not too small for interaction
                    Size minButtonSize = Primitives.SkdColorButton.MinimumButtonSize;
                    size.Height = Math.Max(contentHeight, minButtonSize.Height);

                    option.desiredSize = size;
                    optionHeight += option.desiredSize.Height;
                }
                optionHeight += ScaledRendering.ScaleInt(2) * 2;

                return new Size(0, optionHeight);
            }
        }

        public SimpleRadioOption SelectedOption
        {
            get { return selectedOption; }
            set
            {
                // Null clears the selection; an option not in the list throws
                // InvalidOperationException.
                if (value != null && !options.Contains(value))
                    throw new InvalidOperationException();

                if (value != selectedOption)
                {
                    selectedOption = value;

                    // Every option is rewritten, so exactly the selected one is checked, or none
                    // when the value is null.
                    foreach (var option in options)
                        option.IsChecked = option == selectedOption;

                    Redraw();
                }
            }
        }
    }

    internal class SimpleRadioOption
    {
        private bool isChecked;
        private string text;

        /// <summary>
        /// The group writes these during Measure and Draw; they hold no layout before those calls.
        /// </summary>
        internal Rectangle bounds;
        internal Rectangle hitTestBounds;
        internal Size desiredSize;

        public SimpleRadioOption(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            internal set { isChecked = value; }
        }
    }
}
