using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Android.Content;
using Android.Views;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

using ABitmap = Android.Graphics.Bitmap;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Shows a map and maintains all related state.
    /// An Android view: maps are rendered off the UI thread and drawn on the view's canvas,
    /// gestures come from a TouchAssistant, and a zoom toolbar and a layers toolbar over the map
    /// raise MapCommand.
    /// </summary>
    internal class MapView : ViewGroup, ITouchAssistantHost, ITouchRecipient
    {
        public event EventHandler TapOnMapBackground;
        public event EventHandler TouchInProgressChanged;
        public event EventHandler UserPanned;
        public event EventHandler UserZoomed;
        public event EventHandler<MapRenderAheadEventArgs> RenderAhead;
        public event EventHandler<BeforeOverlayRenderEventArgs> BeforeOverlayRender;
        public event EventHandler<MapGestureEventArgs> UserGesture;
        public event EventHandler<MapCommandEventArgs> MapCommand;
        public event EventHandler Resized;
        public event EventHandler Resize;

        private MercatorProjection projection;

        private MapRendererAsynchronous renderer;

        private MapRenderResult primaryMap;

        private MapRenderResult renderAheadMap;

        private MapRenderResult previewMap;

        /// <summary>
        /// The rendered GDI+ images as Android bitmaps, made once when a result arrives.
        /// </summary>
        private Dictionary<MapRenderResult, ABitmap> androidImages = new Dictionary<MapRenderResult, ABitmap>();

        private List<MapOverlay> overlays;
        private MapRenderingEnvironment overlaysRenderingEnvironment;

        private object hotElement;

        private View topCentreView;

        private MercatorProjection startProjection;
        private MercatorProjection finishProjection;

        private IndependentTimer momentumTimer;

        private IndependentTimer zoomTimer;

        private int animationStart;
        private int animationDuration;

        private bool touchInProgress;

        private MapPanGesture panGesture;

        private bool pendingRender = true;

        private bool disposed;

        private Color backColor = Color.White;

        private TouchAssistant touchAssistant;

        private float pinchStartScale;
        private PointF pinchStartPoint;

        private ToolBar zoomToolbar;
        private ToolBarButton zoomInButton;
        private ToolBarButton zoomOutButton;
        private ToolBar layersToolbar;
        private ToolBarButton layersButton;

        private Rectangle usableArea;

        /// <summary>
        /// Only gives the render job something to allocate its buffer against.
        /// </summary>
        private static readonly Bitmap bufferTarget = new Bitmap(1, 1);

        /// <summary>
        /// Initializes a new instance of the <see cref="MapView"/> class.
        /// </summary>
        public MapView()
            : this(UserInterfaceHelpers.CurrentActivity)
        {
        }

        public MapView(Context context)
            : base(context)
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

            this.touchAssistant = new TouchAssistant(this);

            this.zoomToolbar = new ToolBar();
            this.zoomToolbar.BackgroundColor = ColorUtility.FromArgb(200, PelroZoColorTable.ToolbarColor);
            this.zoomToolbar.PadEdges = false;
            this.zoomOutButton = new ToolBarButton(PelroZoGraphicResources.MinusIcon, new EventHandler(this.OnToolBarButtonClick));
            this.zoomToolbar.AddButton(this.zoomOutButton);
            this.zoomInButton = new ToolBarButton(PelroZoGraphicResources.PlusIcon, new EventHandler(this.OnToolBarButtonClick));
            this.zoomToolbar.AddButton(this.zoomInButton);
            this.AddView(this.zoomToolbar);

            this.layersToolbar = new ToolBar();
            this.layersToolbar.BackgroundColor = ColorUtility.FromArgb(200, PelroZoColorTable.ToolbarColor);
            this.layersToolbar.PadEdges = false;
            this.layersButton = new ToolBarButton(PelroZoGraphicResources.LayersIcon, new EventHandler(this.OnToolBarButtonClick));
            this.layersToolbar.AddButton(this.layersButton);
            this.AddView(this.layersToolbar);

            // The map draws itself in OnDraw, under the toolbars.
            this.SetWillNotDraw(false);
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

        protected virtual void OnMapCommand(MapCommandEventArgs e)
        {
            if (this.MapCommand != null)
            {
                this.MapCommand(this, e);
            }
        }

        protected virtual void OnResized(EventArgs e)
        {
            if (this.Resized != null)
            {
                this.Resized(this, e);
            }

            if (this.Resize != null)
            {
                this.Resize(this, e);
            }
        }

        /// <summary>
        /// Gets or sets a control to draw at the centre of the top of the map.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public View TopCentreView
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
                        this.RemoveView(this.topCentreView);
                    }

                    this.topCentreView = value;

                    if (this.topCentreView != null)
                    {
                        this.AddView(this.topCentreView);
                    }

                    this.LayoutSubviews();
                }
            }
        }

        /// <summary>
        /// The toolbars sit at the bottom of the usable area, zoom at the left and layers at the
        /// right.
        /// </summary>
        internal void LayoutSubviews()
        {
            var area = Rectangle.Round(this.UsableArea);
            this.zoomToolbar.Measure(MeasureSpec.MakeMeasureSpec(area.Width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(area.Height, MeasureSpecMode.AtMost));
            this.zoomToolbar.Layout(new Rectangle(area.X, area.Bottom - this.zoomToolbar.MeasuredHeight, this.zoomToolbar.MeasuredWidth, this.zoomToolbar.MeasuredHeight));
            this.layersToolbar.Measure(MeasureSpec.MakeMeasureSpec(area.Width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(area.Height, MeasureSpecMode.AtMost));
            this.layersToolbar.Layout(new Rectangle(area.Right - this.layersToolbar.MeasuredWidth, area.Bottom - this.layersToolbar.MeasuredHeight, this.layersToolbar.MeasuredWidth, this.layersToolbar.MeasuredHeight));
        }

        /// <summary>
        /// The toolbar with the zoom out and zoom in buttons, at the bottom left of the usable area.
        /// </summary>
        public ToolBar ZoomToolbar
        {
            get { return this.zoomToolbar; }
        }

        /// <summary>
        /// The toolbar with the map layers button, at the bottom right of the usable area.
        /// </summary>
        public ToolBar LayersToolbar
        {
            get { return this.layersToolbar; }
        }

        /// <summary>
        /// How the map images are made. Synchronous waits for each render before drawing, for a
        /// view that is set once and not moved.
        /// </summary>
        public MapRenderingStrategy RenderingStrategy { get; set; }

        private void OnToolBarButtonClick(object sender, EventArgs e)
        {
            if (sender == this.zoomInButton)
            {
                this.OnMapCommand(new MapCommandEventArgs(MapCommands.ZoomInFixed));
            }
            else if (sender == this.zoomOutButton)
            {
                this.OnMapCommand(new MapCommandEventArgs(MapCommands.ZoomOutFixed));
            }
            else if (sender == this.layersButton)
            {
                this.OnMapCommand(new MapCommandEventArgs(MapCommands.Layers));
            }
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
                // While animating, this returns the destination. New renders therefore work from
                // where the view is going, not from the current frame.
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
            if (this.renderer.Asynchronous && this.RenderingStrategy != MapRenderingStrategy.Synchronous)
            {
                // request a render of the destinatino map
                var pixelSize = new Size(
                    (int)Math.Ceiling(this.finishProjection.ClientBounds.Width),
                    (int)Math.Ceiling(this.finishProjection.ClientBounds.Height));
                this.StartAsyncRender(this.finishProjection, pixelSize, MapRenderJobFlags.None);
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
            ABitmap image;
            if (this.androidImages.TryGetValue(result, out image))
            {
                this.androidImages.Remove(result);
                image.Dispose();
            }

            result.Layer.DisposeOrReturnToCache();
        }

        /// <summary>
        /// This is raised by the renderer. The bitmap is captured here and handed to the control's
        /// thread with Post, because the previous preview and Invalidate are owned by that
        /// thread.
        /// </summary>
        private void OnPreviewRender(object sender, PreviewRenderEventArgs e)
        {
            if (this.disposed)
            {
                return;
            }
            
            var preview = GdiBitmapFactory.Instance.GetBitmapFromBufferedGraphics(e.Context, Size.Round(e.Projection.ClientBounds.Size));
            try
            {
                this.Post(() => this.PreviewRenderArrived(e, preview));
            }
            catch
            {
                // if this fails, the control is being disposed of
            }
        }

        private void PreviewRenderArrived(PreviewRenderEventArgs e, GdiBitmap preview)
        {
            if (this.disposed)
            {
                preview.DisposeOrReturnToCache();
                return;
            }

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
            if (this.disposed)
            {
                return;
            }

            this.Post(() => this.MapRenderResultArrived(e.Result));
        }

        private void MapRenderResultArrived(MapRenderResult result)
        {
            if (this.disposed)
            {
                result.Layer.DisposeOrReturnToCache();
                return;
            }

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
                    this.StartAsyncRender(e.AheadProjection, e.PixelSize, MapRenderJobFlags.RenderAhead);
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
            if (disposing && !this.disposed)
            {
                this.disposed = true;

                // remove and dispose of all overlay
                foreach (var overlay in this.overlays.ToArray())
                {
                    this.RemoveOverlay(overlay);
                    overlay.Dispose();
                }

                // may well be an enabled timer
                this.momentumTimer.Dispose();
                this.zoomTimer.Dispose();

                // may well be busy processing
                this.renderer.Dispose();

                // may well have a bitmap
                this.DisposeRenderAheadMap();

                if (this.previewMap != null)
                {
                    this.DisposeMapRenderResult(this.previewMap);
                    this.previewMap = null;
                }

                if (this.primaryMap != null)
                {
                    this.DisposeMapRenderResult(this.primaryMap);
                    this.primaryMap = null;
                }

                this.touchAssistant.Dispose();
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
                        // The highlight shows at the next draw.
                        this.Invalidate();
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
        /// The view's place in its parent.
        /// </summary>
        public Rectangle Bounds
        {
            get { return new Rectangle(this.Left, this.Top, this.Width, this.Height); }
        }

        /// <summary>
        /// The view's own area, at (0, 0).
        /// </summary>
        public Rectangle ClientRectangle
        {
            get { return new Rectangle(0, 0, this.Width, this.Height); }
        }

        /// <summary>
        /// The height at the top of the view that the parent's toolbar covers.
        /// </summary>
        public int TopMargin { get; set; }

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

        private void OnZoomTimerTick(object sender, EventArgs e)
        {
            // This runs once after a pinch has ended. It ends the touch state and then requests the
            // full-quality render that was held back during the pinch.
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
        public virtual ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF untransformedLocation, PointF startPoint, object data)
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

        public virtual void OnTransformTouchCoordinates(ref PointF location)
        {
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            return this.touchAssistant.OnTouchEvent(e);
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

        /// <summary>
        /// The part of the view that no other view covers; the toolbars sit at its bottom.
        /// </summary>
        public RectangleF UsableArea
        {
            get
            {
                return this.usableArea.IsEmpty ? new RectangleF(0, 0, this.Width, this.Height) : (RectangleF)this.usableArea;
            }

            set
            {
                var area = Rectangle.Round(value);
                if (area != this.usableArea)
                {
                    this.usableArea = area;
                    this.LayoutSubviews();
                }
            }
        }

        public virtual void TouchPanStarted(PointF startPoint)
        {
            this.momentumTimer.Stop();

            this.panGesture = new MapPanGesture(this);
            this.panGesture.TouchPanStarted(startPoint);
            this.TouchInProgress = true;
        }

        public virtual void TouchPanMoved(PointF untransformedCurrentPoint, PointF currentPoint, PointF translation, int numberOfTouches)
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

        public virtual void TouchPanStopped(PointF finalPoint, PointF delta, PointF velocity, int numberOfTouches)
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

        /// <summary>
        /// A pinch zooms as the desktop mouse wheel does: the scale stays within MinScale and
        /// MaxScale, the place under the fingers stays under them, and the full render waits
        /// until the fingers are lifted.
        /// </summary>
        public virtual void TouchPinchStarted(PointF startPoint)
        {
            this.momentumTimer.Stop();
            this.zoomTimer.IsEnabled = false;
            this.pinchStartScale = (float)this.Projection.Scale;
            this.pinchStartPoint = startPoint;
            this.TouchInProgress = true;
        }

        public virtual void TouchPinchMoved(PointF untransformedCurrentPoint, PointF transformedCurrentPoint, float currentScale)
        {
            if (currentScale <= 0)
            {
                return;
            }

            var pendingRender = this.pendingRender;

            var hoverPosition = this.Projection.LocalToWorld(this.pinchStartPoint);
            this.Projection.Scale = Math.Min(Math.Max(this.pinchStartScale / currentScale, this.MinScale), this.MaxScale);

            var afterPoint = this.Projection.WorldToLocal(hoverPosition);
            this.Projection.PixelOffset = new PointF(
                this.Projection.PixelOffset.X + (this.pinchStartPoint.X - afterPoint.X),
                this.Projection.PixelOffset.Y + (this.pinchStartPoint.Y - afterPoint.Y));

            this.pendingRender = pendingRender;

            this.OnUserZoomed(EventArgs.Empty);
        }

        public virtual void TouchPinchStopped(float finalScale)
        {
            this.zoomTimer.IsEnabled = true;
        }

        public virtual void TouchTap(PointF point)
        {
            this.OnTapOnMapBackground(EventArgs.Empty);
        }

        public virtual void TouchDoubleTap(PointF point)
        {
        }

        public virtual void TouchLongPress(PointF point)
        {
        }

        public virtual void TouchDoubleLongPress(PointF p1, PointF p2)
        {
        }

        public virtual void TouchSwipe(SwipeDirection direction)
        {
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

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            var oldBounds = this.projection.ClientBounds;
            this.UpdateClientBounds();
            this.LayoutSubviews();

            if (this.projection.ClientBounds != oldBounds)
            {
                this.OnResized(EventArgs.Empty);
            }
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

        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);

            // Bounds are refreshed before painting, so a render requested in this paint uses the
            // current size.
            this.UpdateClientBounds();

            using (DrawingContext context = new DrawingContext(canvas))
            {
                this.PaintCore(context);
            }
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
            context.DrawRectangle(new RectangleF(0, 0, this.Width, this.Height), new PelroZoSolidBrush(this.backColor), null);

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
                this.StartAsyncRender(this.EffectiveProjection, size, MapRenderJobFlags.None);
            }
        }

        /// <summary>
        /// The job gets its own clone of the projection, so later panning or zooming does not
        /// change a render that is already queued. With the synchronous strategy the render runs
        /// here and its result is taken at once.
        /// </summary>
        private void StartAsyncRender(MercatorProjection projection, Size pixelSize, MapRenderJobFlags flags)
        {
            if (pixelSize.Width < 1 || pixelSize.Height < 1)
            {
                return;
            }

            // buffered graphics are 32bpp; giving that to the renderer can result in a faster than
            // normal render, then blitting that back to the window.
            BufferedGraphics buffered;
            lock (bufferTarget)
            {
                using (var g = Graphics.FromImage(bufferTarget))
                {
                    buffered = BufferedGraphicsManager.Current.Allocate(g, new Rectangle(0, 0, (int)Math.Ceiling(projection.ClientBounds.Width), (int)Math.Ceiling(projection.ClientBounds.Height)));
                }
            }

            buffered.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

            var job = new WindowsMapRenderJob(projection.Clone(), flags, pixelSize, buffered);
            if (this.RenderingStrategy == MapRenderingStrategy.Synchronous)
            {
                MapRenderResult result;
                using (DrawingContext renderContext = new DrawingContext(buffered.Graphics))
                {
                    float scale = pixelSize.Width / projection.ClientBounds.Width;
                    renderContext.Scale(scale, scale);
                    result = this.renderer.Render(renderContext, job);
                }

                job.Dispose();
                if (result.Layer != null)
                {
                    this.MapRenderResultArrived(result);
                }
            }
            else
            {
                this.renderer.RenderAsync(job);
            }
        }

        protected virtual void OnRenderAhead(MapRenderAheadEventArgs e)
        {
            if (this.RenderAhead != null)
            {
                this.RenderAhead(this, e);
            }
        }

        /// <summary>
        /// The image's own corners are mapped into the current view. The image is drawn into the
        /// rectangle they make, turned about its top left corner when the map is rotated.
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

            ABitmap image;
            if (!this.androidImages.TryGetValue(result, out image))
            {
                image = DrawingContext.ToAndroidBitmap(result.Layer.Handle, 255);
                this.androidImages[result] = image;
            }

            var width = PolygonUtilities.CalculateDistance(imageTopLeft, imageTopRight);
            var height = PolygonUtilities.CalculateDistance(imageTopLeft, imageBottomLeft);
            var angle = (float)(Math.Atan2(imageTopRight.Y - imageTopLeft.Y, imageTopRight.X - imageTopLeft.X) * 180 / Math.PI);

            context.Save();
            context.ClipToRect(new RectangleF(0, 0, this.Width, this.Height));
            context.Translate(imageTopLeft.X, imageTopLeft.Y);
            if (Math.Abs(angle) > 0.01f)
            {
                context.Rotate(angle);
            }

            context.DrawImage(image, new RectangleF(0, 0, width, height));
            context.Restore();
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
            this.backColor = color;
            this.Invalidate();
        }

        public override void SetBackgroundColor(Android.Graphics.Color color)
        {
            this.SetBackgroundColor(Color.FromArgb(color.A, color.R, color.G, color.B));
        }
    }
}
