/*
 * Paints a round start button centred in a black control, scaled to the largest square that fits.
 * The image is loaded once from an embedded resource for all instances; if loading fails, painting
 * falls back to a blue filled circle with a white letter.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    class StartButton : Control
    {
        private static Image startImage;

        /// <summary>
        /// Any exception while loading is caught, leaving startImage null so the type still
        /// initialises and painting takes the fallback path.
        /// </summary>
        static StartButton()
        {
            try
            {
                startImage = new Bitmap(typeof(StartButton).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.startbutton.png"));
            }
            catch
            {
                // Unable to load. There is a fallback in the code for that.
            }
        }

        public StartButton()
        {
            this.BackColor = Color.Black;
        }

        /// <summary>
        /// The button's size and position depend on the client size, so each resize repaints the
        /// whole control.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            DrawStartButton(e.Graphics, ClientRectangle);
        }

        private void DrawStartButton(Graphics graphics, Rectangle startBounds)
        {
            // Centred square. Example: a 200 x 120 client gives buttonSize 60 and a 120 x 120
            // square at (40, 0); an odd side such as 121 rounds down to 120.
            int buttonSize = Math.Min(startBounds.Width, startBounds.Height) / 2;

            Rectangle buttonBounds = new Rectangle(startBounds.X + startBounds.Width / 2 - buttonSize, startBounds.Y + startBounds.Height / 2 - buttonSize, buttonSize * 2, buttonSize * 2);

            if (startImage != null)
            {
                // The source rectangle is the whole image, so it is scaled into the square
                // whatever its own size.
                graphics.DrawImage(startImage, buttonBounds, new Rectangle(0, 0, startImage.Width, startImage.Height), GraphicsUnit.Pixel);
                return;
            }

            using (Brush brush = new SolidBrush(Color.FromArgb(70, 129, 207)))
            {
                graphics.FillEllipse(brush, buttonBounds);
            }
            using (Font font = FontSizing.CreateReadingFont(FontSizing.ScaleFontSize(16.0f), FontStyle.Regular))
            {
                IndependentText.DrawText(graphics, "S", font, buttonBounds, TextFormattingInformation.CentreCentreTextFormat, Color.White);
            }
        }
    }
}
