/*
 * Shows a georeferenced plate on the map, pinned to the ground by its four corners, and keeps a
 * rasterized bitmap of it sized to the current map scale. The Show methods store the plate, georef
 * and display flags, then ask a PlateRenderingFactory for a bitmap. The finished callback is
 * posted to the map's thread and kept only if its georef is still the current one. Until a bitmap
 * arrives, Draw shows a translucent placeholder with dots or the error text. Scale or touch
 * changes re-render when the suitable pixel size changes, and hiding disposes the bitmap and may
 * restore following and the earlier scale.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// A map overlay that adds a plate to the map and georeferences it.
	/// </summary>
	internal class PlateOverlay : MapOverlay
	{
		private DataManager dataManager;
		private MapFollower follower;
		private MapHighlightingService highlightingService;
		private DocumentManagement documentManagement;
		internal NavigationData navigationData;
		private bool showEntireDocument;

		public PlateOverlay(
			DataManager dataManager,
			MapHighlightingService highlightingService,
			NavigationData navigationData,
			DocumentManagement documentManagement)
		{
			this.dataManager = dataManager;
			this.highlightingService = highlightingService;
			this.navigationData = navigationData;
			this.documentManagement = documentManagement;

			Layer = 19;

			// Leaving navigation mode or clearing the route hides the plate.
			navigationData.NavigatingChanged += OnDeviceStateChanged;
			documentManagement.RouteCleared += OnRouteCleared;
		}

		private void OnRouteCleared(object sender, EventArgs e)
		{
			HideGeoref();
		}

		public override void Dispose()
		{
			HideGeoref();
			navigationData.NavigatingChanged -= OnDeviceStateChanged;
			base.Dispose();
		}

		protected internal override void OnAddedToMap()
		{
			base.OnAddedToMap();
			// Both events feed the same re-render check, so a pinch zoom is re-rendered when the
			// touch ends, not on each scale step.
			Map.Projection.ScaleChanged += OnMapParametersChanged;
			Map.TouchInProgressChanged += OnMapParametersChanged;
		}

		protected internal override void OnRemovedFromMap()
		{
			Map.Projection.ScaleChanged -= OnMapParametersChanged;
			Map.TouchInProgressChanged -= OnMapParametersChanged;
			base.OnRemovedFromMap();
		}

		private void OnMapParametersChanged(object sender, EventArgs e)
		{
			if (cachedPlate != null)
			{
				// While the map animates or is touched, the existing bitmap keeps being drawn
				// through its corner positions; a new render waits until the map is still.
				if (!Map.IsAnimating && !Map.TouchInProgress)
				{
					var size = GetSuitablePlateRenderSizeForProjection(Map.Projection, georef, showEntireDocument);
					// The rounded pixel size is compared, so scale changes that round to the same
					// size start no render.
					if (size != plateRenderSize)
					{
						plateRenderSize = size;
						StartPlateRender();
					}
				}
			}
		}

		public AirfieldPlate Plate
		{
			get
			{
				if (cachedPlate == null)
					return null;
				return cachedPlate.Plate;
			}
		}

		public GeoReferencingInformation Georef
		{
			get
			{
				return georef;
			}
		}

		public bool ShowingManually
		{
			get
			{
				return showingManually;
			}
		}

		private void OnDeviceStateChanged(object sender, EventArgs e)
		{
			if (!navigationData.Navigating)
			{
				HideGeoref();
			}
		}

		/// <summary>
		/// A non-null cachedPlate means a plate is showing; most members test it before touching
		/// georef, which is set and cleared with it.
		/// </summary>
		private CachedPlateFile cachedPlate;
		private GeoReferencingInformation georef;
		private Size plateRenderSize;
		/// <summary>
		/// Plate bitmap.  The bitmap will be of the size of the plate as it fits the map (this
		/// does not necessarily have the same orientation as the plate, it follows the orientation
		/// of the plate when displayed on the device).
		/// </summary>
		private System.Drawing.Image plateImage;
		/// <summary>
		/// Set when a render returned no bitmap; DrawEmptyPlate prints its message until HideGeoref
		/// clears it.
		/// </summary>
		private Exception renderingException;
		/// <summary>
		/// True for plates opened by the two ShowVectorPlateUser methods, false for the background
		/// variant.
		/// </summary>
		private bool showingManually;
		/// <summary>
		/// Controls the close cross in Draw; ShowVectorPlateUserInstrument turns it off.
		/// </summary>
		private bool allowClose;
		/// <summary>
		/// Created on the first render and reused, so its version counter can drop renders
		/// superseded by later requests.
		/// </summary>
		private PlateRenderingFactory factory;

		public MapFollower MapFollower
		{
			get
			{
				return follower;
			}
			set
			{
				follower = value;
			}
		}

		/// <summary>
		/// Acts as a toggle. If the map already sits at the fitted projection, aircraft following
		/// is turned back on. Otherwise following is turned off and the map zooms to fit.
		/// SuppressProjectionReset is set only around that one assignment.
		/// </summary>
		private void ToggleZoomToFit()
		{
			MercatorProjection idealProjection = GetInitialPlateProjection(georef, showEntireDocument,
				Map.Bounds.Size);

			if (MercatorProjection.AreProjectionsEqual(Map.Projection, idealProjection))
			{
				follower.AircraftDisplayOptions.FollowEnabled = true;
			}
			else
			{
				follower.SuppressProjectionReset = true;
				follower.AircraftDisplayOptions.FollowEnabled = false;
				follower.SuppressProjectionReset = false;
				ZoomToFitTemporary();
			}
		}

		private void ZoomToFitTemporary()
		{
			MercatorProjection projection = GetInitialPlateProjection(georef, showEntireDocument,
				Map.Bounds.Size);
			follower.SuspendFollowing();
			Map.AnimateTo(projection, 500);
		}


		/// <summary>
		/// The margin is 10% of the longer plate edge measured as great-circle distance. For a
		/// plate 8 units wide and 12 tall the border is 1.2. Plate edges set the margin even when
		/// the whole document is shown.
		/// </summary>
		public static MercatorProjection GetInitialPlateProjection(
			GeoReferencingInformation georef, bool showEntireDocument, SizeF targetSize)
		{
			double border = Math.Max(GreatCircle.CalculateDistance(georef.PlateToWorld(0f, 0f), georef.PlateToWorld(1f, 0f)),
				GreatCircle.CalculateDistance(georef.PlateToWorld(0f, 0f), georef.PlateToWorld(0f, 1f))) * 0.1;

			return MercatorProjection.CreateProjectionFor(
				new SphereRegion(GetPlateGeometry(georef, showEntireDocument)),
					border, targetSize, ScaledRendering.DotsPerInch);
		}

		public EarthPosition[] GetPlateGeometry()
		{
			return GetPlateGeometry(georef, showEntireDocument);
		}

		/// <summary>
		/// The corners are given in normalized coordinates, in the order (0,0), (1,0), (1,1),
		/// (0,1). Document coordinates span the whole page, while plate coordinates span only the
		/// plate area inside it.
		/// </summary>
		public static EarthPosition[] GetPlateGeometry(GeoReferencingInformation georef, bool showEntireDocument)
		{
			if (showEntireDocument)
			{
				return new EarthPosition[]
				{
					georef.DocumentToWorld(0f, 0f),
					georef.DocumentToWorld(1f, 0f),
					georef.DocumentToWorld(1f, 1f),
					georef.DocumentToWorld(0f, 1f),
				};
			}
			else
			{
				return new EarthPosition[]
				{
					georef.PlateToWorld(0f, 0f),
					georef.PlateToWorld(1f, 0f),
					georef.PlateToWorld(1f, 1f),
					georef.PlateToWorld(0f, 1f),
				};
			}
		}

		/// <summary>
		/// These are the same corners projected to screen points with the map's current projection.
		/// Draw reads points 0–1 as the top edge and points 1–2 as the right edge.
		/// </summary>
		public PointF[] GetPlatePolygon()
		{
			if (showEntireDocument)
			{
				return new PointF[]
				{
					Map.Projection.WorldToLocalPlatform(georef.DocumentToWorld(0f, 0f)),
					Map.Projection.WorldToLocalPlatform(georef.DocumentToWorld(1f, 0f)),
					Map.Projection.WorldToLocalPlatform(georef.DocumentToWorld(1f, 1f)),
					Map.Projection.WorldToLocalPlatform(georef.DocumentToWorld(0f, 1f)),
				};
			}
			else
			{
				return new PointF[]
				{
					Map.Projection.WorldToLocalPlatform(georef.PlateToWorld(0f, 0f)),
					Map.Projection.WorldToLocalPlatform(georef.PlateToWorld(1f, 0f)),
					Map.Projection.WorldToLocalPlatform(georef.PlateToWorld(1f, 1f)),
					Map.Projection.WorldToLocalPlatform(georef.PlateToWorld(0f, 1f)),
				};
			}
		}

		/// <summary>
		/// Claims taps inside the close cross so the map does not treat them as its own gesture.
		/// closeButtonBounds is only updated by Draw and is empty when no cross is drawn.
		/// </summary>
		public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
		{
			if (cachedPlate != null)
			{
				if (type == MapGestureType.Tap)
				{
					if (closeButtonBounds.Contains(location))
						return true;
				}
			}
			return base.WouldLikeGesture(type, location, data);
		}

		private RectangleF closeButtonBounds;
		
		public override void TouchTap(PointF point)
		{
			if (cachedPlate != null)
			{
				if (closeButtonBounds.Contains(point))
				{
					HideGeorefAndRestoreState();
					return;
				}
			}
		}

		/// <summary>
		/// The polygon is recomputed on every draw, so the outline and the close cross track
		/// panning and zooming.
		/// </summary>
		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			if (cachedPlate != null)
			{
				var points = GetPlatePolygon();

				if (plateImage == null)
				{
					DrawEmptyPlate(context, e.Projection, renderingException);
				}
				else
				{
					// draw the image as if it's fixed to the ground
					MapDrawingUtilities.OverlayImage( context, (Bitmap) plateImage, new EarthPosition[]
					{
						showEntireDocument ? georef.DocumentToWorld(0f, 0f) : georef.PlateToWorld(0f, 0f),
						showEntireDocument ? georef.DocumentToWorld(1f, 0f) : georef.PlateToWorld(1f, 0f),
						showEntireDocument ? georef.DocumentToWorld(1f, 1f) : georef.PlateToWorld(1f, 1f),
						showEntireDocument ? georef.DocumentToWorld(0f, 1f) : georef.PlateToWorld(0f, 1f),
					} , e.Projection );

					// draw a black line around the plate area (the line won't be thick but will cover
					// the edge where the user can see it to show up the cutting due to unfilled gaps between
					// chunks of plate rendering)
					context.DrawPolygon(points, null, new PelroZoPen(ColorUtility.Black));
				}


				if (allowClose)
				{
					// The cross sits on the shown area's (1,0) corner and is first pushed down so
					// it is not cut off at the screen top. Its radius is then capped at 15% of the
					// shorter on-screen edge. With a HitTestSize of 40 and a plate shown at 100×80
					// px, the radius becomes min(20, 12) = 12, giving a 24×24 button.
					float crossRadius = ScaledRendering.HitTestSize / 2;
					var crossPoint = e.Projection.WorldToLocalPlatform(showEntireDocument ? georef.DocumentToWorld(1f, 0f) : georef.PlateToWorld(1f, 0f));
					if (crossPoint.Y < crossRadius)
						crossPoint.Y = crossRadius;

					crossRadius = Math.Min(crossRadius, (float) Math.Min(PolygonUtilities.CalculateDistance(points[0], points[1]), PolygonUtilities.CalculateDistance(points[1], points[2])) * 0.15f);
					closeButtonBounds = new RectangleF(crossPoint.X - crossRadius, crossPoint.Y - crossRadius,
						crossRadius * 2, crossRadius * 2);

					context.DrawImage(IndefiniteProgressControl.crossImage, closeButtonBounds);
				}
				else
				{
					closeButtonBounds = Rectangle.Empty;
				}
			}
		}

		/// <summary>
		/// Fills the polygon with translucent white. On error, it draws the message in red, centred
		/// on the plate and wrapped to the shorter plate edge. Otherwise it draws three grey dots
		/// in a row through (0.5, 0.7). The outer two sit 20% of the plate width from the middle,
		/// offset by the map rotation so the row stays aligned with the plate. A 300 px wide plate
		/// gets dots of radius 6 px placed 60 px apart.
		/// </summary>
		private void DrawEmptyPlate(DrawingContext context, PortableProjection projection, Exception exception)
		{
			var points = GetPlatePolygon();

			context.DrawPolygon(points, new PelroZoSolidBrush(ColorUtility.FromArgb(128, ColorUtility.White)),
				new PelroZoPen(ColorUtility.Black));

			float polygonWidth = PolygonUtilities.CalculateDistance(projection.WorldToLocalPlatform(georef.PlateToWorld(0f, 0f)),
				projection.WorldToLocalPlatform(georef.PlateToWorld(1f, 0f)));

			if (exception != null)
			{
				var centerLocal = projection.WorldToLocalPlatform(georef.PlateToWorld(0.5f, 0.5f));
				float polygonHeight = PolygonUtilities.CalculateDistance(
					projection.WorldToLocalPlatform(georef.PlateToWorld(0f, 0f)),
					projection.WorldToLocalPlatform(georef.PlateToWorld(0f, 1f)));

				using (var font = FontSizing.CreateReadingFont(SdFontSize.Large))
				{
					var textSize = context.MeasureText(exception.Message, font,
						new Size((int)Math.Min(polygonWidth, polygonHeight), Int32.MaxValue));
						
					var textBounds = DrawingExtensions.Round(
						new RectangleF(centerLocal.X - textSize.Width / 2, centerLocal.Y - textSize.Height / 2, textSize.Width, textSize.Height	));
					context.DrawText(exception.Message, font, textBounds, TextHAlign.Center, TextVAlign.Middle, true,
						ColorUtility.Red, ColorUtility.Transparent);
				}
			}
			else
			{
				var centerLocal = projection.WorldToLocalPlatform(georef.PlateToWorld(0.5f, 0.7f));

				PelroZoBrush brush = new PelroZoSolidBrush(ColorUtility.FromArgb(200, 200, 200));
				var dotRadius = (float) polygonWidth * 0.02f;
				var radius = (float) polygonWidth * 0.2f;
				var point = centerLocal;
				context.DrawEllipse(new RectangleF(point.X - dotRadius, point.Y - dotRadius, dotRadius * 2, dotRadius * 2), brush, null);
				point = PolygonUtilities.GetCirclePoint(centerLocal, radius, -projection.Rotation + 90);
				context.DrawEllipse(new RectangleF(point.X - dotRadius, point.Y - dotRadius, dotRadius * 2, dotRadius * 2), brush, null);
				point = PolygonUtilities.GetCirclePoint(centerLocal, radius, -projection.Rotation + 270);
				context.DrawEllipse(new RectangleF(point.X - dotRadius, point.Y - dotRadius, dotRadius * 2, dotRadius * 2), brush, null);
			}
		}

		/// <summary>
		/// Sizes the render for the map as it is now and does not zoom; the plate is not marked
		/// manual and can be closed.
		/// </summary>
		public void ShowVectorPlateBackground(CachedPlateFile cachedPlate, GeoReferencingInformation georef,
			bool showEntireDocument)
		{
			Size size = GetSuitablePlateRenderSizeForProjection(Map.Projection, georef, showEntireDocument);

			ShowVectorPlate(cachedPlate, georef, size, showEntireDocument, false, true);
		}

		/// <summary>
		/// Asking for the same plate with an equal georef does nothing, so the bitmap is not
		/// re-rendered. A georef whose plate corners are not valid positions leaves the overlay
		/// empty, after any previous plate was hidden. The fields must be set before
		/// StartPlateRender, which reads all four of them.
		/// </summary>
		private void ShowVectorPlate(CachedPlateFile cachedPlate, GeoReferencingInformation georef, Size renderSize,
			bool showEntireDocument, bool manual, bool allowClose)
		{
			if (Plate == cachedPlate.Plate
				&& this.georef == georef)
			{
				// do nothing
				return;
			}
			if (Plate != null)
				HideGeoref();

			EarthPosition topLeftPlate = georef.PlateToWorld(0f, 0f);
			EarthPosition bottomRightPlate = georef.PlateToWorld(1f, 1f);
			if (!EarthPosition.IsValid(topLeftPlate) || ! EarthPosition.IsValid(bottomRightPlate))
			{
				// not valid -> don't show it
				return;
			}
			
			// show it
			this.cachedPlate = cachedPlate;
			this.georef = georef;
			this.plateRenderSize = renderSize;
			this.showEntireDocument = showEntireDocument;
			this.showingManually = manual;
			this.allowClose = allowClose;

			Invalidate();
			StartPlateRender();
		}

		/// <summary>
		/// Always shows the whole document. The render size is computed for the projection it is
		/// about to zoom to, so the first bitmap already fits the final view. The plate counts as
		/// manual but gets no close cross.
		/// </summary>
		public void ShowVectorPlateUserInstrument(CachedPlateFile cachedPlate, GeoReferencingInformation georef)
		{
			bool showEntireDocument = true;
			MercatorProjection projection = GetInitialPlateProjection(georef, showEntireDocument, Map.Bounds.Size);
			Size size = GetSuitablePlateRenderSizeForProjection(projection, georef, showEntireDocument);

			ShowVectorPlate(cachedPlate, georef, size, showEntireDocument, true, false);

			ZoomForPlate();
		}

		/// <summary>
		/// The map scale from before the first user-opened plate. It stays 0 until captured, and
		/// the &gt; 0 test in HideGeorefAndRestoreState skips restoring in that case.
		/// </summary>
		private double previousScale;
		/// <summary>
		/// Showing the same plate again closes it if the map is already fitted to it, and otherwise
		/// re-fits. The scale is captured only when no plate is showing, so switching from one
		/// plate to another keeps the original scale for the later restore.
		/// </summary>
		public void ShowVectorPlateUser(CachedPlateFile cachedPlate, GeoReferencingInformation georef,
			bool showEntireDocument)
		{
			MercatorProjection idealProjection = GetInitialPlateProjection(georef, showEntireDocument, Map.Bounds.Size);

			if (Plate == cachedPlate.Plate
				&& this.georef == georef)
			{
				if (MercatorProjection.AreProjectionsEqual(Map.Projection, idealProjection))
				{
					HideGeorefAndRestoreState();
				}
				else
				{
					ToggleZoomToFit();
				}
				return;
			}
			else if (Plate == null)
			{
				previousScale = Map.Projection.Scale;
			}
			Size size = GetSuitablePlateRenderSizeForProjection(idealProjection, georef, showEntireDocument);

			ShowVectorPlate(cachedPlate, georef, size, showEntireDocument, true, true);

			ZoomForPlate();
		}

		private void ZoomForPlate()
		{
			// This follows ShowVectorPlate. A rejected georef leaves georef null, and then
			// nothing is shown or zoomed.
			if (georef == null)
				return;

			// The highlight request runs before the zoom. When navigating, the toggle turns
			// following off because the map is not yet fitted; otherwise following is suspended
			// for the fit animation.
			if (highlightingService != null)
			{
				highlightingService.RequestHighlight(georef);
			}
			if (navigationData.Navigating)
			{
				ToggleZoomToFit();
			}
			else
			{
				ZoomToFitTemporary();
			}
		}

		/// <summary>
		/// Needs cachedPlate and georef to be set. Each call queues a new request and makes any
		/// earlier pending one stale.
		/// </summary>
		private void StartPlateRender()
		{
			if (factory == null)
			{
				factory = new PlateRenderingFactory();
				factory.PlateRenderingFinished += OnPlateRenderingFinished;
			}

			factory.RequestRenderedPlate(cachedPlate.Filename, georef, plateRenderSize,
				showEntireDocument);
		}

		/// <summary>
		/// Measures the pixel length of the shown area's top and left edges under the given
		/// projection, then clamps each to 10..2000 while keeping the aspect ratio. Width is capped
		/// before height: 3000×1500 becomes 2000×1000, and 1000×4000 becomes 500×2000. At the low
		/// end, 5×20 has ratio 0.25 and becomes 10×40.
		/// </summary>
		private static Size GetSuitablePlateRenderSizeForProjection(MercatorProjection projection,
			GeoReferencingInformation georef, bool showEntireDocument)
		{
			float mapPixelWidth = PolygonUtilities.CalculateDistance(
				projection.WorldToLocalCore(showEntireDocument ? georef.DocumentToWorld(0f, 0f) : georef.PlateToWorld(0f, 0f)),
				projection.WorldToLocalCore(showEntireDocument ? georef.DocumentToWorld(1f, 0f) : georef.PlateToWorld(1f, 0f)));
			float mapPixelHeight = PolygonUtilities.CalculateDistance(
				projection.WorldToLocalCore(showEntireDocument ? georef.DocumentToWorld(0f, 0f) : georef.PlateToWorld(0f, 0f)),
				projection.WorldToLocalCore(showEntireDocument ? georef.DocumentToWorld(0f, 1f) : georef.PlateToWorld(0f, 1f)));

			var renderSize1 = new SizeF(mapPixelWidth, mapPixelHeight);
			float plateRatio = renderSize1.Width / renderSize1.Height;
			if (renderSize1.Width > 2000)
			{
				renderSize1 = new SizeF(2000, 2000 / plateRatio);
			}
			if (renderSize1.Height > 2000)
			{
				renderSize1 = new SizeF(2000 * plateRatio, 2000);
			}
			if (renderSize1.Width < 10)
			{
				renderSize1 = new SizeF(10, 10 / plateRatio);
			}
			if (renderSize1.Height < 10)
			{
				renderSize1 = new SizeF(10 * plateRatio, 10);
			}
			return Size.Round(renderSize1);
		}

		private void OnPlateRenderingFinished(object sender, RenderedPlateEventArgs e)
		{
			// Rendering finishes on a thread-pool thread. Post moves the handling to the map's UI
			// thread before any field is touched.
			Map.Post(() => OnMarshaledPlateRenderingFinished(sender, e));
		}

		/// <summary>
		/// Results are matched by georef, so a render for a plate that was since hidden or replaced
		/// is disposed here. The overlay takes ownership of the new bitmap and disposes the one it
		/// replaces. A failed render keeps any earlier bitmap on screen; its error shows only when
		/// no bitmap exists yet.
		/// </summary>
		private void OnMarshaledPlateRenderingFinished(object sender, RenderedPlateEventArgs e)
		{
			if (e.Georef != georef)
			{
				// received too late
				e.Result.Dispose();
				return;
			}

			if (e.Result.Bitmap != null)
			{
				if (plateImage != null)
				{
					plateImage.Dispose();
				}

				plateImage = e.Result.Bitmap;
			}
			else
			{
				renderingException = e.Result.Exception;
			}
			Invalidate();
		}

		public void HideGeorefAndRestoreState()
		{
			if (Plate != null)
			{
				// The scale test must run before HideGeoref, which clears georef. The previous
				// scale is restored only if the map is still within 1 of the fitted scale, so a
				// scale the user chose afterwards is kept.
				var targetProjection = PlateOverlay.GetInitialPlateProjection(georef,
					showEntireDocument, Map.Bounds.Size);

				bool scaleNotChanged = Math.Abs(Map.Projection.Scale - targetProjection.Scale) < 1;

				HideGeoref();

				if (navigationData.Navigating)
				{
					follower.AircraftDisplayOptions.FollowEnabled = true;
				}
				if (scaleNotChanged && previousScale > 0)
				{
					PlanningShellFunctions.SetMapScale(Map, follower, previousScale);
				}
			}
		}

		/// <summary>
		/// Does nothing when no plate is shown. The factory, previousScale and the display flags
		/// are kept for the next plate.
		/// </summary>
		public void HideGeoref()
		{
			if (cachedPlate != null)
			{
				if (plateImage != null)
				{
					plateImage.Dispose();
					plateImage = null;
				}

				renderingException = null;
				cachedPlate = null;
				georef = null;
				Invalidate();
			}
		}
	}
}
