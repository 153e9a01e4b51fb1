using System;
using Android.Content;
using Android.Views;
using System.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
	/// <summary>
	/// A host control for an instrument that reports long taps.
	/// </summary>
	class InstrumentHostControlWithLongPress : InstrumentHostControl, GestureDetector.IOnGestureListener
	{
		private GestureDetector gestureDetector;

		/// <summary>
		/// Raised when a long tap has occurred on the instrument.
		/// </summary>
		public event EventHandler LongTap;

		/// <summary>
		/// Creates the host control.
		/// </summary>
		/// <param name="instrument">Instrument to host.</param>
		public InstrumentHostControlWithLongPress(InstrumentBase instrument)
			: base(instrument)
		{
			// Touches go through this detector so that long presses and single taps can be told
			// apart.
			gestureDetector = new GestureDetector(Context, this);
		}

		/// <summary>
		/// Called when a long tap has occurred on the instrument.
		/// </summary>
		/// <param name="e">Arguments</param>
		protected virtual void OnLongTap(EventArgs e)
		{
			if (LongTap != null)
			{
				LongTap(this, e);
			}
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			// Every touch goes to the gesture detector, so the base touch handling never runs.
			return gestureDetector.OnTouchEvent(e);
		}

		bool GestureDetector.IOnGestureListener.OnDown(MotionEvent e)
		{
			// Returning true on down claims the gesture; without it the detector would report no
			// later long press or tap.
			return true;
		}

		bool GestureDetector.IOnGestureListener.OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			return false;
		}

		void GestureDetector.IOnGestureListener.OnLongPress(MotionEvent e)
		{
			OnLongTap(EventArgs.Empty);
		}

		bool GestureDetector.IOnGestureListener.OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			return false;
		}

		void GestureDetector.IOnGestureListener.OnShowPress(MotionEvent e)
		{
		}

		bool GestureDetector.IOnGestureListener.OnSingleTapUp(MotionEvent e)
		{
			PointF position = new PointF(e.GetX(), e.GetY());
			// A single tap is sent to the instrument as a click at the touch point, rounded to
			// whole pixels.
			Instrument.NotifyClick(Point.Round(position));
			return true;
		}
	}
}
