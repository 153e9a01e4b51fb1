using Android.Graphics;
using Android.Views;
using Garvelix.PelroZo.Drawing;
using System;
using System.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A view without children that draws itself through a <see cref="DrawingContext"/>, measures
	/// itself through <see cref="Measure(int, int)"/> and, unless made without tap detection,
	/// reports single taps to <see cref="OnTap"/>.
	/// </summary>
	internal class BasicView : View
	{
		readonly bool detectTaps;
		bool touchDown;

		public BasicView () : this (true)
		{
		}

		/// <summary>
		/// A view that reports taps to OnTap only when detectTaps is set; otherwise touches go to
		/// the view's own OnTouchEvent handling alone.
		/// </summary>
		public BasicView (bool detectTaps) : base (UserInterfaceHelpers.CurrentActivity)
		{
			this.detectTaps = detectTaps;
		}

		/// <summary>
		/// A tap fires on Up only when a Down was seen first, so a cancelled touch raises no
		/// OnTap, as in BasicViewWithChildSupport.
		/// </summary>
		public override bool OnTouchEvent (MotionEvent e)
		{
			if (!detectTaps)
				return base.OnTouchEvent (e);
			// A disabled view consumes every touch so it does not pass through, but raises no tap.
			if (!Enabled) {
				return true;
			}
			if (e.Action == MotionEventActions.Down) {
				touchDown = true;
				return true;
			}
			if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel) {
				if (touchDown) {
					touchDown = false;
					if (e.Action == MotionEventActions.Up) {
						OnTap (new System.Drawing.PointF (e.GetX (), e.GetY ()));
					}
				}
				return true;
			}
			return base.OnTouchEvent (e);
		}

		/// <summary>
		/// Called to notify a single tap gesture
		/// </summary>
		/// <param name="point">The tap location in local coordinates.</param>
		protected virtual void OnTap (System.Drawing.PointF point)
		{
		}

		/// <summary>
		/// SetBackgroundColor overload that accepts a System.Drawing color and converts it to an Android color.
		/// </summary>
		public void SetBackgroundColor (System.Drawing.Color c)
		{
			SetBackgroundColor (c.ToAndroidColor ());
		}

		/// <summary>
		/// Returns the local control rectangle (always starts at (0,0)) as a Rectangle type
		/// </summary>
		public Rectangle Bounds {
			get {
				return new Rectangle (0, 0, Width, Height);
			}
		}

		/// <summary>
		/// Background and content are drawn in OnDraw, after the view's own background (a colour
		/// set with SetBackgroundColor), so they show over it.
		/// </summary>
		protected override void OnDraw (Canvas canvas)
		{
			using (DrawingContext context = new DrawingContext (canvas)) {
				DrawBackground (context);
				Draw (context);
			}
		}

		/// <summary>
		/// Override this member to provide drawing for the control background.
		/// </summary>
		protected virtual void DrawBackground (DrawingContext context)
		{
		}

		/// <summary>
		/// Override this member to provide drawing for the control itself.
		/// </summary>
		protected virtual void Draw (DrawingContext context)
		{
		}

		/// <summary>
		/// Override this member, or the float one it hands on to, to perform measurement.
		/// </summary>
		public virtual SizeF Measure (int availableWidth, int availableHeight)
		{
			return Measure ((float)availableWidth, (float)availableHeight);
		}

		public virtual SizeF Measure (float availableWidth, float availableHeight)
		{
			return SizeF.Empty;
		}

		/// <summary>
		/// Override this member to arrange what the view holds within the given local bounds.
		/// </summary>
		protected virtual void PerformLayout (Rectangle bounds)
		{
		}

		/// <summary>
		/// The size is truncated, not rounded, as BasicViewWithChildSupport does.
		/// </summary>
		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			int availableWidth = MeasureSpec.GetSize (widthMeasureSpec);
			int availableHeight = MeasureSpec.GetSize (heightMeasureSpec);
			SizeF size = Measure (availableWidth, availableHeight);
			SetMeasuredDimension ((int)size.Width, (int)size.Height);
		}

		protected override void OnLayout (bool changed, int l, int t, int r, int b)
		{
			PerformLayout (new Rectangle (0, 0, r - l, b - t));
		}
	}
}
