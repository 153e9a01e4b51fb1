/*
 * Extends the simple warning colors with four background shades and a text shadow color, all set
 * by one constructor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.Drawing
{
    class SkyDemonWarningColors : SimpleWarningColors
    {
        public Color Background1;
        public Color Background2;
        public Color Background3;
        public Color Background4;
        public Color TextShadow;
        public SkyDemonWarningColors(Color background1, Color background2, Color background3, Color background4, Color border, Color text, Color textShadow)
        {
            // Setting the inherited Background to the first shade means GetHtmlStyle uses
            // background1 as its background.
            this.Background = background1;
            this.Background1 = background1;
            this.Background2 = background2;
            this.Background3 = background3;
            this.Background4 = background4;
            this.Border = border;
            this.Text = text;
            this.TextShadow = textShadow;
        }
    }
}
