using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System;
using System.Drawing;

namespace Garvelix.PelroZo.UI
{
	internal class MultiItemSelector : BasicView
	{
		MultiItem[] options;
		readonly MultiSelectorBehavior behavior;
		Rectangle[] optionBounds;
		/// <summary>
		/// Defaults to 10 mm in device pixels. Measure returns this as the preferred height.
		/// </summary>
		int desiredHeight = (int)ScaledRendering.MM(10);
		float fontSizeMultiplier = 1;

		#region Constructor
		/// <summary>
		/// Create a new instance of <see cref="MultiItemSelector"/>
		/// </summary>
		/// <param name="options"></param>
		/// <param name="behavior"></param>
		public MultiItemSelector(MultiItem[] options, MultiSelectorBehavior behavior)
		{
			this.options = options;
			// Kept the same length as options so the index of a hit rectangle is also the index of
			// its option.
			optionBounds = new Rectangle[options.Length];

			this.behavior = behavior;
			// Each item needs its parent so that changing Selected on the item directly still
			// repaints this selector.
			foreach (MultiItem option in options)
				option.parent = this;

			SetBackgroundColor(ColorUtility.FromArgb(243, 243, 243));
			// In single-choice mode the first option starts selected, so options must contain at
			// least one item. In multiple-choice mode nothing starts selected.
			if (behavior == MultiSelectorBehavior.SelectOne)
				SelectedItem = options[0];
		}
		#endregion
		#region Event Handling
		/// <summary>
		/// Raised when an item is selected
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// Raised when an item is selected
		/// </summary>
		public event EventHandler<MultiItemSelectorEventArgs> ItemSelected;

		/// <summary>
		/// Called when an item is selected
		/// </summary>
		protected virtual void OnItemSelected(MultiItemSelectorEventArgs e)
		{
			if (ItemSelected != null)
				ItemSelected(this, e);
		}
		#endregion
		#region Properties
		/// <summary>
		/// The options available
		/// </summary>
		public MultiItem[] Items { get { return options; } }

		/// <summary>
		/// The desired height of this control
		/// </summary>
		public int DesiredHeight { get { return desiredHeight; } set { desiredHeight = value; } }

		/// <summary>
		/// A multiplier to apply to the font size
		/// </summary>
		public float FontSizeMultiplier { get { return fontSizeMultiplier; } set { fontSizeMultiplier = value; } }
		#endregion
		#region Utility

		/// <summary>
		/// Convert a set of strings to a set of <see cref="MultiItem"/>
		/// </summary>
		/// <param name="options"></param>
		/// <returns></returns>
		static MultiItem[] ConvertStringsToOptions(string[] options)
		{
			MultiItem[] result = new MultiItem[options.Length];
			for (int i = 0; i < options.Length; i++)
				result[i] = new MultiItem(options[i]);
			return result;
		}

		/// <summary>
		/// Called when the selection is changed
		/// </summary>
		protected virtual void OnSelectionChanged(EventArgs e)
		{
			if (SelectionChanged != null)
				SelectionChanged(this, e);
		}
		#endregion
		#region Base Class Overrides
		/// <summary>
		/// Draw the control
		/// </summary>
		protected override void Draw(DrawingContext context)
		{
			Rectangle bounds = Bounds;

			float borderSize = ScaledRendering.MM(0.25f);

			// We work out item widths from the right, making them one item wider than is strictly
			// accurate, and bunch them together at the left. This avoids rounding issues.
			int remainingWidth = bounds.Width;
			int left = 0;
			for (int i = 0; i < options.Length; i++)
			{
				// Counts down from options.Length to 1, the number of segments still to be placed
				// including this one. It is never zero, so the division is always defined.
				int itemIndex = options.Length - i;
				// Each segment takes an equal share of whatever width is left, so the last segment
				// absorbs the rounding remainder and the segments always fill the bounds exactly.
				// For example, a width of 100 split three ways gives 33, 33 (67 / 2) and 34.
				int width = remainingWidth / itemIndex;
				Rectangle r = new Rectangle(left, bounds.Y, width, bounds.Height);
				DrawSegment(context, r, i, borderSize);
				// Hit-testing in OptionFromPoint uses these rectangles, so taps only resolve after
				// the first Draw. Until then every rectangle is empty and nothing is hit.
				optionBounds[i] = r;
				left += width;
				remainingWidth -= width;
			}
		}

		void DrawSegment(DrawingContext context, Rectangle bounds, int i, float borderSize)
		{
			// The selected highlight is drawn first so the border lines and foreground are painted
			// over it.
			bool selected = options[i].Selected;
			if (selected)
			{
				SkyDemonSolidBrush brush = new SkyDemonSolidBrush(ColorUtility.FromArgb(160, 21, 115, 216));
				context.DrawRectangle((RectangleF)bounds, brush);
			}

			// Select fore colour
			Color foreColor = selected ? ColorUtility.White : ColorUtility.Black;

			// Set up border pen
			SkyDemonPen borderPen = new SkyDemonPen(Color.FromArgb(200, 199, 204), borderSize);

			// Draw separator on right
			if (i < options.Length - 1)
			{
				// The separator runs over only the middle 40% of the segment's height, from 30% to
				// 70%, rather than the full height.
				int good1 = (int)(bounds.Y + bounds.Height * 0.3);
				int good2 = (int)(bounds.Y + bounds.Height * 0.7);
				context.DrawLine(borderPen, new PointF(bounds.Right, good1), new PointF(bounds.Right, good2));
			}
			// Draw bottom
			context.DrawLine(borderPen, new PointF(bounds.X, bounds.Bottom), new PointF(bounds.Right, bounds.Bottom));

			// Draw text
			DrawSegmentForeground(context, bounds, i, foreColor);
		}

		/// <summary>
		/// Draw the foreground of a segment
		/// </summary>
		protected virtual void DrawSegmentForeground(DrawingContext context, Rectangle bounds, int i, Color foreColor)
		{
			if (options[i].Text != null)
			{
				using (Font font = CreateFont())
				{
					// When an image or preview is also shown, the text goes in a strip along the
					// bottom. The remaining bounds are shrunk so the picture sits above it.
					if (options[i].Image != null || options[i].DrawPreviewDelegate != null)
					{
						// Measure text height
						Size textSize = context.MeasureText("AaBbCc", font);
						textSize.Height = (int)(textSize.Height * 1.1);
						Rectangle r = new Rectangle(bounds.X, bounds.Bottom - textSize.Height, bounds.Width, textSize.Height);
						context.DrawText(options[i].Text, font, r, TextHAlign.Center, TextVAlign.Middle, false, foreColor, ColorUtility.Transparent);
						// Only the local copy of bounds shrinks. The rectangle stored in
						// optionBounds still covers the whole segment.
						bounds.Height -= textSize.Height;
					}
					else
						context.DrawText(options[i].Text, font, bounds, TextHAlign.Center, TextVAlign.Middle, false, foreColor, ColorUtility.Transparent);
				}
			}

			// Draw image or preview
			if (options[i].Image != null || options[i].DrawPreviewDelegate != null)
			{
				// Pad bounds
				int padding = (int)(Math.Min(bounds.Width, bounds.Height) * 0.9);
				Rectangle dest = new Rectangle(bounds.X + bounds.Width / 2 - padding / 2, bounds.Y + bounds.Height / 2 - padding / 2, padding, padding);

				// Draw
				if (options[i].Image != null)
					context.DrawImage(options[i].Image, dest);
				else if (options[i].DrawPreviewDelegate != null)
					options[i].DrawPreviewDelegate(context, dest);
			}
		}

		/// <summary>
		/// Create the font to use to render the text
		/// </summary>
		protected virtual Font CreateFont()
		{
			using Font retVal = FontSizing.CreateReadingFont(SdFontSize.Medium);
			return FontSizing.CreateFontVariant(retVal, false, false, FontSizeMultiplier);
		}

		/// <summary>
		/// Find the option under a point
		/// </summary>
		public MultiItem OptionFromPoint(PointF point)
		{
			for (int i = 0; i < optionBounds.Length; i++)
				if (optionBounds[i].Contains(Point.Round(point)))
					return options[i];
			return null;
		}

		/// <summary>
		/// Called when the user taps
		/// </summary>
		protected override void OnTap(PointF point)
		{
			MultiItem option = OptionFromPoint(point);
			if (option == null)
				return;
			// In multiple-choice mode a tap toggles the item and raises ItemSelected, then
			// SelectionChanged. Single-choice mode goes through SelectedItem, which raises only
			// SelectionChanged, and only if something actually changed.
			if (behavior == MultiSelectorBehavior.SelectMany)
			{
				option.Selected = !option.Selected;
				OnItemSelected(new MultiItemSelectorEventArgs(option));
				OnSelectionChanged(EventArgs.Empty);
			}
			else
				SelectedItem = option;
			Invalidate();
		}

		/// <summary>
		/// Get the selected item
		/// </summary>
		public MultiItem SelectedItem
		{
			get
			{
				// In multiple-choice mode this getter always returns null, even when items are
				// selected.
				if (behavior == MultiSelectorBehavior.SelectOne)
					foreach (MultiItem option in options)
						if (option.Selected)
							return option;
				return null;
			}
			set
			{
				// Assigning null, or an item not in options, deselects every option.
				bool changed = false;
				foreach (MultiItem option in options)
				{
					// This compares by reference, so only the exact instance held in options is
					// selected.
					bool shouldSelect = value == option;
					if (option.Selected != shouldSelect)
					{
						option.Selected = shouldSelect;
						changed = true;
					}
				}
				if (changed)
				{
					Invalidate();
					OnSelectionChanged(EventArgs.Empty);
				}
			}
		}
		#endregion
		
		#region Measurement

		/// <summary>
		/// Measure the control
		/// </summary>
		public override SizeF Measure(int availableWidth, int availableHeight)
		{
			float width = availableWidth;
			float height = DesiredHeight;
			// An available height of zero means no constraint, so the desired height is used
			// unchanged.
			if (availableHeight != 0)
				height = Math.Min(height, availableHeight);
			return new SizeF(width, height);
		}
		#endregion
	}
	#region MultiItemSelectorEventArgs

	/// <summary>
	/// EventArgs with a <see cref="MultiItem"/>
	/// </summary>
	internal class MultiItemSelectorEventArgs : EventArgs
	{
		/// <summary>
		/// Create a new instance of <see cref="MultiItemSelectorEventArgs"/>
		/// </summary>
		/// <param name="item"></param>
		public MultiItemSelectorEventArgs(MultiItem item)
		{
			Item = item;
		}

		/// <summary>
		/// The option
		/// </summary>
		public MultiItem Item { get; set; }
	}
	#endregion
	#region MultiItem Options

	/// <summary>
	/// Base class for an option
	/// </summary>
	internal class MultiItem
	{
		#region Members
		internal MultiItemSelector parent;
		#endregion
		#region Constructor
		/// <summary>
		/// Create a new instance of <see cref="MultiItem"/>
		/// </summary>
		public MultiItem(string text)
		{
			Text = text;
		}

		/// <summary>
		/// Create a new instance of <see cref="MultiItem"/>
		/// </summary>
		public MultiItem(Android.Graphics.Bitmap image)
		{
			Image = image;
		}

		/// <summary>
		/// Create a new instance of <see cref="MultiItem"/>
		/// </summary>
		public MultiItem(Android.Graphics.Bitmap image, string text)
		{
			Image = image;
			Text = text;
		}

		/// <summary>
		/// Create a new instance of <see cref="MultiItem"/>
		/// </summary>
		public MultiItem(DrawPreviewDelegate drawPreviewDelegate, string text)
		{
			DrawPreviewDelegate = drawPreviewDelegate;
			Text = text;
		}
		#endregion
		#region Properties
		/// <summary>
		/// The text in the option
		/// </summary>
		public string Text;

		/// <summary>
		/// The image in the option
		/// </summary>
		public Android.Graphics.Bitmap Image;

		/// <summary>
		/// The draw preview delegate in the option
		/// </summary>
		public DrawPreviewDelegate DrawPreviewDelegate;

		/// <summary>
		/// User tag relating to this item
		/// </summary>
		public object Tag;

		bool selected;

		/// <summary>
		/// Whether the option is selected
		/// </summary>
		public bool Selected
		{
			get
			{
				return selected;
			}
			set
			{
				// Only a real change repaints the parent, so setting the same value repeatedly
				// causes no redraws.
				if (value != selected)
				{
					selected = value;
					Invalidate();
				}
			}
		}
		#endregion
		#region Implementation
		void Invalidate()
		{
			if (parent != null)
				parent.Invalidate();
		}
		#endregion
	}
	#endregion
}
