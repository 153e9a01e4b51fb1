/*
 * Holds one placed label as a value type: the requested label, its shown text, occupied screen
 * space, alignment, measured size, line mode and font size.
 */
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    struct PlacedMapLabel
    {
        public MapRequestedLabel Label;
        public string Text;
        /// <summary>
        /// MapSpaceOccupied is a class, so copies of this struct share one occupied-space object.
        /// </summary>
        public MapSpaceOccupied Space;
        public TextHAlign HAlign;
        public Size TextSize;
        public bool SingleLine;
        public float FontSize;

        public PlacedMapLabel(MapRequestedLabel label, string text, MapSpaceOccupied space, TextHAlign hAlign, Color color, Color shadowColor, Size textSize, bool singleLine, float fontSize)
        {
            this.Label = label;
            this.Text = text;
            this.Space = space;
            this.HAlign = hAlign;
            this.TextSize = textSize;
            this.SingleLine = singleLine;
            this.FontSize = fontSize;
        } // PlacedMapLabel
    }
}
