/*
 * Carries the index of a tapped button in a button strip to whoever handles the event.
 */
using Android.Icu.Text;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.UI
{
    internal class ButtonStripEventArgs
    {
        public int ButtonIndex;
        public ButtonStripEventArgs(int buttonIndex)
        {
            this.ButtonIndex = buttonIndex;
        }
    }



}
