using System;
using System.Drawing;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Arguments for inertia events.
    /// </summary>
    internal class InertiaEventArgs : EventArgs
    {
        /// <summary>
        /// Cumulative offset from the drag start point, not the step since the last event.
        /// </summary>
        private Size delta;

        /// <summary>
        /// Instantiates a new InertiaEventArgs objecf.
        /// </summary>
        /// <param name="delta">The movement delta.</param>
        public InertiaEventArgs(Size delta)
        {
            this.delta = delta;
        }
    
        /// <summary>
        /// The movement delta, in pixels.
        /// </summary>
        public Size Delta
        {
            get { return delta; }
        }
    }
}
