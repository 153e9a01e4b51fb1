using System;
using System.Drawing;
using Android.Text;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Lays out a horizontal row of buttons.
    /// </summary>
    internal class ButtonStrip : BasicView
    {
        /// <summary>
        /// Each button's buttonBounds is only set by Draw, so taps before the first draw hit-test
        /// against whatever bounds the button already had.
        /// </summary>
        ButtonStripButton[] buttons;
        private readonly bool imageSideAlign;
        private readonly int vPadding = (int)ScaledRendering.MM(0f);
        private readonly int hPadding = (int)ScaledRendering.MM(1f);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="buttons">The buttons to display.</param>
        public ButtonStrip(ButtonStripButton[] buttons, bool imageSideAlign)
        {
            this.buttons = buttons;
            this.imageSideAlign = imageSideAlign;
            SetBackgroundColor(Drawing.ColorUtility.FromArgb(239, 239, 244));
        }


        /// <summary>
        /// Stipulates whether the button images should be displayed on the side of the button,
        /// or on the top.
        /// </summary>
        public bool ImageSideAlign
        {
            get { return this.imageSideAlign; }
        }

        protected override void OnTap(PointF point)
        {
            // The first button whose bounds contain the rounded tap point wins, and at most one
            // click is raised.
            for (int i = 0; i < this.buttons.Length; i++)
            {
                if (this.buttons[i].buttonBounds.Contains(Point.Round(point)))
                {
                    buttons[i].OnClicked(EventArgs.Empty);
                    break;
                }
            }
        }

        protected override void Draw(DrawingContext context)
        {
            Rectangle bounds = Bounds;
            bounds.Inflate(-this.hPadding, -this.vPadding);

            int remainingWidth = bounds.Width;
            int xPos = bounds.X;

            for (int i = 0; i < this.buttons.Length; i++)
            {
                int remainingButtons = this.buttons.Length - i;
                // The width left over is split among the remaining buttons, so division remainders
                // go to later buttons and the strip is filled exactly. For example, 100 across 3
                // gives 33, 33 and 34.
                int buttonWidth = remainingWidth / remainingButtons;

                Rectangle buttonBounds = new Rectangle(xPos, bounds.Y, buttonWidth, bounds.Height);

                // Inset the button to form a bordered rounded rectangle.
                float borderWidth = ScaledRendering.MM(0.25f);
                // The inset is half a padding horizontally and half the border width vertically,
                // so the stroke stays inside the cell and neighbouring buttons are separated by
                // one full padding.
                using (Android.Graphics.Path roundedRectanglePath = DrawingExtensions.CreateRoundedRectangle(new RectangleF(buttonBounds.X + UIElementSize.StandardPadding / 2, buttonBounds.Y + borderWidth / 2, buttonBounds.Width - UIElementSize.StandardPadding, buttonBounds.Height - borderWidth), (UIElementSize.StandardPadding * 2)))
                {
                    context.DrawPath(
                        roundedRectanglePath,
                        new PelroZoSolidBrush(this.buttons[i].BackColor),
                        new PelroZoPen(this.buttons[i].BorderColor, borderWidth));
                }

                // Draw the button.
                this.buttons[i].Draw(context, buttonBounds, this.imageSideAlign);

                // Record the updated bounds
                this.buttons[i].buttonBounds = buttonBounds;

                // Update the amount of remaining width.
                xPos += buttonWidth;
                remainingWidth -= buttonWidth;
            }
        }

        public override SizeF Measure(int availableWidth, int availableHeight)
        {
            // A null array measures as empty, but an empty array would divide by zero in the next
            // step.
            if (this.buttons == null)
            {
                return SizeF.Empty;
            }

            // Apply padding
            availableWidth -= this.hPadding * 2;

            // Work out how much each button can spread out into.
            int availableButtonWidth = availableWidth / this.buttons.Length;

            // Measure all buttons.
            Size totalSize = Size.Empty;
            foreach (ButtonStripButton button in this.buttons)
            {
                // Widths are summed but heights take the maximum, because the buttons sit side by
                // side in one row.
                Size buttonSize = button.Measure(availableButtonWidth, this.imageSideAlign);
                totalSize.Width += buttonSize.Width;
                totalSize.Height = Math.Max(totalSize.Height, buttonSize.Height);
            }

            // Apply padding and return the measured size.
            totalSize.Width += this.hPadding * 2;
            totalSize.Height += this.vPadding * 2;
            return totalSize;
        }
    }
}
