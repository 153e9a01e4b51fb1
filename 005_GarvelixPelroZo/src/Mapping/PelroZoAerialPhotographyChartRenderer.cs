/*
 * Adjusts the base chart's label colours for an aerial-photography chart and uses a default
 * terrain style. GetEntityLabelStyle takes the base style and then either turns outlined text
 * white over a darkened or black outline, or lightens dark text that has no outline. MakeDark
 * supplies the darkened outline colour.
 */
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
    class PelroZoAerialPhotographyChartRenderer : PelroZoBaseChartRenderer
    {
        public override string ShortName
        {
            get
            {
                return "ap";
            }
        }

        public override string FriendlyName
        {
            get
            {
                return "PelroZo Aerial Photography";
            }
        }

        public override TerrainRenderingStyle GetTerrainRendering(double scale)
        {
            // A new default terrain style is made on each call, whatever the scale.
            return new TerrainRenderingStyle();
        }

        public override PelroZoLabelStyle GetEntityLabelStyle(Entity entity, double scale, bool printing)
        {
            PelroZoLabelStyle style = base.GetEntityLabelStyle(entity, scale, printing);
            
            if (style.OutlineColor.A != 0)
            {
                // The outline is worked out before ForeColor is overwritten, because it reads the
                // original text colour. An HSV value below 150 gives that colour at value 80, and
                // otherwise black.
                style.OutlineColor = ColorUtility.ColorToHsv(style.ForeColor).Value < 150 ? MakeDark(style.ForeColor) : ColorUtility.Black;
                style.ForeColor = Drawing.ColorUtility.White;
            }
            else if (style.ForeColor.A != 0)
            {
                Hsv asHsv = ColorUtility.ColorToHsv(style.ForeColor);
                // Dark text with no outline is raised to value 255 and blended with white at 0.75.
                // Bright or fully transparent text is left as it is.
                if (asHsv.Value < 150)
                {
                    asHsv.Value = 255;
                    style.ForeColor = ColorUtility.InterpolateColors(ColorUtility.HsvToColor(asHsv), Color.White, 0.75f);
                }
            }

            return style;
        }

        private Color MakeDark(Color foreColor)
        {
            Hsv hsv = ColorUtility.ColorToHsv(foreColor);
            hsv.Value = 80;
            return ColorUtility.HsvToColor(hsv);
        }
    }
}
