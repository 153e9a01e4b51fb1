using System.Windows.Forms;
using System.Drawing;

namespace Garvelix.PelroZo.UI.Primitives
{
    /// <summary>
    /// Describes a SkyDemon-specific control which displays an image rather than
    /// textual information.
    /// </summary>
    class SkdImageButton : SkdColorButton
    {
        /// <summary>
        /// Creates a new SkdImageButton instance.
        /// </summary>
        public SkdImageButton()
        {
            // Runs after the base constructor's red BackColor, so these orange colours replace it.
            // A later BackColor assignment would overwrite them again.
            SetColors(Color.FromArgb(252, 152, 89),
                Color.FromArgb(250, 113, 26),
                Color.FromArgb(225, 90, 5),
                Color.FromArgb(163, 66, 4),
                Color.FromArgb(252, 166, 112),
                Color.FromArgb(122, 49, 3));
            ForeColor = Color.White;
            // Repeats the base styles because SkdColorButton's constructor does not set them
            // itself.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Creates a new SkdImageButton instance.
        /// </summary>
        /// <param name="text">The text to display on the button.</param>
        public SkdImageButton(string text)
            : this()
        {
            this.Text = text;
        }
    }
}
