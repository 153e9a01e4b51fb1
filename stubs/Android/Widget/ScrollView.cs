// Part of the stand-in for the Android platform (Mono.Android): Android.Widget.ScrollView, which holds one
// child taller than itself and scrolls it up and down with a vertical drag.
using System;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
	public class ScrollView : ViewGroup
	{
		const int TouchSlop = 8;

		float lastY, downY;
		bool dragging;

		public ScrollView(Context context) : base(context)
		{
		}

		public bool FillViewport { get; set; }
		public bool HorizontalScrollBarEnabled { get; set; }

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int childHeight = 0;
			View child = GetChildAt(0);
			if (child != null && child.Visibility != ViewStates.Gone)
			{
				// The child may be as tall as it likes.
				MeasureChild(child, widthMeasureSpec, MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified));
				childHeight = child.MeasuredHeight;
			}
			SetMeasuredDimension(ResolveSize(child != null ? child.MeasuredWidth + PaddingLeft + PaddingRight : 0, widthMeasureSpec),
				ResolveSize(childHeight + PaddingTop + PaddingBottom, heightMeasureSpec));
			// Filling the viewport stretches the child to the scroll view's own height, not to the height offered.
			int height = MeasuredHeight - PaddingTop - PaddingBottom;
			if (FillViewport && child != null && child.Visibility != ViewStates.Gone && childHeight < height
				&& MeasureSpec.GetMode(heightMeasureSpec) != MeasureSpecMode.Unspecified)
				child.Measure(MeasureSpec.MakeMeasureSpec(child.MeasuredWidth, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			View child = GetChildAt(0);
			if (child != null)
				child.Layout(PaddingLeft, PaddingTop, PaddingLeft + child.MeasuredWidth, PaddingTop + child.MeasuredHeight);
			ScrollBy(0);
		}

		int MaxScroll
		{
			get
			{
				View child = GetChildAt(0);
				return child == null ? 0 : Math.Max(0, child.Height + PaddingTop + PaddingBottom - Height);
			}
		}

		void ScrollBy(float dy)
		{
			ScrollTo(0, (int)Math.Max(0, Math.Min(MaxScroll, ScrollY + dy)));
		}

		/// <summary>Takes the gesture from the child once it has moved further up or down than a tap.</summary>
		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
			switch (ev.Action)
			{
				case MotionEventActions.Down:
					downY = lastY = ev.GetY();
					dragging = false;
					break;
				case MotionEventActions.Move:
					if (!dragging && Math.Abs(ev.GetY() - downY) > TouchSlop)
					{
						dragging = true;
						lastY = ev.GetY();
					}
					break;
				case MotionEventActions.Up:
				case MotionEventActions.Cancel:
					dragging = false;
					break;
			}
			return dragging;
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			switch (e.Action)
			{
				case MotionEventActions.Down:
					downY = lastY = e.GetY();
					return true;
				case MotionEventActions.Move:
					ScrollBy(lastY - e.GetY());
					lastY = e.GetY();
					return true;
				case MotionEventActions.Up:
				case MotionEventActions.Cancel:
					dragging = false;
					return true;
			}
			return true;
		}
	}

}
