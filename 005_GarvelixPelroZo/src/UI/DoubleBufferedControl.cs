namespace Garvelix.PelroZo.UI
{
    using System.Windows.Forms;
    using Garvelix.PelroZo.Drawing;

    /// <summary>
    /// This class represents a control that does double buffering.
    /// Using double buffering reduces flicker.
    /// </summary>
    internal class DoubleBufferedControl : GestureAwareControl
    {
        /// <summary>
        /// Constructor of this class. Define the user painting and double buffering styles.
        /// </summary>
        protected DoubleBufferedControl()
        {
            // ResizeRedraw repaints the whole control on every resize; AllPaintingInWmPaint and
            // OptimizedDoubleBuffer together draw into an off-screen buffer and skip background
            // erasing, which is what removes the flicker.
            this.SetStyle
                (ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Forward paint events to the Paint function, but first create a DrawingContext
        /// and release it after a call to Paint.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The context wraps the Graphics of this paint pass only, so it must not be kept
            // beyond Paint; the using block disposes it even if Paint throws.
            using (DrawingContext context = new DrawingContext(e.Graphics))
            {
                // Subclasses draw here instead of overriding OnPaint, so they always receive a
                // fresh context.
                this.Paint(context);
            } // Make sure we release the context
        }

        /// <summary>
        /// Derived controls should provide this method instead of the normal Paint method.
        /// </summary>
        /// <param name="context"></param>
        protected virtual void Paint(DrawingContext context)
        {
        }
    }
}
