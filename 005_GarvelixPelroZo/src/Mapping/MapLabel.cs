using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Render-ready form of a label, with the main text and any alternatives in one array.
    /// </summary>
    struct MapLabel
    {
        public MapLabelAlignmentStrategy[] Alignment;
        public Color Color;
        public Color ShadowColor;
        public Color BackColor;
        public string[] Text;
        public SkyDemonFontStyle Font;
        public int Layer;
		public int Index;

		public static MapLabel FromSkyDemonLabel (SkyDemonLabel label)
		{
			MapLabel mapLabel = new MapLabel
			{
				Font = label.FontStyle,
                Color = label.ForeColor,
                ShadowColor = label.ShadowColor,
                Layer = label.Layer,
                BackColor = label.BackColor
			};

			// Most labels have no alternatives, so a single-element array is built without
			// copying.
			if (label.AlternativeText == null) // Optimisation for majority
            {
                mapLabel.Text = new[] { label.Text };
			}
			else
			{
				// Text[0] is always the main text and alternatives follow in their original order,
				// for example two alternatives give a three-element array.
				mapLabel.Text = new string[label.AlternativeText.Length + 1];
                mapLabel.Text[0] = label.Text;
                Array.Copy(label.AlternativeText, 0, mapLabel.Text, 1, label.AlternativeText.Length);
            }

            return mapLabel;
        }
    }
}
