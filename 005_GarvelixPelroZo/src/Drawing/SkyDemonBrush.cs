/*
 * Base type for brushes whose opacity can be scaled and that produce a GDI+ Brush through
 * CreateSdb. The static helper builds a new solid or hatch brush with every color's alpha scaled,
 * and returns any other brush unchanged.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Garvelix.Mapping;


namespace Garvelix.PelroZo.Drawing
{
	abstract class SkyDemonBrush
	{
        public abstract void MultiplyOpacity(float opacity);

        public abstract Brush CreateSdb();

        public static SkyDemonBrush ApplyOpacityMultiplier(SkyDemonBrush originalBrush, float opacityMultiplier)
        {
            // An exact multiplier of 1 returns the same instance rather than a new brush.
            if (opacityMultiplier == 1.0f)
            {
                return originalBrush;
            }

            SkyDemonSolidBrush originalSolidBrush = originalBrush as SkyDemonSolidBrush;

            if (originalSolidBrush != null)
            {
                return new SkyDemonSolidBrush(AlterColorWithOpacityMultiplier(originalSolidBrush.Color, opacityMultiplier));
            }

            SkyDemonHatchBrush originalHatchBrush = originalBrush as SkyDemonHatchBrush;

            if (originalHatchBrush != null)
            {
               // Both the fore and fill colors are scaled, and the hatch style is kept.
               return new SkyDemonHatchBrush(originalHatchBrush.HatchStyle, AlterColorWithOpacityMultiplier(originalHatchBrush.ForeColor, opacityMultiplier), AlterColorWithOpacityMultiplier(originalHatchBrush.FillColor, opacityMultiplier));
            }

            return originalBrush;
        }

        private static Color AlterColorWithOpacityMultiplier(Color color, float opacityMultiplier)
        {
            // The scaled alpha is truncated toward zero, for example 200 * 0.333 = 66.6 becomes
            // 66.
            return ColorUtility.FromArgb((int) (color.A * opacityMultiplier), color);
        }
    }
}
