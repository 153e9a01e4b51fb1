/*
 * Hosts a Google Maps view with two drawing layers and a zoom toolbar stacked over it, and passes
 * Android lifecycle calls, camera changes and map type changes through to the map. The map arrives
 * asynchronously in OnMapReady. Until OnReady runs, camera updates are held back, and only the
 * latest one is applied afterwards. Long presses and hit tests convert between screen and earth
 * positions through a GoogleMapProjection built for the current camera, then query the entity
 * render results and the overlays. If the native map view cannot be created, the lifecycle calls
 * do nothing, but the layers and toolbar are still added.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Android.Content;
using Garvelix.PelroZo.Drawing;
using Android.Gms.Maps;
using Android.OS;
using Android.Views;
using Garvelix.PelroZo.UI;
using AndroidX.Core.Content;
using Android.Gms.Maps.Model;
using SkyDemonGraphicResources = Garvelix.PelroZo.PelroZoGraphicResources;

namespace Garvelix.PelroZo.Mapping
{
    internal class NativeMapView : ViewGroup, IOnMapReadyCallback, GoogleMap.IOnMapLongClickListener
    {
        // ----- CONSTANTS -----

        private const double MinimumRegionSize = 200d / 1852d;

        // ----- PRIVATE MEMBERS -----

        private Android.Gms.Maps.MapView gmsMapView;
        private GoogleMap googleMap;

        private NativeMapOverlaysOverlay overlaysOverlay;
        private NativeMapEntitiesOverlay entitiesOverlay;

        private ToolBar zoomToolbar;
        private ToolBarButton zoomInButton;
        private ToolBarButton zoomOutButton;

        /// <summary>
        /// Set by OnReady; until then ProcessCameraUpdate stores updates instead of applying them.
        /// </summary>
        private bool mapReady;

        private bool pendingCameraAnimated;

        /// <summary>
        /// Only one pending update is held, so a later call made before the map is ready replaces
        /// an earlier one along with its animation flag.
        /// </summary>
        private CameraUpdate pendingCameraUpdate;

        // ----- PUBLIC EVENTS -----

        public event EventHandler Ready;

        // ----- PUBLIC CONSTRUCTORS -----

        public NativeMapView(Garvelix.Mapping.Managers.MapDataManager mapData, Bundle bundle) : base(UserInterfaceHelpers.CurrentActivity)
        {
            // Map options
            GoogleMapOptions options = new GoogleMapOptions()
                .InvokeMapType(GoogleMap.MapTypeSatellite)
                .InvokeZoomControlsEnabled(false)
                .InvokeCompassEnabled(true);

            // Any failure while creating or starting the native map view leaves gmsMapView null,
            // and the lifecycle methods and OnLayout then skip it.
            try
            {
                this.gmsMapView = new Android.Gms.Maps.MapView(this.Context, options);
                this.gmsMapView.OnCreate(bundle);
                this.gmsMapView.GetMapAsync(this);
                this.AddView(this.gmsMapView);
            }
            catch
            {
                this.gmsMapView = null;
            }

            // Children are added in the order map, entities, overlays, toolbar, and later children
            // draw over earlier ones. So overlays sit above entities, and the toolbar sits above
            // both.
            this.entitiesOverlay = new NativeMapEntitiesOverlay(this, mapData);
            this.AddView(this.entitiesOverlay);

            this.overlaysOverlay = new NativeMapOverlaysOverlay(this);
            this.AddView(this.overlaysOverlay);

            this.zoomToolbar = new ToolBar();
            this.zoomToolbar.BackgroundColor = ColorUtility.FromArgb(200, SkyDemonColorTable.ToolbarColor);
            this.zoomToolbar.PadEdges = false;
            this.zoomToolbar.CornerRadii = new Rectangle(ScaledRendering.HitTestSize / 2, ScaledRendering.HitTestSize / 2, ScaledRendering.HitTestSize / 2, 0);

            // Both buttons share one click handler, which tells them apart by sender.
            this.zoomOutButton = new ToolBarButton(SkyDemonGraphicResources.MinusIcon, new EventHandler(OnToolBarButtonClick));
            this.zoomOutButton.ActivationStyle = ButtonActivationStyle.SimpleWithLongPress;
            this.zoomToolbar.AddButton(this.zoomOutButton);

            this.zoomInButton = new ToolBarButton(SkyDemonGraphicResources.PlusIcon, new EventHandler(OnToolBarButtonClick));
            this.zoomInButton.ActivationStyle = ButtonActivationStyle.SimpleWithLongPress;
            this.zoomToolbar.AddButton(this.zoomInButton);

            this.AddView(this.zoomToolbar);
        }

        // ----- PROTECTED OVERRIDES -----

        protected override void Dispose(bool disposing)
        {
            // Only the two overlay views are disposed here; the native map view is left to the
            // OnDestroy lifecycle call.
            if (disposing)
            {
                if (this.overlaysOverlay != null)
                {
                    this.overlaysOverlay.Dispose();
                    this.overlaysOverlay = null;
                }

                if (this.entitiesOverlay != null)
                {
                    this.entitiesOverlay.Dispose();
                    this.entitiesOverlay = null;
                }
            }

            base.Dispose(disposing);
        }

        // ----- PUBLIC PROPERTIES -----

        public List<EntityRenderResult> EntityRenderResults
        {
            get
            {
                // Falls back to an empty list when the entities overlay has none, so callers can
                // iterate without a null check.
                var ers = this.entitiesOverlay.EntityRenderResults;

                if (ers == null)
                    ers = new List<EntityRenderResult>();

                return ers;
            }
        }

        public void OnMapLongClick(LatLng nativepoint)
        {
            // Long presses at positions that EarthPosition.IsValid rejects are dropped. The
            // projection then turns the position back into the screen point that the overlays
            // expect.
            var earthPoint = new Garvelix.Mapping.EarthPosition(nativepoint.Longitude, nativepoint.Latitude);
            if (!Garvelix.Mapping.EarthPosition.IsValid(earthPoint))
                return;
            var point = this.CreateProjection().WorldToLocalPlatform(earthPoint);

            // Only the overlay chosen for a long press receives it; if no overlay claims it,
            // nothing happens.
            var recipient = this.overlaysOverlay.DetermineGestureRecipient(MapGestureType.LongPress, point, null);
            if (recipient != null)
                recipient.TouchLongPress(point);
        }

        /// <summary>
        /// A long press at a position goes to the overlays as a long click on the map does.
        /// </summary>
        public void OnLongPress(Planning.EarthPositionEventArgs e)
        {
            // LatLng takes latitude first while EarthPosition takes longitude first, hence the
            // swapped order.
            this.OnMapLongClick(new LatLng(e.Position.LatitudeInDegrees, e.Position.LongitudeInDegrees));
        }

        /// <summary>
        /// Draws the map's overlays onto a context laid over the map.
        /// </summary>
        public void RenderOverlays(DrawingContext context)
        {
            this.overlaysOverlay.Draw(context.Canvas);
        }

        public MapHitTestResults HitTest(PointF projectionPoint, bool enlargeRectangles)
        {
            MapHitTestResults results = new MapHitTestResults();

            // The touch point is converted to an earth position and back, so entity tests use the
            // point where the projection itself would place that position.
            var projection = this.CreateProjection();

            // Entities
            List<EntityRenderResult> results1 = new List<EntityRenderResult>();
            List<double> depths1 = new List<double>();
            Garvelix.Mapping.EarthPosition touchpointEarthPosition = projection.LocalToWorldPlatform(projectionPoint);
            PointF touchPoint = projection.WorldToLocalPlatform(touchpointEarthPosition);
            EntityHitTestEventArgs args = new EntityHitTestEventArgs(projection, touchpointEarthPosition, touchPoint);
            // Each entity is tested only by the first test it provides, in this order: hit test
            // function, hit test callback, polygon, then bounds. Each match records a depth: the
            // function's reported distance, the callback's result (NaN meaning a miss), the
            // polygon's area, or the bounds' area.
            foreach (var er in this.EntityRenderResults)
            {
                double distance;

                if (er.HitTestFunction != null && er.HitTestFunction(touchPoint, er.HitTestData, projection, out distance))
                {
                    results1.Add(er);
                    depths1.Add(distance);
                }
                else if (er.HitTest != null)
                {
                    var depth = er.HitTest(args);
                    if (!double.IsNaN(depth))
                    {
                        results1.Add(er);
                        depths1.Add(depth);
                    }
                }
                else if (er.HitTestPolygon != null && Garvelix.PelroZo.Mapping.MapView.IsPointInPolygon(er.HitTestPolygon, touchPoint))
                {
                    results1.Add(er);
                    depths1.Add(PolygonUtilities.AreaOfPolygon(er.HitTestPolygon));
                }
                else if (er.HitTestBounds != RectangleF.Empty)
                {
                    // Bounds are grown to at least the hit test size before containment is
                    // checked, but the depth still uses the original width times height.
                    var bounds = ScaledRendering.EnsureHitTestSize(er.HitTestBounds);
                    if (bounds.Contains(touchPoint))
                    {
                        results1.Add(er);
                        depths1.Add(er.HitTestBounds.Width * er.HitTestBounds.Height);
                    }
                }
            }

            var entityResults = results1.ToArray();

            // Sorts the entities by ascending depth, so where areas are used as depths, smaller
            // targets come first; a 10 by 10 box (100) precedes a 20 by 20 box (400).
            Array.Sort(depths1.ToArray(), entityResults);
            results.EntityResults.AddRange(entityResults);

            // Overlays
            foreach (var overlay in this.Overlays)
            {
                // Only overlays that are Visible or VisibleWhenNoTouch are asked, and a null
                // result adds nothing.
                if (overlay.Visibility == MapOverlayVisibility.Visible || overlay.Visibility == MapOverlayVisibility.VisibleWhenNoTouch)
                {
                    var oresults = overlay.HitTest(projectionPoint, enlargeRectangles);
                    if (oresults != null)
                        results.OverlayResults.AddRange(oresults);
                }
            }
            return results;
        }

        protected virtual void OnReady(EventArgs e)
        {
            // The flag is set before the pending update is flushed, so ProcessCameraUpdate applies
            // that update instead of storing it again.
            this.mapReady = true;

            if (this.pendingCameraUpdate != null)
            {
                this.ProcessCameraUpdate(this.pendingCameraUpdate, this.pendingCameraAnimated);
                this.pendingCameraUpdate = null;
            }

            if (this.Ready != null)
                this.Ready(this, e);
        }

        // ----- PROTECTED OVERRIDES -----

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Measure the whole view works out how big it is.

            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

            // The view takes the full sizes from the measure specs whatever their mode. Every
            // child is still measured first, so each child has its own measured size for OnLayout.
            int measuredWidth = Android.Views.View.MeasureSpec.GetSize(widthMeasureSpec);
            int measuredHeight = Android.Views.View.MeasureSpec.GetSize(heightMeasureSpec);

            // But we must still call this on each child to get it to adapt its size as necessary.

            for (int i = 0; i < this.ChildCount; i++)
            {
                Android.Views.View nativeChild = this.GetChildAt(i);
                this.MeasureChild(nativeChild, widthMeasureSpec, heightMeasureSpec);
            }

            this.SetMeasuredDimension(measuredWidth, measuredHeight);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            // The map and both layers fill the whole client area, and the toolbar is placed at the
            // bottom-left at its measured size.
            Rectangle clientBounds = new Rectangle(0, 0, right - left, bottom - top);

            if (this.gmsMapView != null)
                this.gmsMapView.Layout(clientBounds);

            if (this.overlaysOverlay != null)
                this.overlaysOverlay.Layout(clientBounds);

            if (this.entitiesOverlay != null)
                this.entitiesOverlay.Layout(clientBounds);

            this.zoomToolbar.Layout(new Rectangle(clientBounds.X, clientBounds.Bottom - this.zoomToolbar.MeasuredHeight, this.zoomToolbar.MeasuredWidth, this.zoomToolbar.MeasuredHeight));
        }

        // ----- PRIVATE METHODS -----

        private void OnToolBarButtonClick(object sender, EventArgs e)
        {
            if (sender == this.zoomInButton)
                this.ZoomIn();
            else if (sender == this.zoomOutButton)
                this.ZoomOut();
        }

        private void ZoomIn()
        {
            // Zoom buttons go through ProcessCameraUpdate with animation, so presses made before
            // the map is ready are held like any other camera update.
            this.ProcessCameraUpdate(CameraUpdateFactory.ZoomIn(), true);
        }

        private void ZoomOut()
        {
            this.ProcessCameraUpdate(CameraUpdateFactory.ZoomOut(), true);
        }

        // ----- PUBLIC PROPERTIES -----

        public Android.Gms.Maps.MapView MapView
        {
            get { return this.gmsMapView; }
        }

        public GoogleMap GoogleMap
        {
            get { return this.googleMap; }
        }

        public void AddOverlay(MapOverlay overlay)
        {
            this.overlaysOverlay.AddOverlay(overlay);
        }

        public IEnumerable<MapOverlay> Overlays
        {
            get { return this.overlaysOverlay.Overlays; }
        }

        public MapRenderer Renderer
        {
            get
            {
                return this.entitiesOverlay.Renderer;
            }
        }

        // ----- PUBLIC METHODS -----

        public void OnResume()
        {
            if (this.gmsMapView != null)
                this.gmsMapView.OnResume();
        }

        public void OnPause()
        {
            if (this.gmsMapView != null)
                this.gmsMapView.OnPause();
        }

        public void OnDestroy()
        {
            if (this.gmsMapView != null)
                this.gmsMapView.OnDestroy();
        }

        public void OnSaveInstanceState(Bundle outState)
        {
            if (this.gmsMapView != null)
                this.gmsMapView.OnSaveInstanceState(outState);
        }

        public void OnLowMemory()
        {
            if (this.gmsMapView != null)
                this.gmsMapView.OnLowMemory();
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            // Hybrid replaces the satellite type set in the options, and the layers are told of
            // the change.
            this.googleMap = googleMap;

            // select hybrid as map mode
            this.ShowHybrid();

            // enable user location icon
            if (ContextCompat.CheckSelfPermission(UserInterfaceHelpers.CurrentActivity, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted)
            {
                googleMap.MyLocationEnabled = true;
            }

            googleMap.UiSettings.MyLocationButtonEnabled = false;

            // Both layers receive the map before OnReady, so they are hooked to camera events
            // before any held camera update is applied.
            this.overlaysOverlay.NotifyGoogleMapReady(googleMap);
            this.entitiesOverlay.NotifyGoogleMapReady(googleMap);

            googleMap.SetOnMapLongClickListener(this);

            // If the map view has not been given a size yet, OnReady is posted to the view to run
            // later, instead of applying a pending camera update to a zero-sized view now.
            if (gmsMapView.Width == 0 || gmsMapView.Height == 0)
                gmsMapView.Post(() =>
                {
                    this.OnReady(EventArgs.Empty);
                });
            else
                this.OnReady(EventArgs.Empty);
        }

        private void NotifyMapTypeChanged()
        {
            // Either layer may already be gone after Dispose, hence the null checks.
            if (this.overlaysOverlay != null)
                this.overlaysOverlay.NotifyMapTypeChanged();
            if (this.entitiesOverlay != null)
                this.entitiesOverlay.NotifyMapTypeChanged();
        }

        public void ShowTerrain()
        {
            // This method and the other Show methods and Showing properties use googleMap
            // directly, so they need OnMapReady to have run first.
            this.googleMap.MapType = GoogleMap.MapTypeTerrain;
            this.NotifyMapTypeChanged();
        }

        public bool ShowingTerrain
        {
            get { return this.googleMap.MapType == GoogleMap.MapTypeTerrain; }
        }

        public void ShowHybrid()
        {
            this.googleMap.MapType = GoogleMap.MapTypeHybrid;
            this.NotifyMapTypeChanged();
        }

        public bool ShowingHybrid
        {
            get { return this.googleMap.MapType == GoogleMap.MapTypeHybrid; }
        }

        public void ShowRoad()
        {
            this.googleMap.MapType = GoogleMap.MapTypeNormal;
            this.NotifyMapTypeChanged();
        }

        public bool ShowingRoad
        {
            get { return this.googleMap.MapType == GoogleMap.MapTypeNormal; }
        }

        public void ShowSatellite()
        {
            this.googleMap.MapType = GoogleMap.MapTypeSatellite;
            this.NotifyMapTypeChanged();
        }

        public bool ShowingSatellite
        {
            get { return this.googleMap.MapType == GoogleMap.MapTypeSatellite; }
        }

        public void ProcessCameraUpdate(CameraUpdate cameraUpdate, bool animated)
        {
            // Before the map is ready the update is only stored, and OnReady applies it later.
            if (!this.mapReady)
            {
                this.pendingCameraUpdate = cameraUpdate;
                this.pendingCameraAnimated = animated;
                return;
            }

            // An IllegalStateException from the map is swallowed, so such an update is silently
            // dropped.
            try
            {
                if (animated)
                    this.googleMap.AnimateCamera(cameraUpdate);
                else
                    this.googleMap.MoveCamera(cameraUpdate);
            }
            catch (Java.Lang.IllegalStateException) { }
        }

        public void ZoomToRegion(Garvelix.Mapping.SphereRegion region, bool animated)
        {
            // MinimumRegionSize is 200 / 1852, about 0.108, in the units that GetApproximateWidth
            // and GetApproximateHeight return.
            double minimumRegionSize = MinimumRegionSize;

            double approximateDegreesWidth = region.GetApproximateWidth();
            double approximateDegreesHeight = region.GetApproximateHeight();

            // ensure that the region size is not too small otherwise we will zoom in too much.
            if (approximateDegreesWidth < minimumRegionSize)
            {
                // Example: a width of 0.05 falls short by 0.058, so a point 0.029 west of the west
                // edge and another 0.029 east of the east edge are added, using that value as the
                // distance given to GreatCircle.CalculatePosition.
                double addition = minimumRegionSize - approximateDegreesWidth;
                region.AddRangePoint(Garvelix.Mapping.GreatCircle.CalculatePosition(new Garvelix.Mapping.EarthPosition(region.LongitudeStart, region.Centre.LatitudeInDegrees), 270, addition / 2));
                region.AddRangePoint(Garvelix.Mapping.GreatCircle.CalculatePosition(new Garvelix.Mapping.EarthPosition(region.LongitudeStart + region.LongitudeSpan, region.Centre.LatitudeInDegrees), 90, addition / 2));
            }

            if (approximateDegreesHeight < minimumRegionSize)
            {
                double addition = minimumRegionSize - approximateDegreesHeight;
                // The same padding is applied north and south when the height falls short.
                region.AddRangePoint(Garvelix.Mapping.GreatCircle.CalculatePosition(new Garvelix.Mapping.EarthPosition(region.Centre.LongitudeInDegrees, region.FurthestNorth), 0, addition / 2));
                region.AddRangePoint(Garvelix.Mapping.GreatCircle.CalculatePosition(new Garvelix.Mapping.EarthPosition(region.Centre.LongitudeInDegrees, region.FurthestSouth), 180, addition / 2));
            }

            var latlngBoundsBuilder = new LatLngBounds.Builder();
            // The bounds cover the region's four corners, and a padding of zero fits them to the
            // view edges.
            latlngBoundsBuilder.Include(new LatLng(region.FurthestNorth, region.LongitudeStart));
            latlngBoundsBuilder.Include(new LatLng(region.FurthestNorth, region.LongitudeStart + region.LongitudeSpan));
            latlngBoundsBuilder.Include(new LatLng(region.FurthestSouth, region.LongitudeStart + region.LongitudeSpan));
            latlngBoundsBuilder.Include(new LatLng(region.FurthestSouth, region.LongitudeStart));

            var nativeUpdate = CameraUpdateFactory.NewLatLngBounds(latlngBoundsBuilder.Build(), 0);
            this.ProcessCameraUpdate(nativeUpdate, animated);
        }

        public void ZoomToEntity(Garvelix.Mapping.Entity entity, bool animated)
        {
            // Do we have a GeometryEntity?

            var ge = entity as Garvelix.Mapping.GeometryEntity;
            // An entity of both kinds triggers both zooms, with the spot one applied last; an
            // entity of neither kind leaves the camera unchanged.
            if (ge != null)
            {
                this.ZoomToRegion(ge.Geometry.ClippingRegion, animated);
            }

            // Do we have a SpotEntity?

            var se = entity as Garvelix.Mapping.SpotEntity;
            if (se != null)
            {
                // Spot entities are framed with 1000 visible metres.
                this.ZoomToPoint(se.Position, 1000d, animated);
            }
        }

        public void ZoomToPoint(Garvelix.Mapping.EarthPosition position, double visibleMetres, bool animated)
        {
            // visibleMetres is divided by 1852 before being used as the region's size around the
            // position; for example, 1000 gives about 0.54.
            Garvelix.Mapping.SphereRegion region = new Garvelix.Mapping.SphereRegion(position, visibleMetres / 1852d);

            this.ZoomToRegion(region, animated);
        }

        /// <summary>
        /// Over satellite or hybrid imagery a label is drawn light on a dark outline, as on the
        /// aerial chart, so that it can be read; over the road map it is left as it is.
        /// </summary>
        public PelroZoLabelStyle AdjustLabelStyle(PelroZoLabelStyle style)
        {
            if (this.googleMap == null || this.googleMap.MapType == GoogleMap.MapTypeNormal)
                return style;

            // Styles whose outline and fore colours are both fully transparent are returned
            // unchanged.
            if (style.OutlineColor.A != 0 || style.ForeColor.A != 0)
            {
                style.OutlineColor = ColorUtility.Black;
                style.ForeColor = ColorUtility.White;
            }
            return style;
        }

        internal PortableProjection CreateProjection()
        {
            // Returns null before the map is ready, and each call captures the camera as it is at
            // that moment.
            if (this.googleMap != null)
                return new GoogleMapProjection(this.MapView, this.googleMap, this.googleMap.Projection);
            return null;
        }

        public void SetNeedsOverlayDisplay()
        {
            // Only the overlays layer is redrawn here, while InvalidateMap below redraws only the
            // entities layer.
            this.overlaysOverlay.Invalidate();
        }

        public void InvalidateMap()
        {
            this.entitiesOverlay.Invalidate();
        }
    }
}
