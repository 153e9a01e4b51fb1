/*
 * Wraps an instrument in a host control shown as this view group's content; when the view
 * disappears, the host is detached and disposed before the base handling runs.
 */
using Android.Content;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
    internal class InstrumentDisplayViewGroup : DisplayViewGroup
    {
        private InstrumentHostControl host;

        public InstrumentDisplayViewGroup(InstrumentBase i)
            : base(UserInterfaceHelpers.CurrentActivity)
        {
            this.host = new InstrumentHostControl(i);

            this.Content = host;
        }

        public override void OnDisappeared()
        {
            // Content is cleared first so the view group no longer references the host when it is
            // disposed.
            Content = null;
            host.Dispose();

            base.OnDisappeared();
        }
    }
}
