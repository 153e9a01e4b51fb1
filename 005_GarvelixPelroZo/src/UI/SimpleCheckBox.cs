/*
 * Draws a check box row, a square box at the left sized to the row height with its label after it,
 * and flips the checked state when a mouse down lands on the box or the label. Draw stores the
 * combined hit rectangle that ProcessMouseDown tests, and one tick bitmap, loaded from an embedded
 * resource, is shared by all instances.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class SimpleCheckBox : SimpleListControl
    {
        /// <summary>
        /// Loaded once by the static constructor; any exception from that load is caught there.
        /// </summary>
        private static Bitmap tickImage;
        private string text;
        private bool isChecked;
        private Rectangle hitTestBounds;

        static SimpleCheckBox()
        {
            try
            {
                tickImage = new Bitmap(typeof(StartButton).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.tick.png"));
            }
            catch
            {
            }
        }

        public SimpleCheckBox(string text)
        {
            this.text = text;
        }

        public SimpleCheckBox(string text, bool isChecked)
            :this(text)
        {
            this.isChecked = isChecked;
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set 
            {
                if (value != isChecked)
                {
                    isChecked = value;
                    Redraw();
                }
            }
        }

        public override void Draw(DrawingContext context, Rectangle bounds)
        {
            var graphics = context.Graphics;
            using (var largeFont = CreateLargeFont())
            {
                bounds.Inflate(0, -ScaledRendering.ScaleInt(2));
                // The box is a square whose side equals the trimmed row height.
                int checkBoxSize = bounds.Height;
                Rectangle checkBoxBounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - checkBoxSize / 2, checkBoxSize, checkBoxSize);
                DrawCheckBox(graphics, checkBoxBounds, IsChecked);
                bounds.X += checkBoxSize + ScaledRendering.ScaleInt(4);
                bounds.Width -= checkBoxSize + ScaledRendering.ScaleInt(4);

                var textSize = IndependentText.MeasureText(graphics, text, largeFont, bounds.Width, TextFormattingInformation.LeftCentreTextFormat);
                Rectangle textBounds = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2 - textSize.Height / 2, textSize.Width, textSize.Height);
                DrawForegroundText(graphics, text, largeFont, textBounds, TextFormattingInformation.LeftCentreTextFormat);
                bounds.X += textSize.Width + ScaledRendering.ScaleInt(2);
                bounds.Width -= textSize.Width + ScaledRendering.ScaleInt(2);

                // The hit area runs from the box's left edge to the right end of the text, over
                // the full trimmed row height, so clicks in the gap between box and text count but
                // clicks right of the text do not.
                hitTestBounds = new Rectangle(checkBoxBounds.X, bounds.Y, textBounds.Right - checkBoxBounds.X, bounds.Height);
            }
        }

        protected internal override bool ProcessMouseDown(Point point)
        {
            if (hitTestBounds.Contains(point))
            {
                SkdButtonBase.PlayActivationSound();
                // Goes through the setter, which redraws only when the state changes.
                IsChecked = !IsChecked;
                return true;
            }
            return base.ProcessMouseDown(point);
        }

        void DrawCheckBox(Graphics graphics, Rectangle bounds, bool isChecked)
        {
            float lineWidth = DrawControlBorder(graphics, bounds, IsEnabled);
            // Insets the tick by twice the border width on each side: a 20-pixel box gives a
            // 1-pixel line and a 16-pixel tick area.
            bounds.Inflate(-(int)Math.Round(lineWidth * 2), -(int)Math.Round(lineWidth * 2));
            if (isChecked)
            {
                graphics.DrawImage(tickImage, bounds, new Rectangle(0, 0, tickImage.Width, tickImage.Height), GraphicsUnit.Pixel);
            }
        }
    }
}
