/*
 * Draws the map view's overlays in a software-rendered layer and keeps that layer in step with the
 * map. Changes to the visible area, scale or rotation of the MapView's projection invalidate the
 * layer, and Dispose detaches those handlers. Each Draw creates a drawing context and a font
 * cache, then passes the actual rendering to MapView.RenderOverlays. GetProjectionParameters tells
 * a caller where the corners of this layer's own Mercator projection fall in another projection,
 * by going through earth positions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Content;
using Android.Views;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    internal class OverlaysLayer : ProjectionLayer
    {
        // ----- PRIVATE MEMBERS -----

        private MapView mapView;
        /// <summary>
        /// The projection whose client bounds define this layer's corners in
        /// GetProjectionParameters.
        /// </summary>
        private MercatorProjection mapProjection;
        /// <summary>
        /// The list is handed out as it is through Overlays, so callers add and remove overlays on
        /// it directly.
        /// </summary>
        private List<MapOverlay> overlays;
        private MapRenderingEnvironment renderingEnvironment;

        // ----- PUBLIC CONSTRUCTORS -----

        public OverlaysLayer(Context context, MapView mapView, MercatorProjection mapProjection) : base(context)
        {
            this.mapView = mapView;
            this.mapProjection = mapProjection;
            this.overlays = new List<MapOverlay>();
            this.SetLayerType(LayerType.Software, null);
            this.renderingEnvironment = new MapRenderingEnvironment();
            this.mapView.Projection.VisibleAreaChanged += new EventHandler(OnDrawingDependentItemChanged);
            this.mapView.Projection.ScaleChanged += new EventHandler(OnDrawingDependentItemChanged);
            this.mapView.Projection.RotationChanged += new EventHandler(OnDrawingDependentItemChanged);
        }

        // ----- PUBLIC OVERRIDES -----

        public override void GetProjectionParameters(MercatorProjection projection, out PointF topLeft, out PointF topRight, out PointF bottomLeft, out PointF bottomRight, out SizeF nativeSize)
        {
            // Each corner of mapProjection's client bounds is turned into an earth position and
            // then into the given projection's pixels. The four results therefore need not form an
            // axis-aligned rectangle.
            topLeft = projection.WorldToLocalPlatform(this.mapProjection.LocalToWorldPlatform(new PointF(this.mapProjection.ClientBounds.X, this.mapProjection.ClientBounds.Y)));
            topRight = projection.WorldToLocalPlatform(this.mapProjection.LocalToWorldPlatform(new PointF(this.mapProjection.ClientBounds.Right, this.mapProjection.ClientBounds.Y)));
            bottomLeft = projection.WorldToLocalPlatform(this.mapProjection.LocalToWorldPlatform(new PointF(this.mapProjection.ClientBounds.X, this.mapProjection.ClientBounds.Bottom)));
            bottomRight = projection.WorldToLocalPlatform(this.mapProjection.LocalToWorldPlatform(new PointF(this.mapProjection.ClientBounds.Right, this.mapProjection.ClientBounds.Bottom)));
            // nativeSize is this layer's own pixel size, to be used alongside the four mapped
            // corners.
            nativeSize = this.mapProjection.ClientBounds.Size;
        }

        // ----- PUBLIC PROPERTIES -----

        public List<MapOverlay> Overlays
        {
            get { return this.overlays; }
        }

        public MapRenderingEnvironment RenderingEnvironment
        {
            get { return this.renderingEnvironment; }
        }

        // ----- PROTECTED OVERRIDES -----

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removing freshly created delegates works because delegates for the same method
                // on the same instance compare equal, so the subscriptions made in the constructor
                // are the ones removed.
                this.mapView.Projection.VisibleAreaChanged -= new EventHandler(OnDrawingDependentItemChanged);
                this.mapView.Projection.ScaleChanged -= new EventHandler(OnDrawingDependentItemChanged);
                this.mapView.Projection.RotationChanged -= new EventHandler(OnDrawingDependentItemChanged);
            }

            base.Dispose(disposing);
        }

        // ----- PRIVATE METHODS -----

        private void OnDrawingDependentItemChanged(object sender, EventArgs e)
        {
            // Any of the three projection changes simply requests a redraw.
            this.Invalidate();
        }

        // ----- PUBLIC OVERRIDES -----

        public override void Draw(Android.Graphics.Canvas canvas)
        {
            base.Draw(canvas);

            // The context and the fonts live only for this draw and are disposed when it ends.
            using (DrawingContext context = new DrawingContext(canvas))
            using (FontCache fonts = new FontCache(FontCache.DefaultFontSize))
            {
                this.mapView.RenderOverlays(context, fonts, null);
            }
        }
    }
}
