/*
 * Draws a block of wrapped text on a white background, with an optional fixed-size image to its
 * left. OnMeasure sizes the view from the width the parent offers and the height of the wrapped
 * text. Draw applies the same padding and image offset, so the text wraps at the same width that
 * was measured.
 */
using System;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;
using Garvelix.PelroZo.Briefing;
using Bitmap = System.Drawing.Bitmap;

namespace Garvelix.PelroZo.UI
{
    class TextImageView : View
    {
        string text;
        Font font;
        Color color;
        Bitmap image;
        System.Drawing.Size imageSize;

        public TextImageView(Context context, string text, Font font, Color color,
            Bitmap image, System.Drawing.Size imageSize)
            : base(context)
        {
            this.text = text;
            this.font = font;
            this.color = color;
            this.image = image;
            this.imageSize = imageSize;
            SetBackgroundColor(Android.Graphics.Color.White);
        }

        /// <summary>
        /// In the text-only form, the null image and the empty size cause both the width deduction
        /// and the height comparison to ignore the image.
        /// </summary>
        public TextImageView(Context context, string text, Font font, Color color)
            : this(context, text, font, color, null, System.Drawing.Size.Empty)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int outerWidth = width;
            // The text width excludes padding on both sides, and also the image width plus one
            // more gap when an image is shown; for example, with 400 offered, padding 10 and an
            // image 32 wide, 400 - 20 - 42 = 338 is left.
            width -= WeatherDrawingUtilities.HORIZONTALPADDING * 2;
            if (image != null)
                width -= imageSize.Width + WeatherDrawingUtilities.HORIZONTALPADDING;

            System.Drawing.Size size = Garvelix.PelroZo.Drawing.IndependentText.MeasureText(text, font, new SizeF(width, float.MaxValue));

            // Taking the taller of the image and the text means a one-line caption beside a tall
            // image still leaves room for the whole image.
            int height = Math.Max(imageSize.Height, size.Height) + WeatherDrawingUtilities.VERTICALPADDING * 2;

            SetMeasuredDimension(outerWidth, height);
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);

            using (var context = new DrawingContext(canvas))
            {
                Rectangle bounds = new Rectangle(0, 0, Width, Height);
                bounds.Inflate(-WeatherDrawingUtilities.HORIZONTALPADDING, -WeatherDrawingUtilities.VERTICALPADDING);

                if (image != null)
                {
                    Rectangle imageRect = new Rectangle(bounds.X, bounds.Y, imageSize.Width, imageSize.Height);
                    context.DrawImage(image, imageRect);
                    // The text area moves right by exactly what OnMeasure subtracted, so the drawn
                    // width matches the measured width.
                    bounds.X += imageSize.Width + WeatherDrawingUtilities.HORIZONTALPADDING;
                    bounds.Width -= imageSize.Width + WeatherDrawingUtilities.HORIZONTALPADDING;
                }

                IndependentText.DrawText(context, text, font, bounds, TextHAlign.Left, TextVAlign.Top, color);
            }
        }
    }
}
