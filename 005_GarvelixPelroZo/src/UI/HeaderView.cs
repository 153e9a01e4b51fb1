/*
 * Header strip showing a bold title, an optional grey subtitle and an optional image on the right,
 * with a thin horizontal gradient line between title and subtitle. OnMeasure wraps the texts to
 * the width left after the indent and the image, and stores their sizes. Draw then reuses those
 * stored sizes to place everything, so drawing depends on a prior measure. A non-transparent
 * GradientColor adds a vertical background gradient and a darker top border.
 */
using System;
using System.Drawing;
using System.Linq;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Android.Views;
using Android.Content;
using System.Drawing.Drawing2D;
using Android.Graphics;
using Color = System.Drawing.Color;
using PointF = System.Drawing.PointF;
using Bitmap = System.Drawing.Bitmap;

namespace Garvelix.PelroZo.UI
{
    class HeaderView : View
    {
        /// <summary>
        /// The spacings are fixed from the standard padding when the class is first used, and both
        /// fonts are shared by every instance.
        /// </summary>
        static int IMAGETEXTSPACING = UIElementSize.StandardPadding * 2;
        static int VPADDING = UIElementSize.StandardPadding * 3;
        static int TEXTINDENT = UIElementSize.StandardPadding * 2;

        static Font font = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Large, TypefaceStyle.Bold);
        static Font subfont = FontSizing.CreateReadingFont(FontSizing.NormalFontType.Medium);

        private string text;
        private string subtext;
        private Bitmap image;
        private System.Drawing.Size mainTextSize;
        private System.Drawing.Size subTextSize;
        /// <summary>
        /// Transparent by default, which makes Draw skip the background gradient and the top
        /// border.
        /// </summary>
        System.Drawing.Color gradientColor = ColorUtility.Transparent;
        private int gradientSize;
        private int gradientSpace;

        public HeaderView(Context context, string text, string subtext, Bitmap image)
            : base(context)
        {
            this.text = text;
            this.subtext = subtext;
            this.image = image;
            this.SetBackgroundColor(Android.Graphics.Color.White);
        }

        public HeaderView(Context context, string text)
            : this(context, text, null, null)
        { }

        public System.Drawing.Color GradientColor
        {
            get { return gradientColor; }
            set { if (value != gradientColor) { gradientColor = value; Invalidate(); } }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int oldWidth = width;
            // The available width loses one indent and, when there is an image, the image width
            // plus spacing; text is then wrapped at that width less one more indent. For width
            // 400, padding 4 and a 40-pixel image: 400 - 8 - 48 = 344, giving a wrap width of 336.
            width -= TEXTINDENT;
            if (image != null)
            {
                width -= image.Width + IMAGETEXTSPACING;
            }
            mainTextSize = IndependentText.MeasureText(text, font, new SizeF(width - TEXTINDENT, float.MaxValue));
            subTextSize = (subtext == null) ? Size.Empty : IndependentText.MeasureText(subtext, subfont, new SizeF(width - TEXTINDENT, float.MaxValue));
            gradientSize = (int)ScaledRendering.MM(0.33f);
            // The gap holding the gradient line is four times the line's thickness, and Draw
            // centres the line in that gap.
            gradientSpace = gradientSize * 4;
            // The height is the taller of the text stack and the image, plus VPADDING; a null
            // subtitle contributes zero height.
            int height = Math.Max(
                mainTextSize.Height + gradientSpace + subTextSize.Height,
                image != null ? image.Height : 0) + VPADDING;
            SetMeasuredDimension(oldWidth, height);
        }

        public string Subtext
        {
            get { return subtext; }
            // Changing the subtitle can change the measured height, so a new layout is requested
            // as well as a redraw.
            set { if (value != subtext) { subtext = value; RequestLayout(); Invalidate(); } }
        }

        public override void Draw(Android.Graphics.Canvas canvas)
        {
            base.Draw(canvas);
            using (DrawingContext context = new DrawingContext(canvas))
            {
                Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);
                if (GradientColor.A != 0)
                {
                    Color color1 = GradientColor;
                    Color color2 = ColorUtility.White;
                    context.DrawVerticalGradient(rect, new Color[] { color1, color2 }, new float[] { 0, 1 });
                    var pen = new PelroZoPen(ColorUtility.AdjustColorBrightness(GradientColor, -100));
                    context.DrawLine(pen, new PointF(rect.X, rect.Y), new PointF(rect.Right, rect.Y));
                }

                // Half of VPADDING is removed from the top and from the bottom, matching the
                // VPADDING added to the measured height.
                rect.Inflate(0, -VPADDING / 2);
                if (image != null)
                {
                    // The image is placed one indent in from the right edge and centred
                    // vertically, and the text area then narrows by the image width plus spacing.
                    context.DrawImage(image, new RectangleF(rect.Right - image.Width - TEXTINDENT, rect.Y + rect.Height / 2 - image.Height / 2, image.Width, image.Height));
                    rect.Width -= image.Width + IMAGETEXTSPACING;
                }
                IndependentText.DrawText(context, text, font, new RectangleF(rect.X + TEXTINDENT,
                    rect.Y, mainTextSize.Width, mainTextSize.Height), TextHAlign.Left, TextVAlign.Top,
                    ColorUtility.Black);
                rect.Y += mainTextSize.Height;
                Rectangle rectLine = new Rectangle(rect.X, rect.Y + gradientSpace / 2 - gradientSize / 2, rect.Width, gradientSize);
                context.DrawHorizontalGradient(rectLine, new Color[] { PelroZoColorTable.HeadingGradientColor1, PelroZoColorTable.HeadingGradientColor2 }, new float[] { 0, 1 });
                rect.Y += gradientSpace;
                if (subtext != null)
                {
                    IndependentText.DrawText(context, subtext, subfont,
                        new RectangleF(rect.X + TEXTINDENT, rect.Y, subTextSize.Width, subTextSize.Height),
                        TextHAlign.Left, TextVAlign.Top, ColorUtility.FromArgb(128, 128, 128));
                }
            }
        }
    }
}
