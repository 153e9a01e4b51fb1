using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Different to a standard map label, this is what is consumed by the sim and other areas
    /// that request custom map labels to be shown
    /// </summary>
    public class SkyDemonLabel
    {
        // Small font size multiplier
        public const float Small = 0.85f;

        public Color ForeColor;
        public Color ShadowColor;
        public Color BackColor;
        public Color BorderColor;

        public string Text;
        public string AlternativeText;
        public float FontSizeMultiplier;

        public int Layer;
        public bool Bold;
        public bool Italic;

        public object Tag;

        public SkyDemonLabel(string text, Color color, int layer, float fontSizeMultiplier)
        {
            this.Text = text;
            this.ForeColor = color;
            this.Layer = layer;
            this.FontSizeMultiplier = fontSizeMultiplier;
        }

        public SkyDemonLabel(string text, Color color, int layer) : this(text, color, layer, 1f)
        {
        }

        /// <summary>
        /// Scales alpha only, for example 200 at opacity 0.5 becomes 100. The cast truncates, and
        /// an opacity outside 0..1 can give an alpha that Color.FromArgb rejects.
        /// </summary>
        public void MultiplyOpacity(float opacity)
        {
            BackColor = Color.FromArgb((int)(BackColor.A * opacity), BackColor.R, BackColor.G, BackColor.B);
            BorderColor = Color.FromArgb((int)(BorderColor.A * opacity), BorderColor.R, BorderColor.G, BorderColor.B);
            ForeColor = Color.FromArgb((int)(ForeColor.A * opacity), ForeColor.R, ForeColor.G, ForeColor.B);
            ShadowColor = Color.FromArgb((int)(ShadowColor.A * opacity), ShadowColor.R, ShadowColor.G, ShadowColor.B);
        }
    } // SkyDemonLabel
}
