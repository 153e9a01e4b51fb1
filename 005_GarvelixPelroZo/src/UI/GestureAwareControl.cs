namespace Garvelix.PelroZo.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Garvelix.PelroZo.Mapping;
    using Garvelix.PelroZo.Drawing;

    /// <summary>
    /// This class extends a control to handle gestures.
    /// Pass on ITouchRecipient method calls to another ITouchRecipient, if required.
    /// </summary>
    internal class GestureAwareControl : Control, ITouchRecipient
    {
        /// <summary>
        /// The point where the mouse button was pressed down, or -1, -1 if the mouse button is not pressed.
        /// </summary>
        private Point dragStartPoint = new Point(-1, -1);
        /// <summary>
        /// The last position of the mouse while dragging.
        /// </summary>
        private Point dragLastPoint;
        /// <summary>
        /// The time of the last tap (in ms) - used to determine double taps.
        /// </summary>
        private int lastTap = int.MinValue;
        /// <summary>
        /// The point of the last tap - used to determine double taps.
        /// </summary>
        private Point lastTapPoint;
        /// <summary>
        /// Whether this control responds to gestures at all.
        /// </summary>
        private bool enableGestures = false;
        /// <summary>
        /// Whether we are waiting for a gesture to be identified.
        /// </summary>
        private bool waitingForGesture = false;
        /// <summary>
        /// The control that would like touch events, or null.
        /// </summary>
        private ITouchRecipient touchRecipient = null;
        /// <summary>
        /// The control that has captured mouse events.
        /// </summary>
        private static GestureAwareControl captureControl;
        /// <summary>
        /// A timer that checks whether mouse capture has been lost.
        /// </summary>
        private static Timer mouseLostCaptureTimer;
        /// <summary>
        /// Shared by every gesture aware control, like the capture timer, since only one control
        /// can hold the mouse capture at a time.
        /// </summary>
        private static Timer mouseLongPressTimer;
        /// <summary>
        /// Each entry is a tick count paired with the movement since the previous sample;
        /// CalculateSpeed walks it backwards to estimate the release velocity.
        /// </summary>
        private static List<KeyValuePair<int, PointF>> movements;
        /// <summary>
        /// Milliseconds a press must stay inside the drag rectangle before it counts as a long
        /// press.
        /// </summary>
        private static int longPressDelay = 800;
        private MoveGestureType moveGestureType = MoveGestureType.DragMap;

        /// <summary>
        /// Initialise this control.
        /// </summary>
        public GestureAwareControl()
        {
            // The timers are static, so only the first control constructed creates them and its
            // Tick handlers are the ones attached. Those handlers work through the static
            // captureControl rather than their own instance.
            if (mouseLostCaptureTimer == null)
            {
                GestureAwareControl.mouseLostCaptureTimer = new Timer();
                GestureAwareControl.mouseLostCaptureTimer.Interval = 100;
                GestureAwareControl.mouseLostCaptureTimer.Tick += this.OnMouseLostCaptureTimerTick;
            }
            if (mouseLongPressTimer == null)
            {
                GestureAwareControl.mouseLongPressTimer = new Timer();
                // Takes the current static delay; later changes go through the LongPressDelay
                // setter, which updates this timer directly.
                GestureAwareControl.mouseLongPressTimer.Interval = GestureAwareControl.LongPressDelay;
                GestureAwareControl.mouseLongPressTimer.Tick += this.OnMouseLongPressTimerTick;
            }
        }

        /// <summary>
        /// Touch points go through this hook before they reach recipients, so an override can map
        /// client coordinates into another space. The untransformed point is passed alongside where
        /// both are needed.
        /// </summary>
        public virtual void OnTransformTouchCoordinates(ref PointF location)
        {
            // Do nothing by default
        }

        private PointF GetTransformedLocation(PointF location)
        {
            this.OnTransformTouchCoordinates(ref location);
            return location;
        }

        /// <summary>
        /// Request a redraw.
        /// </summary>
        public void RequestRedraw()
        {
            this.Invalidate();
        }

        /// <summary>
        /// Gets or sets the delay before a mouse down event is interpretted
        /// as a long press event, in milliseconds.
        /// </summary>
        /// <remarks>
        /// Note that this is a global setting for all gesture
        /// aware controls.
        /// </remarks>
        [
            DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public static int LongPressDelay
        {
            get
            {
                return GestureAwareControl.longPressDelay;
            }
            set
            {
                GestureAwareControl.longPressDelay = value;

                // The timer exists only after the first control is constructed, so a delay set
                // before that is just stored and picked up when the timer is created.
                if (mouseLongPressTimer != null)
                {
                    mouseLongPressTimer.Interval = value;
                }
            }
        }

        // A simple swipe gesture - single finger moved a certain distance quickly and then stopped quickly
        public event EventHandler<GestureEventArgs> Gesture;

        protected virtual void OnGesture(GestureEventArgs e)
        {
            if (this.Gesture != null)
            {
                this.Gesture(this, e);
            }
        }

        /// <summary>
        /// Specifies whether you want the panning to go "bump" when moving (like dragging the map),
        /// or if you prefer a more fluid motion (like flicking through lists on iPhone).
        /// </summary>
        [
            DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public MoveGestureType MoveGestureType
        {
            get
            {
                return this.moveGestureType;
            }
            set
            {
                this.moveGestureType = value;
            }
        }

        /// <summary>
        /// If the user presses on the keyboard while we are capturing the mouse, escape stops capturing.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape && this.Capture == true)
            {
                this.Capture = false;
            }
        }

        /// <summary>
        /// Called when the mouse loses capture. Forward this on to our receiver if there is one.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            base.OnMouseCaptureChanged(e);
            // Capture can change while the control is being torn down, and PointToClient would
            // fail on a disposed control.
            if (this.IsDisposed)
            {
                return;
            }

            // Losing capture ends any drag with a release at the current cursor position, so the
            // recipient still gets TouchPanStopped and a fling speed.
            FinishLongGestureIfNecessary(this.PointToClient(Cursor.Position));
        }

        /// <summary>
        /// A timer event fired - check we haven't "lost" capture.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLostCaptureTimerTick(object sender, EventArgs e)
        {
            // Capture can be taken away without a reliable capture-changed notification, so this
            // poll every 100 ms notices it and ends the gesture through LoseCapture.
            if (GestureAwareControl.captureControl.Capture == false)
            {
                GestureAwareControl.mouseLostCaptureTimer.Enabled = false;
                GestureAwareControl.LoseCapture();
            }
        }

        /// <summary>
        /// A long press event detected - invoke the appropriate method.
        /// </summary>
        private void OnMouseLongPressTimerTick(object sender, EventArgs e)
        {
            // One shot: it is disabled first so that a single press produces at most one long
            // press.
            GestureAwareControl.mouseLongPressTimer.Enabled = false;
            // A long press only counts if the button is still held and no tap or pan has been
            // identified yet.
            if (GestureAwareControl.captureControl != null && GestureAwareControl.captureControl.Capture == true 
                && GestureAwareControl.captureControl.waitingForGesture == true)
            {
                Point untransformedLocation = captureControl.dragStartPoint;
                // Uses the capturing control's transform hook, since the timer handler is bound to
                // whichever control created the timer.
                PointF location = captureControl.GetTransformedLocation((PointF)captureControl.dragStartPoint);
                ITouchRecipient touchTarget = GestureAwareControl.captureControl.DetermineGestureRecipient(
                    MapGestureType.LongPress, (PointF)untransformedLocation, location, null);
                touchTarget.TouchLongPress(location);

                // The recipient's handler may end the capture and clear captureControl, so it is
                // checked again before being used.
                if (GestureAwareControl.captureControl != null)
                {
                    GestureAwareControl.captureControl.waitingForGesture = false;
                }
            }
        }

        /// <summary>
        /// Set this to true if you would like the control to make the appropriate calls
        /// on MapView that will cause it to pan, zoom, etc.
        /// </summary>
        [
            DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public bool EnableGestures
        {
            get
            {
                return this.enableGestures;
            }
            set
            {
                this.enableGestures = value;
            }
        }

        /// <summary>
        /// Cancel any ongoing gestures when the control loses focus.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Marks that no drag is in progress, so later moves are ignored until the next mouse
            // down.
            this.dragStartPoint = new Point(-1, -1);
        }

        /// <summary>
        /// When the mouse button is pressed, we know a gesture is in progress (but not what the gesture is yet).
        /// A timer starts that will generate a long press gesture if the user is idle for a while.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                this.Focus();
            }

            // Gesture state is reset only for left presses while gestures are on. Capture below is
            // still taken for any button.
            if (e.Button == MouseButtons.Left && this.EnableGestures == true)
            {
                // A new press starts a new gesture, so any recipient left over from an earlier pan
                // is dropped.
                this.EnsureNoTouchRecipient();
                this.waitingForGesture = true;
                this.dragStartPoint = new Point(e.X, e.Y);
                this.dragLastPoint = this.dragStartPoint;
                if (movements == null)
                {
                    movements = new List<KeyValuePair<int, PointF>>();
                }
                else
                {
                    // The movement history is static and shared, so it is cleared on each press to
                    // keep an old drag out of the speed estimate.
                    movements.Clear();
                }
            }
            if (this.Capture == false)
            {
                this.Capture = true;
            }
            if (this.Capture == true)
            {
                // Records this control as the static capture owner and restarts the long press
                // countdown.
                GestureAwareControl.SetCaptured(this);
            }
        }

        private void EnsureNoTouchRecipient()
        {
            if (this.touchRecipient != null)
            {
                this.touchRecipient = null;
            }
        }

        private static void SetCaptured(GestureAwareControl control)
        {
            // Only one control can own the capture, so the previous owner is notified and its
            // gesture is finished first.
            if (captureControl != null)
            {
                LoseCapture();
            }
            captureControl = control;
            mouseLostCaptureTimer.Enabled = true;
            // Switching off and on again restarts the interval, so the long press delay counts
            // from this press rather than an earlier one.
            mouseLongPressTimer.Enabled = false;
            mouseLongPressTimer.Enabled = true;
        }

        private static void LoseCapture()
        {
            if (captureControl != null)
            {
                GestureAwareControl.mouseLongPressTimer.Enabled = false;
                // Runs before captureControl is cleared, so the old owner ends its drag while it
                // is still the recorded owner.
                GestureAwareControl.captureControl.OnMouseCaptureChanged(EventArgs.Empty);
                GestureAwareControl.captureControl = null;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.Button == MouseButtons.Left && this.dragStartPoint != new Point(-1, -1))
            {
                if (this.waitingForGesture == true)
                {
                    // If we moved outside the drag start rect, 
                    // set up a pan gesture
                    RectangleF dragStartRect = new Rectangle(this.dragStartPoint.X, this.dragStartPoint.Y, 0, 0);
                    // Moves within the system drag size of the press point count as jitter; only
                    // leaving this rectangle turns the press into a pan or swipe.
                    dragStartRect.Inflate(SystemInformation.DragSize);
                    if (dragStartRect.Contains(e.X, e.Y) == false)
                    {
                        // On the first move out of the rectangle dragLastPoint still equals the
                        // press point, so this delta covers the whole distance so far.
                        PointF delta = new PointF(e.X - this.dragLastPoint.X, e.Y - this.dragLastPoint.Y);
                        if (this.MoveGestureType == MoveGestureType.DragMap)
                        {
                            this.touchRecipient = this.DetermineGestureRecipient
                                (MapGestureType.Pan, this.dragStartPoint, this.GetTransformedLocation(this.dragStartPoint), delta);
                            this.touchRecipient.TouchPanStarted(this.GetTransformedLocation(this.dragStartPoint));
                        }
                        else if (this.MoveGestureType == MoveGestureType.Flick)
                        {
                            this.touchRecipient = this.DetermineGestureRecipient
                                (MapGestureType.Swipe, this.dragStartPoint, this.GetTransformedLocation(this.dragStartPoint), delta);
                        }
                        // Once a pan or swipe has started, neither a tap nor a long press can fire
                        // for this press.
                        this.waitingForGesture = false;
                    }
                }
                if (this.touchRecipient != null)
                {
                    if (this.MoveGestureType == MoveGestureType.DragMap)
                    {
                        PointF thisDelta = new PointF(e.X - this.dragLastPoint.X, e.Y - this.dragLastPoint.Y);
                        // Recording the time with each step lets a release turn the last part of
                        // the drag into a fling velocity.
                        movements.Add(new KeyValuePair<int, PointF>(Environment.TickCount, thisDelta));
                        this.dragLastPoint = new Point(e.X, e.Y);

                        // The delta is measured from the press point, not from the previous move,
                        // so it is the total offset of the pan.
                        PointF delta = new PointF(e.X - dragStartPoint.X, e.Y - dragStartPoint.Y);
                        PointF point = new PointF(e.X, e.Y);
                        this.touchRecipient.TouchPanMoved(point, this.GetTransformedLocation(point), delta, 1);
                    }
                    else if (this.MoveGestureType == MoveGestureType.Flick)
                    {
                        // A swipe needs about one inch of travel along one axis, with at most half
                        // an inch of drift on the other. At 96 DPI that is more than 96 px of
                        // travel and no more than 48 px off axis.
                        float size = ScaledRendering.DotsPerInch;
                        // -1 stands for no direction recognised yet.
                        SwipeDirection gestureType = (SwipeDirection) (-1);

                        if (e.Y < dragStartPoint.Y - size && Math.Abs(e.X - dragStartPoint.X) <= size / 2)
                        {
                            gestureType = SwipeDirection.Up;
                        }
                        else if (e.Y > dragStartPoint.Y + size && Math.Abs(e.X - dragStartPoint.X) <= size / 2)
                        {
                            gestureType = SwipeDirection.Down;
                        }
                        else if (e.X < dragStartPoint.X - size && Math.Abs(e.Y - dragStartPoint.Y) <= size / 2)
                        {
                            gestureType = SwipeDirection.Left;
                        }
                        else if (e.X > dragStartPoint.X + size && Math.Abs(e.Y - dragStartPoint.Y) <= size / 2)
                        {
                            gestureType = SwipeDirection.Right;
                        }

                        if (gestureType != (SwipeDirection) (-1))
                        {
                            // Everything is reset before TouchSwipe is called, so each swipe fires
                            // once and later moves of the same press are ignored.
                            this.dragStartPoint = new Point(-1, -1);
                            ITouchRecipient td = this.touchRecipient;
                            // Releasing capture can start the capture-changed handling, so the
                            // recipient is kept in a local variable for the call that follows.
                            this.Capture = false;
                            td.TouchSwipe(gestureType);
                            this.touchRecipient = null;
                        }
                    }
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (this.EnableGestures == true)
            {
                // Finish long gestures
                if (captureControl == this)
                {
                    GestureAwareControl.mouseLostCaptureTimer.Enabled = false;
                    GestureAwareControl.captureControl = null;
                    this.Capture = false;

                    // Pan recipients get TouchPanStopped here, with a speed based on the last 250
                    // ms of movement.
                    FinishLongGestureIfNecessary(new PointF(e.X, e.Y));
                }

                if (e.Button == MouseButtons.Left && this.waitingForGesture == true)
                {
                    // A tap counts as a double tap when it comes within the system double-click
                    // time and distance of the previous tap.
                    if (Environment.TickCount < this.lastTap + SystemInformation.DoubleClickTime 
                        && PolygonUtilities.CalculateDistance(this.lastTapPoint, this.dragStartPoint) < SystemInformation.DoubleClickSize.Width)
                    {
                        ITouchRecipient touchTarget = this.DetermineGestureRecipient(MapGestureType.DoubleTap, 
                            this.dragStartPoint, this.GetTransformedLocation(this.dragStartPoint), null);
                        touchTarget.TouchDoubleTap(this.GetTransformedLocation(this.dragStartPoint));
                    }
                    else
                    {
                        ITouchRecipient touchTarget = this.DetermineGestureRecipient(MapGestureType.Tap, 
                            this.dragStartPoint, this.GetTransformedLocation(this.dragStartPoint), null);
                        touchTarget.TouchTap(this.GetTransformedLocation(this.dragStartPoint));
                        // Only single taps update lastTap, so a third quick tap is judged against
                        // the first and is not treated as another double tap.
                        this.lastTap = Environment.TickCount;
                        this.lastTapPoint = this.dragStartPoint;
                    }
                    this.waitingForGesture = false;
                }
                this.dragStartPoint = new Point(-1, -1);
            }
        }

        private void FinishLongGestureIfNecessary(PointF point)
        {
            if (this.touchRecipient != null)
            {
                // When someone lets go of a fling gesture, they may reasonably have let go at
                // some point before they actually finished.
                PointF thisDelta = new PointF(point.X - this.dragLastPoint.X, point.Y - this.dragLastPoint.Y);
                // Adds the final step up to the release point so the speed estimate covers the
                // movement right before release.
                movements.Add(new KeyValuePair<int, PointF>(Environment.TickCount, thisDelta));

                // We'll base speed on the last 250 milliseconds of movements.
                PointF speed = this.CalculateSpeed(250);

                PointF delta = new PointF(point.X - this.dragStartPoint.X, point.Y - this.dragStartPoint.Y);
                this.touchRecipient.TouchPanStopped(this.GetTransformedLocation(point), delta, speed, 1);
                this.touchRecipient = null;
            }
        }

        private PointF CalculateSpeed(int milliseconds)
        {
            int now = Environment.TickCount;
            PointF delta = new PointF(0, 0);
            int deltaTime = 0;

            // Goes from the newest entry to the oldest and stops at the first entry as old as the
            // window. deltaTime ends as the age of the oldest entry that was included.
            for (int i = movements.Count - 1; i >= 0; i--)
            {
                KeyValuePair<int, PointF> movement = movements[i];
                int howLongAgo = now - movement.Key;

                if (howLongAgo >= milliseconds)
                {
                    break;
                }
                delta.X += movement.Value.X;
                delta.Y += movement.Value.Y;
                deltaTime = howLongAgo;
            }

            if (delta.X == 0 && delta.Y == 0)
            {
                return PointF.Empty;
            }

            // All included movement has the same tick as now, so no time span can be measured.
            if (deltaTime == 0)
            {
                // Zero speed.
                return PointF.Empty;
            }

            // We want to deal with fixed measures - the distance measured
            // should always be whatever we would consider to be a reasonable
            // fling amount, across the measured time
            if (deltaTime < milliseconds)
            {
                // Integer division, so the factor is truncated. With a window of 250 and deltaTime
                // of 100 the factor is 2, not 2.5, and with deltaTime over 125 it is 1.
                delta.X *= milliseconds / deltaTime;
                delta.Y *= milliseconds / deltaTime;
            }

            // Displacement over the whole window divided by the window in seconds. For example, 40
            // px over 250 ms gives 160 px per second.
            float seconds = (float)milliseconds / 1000;
            return new PointF(delta.X / seconds, delta.Y / seconds);
        }

        ///
        /// The methods to do with interpreting the touch gestures are included within
        /// GestureAwareControl. If it turns out to be useful for other controls
        /// to be aware of a different set/semantic of methods from the ITouchRecipient's,
        /// then we can refactor. This class can be a receiver that does little or nothing.
        /// 

        /// <summary>
        /// This method will be overridden by MapPanel, to decide which ITouchRecipient should
        /// get the touch notification. 
        /// </summary>
        /// <param name="type">The type of the gesture event about to occur.</param>
        /// <param name="location">The location (window coordinates) of the gesture event about to occur.</param>
        public virtual ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF untransformedLocation, PointF location, object data)
        {
            // By default this control handles all of its own gestures. Callers use the returned
            // recipient without a null check, so an override must not return null.
            return this;
        }

        /// <summary>
        /// We're doing a gesture that requires two fingers - it's the start of that gesture.
        /// The point supplied is the mid-point between the two fingers.
        /// </summary>
        /// <param name="startPoint"></param>
        public virtual void TouchPanStarted(PointF startPoint)
        {
        }

        /// <summary>
        /// We're doing a gesture that requires two fingers - the gesture continues.
        /// This is the point half way between the two fingers.
        /// If the two-finger gesture is one where one of the fingers is essentially still,
        /// then one of the currentPoints will remain the same.
        /// If the two-finger gesture is one where the fingers stay about the same distance apart,
        /// but move together, then the only part of the current point that will change is the
        /// midpoint - and the deltaX or deltaY will show the direction of movement.
        /// If the two-finger gesture is a zoom, then both current points will change as the
        /// fingers move apart or together, and the midpoint of the two points may change
        /// somewhat as well.
        /// </summary>
        public virtual void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF delta, int numberOfTouches)
        {
        }

        /// <summary>
        /// Two fingers on the touch screen have come together in their last point of movement.
        /// Example: A gesture to move the map that stopped, and perhaps has acceleration
        /// associated with it (fling).
        /// </summary>
        public virtual void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
        }

        /// <summary>
        /// We are about to process a pinching/zooming gesture.
        /// We're recieving the point directly inbetween the two fingers.
        /// </summary>
        public virtual void TouchPinchStarted(PointF startPoint)
        {
        }
        public virtual void TouchPinchMoved(PointF untransformedCurrentPoint, PointF transformedCurrentPoint, float currentScale)
        {
        }
        public virtual void TouchPinchStopped(float finalScale)
        {
        }
        public virtual void TouchTap(PointF point)
        {
        }
        public virtual void TouchDoubleTap(PointF point)
        {
        }
        public virtual void TouchLongPress(PointF point)
        {
        }
        public virtual void TouchDoubleLongPress(PointF p1, PointF p2)
        {
        }
        public virtual void TouchSwipe(SwipeDirection direction)
        {
            this.OnGesture(new GestureEventArgs(direction));
        }

        /// <summary>
        /// This method returns true if the touch recipient would like
        /// the gesture event. A panel may not want to recieve a event if
        /// was, for example, already panned to the edge of the visible
        /// spaces of the panel.
        /// </summary>
        /// <param name="type">The type of the gesture event about to occur.</param>
        /// <param name="location">The location (window coordinates) of the gesture event about to occur.</param>
        public virtual bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            return true;
        }
    }
}
