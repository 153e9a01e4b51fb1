/*
 * TableCell is a custom Android row view that holds one or two text labels, an optional image, an
 * accessory (either a child view or a glyph drawn by the cell) and an optional overlay. OnMeasure
 * takes space from the padded width in a fixed order: image, then accessory, then the labels as
 * the layout requires. OnLayout repeats that same order so each child lands in the space it was
 * measured for. Touch handling highlights the row and raises Clicked when the finger is released
 * inside the cell. When AllowDelete is on, holding the row for 600 ms opens a shared delete popup
 * whose button raises DeleteClicked. Draw adds an error tint, borders chosen by CategoryPosition,
 * and the accessory glyph over the children.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using System;
using System.Drawing;
using Color = Android.Graphics.Color;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using Size = System.Drawing.Size;

namespace Garvelix.PelroZo.UI
{
	internal class TableCell : ViewGroup
	{
		/// <summary>
		/// Horizontal inset applied to both sides of the content area in Draw, OnMeasure and
		/// OnLayout.
		/// </summary>
		private static readonly int HPADDING = UIElementSize.StandardPadding * 2;
		/// <summary>
		/// Vertical inset at the top and bottom; OnMeasure counts it twice in the height.
		/// </summary>
		private static readonly int VPADDING = (int)ScaledRendering.MM(1.2f);
		/// <summary>
		/// Gap between neighbouring children; a drawn accessory glyph reserves only half of it.
		/// </summary>
		private static readonly int NVPADDING = UIElementSize.StandardPadding * 3;
		/// <summary>
		/// Side of the square the accessory glyph is drawn in; measure and layout reserve this
		/// width only when no AccessoryView is set.
		/// </summary>
		private static readonly int ACCESSORYSIZE = (int)ScaledRendering.MM(2.5f);

		internal static readonly Typeface typeface;
		/// <summary>
		/// Static, so one popup is shared by every cell; ShowDelete dismisses any open popup before
		/// opening its own, so at most one is visible.
		/// </summary>
		private static PopupWindow deletePopup;

		public static readonly Color DefaultBackgroundColor = Color.Argb(255, 247, 247, 247);
		public static readonly Color TouchDownBackgroundColor = Color.Argb(255, 100, 149, 237);

		private TextView text1View;
		private TextView text2View;
		private ImageView imageView;
		private View accessoryView;
		private View overlayView;
		private TableCellAccessory accessory;
		private TableCellLayout layout;
		/// <summary>
		/// Resting colour, restored when a touch ends; the touch colour never overwrites this
		/// field.
		/// </summary>
		private Color backgroundColor = DefaultBackgroundColor;
		private bool isClickable;
		private bool isTouchDown;
		private bool expandAccessoryView;
		private bool hasError;
		/// <summary>
		/// Non-null exactly while AllowDelete is true.
		/// </summary>
		private IndependentTimer deleteTimer;
		private TableCellCategoryPosition categoryPosition;
		private bool hideBorders;

		static TableCell()
		{
			typeface = Typeface.Create("Droid Sans", TypefaceStyle.Normal);
		}

		public event EventHandler Clicked;

		public TableCell(Context context, TableCellLayout layout) : base(context)
		{
			this.layout = layout;

			SetBackgroundColor(backgroundColor);
			// ViewGroup skips its own drawing by default; without this the Draw override would not
			// run and no borders or glyphs would appear.
			SetWillNotDraw(false);

			text1View = new TextView(context);
			AddView(text1View);

			// Only Subtitle, Value1 and Value2 get a second label; in Default text2View stays
			// null, so later code uses it only for those layouts or after a null check.
			if ((layout == TableCellLayout.Subtitle) || (layout == TableCellLayout.Value1) || (layout == TableCellLayout.Value2))
			{
				text2View = new TextView(context);
				AddView(text2View);
			}

			switch (layout)
			{
				case TableCellLayout.Default:
					text1View.Typeface = typeface;
					text1View.SetTextSize(ComplexUnitType.Sp, 16);
					SetLabelTextColor();
					break;

				case TableCellLayout.Subtitle:
					text1View.Typeface = typeface;
					text1View.SetTextSize(ComplexUnitType.Sp, 16);
					text1View.SetTextColor(Color.Black);

					text2View.Typeface = typeface;
					text2View.SetTextSize(ComplexUnitType.Sp, 12);
					text2View.SetTextColor(Color.Argb(255, 32, 32, 32));
					break;

				// Value2 puts a right-aligned label in a narrow left column (30% in OnMeasure) and
				// lets the second label fill the rest.
				case TableCellLayout.Value2:
					text1View.Gravity = GravityFlags.Right;
					text1View.Typeface = typeface;
					text1View.SetTextSize(ComplexUnitType.Sp, 15);
					text1View.SetTextColor(Color.Argb(255, 0, 122, 255));

					text2View.Typeface = typeface;
					text2View.SetTextSize(ComplexUnitType.Sp, 15);
					text2View.SetTextColor(Color.Black);
					break;

				// Value1 keeps the label at the left and right-aligns a grey value text.
				case TableCellLayout.Value1:
					text1View.Typeface = typeface;
					text1View.SetTextSize(ComplexUnitType.Sp, 16);
					text1View.SetTextColor(Color.Black);

					text2View.Gravity = GravityFlags.Right;
					text2View.Typeface = typeface;
					text2View.SetTextSize(ComplexUnitType.Sp, 16);
					text2View.SetTextColor(Color.Argb(255, 142, 142, 147));
					break;
			}
		}

		/// <summary>
		/// Hiding borders suppresses only the top and bottom lines; Draw paints the side lines
		/// regardless.
		/// </summary>
		public bool HideBorders
		{
			get { return hideBorders; }
			set
			{
				if (value != hideBorders)
				{
					hideBorders = value;
					this.Invalidate();
				}
			}
		}

		private void SetLabelTextColor()
		{
			text1View.SetTextColor(Color.Black);
		}

		public Color BackgroundColor
		{
			get { return backgroundColor; }
			// While a touch is down the highlight stays; the new colour appears when the
			// IsTouchDown setter restores backgroundColor on release.
			set
			{
				if (value != backgroundColor)
				{
					backgroundColor = value;
					if (!IsTouchDown)
						SetBackgroundColor(backgroundColor);
				}
			}
		}

		internal TableCellCategoryPosition CategoryPosition
		{
			get { return categoryPosition; }
			set
			{
				if (value != categoryPosition)
				{
					categoryPosition = value;
					this.Invalidate();
				}
			}
		}

		public override void Draw(Canvas canvas)
		{
			// The background and children are drawn first, so the tint, borders and glyph are
			// painted over them.
			base.Draw(canvas);

			using (DrawingContext dc = new DrawingContext(canvas))
			{
				Rectangle bounds = new Rectangle(0, 0, Width, Height);

				if (HasError)
				{
					dc.DrawRectangle(bounds,
						new SkyDemonSolidBrush(ColorUtility.FromArgb(50, ColorUtility.Red)), null);
				}

				// A middle cell (no flags) gets a white top line and a grey line at Bottom - 0.5.
				// A StartsCategory cell gets a grey top line instead. An EndsCategory cell gets a
				// grey line at Height - 1 instead of the half-pixel one. Both side lines are
				// always grey.
				SkyDemonPen pen = new SkyDemonPen(ColorUtility.FromArgb(188, 186, 193));

				// bottom
				if (((CategoryPosition & TableCellCategoryPosition.EndsCategory) != TableCellCategoryPosition.EndsCategory) && !HideBorders)
				{
					dc.DrawLine(
									pen,
									new PointF(bounds.X, bounds.Bottom - 0.5f),
									new PointF(bounds.Right, bounds.Bottom - 0.5f));
				}
				// top
				if (((CategoryPosition & TableCellCategoryPosition.StartsCategory) != TableCellCategoryPosition.StartsCategory) && !HideBorders)
				{
					SkyDemonPen whitePen = new SkyDemonPen(ColorUtility.White);
					dc.DrawLine(
									whitePen,
									new PointF(bounds.X, bounds.Y),
									new PointF(bounds.Right, bounds.Y));
				}
				if (((CategoryPosition & TableCellCategoryPosition.StartsCategory) == TableCellCategoryPosition.StartsCategory) && !HideBorders)
				{
					dc.DrawLine(
									pen,
									new PointF(0, 0),
									new PointF(Width, 0));
				}
				dc.DrawLine(
									pen,
									new PointF(0, 0),
									new PointF(0, Height));
				dc.DrawLine(
								pen,
								new PointF(Width - 1, 0),
								new PointF(Width - 1, Height));
				if (((CategoryPosition & TableCellCategoryPosition.EndsCategory) == TableCellCategoryPosition.EndsCategory) && !HideBorders)
				{
					dc.DrawLine(
									pen,
									new PointF(0, Height - 1),
									new PointF(Width, Height - 1));
				}

				// Shrinks to the content area so the glyph sits inside the padding, matching the
				// space OnMeasure and OnLayout keep free.
				bounds.Inflate(-HPADDING, -VPADDING);

				if (Accessory != TableCellAccessory.None)
				{
					// The glyph square is right-aligned in the content area and centred
					// vertically: its top is the content midpoint minus half of ACCESSORYSIZE.
					Rectangle r = new Rectangle(bounds.Right - ACCESSORYSIZE, bounds.Y + bounds.Height / 2 - ACCESSORYSIZE / 2, ACCESSORYSIZE, ACCESSORYSIZE);

					switch (Accessory)
					{
						case TableCellAccessory.RightArrow:
							// not scaling to language direction, but technically it should
							SkyDemonPen arrowPen = new SkyDemonPen(ColorUtility.FromArgb(187, 187, 193), ScaledRendering.MM(0.5f));

							// Chevron from 30% of the width at the top, out to 80% at mid-height,
							// and back to 30% at the bottom.
							dc.DrawLines(arrowPen,
									new PointF(r.X + (int)(r.Width * 0.3), r.Y),
									new PointF(r.X + (int)(r.Width * 0.8), r.Y + r.Height / 2),
									new PointF(r.X + (int)(r.Width * 0.3), r.Bottom));
							break;
						case TableCellAccessory.Checkmark:
							SkyDemonPen checkPen = new SkyDemonPen(ColorUtility.DarkBlue, ScaledRendering.MM(0.5f));

							// Tick from the left edge at 60% height, down to 40% width at the
							// bottom, then up to the top-right corner.
							dc.DrawLines(checkPen,
								new PointF(r.X, r.Y + (int)(r.Height * 0.6)),
								new PointF(r.X + (int)(r.Width * 0.4), r.Bottom),
								new PointF(r.Right, r.Y));
							break;
						case TableCellAccessory.Checkbox:
							SkyDemonPen boxPen = new SkyDemonPen(ColorUtility.DarkBlue, ScaledRendering.MM(0.3f));
							// The box is outlined with a thinner pen than the tick, and the tick
							// inside it is inset by a fifth of the box on every side.
							dc.DrawRectangle(r, null, boxPen);

							// The same tick as Checkmark, inside the box.
							Rectangle t = Rectangle.Inflate(r, -r.Width / 5, -r.Height / 5);
							dc.DrawLines(new SkyDemonPen(ColorUtility.DarkBlue, ScaledRendering.MM(0.5f)),
								new PointF(t.X, t.Y + (int)(t.Height * 0.6)),
								new PointF(t.X + (int)(t.Width * 0.4), t.Bottom),
								new PointF(t.Right, t.Y));
							break;
						case TableCellAccessory.CurrentPosition:
							// A dot half the accessory size, centred in it.
							using (SkyDemonSolidBrush dotBrush = new SkyDemonSolidBrush(ColorUtility.DarkBlue))
								dc.DrawEllipse(Rectangle.Inflate(r, -r.Width / 4, -r.Height / 4), dotBrush);
							break;
					}
				}

			}
		}

		protected virtual void OnClicked(EventArgs e)
		{
			if (Clicked != null)
				Clicked(this, e);
		}
		protected virtual void OnDeleteClicked(EventArgs e)
		{
			if (DeleteClicked != null)
				DeleteClicked(this, e);
		}

		public event EventHandler DeleteClicked;

		/// <summary>
		/// Turning this on creates a 600 ms timer and turning it off disposes it. The IsTouchDown
		/// setter enables the timer only while a finger is down, so the popup appears only after a
		/// 600 ms hold.
		/// </summary>
		public bool AllowDelete
		{
			get
			{
				return deleteTimer != null;
			}
			set
			{
				if (value != AllowDelete)
				{
					if (value)
					{
						deleteTimer = new IndependentTimer(new TimeSpan(0, 0, 0, 0, 600));
						deleteTimer.Tick += new EventHandler(OnDeleteTimerTick);
					}
					else
					{
						deleteTimer.Dispose();
						deleteTimer = null;
					}
				}
			}
		}

		/// <summary>
		/// Stopped so it fires once per hold. Touch state is cleared before the popup opens, so the
		/// later Up sees IsTouchDown false and does not also raise Clicked.
		/// </summary>
		private void OnDeleteTimerTick(object sender, EventArgs e)
		{
			deleteTimer.Stop();
			IsTouchDown = false;
			ShowDelete();
		}

		private void HideDelete()
		{
			if (deletePopup != null)
			{
				deletePopup.Dismiss();
				deletePopup = null;
			}
		}

		/// <summary>
		/// The button is 15 mm wide and as tall as the cell. ShowAsDropDown anchors at the cell's
		/// bottom-left, so the x offset Width - buttonWidth right-aligns it. y is Height/2 -
		/// Height/2 = 0, and the y offset of -Height lifts it to cover the row exactly.
		/// </summary>
		private void ShowDelete()
		{
			HideDelete();

			// show button

			Size buttonSize = new Size((int)ScaledRendering.MM(15), Height);

			SkdColorButton deleteBtn = SkdColorButton.CreateRedButton(LanguageStrings.ButtonDelete);
			deleteBtn.MinimumSize = buttonSize;
			deleteBtn.Click += (o, e) => NotifyDelete();

			deletePopup = new PopupWindow(deleteBtn, buttonSize.Width, buttonSize.Height, true);
			deletePopup.OutsideTouchable = true;
			deletePopup.Touchable = true;

			int y = Height / 2 - buttonSize.Height / 2;

			deletePopup.ShowAsDropDown(this, Width - buttonSize.Width, y - Height);

			var animSet = new Android.Views.Animations.AnimationSet(true)
			{
				Duration = 100,  // ms
				Interpolator = new Android.Views.Animations.DecelerateInterpolator()
			};

			// Starts one button width to the right of its final place and slides in over 100 ms.
			var trans = new Android.Views.Animations.TranslateAnimation(Android.Views.Animations.Dimension.RelativeToSelf, 1,
									Android.Views.Animations.Dimension.RelativeToSelf, 0,
									Android.Views.Animations.Dimension.RelativeToSelf, 0,
									Android.Views.Animations.Dimension.RelativeToSelf, 0);
			animSet.AddAnimation(trans);

			deleteBtn.StartAnimation(animSet);
		}

		/// <summary>
		/// The popup is closed before DeleteClicked handlers run, so it is already gone when they
		/// act on the cell.
		/// </summary>
		private void NotifyDelete()
		{
			HideDelete();
			OnDeleteClicked(EventArgs.Empty);
		}

		public bool HasError
		{
			get
			{
				return hasError;
			}
			set
			{
				if (value != hasError)
				{
					hasError = value;
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Changing this swaps between the touch and resting colours and switches the delete timer
		/// on or off with it; releasing before 600 ms switches it off before it fires.
		/// </summary>
		private bool IsTouchDown
		{
			get
			{
				return isTouchDown;
			}
			set
			{
				if (value != isTouchDown)
				{
					isTouchDown = value;
					if (value)
						SetBackgroundColor(TouchDownBackgroundColor);
					else
						SetBackgroundColor(backgroundColor);

					if (deleteTimer != null)
					{
						if (isTouchDown)
							deleteTimer.IsEnabled = true;
						else
							deleteTimer.IsEnabled = false;
					}
				}
			}
		}

		/// <summary>
		/// A clickable cell consumes Down so it receives the matching Up or Cancel. Clicked fires
		/// only on an Up inside the cell while still touched down. Cancel, or a hold that already
		/// opened the popup, only clears the state. A non-clickable cell defers to the base view.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			if (IsClickable)
			{
				if (e.Action == MotionEventActions.Down)
				{
					IsTouchDown = true;
					return true;
				}
				else if ((e.Action == MotionEventActions.Up) || (e.Action == MotionEventActions.Cancel))
				{
					if (IsTouchDown)
					{
						IsTouchDown = false;

						if (e.Action == MotionEventActions.Up)
						{
							Rectangle hitBounds = new Rectangle(0, 0, Width, Height);

							if (hitBounds.Contains(new Point((int)e.GetX(), (int)e.GetY())))
							{
								// A failing click sound is ignored so the click is still raised.
								try
								{
									PlaySoundEffect(SoundEffects.Click);
								}
								catch
								{
									// ignore
								}
								OnClicked(EventArgs.Empty);
							}
						}
					}
					return true;
				}
			}

			return base.OnTouchEvent(e);
		}

		public bool IsClickable
		{
			get
			{
				return isClickable;
			}
			set
			{
				if (value != isClickable)
				{
					isClickable = value;
					SetLabelTextColor();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// The measured width is always the full spec size; only the height depends on content.
		/// Example with padding 20, gap 30 and glyph 25 on a 600-wide cell: 560 after padding, 490
		/// after a 40-wide image, and 450 after the glyph (25 plus half the gap).
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int maxWidth = MeasureSpec.GetSize(widthMeasureSpec);
			int textWidth = maxWidth;

			if (OverlayView != null)
				MeasureChild(OverlayView, widthMeasureSpec, heightMeasureSpec);

			textWidth -= HPADDING * 2;

			if (imageView != null)
			{
				// image view may have to shrink (measurespec atmost = shrink)
				MeasureChild(imageView, MeasureSpec.MakeMeasureSpec(textWidth, MeasureSpecMode.AtMost), heightMeasureSpec);
				textWidth -= imageView.MeasuredWidth + NVPADDING;
			}

			if (accessoryView != null)
			{
				MeasureChild(accessoryView, MeasureSpec.MakeMeasureSpec(textWidth, MeasureSpecMode.AtMost), heightMeasureSpec);
				textWidth -= accessoryView.MeasuredWidth + NVPADDING;
			}
			else if (Accessory != TableCellAccessory.None)
			{
				textWidth -= ACCESSORYSIZE + NVPADDING / 2;
			}

			switch (layout)
			{
				case TableCellLayout.Value1:
					// The value text is measured first and may take up to 75% of the text width;
					// the label gets what is left minus a gap. Example: 400 gives the value up to
					// 300; if it measures 120 with a gap of 30, the label gets up to 250.
					MeasureChild(text2View, MeasureSpec.MakeMeasureSpec((int)(textWidth * 0.75), MeasureSpecMode.AtMost), heightMeasureSpec);

					textWidth -= text2View.MeasuredWidth + NVPADDING;

					MeasureChild(text1View, MeasureSpec.MakeMeasureSpec(textWidth, MeasureSpecMode.AtMost), heightMeasureSpec);
					break;

				case TableCellLayout.Value2:
					// Fixed 30/70 split: 400 gives the label column 120, less a gap, and the
					// second label 280.
					int text1Width = (int)(textWidth * 0.30);
					int text2Width = textWidth - text1Width;

					MeasureChild(text1View, MeasureSpec.MakeMeasureSpec(text1Width - NVPADDING, MeasureSpecMode.AtMost), heightMeasureSpec);
					MeasureChild(text2View, MeasureSpec.MakeMeasureSpec(text2Width, MeasureSpecMode.AtMost), heightMeasureSpec);
					break;

				default:
					MeasureChild(text1View, MeasureSpec.MakeMeasureSpec(textWidth, MeasureSpecMode.AtMost), heightMeasureSpec);
					if (text2View != null)
						MeasureChild(text2View, MeasureSpec.MakeMeasureSpec(textWidth, MeasureSpecMode.AtMost), heightMeasureSpec);
					break;
			}

			// Height is both paddings plus the label height for the layout; Subtitle counts its
			// second line only when it has text. The result is then raised to the accessory and
			// overlay heights and to a minimum of 7 mm on phones or 8 mm elsewhere.
			int maxHeight = VPADDING * 2;

			switch (layout)
			{
				case TableCellLayout.Default:
					maxHeight += text1View.MeasuredHeight;
					break;

				case TableCellLayout.Subtitle:
					maxHeight += text1View.MeasuredHeight;
					if (text2View.Text.Length > 0)
						maxHeight += text2View.MeasuredHeight;
					break;

				case TableCellLayout.Value1:
				case TableCellLayout.Value2:
					maxHeight += Math.Max(text1View.MeasuredHeight, text2View.MeasuredHeight);
					break;
			}

			if (accessoryView != null)
				maxHeight = Math.Max(maxHeight, (int)accessoryView.MeasuredHeight);

			if (overlayView != null)
				maxHeight = Math.Max(maxHeight, overlayView.MeasuredHeight);

			// min height (larger on phones)
			maxHeight = Math.Max(maxHeight, ScaledRendering.IsPhone ? (int)ScaledRendering.MM(7) : (int)ScaledRendering.MM(8));

			SetMeasuredDimension(maxWidth, maxHeight);
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			// The overlay is laid out over the whole cell before the padding is removed.
			Rectangle rect = new Rectangle(0, 0, r - l, b - t);

			if (OverlayView != null)
				OverlayView.Layout(rect);

			rect.Inflate(-HPADDING, -VPADDING);

			Rectangle r2;
			// Padded width taken before the image is removed; Value2 measures its 30% label column
			// from this width.
			int fullWidth = rect.Width;

			if (imageView != null)
			{
				r2 = new Rectangle(rect.X, rect.Y + rect.Height / 2 - imageView.MeasuredHeight / 2, imageView.MeasuredWidth, imageView.MeasuredHeight);

				imageView.Layout(r2.X, r2.Y, r2.Right, r2.Bottom);

				rect.X += imageView.MeasuredWidth + NVPADDING;
				rect.Width -= imageView.MeasuredWidth + NVPADDING;
			}

			if (accessoryView != null)
			{
				int w = accessoryView.MeasuredWidth;

				// Expanding widens the accessory view to the left. In Value2 it gets everything
				// right of the 30% label column; otherwise it gets the space right of the label
				// and a gap, or the whole width when the label is empty. It never gets less than
				// 30% of the remaining width. Example: width 400, label 350, gap 30 leaves 20,
				// which is raised to 120.
				if (ExpandAccessoryView)
				{
					if (layout == TableCellLayout.Value2)
					{
						w = Math.Max(rect.Width - (int)(fullWidth * 0.30), (int)(rect.Width * 0.3));
					}
					else
					{
						if (text1View.Text.Length > 0)
							w = Math.Max(rect.Width - text1View.MeasuredWidth - NVPADDING, (int)(rect.Width * 0.3));
						else
							w = rect.Width;
					}
				}

				r2 = new Rectangle(rect.Right - w, rect.Y + rect.Height / 2 - accessoryView.MeasuredHeight / 2, w, accessoryView.MeasuredHeight);

				accessoryView.Layout(r2.X, r2.Y, r2.Right, r2.Bottom);
				rect.Width -= accessoryView.MeasuredWidth + NVPADDING;
			}
			else if (Accessory != TableCellAccessory.None)
			{
				rect.Width -= ACCESSORYSIZE + NVPADDING / 2;
			}

			switch (layout)
			{
				case TableCellLayout.Default:
					r2 = new Rectangle(rect.X, rect.Y + rect.Height / 2 - text1View.MeasuredHeight / 2,
						text1View.MeasuredWidth, text1View.MeasuredHeight);

					text1View.Layout(r2.X, r2.Y, r2.Right, r2.Bottom);

					break;

				case TableCellLayout.Subtitle:
					// With zero spacing the two lines touch; the one- or two-line block is centred
					// vertically as a unit.
					int spacing = 0;
					int totalHeight = text1View.MeasuredHeight +
										(text2View.Text.Length > 0 ?
												text2View.MeasuredHeight + spacing :
												0);

					r2 = new Rectangle(rect.X, rect.Y + rect.Height / 2 - totalHeight / 2, rect.Width, totalHeight);

					text1View.Layout(r2.X, r2.Y, r2.Right, r2.Y + text1View.MeasuredHeight);

					r2.Y += text1View.MeasuredHeight + spacing;

					text2View.Layout(r2.X, r2.Y, r2.Right, r2.Y + text2View.MeasuredHeight);
					break;

				case TableCellLayout.Value2:

					// The label is right-aligned inside the first 30% of fullWidth minus a gap,
					// and its width is clamped to that column. The second label runs back from
					// rect.Right, which already excludes the accessory.
					int text1Left = (int)(fullWidth * 0.30);
					int text2Width = rect.Width - text1Left;

					r2 = new Rectangle(rect.X, rect.Y + rect.Height / 2 - text1View.MeasuredHeight / 2,
						text1Left - NVPADDING, text1View.MeasuredHeight);

					int w = Math.Min(text1View.MeasuredWidth, r2.Width);

					text1View.Layout(r2.Right - w,
						r2.Y, r2.Right, r2.Bottom);

					r2 = new Rectangle(rect.Right - text2Width, rect.Y + rect.Height / 2 - text2View.MeasuredHeight / 2,
						text2Width, text2View.MeasuredHeight);

					text2View.Layout(r2.X, r2.Y, r2.Right, r2.Bottom);
					break;

				case TableCellLayout.Value1:
					r2 = new Rectangle(rect.X, rect.Y + rect.Height / 2 - text1View.MeasuredHeight / 2,
						text1View.MeasuredWidth, text1View.MeasuredHeight);

					text1View.Layout(r2.X, r2.Y, r2.Right, r2.Bottom);

					// The value is right-aligned against rect.Right, so it sits just left of any
					// accessory.
					r2 = new Rectangle(rect.Right - text2View.MeasuredWidth, rect.Y + rect.Height / 2 - text2View.MeasuredHeight / 2,
						text2View.MeasuredWidth, text2View.MeasuredHeight);

					text2View.Layout(r2.X, r2.Y, r2.Right, r2.Bottom);

					break;

			}
		}

		public TableCellAccessory Accessory
		{
			get { return accessory; }
			set
			{
				if (value != accessory)
				{
					accessory = value;

					// Only a redraw is requested, which is enough to paint or clear the glyph.
					SetLabelTextColor();
					this.Invalidate();
				}
			}
		}

		public TextView Text1View
		{
			get { return text1View; }
		}

		public TextView Text2View
		{
			get { return text2View; }
		}

		internal ImageView ImageViewInternal
		{
			get { return imageView; }
		}

		/// <summary>
		/// The image view is created and added on first access. ImageViewInternal returns it
		/// without creating it, so a cell whose image was never requested measures and lays out
		/// with no image space.
		/// </summary>
		public ImageView ImageView
		{
			get
			{
				if (imageView == null)
				{
					imageView = new ImageView(Context);
					AddView(imageView);
				}

				return imageView;
			}
		}

		public bool ExpandAccessoryView
		{
			get { return expandAccessoryView; }
			set
			{
				if (value != expandAccessoryView)
				{
					expandAccessoryView = value;
					// Expansion changes widths only inside OnLayout, so a new layout pass is
					// needed.
					RequestLayout();
				}
			}
		}

		public View OverlayView
		{
			get { return overlayView; }
			set
			{
				if (value != overlayView)
				{
					// An overlay that already has a parent is rejected. AccessoryView instead
					// detaches its new view from any ViewGroup parent.
					if ((value != null) && value.Parent != null)
						throw new InvalidOperationException();

					if (overlayView != null)
						RemoveView(overlayView);

					overlayView = value;

					if (overlayView != null)
						AddView(overlayView);
				}
			}
		}

		public View AccessoryView
		{
			get { return accessoryView; }
			set
			{
				if (value != accessoryView)
				{
					if (accessoryView != null)
						RemoveView(accessoryView);

					accessoryView = value;

					if (accessoryView != null)
					{
						// Android's AddView throws for a view that still has a parent, so the view
						// is detached from its previous parent first.
						if (accessoryView.Parent is ViewGroup)
							((ViewGroup)accessoryView.Parent).RemoveView(accessoryView);

						AddView(accessoryView);
					}
				}
			}
		}
	}
}
