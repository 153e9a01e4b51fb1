using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Adds basic inertia panning functionality to controls. 
    /// Useful ines where a click and drag action cannot be used to imply directional control, for example:
    /// * On a touch screen, where the user's entire hand would cover the target.
    /// * To make navigation easier and quicker when there is a (visual or actual) cost to page scrolling.
    /// </summary>
    internal class Inertia : IDisposable
    {
        private Control control;
        /// <summary>
        /// (-1, -1) marks "no drag armed": every mouse handler tests for it, and MouseDown resets
        /// to it before deciding whether to arm a new drag.
        /// </summary>
        private Point dragStartPoint = new Point(-1, -1);
        private Point lastPoint;
        /// <summary>
        /// Screen-space moves stamped with Environment.TickCount; CalculateSpeed sums only the
        /// newest entries, and the list is cleared on each MouseDown.
        /// </summary>
        private List<KeyValuePair<int, Size>> movements;
        /// <summary>
        /// Set at release, then reused by each timer tick as the time of the previous tick, so the
        /// first tick measures time since release.
        /// </summary>
        private int mouseUpTime;
        private Timer timer;
        private SizeF speed;
        /// <summary>
        /// Float copy of the glide position so sub-pixel steps build up between ticks instead of
        /// being truncated away.
        /// </summary>
        private PointF lastPointF;
        private bool ignore;
        private bool dragStarted;

        public Inertia(Control control)
        {
            this.control = control;
            control.MouseDown += OnControlMouseDown;
            control.MouseMove += OnControlMouseMove;
            control.MouseUp += OnControlMouseUp;
            control.Disposed += OnControlDisposed;
            // About 33 ticks a second; each tick scales its step by the real time elapsed, so a
            // late tick still moves the right distance.
            timer = new Timer { Interval = 30 };
            timer.Tick += OnTimerTick;
            movements = new List<KeyValuePair<int, Size>>();
        }

        #region Events

        /// <summary>
        /// Represents the method that will handle the ProcessDragDelta event of an Inertia object.
        /// </summary>
        public event EventHandler<InertiaEventArgs> ProcessDragDelta;

        /// <summary>
        /// Represents the method that will handle the ProcessDragBegin event of an Inertia object.
        /// </summary>
        public event EventHandler<InertiaBeginEventArgs> ProcessDragBegin;

        /// <summary>
        /// Occurs when the control is clicked.
        /// </summary>
        public event EventHandler<MouseEventArgs> Click;

        protected virtual void OnClick(MouseEventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        #endregion

        #region Protected methods

        private void OnControlDisposed(object sender, EventArgs e)
        {
           timer.Dispose();
        }

        /// <summary>
        /// Advances the glide by speed times elapsed seconds, reports the offset from the original
        /// drag start, then damps the speed.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            var time = Environment.TickCount;
            // TickCount is in milliseconds; subtracting ints stays correct across its wrap-around,
            // which a comparison would not.
            var dt = time - mouseUpTime;
            mouseUpTime = time;
            float ddt = (float)dt / 1000;
            var speed2 = new SizeF(speed.Width * ddt, speed.Height * ddt);
            // Stops once a tick would move less than one pixel on both axes, then invalidates once
            // so the resting frame is drawn.
            if (Math.Abs(speed2.Width) < 1 && Math.Abs(speed2.Height) < 1)
            {
                timer.Enabled = false;
                control.Invalidate();
                return;
            }
            lastPointF.X += speed2.Width;
            lastPointF.Y += speed2.Height;
            // The delta is measured from dragStartPoint, not from the last tick, so handlers get
            // the same absolute offset that mouse moves report.
            OnProcessDragDelta(new InertiaEventArgs(new Size((int)lastPointF.X - dragStartPoint.X, (int)lastPointF.Y - dragStartPoint.Y)));

            // Decay proportional to tick time: with a 30 ms tick, scale = 1 - 0.09 = 0.91. A tick
            // longer than about 333 ms makes scale zero or negative, which stops or reverses the
            // glide.
            float scale = 1 - 3 * ddt;
            speed.Width *= scale;
            speed.Height *= scale;
        }

        /// <summary>
        /// A release without passing the drag threshold counts as a click; a release after a real
        /// drag starts the glide, using movement from the last 250 ms.
        /// </summary>
        private void OnControlMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && dragStartPoint != new Point(-1, -1))
            {
                if (dragStarted)
                {
                    var newPoint = control.PointToScreen(new Point(e.X, e.Y));
                    var move = new Size(newPoint.X - lastPoint.X, newPoint.Y - lastPoint.Y);
                    // The final stretch up to release is logged too, so the speed reflects the
                    // very end of the gesture.
                    movements.Add(new KeyValuePair<int, Size>(Environment.TickCount, move));
                    lastPointF = (PointF)newPoint;
                    mouseUpTime = Environment.TickCount;
                    speed = CalculateSpeed(250);
                    // No movement in the window (the pointer was held still before release) gives
                    // Empty, so nothing glides.
                    if (speed != SizeF.Empty)
                        timer.Enabled = true;
                }
                else
                {
                    OnClick(e);
                }
            }
            // Cleared on every button's release so the next press starts as a possible click.
            // dragStartPoint stays set, and the glide relies on it.
            dragStarted = false;
        }

        /// <summary>
        /// Calculates the speed of a movement.
        /// This is calculated by computing the distance covered in the last given seconds
        /// and dividing that by the lenth of the timespan.
        /// </summary>
        /// <param name="milliseconds">The number of milliseconds used in the calculation.</param>
        /// <returns>The calculated speed expressed as pixels per seconds.</returns>
        private SizeF CalculateSpeed(int milliseconds)
        {
            var time = Environment.TickCount;
            var movement = new Size(0, 0);
            // Walks newest to oldest and stops at the first entry outside the window; this works
            // because entries are appended in time order.
            for (int i = movements.Count - 1; i >= 0; i--)
            {
                var move = movements[i];
                if (time - move.Key >= milliseconds)
                    break;
                movement.Width += move.Value.Width;
                movement.Height += move.Value.Height;
            }
            if (movement.Width == 0 && movement.Height == 0)
                return SizeF.Empty;
            else
            {
                // Divides by the whole window, not the time actually covered. Example: 60 px moved
                // within 250 ms gives 240 px/s, even if the moves took only 50 ms.
                float seconds = (float)milliseconds / 1000;
                return new SizeF(
                    (float)movement.Width / seconds,
                    (float)movement.Height / seconds);
            }
        }

        protected virtual void OnProcessDragDelta(InertiaEventArgs e)
        {
            if (ProcessDragDelta != null)
                ProcessDragDelta(this, e);
        }

        protected virtual void OnProcessDragBegin(InertiaBeginEventArgs e)
        {
            if (ProcessDragBegin != null)
                ProcessDragBegin(this, e);
        }

        #endregion

        /// <summary>
        /// Forces the dragging to be ignored in the next mouse move.
        /// This in effect stops inertia if the mouse button is down while it's running.
        /// </summary>
        public bool Ignore
        {
            get { return ignore; }
            set { ignore = value; }
        }

        private void OnControlMouseMove(object sender, MouseEventArgs e)
        {
            // Only left-button moves after an uncancelled MouseDown take part; all other moves are
            // ignored.
            if (e.Button == MouseButtons.Left && dragStartPoint != new Point(-1, -1))
            {
                if (Ignore)
                {
                    // Drops exactly one move event and then re-arms.
                    Ignore = false;
                    return;
                }

                var newPoint = control.PointToScreen(new Point(e.X, e.Y));

                if (!dragStarted)
                {
                    // A drag starts only once the pointer leaves the system drag rectangle around
                    // the start point, so small jitter during a tap stays a click.
                    var rect = new Rectangle(dragStartPoint.X, dragStartPoint.Y, 0, 0);
                    rect.Inflate(SystemInformation.DragSize);
                    if (!rect.Contains(newPoint))
                        dragStarted = true;
                    else
                        return;
                }
                
                Point endPoint = newPoint;
                var move = new Size(endPoint.X - lastPoint.X, endPoint.Y - lastPoint.Y);
                // Each logged move is relative to the previous point, but the reported delta is
                // relative to the drag start.
                movements.Add(new KeyValuePair<int, Size>(Environment.TickCount, move));
                lastPoint = endPoint;
                Size delta = new Size(endPoint.X - dragStartPoint.X, endPoint.Y - dragStartPoint.Y);
                OnProcessDragDelta(new InertiaEventArgs(delta));
            }
        }

        private void OnControlMouseDown(object sender, MouseEventArgs e)
        {
            // A new press halts any glide in progress and discards old movement history.
            if (timer.Enabled)
                timer.Enabled = false;
            movements.Clear();
            dragStartPoint = new Point(-1, -1);
            if (e.Button == MouseButtons.Left)
            {
                var beginArgs = new InertiaBeginEventArgs(new Point(e.X, e.Y));
                // Listeners can refuse the drag by setting Cancel; the sentinel start point then
                // stays in place, so moves and the release are ignored.
                OnProcessDragBegin(beginArgs);
                if (beginArgs.Cancel)
                    return;
                // Converted to screen coordinates so the deltas stay correct while the control
                // itself scrolls beneath the pointer.
                dragStartPoint = control.PointToScreen(new Point(e.X, e.Y));
                lastPoint = dragStartPoint;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by the Inertia object.
        /// </summary>
        public void Dispose()
        {
            // Detaches the handlers only; the timer is disposed when the control is disposed.
            control.MouseDown -= OnControlMouseDown;
            control.MouseMove -= OnControlMouseMove;
            control.MouseUp -= OnControlMouseUp;
            control.Disposed -= OnControlDisposed;
        }

        #endregion
    }

    /// <summary>
    /// Arguments for inertia BeginDrag events.
    /// </summary>
    internal class InertiaBeginEventArgs : EventArgs
    {
        private Point location;
        private bool cancel;

        /// <summary>
        /// Initializes a new instance of the <see cref="InertiaBeginEventArgs"/> class.
        /// </summary>
        /// <param name="location">The location of the drag start.</param>
        public InertiaBeginEventArgs(Point location)
        {
            this.location = location;
        }

        /// <summary>
        /// Gets the location of the drag start, relative to the inertia-class-enabled control.
        /// </summary>
        public Point Location
        {
            get { return location; }
        }

        /// <summary>
        /// Gets or sets whether the dragging operation should be cancelled.
        /// </summary>
        public bool Cancel
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
