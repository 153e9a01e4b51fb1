/*
 * Draws a toolbar background, square or with rounded corners, plus a centered title, and lays out
 * ToolBarButton children in left, right and center groups. When the buttons do not fit, OnLayout
 * moves the least important ones into overflow and brings in a more button. That button's action
 * sheet lists the overflowed buttons and clicks the one picked. OnLayout also records the free
 * space around the buttons in emptySpaces, which Draw uses to place the title, so a layout pass
 * has to run before the first draw of a titled bar.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;

namespace Garvelix.PelroZo.UI
{
	class ToolBar : ViewGroup
	{
		static int BUTTONSPACING;

		Color backgroundColor = SkyDemonColorTable.ToolbarColor;
		string title = string.Empty;
		bool padEdges = true;
		ToolBarButton moreButton;
		/// <summary>
		/// Gaps left free by the buttons, set by OnLayout and searched by GetEmptySpace for room to
		/// draw the title.
		/// </summary>
		Rectangle[] emptySpaces;
		/// <summary>
		/// Holds four corner radii rather than a rectangle: X, Y, Width and Height are passed in
		/// that order to CreateRoundedRectangle, and an empty value draws a plain rectangle.
		/// </summary>
		Rectangle cornerRadii;

		public ToolBar()
			: base(UserInterfaceHelpers.CurrentActivity)
		{
			SetWillNotDraw(false);

			// The more button is the first child and stays in the view tree; OnLayout gives it an
			// empty frame unless some button overflows.
			moreButton = new ToolBarButton() { Image = PelroZoGraphicResources.MoreIcon };
			moreButton.Click += OnMoreButtonClick;
			SetLayerType(LayerType.Hardware, null);
			AddView(moreButton);
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			// Just eat up all touches so that they don't pass through to the map!
			return true;
		}

		public Rectangle CornerRadii
		{
			get
			{
				return cornerRadii;
			}
			set
			{
				if (value != cornerRadii)
				{
					cornerRadii = value;
					Invalidate();
				}
			}
		}

		public bool PadEdges
		{
			get
			{
				return padEdges;
			}
			set
			{
				if (value != padEdges)
				{
					padEdges = value;
					// Padding changes the space available to buttons, so a new layout pass is
					// needed, not just a redraw.
					RequestLayout();
				}
			}
		}

		void OnMoreButtonClick(object sender, EventArgs e)
		{
			SimpleActionSheet sheet = new SimpleActionSheet(null);

			List<ToolBarButton> buttons = new List<ToolBarButton>();
			// Buttons are gathered in child order and added to the sheet in the same order, so the
			// sheet's button index selects the matching entry in buttons.
			for (int t = 0; t < ChildCount; t++)
			{
				ToolBarButton tb = GetChildAt(t) as ToolBarButton;
				if (tb != null && tb.Overflowed)
				{
					buttons.Add(tb);
					sheet.AddButton(tb.Text);
				}
			}

			sheet.ButtonClicked += (object sender2, ActionSheetButtonEventArgs ev) =>
			{
				Post(() => buttons[ev.ButtonIndex].PerformClick()); // Post because the ActionSheet has to dismiss first to avoid weirdness later when the button brings up another ActionSheet.
			};

			sheet.Show(this, moreButton);
		}

		public Color BackgroundColor
		{
			get
			{
				return backgroundColor;
			}
			set
			{
				if (value != backgroundColor)
				{
					backgroundColor = value;
					Invalidate();
				}
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				if (value != title)
				{
					title = value;
					Invalidate();
				}
			}
		}

		public override void Draw(Android.Graphics.Canvas canvas)
		{
			using (var dc = new DrawingContext(canvas))
			{
				Rectangle bounds = new Rectangle(0, 0, Width, Height);

				if (CornerRadii.IsEmpty)
				{
					dc.DrawRectangle(bounds, new SkyDemonSolidBrush(BackgroundColor));
				}
				else
				{
					using (var path = DrawingExtensions.CreateRoundedRectangle(bounds, CornerRadii.X, CornerRadii.Y, CornerRadii.Width, CornerRadii.Height))
					{
						dc.DrawPath(path, new SkyDemonSolidBrush(BackgroundColor));
					}
				}
				
				if (Title.Length > 0)
				{
					using (var f = FontSizing.CreateReadingFont(SdFontSize.Large, TypefaceStyle.Bold))
					{
						var size = IndependentText.MeasureText(Title, f, new SizeF(float.MaxValue, float.MaxValue));
						// Tries to centre the title on the whole bar; if that rectangle does not
						// fit inside a free gap, the title goes into the widest gap instead.
						var rect = GetEmptySpace(new Rectangle(Width / 2 - size.Width / 2, Height / 2 - size.Height / 2, size.Width, size.Height));

						IndependentText.DrawText(dc, Title, f, rect, TextHAlign.Center, TextVAlign.Middle);
					}
				}
			}

			// Runs after the background and title are painted so the child buttons are drawn on
			// top of them.
			base.Draw(canvas);
		}

		Rectangle GetEmptySpace(Rectangle ideal)
		{
			// An ideal rectangle that fits wholly inside any free gap is kept as it is.
			foreach (Rectangle r in emptySpaces)
			{
				if (r.Contains(ideal))
				{
					return ideal;
				}
			}

			// Otherwise the widest gap wins; on equal widths the first gap is kept, and
			// Rectangle.Empty is returned when no gap is wider than zero.
			Rectangle largest = Rectangle.Empty;
			foreach (Rectangle r in emptySpaces)
			{
				if (r.Width > largest.Width)
				{
					largest = r;
				}
			}

			return largest;
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			int widthRemaining = MeasureSpec.GetSize(widthMeasureSpec);

			if (PadEdges)
			{
				widthRemaining -= UIElementSize.StandardPadding * 2;
			}

			int width = 0;
			int height = 0;

			for (int t = 0; t < ChildCount; t++)
			{
				View child = GetChildAt(t);
				// Every child is measured, including the more button, so its MeasuredWidth is
				// ready when OnLayout decides on overflow; only the other buttons count toward the
				// bar's width and height.
				MeasureChild(child, widthMeasureSpec, heightMeasureSpec);

				if (child is ToolBarButton && child != moreButton)
				{
					width += child.MeasuredWidth;
					height = Math.Max(height, child.MeasuredHeight);
				}
			}

			if (PadEdges)
			{
				width += UIElementSize.StandardPadding * 2;
			}

			// A bar with no buttons and no title gets a height of zero.
			if (height > 0 || Title.Length > 0)
			{
				// Add some minimum height in any case so that we don't have a tiny invisible bar sitting at the top of the display.
				height = Math.Max(height, ScaledRendering.HitTestSize);
			}

			// Width is resolved against the parent's spec, while height is used as computed,
			// without consulting the height spec.
			SetMeasuredDimension(ResolveSize(width, widthMeasureSpec), height);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			Rectangle remainingSpace = new Rectangle(0, 0, r - l, b - t);
			// Negative inflation trims StandardPadding from each side when PadEdges is set.
			remainingSpace.Inflate(PadEdges ? -UIElementSize.StandardPadding : 0, 0);

			List<ToolBarButton> children = new List<ToolBarButton>(ChildCount);
			for (int i = 0; i < ChildCount; i++)
			{
				View child = GetChildAt(i);
				ToolBarButton tb = child as ToolBarButton;
				if (tb != null && tb != moreButton)
				{
					children.Add(tb);
				}
				else
				{
					// Non-button children and the more button get an empty frame here; the more
					// button is placed again later only if something overflows.
					child.Layout(System.Drawing.Rectangle.Empty);
				}
			}

			List<ToolBarButton> available = new List<ToolBarButton>(children);
			// Sorted by descending Importance, so the end of the list holds the least important
			// button, which overflows first.
			available.Sort((ToolBarButton s1, ToolBarButton s2) => s2.Importance.CompareTo(s1.Importance));

			int required = 0;
			foreach (ToolBarButton button in children)
			{
				if (button != moreButton)
				{
					required += button.MeasuredWidth + BUTTONSPACING;
				}
			}

			bool overflowed = false;
			// Example with spacing ignored: 300 px available and buttons of 120, 100 and 90 need
			// 310; the least important, say the 90, overflows, leaving 220, then the 40 px more
			// button is added for 260, which fits. The more button's width is counted only on the
			// first overflow.
			while (required > remainingSpace.Width && available.Count > 0)
			{
				ToolBarButton button = available[available.Count - 1];
				button.LayoutOverflowed();
				available.Remove(button);
				children.Remove(button);

				required -= button.MeasuredWidth + BUTTONSPACING;

				if (!overflowed)
				{
					overflowed = true;
					required += moreButton.MeasuredWidth + BUTTONSPACING;
					children.Add(moreButton);
				}
			}

			bool hasCenter = false;
			// Left buttons are packed inward from the left edge and right buttons inward from the
			// right, in child order, so the first right-aligned child ends up rightmost; each
			// placed button's width is taken off required.
			foreach (ToolBarButton button in children)
			{
				if (button.Alignment == ToolBarButtonAlignment.Left)
				{
					button.LayoutOnscreen(new System.Drawing.Rectangle(remainingSpace.X, remainingSpace.Y, button.MeasuredWidth, remainingSpace.Height));
					remainingSpace.X += button.MeasuredWidth + BUTTONSPACING;
					remainingSpace.Width -= button.MeasuredWidth + BUTTONSPACING;
					required -= button.MeasuredWidth + BUTTONSPACING;
				}
				else if (button.Alignment == ToolBarButtonAlignment.Right)
				{
					button.LayoutOnscreen(new System.Drawing.Rectangle(remainingSpace.Right - button.MeasuredWidth, remainingSpace.Y, button.MeasuredWidth, remainingSpace.Height));
					remainingSpace.Width -= button.MeasuredWidth + BUTTONSPACING;
					required -= button.MeasuredWidth + BUTTONSPACING;
				}
				else if (button.Alignment == ToolBarButtonAlignment.Center)
				{
					hasCenter = true;
				}
			}

			// After the side groups, required holds only the center buttons' widths plus one
			// spacing each, so one trailing spacing is dropped before centering. Example: free
			// space at X 50 with width 200 and 60 px of center buttons gives a block from 120 to
			// 180, leaving gaps 50 to 120 and 180 to 250 for the title.
			if (hasCenter)
			{
				Rectangle full = remainingSpace;
				required -= BUTTONSPACING;
				remainingSpace = new Rectangle(remainingSpace.X + remainingSpace.Width / 2 - required / 2, remainingSpace.Y, required, remainingSpace.Height);
				emptySpaces = new Rectangle[] { new Rectangle(full.X, full.Y, remainingSpace.X - full.X, full.Height),
					new Rectangle(remainingSpace.Right, full.Y, full.Right - remainingSpace.Right, full.Height) };

				foreach (ToolBarButton button in children)
				{
					if (button.Alignment == ToolBarButtonAlignment.Center)
					{
						button.LayoutOnscreen(new System.Drawing.Rectangle(remainingSpace.X, remainingSpace.Y, button.MeasuredWidth, remainingSpace.Height));
						remainingSpace.X += button.MeasuredWidth + BUTTONSPACING;
						remainingSpace.Width -= button.MeasuredWidth + BUTTONSPACING;
						required -= button.MeasuredWidth + BUTTONSPACING;
					}
				}
			}
			else
			{
				// Without center buttons, the whole space between the side groups is free for the
				// title.
				emptySpaces = new Rectangle[] { remainingSpace };
			}
		}

		public ToolBarButton GetButtonOrOverflow(ToolBarButton button)
		{
			// An overflowed button is reached through the more button, so that button is returned
			// in its place.
			if (!button.Overflowed)
			{
				return button;
			}
			else
			{
				return moreButton;
			}
		}

		/// <summary>
		/// Returns the overflowed buttons that have the given alignment, in child order.
		/// </summary>
		public List<ToolBarButton> GetOverflowedButtons(ToolBarButtonAlignment alignment)
		{
			List<ToolBarButton> toReturn = new List<ToolBarButton>();
			for (int t = 0; t < ChildCount; t++)
			{
				ToolBarButton tb = GetChildAt(t) as ToolBarButton;
				if (tb != null && tb.Alignment == alignment && tb.Overflowed)
				{
					toReturn.Add(tb);

				}
			}
			return toReturn;
		}

		public void AddButton(ToolBarButton button)
		{
			AddView(button);
		}

		public void RemoveButton(ToolBarButton button)
		{
			RemoveView(button);
		}

		/// <summary>
		/// The index is a child index, and child order decides placement within each alignment
		/// group and the order of entries in the overflow sheet.
		/// </summary>
		public void InsertButton(int index, ToolBarButton button)
		{
			AddView(button, index);
		}
	}
}
