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
				// The label's size, weight and slant pick the nearest of the six map font styles.
				Font = label.FontSizeMultiplier > 1 ? SkyDemonFontStyle.Large :
					label.FontSizeMultiplier <= SkyDemonLabel.Small ? (label.Italic ? SkyDemonFontStyle.SmallItalic : SkyDemonFontStyle.Small) :
					label.Bold ? SkyDemonFontStyle.MediumBold : label.Italic ? SkyDemonFontStyle.MediumItalic : SkyDemonFontStyle.Medium,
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
				// Text[0] is always the main text and the alternative follows it.
				mapLabel.Text = new[] { label.Text, label.AlternativeText };
            }

            return mapLabel;
        }
    }
}
