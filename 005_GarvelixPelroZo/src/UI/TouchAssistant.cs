/*
 * Turns the raw touch stream of a view into pan, fling, tap, double tap, long press, pinch and
 * two-finger long press calls on ITouchRecipient objects. The owning view must implement
 * ITouchAssistantHost and pass every MotionEvent to OnTouchEvent, which feeds Android's
 * GestureDetector and ScaleGestureDetector; their callbacks come back to this class. For each
 * gesture the host picks a recipient and converts screen points through
 * OnTransformTouchCoordinates. touchDown, gestureRecipient and the progress flags track the single
 * pan or pinch underway between a down event and its end.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Views;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.UI
{
	class TouchCoordinatesEventArgs : EventArgs
	{
		PointF location;

		public TouchCoordinatesEventArgs(PointF location)
		{
			this.location = location;
		}

		public PointF Location
		{
			get { return location; }
			set { location = value; }
		}
	}

	class TouchAssistant : Java.Lang.Object, GestureDetector.IOnGestureListener, ScaleGestureDetector.IOnScaleGestureListener
	{
		ITouchAssistantHost host;
		ITouchRecipient gestureRecipient;
		ScaleGestureDetector scaleGestureDetector;
		GestureDetector gestureDetector;
		/// <summary>
		/// Tick count of the last single tap, used with lastTapPoint to recognize a double tap.
		/// </summary>
		int lastTap = int.MinValue;
		PointF touchDownPoint;
		PointF touchFinger1Point, touchFinger2Point;
		PointF lastTapPoint;
		bool touchDown, panInProgress, pinchInProgress;
		/// <summary>
		/// Set after a two-finger long press fires; pinch starts are ignored until the second
		/// finger lifts.
		/// </summary>
		bool ignoreScaleGesture;
		/// <summary>
		/// Product of every ScaleFactor since the pinch began, so recipients get the total zoom
		/// rather than the latest step.
		/// </summary>
		float touchPinchCumulativeScale;
		MotionEvent lastTouchEvent;
		IndependentTimer longDoublePressTimer;

		public TouchAssistant(View view)
		{
			this.host = (ITouchAssistantHost)view;
			gestureDetector = new GestureDetector(view.Context, this);
			scaleGestureDetector = new ScaleGestureDetector(view.Context, this);
			// Two fingers held for 600 ms, without the pinch scale moving far, count as a
			// two-finger long press.
			longDoublePressTimer = new IndependentTimer(TimeSpan.FromMilliseconds(600), OnLongDoublePressTimerTick);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				scaleGestureDetector.Dispose();
				gestureDetector.Dispose();
				longDoublePressTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		PointF GetUntransformedLocation(MotionEvent e)
		{
			return new PointF(e.GetX(), e.GetY());
		}

		PointF GetTouchLocation(MotionEvent e)
		{
			return GetTouchLocation(e.GetX(), e.GetY());
		}

		PointF GetTouchLocation(float x, float y)
		{
			PointF toReturn = new PointF(x, y);
			host.OnTransformTouchCoordinates(ref toReturn);
			return toReturn;
		}

		internal bool OnTouchEvent(MotionEvent e)
		{
			lastTouchEvent = e;

			if (e.Action == MotionEventActions.Pointer2Up)
			{
				longDoublePressTimer.Stop();
				ignoreScaleGesture = false;
			}

			// Both fingers' raw positions are kept for the two-finger long press, which reports
			// these points even if the fingers move afterwards.
			if (e.Action == MotionEventActions.Pointer2Down)
			{
				touchFinger1Point = new PointF(lastTouchEvent.GetX(0), lastTouchEvent.GetY(0));
				touchFinger2Point = new PointF(lastTouchEvent.GetX(1), lastTouchEvent.GetY(1));
				longDoublePressTimer.Start();
			}

			// The detectors run before the Up check below. A fling reported on this Up therefore
			// ends the pan first and clears gestureRecipient, so TouchPanStopped is not sent a
			// second time.
			scaleGestureDetector.OnTouchEvent(e);
			gestureDetector.OnTouchEvent(e);

			if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
			{
				if (gestureRecipient != null)
				{
					StopCurrentGesture(e);
				}
			}

			// Claims every event so the view keeps receiving the rest of the stream.
			return true;
		}

		void StopCurrentGesture(MotionEvent e)
		{
			if (panInProgress)
			{
				// The offset is in raw view pixels from the down point; velocity is zero because
				// the finger stopped without a fling.
				PointF point2 = new PointF(e.GetX(), e.GetY());
				PointF diff = new PointF(point2.X - touchDownPoint.X, point2.Y - touchDownPoint.Y);
				gestureRecipient.TouchPanStopped(GetTouchLocation(e), diff, new PointF(0, 0), 1);
				gestureRecipient = null;

				panInProgress = false;
			}

			touchDown = false;
		}

		public bool OnDown(MotionEvent e)
		{
			touchDownPoint = new PointF(e.GetX(), e.GetY());

			// A new down means no recipient has been chosen yet; the first scroll or scale asks
			// the host.
			touchDown = false;
			return true;
		}

		public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			if (panInProgress && gestureRecipient != null)
			{
				PointF point2 = new PointF(e2.GetX(), e2.GetY());
				PointF diff = new PointF(point2.X - touchDownPoint.X, point2.Y - touchDownPoint.Y);
				gestureRecipient.TouchPanStopped(GetTouchLocation(e2), diff, new PointF(velocityX, velocityY), 1);
				gestureRecipient = null;

				panInProgress = false;
			}

			return true;
		}

		public void OnLongPress(MotionEvent e)
		{
			PointF untransformed = GetUntransformedLocation(e);
			PointF transformed = GetTouchLocation(e);
			host.DetermineGestureRecipient(MapGestureType.LongPress, untransformed, transformed, null).TouchLongPress(transformed);
		}

		public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
		{
			// While a pinch runs, finger movement belongs to it and is not reported as a pan.
			if (scaleGestureDetector.IsInProgress)
			{
				return false;
			}

			PointF point2 = new PointF(e2.GetX(), e2.GetY());
			PointF diff = new PointF(point2.X - touchDownPoint.X, point2.Y - touchDownPoint.Y);

			// touchDown is set even when the host returns no recipient, so the host is asked only
			// once per gesture.
			if (!touchDown)
			{
				touchDown = true;
				gestureRecipient = host.DetermineGestureRecipient(MapGestureType.Pan, point2,
					GetTouchLocation(e2), diff);

				if (gestureRecipient != null)
				{
					panInProgress = true;
					gestureRecipient.TouchPanStarted(GetTouchLocation(e2));
				}
			}

			if (gestureRecipient != null)
			{
				gestureRecipient.TouchPanMoved(point2, GetTouchLocation(e2), diff, 1);
			}

			return true;
		}

		public void OnShowPress(MotionEvent e)
		{
			
		}

		public bool OnSingleTapUp(MotionEvent e)
		{
			PointF untransformed = GetUntransformedLocation(e);
			PointF transformed = GetTouchLocation(e);

			// Example: a tap at tick 1000 followed by one at tick 1300, within 15 mm of it, is a
			// double tap; at tick 1600, or farther away, it is a new single tap. The double-tap
			// branch leaves lastTap and lastTapPoint unchanged.
			if (Environment.TickCount < lastTap + 500 && PolygonUtilities.CalculateDistance(lastTapPoint, transformed) < ScaledRendering.MM(15))
			{
				host.DetermineGestureRecipient(MapGestureType.DoubleTap, untransformed, transformed, null).TouchDoubleTap(transformed);
			}
			else
			{
				ITouchRecipient tap = host.DetermineGestureRecipient(MapGestureType.Tap, untransformed, transformed, null);
				ITouchRecipient doubleTap = host.DetermineGestureRecipient(MapGestureType.DoubleTap, untransformed, transformed, null);

				lastTap = Environment.TickCount;
				lastTapPoint = transformed;
				tap.TouchTap(transformed);
			}

			return true;
		}

		public bool OnScaleBegin(ScaleGestureDetector detector)
		{
			// After a two-finger long press, the rest of that two-finger gesture is not treated as
			// a pinch.
			if (ignoreScaleGesture)
			{
				return true;
			}

			// A pan already underway is ended so the gesture can switch to a pinch.
			if (touchDown && panInProgress)
			{
				StopCurrentGesture(lastTouchEvent);
			}

			if (!touchDown)
			{
				touchDown = true;
				PointF pt = GetTouchLocation(detector.FocusX, detector.FocusY);
				// The transformed focus is given to the host as both the raw and the transformed
				// point.
				gestureRecipient = host.DetermineGestureRecipient(MapGestureType.Pinch, pt, pt, null);
				if (gestureRecipient != null)
				{
					pinchInProgress = true;
					gestureRecipient.TouchPinchStarted(pt);

					touchPinchCumulativeScale = 1.0f;
				}
			}

			return true;
		}
		
		void OnLongDoublePressTimerTick(object sender, EventArgs e)
		{
			// Runs 600 ms after the second finger went down, unless that finger lifted first or
			// the pinch scale moved by 2% or more.
			longDoublePressTimer.Stop();

			ITouchRecipient recipient = host.DetermineGestureRecipient(MapGestureType.DoubleLongPress, touchFinger1Point, touchFinger1Point, null);
			// With no recipient, nothing is delivered and any pinch underway continues.
			if (recipient == null)
			{
				return;
			}

			// An active pinch is ended at scale 1 before the two-finger long press is delivered.
			if (pinchInProgress)
			{
				if (gestureRecipient != null)
				{
					pinchInProgress = false;
					gestureRecipient.TouchPinchStopped(1);
					gestureRecipient = null;
				}
			}

			recipient.TouchDoubleLongPress(touchFinger1Point, touchFinger2Point);
			ignoreScaleGesture = true;
		}

		public bool OnScale(ScaleGestureDetector detector)
		{
			if (pinchInProgress && gestureRecipient != null)
			{
				PointF focus = new PointF(detector.FocusX, detector.FocusY);
				PointF transformedFocus = GetTouchLocation(focus.X, focus.Y);
				// Example: step factors 1.01 then 1.02 give 1.0302, which passes the 1.02 limit
				// below and stops the two-finger long press timer.
				touchPinchCumulativeScale *= detector.ScaleFactor;
				if (!float.IsNaN(touchPinchCumulativeScale))
				{
					gestureRecipient.TouchPinchMoved(focus, transformedFocus, touchPinchCumulativeScale);
				}

				if (longDoublePressTimer.IsEnabled)
				{
					if (touchPinchCumulativeScale >= 1.02 || touchPinchCumulativeScale < 0.98)
					{
						longDoublePressTimer.Stop();
					}
				}
			}

			return true;
		}

		public void OnScaleEnd(ScaleGestureDetector detector)
		{
			if (pinchInProgress)
			{
				pinchInProgress = false;
				if (gestureRecipient != null)
				{
					// The last step's factor is folded in before the total is reported.
					touchPinchCumulativeScale *= detector.ScaleFactor;
					gestureRecipient.TouchPinchStopped(touchPinchCumulativeScale);
					gestureRecipient = null;
				}

				touchDown = false;
			}
		}
	}
}
