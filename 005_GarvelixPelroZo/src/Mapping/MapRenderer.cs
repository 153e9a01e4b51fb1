using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Runs renders on one background thread; callers queue jobs with RenderAsync and only the
	/// newest queued job is drawn, older ones are disposed unrendered.
	/// </summary>
	class MapRendererAsynchronous : MapRenderer, IDisposable
	{
		volatile bool disposed;
		Thread thread;
		AutoResetEvent evt;
		Queue<MapRenderJob> pendingRenders;
		object syncRenderJobs;

		MapRenderJob currentRender;
		public event EventHandler<AsyncRenderCompletedEventArgs> AsyncRenderCompleted;

		public MapRendererAsynchronous(MapDataManager mapData)
			: base (mapData)
		{
			pendingRenders = new Queue<MapRenderJob>();
			syncRenderJobs = new object();

			evt = new AutoResetEvent(false);
			thread = new Thread(RenderLoop);
			thread.Name = "Map Render Loop";
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Only flags the loop and wakes it; the thread exits after its current render, and a job
		/// still queued at that point is never drawn.
		/// </summary>
		public void Dispose()
		{
			if (evt != null)
			{
				disposed = true;
				evt.Set();
			}
		}

		public bool Busy
		{
			get { return currentRender != null; }
		}

		protected virtual void OnAsyncRenderCompleted(AsyncRenderCompletedEventArgs e)
		{
			if (AsyncRenderCompleted != null)
				AsyncRenderCompleted(this, e);
		}

		void RenderLoop()
		{
			while (!disposed)
			{
				// AutoResetEvent lets several Set calls collapse into one wake-up, which is fine
				// because the loop drains the whole queue each time.
				evt.WaitOne();

				if (disposed)
					break;

				// Get the most recent render request or continue waiting if the queue is empty
				lock (syncRenderJobs)
				{
					// Leaves currentRender as the last job dequeued; if the queue was empty it
					// stays null and the loop waits again.
					while (pendingRenders.Count > 0)
					{
						currentRender = pendingRenders.Dequeue();
						// Dispose every job but the most recent one, discarding excess work in our queue
						if (pendingRenders.Count > 0)
							currentRender.Dispose();
					}
				}

				if (currentRender != null)
				{
					// Ratio of buffer pixels to projection client width, e.g. an 800 px buffer
					// over a 400 unit client area draws at scale 2.
					float scale = currentRender.PixelSize.Width / currentRender.Projection.ClientBounds.Width;

					MapRenderResult result;
					// Assumes every queued job is a WindowsMapRenderJob; any other job type throws
					// an InvalidCastException on the render thread.
					using (DrawingContext renderContext = new DrawingContext(((WindowsMapRenderJob)currentRender).BufferedGraphics.Graphics))
					{
						renderContext.Scale(scale, scale);
						result = Render(renderContext, currentRender);
					}

					// Get local value of cancel because it can change while we're doing stuff
					bool cancel = currentRender.CancellationTokenSource2.IsCancellationRequested;

					// Signal that this render job is complete
					lock (syncRenderJobs)
					{
						// Cleared under the lock so CancelCurrentRender and RenderAsync never
						// cancel a job that is already disposed.
						currentRender.Dispose();
						currentRender = null;
					}

					// Notify we have a new render complete, as long as someone hasn't cancelled us and didn't set us to disposed while we were running, what a sly move that would be
					if (!cancel && !disposed && result.Layer != null)
						OnAsyncRenderCompleted(new AsyncRenderCompletedEventArgs(result));

					// Raised even for cancelled or failed renders, unlike AsyncRenderCompleted.
					OnRenderCompleted(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Only requests cancellation; Render checks the token between entities, so the entity in
		/// progress still finishes drawing.
		/// </summary>
		public void CancelCurrentRender()
		{
			lock (syncRenderJobs)
			{
				if (currentRender != null)
				{
					currentRender.CancellationTokenSource2.Cancel();
				}
			}
		}

		public bool Asynchronous
		{
			get { return evt != null; }
		}

		public void RenderAsync(MapRenderJob job)
		{
			// Rejected here on the caller's thread, because a zero-size buffer would fail later on
			// the render thread.
			if (job.PixelSize.Width < 1 || job.PixelSize.Height < 1)
				throw new InvalidOperationException("Invalid async render size detected.");

			lock (syncRenderJobs)
			{
				if (currentRender != null)
				{
					// Cancels the running job so the newer one is picked up sooner; the cancelled
					// result is not reported.
					currentRender.CancellationTokenSource2.Cancel();
				}

				pendingRenders.Enqueue(job);
				evt.Set();
			}
		}
	}

	/// <summary>
	/// Synchronous renderer: clips, culls and draws entities, then labels, an error notice if
	/// needed, and the bitmap extraction.
	/// </summary>
	class MapRenderer
	{
		MapDataManager mapData;
		MapRenderingEnvironment renderingEnvironment;
		EarthClippingManager clippingManager;

		/// <summary>
		/// Reused between renders so the backing array is not reallocated every frame.
		/// </summary>
		List<Entity> sharedRenderList; // this is manipulated both on the render thread and, in rare cases, the main thread, so lock it first!
		object syncRenderList;

		public event EventHandler<RenderEntityEventArgs> RenderEntity;
		public event EventHandler<EntityCullEventArgs> ShouldCullEntity;
		public event EventHandler<BeforeRenderEventArgs> BeforeRender;
		public event EventHandler<AfterRenderEventArgs> AfterRender;
		public event EventHandler<PreviewRenderEventArgs> PreviewRender;
		public event EventHandler RenderCompleted;

		public MapRenderer(MapDataManager mapData)
		{
			this.MapData = mapData;
			this.renderingEnvironment = new MapRenderingEnvironment();
			this.sharedRenderList = new List<Entity>();
			this.syncRenderList = new object();
		}

		protected virtual void OnRenderCompleted(EventArgs e)
		{
			if (RenderCompleted != null)
				RenderCompleted(this, e);
		}

		protected virtual void OnPreviewRender(PreviewRenderEventArgs e)
		{
			if (PreviewRender != null)
				PreviewRender(this, e);
		}

		/// <summary>
		/// Waits for any render in progress, since Render holds the same lock for its whole
		/// duration.
		/// </summary>
		public void DidReceiveMemoryWarning()
		{
			lock (syncRenderList)
			{
				// Trim the shared entity list, doesn't matter if it's still underlying capacity is ginormous, when we render the first time it can be resized
				// to a proper size and next time memory warning comes it will get trimmed again, as it is just a CLR arraylist it wil cost us dearly to resize it often
				// so we don't bother.
				sharedRenderList.TrimExcess();
			}
		}

		protected virtual void OnAfterRender(AfterRenderEventArgs e)
		{
			if (AfterRender != null)
				AfterRender(this, e);
		}

		protected virtual void OnBeforeRender(BeforeRenderEventArgs e)
		{
			if (BeforeRender != null)
				BeforeRender(this, e);
		}

		protected virtual void OnRenderEntity(RenderEntityEventArgs e)
		{
			if (RenderEntity != null)
				RenderEntity(this, e);
		}

		public MapDataManager MapData
		{
			get { return mapData; }
			set
			{
				if (value != mapData)
				{
					// Checks mapData rather than clippingManager because both are always set and
					// cleared together.
					if (mapData != null)
					{
						clippingManager.Dispose();
						clippingManager = null;
					}

					mapData = value;

					if (mapData != null)
						clippingManager = new EarthClippingManager(mapData);
				}
			}
		}

		/// <summary>
		/// Performs a rendering using the supplied MapRenderJob
		/// </summary>
		/// <param name="drawingContext"></param>
		/// <param name="job"></param>
		/// <returns>If the render has been aborted, the Layer property on the result will be null</returns>
		public MapRenderResult Render(DrawingContext drawingContext, MapRenderJob job)
		{
			// The whole render holds the list lock, so at most one render runs at a time and
			// handlers see a list that stays stable.
			lock (syncRenderList)
			{
				int before = Environment.TickCount;
			
				float pixel = ScaledRendering.MMPrecise(1);
				// Line width derived from one pixel in millimetres, the screen DPI and the
				// projection scale; it is passed to both clipping and culling so they agree.
				float lineWidth = pixel / ScaledRendering.DotsPerInch * (float)job.Projection.Scale / 72913.4f;
				// 72913.4 is from the MetersPerMinuteOfLatitude and ScaledRendering.MileInPixel to get 71 and 69.1 pixels/degrees, just a rounding error mistake
				string renderFailedReason = null;

				// Get the entities to draw
				IEnumerable<Entity> entityCollection;
				try
				{
					// Without map data there is no clipping manager and the map renders with no
					// entities.
					var clippingResult = clippingManager?.GetEntities(job.Projection.ClippingRegion, job.Projection.Scale, pixel, lineWidth);
					entityCollection = clippingResult ?? new Entity[0];
				}
				catch (OutOfMemoryException)
				{
					// This let's me see OoM in the debugger
					if (System.Diagnostics.Debugger.IsAttached)
						throw;

					// The render carries on with no entities so the error notice can still be
					// drawn over an empty map.
					renderFailedReason = "Not enough memory to render map. Close other apps that might be running, then restart SkyDemon.";
					entityCollection = new Entity[0];
				}

				// Notify and prepare
				var beforeRenderArgs = new BeforeRenderEventArgs(job, renderingEnvironment, entityCollection, drawingContext, FontCache.DefaultFontSize);
				beforeRenderArgs.LabelClip = Rectangle.Round(job.Projection.GetClientBoundsInPlatformCoordinates());
				OnBeforeRender(beforeRenderArgs);
				
				// Font cache is first created after BeforeRender, so if the user modifies BaseFontSize they can't line
				// things up better!
				var fonts = new FontCache(beforeRenderArgs.BaseFontSize);
				var labels = new LabelContext(beforeRenderArgs.BaseFontSize);

				// Filter the results
				sharedRenderList.Clear();
				// A single args object is reset per entity instead of allocating one for each
				// entity.
				var cullEventArgs = new EntityCullEventArgs(null, job.Projection);
				foreach (var entity in entityCollection)
				{
					// Built-in culling runs first, so handlers are only asked about entities that
					// passed it.
					if (!entity.ShouldCull(job.Projection.ClippingRegion, job.Projection.Scale, pixel, lineWidth))
					{
						cullEventArgs.Reset(entity);
						OnShouldCullEntity(cullEventArgs);

						if (!cullEventArgs.ShouldCull)
							sharedRenderList.Add(entity);
					}
				}

				// Render
				var jobResult = new MapRenderResult(job, null);
				RenderEntityEventArgs renderEventArgs = null;

				for (int i = 0; i < sharedRenderList.Count; i++)
				{
					if (renderEventArgs == null)
					{
						// Handlers get the whole list and an index, which lets one handler draw
						// several entities in one call.
						renderEventArgs =
							new RenderEntityEventArgs(
								job, sharedRenderList, i, job.Projection,
								drawingContext, renderingEnvironment, labels, fonts,
								jobResult.EntityRenderResults, beforeRenderArgs.State
							);
					}
					else
					{
						// We're just reusing the event args so we don't have to create new ones each map pass
						renderEventArgs.Reset(i);
					}

					try
					{
						OnRenderEntity(renderEventArgs);

						// Allow custom rendering code to reposition the pointer
						i = renderEventArgs.EntityIndex;
					}
					catch (Exception e)
					{
						if (System.Diagnostics.Debugger.IsAttached)
							throw;

						// Find position
						EarthPosition position = EarthPosition.SkyDemon;
						var geo = renderEventArgs.Entity as GeometryEntity;
						var spot = renderEventArgs.Entity as SpotEntity;
						if (geo != null)
							position = geo.Geometry.GetPosition();
						else if (spot != null)
							position = spot.Position;

						// Write to crash report
						CrashReporter.LogException(e, $"Map Rendering {renderEventArgs.Entity.GetType().Name}, {renderEventArgs.Entity.GetNameForDisplay()}, Position {position.ToPlainString()}");
						renderFailedReason = e.GetType() + " encountered while rendering map. If this keeps happening, please contact support.";
						// Stops drawing the remaining entities after the first failure; the notice
						// is still shown.
						break;
					}

					if (job.CancellationTokenSource2.IsCancellationRequested)
						break;
				}

				// Render Labels
				if (!job.CancellationTokenSource2.IsCancellationRequested && (job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead)
				{
					// Fire preview event for plugins
					var winJob = job as WindowsMapRenderJob;
					// Plugins are only given a preview for buffered Windows jobs with a Mercator
					// projection.
					if (winJob != null && winJob.BufferedGraphics != null && job.Projection is MercatorProjection)
						OnPreviewRender(new PreviewRenderEventArgs(winJob.BufferedGraphics, (MercatorProjection) job.Projection, job));

					try
					{
						labels.Draw(drawingContext, beforeRenderArgs.LabelClip);
					}
					catch (Exception e)
					{
						// This let's me see crashes in the debugger
						if (System.Diagnostics.Debugger.IsAttached)
							throw;

						renderFailedReason = e.GetType() + " encountered while rendering map labels. If this keeps happening, please contact support";
					}

					jobResult.Labels = labels;
				}
				
				// Error
				if (renderFailedReason != null)
				{
					Rectangle bounds = Rectangle.Round(job.Projection.GetClientBoundsInPlatformCoordinates());
					
					// Then the CRASHED bit
					DrawRedCross(drawingContext, bounds);

					// Text wraps to the map width minus 10 mm, then the box gets 2 mm side and 1
					// mm top and bottom padding and is centred.
					Size textSize = drawingContext.MeasureText(renderFailedReason, fonts.LargeFont, ((int)bounds.Width) - (int)ScaledRendering.MM(10));
					textSize.Width += (int)ScaledRendering.MM(4);
					textSize.Height += (int)ScaledRendering.MM(2);
					Rectangle textRect = new Rectangle((int)bounds.X + ((int)bounds.Width / 2) - (textSize.Width / 2),
													   (int)bounds.Y + ((int)bounds.Height / 2) - (textSize.Height / 2),
													   textSize.Width, textSize.Height);
					drawingContext.DrawRectangle(textRect, new SkyDemonSolidBrush(Color.DarkRed), null);
					drawingContext.DrawText(renderFailedReason, fonts.LargeFont, textRect, TextHAlign.Center, TextVAlign.Middle, true, Color.White);
				}
				
				// Disposed before AfterRender, so handlers of that event cannot use these fonts.
				fonts.Dispose();

				// Notify that we've completed
				var argsAfterRender = new AfterRenderEventArgs(job, drawingContext, job.CancellationTokenSource2.IsCancellationRequested, beforeRenderArgs.State);
				OnAfterRender(argsAfterRender);

				jobResult.IsComplete = argsAfterRender.IsComplete;
				jobResult.State = argsAfterRender.ResultState;

				// Extract the bitmap for return if we weren't cancelled
				if (!job.CancellationTokenSource2.IsCancellationRequested)
				{
					var winJob = job as WindowsMapRenderJob;
					if (winJob != null && winJob.BufferedGraphics != null)
						jobResult.Layer = GdiBitmapFactory.Instance.GetBitmapFromBufferedGraphics(winJob.BufferedGraphics, job.PixelSize);
				}

				// TickCount is in milliseconds and wraps, so this figure is only meaningful for
				// short renders.
				jobResult.RenderTime = Environment.TickCount - before;

				return jobResult;
			}
		}

		/// <summary>
		/// Diagonals corner to corner across the whole client area mark the map as failed.
		/// </summary>
		void DrawRedCross(DrawingContext context, RectangleF bounds)
		{
			SkyDemonPen p = new SkyDemonPen(ColorUtility.Red, ScaledRendering.MM(1));
			context.DrawLine(p, new PointF(bounds.X, bounds.Y), new PointF(bounds.Right, bounds.Bottom));
			context.DrawLine(p, new PointF(bounds.Right, bounds.Y), new PointF(bounds.X, bounds.Bottom));
		}

		protected virtual void OnShouldCullEntity(EntityCullEventArgs e)
		{
			if (ShouldCullEntity != null)
				ShouldCullEntity(this, e);
		}
	}

	/// <summary>
	/// Holds scratch objects reused between renders; they must only be used by one render at a
	/// time.
	/// </summary>
	class MapRenderingEnvironment : IDisposable
	{
		public MapRenderingEnvironment()
		{
			this.PointFArrayCache = new ArrayCache<PointF>();
			this.PositionArrayCache = new ArrayCache<EarthPosition>();
		}

		private GraphicsPath path;

		/// <summary>
		/// Returns the same path each time, reset, so a caller must finish with it before asking
		/// again.
		/// </summary>
		public GraphicsPath GetSharedPath()
		{
			if (path == null)
				path = new GraphicsPath();
			else
				path.Reset();

			return path;
		}

		#region IDisposable

		public void Dispose()
		{
			if (path != null)
			{
				path.Dispose();
				path = null;
			}
		}

		#endregion

		public ArrayCache<PointF> PointFArrayCache { get; private set; }
		public ArrayCache<EarthPosition> PositionArrayCache { get; private set; }
	}

	class PreviewRenderEventArgs : EventArgs
	{
		private BufferedGraphics context;
		private MercatorProjection projection;
		private MapRenderJob job;

		public PreviewRenderEventArgs(BufferedGraphics context, MercatorProjection projection, MapRenderJob job)
		{
			this.context = context;
			this.projection = projection;
			this.job = job;
		}

		public BufferedGraphics Context { get { return context; } }
		public MercatorProjection Projection { get { return projection; } }
		public MapRenderJob Job { get { return job; } }
	}
}
