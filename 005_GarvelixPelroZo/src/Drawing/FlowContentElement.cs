using System.Drawing;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Represents a simple content element that can be flowed by StackFlow etc.
	/// </summary>
	abstract class FlowContentElement : FlowElementBase
	{
		/// <summary>
		/// All content fonts derive from the base font; callers dispose the returned font.
		/// </summary>
		protected Font CreateFont(Font baseFont, bool bold, float sizeMultiplier)
		{
			return FontSizing.CreateFontVariant(baseFont, bold, false, sizeMultiplier);
		}

		public abstract Size Measure(DrawingContext context, Font baseFont, int availableWidth);
		public abstract void Draw(DrawingContext context, Font baseFont, Rectangle bounds);
	}
}
