using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Draws the current in-flight warning on the virtual radar, as the warning itself draws there
    /// (a terrain warning points at the terrain ahead), and redraws when the warning changes.
    /// </summary>
    class WarningsVirtualRadarOverlay : VirtualRadarOverlay
    {
        private WarningService warningService;

        public WarningsVirtualRadarOverlay(WarningService warningService)
        {
            this.warningService = warningService;
            this.warningService.WarningChanged += OnWarningChanged;
        }

        public override void Dispose()
        {
            this.warningService.WarningChanged -= OnWarningChanged;
            base.Dispose();
        }

        private void OnWarningChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        protected internal override void DrawForeground(DrawingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
        {
            FlyingWarning warning = this.warningService.Warning;
            if (warning != null)
                warning.DrawOnVirtualRadar(context, VirtualRadar);
        }
    }
}
