/*
 * Draws a text bubble as a full-width strip: a vertical blue gradient with a darker line along its
 * lower edge, and black text inset by the padding. Measure and Draw use the same margin and
 * padding fields, so the height Measure reports includes the margin strip that Draw leaves empty
 * below the bubble.
 */
using System;
using System.Linq;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    class InfoBubbleView : BasicView
    {
        /// <summary>
        /// The fonts are static and shared by every bubble; Font always returns the medium one.
        /// </summary>
        static Font mediumFont = FontSizing.CreateReadingFont( SdFontSize.Medium );
        static Font smallFont = FontSizing.CreateReadingFont( SdFontSize.Small );
        static Color backColor = ColorUtility.FromArgb( 255, 255, 170 );
        static Color borderColor = ColorUtility.FromArgb( 255, 173, 51 );
        string text;
        int margin = (int)ScaledRendering.MM( 1.0f );
        int padding = (int)ScaledRendering.MM( 1.0f );

        public InfoBubbleView( string text )
        {
            this.text = text;
            this.SetBackgroundColor( ColorUtility.Transparent );
        }

        public InfoBubbleView( string text, float width )
            : this( text )
        {
        }

        public string Text
        {
            get
            {
                return text;
            }
        }

        Font Font
        {
            get
            {
                return mediumFont;
            }
        }

        public override SizeF Measure( int originalAvailableWidth, int availableHeight )
        {
            if ( text == null )
                return SizeF.Empty;

            float availableWidth = originalAvailableWidth;
            availableWidth -= padding * 2;
            Size size = IndependentText.MeasureText( text, Font, new SizeF( availableWidth, float.MaxValue ) );
            // With margin and padding of 1 mm each, the text is wrapped to the width minus 2 mm
            // and then gets 3 mm added: padding above and below, plus the bottom margin.
            size.Height += padding * 2 + margin;

            // The width is always the full width offered, whatever the text needs.
            return new SizeF( originalAvailableWidth, size.Height );
        }

        protected override void Draw( DrawingContext context )
        {
            Rectangle bounds = Bounds;
            // Takes the margin off the bottom so the bubble and its line end above the gap that
            // Measure reserved.
            bounds.Height -= margin;

            context.DrawVerticalGradient(
                bounds,
                new[] { ColorUtility.FromArgb( 228, 241, 254 ),
                        ColorUtility.FromArgb( 187, 218, 249 ) },
                new[] { 0f, 1f }
            );
            // The bottom line is at least one pixel thick, however small 0.2 mm scales to.
            context.DrawLine( new SkyDemonPen( ColorUtility.FromArgb( 57, 127, 194 ),
                Math.Max( ScaledRendering.MM( 0.2f ), 1.0f ) ),
                new Point( bounds.X, bounds.Bottom ),
                new Point( bounds.Right, bounds.Bottom ) );

            bounds.Inflate( -padding, -padding );
            context.DrawText( text, Font, bounds,
                TextHAlign.Left,
                TextVAlign.Middle,
                true,
                ColorUtility.Black,
                ColorUtility.Transparent );
        }
    }
}
