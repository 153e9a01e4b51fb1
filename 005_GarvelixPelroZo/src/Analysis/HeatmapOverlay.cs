using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Analysis
{
    /// <summary>
    /// Draws the heatmap for the current map projection and re-renders it in the background
    /// whenever the settled view changes, showing a progress pie while that happens.
    /// </summary>
    internal class HeatmapOverlay : MapOverlay
    {
        private LogCompositeFile compositeFile;

        private HeatmapResult showingHeatmap;
        private HeatmapDrawingJob renderingJob;
        private CancellationTokenSource cts;

        public HeatmapOverlay(LogCompositeFile compositeFile)
        {
            this.compositeFile = compositeFile;
        }

        public event EventHandler ShowingHeatmapChanged;
        protected virtual void OnShowingHeatmapChanged(EventArgs e)
        {
            ShowingHeatmapChanged?.Invoke(this, e);
        }

        protected internal override void OnRemovedFromMap()
        {
            if (cts != null)
            {
                cts.Cancel();
            }

            LoadNewResult(null);

            base.OnRemovedFromMap();
        }

        protected internal override void NotifyMapRenderResultArrived(MapRenderResult result)
        {
            // Render-ahead jobs are speculative and don't describe the visible view, so they never
            // trigger a redraw.
            if ((result.Job.Flags & MapRenderJobFlags.RenderAhead) == MapRenderJobFlags.RenderAhead)
            {
                return;
            }

            // Don't start rendering while the user is touching the map, as it will be immediately cancelled.
            if (Map.TouchInProgress)
            {
                return;
            }

            // If we're still rendering from (or about to render from) the same projection, don't take any action.
            if (renderingJob != null && MercatorProjection.AreProjectionsEqual(renderingJob.Projection, (MercatorProjection)result.Job.Projection))
            {
                return;
            }

            // If we're already showing this projection, don't take any action.
            if (showingHeatmap != null && MercatorProjection.AreProjectionsEqual((MercatorProjection)result.Job.Projection, showingHeatmap.Projection))
            {
                return;
            }

            TriggerHeatmapRedraw((MercatorProjection)result.Job.Projection);
        }

        /// <summary>
        /// Runs on the UI thread. The awaits hand back to it, so the fields here are only touched
        /// from that thread.
        /// </summary>
        private async void TriggerHeatmapRedraw(MercatorProjection projection)
        {
            float penSizeMM;
            if (renderingJob != null)
            {
                // Cancels any job still running. Its own continuation will then see its token
                // cancelled, and it disposes its result without touching this state.
                cts.Cancel();
            }

            // Larger scale values get a thinner pen. For example, 750000 falls into the 0.4 mm
            // band.
            if (projection.Scale >= 2000000)
            {
                penSizeMM = 0.2f;
            }
            else if (projection.Scale >= 1000000)
            {
                penSizeMM = 0.3f;
            }
            else if (projection.Scale >= 500000)
            {
                penSizeMM = 0.4f;
            }
            else if (projection.Scale >= 250000)
            {
                penSizeMM = 0.5f;
            }
            else
            {
                penSizeMM = 0.75f;
            }

            cts = new CancellationTokenSource();
            // The projection is cloned so that later map changes can't alter the one the job is
            // rendering for.
            HeatmapDrawingJob newJob = new HeatmapDrawingJob(compositeFile, projection.Clone(), cts.Token);
            renderingJob = newJob;

            // Create a progress reporter, which will cause ShowProgress to be updated when the background thread
            // reports it through IProgress<int>.Report().
            ShowProgress = 0;
            Progress<int> progress = new Progress<int>(ReportProgress);

            HeatmapResult result = await Task.Run(() => newJob.CreateImageAsync(ScaledRendering.MMPrecise(penSizeMM), progress));

            // The token is checked rather than relying on an exception, because a cancelled job
            // may still return a bitmap, and that bitmap must be disposed here.
            if (newJob.CancellationToken.IsCancellationRequested)
            {
                if (result != null)
                {
                    result.Bitmap.Dispose();
                }

                // The job we've been aware of has been cancelled - abandon everything without displaying the result
                // or resetting state. Presumably whoever cancelled us will have started another job already.
                return;
            }

            // This is reached only by the newest job, so clearing both fields marks the overlay as
            // idle again.
            renderingJob = null;
            cts = null;

            // NaN hides the progress pie.
            ShowProgress = float.NaN;

            LoadNewResult(result);
        }

        private void ReportProgress(int newProgress)
        {
            ShowProgress = newProgress;
        }

        private void LoadNewResult(HeatmapResult heatmapResult)
        {
            // Loading the one already shown would dispose it below and then keep the disposed
            // bitmap.
            if (heatmapResult != null && heatmapResult == showingHeatmap)
            {
                throw new InvalidOperationException("Same heatmap passed twice");
            }

            // heatmapResult could already have been disposed by the time it gets here. If that's the case, just drop it
            // and pretend we got nothing.
            if (heatmapResult != null)
            {
                try
                {
                    // Just use the Width property, but ignore the value - we just want to check the bitmap
                    // hasn't been disposed yet.
                    var ignore = heatmapResult.Bitmap.Width;
                }
                catch (ObjectDisposedException)
                {
                    heatmapResult = null;
                }
            }

            if (showingHeatmap != null)
            {
                // The old bitmap is owned here and freed as soon as it is replaced or removed.
                showingHeatmap.Bitmap.Dispose();
                Invalidate();
            }

            showingHeatmap = heatmapResult;

            if (showingHeatmap != null)
            {
                Invalidate();
            }

            OnShowingHeatmapChanged(EventArgs.Empty);
        }

        public HeatmapResult ShowingHeatmap
        {
            get { return showingHeatmap; }
        }

        private float showProgress = float.NaN;
        private float ShowProgress
        {
            get { return showProgress; }
            set
            {
                // Invalidate only on a real change. NaN never equals itself, though, so setting
                // NaN again still invalidates.
                if (value != showProgress)
                {
                    showProgress = value;
                    Invalidate();
                }
            }
        }

        protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {
            if (showingHeatmap != null)
            {
                // The image is placed using its own projection's corners, so it stays aligned
                // while the live view pans or zooms before a re-render finishes.
                var viewBounds = showingHeatmap.Projection.GetClientBoundsInPlatformCoordinates();

                // Use float-based tangent coordinate conversion functions, so that we get very precise alignment
                // with other overlays. We don't have to recompute this every frame either, because we only refresh
                // when we have a completely new projection, which doesn't happen very often.
                var corners = new EarthPosition[]
                {
                    showingHeatmap.Projection.LocalToWorldPlatform(new PointF(viewBounds.Left, viewBounds.Top)),
                    showingHeatmap.Projection.LocalToWorldPlatform(new PointF(viewBounds.Right, viewBounds.Top)),
                    showingHeatmap.Projection.LocalToWorldPlatform(new PointF(viewBounds.Right, viewBounds.Bottom)),
                    showingHeatmap.Projection.LocalToWorldPlatform(new PointF(viewBounds.Left, viewBounds.Bottom)),
                };

                MapDrawingUtilities.OverlayImage(context, showingHeatmap.Bitmap, corners, e.Projection, 1.0f);
            }

            if (!float.IsNaN(ShowProgress))
            {
                // Show the currently measured progress with a pie-clock circular thing.
                var viewBounds = e.Projection.GetClientBoundsInPlatformCoordinates();
                var centre = new PointF(viewBounds.X + (viewBounds.Width / 2), viewBounds.Y + (viewBounds.Height / 2));
                var radius = ScaledRendering.MM(6);
                RectangleF circleRect = new RectangleF(centre.X - radius, centre.Y - radius, radius * 2, radius * 2);
                context.DrawEllipse(circleRect, new SkyDemonSolidBrush(Color.FromArgb(160, 0, 0, 0)),
                    new SkyDemonPen(Color.White, ScaledRendering.MMPrecise(0.25f)));
                context.DrawArcOfCircle(centre, radius, new SkyDemonSolidBrush(Color.FromArgb(160, 255, 255, 255)),
                    null, 0, 360 * ShowProgress / 100.0f);
            }
        }
    }
}
