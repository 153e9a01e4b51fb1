/*
 * Hosts one navigation instrument at a time (track wheel, HSI or course correction indicator) and
 * turns touch gestures into changes of which instrument shows and where. The wheel is docked.
 * Dragging it above the bottom of the parent's map view turns it into a floating HSI that follows
 * the finger, keeps moving briefly after a fling and can be pinch-scaled. Dragging the HSI below
 * that edge docks it again as the wheel, and a tap switches between wheel and indicator. Each
 * change raises DisplayChanged so listeners can read FloatingOrigin and GetRequiredSize.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// A control that wraps the various navigation instruments and presents them
	/// in an interactive way.
	/// </summary>
	internal class DirectionIndicatorHost : InstrumentHostControl, ITouchAssistantHost, ITouchRecipient
	{
		#region Members

		/// <summary>
		/// Centre of the floating HSI in parent coordinates; pan handlers and the momentum timer
		/// move it, and FloatingOrigin exposes it.
		/// </summary>
		private PointF floatingOrigin = new PointF(9999, 9999);
		private DataManager dataManager;
		private NavigationServices navigationServices;
		private InstrumentOptions instrumentOptions;
		/// <summary>
		/// Size multiplier for the HSI only, applied in GetRequiredSize and kept between 0.6 and
		/// 2.0 by TouchPinchMoved.
		/// </summary>
		private float scaleFactor = 1.0f;
		private DirectionIndicatorDisplayStyle displayStyle;
		private WheelTrackInstrument wheel;
		private HsiInstrument hsi;
		private CourseCorrectionIndicator cci;
		private float startScaleFactor;
		private TouchAssistant ta;
		/// <summary>
		/// All three points are in parent coordinates. During a pan, dragStartPoint is where the
		/// finger started and dragOffset is the gap from the finger to the HSI centre. During a
		/// fling, dragStartPoint and dragFinishPoint are the animation's two ends.
		/// </summary>
		private PointF dragFinishPoint;
		private PointF dragStartPoint;
		private PointF dragOffset;
		private IndependentTimer momentumTimer;
		/// <summary>
		/// TickCount when the fling began and its length in milliseconds; each timer tick measures
		/// its progress against these.
		/// </summary>
		private int animationStart;
		private int animationDuration;
		
		#endregion

		#region Event Declarations


		// Gets raised whenever the display style changes
		public event EventHandler DisplayChanged;
		#endregion


		#region Methods

		/// <summary>
		/// Initializes a new instance of the DirectionIndicatorHost class.
		/// </summary>
		public DirectionIndicatorHost(DataManager dataManager, NavigationServices navigationServices,
			InstrumentOptions instrumentOptions)
		{
			this.dataManager = dataManager;
			this.navigationServices = navigationServices;
			this.instrumentOptions = instrumentOptions;

			this.ta = new TouchAssistant(this);

			// Ticks every 20 ms but does nothing until TouchPanStopped enables it for a fling.
			momentumTimer = new IndependentTimer(TimeSpan.FromMilliseconds(20));
			momentumTimer.Tick += OnMomentumTimerTick;

			// Built directly rather than through DisplayStyle, so construction neither raises
			// DisplayChanged nor disposes anything.
			wheel = new WheelTrackInstrument(navigationServices.CourseGuard, navigationServices.NavigationData, dataManager.MagneticDeclination, instrumentOptions);
			Instrument = wheel;
		}

		private void OnMomentumTimerTick(object sender, EventArgs e)
		{
			// Once the fling time has passed, the origin snaps exactly to the end point, so
			// rounding in the eased steps never leaves it short.
			int ticksElapsed = Environment.TickCount - animationStart;
			if (ticksElapsed > animationDuration)
			{
				momentumTimer.Stop();

				floatingOrigin = dragFinishPoint;

				OnDisplayChanged(EventArgs.Empty);
				IsAnimating = false;

				return;
			}

			float progress = (float)ticksElapsed / animationDuration;
			// A sine ease-out moves quickly at first and slows near the end. Example: 125 ms into
			// a 250 ms fling gives raw progress 0.5, eased to sin(π/4) ≈ 0.707, so the origin is
			// about 71% of the way along.
			progress = (float)Math.Sin(progress * Math.PI / 2);
			floatingOrigin = new PointF(dragStartPoint.X + (dragFinishPoint.X - dragStartPoint.X) * progress, dragStartPoint.Y + (dragFinishPoint.Y - dragStartPoint.Y) * progress);

			OnDisplayChanged(EventArgs.Empty);
		}

		private PointF LocationInParent(PointF location)
		{
			return new PointF(location.X + Left, location.Y + Top);
		}

		public void TouchPanStarted(PointF startPoint)
		{
			var startPointInParent = LocationInParent(startPoint);

			// Stopping the timer lets a new touch catch a flung HSI where it currently is.
			momentumTimer.IsEnabled = false;
			// This works around the slight mismatch between WheelTrackInstrument's center ball and our center to make things feel real nice
			if (DisplayStyle == DirectionIndicatorDisplayStyle.Hsi)
			{
				// Snaps the origin to the control's centre and records the finger's offset from
				// it, so the ball does not jump under the finger. Example: at Left 100, Top 50 and
				// 80×80, the centre is (140, 90); a touch at local (10, 20) is (110, 70) in the
				// parent, giving an offset of (30, 20).
				floatingOrigin = new PointF(Left + Width / 2, Top + Height / 2);
				dragOffset = new PointF(floatingOrigin.X - startPointInParent.X, floatingOrigin.Y - startPointInParent.Y);
			}

			dragStartPoint = LocationInParent(startPoint);
		}

		public void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
		{
			var parentRect = ((SkyDemonTopLevelLayout)Parent).MapView.Bounds;
			var currentPointInParent = LocationInParent(currentPoint);
			if (this.DisplayStyle == DirectionIndicatorDisplayStyle.Hsi)
			{
				var panDelta = new PointF(currentPointInParent.X - dragStartPoint.X, currentPointInParent.Y - dragStartPoint.Y);
				// This reduces to the current finger point plus dragOffset, so the centre keeps
				// the gap it had when the pan began.
				floatingOrigin = new PointF(dragStartPoint.X + panDelta.X + dragOffset.X, dragStartPoint.Y + panDelta.Y + dragOffset.Y);
				OnDisplayChanged(EventArgs.Empty);
				// Moving past the map view's bottom edge docks the instrument as the wheel.
				if (currentPointInParent.Y > parentRect.Bottom)
				{
					DisplayStyle = DirectionIndicatorDisplayStyle.Wheel;
					dragStartPoint = LocationInParent(currentPoint);
				}
			}
			else if (DisplayStyle == DirectionIndicatorDisplayStyle.Wheel)
			{
				// The wheel becomes the HSI only once the finger is a hit-test size above the
				// edge, while the HSI docks only below the edge. This gap stops the style from
				// flipping back and forth at the boundary. The zero offset centres the new ball on
				// the finger.
				if (currentPointInParent.Y < parentRect.Bottom - ScaledRendering.HitTestSize)
				{
					floatingOrigin = currentPointInParent;
					dragStartPoint = currentPointInParent;
					dragOffset = new PointF();
					DisplayStyle = DirectionIndicatorDisplayStyle.Hsi;
				}
			}
		}

		public void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
		{
			if (DisplayStyle == DirectionIndicatorDisplayStyle.Hsi)
			{
				// The velocity is scaled to a throw distance and its sign is flipped. Only a throw
				// over 15 on either axis starts a 250 ms fling. Example: a velocity of (200, −100)
				// becomes (−30, 15); |−30| exceeds 15, so the HSI glides 30 left and 15 down.
				velocity.X *= -0.15f;
				velocity.Y *= -0.15f;
				if (Math.Abs(velocity.X) > 15 || Math.Abs(velocity.Y) > 15)
				{
					dragStartPoint = floatingOrigin;
					dragFinishPoint = new PointF(dragStartPoint.X + velocity.X, dragStartPoint.Y + velocity.Y);
					animationStart = Environment.TickCount;
					animationDuration = 250;
					momentumTimer.IsEnabled = true;
					IsAnimating = true;
				}
			}
		}

		public void TouchPinchStarted(PointF startPoint)
		{
			if (DisplayStyle == DirectionIndicatorDisplayStyle.Hsi)
			{
				startScaleFactor = scaleFactor;
				IsAnimating = true;
			}
		}

		public void TouchPinchMoved(PointF untransformedCurrentPoint, PointF currentPoint, float currentScale)
		{
			if (DisplayStyle == DirectionIndicatorDisplayStyle.Hsi)
			{
				// Scales relative to the size at pinch start, not cumulatively. Example: a start
				// of 1.0 and a pinch of 2.5 gives 2.5, clamped to 2.0; 0.4 gives 0.4, raised to
				// 0.6.
				scaleFactor = startScaleFactor * currentScale;
				scaleFactor = Math.Min(scaleFactor, 2.0f);
				scaleFactor = Math.Max(scaleFactor, 0.6f);
				OnDisplayChanged(EventArgs.Empty);
			}
		}

		public void TouchPinchStopped(float finalScale)
		{
			if (DisplayStyle == DirectionIndicatorDisplayStyle.Hsi)
				IsAnimating = false;
		}

		public void TouchRotateStarted()
		{
		}

		public void TouchRotateMoved(float currentRotation)
		{
		}

		public void TouchRotateStopped(float finalRotation)
		{
		}

		public void TouchTap(PointF point)
		{
			// Rounded to whole pixels before the tap is handled.
			OnTap(Point.Round(point));
		}

		public void TouchDoubleTap(PointF point)
		{
		}

		public void TouchLongPress(PointF point)
		{
		}

		public void TouchDoubleLongPress(PointF p1, PointF p2)
		{
		}

		public void TouchSwipe(SwipeDirection direction)
		{
		}

		public bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			// Pan is not in this list; only tap, pinch and rotate are reported as wanted.
			return (type == MapGestureType.Tap || type == MapGestureType.Pinch || type == MapGestureType.Rotate);
		}

		public ITouchRecipient DetermineGestureRecipient(MapGestureType gestureType, PointF untransformedLocation, PointF location, object data)
		{
			return this;
		}

		public void OnTransformTouchCoordinates(ref PointF location)
		{
		}

		public RectangleF Bounds
		{
			get { return new RectangleF(0, 0, Width, Height); }
		}

		public override bool OnTouchEvent(Android.Views.MotionEvent e)
		{
			// Only the first down event is hit-tested against a circle of radius half the width.
			// Returning false for it lets the touch fall through to views beneath. Example: in a
			// 100-wide control, a touch at (95, 95) is about 63.6 from (50, 50), beyond 50, so it
			// is rejected.
			if (e.Action == Android.Views.MotionEventActions.Down)
			{
				var point = new PointF(e.GetX(), e.GetY());

				if (DisplayStyle == DirectionIndicatorDisplayStyle.Hsi)
				{
					// Touch points outside the floating "ball" are rejected early
					// so that no gesture can be recognised.
					if (PolygonUtilities.CalculateDistance(point, new PointF(Bounds.Width / 2, Bounds.Height / 2)) > Bounds.Width / 2)
						return false;
				}
				else if (DisplayStyle == DirectionIndicatorDisplayStyle.Wheel)
				{
					// Reject touch points outside the circle so they'll just be passed to the layer below
					if (PolygonUtilities.CalculateDistance(point, new PointF(Bounds.Width / 2, Bounds.Width / 2)) > Bounds.Width / 2)
						return false;
				}
			}

			return ta.OnTouchEvent(e);
		}

		public PointF FloatingOrigin
		{
			get { return floatingOrigin; }
		}

		protected virtual void OnDisplayChanged(EventArgs e)
		{
			if (DisplayChanged != null)
				DisplayChanged(this, e);
		}

		public DirectionIndicatorDisplayStyle DisplayStyle
		{
			get
			{
				return displayStyle;
			}
			set
			{
				// Setting the same style does nothing. Otherwise the new instrument is created if
				// needed and the others are released.
				if (value != displayStyle)
				{
					displayStyle = value;

					// The old instrument is disposed only after its replacement is installed, so
					// the host never holds a disposed instrument.
					var oldInstrument = Instrument;

					if (displayStyle == DirectionIndicatorDisplayStyle.Wheel)
					{
						if (wheel == null)
							wheel = new WheelTrackInstrument(navigationServices.CourseGuard, navigationServices.NavigationData, dataManager.MagneticDeclination, instrumentOptions);
						Instrument = wheel;
						cci = null;
						hsi = null;
					}
					else if (displayStyle == DirectionIndicatorDisplayStyle.Hsi)
					{
						if (hsi == null)
							hsi = new HsiInstrument(navigationServices, instrumentOptions, dataManager.MagneticDeclination);
						Instrument = hsi;
						wheel = null;
						cci = null;
					}
					else if (displayStyle == DirectionIndicatorDisplayStyle.Cci)
					{
						if (cci == null)
							cci = new CourseCorrectionIndicator(navigationServices.CourseGuard, navigationServices.NavigationData, instrumentOptions);
						Instrument = cci;
						hsi = null;
						wheel = null;
					}
					else
					{
						// The enum value was already stored before this throw, so displayStyle can
						// differ from the instrument in use.
						throw new NotSupportedException();
					}

					if (oldInstrument != null)
						oldInstrument.Dispose();

					OnDisplayChanged(EventArgs.Empty);
				}
			}
		}

		public override Size GetRequiredSize(Size availableSize, DrawingContext context)
		{
			var size = base.GetRequiredSize(availableSize, context);
			if (DisplayStyle == DirectionIndicatorDisplayStyle.Hsi)
			{
				// Only the HSI is scaled, and the result is truncated. Example: a base of 200×200
				// at scale 1.5 gives 300×300; at 0.65 it gives 130×130.
				size.Width = (int)((float)size.Width * scaleFactor);
				size.Height = (int)((float)size.Height * scaleFactor);
			}
			return size;
		}

		protected override void OnTap(PointF point)
		{
			// Tap toggles between wheel and course correction indicator; a tap on the HSI is
			// ignored.
			switch (DisplayStyle)
			{
				case DirectionIndicatorDisplayStyle.Wheel:
					DisplayStyle = DirectionIndicatorDisplayStyle.Cci;
					break;
				case DirectionIndicatorDisplayStyle.Cci:
					DisplayStyle = DirectionIndicatorDisplayStyle.Wheel;
					break;
			}
		}
		#endregion
	}
}
