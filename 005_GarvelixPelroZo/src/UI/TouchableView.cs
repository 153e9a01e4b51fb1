/*
 * Runs left-button press, move and release through a small state machine that calls
 * ITouchRecipient methods. OnMouseDown records the press point and takes capture. OnMouseMove
 * waits until the pointer leaves the system drag rectangle, then starts a pan (Slide) or a swipe
 * (Flick) according to MoveGestureType. OnMouseUp turns an unmoved press into a tap or double tap
 * and ends any pan. Two static timers are shared by all instances: one fires the long press after
 * LongPressDelay, and the other polls whether the captured view still holds capture. The static
 * captureControl says which view owns the current press, and movements buffers recent pan steps so
 * a velocity can be worked out on release.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

using DashStyle = System.Drawing.Drawing2D.DashStyle;

namespace Garvelix.PelroZo.UI.Primitives
{
	/// <summary>
	/// Turns mouse input into tap, double tap, long press, pan and swipe. Each gesture goes to the
	/// recipient returned by DetermineGestureRecipient, which by default is this view. This is the
	/// desktop form; the Android program uses Garvelix.PelroZo.UI.TouchableView (TouchableView.Mobile.cs).
	/// </summary>
	internal class TouchableView : Control, ITouchRecipient
	{
		/// <summary>
		/// (-1,-1) marks that no drag is active; OnMouseMove ignores movement while it holds this
		/// value, and release, focus loss and a recognised swipe all reset it.
		/// </summary>
		private Point dragStartPoint = new Point(-1, -1);
		/// <summary>
		/// Previous pointer position during a pan; each move's step is measured from here.
		/// </summary>
		private Point dragLastPoint;
		private Point lastTapPoint;
		private bool enableGestures = true;
		/// <summary>
		/// Tick count of the last single tap, compared on release with DoubleClickTime to detect a
		/// double tap.
		/// </summary>
		private int lastTap = int.MinValue;
		/// <summary>
		/// True from a left press until that press becomes a pan, swipe, long press or tap; a long
		/// press or tap can fire only while it is true.
		/// </summary>
		private bool waitingForGesture = false;
		/// <summary>
		/// Recipient chosen when a pan or swipe starts; while it is non-null a move gesture is in
		/// progress and it gets the move and stop calls.
		/// </summary>
		private ITouchRecipient touchRecipient;
		private MoveGestureType moveGestureType;

		/// <summary>
		/// In milliseconds, and shared by every instance because the long-press timer is static.
		/// </summary>
		private static int longPressDelay = 800;
		/// <summary>
		/// The view whose press currently drives the shared timers; one static slot is enough
		/// because only one control holds mouse capture at a time.
		/// </summary>
		private static TouchableView captureControl;
		private static Timer mouseLostCaptureTimer;
		private static Timer mouseLongPressTimer;

		/// <summary>
		/// Time-stamped pan steps (tick count, pixel delta), shared across instances and cleared on
		/// each new left press.
		/// </summary>
		private static List<KeyValuePair<int, PointF>> movements;
		public event EventHandler<GestureEventArgs> Gesture;

		public TouchableView()
		{
			// Double buffering and repainting on resize keep Draw from flickering as the control
			// is redrawn.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

			// The first instance creates the timers and later ones reuse them; the Tick handlers
			// belong to that first view but act only through static state.
			if (mouseLostCaptureTimer == null)
			{
				mouseLostCaptureTimer = new Timer();
				// Every 100 ms this checks whether the captured view still has capture.
				mouseLostCaptureTimer.Interval = 100;
				mouseLostCaptureTimer.Tick += OnMouseLostCaptureTimerTick;
			}
			if (mouseLongPressTimer == null)
			{
				mouseLongPressTimer = new Timer();
				mouseLongPressTimer.Interval = LongPressDelay; ;
				mouseLongPressTimer.Tick += OnMouseLongPressTimerTick;
			}
		}

		/// <summary>
		/// Override this to provide drawing on the canvas.
		/// </summary>
		/// <param name="context">The drawing context for the relevant invalid rectangle only.</param>
		protected virtual void Draw(DrawingContext context)
		{ }

		/// <summary>
		/// Wraps the Draw delegation.
		/// </summary>
		protected sealed override void OnPaint(PaintEventArgs e)
		{
			// Antialiasing is set before Draw, so every override paints smoothly.
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			// The context wraps this paint's Graphics and is disposed as soon as Draw returns, so
			// overrides must not keep it.
			using (DrawingContext context = new DrawingContext(e.Graphics))
			{
				Draw(context);
			}

			base.OnPaint(e);
		}

		public void SetBackgroundColor(Color color)
		{
			BackColor = color;
		}

		public void Layout(Rectangle bounds)
		{
			SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
		}

		protected sealed override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			OnResize();
		}

		/// <summary>
		/// Override this to handle the resizing of the canvas.
		/// </summary>
		protected virtual void OnResize()
		{ }

		/// <summary>
		/// Transforms a location to take into account this particular control's coordinate system.
		/// </summary>
		public virtual void OnTransformTouchCoordinates(ref PointF location)
		{ }

		private PointF GetTransformedLocation(PointF location)
		{
			// location is a copy of the caller's point, so overrides change only the returned
			// value.
			OnTransformTouchCoordinates(ref location);
			return location;
		}

		public void RequestRedraw()
		{
			Invalidate();
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public static int LongPressDelay
		{
			get
			{
				return longPressDelay;
			}
			set
			{
				// The shared timer is updated as well, so the new delay applies to every view.
				longPressDelay = value;
				if (mouseLongPressTimer != null)
				{
					mouseLongPressTimer.Interval = value;
				}
			}
		}

		protected virtual void OnGesture(GestureEventArgs e)
		{
			if (Gesture != null)
			{
				Gesture(this, e);
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public MoveGestureType MoveGestureType
		{
			get
			{
				return moveGestureType;
			}
			set
			{
				moveGestureType = value;
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			// Escape key cancels mouse capture.
			if (e.KeyCode == Keys.Escape && Capture)
			{
				Capture = false;
			}
		}

		protected override void OnMouseCaptureChanged(EventArgs e)
		{
			base.OnMouseCaptureChanged(e);

			if (IsDisposed)
				return;

			// Losing capture supplies no coordinates, so the current cursor position becomes the
			// end point of any pan.
			FinishLongGestureIfNecessary(PointToClient(Cursor.Position));
		}

		private void OnMouseLostCaptureTimerTick(object sender, EventArgs e)
		{
			// Once the captured view reports that it lost capture, polling stops and LoseCapture
			// ends that view's press.
			if (!captureControl.Capture)
			{
				mouseLostCaptureTimer.Enabled = false;
				LoseCapture();
			}
		}

		private void OnMouseLongPressTimerTick(object sender, EventArgs e)
		{
			// A long press fires at most once per press; only SetCaptured turns the timer back on.
			mouseLongPressTimer.Enabled = false;

			// A long press needs the view still captured and the press not yet turned into a pan,
			// swipe or tap.
			if (captureControl != null && captureControl.Capture && captureControl.waitingForGesture)
			{
				Point location = captureControl.dragStartPoint;
				PointF transformedLocation = captureControl.GetTransformedLocation(captureControl.dragStartPoint);

				captureControl.DetermineGestureRecipient(MapGestureType.LongPress, location, transformedLocation, null).TouchLongPress(transformedLocation);

				// Checked again because the recipient's handler can run code that clears
				// captureControl.
				if (captureControl != null)
				{
					captureControl.waitingForGesture = false;
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool EnableGestures
		{
			get
			{
				return enableGestures;
			}
			set
			{
				enableGestures = value;
			}
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);

			// Cancel any current drag event.
			dragStartPoint = new Point(-1, -1);
		}


		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);


			if (e.Button == MouseButtons.Left)
			{
				// Taking focus on a left press lets key handling, such as Escape releasing
				// capture, reach this view.
				Focus();
			}

			if (e.Button == MouseButtons.Left && EnableGestures)
			{
				// Any recipient left from an earlier pan is dropped before a new press starts.
				EnsureNoTouchRecipient();
				waitingForGesture = true;

				dragStartPoint = new Point(e.X, e.Y);
				dragLastPoint = dragStartPoint;

				// The shared buffer is created on first use and reused, so it holds only the
				// newest press's steps.
				if (movements == null)
				{
					movements = new List<KeyValuePair<int, PointF>>();
				}
				else
				{
					movements.Clear();
				}
			}

			// Capture is taken for any button, and SetCaptured restarts the long-press countdown,
			// but only a left press sets waitingForGesture.
			if (!Capture)
			{
				Capture = true;
			}
			if (Capture)
			{
				SetCaptured(this);
			}
		}

		private void EnsureNoTouchRecipient()
		{
			if (touchRecipient != null)
			{
				touchRecipient = null;
			}
		}

		private static void SetCaptured(TouchableView control)
		{
			if (captureControl != null)
			{
				// The previous owner is ended first, which finishes its pan through
				// OnMouseCaptureChanged.
				LoseCapture();
			}

			captureControl = control;

			// Check shortly to make sure control still has capture.
			mouseLostCaptureTimer.Enabled = true;
			// Turning the timer off and on again restarts the countdown from zero for this press.
			mouseLongPressTimer.Enabled = false;
			mouseLongPressTimer.Enabled = true;
		}

		private static void LoseCapture()
		{
			if (captureControl != null)
			{
				mouseLongPressTimer.Enabled = false;
				// Calling the view's capture-change handler directly makes it finish any pan at
				// the cursor position.
				captureControl.OnMouseCaptureChanged(EventArgs.Empty);
				captureControl = null;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// Mouse pan
			if (e.Button == MouseButtons.Left && dragStartPoint != new Point(-1, -1))
			{
				if (waitingForGesture)
				{
					// Check if we have moved away from where we started. If so, start a pan gesture.
					RectangleF dragBounds = new Rectangle(dragStartPoint.X, dragStartPoint.Y, 0, 0);
					// Inflate adds DragSize on every side of the zero-size rectangle, so with a
					// 4x4 drag size the pointer can move about 4 px each way before a gesture
					// starts.
					dragBounds.Inflate(SystemInformation.DragSize);

					if (!dragBounds.Contains(e.X, e.Y))
					{
						// The last point still equals the press point here, because dragLastPoint
						// moves only during a Slide pan.
						PointF delta = new PointF(e.X - dragLastPoint.X, e.Y - dragLastPoint.Y);
						if (MoveGestureType == MoveGestureType.Slide)
						{
							Point location = this.dragStartPoint;
							PointF transformedLocation = GetTransformedLocation(dragStartPoint);
							touchRecipient = DetermineGestureRecipient(MapGestureType.Pan, location, transformedLocation, delta);
							// The pan start is reported at the press point, not where the
							// threshold was crossed.
							touchRecipient.TouchPanStarted(GetTransformedLocation(dragStartPoint));
						}
						else if (MoveGestureType == MoveGestureType.Flick)
						{
							Point location = this.dragStartPoint;
							PointF transformedLocation = GetTransformedLocation(dragStartPoint);
							// For a flick only the recipient is chosen here; TouchSwipe is called
							// later, once a direction is clear.
							touchRecipient = DetermineGestureRecipient(MapGestureType.Swipe, location, transformedLocation, delta);
						}

						// Clearing the flag cancels the pending long press and the tap on release.
						waitingForGesture = false;
					}
				}
				// Pan
				if (touchRecipient != null)
				{
					if (MoveGestureType == MoveGestureType.Slide)
					{
						PointF delta = new PointF(e.X - dragLastPoint.X, e.Y - dragLastPoint.Y);
						// Each step is time-stamped for CalculateSpeed, and dragLastPoint moves on
						// so the next step is incremental.
						movements.Add(new KeyValuePair<int, PointF>(Environment.TickCount, delta));

						dragLastPoint = new Point(e.X, e.Y);
						// The recipient gets the total offset from the press point, not the last
						// step.
						delta = new PointF(e.X - dragStartPoint.X, e.Y - dragStartPoint.Y);
						PointF point = new PointF(e.X, e.Y);
						touchRecipient.TouchPanMoved(point, GetTransformedLocation(point), delta, 1);
					}
					else if (MoveGestureType == MoveGestureType.Flick)
					{
						// distance is ScaledRendering.DotsPerInch in pixels; with 96, an upward
						// swipe needs more than 96 px up and no more than 48 px sideways.
						float distance = ScaledRendering.DotsPerInch;
						// -1 marks that no direction has been found yet; if no band matches, later
						// moves keep checking.
						SwipeDirection direction = (SwipeDirection)(-1);
						if (e.Y < dragStartPoint.Y - distance && Math.Abs(e.X - dragStartPoint.X) <= distance / 2)
							direction = SwipeDirection.Up;
						else if (e.Y > dragStartPoint.Y + distance && Math.Abs(e.X - dragStartPoint.X) <= distance / 2)
							direction = SwipeDirection.Down;
						else if (e.X < dragStartPoint.X - distance && Math.Abs(e.Y - dragStartPoint.Y) <= distance / 2)
							direction = SwipeDirection.Left;
						else if (e.X > dragStartPoint.X + distance && Math.Abs(e.Y - dragStartPoint.Y) <= distance / 2)
							direction = SwipeDirection.Right;

						if (direction != (SwipeDirection)(-1))
						{
							// Releasing capture runs FinishLongGestureIfNecessary, which sends
							// TouchPanStopped and clears touchRecipient, so the recipient is kept
							// in a local first.
							dragStartPoint = new Point(-1, -1);
							ITouchRecipient recipient = touchRecipient;
							Capture = false;
							recipient.TouchSwipe(direction);
							touchRecipient = null;
						}
					}
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			if (EnableGestures)
			{
				// Cancel current long-press if it's not going to occur anyway.
				if (object.ReferenceEquals(captureControl, this))
				{
					// Releasing capture here already ends a pan at the cursor through
					// OnMouseCaptureChanged; the later call finishes one only if that did not
					// happen.
					mouseLostCaptureTimer.Enabled = false;

					captureControl = null;
					Capture = false;

					FinishLongGestureIfNecessary(new PointF(e.X, e.Y));
				}

				// Gesture?
				if (e.Button == MouseButtons.Left && waitingForGesture)
				{
					// Tap (or double tap)
					if (Environment.TickCount < lastTap + SystemInformation.DoubleClickTime &&
						(PolygonUtilities.CalculateDistance(lastTapPoint, dragStartPoint) < SystemInformation.DoubleClickSize.Width))
					{
						// A double tap is a release within DoubleClickTime of the last single tap
						// and closer to it than DoubleClickSize.Width; a double tap leaves lastTap
						// unchanged.
						Point location = this.dragStartPoint;
						PointF transformedLocation = GetTransformedLocation(dragStartPoint);
						DetermineGestureRecipient(MapGestureType.DoubleTap, location, transformedLocation, null).TouchDoubleTap(GetTransformedLocation(dragStartPoint));
					}
					else
					{
						// A single tap records its time and point for the next double-tap check.
						Point location = this.dragStartPoint;
						PointF transformedLocation = GetTransformedLocation(dragStartPoint);
						DetermineGestureRecipient(MapGestureType.Tap, location, transformedLocation, null).TouchTap(GetTransformedLocation(dragStartPoint));

						lastTap = Environment.TickCount;
						lastTapPoint = dragStartPoint;
					}

					waitingForGesture = false;
				}

				// Any button release ends the drag.
				dragStartPoint = new Point(-1, -1);
			}
		}

		/// <summary>
		/// Ends a move gesture whenever touchRecipient is set, including a flick whose swipe never
		/// fired: it logs the last step, measures velocity over the last 250 ms and sends the total
		/// offset from the press point.
		/// </summary>
		private void FinishLongGestureIfNecessary(PointF point)
		{
			if (touchRecipient != null)
			{
				PointF delta = new PointF(point.X - dragLastPoint.X, point.Y - dragLastPoint.Y);
				movements.Add(new KeyValuePair<int, PointF>(Environment.TickCount, delta));

				PointF velocity = CalculateSpeed(250);
				PointF pointDelta = new PointF(point.X - dragStartPoint.X, point.Y - dragStartPoint.Y);

				touchRecipient.TouchPanStopped(GetTransformedLocation(point), pointDelta, velocity, 1);
				touchRecipient = null;
			}
		}

		/// <summary>
		/// Walks the buffer from newest to oldest, summing steps younger than milliseconds, then
		/// stretches that sum to the full window. With 250, 30 px over entries up to 100 ms old
		/// gives 30*250/100 = 75 px, and 75 / 0.25 s = 300 px/s.
		/// </summary>
		private PointF CalculateSpeed(int milliseconds)
		{
			int now = Environment.TickCount;

			PointF totalDistance = new PointF(0.0f, 0.0f);
			int elapsed = 0;
			for (int i = movements.Count - 1; i >= 0; i--)
			{
				KeyValuePair<int, PointF> movement = movements[i];

				int age = now - movement.Key;

				if (age >= milliseconds)
					break;

				totalDistance.X += movement.Value.X;
				totalDistance.Y += movement.Value.Y;
				elapsed = age;
			}


			if (totalDistance.X == 0.0f && totalDistance.Y == 0.0f)
				return PointF.Empty;

			// elapsed is the age of the oldest step counted; if every counted step is from this
			// same tick, there is no time span to divide by.
			if (elapsed == 0)
				return PointF.Empty;

			if (elapsed < milliseconds)
			{
				totalDistance.X = totalDistance.X * ((float)milliseconds / elapsed);
				totalDistance.Y = totalDistance.Y * ((float)milliseconds / elapsed);
			}

			float seconds = milliseconds / 1000.0f;
			return new PointF(totalDistance.X / seconds, totalDistance.Y / seconds);
		}

		#region ITouchRecipient members

		/// <summary>
		/// By default every gesture goes to this view; overrides can pick another recipient from
		/// the location and the data.
		/// </summary>
		public virtual ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF untransformedLocation, PointF location, object data)
		{
			return this;
		}

		public virtual void TouchPanStarted(PointF startPoint)
		{ }

		public virtual void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
		{ }

		public virtual void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{ }

		public virtual void TouchPinchStarted(PointF startPoint)
		{ }

		public virtual void TouchPinchMoved(PointF untransformedCurrentPoint, PointF transformedCurrentPoint, float currentScale)
		{ }

		public virtual void TouchPinchStopped(float finalScale)
		{ }

		public virtual void TouchTap(PointF point)
		{ }

		public virtual void TouchDoubleTap(PointF point)
		{ }

		public virtual void TouchLongPress(PointF point)
		{ }

		public virtual void TouchDoubleLongPress(PointF p1, PointF p2)
		{ }

		/// <summary>
		/// A swipe that lands on this view is passed on to Gesture subscribers.
		/// </summary>
		public virtual void TouchSwipe(SwipeDirection direction)
		{
			this.OnGesture(new GestureEventArgs(direction));
		}

		/// <summary>
		/// By default every gesture is accepted.
		/// </summary>
		public virtual bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			return true;
		}

		#endregion

	}
}
