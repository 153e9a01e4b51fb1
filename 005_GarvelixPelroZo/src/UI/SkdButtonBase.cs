using System;
using System.Windows.Forms;
using System.Drawing;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Describes a base control implementation for a custom button type.
    /// </summary>
    abstract class SkdButtonBase : Control
    {
        /// <summary>
        /// Raised when the button is activated.
        /// </summary>
        public event EventHandler Activate;
        /// <summary>
        /// True while the left button is held down over the control; drives both painting and
        /// activation.
        /// </summary>
        bool isPressed;

        /// <summary>
        /// Creates a new instance of the SkdButtonBase class.
        /// </summary>
        protected SkdButtonBase()
        {
            // Double buffering avoids flicker as the pressed state repaints.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Creates a new instance of the SkdButtonBase class.
        /// </summary>
        /// <param name="text">The text for the button.</param>
        protected SkdButtonBase(string text)
        {
            // Does not chain to the parameterless constructor, so buttons built this way skip the
            // double-buffering styles.
            this.Text = text;
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseDown"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.Button == MouseButtons.Left)
            {
                this.IsPressed = true;
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseMove"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.Button == MouseButtons.Left)
            {
                // Dragging outside releases the pressed look and dragging back restores it, so
                // releasing outside does not activate.
                this.IsPressed = this.ClientRectangle.Contains(e.X, e.Y);
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseUp"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Activates only if the release happens while still pressed, i.e. over the control.
            if (e.Button == MouseButtons.Left && this.IsPressed)
            {
                this.OnActivate(EventArgs.Empty);
            }

            // Cleared after activation so the pressed look stays during the Activate handlers.
            this.IsPressed = false;
        }

        /// <summary>
        /// Raises the <see cref="Activate"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnActivate(EventArgs e)
        {
            // The click sound plays before any handler runs, including when a subclass calls this.
            PlayActivationSound();

            if (Activate != null)
            {
                Activate(this, e);
            }
        }

        /// <summary>
        /// Plays the activation sound.
        /// </summary>
        public static void PlayActivationSound()
        {
            SoundService.PlaySound(SkyDemonSound.Click);
        }

        /// <summary>
        /// Gets or sets a boolean indicating whether the button is currently pressed.
        /// </summary>
        public bool IsPressed
        {
            get
            {
                return this.isPressed;
            }
            set
            {
                if (value != this.isPressed)
                {
                    this.isPressed = value;
                    // Repaints only on a state change, so repeated mouse moves do not cause
                    // repaints.
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Raises the Resize event.
        /// </summary>
        /// <param name="e">The EventArgs describing the event.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Painting depends on the client size, so any resize needs a full repaint.
            this.Invalidate();
        }

        /// <summary>
        /// Raises the EnabledChanged event.
        /// </summary>
        /// <param name="e">The EventArgs describing the event.</param>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            this.Invalidate();
        }

        /// <summary>
        /// Raises the TextChanged event.
        /// </summary>
        /// <param name="e">The EventArgs describing the event.</param>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            this.Invalidate();
        }

        /// <summary>
        /// Raises the paint event.
        /// </summary>
        /// <param name="e">The paint event arguments.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Background first so the text draws over it.
            this.PaintBackground(e.Graphics);
            this.PaintForeground(e.Graphics);
        }

        /// <summary>
        /// Paints the background of the button.
        /// </summary>
        /// <param name="graphics">The Graphics instance to use for painting.</param>
        protected abstract void PaintBackground(Graphics graphics);

        /// <summary>
        /// Paints the foreground of the button.
        /// </summary>
        /// <param name="graphics">The Graphics instance to use for painting.</param>
        protected abstract void PaintForeground(Graphics graphics);
    }
}
