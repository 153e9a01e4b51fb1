/*
 * Immutable pair of drawing context and projection passed to Render handlers. GoogleMapOverlay
 * disposes both after the handlers return, so neither should be kept.
 */
using System;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
    class NativeMapOverlayRenderEventArgs : EventArgs
    {
        DrawingContext context;
        PortableProjection projection;

        public NativeMapOverlayRenderEventArgs(DrawingContext context, PortableProjection projection)
        {
            this.context = context;
            this.projection = projection;
        }

        public DrawingContext Context
        {
            get { return context; }
        }

        public PortableProjection Projection
        {
            get { return projection; }
        }
    }
}
