using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using System.Drawing;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// This class is a custom implementation of ScrollView that is used to intercept touch events originating from an embedded WebView.
	/// It is used in order to avoid conflicting events which results in vertical scroll and zoom actions.
	/// </summary>
	class CustomScrollView : ScrollView
	{
		YScrollDetector y;
		GestureDetector onTouchListener;

		public CustomScrollView (Context context) : base (context)
		{
			y = new YScrollDetector ();
			onTouchListener = new GestureDetector (context, y);
		}

		public override bool OnInterceptTouchEvent (MotionEvent ev)
		{
			// when it detects a user action down
			// resets the initial coordinates for the cursor
			if (ev.Action == MotionEventActions.Down) {
				// The gesture detector compares each move against this point, so it must be reset
				// on every down before any scroll is judged.
				y.Reset (new PointF (ev.GetX (), ev.GetY ()));
			}

			// if scroll view intercepts the scroll event and the current movement was along the Y-axis
			// returns true to handle scroll events with ScrollView
			return base.OnInterceptTouchEvent (ev)
			       && onTouchListener.OnTouchEvent (ev);
		}

		class YScrollDetector : GestureDetector.SimpleOnGestureListener
		{
			PointF startPoint;

			public override bool OnScroll (MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
			{
				// obtains the current coordinates
				var x = e2.GetX ();

				// calculates the distance between the current coordinates and the set initial coordinates 
				var deltaX = x - startPoint.X;

				// if the movement is along the Y-axis, returns true and intercepts the scroll events
				if (Math.Abs (e2.GetY () - startPoint.Y) > Math.Abs (deltaX))
					return true;

				// Equal or larger horizontal travel, such as 10 across and 10 down, leaves the
				// event with the web view.
				return false;
			}

			// resets the initial coordinates when action down is detected
			internal void Reset (PointF startPoint)
			{
				this.startPoint = startPoint;
			}
		}
	}
}
