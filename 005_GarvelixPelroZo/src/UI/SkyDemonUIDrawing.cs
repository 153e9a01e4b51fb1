/*
 * Holds shared drawing helpers and colours for the desktop UI: scroll bar thumbs, menu item
 * backgrounds, list item selection and text, and factories for coloured buttons. The gradient
 * bitmaps are built once in static field initializers and reused by every caller. The shinyDrawing
 * flag picks between a bevelled look (inset fill with edge lines, six-colour button gradients) and
 * a flat one (plain fill, three-colour buttons whose gradients SkdColorButton derives from one
 * base colour). The flag starts true and nothing in this class changes it.
 */
using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI.Primitives
{
    static class SkyDemonUIDrawing
    {
        /// <summary>
        /// Read directly by the button factories and through ShinyDrawing by DrawScrollBarThumb, so
        /// both give the same answer.
        /// </summary>
        private static bool shinyDrawing = true;

        // List item selection rectangle colors
        private static Color listItemSelectedColor = Color.White;
        /// <summary>
        /// Compared with Color.Empty in DrawListItemText to decide whether a one-pixel shadow is
        /// drawn under selected text.
        /// </summary>
        private static Color listItemSelectedShadowColor = Color.FromArgb(64, 64, 64);
        /// <summary>
        /// Drawn as a one-pixel line along the top edge of a selection rectangle; the bottom colour
        /// below is used for the opposite edge.
        /// </summary>
        private static Color listItemSelectionTopBorderColor = Color.FromArgb(80, 150, 0);
        private static Color listItemSelectionBottomBorderColor = Color.FromArgb(63, 119, 0);
        /// <summary>
        /// Built once and reused for every selection rectangle drawn by
        /// DrawListItemSelectionRectangle.
        /// </summary>
        private static Bitmap listItemSelectionBitmap = ColorUtility.CreateDoubleLinearGradientBitmap(30,
                                        Color.FromArgb(177, 227, 122),
                                        Color.FromArgb(128, 208, 35),
                                        Color.FromArgb(107, 201, 0),
                                        Color.FromArgb(107, 201, 0));

        /// <summary>
        /// Dark grey to black gradient shared by every call to DrawMenuItemBackground.
        /// </summary>
        private static Bitmap menuItemBackgroundBitmap = ColorUtility.CreateLinearGradientBitmap(30, false,
                                                                        Color.FromArgb(40, 40, 40),
                                                                        Color.FromArgb(0, 0, 0));

        /// <summary>
        /// Flat mode fills the whole bounds with one colour. Bevelled mode fills one pixel in from
        /// each edge, then draws a lighter line on the left and top and a darker one on the bottom
        /// and right into that one-pixel ring.
        /// </summary>
        public static void DrawScrollBarThumb(Graphics graphics, Rectangle bounds)
        {
            Color color = Color.DarkSlateBlue;

            if (!ShinyDrawing)
            {
                using (Brush brush = new SolidBrush(color))
                {
                    graphics.FillRectangle(brush, bounds);
                }

                return;
            }

            // Rectangle is a struct passed by value, so Inflate only changes the local copy;
            // shrinking by 1 leaves room for the edge lines, and Inflate(1, 1) below restores the
            // outer edge they are drawn on.
            bounds.Inflate(-1, -1);
            using (Brush brush = new SolidBrush(color))
            {
                graphics.FillRectangle(brush, bounds);
            }
            bounds.Inflate(1, 1);

            // Brightness +50 for the highlight, from the bottom-left corner up the left side and
            // across the top.
            using (Pen pen = new Pen(ColorUtility.AdjustColorBrightness(color, 50)))
            {
                graphics.DrawLines(pen, new Point[] {   new Point(bounds.X, bounds.Bottom - 1),
                                                        new Point(bounds.X, bounds.Y),
                                                        new Point(bounds.Right, bounds.Y)});
            }
            // Brightness -30 for the shadow, from bottom-left along the bottom and up the right
            // side; Right - 1 and Bottom - 1 keep it on the last pixels inside the bounds.
            using (Pen pen = new Pen(ColorUtility.AdjustColorBrightness(color, -30)))
            {
                graphics.DrawLines(pen, new Point[] {   new Point(bounds.X, bounds.Bottom - 1),
                                                        new Point(bounds.Right - 1, bounds.Bottom - 1),
                                                        new Point(bounds.Right - 1, bounds.Y)});
            }
        }

        /// <summary>
        /// The SkdColorButton constructor first gives the button a red palette through its
        /// BackColor setter; SetColors here replaces it. Setting BackColor later would rebuild the
        /// palette from that colour and discard these values.
        /// </summary>
        public static SkdColorButton CreateOrangeButton(string text)
        {
            SkdColorButton button = new SkdColorButton();
            // Bevelled: four gradient stops, then the light and dark border colours. Flat: a base
            // colour plus light and dark colours, from which SkdColorButton builds its gradient by
            // moving 30% towards the light colour for the first stop and 20% towards the dark one
            // for the last.
            if (shinyDrawing)
            {
                button.SetColors(Color.FromArgb(255, 219, 192),
                                Color.FromArgb(255, 144, 55),
                                Color.FromArgb(255, 121, 3),
                                Color.FromArgb(255, 185, 11),
                                Color.FromArgb(255, 237, 224),
                                Color.FromArgb(193, 94, 19)
                                );
            }
            else
            {
                button.SetColors(Color.FromArgb(255, 119, 10),
                                Color.FromArgb(255, 237, 224),
                                Color.FromArgb(193, 94, 19)
                                );
            }
            // ForeColor and Text do not rebuild the button's bitmaps, so setting them after
            // SetColors leaves the palette as chosen.
            button.ForeColor = Color.White;
            button.Text = text;
            return button;
        }


        /// <summary>
        /// Same steps as CreateOrangeButton with a green palette.
        /// </summary>
        public static SkdColorButton CreateGreenButton(string text)
        {
            SkdColorButton button = new SkdColorButton();
            if (shinyDrawing)
            {
                button.SetColors(Color.FromArgb(193, 230, 196),
                                Color.FromArgb(68, 182, 61),
                                Color.FromArgb(23, 162, 11),
                                Color.FromArgb(24, 208, 14),
                                Color.FromArgb(215, 229, 216),
                                Color.FromArgb(17, 112, 8)
                                );
            }
            else
            {
                button.SetColors(Color.FromArgb(19, 161, 15),
                                Color.FromArgb(215, 229, 216),
                                Color.FromArgb(17, 112, 8)
                                );
            }
            button.ForeColor = Color.White;
            button.Text = text;
            return button;
        }

        /// <summary>
        /// Same steps as CreateOrangeButton with a red palette.
        /// </summary>
        public static SkdColorButton CreateRedButton(string text)
        {
            SkdColorButton button = new SkdColorButton();
            if (shinyDrawing)
            {
                button.SetColors(Color.FromArgb(251, 195, 198),
                                Color.FromArgb(241, 63, 63),
                                Color.FromArgb(208, 20, 21),
                                Color.FromArgb(237, 34, 37),
                                Color.FromArgb(249, 219, 221),
                                Color.FromArgb(150, 34, 36)
                                );
            }
            else
            {
                button.SetColors(Color.FromArgb(195, 19, 21),
                                Color.FromArgb(249, 219, 221),
                                Color.FromArgb(150, 34, 36)
                                );
            }
            button.ForeColor = Color.White;
            button.Text = text;
            return button;
        }

        /// <summary>
        /// Same steps as CreateOrangeButton with a blue palette.
        /// </summary>
        public static SkdColorButton CreateBlueButton(string text)
        {
            SkdColorButton button = new SkdColorButton();
            if (shinyDrawing)
            {
                button.SetColors(Color.FromArgb(183, 197, 223),
                                Color.FromArgb(56, 124, 209),
                                Color.FromArgb(9, 96, 202),
                                Color.FromArgb(60, 196, 255),
                                Color.FromArgb(199, 207, 221),
                                Color.FromArgb(6, 73, 160)
                                );
            }
            else
            {
                button.SetColors(Color.FromArgb(7, 91, 207),
                                Color.FromArgb(199, 207, 221),
                                Color.FromArgb(6, 73, 160)
                                );
            }
            button.ForeColor = Color.White;
            button.Text = text;
            return button;
        }

        /// <summary>
        /// Only fills the bounds with the shared menu gradient; no border or text is drawn.
        /// </summary>
        public static void DrawMenuItemBackground(Graphics graphics, Rectangle bounds)
        {
            ColorUtility.DrawGradient(graphics, menuItemBackgroundBitmap, bounds);
        }

        /// <summary>
        /// The gradient is filled first so the border lines drawn after it stay visible; Right - 1
        /// and Bottom - 1 keep both lines inside the bounds.
        /// </summary>
        public static void DrawListItemSelectionRectangle(Graphics graphics, Rectangle bounds)
        {
            ColorUtility.DrawGradient(graphics, listItemSelectionBitmap, bounds);
            using (Pen pen = new Pen(listItemSelectionTopBorderColor, 1))
            {
                graphics.DrawLine(pen, bounds.X, bounds.Y, bounds.Right - 1, bounds.Y);
            }
            using (Pen pen = new Pen(listItemSelectionBottomBorderColor, 1))
            {
                graphics.DrawLine(pen, bounds.X, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
            }
        }

        /// <summary>
        /// Selection wins over the enabled state: a selected but disabled item is still drawn in
        /// white. Unselected disabled items are grey, and only unselected enabled items use the
        /// caller's colour.
        /// </summary>
        public static void DrawListItemText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation textFormat, Color color, bool selected, bool enabled)
        {
            if (selected)
            {
                if (listItemSelectedShadowColor != Color.Empty)
                {
                    // The shadow is the same text drawn one pixel down and right before the white
                    // text; moving the bounds back puts the main text on the original position.
                    bounds.Offset(1, 1);
                    IndependentText.DrawText(graphics, text, font, bounds, textFormat, Color.FromArgb(64, 64, 64));
                    bounds.Offset(-1, -1);
                }
                IndependentText.DrawText(graphics, text, font, bounds, textFormat, Color.White);
            }
            else if (!enabled)
            {
                IndependentText.DrawText(graphics, text, font, bounds, textFormat, Color.Gray);
            }
            else
            {
                IndependentText.DrawText(graphics, text, font, bounds, textFormat, color);
            }
        }

        /// <summary>
        /// Read-only view of the flat or bevelled switch for code outside this class.
        /// </summary>
        public static bool ShinyDrawing
        {
            get
            {
                return shinyDrawing;
            }
        }
    }
}
