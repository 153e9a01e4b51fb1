using System;
using System.Windows.Forms;
using System.Drawing;

using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI.Primitives
{
    /// <summary>
    /// Describes a custom button control of SkyDemon. This is the desktop form; the Android
    /// screens use Garvelix.PelroZo.UI.SkdColorButton (SkdColorButton.Mobile.cs).
    /// </summary>
    class SkdColorButton : SkdButtonBase
    {
        /// <summary>
        /// Shared across all instances, built on first use and never disposed.
        /// </summary>
        private static Bitmap grayBitmap;

        /// <summary>
        /// Owned by this button: rebuilt on every colour change and disposed with the control.
        /// </summary>
        private Bitmap normalBitmap;
        private Bitmap pressedBitmap;
        
        private Color color1, color2, color3, color4, borderColorLight, borderColorDark;

        /// <summary>
        /// Creates a new instance of the SkdColorButton class with no text.
        /// </summary>
        public SkdColorButton()
        {
            // Red
            this.BackColor = Color.FromArgb(184, 67, 44);
            this.ForeColor = Color.White;
        }

        /// <summary>
        /// Gets a Size representing the minimum size of a button.
        /// </summary>
        public static Size MinimumButtonSize
        {
            get
            {
                // About 0.6 by 0.45 inch; at 96 DPI, 57 by 43 pixels.
                return new Size((int)((float)ScaledRendering.DotsPerInch * 0.6f), (int)((float)ScaledRendering.DotsPerInch * 0.45f));
            }
        }

        private static Bitmap GrayBitmap
        {
            get
            {
                if (grayBitmap == null)
                {
                    grayBitmap = ColorUtility.CreateDoubleLinearGradientBitmap(25,
                                                                               Color.FromArgb(104, 104, 104),
                                                                               Color.FromArgb(92, 92, 92),
                                                                               Color.FromArgb(92, 92, 92),
                                                                               Color.FromArgb(71, 71, 71));
                }

                return grayBitmap;
            }
        }

        /// <summary>
        /// Gets the size of a button with a font and text.
        /// </summary>
        public static Size GetButtonSize(Graphics graphics, string text, Font font)
        {
            Size size = IndependentText.MeasureText(graphics, text, font, TextFormattingInformation.CentreCentreTextFormat);

            // Adds 4 pixels for the two 2 pixel borders plus scaled padding on each side; e.g. at
            // scale 1, 8 pixels.
            size.Width += 4 + ScaledRendering.ScaleInt(2) + ScaledRendering.ScaleInt(2);
            size.Height += 4 + ScaledRendering.ScaleInt(2) + ScaledRendering.ScaleInt(2);
            // Never smaller than MinimumButtonSize, even for empty text.
            size.Width = Math.Max(size.Width, MinimumButtonSize.Width);
            size.Height = Math.Max(size.Height, MinimumButtonSize.Height);

            return size;
        }

        /// <summary>
        /// Draws a gray button.
        /// </summary>
        public static void DrawGrayButton(Graphics graphics, Rectangle bounds, string text, Font font)
        {
            ColorUtility.DrawGradient(graphics, GrayBitmap, bounds);
            using (Pen pen1 = new Pen(Color.FromArgb(24, 24, 24)))
            {
                // Width and height reduced by 1 because DrawRectangle draws one pixel beyond the
                // given size.
                graphics.DrawRectangle(pen1, new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1));
            }
            // Each inset moves inwards one pixel ring: dark outer edge, then the lighter bevel
            // lines.
            bounds.Inflate(-1, -1);
            using (Pen pen2 = new Pen(Color.FromArgb(77, 77, 77)))
            {
                graphics.DrawLines(pen2, new Point[] { new Point(bounds.X, bounds.Bottom - 1), new Point(bounds.Right - 1, bounds.Bottom - 1), new Point(bounds.Right - 1, bounds.Y) });
            }
            using (Pen pen3 = new Pen(Color.FromArgb(123, 123, 123)))
            {
                graphics.DrawLines(pen3, new Point[] { new Point(bounds.X, bounds.Bottom - 1), new Point(bounds.X, bounds.Y), new Point(bounds.Right, bounds.Y) });
            }
            bounds.Inflate(-1, -1);

            bounds.Inflate(-(ScaledRendering.ScaleInt(2)), -(ScaledRendering.ScaleInt(2)));
            Garvelix.PelroZo.Navigation.Instruments.InstrumentDrawingUtilities.DrawGlowingText(graphics, text, font, bounds, TextFormattingInformation.CentreCentreTextFormat, Color.White, Color.Black);
        }

        /// <summary>
        /// Creates an orange colored button.
        /// </summary>
        /// <param name="text">The text to have on the button.</param>
        /// <returns>The button.</returns>
        public static SkdColorButton CreateOrange(string text)
        {
            return SkyDemonUIDrawing.CreateOrangeButton(text);
        }

        /// <summary>
        /// Creates a blue colored button.
        /// </summary>
        /// <param name="text">The text to have on the button.</param>
        /// <returns>The button.</returns>
        public static SkdColorButton CreateBlue(string text)
        {
            return SkyDemonUIDrawing.CreateBlueButton(text);
        }

        /// <summary>
        /// Creates a green colored button.
        /// </summary>
        /// <param name="text">The text to have on the button.</param>
        /// <returns>The button.</returns>
        public static SkdColorButton CreateGreen(string text)
        {
            return SkyDemonUIDrawing.CreateGreenButton(text);
        }

        /// <summary>
        /// Creates a red colored button.
        /// </summary>
        /// <param name="text">The text to have on the button.</param>
        /// <returns>The button.</returns>
        public static SkdColorButton CreateRed(string text)
        {
            return SkyDemonUIDrawing.CreateRedButton(text);
        }

        /// <summary>
        /// Sets the colors used by the button.
        /// </summary>
        public void SetColors(Color backColor, Color lightColor, Color darkColor)
        {
            // Top colour is 30% toward the light colour and bottom 20% toward the dark colour,
            // giving a highlight above and shading below.
            Color color1 = ColorUtility.InterpolateColors(backColor, lightColor, 0.3f);
            Color color3 = ColorUtility.InterpolateColors(backColor, darkColor, 0.2f);

            SetColors(color1,
                backColor,
                backColor,
                color3,
                lightColor,
                darkColor
                );
        }

        /// <summary>
        /// Sets the colors to be used on the button.
        /// </summary>
        /// <param name="color1">The first color of the first gradient.</param>
        /// <param name="color2">The second color of the first gradient.</param>
        /// <param name="color3">The first color of the second gradient.</param>
        /// <param name="color4">The second color of the second gradient.</param>
        /// <param name="borderColorLight">The lightly colored border color.</param>
        /// <param name="borderColorDark">The darkly colored border color.</param>
        public void SetColors(Color color1,
            Color color2,
            Color color3,
            Color color4,
            Color borderColorLight,
            Color borderColorDark)
        {
            this.color1 = color1;
            this.color2 = color2;
            this.color3 = color3;
            this.color4 = color4;
            this.borderColorLight = borderColorLight;
            this.borderColorDark = borderColorDark;

            // Bitmaps are rebuilt at once, so every colour change disposes and recreates both
            // gradients.
            CreateBitmaps();
        }

        /// <summary>
        /// Creates a new instance of the SkdColorButton class with the specified text.
        /// </summary>
        /// <param name="text">The text to use for the button.</param>
        public SkdColorButton(string text)
            : this()
        {
            this.Text = text;
        }

        /// <summary>
        /// Gets or sets the background color of the control.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                // Setting BackColor overwrites any colours from an earlier SetColors call, so
                // factories must call SetColors afterwards.
                base.BackColor = value;

                SetColors(
                    ColorUtility.AdjustColorBrightness(value, 50),
                    ColorUtility.AdjustColorBrightness(value, 30),
                    value,
                    ColorUtility.AdjustColorBrightness(value, 30),
                    ColorUtility.InterpolateColors(value, Color.White, 0.5f),
                    ColorUtility.InterpolateColors(value, Color.White, 0.2f)
                    );
            }
        }

        private void CreateBitmaps()
        {
            // Frees the old bitmaps before replacement so each colour change does not leak GDI
            // handles.
            if (this.normalBitmap != null)
            {
                this.normalBitmap.Dispose();
            }
            if (this.pressedBitmap != null)
            {
                this.pressedBitmap.Dispose();
            }

            this.normalBitmap = ColorUtility.CreateDoubleLinearGradientBitmap(35,
                    this.color1,
                    this.color2,
                    this.color3,
                    this.color4
                    );

            // Pressed look is the same gradient darkened by 40, matching the border darkening in
            // PaintBackground.
            int adjustmentAmount = -40;
            this.pressedBitmap = ColorUtility.CreateDoubleLinearGradientBitmap(35,
                    ColorUtility.AdjustColorBrightness(this.color1, adjustmentAmount),
                    ColorUtility.AdjustColorBrightness(this.color2, adjustmentAmount),
                    ColorUtility.AdjustColorBrightness(this.color3, adjustmentAmount),
                    ColorUtility.AdjustColorBrightness(this.color4, adjustmentAmount)
                    );
        }

        /// <summary>
        /// Releases resources used by the object.
        /// </summary>
        /// <param name="disposing">A value indicating whether the method is called from Dispose() or the finaliser.</param>
        protected override void Dispose(bool disposing)
        {
            // Bitmaps are managed objects and are only touched when disposing, not from the
            // finaliser.
            if (disposing)
            {
                if (this.normalBitmap != null)
                {
                    this.normalBitmap.Dispose();
                }
                if (this.pressedBitmap != null)
                {
                    this.pressedBitmap.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Paints the background of the button into the supplied graphics.
        /// </summary>
        /// <param name="graphics">The Graphics to paint to.</param>
        public void PaintTo(Graphics graphics)
        {
            // Background only; the text is not included.
            this.PaintBackground(graphics);
        }

        /// <summary>
        /// Paints the background of the button.
        /// </summary>
        /// <param name="graphics">The graphics to paint to.</param>
        protected override void PaintBackground(Graphics graphics)
        {
            Rectangle bounds = this.ClientRectangle;

            Color borderColorLight = this.borderColorLight;
            Color borderColorDark = this.borderColorDark;

            if (IsPressed)
            {
                borderColorLight = ColorUtility.AdjustColorBrightness(this.borderColorLight, -40);
                borderColorDark = ColorUtility.AdjustColorBrightness(this.borderColorDark, -40);
            }

            // The whole client area is cleared to the dark border colour first; the outer 2 pixel
            // ring stays that colour.
            graphics.Clear(borderColorDark);

            // The gradient fills only inside the 2 pixel border; the inflate back restores the
            // full bounds for the bevel lines.
            bounds.Inflate(-2, -2);
            ColorUtility.DrawGradient(graphics, this.IsPressed ? this.pressedBitmap : this.normalBitmap, bounds);
            bounds.Inflate(2, 2);

            float borderWidth = 1.0f;
            // Bottom and right bevel use a midpoint between dark and light, not the pure dark
            // colour.
            borderColorDark = ColorUtility.InterpolateColors(borderColorDark, borderColorLight, 0.5f);

            using (Pen pen = new Pen(borderColorDark, borderWidth))
            {
                // Corners are cut by one pixel at each end so the bevel lines look rounded.
                graphics.DrawLines(pen,
                    new Point[] { new Point(bounds.X + 2, bounds.Bottom - 2),
                                  new Point(bounds.Right - 3, bounds.Bottom - 2),
                                  new Point(bounds.Right - 2, bounds.Bottom - 3),
                                  new Point(bounds.Right - 2, bounds.Y + 1)
                                });
            }
            using (Pen pen = new Pen(borderColorLight, borderWidth))
            {
                graphics.DrawLines(pen,
                    new Point[] { new Point(bounds.X + 1, bounds.Bottom - 3),
                                  new Point(bounds.X + 1, bounds.Y + 2),
                                  new Point(bounds.X + 2, bounds.Y + 1),
                                  new Point(bounds.Right - 2, bounds.Y + 1)
                                });
            }
        }

        /// <summary>
        /// Paints the foreground of the button.
        /// </summary>
        /// <param name="graphics">The graphics to paint to.</param>
        protected override void PaintForeground(Graphics graphics)
        {
            using (TextFormattingInformation format = TextFormattingInformation.CreateFormattingInformation(
                false,
                true,
                StringAlignment.Center,
                StringAlignment.Center,
                true
                ))
            {
                // The 1 pixel offset shadow is drawn only when enabled; disabled text has no
                // shadow.
                if (this.Enabled)
                {
                    Rectangle shadowBounds = this.ClientRectangle;
                    shadowBounds.Offset(1, 1);

                    IndependentText.DrawText(graphics, this.Text, this.Font, shadowBounds, format, Color.FromArgb(64, 64, 64));
                    shadowBounds.Offset(-1, -1);
                }

                // Disabled text uses a darkened version of the lower gradient colour, not
                // ForeColor.
                Color foreColor = this.Enabled ? this.ForeColor : ColorUtility.AdjustColorBrightness(this.color3, -50);

                IndependentText.DrawText(graphics, this.Text, this.Font, this.ClientRectangle, format, foreColor);
            }
        }
    }
}
