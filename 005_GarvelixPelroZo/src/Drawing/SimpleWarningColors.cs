/*
 * Holds the background, border and text colors of a warning and turns them into an inline CSS
 * style string, converting each color with ColorUtility.GetHtmlColor.
 */
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
    class SimpleWarningColors
    {
        public Color Background;
        public Color Border;
        public Color Text;

        public string GetHtmlStyle()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("background: " + ColorUtility.GetHtmlColor(Background) + ";");
            // The border color is used for both a 3px top and a 3px bottom border, and the last
            // declaration has no closing semicolon.
            sb.Append("color: " + ColorUtility.GetHtmlColor(Text) + "; border-bottom: 3px solid " + ColorUtility.GetHtmlColor(Border) + "; border-top: 3px solid " + ColorUtility.GetHtmlColor(Border));
            return sb.ToString();
        }
    }
}
