/*
 * Colors terrain by how close its elevation comes to a reference altitude, and draws a four-row
 * legend for those color bands. AbsoluteTerrainShader maps an elevation to red, orange, yellow or
 * a plain terrain color, using margins of 500, 1000 and 1500 feet below the reference. When the
 * reference changes, it calls OnTilesNeedRedrawing. RelativeTerrainShader keeps that reference at
 * the aircraft altitude from NavigationData, rounded down to 100 feet. TerrainShaderKey listens to
 * TilesNeedRedrawing and repaints, because its labels are built from AltitudeFeet.
 */
using System;
using System.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Mapping
{
    class TerrainShaderKey : BasicView
    {
        AbsoluteTerrainShader shader;

        int hPadding = (int)ScaledRendering.MM(3f);
        int vPadding = UIElementSize.StandardPadding;
        int minLineHeight = (int)ScaledRendering.MM(3.75f);

        public TerrainShaderKey(AbsoluteTerrainShader shader)
        {
            this.shader = shader;
            // The handler is removed in Dispose, so the shader's event stops referencing a
            // disposed key.
            shader.TilesNeedRedrawing += OnDrawingDependentItemChanged;
        }

        protected override void Dispose(bool disposing)
        {
            shader.TilesNeedRedrawing -= OnDrawingDependentItemChanged;
            base.Dispose(disposing);
        }

        private void OnDrawingDependentItemChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        private Font CreateFont()
        {
            return FontSizing.CreateReadingFont(SdFontSize.Small);
        }

        public override SizeF Measure(int availableWidth, int availableHeight)
        {
            using (Font font = CreateFont())
            {
                Size lineSize = IndependentText.MeasureText("AaBbCc", font);

                // minLineHeight keeps each row at least 3.75 mm tall with small fonts, so the
                // swatches stay visible.
                lineSize.Height = Math.Max(lineSize.Height, minLineHeight);

                // The height covers four rows, one per color band, plus vertical padding above and
                // below.
                return new SizeF(availableWidth, lineSize.Height * 4 + vPadding * 2);
            }
        }

        protected override void Draw(DrawingContext context)
        {
            using (Font font = CreateFont())
            {
                Rectangle bounds = this.Bounds;
                bounds.Inflate(-hPadding, -vPadding);

                // This uses the same measurement as Measure, so the drawn rows fill exactly the
                // height that was reserved.
                Size lineSize = context.MeasureText("AaBbCc", font);
                lineSize.Height = Math.Max(lineSize.Height, minLineHeight);

                // bounds now spans a single row, and Y advances by one row height after each
                // DrawLine call.
                bounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, lineSize.Height);

                // The label offsets match those in GetTerrainColor. For example, with AltitudeFeet
                // at 5000 the rows read higher than 4500, 4000 and 3500, and lower than 3500.
                DrawLine(context, bounds, AbsoluteTerrainShader.RedColor, font, "Terrain higher than " + FormattingOptions.Default.FormatVerticalDistance(shader.AltitudeFeet - 500));
                bounds.Y += lineSize.Height;

                DrawLine(context, bounds, AbsoluteTerrainShader.OrangeColor, font, "Terrain higher than " + FormattingOptions.Default.FormatVerticalDistance(shader.AltitudeFeet - 1000));
                bounds.Y += lineSize.Height;

                DrawLine(context, bounds, AbsoluteTerrainShader.YellowColor, font, "Terrain higher than " + FormattingOptions.Default.FormatVerticalDistance(shader.AltitudeFeet - 1500));
                bounds.Y += lineSize.Height;

                // This row stands for GetTerrainColor's fallthrough case, which also includes
                // elevations exactly equal to AltitudeFeet - 1500.
                DrawLine(context, bounds, AbsoluteTerrainShader.TerrainColor, font, "Terrain lower than " + FormattingOptions.Default.FormatVerticalDistance(shader.AltitudeFeet - 1500));
                bounds.Y += lineSize.Height;
            }
        }

        private void DrawLine(DrawingContext context, Rectangle bounds, Color color, Font font, string text)
        {
            int width = (int)ScaledRendering.MM(5f);

            // A 5 mm swatch sits at the row's left edge, and the text fills the remaining width
            // after standard padding.
            context.DrawRectangle(new Rectangle(bounds.X, bounds.Y, width, bounds.Height), new PelroZoSolidBrush(color), null);
            bounds.X += width + UIElementSize.StandardPadding;
            bounds.Width -= width + UIElementSize.StandardPadding;

            context.DrawText(text, font, bounds, TextHAlign.Left, TextVAlign.Middle, false, ColorUtility.Black);
        }
    }

    /// <summary>
    /// Highlights terrain near a given elevation.
    /// Terrain higher than the threshold is highlighted either in red, orange or yellow.
    /// </summary>
    class AbsoluteTerrainShader : DynamicTerrainBase, IDisposable
    {
        public static readonly Color RedColor = Color.FromArgb(196, 12, 12);
        public static readonly Color OrangeColor = Color.FromArgb(255, 130, 0);
        public static readonly Color YellowColor = Color.FromArgb(255, 255, 0);
        public static readonly Color TerrainColor = Color.FromArgb(240, 245, 200);

        int referenceAltitudeFeet;

        public AbsoluteTerrainShader(int referenceAltitudeFeet)
        {
            this.referenceAltitudeFeet = referenceAltitudeFeet;
        }

        public virtual void Dispose()
        {
        }

        public override int CacheToken
        {
            // The reference altitude is the only input besides elevation that affects the colors,
            // so it serves as the token that distinguishes one coloring from another.
            get { return referenceAltitudeFeet; }
        }

        public override Color GetTerrainColor(float terrainElevation)
        {
            // The bands are tested from highest to lowest with a strict >, so each elevation takes
            // the first band it exceeds. With a reference of 3000: 2600 gives red, 2500 gives
            // orange, 1600 gives yellow and 1500 gives terrain.
            if (terrainElevation > referenceAltitudeFeet - 500)
            {
                return RedColor;
            }
            if (terrainElevation > referenceAltitudeFeet - 1000)
            {
                return OrangeColor;
            }
            if (terrainElevation > referenceAltitudeFeet - 1500)
            {
                return YellowColor;
            }
            return TerrainColor;
        }

        public int AltitudeFeet
        {
            get
            {
                return this.referenceAltitudeFeet;
            }
            set
            {
                // Assigning the current value does nothing, which avoids needless redraws.
                if (value != this.referenceAltitudeFeet)
                {
                    this.referenceAltitudeFeet = value;

                    OnTilesNeedRedrawing(EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Highlights terrain near the current aircraft altitude.
    /// Terrain higher than the threshold is highlighted either in red, orange or yellow.
    /// </summary>
    class RelativeTerrainShader : AbsoluteTerrainShader, IDisposable
    {
        NavigationData navigationData;

        public RelativeTerrainShader(NavigationData navigationData)
            : base(0)
        {
            this.navigationData = navigationData;
            // This handler is removed again in Dispose.
            navigationData.GetAltitudeMonitor(5f).ValueChanged += OnAltitudeChanged;

            // The base class starts at 0, so this sets the threshold from the current altitude
            // right away.
            UpdateThreshold();
        }

        public override void Dispose()
        {
            navigationData.GetAltitudeMonitor(5f).ValueChanged -= OnAltitudeChanged;
        }

        private void UpdateThreshold()
        {
            // A NaN altitude leaves the previous threshold in place, which is 0 if no altitude was
            // ever known.
            if (!float.IsNaN(navigationData.Altitude))
            {
                // The altitude is floored to 100 feet, so changes within the same hundred feet
                // don't trigger a redraw. For example, 4567.8 becomes 4500 and -30 becomes -100.
                AltitudeFeet = (int)Math.Round(Math.Floor(navigationData.Altitude / 100f) * 100d);
            }
        }

        private void OnAltitudeChanged(object sender, EventArgs e)
        {
            UpdateThreshold();
        }
    }
}
