/*
 * A Windows Forms control that hosts one instrument, owns it, and disposes it together with the
 * control. It repaints on resize and whenever the instrument raises RedrawRequested, and draws the
 * instrument over the whole client area. A left press followed by a nearby left release becomes a
 * tap, which is forwarded to the instrument's NotifyClick. Size queries go to the instrument, and
 * the last result is kept in DesiredSize.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using TouchableView = Garvelix.PelroZo.UI.Primitives.TouchableView;

namespace Garvelix.PelroZo.Navigation.Instruments.Primitives
{
    /// <summary>
    /// The desktop form; the Android program uses Garvelix.PelroZo.Navigation.Instruments.InstrumentHostControl
    /// (InstrumentHostControl.Mobile.cs).
    /// </summary>
    internal class InstrumentHostControl : TouchableView
    {
        private InstrumentBase instrument;
        private Point mouseDownPoint;

        public InstrumentHostControl(InstrumentBase instrument)
        {
            this.instrument = instrument;

            this.MoveGestureType = MoveGestureType.Flick;
            // Painting happens only during WM_PAINT and goes through an off-screen buffer, so
            // repeated invalidation does not flicker.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

            // Ties the instrument's redraw requests to Invalidate, so a change inside the
            // instrument repaints this control.
            instrument.RedrawRequested += this.OnRedrawRequested;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The instrument is disposed only on an explicit Dispose, because it is a managed
                // object that the finalizer path must not touch.
                this.instrument.Dispose();
            }

            base.Dispose(disposing);
        }

        public InstrumentBase Instrument
        {
            get
            {
                return this.instrument;
            }
        }

        protected override void OnResize()
        {
            base.OnResize();
            // The instrument draws to fit the client rectangle, so a size change needs a full
            // repaint.
            Invalidate();
        }

        private void OnRedrawRequested(object sender, EventArgs e)
        {
            this.Invalidate();
        }

        protected override void Draw(DrawingContext context)
        {
            base.Draw(context);
            // Drawn after the base so that the instrument paints over whatever the base draws.
            this.instrument.Draw(context, this.ClientRectangle);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                // Only left presses are recorded; OnMouseUp compares the release position against
                // this point.
                this.mouseDownPoint = new Point(e.X, e.Y);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            Point point = new Point(e.X, e.Y);
            if (e.Button == MouseButtons.Left)
            {
                if (this.CreateDragRectangle().Contains(point))
                {
                    this.OnTap(point);
                }
            }
        }

        /// <summary>
        /// A tap (a click within the drag rectangle) goes to the instrument as a click at the
        /// point, rounded to whole pixels; hosts that handle taps themselves override it.
        /// </summary>
        protected virtual void OnTap(PointF point)
        {
            this.instrument.NotifyClick(Point.Round(point));
        }

        private Rectangle CreateDragRectangle()
        {
            // The tap square extends a quarter inch each way. At 96 DPI the margin is 24, giving a
            // 48-pixel square around the press. Rectangle.Contains excludes the right and bottom
            // edges, so after a press at (100,100) a release at x 123 is a tap and one at x 124 is
            // not.
            int margin = (int)(ScaledRendering.DotsPerInch * 0.25);
            return new Rectangle(this.mouseDownPoint.X - margin, this.mouseDownPoint.Y - margin, margin * 2, margin * 2);
        }

        private Size desiredSize;

        public Size DesiredSize
        {
            get
            {
                return this.desiredSize;
            }
        }

        public Size GetRequiredSize(Graphics graphics)
        {
            // Stored so that DesiredSize reports the last measurement; DesiredSize is Size.Empty
            // until the first call.
            this.desiredSize = this.instrument.GetRequiredSize(graphics);
            return this.desiredSize;
        }

        /// <summary>
        /// The size the instrument needs, measured with the context's Graphics; a context that
        /// only measures (over no canvas) has none, so the control's own Graphics measures then.
        /// </summary>
        public virtual Size GetRequiredSize(Size availableSize, DrawingContext context)
        {
            if (context.Graphics != null)
            {
                return this.GetRequiredSize(context.Graphics);
            }

            using (Graphics graphics = this.CreateGraphics())
            {
                return this.GetRequiredSize(graphics);
            }
        }
    }
}
