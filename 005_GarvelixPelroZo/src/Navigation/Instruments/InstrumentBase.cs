/*
 * Base class for on-screen instruments. A host calls Draw with the area to fill, which paints a
 * shared background bitmap and then the subclass's foreground, and it forwards clicks through
 * NotifyClick. Subclasses call RequestRedraw when their state changes; that raises RedrawRequested
 * so the host can repaint. One background bitmap is kept in a static field for all instruments and
 * is rebuilt whenever a different size is asked for. AreNumbersDifferent compares two readings
 * against a threshold and treats NaN as a value of its own.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation.Instruments
{
    internal abstract class InstrumentBase : IDisposable
    {
        public event EventHandler RedrawRequested;

        protected InstrumentBase()
        {
        }

        /// <summary>
        /// Returns Size.Empty, meaning no preferred size; instruments that have a natural size
        /// override it and measure with the given Graphics.
        /// </summary>
        public virtual Size GetRequiredSize(Graphics graphics)
        {
            return Size.Empty;
        }

        /// <summary>
        /// Marked protected internal so that the host control in the same assembly can forward a
        /// tap; the default ignores the tap.
        /// </summary>
        protected internal virtual void NotifyClick(Point point)
        {
        }

        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Goes through the virtual OnRedrawRequested, so an override can add to or intercept the
        /// event before subscribers see it.
        /// </summary>
        protected void RequestRedraw()
        {
            this.OnRedrawRequested(EventArgs.Empty);
        }

        protected virtual void OnRedrawRequested(EventArgs e)
        {
            if (this.RedrawRequested != null)
            {
                this.RedrawRequested(this, e);
            }
        }

        /// <summary>
        /// NaN counts as equal to NaN and as different from any number; otherwise the gap must
        /// reach the threshold. With threshold 0.5: 10.0 vs 10.4 gives false, 10.0 vs 10.5 gives
        /// true, NaN vs NaN gives false and NaN vs 3 gives true.
        /// </summary>
        public static bool AreNumbersDifferent(double number1, double number2, double threshold)
        {
            if (double.IsNaN(number1) && double.IsNaN(number2))
            {
                return false;
            }

            if (double.IsNaN(number1) && !double.IsNaN(number2))
            {
                return true;
            }

            if (!double.IsNaN(number1) && double.IsNaN(number2))
            {
                return true;
            }

            if (Math.Abs(number1 - number2) >= threshold)
            {
                return true;
            }

            return false;
        }

        public void Draw(DrawingContext context, Rectangle bounds)
        {
            // An empty or negative area draws nothing. The background goes first so that the
            // foreground paints over it.
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                this.DrawBackground(context, bounds);
                this.DrawForeground(context, bounds);
            }
        }

        protected virtual void DrawForeground(DrawingContext context, Rectangle bounds)
        {
        }

        public static Brush CreateBackgroundBrush()
        {
            // Black at alpha 180 of 255, about 70% opaque; each call returns a new brush, which
            // the caller must dispose.
            return new SolidBrush(Color.FromArgb(180, Color.Black));
        }

        public static readonly Color InstrumentMagentaLineColor = Color.Magenta;

        public static Bitmap CreateInstrumentBackgroundBitmap(Size size, bool border)
        {
            Bitmap result = new Bitmap(size.Width, size.Height);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                var context = new DrawingContext(graphics);

                Rectangle rect = new Rectangle(0, 0, size.Width, size.Height);
                context.DrawRectangle(rect, new PelroZoSolidBrush(PelroZoColorTable.InstrumentBackColor1), null);

                // Draw darker border on bottom and right.
                using (Pen pen = new Pen(ColorUtility.AdjustColorBrightness(PelroZoColorTable.InstrumentBackColor1, -50)))
                {
                    graphics.DrawLines(pen, new Point[]
                        {
                            new Point(rect.X, rect.Bottom - 1),
                            new Point(rect.Right - 1, rect.Bottom - 1),
                            new Point(rect.Right - 1, rect.Y),
                        });
                }

                // Draw lighter border on top and left.
                using (Pen pen = new Pen(ColorUtility.AdjustColorBrightness(PelroZoColorTable.InstrumentBackColor1, 75)))
                {
                    // This pass runs after the dark one, so at the shared corners (bottom-left and
                    // top-right) the lighter color is what remains.
                    graphics.DrawLines(pen, new Point[]
                        {
                            new Point(rect.X, rect.Bottom - 1),
                            new Point(rect.X, rect.Y),
                            new Point(rect.Right, rect.Y),
                        });
                }
            }

            return result;
        }

        /// <summary>
        /// Shared by every instrument. DrawBackground disposes and replaces it whenever the
        /// requested size changes, so drawing instruments at alternating sizes rebuilds it on each
        /// switch.
        /// </summary>
        private static Bitmap InstrumentBackgroundBitmap;

        protected virtual void DrawBackground(DrawingContext context, Rectangle bounds)
        {
            if (InstrumentBackgroundBitmap == null || InstrumentBackgroundBitmap.Size != bounds.Size)
            {
                if (InstrumentBackgroundBitmap != null)
                {
                    InstrumentBackgroundBitmap.Dispose();
                }

                InstrumentBackgroundBitmap = CreateInstrumentBackgroundBitmap(bounds.Size, true);
            }

            context.Graphics.DrawImage(InstrumentBackgroundBitmap, 0, 0);
        }
    }
}
