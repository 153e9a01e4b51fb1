/*
 * Draws the map's points, lines and areas by handing each frame to a MapRenderer built over the
 * same MapDataManager. It redraws whenever that manager reports changed entities or the map type
 * changes. The result of the most recent draw is kept so callers can read per-entity render
 * results afterwards. The subscription made in the constructor is removed on disposal.
 */
using System.Collections.Generic;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// An overlay to render points, lines and areas.
    /// </summary>
    internal class NativeMapEntitiesOverlay : NativeMapOverlayBase
    {
        private MapDataManager mapDataManager;
        private MapRenderer renderer;
        private MapRenderResult lastRenderResult;

        public NativeMapEntitiesOverlay(NativeMapView mapView, MapDataManager mapDataManager)
            : base(mapView)
        {
            this.mapDataManager = mapDataManager;
            renderer = new MapRenderer(mapDataManager);
            mapDataManager.MappedEntitiesChanged += OnMappedEntitiesChanged;
        }

        public override void NotifyMapTypeChanged()
        {
            base.NotifyMapTypeChanged();

            Invalidate();
        }

        private void OnMappedEntitiesChanged(object sender, System.EventArgs e)
        {
            Invalidate();
        }

        protected override void Draw(DrawingContext context, PortableProjection projection)
        {
            var size = new System.Drawing.Size(Width, Height);
            MapRenderJob renderJob = new MapRenderJob(projection, MapRenderJobFlags.None, size);
            // Each draw replaces the previous result, so EntityRenderResults describes only the
            // last frame drawn.
            lastRenderResult = renderer.Render(context, renderJob);
        }

        public List<EntityRenderResult> EntityRenderResults
        {
            get
            {
                // Null until the first Draw has run.
                return lastRenderResult?.EntityRenderResults;
            }
        }

        public MapRenderer Renderer
        {
            get
            {
                return renderer;
            }
        }

        protected override void Dispose(bool disposing)
        {
            mapDataManager.MappedEntitiesChanged -= OnMappedEntitiesChanged;
            base.Dispose(disposing);
        }
    }
}
