/*
 * Draws a NOTAM card: a tinted header with the subject and a when/vertical-limits subtitle, an
 * optional view button at its right, and the wrapped ItemE text below. Draw relies on title and
 * subtitle sizes stored by Measure, so it must follow a Measure. Touches go through a
 * GestureDetector. OnDown resets the drag state, OnScroll decides whether the gesture is a swipe
 * and moves and fades the card, and OnTouchEvent finishes the swipe on up or cancel. Tapping the
 * button rectangle recorded by Draw raises UserRequestedView.
 */
using System;
using System.Drawing;
using Android.Views;
using Android.Views.Animations;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Math = System.Math;

namespace Garvelix.PelroZo.Briefing
{
	internal class NotamView : BasicView, Android.Views.GestureDetector.IOnGestureListener
	{
		private static System.Drawing.Font titleFont, whenFont, itemEFont;
		private static int buttonSize;
		private static int topPadding;
		private static int bottomPadding;
		private static int titleBodyPadding;
		private static int textPadding;
		/// <summary>
		/// This is the fraction of the view width a swipe must travel to complete. It also scales
		/// the fade.
		/// </summary>
		private const float SWIPETHRESHOLD = 0.75f;
		private Notam notam;
		private Size titleTextSize;
		private Size whenTextSize;
		private string itemE;
		private bool allowRequestView;
		private NotamSwipeMode swipeMode;
		/// <summary>
		/// Draw sets this rectangle; it is empty before drawing or when the button is off, so taps
		/// then miss.
		/// </summary>
		private Rectangle buttonBounds;
		private PointF startPoint;
		/// <summary>
		/// The drag state has three values. Null means undecided after OnDown, true means a
		/// recognised swipe, and false means a vertical gesture or a finished swipe.
		/// </summary>
		private bool? dragInProgress;
		private GestureDetector gestureDetector;

		public event EventHandler UserRequestedView;
		public event EventHandler UserSwiped;

		static NotamView()
		{
			buttonSize = (int)ScaledRendering.MM(8);

			topPadding = 0;
			bottomPadding = UIElementSize.StandardPadding;
			titleBodyPadding = UIElementSize.StandardPadding;
			textPadding = UIElementSize.StandardPadding;

			itemEFont = FontSizing.CreateReadingFont(SdFontSize.Medium);
			whenFont = FontSizing.CreateFontVariant(itemEFont, false, false, 0.9f);
			titleFont = FontSizing.CreateFontVariant(itemEFont, true, false, 1.1f);
		}

		public NotamView(Notam notam, NotamSwipeMode swipeMode, bool allowRequestView)
		{
			this.notam = notam;
			this.swipeMode = swipeMode;
			this.allowRequestView = allowRequestView;
			SetBackgroundColor(ColorUtility.White);
			// Line breaks go CRLF to LF, then through FixNewlines, then LF to the platform newline
			// used for drawing.
			this.itemE = notam.ItemE.Replace("\r\n", "\n");
			this.itemE = Notam.FixNewlines(this.itemE);
			this.itemE = this.itemE.Replace("\n", System.Environment.NewLine);
			
			// The view is its own gesture listener, so the interface methods below are the
			// detector's callbacks.
			this.gestureDetector = new GestureDetector(this.Context, this);
		}

		public NotamView(Notam notam, NotamSwipeMode swipeMode, bool allowRequestView, float width) : this(notam, swipeMode, allowRequestView)
		{
		}

		public Notam Notam
		{
			get
			{
				return this.notam;
			}
		}

		protected override void OnTap(PointF point)
		{
			if (this.buttonBounds.Contains(Point.Round(point))) {
				OnUserRequestView(EventArgs.Empty);
			}
		}

		protected virtual void OnUserRequestView(EventArgs e)
		{
			if (this.UserRequestedView != null) {
				this.UserRequestedView(this, e);
			}
		}

		protected virtual void OnUserSwiped(EventArgs e)
		{
			if (this.UserSwiped != null) {
				this.UserSwiped(this, e);
			}
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			// The detector sees every event first. OnDown and OnScroll return true, so those
			// events stop here.
			if (this.gestureDetector.OnTouchEvent(e)) {
				return true;
			}

			// The listener has no end-of-scroll callback, so an active drag is finished here.
			// Cancel always springs back.
			if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel) {
				if (this.dragInProgress == true) {
					FinishSwipe(e.Action == MotionEventActions.Cancel);
					return true;
				}
			}

			return base.OnTouchEvent(e);
		}

		public bool OnDown(MotionEvent e)
		{
			// Each gesture starts undecided and at rest. Raw screen coordinates keep the origin
			// fixed while the card itself moves.
			this.dragInProgress = null;
			TranslationX = 0;
			this.startPoint = new PointF(e.RawX, e.RawY);

			return true;
		}

		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			return false;
		}

		public void OnLongPress(MotionEvent e)
		{
		}

		public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			PointF newPoint = new PointF(e2.RawX, e2.RawY);
			PointF distance = new PointF(newPoint.X - this.startPoint.X, newPoint.Y - this.startPoint.Y);

			if (this.dragInProgress == null && this.swipeMode != NotamSwipeMode.None) {
				// The decision is made once per gesture. Horizontal means nonzero X and at least
				// three times Y, so 30 px right and 8 px down counts as a swipe. Y reaching 10 mm
				// makes it vertical, and it then stays unswiped. Anything in between stays null
				// and is checked again on the next scroll.
				if (Math.Abs(distance.X) > 0 && Math.Abs(distance.X) >= Math.Abs(distance.Y) * 3) {
					this.dragInProgress = true;
				} else if (Math.Abs(distance.Y) >= ScaledRendering.MM(10)) {
					this.dragInProgress = false;
				}
			}

			if (this.dragInProgress == true) {
				if (this.swipeMode == NotamSwipeMode.AllowSwipeRight || this.swipeMode == NotamSwipeMode.ResistSwipeRight) {
					// Right-swipe modes clamp leftward movement to zero.
					float x = Math.Max(distance.X, 0);

					if (this.swipeMode == NotamSwipeMode.ResistSwipeRight && x > 0) {
						// Resisted movement grows as 20*ln(x/20) and stays zero until x passes 20
						// px. For example, 100 px of finger travel moves the card about 32 px.
						x = (float)Math.Max(Math.Log(x / 20) * 20, 0);
					} else if (this.swipeMode == NotamSwipeMode.AllowSwipeRight) {
						// A free right swipe moves the card 1.66 times the finger distance, so 60
						// px becomes about 100 px.
						x *= 1.66f;
					}

					TranslationX = x;

					float threshold = Width * SWIPETHRESHOLD;
					// Alpha falls with progress toward the threshold but never below 0.2. For
					// example, width 400 gives a threshold of 300, and x of 120 gives alpha 0.6.
					Alpha = 1 - Math.Min(x / threshold, 0.8f);

				} else if (this.swipeMode == NotamSwipeMode.AllowSwipeLeft) {
					float x = Math.Min(distance.X, 0);
					TranslationX = x;

					// A negative threshold keeps the ratio of two negatives positive.
					float threshold = -Width * SWIPETHRESHOLD;
					Alpha = 1 - Math.Min(x / threshold, 0.8f);
				}
			}

			return true;
		}

		private void FinishSwipe(bool cancelled)
		{
			// A swipe completes only if it was not cancelled, its offset reached 75% of the width,
			// and the mode is not ResistSwipeRight, which therefore always springs back. The
			// measure is TranslationX, so the 1.66 multiplier counts toward it.
			bool complete = !cancelled && Math.Abs(TranslationX) >= Width * SWIPETHRESHOLD && this.swipeMode != NotamSwipeMode.ResistSwipeRight;
			this.dragInProgress = false;

			float startX = TranslationX;
			float startAlpha = Alpha;

			// The real properties are reset first. The animation then shows the card moving from
			// its old offset and alpha back to rest.
			TranslationX = 0;
			Alpha = 1;

			if (complete) {
				OnUserSwiped(EventArgs.Empty);
			} else {
				using (AnimationSet animation = new AnimationSet(true)) {
					animation.Duration = 200;

					using (Animation moveAnim = new TranslateAnimation(Dimension.Absolute, startX, Dimension.Absolute, 0, Dimension.Absolute, 0, Dimension.Absolute, 0))
					using (Animation fadeAnim = new AlphaAnimation(startAlpha, 1)) {
						animation.AddAnimation(moveAnim);
						animation.AddAnimation(fadeAnim);

						using (DecelerateInterpolator interp = new DecelerateInterpolator()) {
							animation.Interpolator = interp;

							StartAnimation(animation);
						}
					}
				}
			}
		}

		public void OnShowPress(MotionEvent e)
		{
		}

		public bool OnSingleTapUp(MotionEvent e)
		{
			// The local event coordinates are tested against the button rectangle recorded by
			// Draw.
			if (this.buttonBounds.Contains((int)e.GetX(), (int)e.GetY())) {
				OnUserRequestView(EventArgs.Empty);
				return true;
			}

			return false;
		}

		private string GetSubtitleText()
		{
			return NotamInterpretation.GetNotamWhen(notam, false) + "; " + notam.VerticalGeometry.ToFriendlyVfrString();
		}

		public override System.Drawing.SizeF Measure(float originalAvailableWidth, float availableHeight)
		{
			if (this.notam == null) {
				return SizeF.Empty;
			}

			float width = originalAvailableWidth;
			// Title and subtitle wrap inside the side padding, and also clear the button and its
			// gap when the button is shown.
			int textsToImageWidth = (int)width - textPadding * 2;
			if (this.allowRequestView) {
				textsToImageWidth -= buttonSize + UIElementSize.StandardPadding;
			}

			this.titleTextSize = IndependentText.MeasureText(NotamInterpretation.GetNotamSubject(notam), titleFont, new SizeF(textsToImageWidth, float.MaxValue));
			this.whenTextSize = IndependentText.MeasureText(GetSubtitleText(), whenFont, new SizeF(textsToImageWidth, float.MaxValue));
			int boxHeight = this.titleTextSize.Height + this.whenTextSize.Height;

			int height = 0;
			// The header is the taller of text-plus-padding and the button, followed by the
			// title-body gap. Texts of 20 and 16 px with padding 8 give 44, which is compared with
			// 8 mm.
			height += Math.Max(boxHeight + textPadding, buttonSize) + titleBodyPadding;
			// The body text uses the full width minus side padding and is not narrowed by the
			// button.
			int itemEWidth = (int)width - textPadding * 2;
			Size itemESize = IndependentText.MeasureText(this.itemE, itemEFont, new SizeF(itemEWidth, float.MaxValue));
			height += itemESize.Height + bottomPadding + topPadding;
			return new SizeF(originalAvailableWidth, height);
		}

		protected override void Draw(DrawingContext context)
		{
			System.Drawing.Rectangle a = Bounds;
			a.Y += topPadding;
			a.Height -= topPadding + bottomPadding;
			// The header height mirrors Measure, using the sizes it stored.
			Rectangle topArea = new Rectangle(a.X, a.Y, a.Width, Math.Max(titleTextSize.Height + whenTextSize.Height + textPadding, buttonSize));
			System.Drawing.Color penColor = ChartRenderer.CreateNotamPen(notam, 6).Color;
			// The tint is the NOTAM's pen colour made opaque, then interpolated with white at
			// factor 0.9.
			System.Drawing.Color topAreaColor = ColorUtility.InterpolateColors(System.Drawing.Color.FromArgb(255, penColor), ColorUtility.White, 0.9f);
			context.DrawRectangle(topArea, new SkyDemonSolidBrush(topAreaColor), null);
			topArea.Inflate(-textPadding, 0);

			// Clearing this on every draw means taps hit the button only when it was drawn.
			this.buttonBounds = Rectangle.Empty;
			
			if (allowRequestView) {
				// The button sits at the right, inside the text padding, centred vertically in the
				// header.
				buttonBounds = new Rectangle(topArea.Right - buttonSize, topArea.Y + topArea.Height / 2 - buttonSize / 2, buttonSize, buttonSize);
				context.DrawImage(PelroZoGraphicResources.CloserLookButtonImage, buttonBounds);
				topArea.Width -= buttonSize + UIElementSize.StandardPadding;
			}

			int titlesHeight = this.titleTextSize.Height + this.whenTextSize.Height;
			// This shifts the title block so it is centred vertically in the header, keeping the
			// header height unchanged.
			topArea = new Rectangle(topArea.X, topArea.Y + topArea.Height / 2 - titlesHeight / 2, topArea.Width, topArea.Height);
			
			context.DrawText(NotamInterpretation.GetNotamSubject(notam), titleFont, new Rectangle(topArea.X, topArea.Y, topArea.Width, this.titleTextSize.Height), TextHAlign.Left, TextVAlign.Top, true, SkyDemonColorTable.NotamTextTitleColor);
			topArea.Y += this.titleTextSize.Height;
			context.DrawText(GetSubtitleText(), whenFont, new Rectangle(topArea.X, topArea.Y, topArea.Width, this.whenTextSize.Height), TextHAlign.Left, TextVAlign.Top, true, SkyDemonColorTable.NotamTextWhenColor);

			// The body starts below the full header height plus the title-body gap.
			a.Y += topArea.Height + titleBodyPadding;
			a.Height -= topArea.Height + titleBodyPadding;

			System.Drawing.Color textColor, borderColor, backgroundColor1, backgroundColor2;
			SkyDemonColorTable.GetNotamColors(notam, out textColor, out borderColor, out backgroundColor1, out backgroundColor2);
			Rectangle textDrawArea = a;
			textDrawArea.Inflate(-textPadding, 0);
			
			context.DrawText(itemE, itemEFont, textDrawArea, TextHAlign.Left, TextVAlign.Top, true, ColorUtility.Black);
		}
	}
}
