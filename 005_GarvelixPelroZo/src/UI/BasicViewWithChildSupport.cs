using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Drawing;
using System;
using System.Drawing;

namespace Garvelix.PelroZo.UI
{
	internal class BasicViewWithChildSupport : ViewGroup
	{
		bool touchDown;

		public BasicViewWithChildSupport () : base (UserInterfaceHelpers.CurrentActivity)
		{
			// ViewGroup skips Draw by default, so without this the overrides below would never
			// run.
			SetWillNotDraw (false);
		}

		public void AddChild (View child) {
			AddView (child);
		}

		/// <summary>
		/// A tap fires on Up only when a Down was seen first, so a cancelled touch raises no
		/// OnTap.
		/// </summary>
		public override bool OnTouchEvent (MotionEvent e)
		{
			// A disabled view consumes every touch so it does not pass through, but raises no tap.
			if (!Enabled) {
				return true;
			}
			if (e.Action == MotionEventActions.Down) {
				touchDown = true;
				// Returning true for Down is what makes Android deliver the later Up or Cancel to
				// this view.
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
		protected virtual void OnTap(System.Drawing.PointF point) {
		}

		/// <summary>
		/// SetBackgroundColor overload that accepts a System.Drawing color and converts it to an Android color.
		/// </summary>
		/// <param name="c">The background color.</param>
		public void SetBackgroundColor (System.Drawing.Color c) {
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
		/// Background and content are drawn in OnDraw, after the view background, so standard
		/// elements and children paint over them.
		/// </summary>
		public override void Draw (Canvas canvas)
		{
			// Draw the standard control elements; this calls OnDraw after the view background
			base.Draw (canvas);
		}

		protected override void OnDraw (Canvas canvas)
		{
			// Get a context that wraps the canvas
			using (DrawingContext context = new DrawingContext (canvas)) {
				// Draw background
				DrawBackground (context);
				// Actual drawing
				Draw (context);
			}
		}

		/// <summary>
		/// Override this member to provide drawing for the control background. Drawing operations done with the given DrawingContext.
		/// </summary>
		/// <param name="context">The drawing context.</param>
		protected virtual void DrawBackground (DrawingContext context)
		{
		}

		/// <summary>
		/// Override this member to provide drawing for the control itself. Drawing operations done with the given DrawingContext.
		/// </summary>
		/// <param name="context">The drawing context.</param>
		protected virtual void Draw (DrawingContext context)
		{
		}

		/// <summary>
		/// Override this member to perform measurement for the control.
		/// </summary>
		/// <param name="availableWidth">The available width.</param>
		/// <param name="availableHeight">The available height.</param>
		public virtual SizeF Measure (int availableWidth, int availableHeight)
		{
			return SizeF.Empty;
		}

		/// <summary>
		/// Override this member to perform layout for child views within the given bounds.
		/// </summary>
		/// <param name="bounds">The local bounds to lay out within.</param>
		protected virtual void PerformLayout (Rectangle bounds)
		{
		}

		/// <summary>
		/// Children are measured with this view's own specs before Measure is called, so an
		/// override can read their measured sizes.
		/// </summary>
		protected override void OnMeasure (int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure (widthMeasureSpec, heightMeasureSpec);
			// measure child views
			for (int i = 0; i < ChildCount; i++) {
				View child = GetChildAt (i);
				MeasureChild (child, widthMeasureSpec, heightMeasureSpec);
			}
			// measure ourselves
			int availableWidth = MeasureSpec.GetSize (widthMeasureSpec);
			int availableHeight = MeasureSpec.GetSize (heightMeasureSpec);
			SizeF size = Measure (availableWidth, availableHeight);
			// The size is truncated, not rounded, so a width of 99.9 becomes 99; the default
			// Measure gives 0 by 0.
			SetMeasuredDimension ((int)size.Width, (int)size.Height);
		}

		protected override void OnLayout (bool changed, int l, int t, int r, int b)
		{
			// Bounds are local, always at (0,0); for l=10 and r=110 the width is 100.
			Rectangle bounds = new Rectangle (0, 0, r - l, b - t);
			PerformLayout (bounds);
		}
	}
}
