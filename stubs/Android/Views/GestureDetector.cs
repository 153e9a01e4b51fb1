// Part of the stand-in for the Android platform (Mono.Android): Android.Views.GestureDetector and
// ScaleGestureDetector. The first finds taps, long presses, scrolls and flings in a stream of touches;
// the second needs two fingers, which the launcher's single mouse pointer never gives it.
using System;
using Android.Content;
using Android.OS;

namespace Android.Views
{
	public class GestureDetector : Java.Lang.Object
	{
		public interface IOnGestureListener
		{
			bool OnDown(MotionEvent e);
			bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
			void OnLongPress(MotionEvent e);
			bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
			void OnShowPress(MotionEvent e);
			bool OnSingleTapUp(MotionEvent e);
		}

		public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
		{
			public virtual bool OnDown(MotionEvent e) { return false; }
			public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) { return false; }
			public virtual void OnLongPress(MotionEvent e) { }
			public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { return false; }
			public virtual void OnShowPress(MotionEvent e) { }
			public virtual bool OnSingleTapUp(MotionEvent e) { return false; }
		}

		/// <summary>
		/// Slop, timeouts and fling speed are fixed pixel and millisecond values, and the context
		/// is never read; Android takes them from ViewConfiguration for the context, with slop and
		/// fling speed scaled by screen density.
		/// </summary>
		const int TouchSlop = 8;
		const int TapTimeout = 100;
		const int LongPressTimeout = 500;
		const float MinimumFlingVelocity = 50;

		readonly IOnGestureListener listener;
		MotionEvent down;
		MotionEvent previous;
		float lastX, lastY;
		bool inTapRegion;
		bool inLongPress;
		int gesture;

		public GestureDetector(Context context, IOnGestureListener listener)
		{
			this.listener = listener;
		}

		public bool OnTouchEvent(MotionEvent e)
		{
			bool handled = false;
			switch (e.Action)
			{
				case MotionEventActions.Down:
					down = e;
					previous = e;
					lastX = e.GetX();
					lastY = e.GetY();
					inTapRegion = true;
					inLongPress = false;
					int current = ++gesture;
					Handler.Main.PostDelayed(() => { if (current == gesture && inTapRegion) listener.OnShowPress(down); }, TapTimeout);
					Handler.Main.PostDelayed(() =>
					{
						if (current == gesture && inTapRegion)
						{
							inLongPress = true;
							listener.OnLongPress(down);
						}
					}, LongPressTimeout);
					handled = listener.OnDown(e);
					break;
				case MotionEventActions.Move:
					if (down == null || inLongPress)
						break;
					float dx = lastX - e.GetX(), dy = lastY - e.GetY();
					if (inTapRegion)
					{
						float tx = e.GetX() - down.GetX(), ty = e.GetY() - down.GetY();
						if (tx * tx + ty * ty > TouchSlop * TouchSlop)
						{
							inTapRegion = false;
							handled = listener.OnScroll(down, e, dx, dy);
							lastX = e.GetX();
							lastY = e.GetY();
						}
					}
					else if (Math.Abs(dx) >= 1 || Math.Abs(dy) >= 1)
					{
						handled = listener.OnScroll(down, e, dx, dy);
						lastX = e.GetX();
						lastY = e.GetY();
					}
					previous = e;
					break;
				case MotionEventActions.Up:
					if (down == null)
						break;
					gesture++;
					if (inLongPress)
						inLongPress = false;
					else if (inTapRegion)
						handled = listener.OnSingleTapUp(e);
					else
					{
						// Velocity comes from the last two events only: 30 px in 20 ms gives 1500
						// px/s. Android measures it with a VelocityTracker over the recent motion.
						long ms = Math.Max(1, e.EventTime - previous.EventTime);
						float vx = (e.GetX() - previous.GetX()) * 1000f / ms, vy = (e.GetY() - previous.GetY()) * 1000f / ms;
						if (Math.Abs(vx) > MinimumFlingVelocity || Math.Abs(vy) > MinimumFlingVelocity)
							handled = listener.OnFling(down, e, vx, vy);
					}
					down = null;
					break;
				case MotionEventActions.Cancel:
					gesture++;
					down = null;
					break;
			}
			return handled;
		}
	}

	public class ScaleGestureDetector : Java.Lang.Object
	{
		public interface IOnScaleGestureListener
		{
			bool OnScale(ScaleGestureDetector detector);
			bool OnScaleBegin(ScaleGestureDetector detector);
			void OnScaleEnd(ScaleGestureDetector detector);
		}

		/// <summary>
		/// The listener is not kept, so OnScaleBegin, OnScale and OnScaleEnd are never called by
		/// this stub, whereas Android calls them during a pinch.
		/// </summary>
		public ScaleGestureDetector(Context context, IOnScaleGestureListener listener)
		{
		}

		public bool IsInProgress { get { return false; } }
		public float ScaleFactor { get { return 1f; } }
		public float FocusX { get; private set; }
		public float FocusY { get; private set; }

		/// <summary>One pointer never makes a pinch: the detector only follows where it is.</summary>
		public bool OnTouchEvent(MotionEvent e)
		{
			FocusX = e.GetX();
			FocusY = e.GetY();
			return true;
		}
	}
}
