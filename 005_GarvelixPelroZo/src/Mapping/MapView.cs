using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;
using TouchableView = Garvelix.PelroZo.UI.Primitives.TouchableView;

namespace Garvelix.PelroZo.Mapping.Primitives
{
    /// <summary>
    /// Shows a map and maintains all related state.
    /// </summary>
    internal class MapView : TouchableView
    {
        public event EventHandler TapOnMapBackground;
        public event EventHandler TouchInProgressChanged;
        public event EventHandler UserPanned;
        public event EventHandler UserZoomed;
        public event EventHandler<MapRenderAheadEventArgs> RenderAhead;
        public event EventHandler<BeforeOverlayRenderEventArgs> BeforeOverlayRender;
        public event EventHandler<MapGestureEventArgs> UserGesture;

        private MercatorProjection projection;

        private MapRendererAsynchronous renderer;

        private MapRenderResult primaryMap;

        private MapRenderResult renderAheadMap;

        private MapRenderResult previewMap;

        private List<MapOverlay> overlays;
        private MapRenderingEnvironment overlaysRenderingEnvironment;

        private object hotElement;

        private Control topCentreView;

        private MercatorProjection startProjection;
        private MercatorProjection finishProjection;

        private IndependentTimer momentumTimer;

        private IndependentTimer zoomTimer;

        private int animationStart;
        private int animationDuration;

        private bool touchInProgress;

        private MapPanGesture panGesture;

        private bool pendingRender = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="MapView"/> class.
        /// </summary>
        public MapView()
        {
            // The view starts with a 100x100 bounds so the projection has a usable size before the
            // first resize.
            this.projection = new MercatorProjection(ScaledRendering.DotsPerInch);
            this.projection.ClientBounds = new RectangleF(0, 0, 100, 100);
            this.projection.VisibleAreaChanged += this.OnProjectionChanged;
            this.projection.ScaleChanged += this.OnProjectionChanged;
            this.projection.RotationChanged += this.OnProjectionChanged;

            this.renderer = new MapRendererAsynchronous(new MapDataManager());
            this.renderer.AsyncRenderCompleted += this.OnAsyncRenderCompleted;
            this.renderer.PreviewRender += this.OnPreviewRender;

            // The renderer starts with its own manager. Assigning a new instance here goes through
            // the setter, which subscribes to change notifications.
            this.MapData = new MapDataManager();

            this.momentumTimer = new IndependentTimer(TimeSpan.FromMilliseconds(20));
            this.momentumTimer.Tick += this.OnMomentumTimerTick;

            this.zoomTimer = new IndependentTimer(TimeSpan.FromMilliseconds(200));
            this.zoomTimer.Tick += this.OnZoomTimerTick;

            this.overlays = new List<MapOverlay>();

            this.overlaysRenderingEnvironment = new MapRenderingEnvironment();

            this.SetStyle(ControlStyles.Selectable, true);
        }

        /// <summary>
        /// Raises the UserGesture event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnUserGesture(MapGestureEventArgs e)
        {
            if (this.UserGesture != null)
            {
                this.UserGesture(this, e);
            }
        }

        /// <summary>
        /// Raises the BeforeOverlayRender event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnBeforeOverlayRender(BeforeOverlayRenderEventArgs e)
        {
            if (this.BeforeOverlayRender != null)
            {
                this.BeforeOverlayRender(this, e);
            }
        }

        /// <summary>
        /// Gets or sets a control to draw at the centre of the top of the map.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Control TopCentreView
        {
            get
            {
                return this.topCentreView;
            }

            set
            {
                if (value != this.topCentreView)
                {
                    if (this.topCentreView != null)
                    {
                        this.Controls.Remove(this.topCentreView);
                    }

                    this.topCentreView = value;

                    if (this.topCentreView != null)
                    {
                        this.Controls.Add(this.topCentreView);
                    }

                    this.LayoutSubviews();
                }
            }
        }

        internal void LayoutSubviews()
        {
        }

        private float minScale = 2000;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float MinScale
        {
            get
            {
                return this.minScale;
            }

            set
            {
                this.minScale = value;
            }
        }

        private float maxScale = 1.5e7f;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float MaxScale
        {
            get
            {
                return this.maxScale;
            }

            set
            {
                this.maxScale = value;
            }
        }

        /// <summary>
        /// Gets the map renderer.
        /// </summary>
        public MapRenderer Renderer
        {
            get
            {
                return this.renderer;
            }
        }

        /// <summary>
        /// Gets or sets the source of map data.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MapDataManager MapData
        {
            get
            {
                return this.renderer.MapData;
            }

            set
            {
                // The handler is moved from the old manager to the new one, so only the current
                // manager can trigger a redraw.
                if (value != this.renderer.MapData)
                {
                    // deregister events
                    if (this.MapData != null)
                    {
                        this.MapData.MappedEntitiesChanged -= this.OnMappedEntitiesChanged;
                    }

                    this.renderer.MapData = value;
                    this.Invalidate();

                    // register events
                    if (this.MapData != null)
                    {
                        this.MapData.MappedEntitiesChanged += this.OnMappedEntitiesChanged;
                    }
                }
            }
        }

        private void OnMappedEntitiesChanged(object sender, EventArgs e)
        {
            this.InvalidateMap();
        }

        /// <summary>
        /// Gets or sets a value indicating whether allows the user to rotate the map.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool AllowUserRotate
        {
            get
            {
                return false;
            }

            set
            {
            }
        }

        /// <summary>
        /// Gets the effective projection.
        /// </summary>
        public MercatorProjection EffectiveProjection
        {
            get
            {
                // While animating, this returns the destination. Keyboard steps and new renders
                // therefore work from where the view is going, not from the current frame.
                return this.momentumTimer.IsEnabled ? this.finishProjection : this.Projection;
            }
        }

        /// <summary>
        /// Gets a value indicating whether animation is in progress.
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                return this.momentumTimer.IsEnabled;
            }
        }

        /// <summary>
        /// Animates the view to the position and scale defined by the target projection.
        /// </summary>
        /// <param name="targetProjection">The target projection.</param>
        /// <param name="duration">The duration of the animation (milliseconds).</param>
        /// <returns>A value indicating whether the animation was started.</returns>
        public bool AnimateTo(MercatorProjection targetProjection, int duration)
        {
            // avoid problems associated with a zero sized bounds
            if ((targetProjection.ClientBounds.Width <= 0) || (targetProjection.ClientBounds.Height <= 0))
            {
                return false;
            }

            if (MercatorProjection.AreProjectionsEqual(targetProjection, this.Projection))
            {
                return false;
            }

            //// break off at the current position
            if (this.momentumTimer.IsEnabled)
            {
                this.momentumTimer.Stop();
            }

            // The start is a copy, so later changes to Projection during the animation do not move
            // the interpolation origin. A new animation starts from wherever the previous one had
            // reached.
            this.startProjection = this.Projection.Clone();
            this.finishProjection = targetProjection;
            this.animationStart = Environment.TickCount;
            this.animationDuration = duration;
            this.momentumTimer.Start();

            // if the renderer is not asynchronous we don't want to do this
            // because it causes the target map to be drawn and then
            // the intermediate maps to be drawn too, followed by an update to
            // the contents of the target map. this would require that asynchronous
            // renderers came to the end of the queued before presenting anything,
            // which is exactly how this works anyway:
            if (this.renderer.Asynchronous)
            {
                // request a render of the destinatino map
                using (var g = this.CreateGraphics())
                {
                    var pixelSize = new Size(
                        (int)Math.Ceiling(this.finishProjection.ClientBounds.Width),
                        (int)Math.Ceiling(this.finishProjection.ClientBounds.Height));
                    this.StartAsyncRender(g, this.finishProjection, pixelSize, MapRenderJobFlags.None);
                }
            }

            return true;
        }

        /// <summary>
        /// Animates the view to a specified position.
        /// </summary>
        /// <param name="position">The desired new position.</param>
        /// <param name="duration">The duration of the animation (milliseconds).</param>
        /// <returns>
        /// A value indicating whether the animation was started.
        /// </returns>
        public bool AnimateTo(Garvelix.Mapping.EarthPosition position, int duration)
        {
            // Only the centre changes. The scale is copied from the current view so the move does
            // not zoom.
            var newProj = this.Projection.Clone();
            newProj.CentrePoint = position;
            newProj.Scale = this.Projection.Scale;
            return this.AnimateTo(newProj, duration);
        }

        private void FinishAnimation()
        {
            if (this.IsAnimating)
            {
                // Copying the finish values raises projection change events that would request a
                // render. pendingRender is restored so that only an already pending request
                // survives.
                var pendingRender = this.pendingRender;
                this.momentumTimer.Stop();
                this.Projection.CentrePoint = this.finishProjection.CentrePoint;
                this.Projection.Scale = this.finishProjection.Scale;
                this.Projection.Rotation = this.finishProjection.Rotation;

                // restore pending render because we just want to the visual properties of the projection
                this.pendingRender = pendingRender;

                // Ending the animation also clears TouchInProgress. Overlays hidden during motion
                // and overlay keys then draw again.
                this.TouchInProgress = false;
            }
        }

        private void OnMomentumTimerTick(object sender, EventArgs e)
        {
            // Once the elapsed time exceeds the duration, the finish values are applied directly.
            // The view therefore always ends exactly on the target, whatever the timer resolution.
            var past = Environment.TickCount - this.animationStart;
            if (past > this.animationDuration)
            {
                this.FinishAnimation();
                return;
            }

            // Setting the centre and scale below raises OnProjectionChanged, which sets
            // pendingRender through InvalidateMap. The saved value is put back at the end so
            // animation frames reuse existing images; AnimateTo has already requested the
            // destination render.
            var pendingRender = this.pendingRender;

            // t runs from 0 to 1 over the animation. At t = 0.5, centreTime is sin(pi/4) ≈ 0.707
            // and scaleTime is 1 - cos(pi/4) ≈ 0.293. The centre therefore covers most of its
            // distance early, and the scale changes mostly late.
            var t = (float)past / this.animationDuration;

            // ease in
            var centreTime = (float)Math.Sin((t * Math.PI) / 2);

            // ease out
            var scaleTime = 1f - (float)Math.Cos((t * Math.PI) / 2);

            var centreDistance = RhumbLine.CalculateDistance(this.startProjection.CentrePoint, this.finishProjection.CentrePoint);
            var centreBearing = RhumbLine.CalculateHeading(this.startProjection.CentrePoint, this.finishProjection.CentrePoint);

            // For the rotation, we need to ensure that we don't wander past the direction of the new heading
            // due to (for example) missing a couple of degrees in the time calculations.
            var rotationDifference = BearingUtilities.GetDifference(this.startProjection.Rotation, this.finishProjection.Rotation);
            // Differences under one degree are not interpolated, so the rotation is left at the
            // start value rather than being nudged by rounding.
            if (Math.Abs(rotationDifference) >= 1)
            {
                this.Projection.Rotation = this.startProjection.Rotation + (float)rotationDifference * t;
            }

            // The centre moves along the rhumb line from start to finish by a fraction of its
            // length. At t = 1 it reaches the finish centre exactly.
            this.Projection.CentrePoint = RhumbLine.CalculatePosition(
                this.startProjection.CentrePoint, centreBearing, centreDistance * centreTime);
            this.Projection.PixelsPerMile = this.startProjection.PixelsPerMile + ((this.finishProjection.PixelsPerMile - this.startProjection.PixelsPerMile) * scaleTime);

            this.pendingRender = pendingRender;
        }

        private void DisposeRenderAheadMap()
        {
            if (this.renderAheadMap != null)
            {
                this.DisposeMapRenderResult(this.renderAheadMap);
                this.renderAheadMap = null;
            }
        }

        private void DisposeMapRenderResult(MapRenderResult result)
        {
            result.Layer.DisposeOrReturnToCache();
        }

        /// <summary>
        /// This is raised by the renderer. The bitmap is captured here and handed to the control's
        /// thread with BeginInvoke, because the previous preview and Invalidate are owned by that
        /// thread.
        /// </summary>
        private void OnPreviewRender(object sender, PreviewRenderEventArgs e)
        {
            if (this.IsDisposed || !this.IsHandleCreated)
            {
                return;
            }
            
            var preview = GdiBitmapFactory.Instance.GetBitmapFromBufferedGraphics(e.Context, Size.Round(e.Projection.ClientBounds.Size));
            try
            {
                this.BeginInvoke(new EventHandler((a, b) => this.PreviewRenderArrived(e, preview)));
            }
            catch
            {
                // if this fails, the control is being disposed of
            }
        }

        private void PreviewRenderArrived(PreviewRenderEventArgs e, GdiBitmap preview)
        {
            // Only one preview is kept. The older one is returned to the cache before being
            // replaced.
            if (this.previewMap != null)
            {
                this.DisposeMapRenderResult(this.previewMap);
            }

            this.previewMap = new MapRenderResult(e.Job, preview);
            this.Invalidate();
        }

        private void OnAsyncRenderCompleted(object sender, AsyncRenderCompletedEventArgs e)
        {
            if (this.IsDisposed || !this.IsHandleCreated)
            {
                return;
            }

            this.BeginInvoke(new EventHandler((a, b) => this.MapRenderResultArrived(e.Result)));
        }

        private void MapRenderResultArrived(MapRenderResult result)
        {
            // sometimes a ten mile radius map may be drawn inside a twenty mile radius
            // map prior to that map being drawn (because we constantly prefer the preview version of the map).
            // we need to avoid redrawing the inner map, so let's not throw away
            // maps that are not usable
            if ((result.Job.Flags & MapRenderJobFlags.RenderAhead) == MapRenderJobFlags.RenderAhead)
            {
                this.DisposeRenderAheadMap();
                this.renderAheadMap = result;
            }
            else
            {
                if (this.primaryMap != null)
                {
                    this.DisposeMapRenderResult(this.primaryMap);
                }

                this.primaryMap = result;

                if (this.previewMap != null)
                {
                    this.DisposeMapRenderResult(this.previewMap);
                    this.previewMap = null;
                }
            }

            // we don't want to renderahead when a renderahead just completed because this leads to an infinite loop
            // if we don't have a render ahead map then we should always try to render ahead of the primaryMap
            // because we will request a remap at the end of this method
            if ((result.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead)
            {
                MapRenderAheadEventArgs e = null;
                // A render-ahead is only requested when the renderer is idle, no render is pending
                // and the primary map is complete, so it never competes with a visible render.
                if ((!this.renderer.Busy) && (!this.pendingRender) && (this.primaryMap != null) && this.primaryMap.IsComplete)
                {
                    e = new MapRenderAheadEventArgs(this.Projection);
                    this.OnRenderAhead(e);
                }

                if ((e != null) && (e.AheadProjection != null))
                {
                    using (Graphics g = this.CreateGraphics())
                    {
                        this.StartAsyncRender(g, e.AheadProjection, e.PixelSize, MapRenderJobFlags.RenderAhead);
                    }
                }
                else
                {
                    // With no render-ahead requested, the old render-ahead image would no longer
                    // match the primary map, so it is released.
                    this.DisposeRenderAheadMap();
                }
            }

            foreach (var overlay in this.overlays)
            {
                overlay.NotifyMapRenderResultArrived(result);
            }

            this.Invalidate();
        }

        private void OnMapDependentItemChanged(object sender, EventArgs e)
        {
            this.InvalidateMap();
        }

        private void OnProjectionChanged(object sender, EventArgs e)
        {
            // try to avoid having the map redraw while a touch is in progress
            if (!this.touchInProgress)
            {
                this.InvalidateMap();
            }
            else
            {
                this.Invalidate();
            }

            this.NotifyMapCameraChanged();
        }

        private void NotifyMapCameraChanged()
        {
            // as the map camera moves, the screen positions of items may need updating
            foreach (var overlay in this.overlays)
            {
                overlay.NotifyMapCameraChanged();
            }
        }

        private void OnTerrainTilesChanged(object sender, EventArgs e)
        {
            this.InvalidateMap();
        }

        /// <summary>
        /// Requests that the map be redrawn and all dependent components be redrawn.
        /// </summary>
        public void InvalidateMap()
        {
            // Repeated calls before the next paint collapse into one render request.
            if (!this.pendingRender)
            {
                this.pendingRender = true;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Raises the <see cref="UserZoomed"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnUserZoomed(EventArgs e)
        {
            if (this.UserZoomed != null)
            {
                this.UserZoomed(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="UserPanned"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnUserPanned(EventArgs e)
        {
            if (this.UserPanned != null)
            {
                this.UserPanned(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="TouchInProgressChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnTouchInProgressChanged(EventArgs e)
        {
            if (this.TouchInProgressChanged != null)
            {
                this.TouchInProgressChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="TapOnMapBackground"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnTapOnMapBackground(EventArgs e)
        {
            if (this.TapOnMapBackground != null)
            {
                this.TapOnMapBackground(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // remove and dispose of all overlay
                foreach (var overlay in this.overlays.ToArray())
                {
                    this.RemoveOverlay(overlay);
                    overlay.Dispose();
                }

                // may well be an enabled timer
                this.momentumTimer.Dispose();

                // may well be busy processing
                this.renderer.Dispose();

                // may well have a bitmap
                this.DisposeRenderAheadMap();

                if (this.primaryMap != null)
                {
                    this.DisposeMapRenderResult(this.primaryMap);
                    this.primaryMap = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns the objects at a supplied projection point.
        /// </summary>
        /// <param name="projectionPoint">
        /// The point to test at.
        /// </param>
        /// <param name="enlargeRectangles">
        /// A value indicating whether to enlarge rectangle-based hit test areas.
        /// </param>
        /// <returns>
        /// An object containing hit test results.
        /// </returns>
        public MapHitTestResults HitTest(PointF projectionPoint, bool enlargeRectangles)
        {
            var ret = new MapHitTestResults();

            if (this.PrimaryMap != null)
            {
                // where did the user tap?
                var position = this.Projection.LocalToWorld(projectionPoint);

                // get the tapped location in rendered bitmap co-ordinates
                var bitmapPoint = this.PrimaryMap.Job.Projection.WorldToLocalPlatform(position);

                // maps that we can collate
                var matches = new List<EntityRenderResult>();
                var areas = new List<double>();

                // event arguments
                var e = new EntityHitTestEventArgs(this.PrimaryMap.Job.Projection, position, bitmapPoint);

                // loop through all maps which were rendered
                foreach (var entityResult in this.PrimaryMap.EntityRenderResults)
                {
                    double distance;
                    if ((entityResult.HitTestFunction != null) &&
                        entityResult.HitTestFunction(bitmapPoint, entityResult.HitTestData, this.PrimaryMap.Job.Projection, out distance))
                    {
                        matches.Add(entityResult);
                        // The value stored with each match is the sort key: distance for the
                        // function and delegate tests, polygon area for polygons, and rectangle
                        // area for bounds.
                        areas.Add(distance);
                    }
                    else if (entityResult.HitTest != null)
                    {
                        // get the distance from the point to the entity
                        var distanceToEntity = entityResult.HitTest(e);
                        if (!Double.IsNaN(distanceToEntity))
                        {
                            matches.Add(entityResult);
                            areas.Add(distanceToEntity);
                        }
                    }
                    else if ((entityResult.HitTestPolygon != null) && IsPointInPolygon(entityResult.HitTestPolygon, bitmapPoint))
                    {
                        matches.Add(entityResult);
                        areas.Add(PolygonUtilities.AreaOfPolygon(entityResult.HitTestPolygon));
                    }
                    else
                    {
                        var r = entityResult.HitTestBounds;

                        // Entities with empty bounds and no other test never match.
                        if (r != RectangleF.Empty)
                        {
                            if (enlargeRectangles)
                            {
                                // enlarge tiny rectangles (because the user's fat finger might not quite hit it)
                                var enlarged = ScaledRendering.EnsureHitTestSize(r);
                                if (!enlarged.Contains(bitmapPoint))
                                {
                                    // the point is not even close
                                    continue;
                                }
                            }
                            else
                            {
                                if (!r.Contains(bitmapPoint))
                                {
                                    continue;
                                }
                            }

                            matches.Add(entityResult);
                            areas.Add(r.Width * r.Height);
                        }
                    }
                }

                var arrayMatches = matches.ToArray();

                // order by area, decrease
                Array.Sort(areas.ToArray(), arrayMatches);

                ret.EntityResults.AddRange(arrayMatches);
            }

            foreach (var overlay in this.overlays)
            {
                // Overlays are only hit when they are drawn. VisibleWhenNoTouch overlays are
                // skipped while a touch is in progress.
                if (overlay.Visibility == MapOverlayVisibility.Visible ||
                    (overlay.Visibility == MapOverlayVisibility.VisibleWhenNoTouch && !this.TouchInProgress))
                {
                    var hitResults = overlay.HitTest(projectionPoint, enlargeRectangles);
                    if (hitResults != null)
                    {
                        ret.OverlayResults.AddRange(hitResults);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// The points array must hold at least one point. If the first point reappears before the
        /// last position, the array holds several rings joined end to end, and each ring is tested
        /// separately. Example: A B C A D E F D is tested as A B C A and D E F D.
        /// </summary>
        internal static bool IsPointInPolygon(PointF[] points, PointF point)
        {
            var firstPoint = points[0];
            var selfClosingPolygon = false;

            // the first point and the last point will often be the same, which
            // causes strange behaviour in the hit detection, so close the polygons that self-close
            for (var i = 1; i < (points.Length - 1); i++)
            {
                if (points[i] == firstPoint)
                {
                    selfClosingPolygon = true;
                    break;
                }
            }

            if (!selfClosingPolygon)
            {
                return PolygonUtilities.PointInPolygon(points, point);
            }

            var currentPolygonPoints = new List<PointF>();

            var currentPoint = firstPoint;
            for (var i = 0; i < points.Length; i++)
            {
                var pt = points[i];
                currentPolygonPoints.Add(pt);
                if (currentPolygonPoints.Count == 1)
                {
                    currentPoint = points[i];
                }
                else
                {
                    if (points[i] == currentPoint)
                    {
                        // reached the point that closes the current sub-polygon
                        if (PolygonUtilities.PointInPolygon(currentPolygonPoints.ToArray(), point))
                        {
                            // inside this sub-polygon
                            return true;
                        }

                        currentPolygonPoints.Clear();
                    }
                }
            }

            // Points after the last closed ring form an open ring, and it is still tested.
            if (currentPolygonPoints.Count > 0)
            {
                if (PolygonUtilities.PointInPolygon(currentPolygonPoints.ToArray(), point))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the enumeration of overlays.
        /// </summary>
        public IEnumerable<MapOverlay> Overlays
        {
            get
            {
                return this.overlays;
            }
        }

        /// <summary>
        /// Adds an overlay to the map.
        /// </summary>
        /// <param name="overlay">
        /// The overlay to add.
        /// </param>
        public void AddOverlay(MapOverlay overlay)
        {
            this.overlays.Add(overlay);
            overlay.Map = this;
            overlay.OnAddedToMap();
            this.OverlaysChanged();
        }

        /// <summary>
        /// Removes an overlay from the map.
        /// </summary>
        /// <param name="overlay">
        /// The overlay to remove.
        /// </param>
        public void RemoveOverlay(MapOverlay overlay)
        {
            // Removing an overlay that is not on this map does nothing.
            if (this.overlays.Contains(overlay))
            {
                this.overlays.Remove(overlay);
                overlay.OnRemovedFromMap();
                overlay.Map = null;
                this.OverlaysChanged();
            }
        }

        internal void OverlaysChanged()
        {
            // The list is kept ordered by Layer, so drawing runs bottom to top and hit searches
            // run top to bottom. List.Sort is not stable, so overlays with equal Layer can change
            // relative order.
            this.overlays.Sort((s1, s2) => s1.Layer.CompareTo(s2.Layer));
            this.Invalidate();
        }

        /// <summary>
        /// Gets or sets the map element currently under the mouse.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object HotElement
        {
            get
            {
                return this.hotElement;
            }

            set
            {
                if (value != this.hotElement)
                {
                    var old = this.hotElement;
                    this.hotElement = value;

                    if (this.hotElement != old)
                    {
                        // Refresh repaints at once, so the hover highlight follows the mouse
                        // without waiting for a queued paint.
                        this.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the map that was rendered as a result of the last full redraw.
        /// </summary>
        public MapRenderResult PrimaryMap
        {
            get
            {
                return this.primaryMap;
            }
        }

        /// <summary>
        /// Gets the map view projection.
        /// </summary>
        public MercatorProjection Projection
        {
            get
            {
                return this.projection;
            }
        }

        /// <summary>
        /// Fits the given region plus some other distance in miles.
        /// </summary>
        /// <param name="region">
        /// The region.
        /// </param>
        /// <param name="borderMiles">
        /// The border in miles.
        /// </param>
        public void ZoomTo(SphereRegion region, double borderMiles)
        {
            this.ZoomTo(region, borderMiles, Double.NaN);
        }

        /// <summary>
        /// Fits the given region plus some other distance in miles.
        /// </summary>
        /// <param name="region">
        /// The region.
        /// </param>
        /// <param name="borderMiles">
        /// The border in miles.
        /// </param>
        /// <param name="maximumPixelsPerMile">
        /// The maximum pixels per mile to use.
        /// </param>
        public void ZoomTo(SphereRegion region, double borderMiles, double maximumPixelsPerMile)
        {
            var newProjection = MercatorProjection.CreateProjectionFor(
                region, borderMiles, new SizeF(this.ClientRectangle.Size.Width, this.ClientRectangle.Size.Height), ScaledRendering.DotsPerInch);
            // NaN means no limit. Otherwise the Min call caps how far the fit can zoom in.
            if (!Double.IsNaN(maximumPixelsPerMile))
            {
                newProjection.PixelsPerMile = Math.Min(newProjection.PixelsPerMile, maximumPixelsPerMile);
            }

            this.Projection.CentrePoint = newProjection.CentrePoint;
            this.Projection.PixelsPerMile = newProjection.PixelsPerMile;
            this.OnZoomChanged();
        }

        public static double[] FixedZoomSizes
        {
            get
            {
                // A new array is built on each call, so callers cannot change the shared values.
                return new[] 
                {
                    0.15,
                    0.59,
                    1.11,
                    3.0,
                    5.61,
                    9.03,
                    14.55,
                    25.78,
                    45.67,
                    100.0,
                    350.0,
                    750.0
                };
            }
        }

        /// <summary>
        /// Called when the zoom has changed.
        /// </summary>
        protected virtual void OnZoomChanged()
        {
        }

        public void ZoomInSmooth()
        {
            // A smaller Scale zooms in. Each press changes it by a factor of 1.1.
            this.Projection.Scale /= 1.1;
            this.OnZoomChanged();
        }

        public void ZoomOutSmooth()
        {
            this.Projection.Scale *= 1.1;
            this.OnZoomChanged();
        }

        /// <summary>
        /// Without this, the arrow keys would go to focus navigation and never reach OnKeyDown.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Right:
                case Keys.Up:
                case Keys.Down:
                    return true;
            }

            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Each arrow key moves the view by 40 mm on screen, converted to a world position.
            // Starting from EffectiveProjection lets repeated presses during an animation add up
            // from the destination.
            var projection = this.EffectiveProjection;

            var target = Garvelix.Mapping.EarthPosition.Unknown;
            var moveDistanceMillimetres = 40;
            if (e.KeyCode == Keys.Left)
            {
                target = projection.LocalToWorld(
                    new PointF(
                    projection.ClientBounds.X + (projection.ClientBounds.Width / 2) - ScaledRendering.MM(moveDistanceMillimetres),
                    projection.ClientBounds.Y + (projection.ClientBounds.Height / 2)));
            }
            else if (e.KeyCode == Keys.Right)
            {
                target = projection.LocalToWorld(
                    new PointF(
                    projection.ClientBounds.X + (projection.ClientBounds.Width / 2) + ScaledRendering.MM(moveDistanceMillimetres),
                    projection.ClientBounds.Y + (projection.ClientBounds.Height / 2)));
            }
            else if (e.KeyCode == Keys.Up)
            {
                target = projection.LocalToWorld(
                    new PointF(
                    projection.ClientBounds.X + (projection.ClientBounds.Width / 2),
                    projection.ClientBounds.Y + (projection.ClientBounds.Height / 2) - ScaledRendering.MM(moveDistanceMillimetres)));
            }
            else if (e.KeyCode == Keys.Down)
            {
                target = projection.LocalToWorld(
                    new PointF(
                    projection.ClientBounds.X + (projection.ClientBounds.Width / 2),
                    projection.ClientBounds.Y + (projection.ClientBounds.Height / 2) + ScaledRendering.MM(moveDistanceMillimetres)));
            }

            // Keys other than the arrows leave target as Unknown, and then nothing moves.
            if (Garvelix.Mapping.EarthPosition.IsValid(target))
            {
                this.AnimateTo(target, 200);
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);

            if (e.KeyChar == '+')
            {
                this.ZoomInSmooth();
            }
            else if (e.KeyChar == '-')
            {
                this.ZoomOutSmooth();
            }
        }

        private void OnZoomTimerTick(object sender, EventArgs e)
        {
            // This runs once per wheel burst. It ends the touch state and then requests the
            // full-quality render that was held back during wheel zooming.
            this.zoomTimer.IsEnabled = false;
            this.TouchInProgress = false;
            this.InvalidateMap();
        }

        /// <summary>
        /// Determines which touch recipient would like a gesture.
        /// </summary>
        /// <param name="type">
        /// The gesture type.
        /// </param>
        /// <param name="untransformedLocation">
        /// The untransformed location.
        /// </param>
        /// <param name="startPoint">
        /// The start point.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>
        /// The touch recipient.
        /// </returns>
        public override ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF untransformedLocation, PointF startPoint, object data)
        {
            ITouchRecipient recipient = this;

            // Overlays are sorted by ascending Layer, so the scan runs from the top layer down.
            // The topmost overlay that wants the gesture takes it, and the map itself takes it
            // only if none does.
            for (var i = this.overlays.Count - 1; i >= 0; i--)
            {
                if (this.overlays[i].WouldLikeGesture(type, startPoint, data))
                {
                    recipient = this.overlays[i];
                    break;
                }
            }

            this.OnUserGesture(new MapGestureEventArgs(type, recipient));
            return recipient;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool TouchInProgress
        {
            get
            {
                return this.touchInProgress;
            }

            private set
            {
                if (value != this.touchInProgress)
                {
                    this.touchInProgress = value;
                    this.OnTouchInProgressChanged(EventArgs.Empty);
                }
            }
        }

        public RectangleF UsableArea
        {
            get
            {
                return (RectangleF)this.Bounds;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A click during a wheel burst cancels the delayed render and ends the touch state at
            // once.
            if (this.zoomTimer.IsEnabled)
            {
                this.zoomTimer.IsEnabled = false;
                this.TouchInProgress = false;
            }

            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.Button == MouseButtons.None)
            {
                this.GetHotElement(new Point(e.X, e.Y));
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            if (e.Button == MouseButtons.None)
            {
                // A wheel step cancels any running animation before changing the scale.
                this.momentumTimer.Stop();

                // Disabling and re-enabling restarts the 200 ms countdown. The full render only
                // happens after the wheel has been still for 200 ms, through OnZoomTimerTick.
                this.zoomTimer.IsEnabled = false;
                this.zoomTimer.IsEnabled = true;
                this.TouchInProgress = true;

                this.OnUserGesture(new MapGestureEventArgs(MapGestureType.Pinch, this));

                // Scale and offset changes below would request a render on every wheel detent. The
                // saved flag is restored so rendering waits for the zoom timer.
                var pendingRender = this.pendingRender;

                var hoverPosition = Garvelix.Mapping.EarthPosition.Unknown;
                if (this.ClientRectangle.Contains(e.Location))
                {
                    hoverPosition = this.Projection.LocalToWorld(e.Location);
                }

                // Get the scroll amount (normally 120 per detent)
                double delta = e.Delta;

                // Calculate how many detents that is
                delta /= SystemInformation.MouseWheelScrollDelta;
                if (delta > 0)
                {
                    this.Projection.Scale = Math.Min(Math.Max(this.Projection.Scale / (1 + (0.1 * delta)), this.MinScale), this.MaxScale);
                }
                else
                {
                    this.Projection.Scale = Math.Min(Math.Max(this.Projection.Scale * (1 - (0.1 * delta)), this.MinScale), this.MaxScale);
                }

                // The projection is shifted by however far the hovered world position moved on
                // screen, so it ends up back under the cursor. Example: if it moved from (200,
                // 150) to (190, 140), the offset grows by (10, 10).
                if (hoverPosition != Garvelix.Mapping.EarthPosition.Unknown)
                {
                    // we zoomed in or out by wheelDelta/120 'steps'. try to keep the
                    // thing that's under the mouse under the mouse
                    var afterPoint = this.Projection.WorldToLocal(hoverPosition);
                    var offsetMoveX = e.X - afterPoint.X;
                    var offsetMoveY = e.Y - afterPoint.Y;
                    this.Projection.PixelOffset = new PointF(this.Projection.PixelOffset.X + offsetMoveX, this.Projection.PixelOffset.Y + offsetMoveY);
                }

                this.pendingRender = pendingRender;

                this.OnUserZoomed(EventArgs.Empty);
            }
        }

        public override void TouchPanStarted(PointF startPoint)
        {
            this.momentumTimer.Stop();

            this.panGesture = new MapPanGesture(this);
            this.panGesture.TouchPanStarted(startPoint);
            this.TouchInProgress = true;
        }

        public override void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF translation, int numberOfTouches)
        {
            // Moves that arrive without a started pan are ignored.
            if (this.panGesture == null)
            {
                return;
            }

            // Pan moves are shown from existing images. The saved flag is restored so no render is
            // requested for each move.
            var pendingRender = this.pendingRender;
            this.panGesture.TouchPanMoved(untransformedCurrentPoint, currentPoint, translation, numberOfTouches);
            this.pendingRender = pendingRender;

            this.OnUserPanned(EventArgs.Empty);
        }

        public override void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
        {
            if (this.panGesture != null)
            {
                bool panFinished;
                this.panGesture.TouchPanStopped(finalPoint, delta, velocity, numberOfTouches, out panFinished);
                this.panGesture = null;
                // If the gesture reports that the pan has not finished, TouchInProgress stays set.
                if (panFinished)
                {
                    this.TouchInProgress = false;
                }
            }
        }    

        public override void TouchTap(PointF point)
        {
            this.OnTapOnMapBackground(EventArgs.Empty);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.HotElement = null;
        }

        private void GetHotElement(Point location)
        {
            // The hot element also comes from the topmost overlay that reports one at the point.
            for (var i = this.overlays.Count - 1; i >= 0; i--)
            {
                var elem = this.overlays[i].GetHotElementAt(location);
                if (elem != null)
                {
                    this.HotElement = elem;
                    return;
                }
            }

            this.HotElement = null;
        }

        /// <summary>
        /// While animating, the start and finish projections are resized too, so the animation
        /// keeps interpolating in the new client size.
        /// </summary>
        private void UpdateClientBounds()
        {
            if (Width >= 1 && Height >= 1)
            {
                // update the projection client bounds
                if ((ClientRectangle.Width != this.projection.ClientBounds.Width) || (ClientRectangle.Height != this.projection.ClientBounds.Height))
                {
                    if (this.IsAnimating)
                    {
                        this.startProjection.ClientBounds = new Rectangle(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
                        this.finishProjection.ClientBounds = new Rectangle(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
                    }

                    this.projection.ClientBounds = new Rectangle(0, 0, this.ClientRectangle.Width, this.ClientRectangle.Height);
                }
            }
        }

        protected override void OnResize()
        {
            base.OnResize();
            this.UpdateClientBounds();
            this.LayoutSubviews();
        }

        internal void RenderOverlays(DrawingContext context, FontCache mapFonts, object state)
        {
            var e = new OverlayRenderEventArgs(context, this.Projection, this.overlaysRenderingEnvironment, mapFonts, false, state);
            // VisibleWhenNoTouch overlays are left out while touching or animating, which keeps
            // moving frames cheap.
            foreach (var overlay in this.overlays)
            {
                if (overlay.Visibility == MapOverlayVisibility.Visible)
                {
                    overlay.Draw(e, context, mapFonts, false);
                }
                else if (overlay.Visibility == MapOverlayVisibility.VisibleWhenNoTouch && !this.TouchInProgress && !this.IsAnimating)
                {
                    overlay.Draw(e, context, mapFonts, false);
                }
            }

            // keys should be rendered afterwards so that they appear above all graphics
            foreach (var overlayToDrawKeyFor in this.overlays)
            {
                // Keys are also held back during touch and animation, for both visibility modes.
                if (overlayToDrawKeyFor.Visibility == MapOverlayVisibility.Visible || overlayToDrawKeyFor.Visibility == MapOverlayVisibility.VisibleWhenNoTouch)
                {
                    if (!this.TouchInProgress && !this.IsAnimating)
                    {
                        overlayToDrawKeyFor.DrawKey(e, mapFonts);
                    }
                }
            }
        }

        protected override void Draw(DrawingContext context)
        {
            base.Draw(context);

            // Bounds are refreshed before painting, so a render requested in this paint uses the
            // current size.
            this.UpdateClientBounds();

            this.PaintCore(context);
        }

        private void PaintCore(DrawingContext context)
        {
            // Without this, a zero-sized view would request a zero-sized render.
            if (this.ClientRectangle.Width < 1 || this.ClientRectangle.Height < 1)
            {
                // it seems we can be painted when there is insufficient space
                return;
            }

            // clear the view
            context.Graphics.Clear(this.BackColor);

            // render maps asynchronously
            this.RenderMapsAsynchronous(context);

            var e = new BeforeOverlayRenderEventArgs();
            this.OnBeforeOverlayRender(e);

            // A handler may supply fonts. Whichever cache is used, it is disposed after every
            // paint, so a supplied cache must not be reused afterwards.
            if (e.MapFonts == null)
            {
                e.MapFonts = new FontCache(FontCache.DefaultFontSize);
            }

            this.RenderOverlays(context, e.MapFonts, e.State);
            e.MapFonts.Dispose();
        }

        /// <summary>
        /// Maps are drawn in this order: render-ahead, then preview, then primary. Each later draw
        /// covers the earlier one wherever it has pixels, so the older, coarser images only show at
        /// the edges the primary map does not reach.
        /// </summary>
        private void RenderMapsAsynchronous(DrawingContext context)
        {
            // The render-ahead map is only considered while the user is touching, while an
            // animation is running, or when the primary map no longer fits the current projection.
            if (this.renderAheadMap != null)
            {
                // if the primary map is null then a redraw definitely will be needed
                var maybe = (this.TouchInProgress || this.IsAnimating);
                var redrawNeeded = (this.primaryMap != null) && this.IsMapRedrawNeeded(this.Projection, this.primaryMap.Job.Projection);
                if (maybe || redrawNeeded)
                {
                    // (1) if it has different rotation, then a map is unavoidable
                    // (2) if proj.unprojected bounds contains this.LocalToWorld(ClientBounds) then dont need a redraw
                    var redrawNecessary = this.primaryMap != null && this.primaryMap.Job.Projection.Rotation == this.Projection.Rotation &&
                        this.primaryMap.Job.Projection.ClippingRegion.Contains(this.Projection.ClippingRegion);

                    // While animating, a render-ahead image drawn at a different rotation would
                    // show up skewed, so it is not drawn.
                    if (this.IsAnimating &&
                        this.renderAheadMap.Job.Projection.Rotation != this.Projection.Rotation)
                    {
                        redrawNecessary = true;
                    }

                    if (!redrawNecessary)
                    {
                        context.Save();
                        context.ClipToRect(this.ClientRectangle);
                        context.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
                        this.RenderMapResult(context, this.renderAheadMap);
                        context.Restore();
                    }
                }
            }

            // use the preview map because it looks nicer while the user is touching the display; this
            // only applies if there is no immediately available map from the renderahead
            if (this.previewMap != null)
            {
                if ((this.primaryMap != null) && this.IsMapRedrawNeeded(this.Projection, this.primaryMap.Job.Projection))
                {
                    this.RenderMapResult(context, this.previewMap);
                }
            }

            if (this.primaryMap != null)
            {
                this.RenderMapResult(context, this.primaryMap);
            }

            // Only one new render is requested per invalidation, and it is sized for
            // EffectiveProjection. During an animation the image is therefore rendered for the
            // destination, not for an intermediate frame.
            if (this.pendingRender)
            {
                var size = new Size((int)Math.Ceiling(this.EffectiveProjection.ClientBounds.Width), (int)Math.Ceiling(this.EffectiveProjection.ClientBounds.Height));

                // we must set this now because StartAsyncRender might cause this method to be re-entered
                this.pendingRender = false;
                this.StartAsyncRender(context.Graphics, this.EffectiveProjection, size, MapRenderJobFlags.None);
            }
        }

        /// <summary>
        /// The job gets its own clone of the projection, so later panning or zooming does not
        /// change a render that is already queued.
        /// </summary>
        private void StartAsyncRender(Graphics graphics, MercatorProjection projection, Size pixelSize, MapRenderJobFlags flags)
        {
            // buffered graphics are 32bpp; giving that to the renderer can result in a faster than
            // normal render, then blitting that back to the window.
            var buffered = BufferedGraphicsManager.Current.Allocate(graphics, new Rectangle(0, 0, (int)Math.Ceiling(projection.ClientBounds.Width), (int)Math.Ceiling(projection.ClientBounds.Height)));
            buffered.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            this.renderer.RenderAsync(new WindowsMapRenderJob(projection.Clone(), flags, pixelSize, buffered));
        }

        protected virtual void OnRenderAhead(MapRenderAheadEventArgs e)
        {
            if (this.RenderAhead != null)
            {
                this.RenderAhead(this, e);
            }
        }

        /// <summary>
        /// The image's own corners are mapped into the current view. The result is blitted unscaled
        /// when it lines up exactly, stretched when it is only scaled, and drawn as a parallelogram
        /// from three corners when it is rotated.
        /// </summary>
        private void RenderMapResult(DrawingContext context, MapRenderResult result)
        {
            var imageProjection = (MercatorProjection)result.Job.Projection;

            // All four corners are converted inside one coordinate group centred on the view.
            // Corners on either side of the wrap line therefore stay on the same side and are not
            // split across the world.
            this.Projection.EnterCoordinateGroup(this.Projection.CentrePoint, false);

            var imageTopLeft =
                this.Projection.WorldToLocalPlatform(imageProjection.LocalToWorldWithoutWrapping(new PointF(result.Job.Projection.ClientBounds.X, result.Job.Projection.ClientBounds.Y)));

            var imageTopRight =
                this.Projection.WorldToLocalPlatform(imageProjection.LocalToWorldWithoutWrapping(new PointF(result.Job.Projection.ClientBounds.Right, result.Job.Projection.ClientBounds.Y)));

            var imageBottomLeft =
                this.Projection.WorldToLocalPlatform(imageProjection.LocalToWorldWithoutWrapping(new PointF(result.Job.Projection.ClientBounds.X, result.Job.Projection.ClientBounds.Bottom)));

            var imageBottomRight =
                this.Projection.WorldToLocalPlatform(imageProjection.LocalToWorldWithoutWrapping(new PointF(result.Job.Projection.ClientBounds.Right, result.Job.Projection.ClientBounds.Bottom)));

            this.Projection.LeaveCoordinateGroup();

            // Equal rounded top edges and left edges mean the image is axis-aligned on screen. The
            // width check excludes images that would appear mirrored.
            if (Math.Round(imageTopLeft.Y) == Math.Round(imageTopRight.Y) &&
                Math.Round(imageTopLeft.X) == Math.Round(imageBottomLeft.X) &&
                imageTopRight.X > imageTopLeft.X)
            {
                // no real rotation to deal with
                if (Math.Round(imageTopRight.X - imageTopLeft.X) == result.Job.Projection.ClientBounds.Width &&
                    Math.Round(imageTopRight.X - imageTopLeft.X) == result.Job.PixelSize.Width && Math.Round(imageBottomLeft.Y - imageTopLeft.Y) == result.Job.PixelSize.Height)
                {
                    Win32.FastBitBlt(context.Graphics, result.Layer.Handle, (int)imageTopLeft.X, (int)imageTopLeft.Y, result.Job.PixelSize.Width, result.Job.PixelSize.Height);
                }
                else
                {
                    Win32.FastStretchBlt(context.Graphics, result.Layer.Handle, (int)imageTopLeft.X, (int)imageTopLeft.Y, (int)(imageTopRight.X - imageTopLeft.X), (int)(imageBottomLeft.Y - imageTopLeft.Y), result.Job.PixelSize.Width, result.Job.PixelSize.Height);
                }
            }
            else
            {
                var northEuclid = (float)PolygonUtilities.GetAngleBetween(imageTopLeft, imageTopRight) - 90;

                var center = new PointF((imageTopLeft.X + imageTopRight.X + imageBottomLeft.X + imageBottomRight.X) / 4, (imageTopLeft.Y + imageTopRight.Y + imageBottomLeft.Y + imageBottomRight.Y) / 4);
                var mapSizeOnScreen = new SizeF(PolygonUtilities.CalculateDistance(imageTopLeft, imageTopRight), PolygonUtilities.CalculateDistance(imageTopLeft, imageBottomLeft));
                Win32.FastPlgBlt(context.Graphics, result.Layer.Handle, Point.Round(imageTopLeft), Point.Round(imageTopRight), Point.Round(imageBottomLeft), 0, 0, result.Job.PixelSize.Width, result.Job.PixelSize.Height);
            }
        }

        /// <summary>
        /// Determines whether the current projection could be satisfied with
        /// the available map.
        /// </summary>
        /// <param name="currentProjection">
        /// The current projection.
        /// </param>
        /// <param name="availableMap">
        /// The available map.
        /// </param>
        /// <returns>
        /// Returns false if the available map is suitable for drawing on the current projection
        /// without an ugly zoom.
        /// </returns>
        private bool IsMapRedrawNeeded(PortableProjection currentProjection, PortableProjection availableMap)
        {
            if (availableMap.Rotation != currentProjection.Rotation)
            {
                return true;
            }

            if (availableMap.Scale != currentProjection.Scale)
            {
                return true;
            }

            var white = Rectangle.Round(availableMap.GetClientBoundsInPlatformCoordinates());
            var offset = currentProjection.WorldToLocalPlatform(availableMap.LocalToWorldPlatform(new PointF(white.X, white.Y)));
            white.Offset((int)Math.Round(offset.X), (int)Math.Round(offset.Y));

            var requirement = Rectangle.Round(currentProjection.GetClientBoundsInPlatformCoordinates());

            return !white.Contains(requirement);
        }

        public void SetBackgroundColor(Color color)
        {
            this.BackColor = color;
        }
    }
}
