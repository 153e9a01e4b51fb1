/*
 * Draws a horizontally scrolling altitude-against-distance profile of a route's
 * PenetrationCalculationResults on an Android view. Layers are rendered into a cached bitmap, and
 * overlays, scales and chrome are drawn live on top of it. MilesPerPixel, FeetPerPixel and
 * BottomAltitude map world points to strip pixels, XOffset scrolls the strip, and totalExtent (the
 * route width in pixels) bounds XOffset. Setting Results, resizing or changing a scale refits the
 * scales, recomputes the scroll width and notifies overlays. Each of these then calls
 * InvalidateMap, which marks the cached bitmap stale. Touches reach the view through a
 * TouchAssistant and drive panning, pinch zoom, fling animation and resizing of the strip from the
 * left margin.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using Android.Views;
using Garvelix.Aviation.Managers;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using PlannedRouteParameters = Garvelix.PelroZo.Planning.PlannedRouteParameters;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The vertical profile strip, an Android view. Gestures come from a TouchAssistant, and the
	/// strip draws on the view's canvas.
	/// </summary>
	internal class VirtualRadarBase : ViewGroup, ITouchAssistantHost, ITouchRecipient
	{
		/// <summary>
		/// Built with this view as its host; OnTouchEvent passes every MotionEvent to it.
		/// </summary>
		private TouchAssistant touchAssistant;
		/// <summary>
		/// Android copy of backgroundLayer, replaced on each rebuild of the cache and drawn when
		/// results are current and the context has a canvas.
		/// </summary>
		private Android.Graphics.Bitmap backgroundLayerImage;

		private const double INCHESINANAUTICALMILE = 72913.3858;
		/// <summary>
		/// A 3 mm square, used to size and place the scroll arrow hit areas.
		/// </summary>
		private static Size arrowSize = new Size((int)ScaledRendering.MM(3), (int)ScaledRendering.MM(3));

		private Garvelix.Aviation.DataManager dataManager;
		private MappingOptions mappingOptions;

		private PenetrationCalculationResults results;

		/// <summary>
		/// Cached render of all layers, HorizontalPixels by VerticalPixels, reused until
		/// InvalidateMap clears backgroundLayerValid or the plot size changes.
		/// </summary>
		private System.Drawing.Bitmap backgroundLayer;
		bool backgroundLayerValid;
		/// <summary>
		/// Label context from the last DrawContents pass, exposed through BackgroundLayerLabels.
		/// </summary>
		LabelContext backgroundLabelContext;

		/// <summary>
		/// Overlays stay in insertion order for drawing and hit testing; gesture routing searches
		/// them from last to first.
		/// </summary>
		List<VirtualRadarOverlay> overlays;
		/// <summary>
		/// Kept sorted by DrawingOrder, which is the order DrawContents draws them in.
		/// </summary>
		List<VirtualRadarLayer> layers;

		private bool autoFit = true;

		/// <summary>
		/// -1 until ProcessResize first runs; LeftMargin reports 0 while it is -1, and Draw returns
		/// early.
		/// </summary>
		private int leftMargin = -1;
		private int bottomMargin = (int)ScaledRendering.MM(5);

		/// <summary>
		/// Zoom bounds in miles per pixel: at most one mile per 15 mm (closest zoom) and at most
		/// ten miles per 8 mm (farthest zoom). With MM(15) = 90 px, the closest zoom is about 0.011
		/// miles per pixel.
		/// </summary>
		private static float zoomInLimit = 1/ScaledRendering.MM(15);
		private static float zoomOutLimit = 10/ScaledRendering.MM(8);
		/// <summary>
		/// Auto-fit never uses more than ten miles per 15 mm, so long routes scroll rather than
		/// being squeezed into the view.
		/// </summary>
		private static float autoZoomLimit = 10/ScaledRendering.MM(15);

		/// <summary>
		/// When true, the MilesPerPixel setter skips the zoom clamps;
		/// CalculateHorizontalScaleFromResults still applies them.
		/// </summary>
		public bool ignoreZoomLimits = false;

		RectangleF scrollLeftArrowBounds;
		RectangleF scrollRightArrowBounds;
		Bitmap scrollLeftArrow;
		Bitmap scrollRightArrow;

		/// <summary>
		/// Pinch anchor: the scale when the pinch began, the anchor's view x, and its route
		/// distance.
		/// </summary>
		float touchPinchStartScale;
		float touchPinchStartDistanceMiles;
		float touchPinchStartDistancePixels;

		/// <summary>
		/// Ticks every 20 ms while a fling or page scroll animates XOffset from startXOffset to
		/// finishXOffset.
		/// </summary>
		IndependentTimer momentumTimer;
		int animationStart, animationDuration;
		/// <summary>
		/// True during a touch or an animation; VisibleWhenNoTouch overlays are skipped for hit
		/// testing and drawing while it is set.
		/// </summary>
		bool touchInProgress;
		float startXOffset;
		float finishXOffset;

		/// <summary>
		/// Route length in strip pixels (TotalDistance / MilesPerPixel), or 0 when the display is
		/// invalid.
		/// </summary>
		float totalExtent;

		public event EventHandler UserSwipedDown;

		/// <summary>
		/// NaN means a pan scrolls the strip; any other value is the size StartUserResize returned,
		/// and the pan resizes the strip instead.
		/// </summary>
		float draggingVirtualRadarHeight = float.NaN;

		/// <summary>
		/// SetWillNotDraw(false) is needed because an Android ViewGroup skips OnDraw by default.
		/// ProcessResize sets the margin before the default land and thousands layers are added.
		/// </summary>
		protected VirtualRadarBase(Garvelix.Aviation.DataManager dataManager, MappingOptions mappingOptions)
			: base(UserInterfaceHelpers.CurrentActivity)
		{
			touchAssistant = new TouchAssistant(this);
			SetWillNotDraw(false);

			this.dataManager = dataManager;
			this.mappingOptions = mappingOptions;

			momentumTimer = new IndependentTimer(TimeSpan.FromMilliseconds(20));
			momentumTimer.Tick += OnMomentumTimerTick;

			overlays = new List<VirtualRadarOverlay>();
			layers = new List<VirtualRadarLayer>();

			ChartRenderer.ChartRendererChanged += OnChartRendererChanged;

			bottomMargin = (int)ScaledRendering.MM(7);

			ProcessResize();

			AddLayer(new VirtualRadarLandLayer(true));
			AddLayer(new VirtualRadarLandLayer(false));
			AddLayer(new VirtualRadarThousandsLayer());
		}

		/// <summary>
		/// Overlays are disposed and detached, but layers are only detached. The static
		/// ChartRendererChanged handler is removed so the static event stops referencing this view.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (VirtualRadarOverlay v in overlays)
				{
					v.Dispose();
					v.VirtualRadar = null;
				}

				overlays.Clear();

				foreach (VirtualRadarLayer r in layers)
				{
					r.VirtualRadar = null;
				}
				
				layers.Clear();

				momentumTimer.Stop();
				momentumTimer.Dispose();

				ChartRenderer.ChartRendererChanged -= OnChartRendererChanged;
			}
			base.Dispose(disposing);
		}

		protected virtual void OnUserSwipedDown(EventArgs e)
		{
			if (UserSwipedDown != null)
			{
				UserSwipedDown(this, e);
			}
		}

		void OnChartRendererChanged(object sender, EventArgs e)
		{
			InvalidateMap();
		}

		public virtual bool AreResultsCurrent()
		{
			return true;
		}

		/// <summary>
		/// Overlays are filtered by visibility, while every layer is always queried; hits from both
		/// go into OverlayResults, and only layers receive enlargeRectangles.
		/// </summary>
		public MapHitTestResults HitTest(PointF point, bool enlargeRectangles)
		{
			MapHitTestResults results = new MapHitTestResults();

			foreach (VirtualRadarOverlay ev in this.overlays)
			{
				if (ev.Visibility == MapOverlayVisibility.Visible || (ev.Visibility == MapOverlayVisibility.VisibleWhenNoTouch && !touchInProgress))
				{
					IEnumerable<object> tappedItems = ev.HitTest(point);
					if (tappedItems != null)
					{
						results.OverlayResults.AddRange(tappedItems);
					}
				}
			}

			foreach (VirtualRadarLayer ul in this.layers)
			{
				IEnumerable<object> tappedItems = ul.HitTest(point, enlargeRectangles);
				if (tappedItems != null)
				{
					results.OverlayResults.AddRange(tappedItems );
				}
			}

			return results;
		}

		/// <summary>
		/// Routes shorter than 0.05 distance units count as no results, and Draw shows
		/// DrawNoResults for them.
		/// </summary>
		protected bool DisplayValid
		{
			get
			{
				return Results != null && Results.Parameters.TotalDistance >= .05;
			}
		}

		public IEnumerable<VirtualRadarOverlay> Overlays
		{
			get
			{
				return this.overlays;
			}
		}

		/// <summary>
		/// Re-sorts on every add; List.Sort is not stable, so layers with equal DrawingOrder have
		/// no fixed relative order.
		/// </summary>
		public void AddLayer(VirtualRadarLayer underlay)
		{
			layers.Add(underlay);
			underlay.VirtualRadar = this;
			layers.Sort((VirtualRadarLayer s1, VirtualRadarLayer s2) =>
			{
				return s1.DrawingOrder.CompareTo(s2.DrawingOrder);
			});
			LayersChanged();
		}

		public void RemoveLayer(VirtualRadarLayer underlay)
		{
			layers.Remove(underlay);
			underlay.VirtualRadar = null;
			LayersChanged();
		}

		/// <summary>
		/// Layers live in the cached bitmap, so a change must invalidate the map and not only the
		/// view.
		/// </summary>
		void LayersChanged()
		{
			this.InvalidateMap();
		}

		public void AddOverlay(VirtualRadarOverlay overlay)
		{
			this.overlays.Add(overlay);
			overlay.VirtualRadar = this;
			OverlaysChanged();
		}

		public void RemoveOverlay(VirtualRadarOverlay overlay)
		{
			this.overlays.Remove(overlay);
			overlay.VirtualRadar = null;
			OverlaysChanged();
		}

		/// <summary>
		/// Overlays are drawn live each frame, so a plain Invalidate is enough and the cache is
		/// kept.
		/// </summary>
		internal void OverlaysChanged()
		{
			this.Invalidate();
		}

		/// <summary>
		/// Converts a view x into strip pixels. With LeftMargin 48 and XOffset 200, a touch at x
		/// 100 maps to 252. WorldToLocal below is its inverse.
		/// </summary>
		private PointF LocalToWorld(PointF position)
		{
			position.X -= this.LeftMargin;
			position.X += this.XOffset;
			return position;
		}

		private PointF WorldToLocal(PointF position)
		{
			position.X += this.LeftMargin;
			position.X -= this.XOffset;
			return position;
		}

		/// <summary>
		/// Eases out with sin(t·π/2): halfway through the duration, sin(π/4) ≈ 0.707, so about 71%
		/// of the distance is covered. Once the duration passes, the offset snaps to the target,
		/// the touch flag clears and a redraw is requested. The XOffset setter clamps every step.
		/// </summary>
		void OnMomentumTimerTick(object sender, EventArgs e)
		{
			if (float.IsNaN(finishXOffset))
				throw new ArgumentException("finishXOffset");

			if (float.IsNaN(startXOffset))
				throw new ArgumentException("startXOffset");

			int sinceStarted = Environment.TickCount - animationStart;
			if (sinceStarted > animationDuration)
			{
				momentumTimer.Stop();
				XOffset = finishXOffset;
				touchInProgress = false;
				RequestRedraw();
				return;
			}

			float pos = (float)sinceStarted / (float)animationDuration;
			pos = (float)Math.Sin((pos * Math.PI) / 2);

			XOffset = startXOffset + ((finishXOffset - startXOffset) * pos);
		}

		/// <summary>
		/// Overlays are asked only for touches right of the margin when there is at least one leg,
		/// and the most recently added one wins. A DoubleLongPress that no overlay takes goes to no
		/// recipient; every other gesture falls back to this view.
		/// </summary>
		public virtual ITouchRecipient DetermineGestureRecipient(MapGestureType type, PointF untransformedLocation, PointF location, object data)
		{
			if (untransformedLocation.X >= LeftMargin && Results != null && Results.Parameters.Legs.Length > 0)
			{
				for (int i = overlays.Count - 1; i >= 0; i--)
				{
					if (overlays[i].WouldLikeGesture(type, location, data))
						return overlays[i];
				}
			}

			if (type == MapGestureType.DoubleLongPress)
				return null;

			return this;
		}

		/// <summary>
		/// Points inside the left margin stay in view coordinates; other points are shifted into
		/// strip pixels.
		/// </summary>
		public virtual void OnTransformTouchCoordinates(ref PointF location)
		{
			if (location.X >= LeftMargin)
			{
				location = LocalToWorld(location);
			}
		}

		/// <summary>
		/// startPoint is expected in strip pixels. Its view x and its route distance (through
		/// LocalToWorldCore) are saved so TouchPinchMoved can keep that distance under the fingers.
		/// </summary>
		public virtual void TouchPinchStarted(PointF startPoint)
		{
			momentumTimer.Stop();

			touchPinchStartScale = MilesPerPixel;
			touchPinchStartDistancePixels = WorldToLocal(startPoint).X;
			touchPinchStartDistanceMiles = LocalToWorldCore(startPoint).X;
			touchInProgress = true;
		}

		/// <summary>
		/// Spreading the fingers to twice their distance halves miles per pixel (for example 0.02
		/// to 0.01). The scale is capped at the fit-whole-route scale.
		/// </summary>
		public virtual void TouchPinchMoved(PointF currentPointUntransformed, PointF currentPointTransformed, float currentScale)
		{
			float targetScale = touchPinchStartScale / currentScale;
			if (float.IsNaN(targetScale))
				throw new Exception("target " + touchPinchStartScale.ToString() + ", " + currentScale.ToString());

			float maxHorizontalScale = CalculateHorizontalScaleFromResults();
			if (targetScale > maxHorizontalScale)
				targetScale = maxHorizontalScale;

			AutoFit = false;

			// The setter updates totalExtent through OnHorizontalScaleChanged before XOffset is
			// adjusted, so the clamp below uses the new extent.
			MilesPerPixel = targetScale;

			// Re-projects the anchor distance at the new scale and shifts XOffset by the drift.
			// Example: anchor at view x 300 and 6 miles, new scale 0.01 → strip x 600, view x 600
			// + 48 − 100 = 548, drift 248 → XOffset 348, and the anchor is back at 300.
			PointF curPosOnTarget = WorldToLocalCore(touchPinchStartDistanceMiles, 0);
			curPosOnTarget = WorldToLocal(curPosOnTarget);

			float diff = curPosOnTarget.X - touchPinchStartDistancePixels;
			XOffset += diff;
		}

		public virtual void TouchPinchStopped(float finalScale)
		{
			touchInProgress = false;
			InvalidateMap();
		}

		/// <summary>
		/// Stops any fling so a new drag starts from where the strip actually is. A start inside
		/// the left margin begins a resize, and any other start records the scroll origin.
		/// </summary>
		public virtual void TouchPanStarted(PointF startPoint)
		{
			if (Results == null)
				return;

			momentumTimer.Stop();

			draggingVirtualRadarHeight = float.NaN;
			if (this.Results != null && startPoint.X < LeftMargin )
			{
				draggingVirtualRadarHeight = StartUserResize();
			}
			else
			{
				startXOffset = XOffset;
			}
			touchInProgress = true;
		}

		protected virtual float StartUserResize()
		{
			return float.NaN;
		}

		protected virtual void SetNewUserSize(float value)
		{

		}

		/// <summary>
		/// With no route, a downward drag of more than 6 mm raises UserSwipedDown, and it can fire
		/// on each later move past that point.
		/// </summary>
		public virtual void TouchPanMoved(PointF currentPointUntransformed, PointF location, PointF translation, int numberOfTouches)
		{
			if (Results == null || Results.Parameters.TotalDistance == 0)
			{
				if (translation.Y > ScaledRendering.MM(6))
				{
					OnUserSwipedDown(EventArgs.Empty);
				}
				return;
			}

			if (!float.IsNaN(draggingVirtualRadarHeight))
			{
				// Converts pixels to millimetres (÷ dpi × 25.4): at 160 dpi, an 80 px downward
				// drag makes the size 12.7 mm smaller.
				SetNewUserSize(draggingVirtualRadarHeight - ((translation.Y / ScaledRendering.DotsPerInch) * 25.4f));
				return;
			}

			// Dragging right lowers XOffset and reveals earlier parts of the route; the setter
			// clamps it to the scroll range.
			XOffset = startXOffset - translation.X;
		}

		/// <summary>
		/// Ends a resize or turns the pan into a fling. A horizontal velocity of 1000 px/s becomes
		/// a 350 px move, animated over 500 ms.
		/// </summary>
		public virtual void TouchPanStopped(PointF finalPoint, PointF translation, PointF velocity, int numberOfTouches)
		{
			if (Results == null)
				return;

			if (!float.IsNaN(draggingVirtualRadarHeight))
			{
				touchInProgress = false;
				Invalidate();
				return;
			}

			if (float.IsNaN(velocity.X))
				throw new ArgumentException("velocity.X");

			velocity.X *= .35f;
			velocity.Y *= .35f;
				
			AnimateTo(XOffset - velocity.X, 500);
		}

		/// <summary>
		/// The target isn't clamped here; each tick's XOffset assignment clamps it. touchInProgress
		/// stays set until the animation finishes.
		/// </summary>
		public void AnimateTo(float xOffset, int duration)
		{
			if (float.IsNaN(xOffset))
				throw new ArgumentException("xOffset");

			startXOffset = XOffset;
			finishXOffset = xOffset;
			touchInProgress = true;
			animationStart = Environment.TickCount;
			animationDuration = duration;
			momentumTimer.Start();
		}

		/// <summary>
		/// The point arrives in strip pixels and is turned back into view pixels, because the arrow
		/// bounds are stored in view coordinates.
		/// </summary>
		public virtual void TouchTap(PointF point)
		{
			point = WorldToLocal(point);

			if (scrollLeftArrowBounds != RectangleF.Empty)
			{
				if (scrollLeftArrowBounds.EnsureHitTestSize().Contains(point))
				{
					ScrollPageLeft();
					return;
				}
			}
			if (scrollRightArrowBounds != RectangleF.Empty)
			{
				if (scrollRightArrowBounds.EnsureHitTestSize().Contains(point))
				{
					ScrollPageRight();
					return;
				}
			}

			if (!DisplayValid)
			{
				OnNoResultsTap(point);
			}
		}

		protected virtual void OnNoResultsTap(PointF position)
		{
			
		}

		/// <summary>
		/// Scrolls by one visible plot width, stopping at the end of the route.
		/// </summary>
		public void ScrollPageRight()
		{
			AnimateTo(Math.Min(XOffset + HorizontalPixels, GetMaxXOffset()), 500);
		}

		public void ScrollPageLeft()
		{
			AnimateTo(Math.Max(XOffset - HorizontalPixels, 0), 500);
		}


		/// <summary>
		/// Each step changes the scale by 10% within the zoom limits and turns off AutoFit; it does
		/// nothing when there are no valid results.
		/// </summary>
		public void ZoomIn()
		{
			if (!DisplayValid)
				return;

			AutoFit = false;
			MilesPerPixel /= 1.1f;
		}
		
		public void ZoomOut()
		{
			if (!DisplayValid)
				return;

			AutoFit = false;
			MilesPerPixel *= 1.1f;
		}

		/// <summary>
		/// Plot height and width, without the bottom and left margins.
		/// </summary>
		public float VerticalPixels
		{
			get
			{
				return Bounds.Height - BottomMargin;
			}
		}

		public float HorizontalPixels
		{
			get
			{
				return Bounds.Width - LeftMargin;
			}
		}

		/// <summary>
		/// Refits only when the layout actually changed, so repeated layout passes don't recompute
		/// the scales.
		/// </summary>
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			if (changed)
				ProcessResize();
		}

		public override bool OnTouchEvent(MotionEvent e)
		{
			return touchAssistant.OnTouchEvent(e);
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

		public void RequestRedraw()
		{
			Invalidate();
		}

		/// <summary>
		/// With AutoFit both scales are refitted; otherwise only the vertical scale is, which keeps
		/// the user's zoom. The map is invalidated even when there are no results.
		/// </summary>
		void ProcessResize()
		{
			this.leftMargin = GetLeftMarginWidth(this.Bounds.Width);

			if (Results != null)
			{
				if (AutoFit)
				{
					CalculateBothScalesToFit(true);

				}
				else
				{
					CalculateVerticalScaleToFit();
					OnVerticalScaleChanged();
				}

				foreach (VirtualRadarOverlay ev in overlays)
				{
					ev.OnResize();
				}
			}

			InvalidateMap();
		}

		public void InvalidateMap()
		{
			backgroundLayerValid = false;
			Invalidate();
		}

		private void CalculateBothScalesToFit(bool automatic)
		{
			this.CalculateHorizontalScaleToFit(automatic);
			this.CalculateVerticalScaleToFit();

			this.OnHorizontalScaleChanged();
			this.OnVerticalScaleChanged();
		}

		/// <summary>
		/// Invalid values are logged and the old scale is kept, while an out-of-range bottom
		/// throws. The fields are assigned directly, so the callers raise OnVerticalScaleChanged
		/// themselves.
		/// </summary>
		private void CalculateVerticalScaleToFit()
		{
			float newBottomAltitude;
			float newFeetPerPixel = CalculateVerticalScaleFromResults(out newBottomAltitude);

			if (float.IsNaN(newFeetPerPixel) || float.IsInfinity(newFeetPerPixel))
			{
				CrashReporter.LogException(new Exception("Invalid result returned from CalculateVerticalScaleFromResults"));
				return;
			}

			if (float.IsNaN(newBottomAltitude) || float.IsInfinity(newBottomAltitude))
			{
				CrashReporter.LogException(new Exception("Invalid bottomAltitudeTemp returned from CalculateVerticalScaleFromResults"));
				return;
			}
			if (newBottomAltitude < -1000 || newBottomAltitude > 100000)
			{
				throw new Exception("Invalid bottomAltitudeTemp of " + newBottomAltitude + " returned from CalculateVerticalScaleFromResults of " + this.GetType().Name );
			}

			feetPerPixel = newFeetPerPixel;
			bottomAltitude = newBottomAltitude;
		}

		/// <summary>
		/// Automatic fits are capped at autoZoomLimit. With MM(15) = 90 px, a 300-mile route on 600
		/// px fits at 0.5 but is drawn at about 0.111, giving a 2700 px strip to scroll.
		/// </summary>
		private void CalculateHorizontalScaleToFit(bool automatic)
		{
			float newMilesPerPixel = CalculateHorizontalScaleFromResults();
			if (automatic)
			{
				newMilesPerPixel = Math.Min(newMilesPerPixel, autoZoomLimit);
			}
			this.MilesPerPixel = newMilesPerPixel;
			SetScrollingWidth();
		}

		/// <summary>
		/// Samples the profile altitude at each whole distance from 0. The top is 1500 ft above the
		/// highest sample, and never below 4000 ft.
		/// </summary>
		protected virtual float CalculateVerticalScaleFromResults(out float bottomAltitude)
		{
			bottomAltitude = 0;

			if (!DisplayValid)
			{
				return 1;
			}

			float maxAltitude = 0;
			for (double distance = 0; distance < Results.Parameters.TotalDistance; distance++)
			{
				maxAltitude = Math.Max(maxAltitude, Results.Parameters.GetAltitude(distance));
				if (float.IsNaN(maxAltitude))
				{
					throw new InvalidOperationException();
				}
			}
			maxAltitude = Math.Max(maxAltitude + 1500, 4000);
			float lowAltitude = float.MaxValue;
			for (double distance = 0; distance < Results.Parameters.TotalDistance; distance++)
			{
				lowAltitude = Math.Min(lowAltitude, Results.Parameters.GetAltitude(distance));
			}
			// The first and last enroute elevation of every leg can lower the bottom as well as
			// the profile itself.
			for (int i = 0; i < Results.Parameters.Legs.Length; i++)
			{
				EnrouteElevationEntry[] enrouteElevations = Results.EnrouteElevations[i];
				if (enrouteElevations.Length == 0)
					continue;
				lowAltitude = Math.Min(lowAltitude, (float)enrouteElevations[0].MaximumElevation);
				lowAltitude = Math.Min(lowAltitude, (float)enrouteElevations[enrouteElevations.Length - 1].MaximumElevation);
			}
			if (lowAltitude == float.MaxValue)
				lowAltitude = 0;

			// Think in 500 foot blocks.
			lowAltitude = (int)((lowAltitude - 500) / 500) * 500;
			// The bottom is rounded to a 500 ft step at least 500 ft below the lowest point: 2340
			// gives (1840 / 500) truncated = 3, so 1500. 300 gives 0, and results below 0 are
			// raised to 0.
			lowAltitude = Math.Max(lowAltitude, 0);

			// Keeps 1000 ft at least 0.3 inch tall: at 160 dpi that is 48 px, or about 20.8 feet
			// per pixel.
			float minimumFeetPerPixel = (1000 / (ScaledRendering.DotsPerInch * .3f));

			bottomAltitude = lowAltitude;
			float newFeetPerPixel = Math.Max((maxAltitude - lowAltitude) / VerticalPixels, minimumFeetPerPixel);
			// A zero plot height makes the ratio infinite, and it falls back to 1.
			if (float.IsNaN(newFeetPerPixel) || float.IsInfinity(newFeetPerPixel))
			{
				newFeetPerPixel = 1;
			}
			return newFeetPerPixel;
		}

		/// <summary>
		/// The scale that fits the whole route into the plot width, clamped to the zoom limits; it
		/// returns 1 when there are no valid results.
		/// </summary>
		private float CalculateHorizontalScaleFromResults()
		{
			if (!DisplayValid)
			{
				return 1;
			}
			return Math.Min(Math.Max((float)Results.Parameters.TotalDistance / HorizontalPixels, zoomInLimit), zoomOutLimit);
		}

		/// <summary>
		/// Turning AutoFit on refits at once; turning it off keeps the current scales.
		/// </summary>
		public bool AutoFit
		{
			get
			{
				return autoFit;
			}
			set
			{
				if (value != autoFit)
				{
					autoFit = value;
					if (AutoFit)
					{
						ProcessResize();
					}
				}
			}
		}

		/// <summary>
		/// An iterator, so it reads whichever label context the most recent DrawContents left when
		/// it is enumerated.
		/// </summary>
		public IEnumerable<MapRequestedLabel> BackgroundLayerLabels
		{
			get
			{
				if (backgroundLabelContext != null)
					foreach (MapRequestedLabel label in backgroundLabelContext.FinishedLabels)
						yield return label;
			}
		}

		void OnMappingOptionsChanged(object sender, EventArgs e)
		{
			InvalidateMap();
		}

		/// <summary>
		/// On screen the view draws with its gradient background and cached layers, not in printing
		/// mode.
		/// </summary>
		protected override void OnDraw(Android.Graphics.Canvas canvas)
		{
			base.OnDraw(canvas);

			using (DrawingContext context = new DrawingContext(canvas))
				Draw(context, false, false);
		}

		/// <summary>
		/// Runs a whole pinch at once around a point in strip pixels; a factor above 1 zooms in.
		/// </summary>
		public void AdjustZoomScale(double factor, PointF around)
		{
			TouchPinchStarted(around);
			TouchPinchMoved(around, around, (float)factor);
			TouchPinchStopped((float)factor);
		}

		/// <summary>
		/// Always anchored at 0,0 with the view's size; setting it lays the view out.
		/// </summary>
		public Rectangle Bounds
		{
			get { return new Rectangle(0, 0, Width, Height); }
			set { this.Layout(value); }
		}

		object hotElement;
		/// <summary>
		/// A change only invalidates the view, so the cached layers are kept.
		/// </summary>
		public object HotElement
		{
			get
			{
				return hotElement;
			}

			set
			{
				if (value != hotElement)
				{
					object oldElement = hotElement;
					hotElement = value;

					if (hotElement != oldElement)
						this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Views under 4 inches wide get a 3.5 mm margin and the rest get 8 mm. DrawScale calls
		/// this with 0 to learn the narrow width.
		/// </summary>
		public static int GetLeftMarginWidth(float availableWidth)
		{
			if (availableWidth / ScaledRendering.DotsPerInch < 4)
				return (int)ScaledRendering.MM(3.5f);
		   else
				return (int)ScaledRendering.MM(8);
		}

		/// <summary>
		/// Drawing order: background, scales, turning points, layers, overlays, scroll arrows,
		/// overlay chrome and then this view's chrome, so each part paints over the earlier ones.
		/// </summary>
		public void Draw(DrawingContext context, bool printing, bool useWhiteBackground)
		{
			if (this.leftMargin == -1)
				return;

			if (HorizontalPixels < 1 || VerticalPixels < 1)
				return;

			context.Save();

			using (Font detailFont = FontSizing.CreateReadingFont(SdFontSize.Small))
			{
				if (!useWhiteBackground)
					DrawBackground(context);

				// The visible window in strip pixels, cut off at the route's end so nothing is
				// drawn past it.
				RectangleF clippingRectangle = new RectangleF(this.XOffset, 0, HorizontalPixels, VerticalPixels);
				if (clippingRectangle.Right > totalExtent)
				{
					clippingRectangle.Width = totalExtent - clippingRectangle.X;
				}

				if (this.DisplayValid)
				{
					DrawScale(context);
					DrawTurningpoints(context, detailFont);

					bool resultsCurrent = AreResultsCurrent();

					// Printing draws the layers straight into the context, shifted by the margin,
					// instead of using the cached bitmap.
					if (printing)
					{
						context.Save();
						context.Translate(LeftMargin, 0);
						DrawContents(context, clippingRectangle, true);
						context.Restore();
					}
					else
					{
						DrawBackgroundLayer(context, clippingRectangle, resultsCurrent);
					}
					// Overlays are hidden while results are stale; the half-transparent cache and
					// the updating notice are shown instead.
					if (resultsCurrent)
						DrawOverlays(context, printing, clippingRectangle);

					DrawScrollArrows(context);

					foreach (VirtualRadarOverlay v in overlays)
					{
						if (v.Visibility != MapOverlayVisibility.NotVisible)
							v.DrawChrome(context);
					}

					DrawChrome(context);
				}
				else
				{
					this.DrawNoResults(context);
				}
			}

			context.Restore();
		}

		/// <summary>
		/// Clips to the plot and translates so strip pixels land in view pixels. Each foreground is
		/// wrapped so one failing overlay is logged without stopping the rest; the background pass
		/// isn't wrapped.
		/// </summary>
		private void DrawOverlays(DrawingContext context, bool printing, RectangleF clippingRectangle)
		{
			FontCache fontCache = new FontCache(FontCache.DefaultFontSize);
			context.Save();
			context.ClipToRect(new RectangleF(LeftMargin, 0, HorizontalPixels, VerticalPixels));
			context.Translate(LeftMargin - XOffset, 0);

			// Every overlay's background goes down before any overlay's foreground.
			foreach (VirtualRadarOverlay c in overlays)
				if (c.Visibility == MapOverlayVisibility.Visible || (c.Visibility == MapOverlayVisibility.VisibleWhenNoTouch && !touchInProgress))
					c.DrawBackground(context, clippingRectangle);

			foreach (VirtualRadarOverlay c in overlays)
			{
				try
				{
					if (c.Visibility == MapOverlayVisibility.Visible || (c.Visibility == MapOverlayVisibility.VisibleWhenNoTouch && !touchInProgress))
					{
						c.DrawForeground(context, fontCache, clippingRectangle, printing);
					}
				}
				catch (Exception e)
				{
					CrashReporter.LogException(e, "Overlay Rendering " + c.ToString());
				}
			}
			context.Restore();
			fontCache.Dispose();
		}
		
		protected virtual void DrawChrome(DrawingContext context)
		{
			
		}

		/// <summary>
		/// Scroll range is 0 to GetMaxXOffset; these drive the scroll arrows.
		/// </summary>
		public bool CanScrollLeft
		{
			get
			{
				return this.XOffset > 0;
			}
		}

		public bool CanScrollRight
		{
			get
			{
				return this.XOffset < this.GetMaxXOffset();
			}
		}

		/// <summary>
		/// Arrow bounds are vertically centred in the plot and placed 0.5 mm in from its edges.
		/// They are stored for TouchTap, and set to empty when scrolling that way is impossible so
		/// taps don't hit them.
		/// </summary>
		private void DrawScrollArrows(DrawingContext context)
		{
			float margin = ScaledRendering.MM(0.5f);
			RectangleF paintingBounds = (RectangleF)this.Bounds;
			paintingBounds.X += LeftMargin;
			paintingBounds.Width -= LeftMargin;
			paintingBounds.Height -= BottomMargin;

			if (this.CanScrollLeft)
			{
				scrollLeftArrowBounds = new RectangleF(paintingBounds.X + margin, paintingBounds.Y + paintingBounds.Height / 2 - (arrowSize.Height / 2), arrowSize.Width, arrowSize.Height);

				if (scrollLeftArrow == null)
				{
					DrawArrowLayer(context, scrollLeftArrow, scrollLeftArrowBounds);
				}
			}
			else
			{
				scrollLeftArrowBounds = RectangleF.Empty;
			}

			if (this.CanScrollRight)
			{
				scrollRightArrowBounds = new RectangleF(paintingBounds.Right - arrowSize.Width - margin, paintingBounds.Y + paintingBounds.Height / 2 - (arrowSize.Height / 2), arrowSize.Width, arrowSize.Height);
				if (scrollRightArrow == null)
				{
					DrawArrowLayer(context, scrollRightArrow, scrollRightArrowBounds);
				}
			}
			else
			{
				scrollRightArrowBounds = RectangleF.Empty;
			}
		}
		void DrawArrowLayer(DrawingContext context, Bitmap arrow, RectangleF bounds)
		{
			context.Save();
			context.Restore();
		}

		protected virtual void DrawNoResults(DrawingContext context)
		{

		}

		/// <summary>
		/// Shrinks the text area by 10% of its width on each side: a 500 px width becomes 400 px.
		/// </summary>
		protected virtual void DrawExpiredResults(DrawingContext context, RectangleF bounds)
		{
			bounds.Inflate(-bounds.Width * 0.1f, 0);

			string text = LanguageStrings.NoticeVirtualRadarUpdating;
			using (Font detailFont = FontSizing.CreateReadingFont(SdFontSize.Medium))
			{
				IndependentText.DrawText(context, text, detailFont, Rectangle.Round(bounds), TextHAlign.Center, TextVAlign.Middle, true, ChartRenderer.Current.VirtualRadarStyle.TextColor, ColorUtility.Transparent);
			}
		}

		/// <summary>
		/// Translating by −XOffset makes strip x = XOffset land at the target's left edge, which is
		/// column 0 of the cached bitmap. Labels are drawn after every layer so they sit on top.
		/// </summary>
		private void DrawContents(DrawingContext context, RectangleF clippingRectangle, bool printing)
		{
			context.Save();
			context.Translate(-XOffset, 0);
		   context.ClipToRect(clippingRectangle);
			try
			{
				using (VirtualRadarRenderingContext rc = new VirtualRadarRenderingContext(context, this.mappingOptions.TextSizeMultiplier, this.mappingOptions.WaypointSizeMultiplier))
				{
					FontCache fontCache = new FontCache(FontCache.DefaultFontSize);

					foreach (VirtualRadarLayer ul in this.layers)
						ul.Draw(rc, fontCache, clippingRectangle, printing);
					fontCache.Dispose();

					// Draw the requested labels, same as the map does.
					rc.LabelContext.Draw(context, Rectangle.Empty);
					backgroundLabelContext = rc.LabelContext;
				}
			}
			catch (Exception e)
			{
				// Under a debugger the exception is rethrown; otherwise it is logged and the
				// context is still restored.
				if (Debugger.IsAttached)
					throw;

				CrashReporter.LogException(e, "Virtual Radar DrawContents");
			}
			context.Restore();
		}

		/// <summary>
		/// Rebuilds when invalid, missing or resized, and reuses the bitmap if only the contents
		/// are stale. The sky gradient is painted first so the layers sit on an opaque background.
		/// </summary>
		void DrawBackgroundLayer(DrawingContext context, RectangleF clippingRectangle, bool resultsCurrent)
		{
			Size backgroundLayerSize = new Size((int)HorizontalPixels, (int)VerticalPixels);
			if (!backgroundLayerValid || backgroundLayer == null || backgroundLayer.Width != backgroundLayerSize.Width || backgroundLayer.Height != backgroundLayerSize.Height)
			{
				if (backgroundLayer != null)
				{
					if (backgroundLayer.Width != backgroundLayerSize.Width || backgroundLayer.Height != backgroundLayerSize.Height)
					{
						backgroundLayer.Dispose();
						backgroundLayer = null;
					}
				}
				if (backgroundLayer == null)
				{
					backgroundLayer = new System.Drawing.Bitmap(backgroundLayerSize.Width, backgroundLayerSize.Height, PixelFormat.Format32bppArgb);
				}

				using (System.Drawing.Graphics internalBitmapGraphics = System.Drawing.Graphics.FromImage(backgroundLayer))
				using (DrawingContext backgroundLayerContext = new DrawingContext(internalBitmapGraphics))
				{
					// Draw background rectangle.
					backgroundLayerContext.DrawVerticalGradient(new Rectangle(0, 0, backgroundLayerSize.Width, backgroundLayerSize.Height), new Color[] { ChartRenderer.Current.VirtualRadarStyle.SkyColor1, ChartRenderer.Current.VirtualRadarStyle.SkyColor2 }, new float[] { 0, 1 });

					DrawContents(backgroundLayerContext, clippingRectangle, false);
				}

				// The canvas draws Android bitmaps, so the cached contents are converted once for
				// each rebuild.
				if (backgroundLayerImage != null)
					backgroundLayerImage.Dispose();
				backgroundLayerImage = DrawingContext.ToAndroidBitmap(backgroundLayer, 255);
				backgroundLayerValid = true;
			}

			// Draw the cached contents; stale results are drawn half transparent.
			if (resultsCurrent && context.Canvas != null)
				context.DrawImage(backgroundLayerImage, new RectangleF(LeftMargin, 0, HorizontalPixels, VerticalPixels));
			else
				context.DrawImage(backgroundLayer, new RectangleF(LeftMargin, 0, HorizontalPixels, VerticalPixels), resultsCurrent ? 255 : 128);


			if (!resultsCurrent)
			{
				RectangleF clipBounds = new RectangleF(0, 0, Width, Height);
				clipBounds.X += LeftMargin;
				clipBounds.Width -= LeftMargin;
				clipBounds.Height -= BottomMargin;

				DrawExpiredResults(context, clipBounds);
			}
		}

		float xOffset;
		/// <summary>
		/// NaN throws, and values are clamped to 0 to GetMaxXOffset. Any change rebuilds the cache,
		/// because the cache holds only the visible window.
		/// </summary>
		public float XOffset
		{
			get
			{
				return xOffset;
			}
			set
			{
				if (float.IsNaN(value))
					throw new ArgumentException();

				value = Math.Max(value, 0);
				value = Math.Min(value, GetMaxXOffset());

				if (value != xOffset)
				{
					xOffset = value;
					InvalidateMap();
				}
			}
		}

		/// <summary>
		/// Last offset that still fills the plot: an extent of 2700 with 552 visible gives 2148.
		/// The result is floored and never negative.
		/// </summary>
		public float GetMaxXOffset()
		{
			float ret = (float)Math.Floor(Math.Max(totalExtent - HorizontalPixels, 0));
			if (float.IsNaN(ret))
				throw new Exception(totalExtent.ToString() + ", " + HorizontalPixels.ToString());

			return ret;
		}

		/// <summary>
		/// Translates so strip pixels map to view pixels and passes the visible window, in strip
		/// pixels, to DrawTurningpointsCore.
		/// </summary>
		private void DrawTurningpoints(DrawingContext context, Font detailFont)
		{
			context.Save();
			 context.Translate(LeftMargin - XOffset, 0 );

			RectangleF screenRectangle = new RectangleF(XOffset, 0, HorizontalPixels, VerticalPixels);

			// Let implementor draw its turning points.
			DrawTurningpointsCore(context, detailFont, screenRectangle);

			context.Restore();
		}

		protected virtual void DrawTurningpointsCore(DrawingContext context, Font detailFont, RectangleF screenRectangle)
		{

		}

		/// <summary>
		/// Skips points outside the visible window and positions that don't resolve to a waypoint.
		/// The label is centred on the point, 2 px above the view's bottom, and kept inside the
		/// window horizontally.
		/// </summary>
		protected void DrawTurningpoint(DrawingContext context, Font detailFont, RectangleF clippingRectangle, EarthPosition position, double distance)
		{
			PointF point = WorldToLocalCore(distance, 0);
			if (point.X < clippingRectangle.X || point.X > clippingRectangle.Right)
				return;

			Point local = Point.Round(point);

			Waypoint wp = dataManager.WaypointManager.ResolveWaypoint(position);

			if (wp != null)
			{
				string name = dataManager.WaypointManager.GetPositionName(position);
				SizeF bounds = (SizeF)IndependentText.MeasureTextSingleLine(context, name, detailFont);
				bounds.Width += UIElementSize.StandardPadding * 2;
				bounds.Height += 1;
				RectangleF turningPointRectangle = new RectangleF(local.X - (bounds.Width / 2), Bounds.Bottom - bounds.Height - 2, bounds.Width, bounds.Height);

				if (turningPointRectangle.X < clippingRectangle.X)
					turningPointRectangle.X = (int)clippingRectangle.X;

				if (turningPointRectangle.X > clippingRectangle.Right - turningPointRectangle.Width)
					turningPointRectangle.X = (int)(clippingRectangle.Right - turningPointRectangle.Width);

				RouteInteractionOverlay.DrawVirtualRadarTurningPoint(context, name, detailFont, turningPointRectangle);
			}
		}

		/// <summary>
		/// Axes are filled rectangles one pen thick: one just left of the plot and one along its
		/// bottom. Tick lengths are a fifth and two fifths of the bottom margin, so a 42 px margin
		/// gives 8 and 16.
		/// </summary>
		void DrawScale(DrawingContext context)
		{
			PlannedRouteParameters plannedRouteParameters = Results.Parameters as PlannedRouteParameters;
			float zeroDistance = plannedRouteParameters != null ? (float)plannedRouteParameters.StartBufferDistance : 0;

			Rectangle graphRectangle = new Rectangle(LeftMargin, 0, this.Bounds.Width - LeftMargin, this.Bounds.Height - this.BottomMargin);

			int normalTickSize = BottomMargin / 5;
			int bigTickSize = BottomMargin * 2 / 5;
			if (BottomMargin == 0)
				normalTickSize = (int)ScaledRendering.MM(1);
			float virtualRadarScaleOffsetPixels = 0;

			SkyDemonPen linesPen = new SkyDemonPen(ChartRenderer.Current.TextAnnotationColor);

			context.DrawRectangle(new Rectangle(graphRectangle.X - (int)linesPen.Thickness, graphRectangle.Y, (int)linesPen.Thickness, graphRectangle.Height + (int)linesPen.Thickness), new SkyDemonSolidBrush(ChartRenderer.Current.TextAnnotationColor), null);

			context.DrawRectangle(new Rectangle(graphRectangle.X, graphRectangle.Bottom, graphRectangle.Width, (int)linesPen.Thickness), new SkyDemonSolidBrush(ChartRenderer.Current.TextAnnotationColor), null);

			// A narrow left margin labels altitudes in thousands ("12" for 12000), and the font is
			// fitted to that sample text.
			bool leftSmall = this.leftMargin == GetLeftMarginWidth(0);
			linesPen = new SkyDemonPen(ColorUtility.FromArgb(100, ChartRenderer.Current.TextAnnotationColor));

			// Draw altitudes down the left-hand side, using feet.
			if (this.LeftMargin != 0)
			{
				using (Font scaleTextFont = IndependentText.CreateFontToFitWidth(context, FontSizing.ReadingFontFamily, LeftMargin - normalTickSize, leftSmall ? "12" : "12000"))
				using (GraphicsPath linePath = new GraphicsPath())
				{
					// The altitude at the plot's top edge, converted to display units, is the
					// highest value labelled.
					int maxAltitude = (int)FormattingOptions.Default.ConvertVerticalDistance((int)LocalToWorldCore(graphRectangle.Location).Y);
					int verticalHeight = context.MeasureText("Aa", scaleTextFont).Height;
					int altitudeInterval = 1000;
					// Widens the step by 1000 until labels are at least one text line apart: at 40
					// feet per pixel and 30 px text, 1000 ft spans 25 px, so the step becomes 2000
					// (50 px).
					while (altitudeInterval / feetPerPixel < (float)verticalHeight)
					{
						altitudeInterval += 1000;
					}

					for (int i = altitudeInterval; i <= maxAltitude; i += altitudeInterval)
					{
						int unconvertedAltitude = (int)FormattingOptions.Default.ConvertVerticalDistanceBack(i);
						float verticalPositon = (float)Math.Round(WorldToLocalCore(0, unconvertedAltitude).Y) + virtualRadarScaleOffsetPixels;
						if (verticalPositon > VerticalPixels)
							continue;

						linePath.AddLineSegment(new PointF(graphRectangle.X, verticalPositon), new PointF(graphRectangle.X - normalTickSize, verticalPositon));

						string altitudeText = null;
						if (leftSmall)
						{
							if (i % 1000 == 0)
								altitudeText = (i / 1000).ToString("n0", CultureInfo.InvariantCulture);
						}
						else
						{
							altitudeText = i.ToString(CultureInfo.InvariantCulture);
						}
						if (altitudeText != null)
						{
							Size textSize = context.MeasureText(altitudeText, scaleTextFont);

							Rectangle textRectangle = new Rectangle(graphRectangle.X - normalTickSize - textSize.Width, ((int)verticalPositon) - (textSize.Height / 2), textSize.Width, textSize.Height);
							context.DrawText(altitudeText, scaleTextFont, textRectangle, TextHAlign.Right, TextVAlign.Middle, false, ChartRenderer.Current.TextAnnotationColor, ColorUtility.Transparent);
						}
					}

					context.DrawPath(linePath, null, linesPen);
				}
			}

			// Draw time along the bottom, using minutes.
			if (this.BottomMargin != 0)
			{
				using (Font scaleTextFont = IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, BottomMargin * 3 / 5, "Aa"))
				using (GraphicsPath linePath = new GraphicsPath())
				{
					// Walks whole converted distance units from the route start, skipping ticks
					// left of the plot and stopping past its right edge.
					double startDistance = Math.Max(LocalToWorldCore(new PointF(0, 0)).X, zeroDistance);
					
					double startMinutes = FormattingOptions.Default.ConvertDistance(startDistance - zeroDistance);
					
					double endMinutes = Results.Parameters.TotalDistance;

					// Skip digits when there isn't enough horizontal space as will happen when the flight is very long.
					int skippedDigits = FormattingOptions.Default.ConvertDistance(MilesPerPixel) < 0.12 ? 1 : 5;

					linesPen = new SkyDemonPen(ColorUtility.FromArgb(100, ChartRenderer.Current.TextAnnotationColor));
					int minutes = (int)Math.Ceiling(startMinutes);
					while (true)
					{
						// Draw a line for each minute.
						double dist = FormattingOptions.Default.ConvertDistanceBack(minutes) + zeroDistance;
						float horizontalPosition = (float)WorldToLocalCore(dist, 0).X + LeftMargin - XOffset + 0.5f;
						horizontalPosition -= 0.5f;
						
						if (horizontalPosition < LeftMargin)
						{
							minutes++;
							continue;
						}
						if (horizontalPosition > graphRectangle.Right)
							break;
						if (dist > endMinutes - zeroDistance) // Can happen if there is no reserve.
							break;
						
						if (minutes % skippedDigits == 0)
						{
							linePath.AddLineSegment(new PointF(horizontalPosition, graphRectangle.Bottom), new PointF(horizontalPosition, graphRectangle.Bottom + ((minutes % 10) == 0 ? bigTickSize : normalTickSize)));
						}

						// If it's a multiple of ten, index it by number.
						if (minutes % 10 == 0)
						{
							// But don't put a zero if we're at no reserved, because that means we depart at 0, which would normally not be drawn.
							if (minutes > 0 || zeroDistance > 0)
							{
								string minutesText = minutes.ToString(CultureInfo.InvariantCulture);
								Size textSize = context.MeasureText(minutesText, scaleTextFont);

								Rectangle textRectangle = new Rectangle((int)horizontalPosition - (textSize.Width / 2), graphRectangle.Bottom + bigTickSize, textSize.Width, textSize.Height);
								context.DrawText(minutesText, scaleTextFont, textRectangle, TextHAlign.Center, TextVAlign.Middle, false, ChartRenderer.Current.TextAnnotationColor, ColorUtility.Transparent);
							}
						}

						minutes++;
					}
					context.DrawPath(linePath, null, linesPen);
				}
			}
		}

		/// <summary>
		/// With results, the gradient spans the plot starting one row above the top and the bottom
		/// margin is filled with the sea colour; without results, the gradient covers the whole
		/// view.
		/// </summary>
		void DrawBackground(DrawingContext context)
		{
			if (DisplayValid)
			{
				RectangleF drawingRect = new RectangleF(0, -1, Bounds.Width, Bounds.Height - BottomMargin + 1);
				context.DrawVerticalGradient(drawingRect, new Color[] { ChartRenderer.Current.VirtualRadarStyle.SkyColor1, ChartRenderer.Current.VirtualRadarStyle.SkyColor2 }, new float[] { 0, 1 });

				RectangleF belowRect = new RectangleF(0, Bounds.Height - BottomMargin, Bounds.Width, BottomMargin);
				context.DrawRectangle(belowRect, new SkyDemonSolidBrush(ChartRenderer.Current.SeaColor), null);
			}
			else
			{
				context.DrawVerticalGradient(Bounds, new Color[] { ChartRenderer.Current.VirtualRadarStyle.SkyColor1, ChartRenderer.Current.VirtualRadarStyle.SkyColor2 }, new float[] { 0, 1 });
			}
		}

		public PenetrationCalculationResults Results
		{
			get
			{
				return results;
			}
			// Sorts the airspace results by MapLayer and stores the sorted list back on the
			// results object passed in.
			set
			{
				if (value != results)
				{
					results = value;

					if (results != null)
					{
						List<PassedGeometryEntity<AirspaceEntity>> airspaces = new List<PassedGeometryEntity<AirspaceEntity>>(results.GeometryEntityResults);
						airspaces.Sort((PassedGeometryEntity<AirspaceEntity> s1, PassedGeometryEntity<AirspaceEntity> s2) =>
						{
							return s1.Airspace.MapLayer.CompareTo(s2.Airspace.MapLayer);
						});
						results.GeometryEntityResults = airspaces;
					}

					if (results != null)
					{
						if (AutoFit)
						{
							CalculateBothScalesToFit(true);
						}
						else
						{
							// Without AutoFit the horizontal scale is kept, but the scroll width
							// is still recomputed for the new route length. Overlays are notified
							// even when results become null.
							CalculateVerticalScaleToFit();
						}

						this.SetScrollingWidth();
					}

					foreach (VirtualRadarOverlay c in overlays)
					{
						c.OnResultsChanged();
					}

					InvalidateMap();
				}
			}
		}

		/// <summary>
		/// Clamps the xOffset field directly, without InvalidateMap; every caller invalidates
		/// afterwards.
		/// </summary>
		private void SetScrollingWidth()
		{
			if (DisplayValid)
			{
				if (float.IsNaN(totalExtent))
					throw new Exception("test1");
				totalExtent = (float)Results.Parameters.TotalDistance / MilesPerPixel;
				if (float.IsNaN(totalExtent))
					throw new Exception("test2");

				if (xOffset > GetMaxXOffset())
				{
					xOffset = GetMaxXOffset();
					if (float.IsNaN(xOffset))
					{
						throw new InvalidOperationException("xOffset is NaN!");
					}
				}
			}
			else
			{
				totalExtent = 0;
			}
		}

		float bottomAltitude;
		public float BottomAltitude
		{
			get
			{
				return bottomAltitude;
			}
			internal set
			{
				if (value != bottomAltitude)
				{
					bottomAltitude = value;
					OnVerticalScaleChanged();
				}
			}
		}

		float feetPerPixel = 1;
		public float FeetPerPixel
		{
			get
			{
				return feetPerPixel;
			}
			set
			{
				// Rejects NaN and infinity, because WorldToLocalCore divides by this value.
				if (float.IsNaN(value) || float.IsInfinity(value))
					throw new ArgumentException("value");

				if (value != feetPerPixel)
				{
					feetPerPixel = value;

					OnVerticalScaleChanged();
				}
			}
		}

		protected virtual void OnVerticalScaleChanged()
		{
			foreach (VirtualRadarOverlay c in overlays)
			{
				c.OnVerticalScaleChanged();
			}

			InvalidateMap();
		}

		float milesPerPixel = 1;
		/// <summary>
		/// Clamped unless ignoreZoomLimits is set. OnHorizontalScaleChanged recomputes totalExtent
		/// before overlays hear of the change.
		/// </summary>
		public float MilesPerPixel
		{
			get
			{
				return milesPerPixel;
			}
			set
			{
				if (float.IsNaN(value))
					throw new ArgumentException("value");

				if (!ignoreZoomLimits)
				{
					value = Math.Min(value, zoomOutLimit);
					value = Math.Max(value, zoomInLimit);
				}

				if (value != milesPerPixel)
				{
					milesPerPixel = value;
					this.OnHorizontalScaleChanged();
				}
			}
		}

		/// <summary>
		/// Getter: dpi × MilesPerPixel × inches per mile, rounded. At 160 dpi and 0.01 this gives
		/// 116661, and the setter inverts it (116661 / 72913.38 ≈ 1.6, 160 / 1.6 = 100, so 0.01).
		/// </summary>
		public double Scale
		{
			get
			{
				double scaleFactor = 1 / MilesPerPixel;
				return Math.Round(ScaledRendering.DotsPerInch / scaleFactor * INCHESINANAUTICALMILE);
			}
			set
			{
				value = value / 72913.3828125;

				double scaleFactor = (ScaledRendering.DotsPerInch / value);
				this.MilesPerPixel = 1 / (float)scaleFactor;
			}
		}

		protected virtual void OnHorizontalScaleChanged()
		{
			SetScrollingWidth();
			foreach (VirtualRadarOverlay c in overlays)
			{
				c.OnHorizontalScaleChanged();
			}

			InvalidateMap();
		}

		/// <summary>
		/// Strip pixels from route distance and altitude; the margin and XOffset are not applied.
		/// Altitude is clamped to −10000 to 100000 and y grows downward. Example: bottom 1500, 20
		/// ft/px, altitude 3500 → 100 px up, so y = 300 − 100 = 200 with a 300 px plot.
		/// </summary>
		public PointF WorldToLocalCore(double distance, float altitude)
		{
			if (double.IsNaN(distance))
				throw new ArgumentException();
		
			if (float.IsNaN(altitude))
				throw new ArgumentException();

			altitude = Math.Min(altitude, 100000);
			altitude = Math.Max(altitude, -10000);

			float y = (float)((altitude - bottomAltitude) / FeetPerPixel);
			y = VerticalPixels - y;
			
			float x = (float)distance / MilesPerPixel;

			if (float.IsNaN(x) || float.IsNaN(y) || y > 1e7 || y < -1e7)
			{
				throw new InvalidOperationException(altitude.ToString() + ", " + distance.ToString() + ", " + bottomAltitude.ToString() + ", " + FeetPerPixel.ToString() + ", " + MilesPerPixel.ToString() + ", " + x.ToString() + ", " + y.ToString());
			}
			return new PointF(x, y);
		}

		/// <summary>
		/// Inverse of WorldToLocalCore. Any x outside 0 to totalExtent returns (0,0), so the
		/// altitude is also 0 then.
		/// </summary>
		public PointF LocalToWorldCore(PointF point)
		{
			if (point.X < 0 || point.X > totalExtent)
			{
				return new PointF(0,0);
			}

			point.X *= MilesPerPixel;
			point.Y = VerticalPixels - point.Y;
			point.Y *= FeetPerPixel;
			point.Y += bottomAltitude;

			return point;
		}

		public int LeftMargin
		{
			get
			{
				if (leftMargin == -1)
					return 0;
				return leftMargin;
			}
		}

		void OnLeftMarginChanged()
		{
			this.InvalidateMap();
		}

		/// <summary>
		/// Returns 0 when the view is 20 mm tall or less, which hides the bottom scale. Setting a
		/// new value reruns the resize logic.
		/// </summary>
		public int BottomMargin
		{
			get
			{
				if (this.Bounds.Height <= ScaledRendering.MM(20))
				{
					// Hide bottom margin if too small.
					return 0;
				}
				else
				{
					return bottomMargin;
				}
			}
			set
			{
				if (value != bottomMargin)
				{
					bottomMargin = value;
					ProcessResize();
				}
			}
		}

	}
}
