using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// One row of a SimpleList. The list asks each row for its height at the list's width, then
	/// draws its background and content into the row's bounds, and hands it the mouse presses
	/// that land in it.
	/// </summary>
	internal abstract class SimpleListItem
	{
		/// <summary>
		/// The list showing this item; set by SimpleList.SetItems.
		/// </summary>
		protected internal SimpleList parent;

		private bool isEnabled = true;

		/// <summary>
		/// Width 0 leaves the width to the list.
		/// </summary>
		public abstract Size Measure(Graphics graphics, int availableWidth);

		public abstract void Draw(DrawingContext context, Rectangle bounds);

		/// <summary>
		/// Nothing by default: the list's own background shows through.
		/// </summary>
		public virtual void DrawBackground(Graphics graphics, Rectangle bounds)
		{
		}

		/// <summary>
		/// Returns true when the item used the press. The point is in the list's coordinates.
		/// </summary>
		protected internal virtual bool ProcessMouseDown(Point point)
		{
			return false;
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				if (value != isEnabled)
				{
					isEnabled = value;
					Redraw();
				}
			}
		}

		/// <summary>
		/// Asks the list to draw again; does nothing before the item is in a list.
		/// </summary>
		protected void Redraw()
		{
			if (parent != null)
				parent.Invalidate();
		}

		protected Font CreateNormalFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Medium, FontStyle.Regular);
		}

		protected Font CreateLargeFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.Large, FontStyle.Regular);
		}

		protected Font CreateExtraLargeFont()
		{
			return FontSizing.CreateReadingFont(SdFontSize.ExtraLarge, FontStyle.Bold);
		}

		/// <summary>
		/// Draws text in the foreground colour, greyed when the item is disabled.
		/// </summary>
		protected void DrawForegroundText(Graphics graphics, string text, Font font, Rectangle bounds, TextFormattingInformation format)
		{
			IndependentText.DrawText(graphics, text, font, bounds, format, IsEnabled ? SystemColors.WindowText : SystemColors.GrayText);
		}
	}
}
