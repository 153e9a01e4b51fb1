/*
 * Draws the aircraft's recorded track from the journey logger's display log onto the map, either
 * as a continuous line or as a row of lozenge marks. Positions are clipped to the visible region,
 * thinned to an on-screen spacing and projected to pixels, then kept in a CachedBreadcrumbPoints
 * object that later draws reuse. The cache is dropped whenever the breadcrumb options, the
 * aircraft display options or the display log raise their change events, or when the frame's
 * projection no longer equals the one the cache was built with. Snapshots logged after the cache
 * was built are drawn on top each frame, stepped by the cached spacing, so the newest part of the
 * track shows without a rebuild.
 */
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace Garvelix.PelroZo.Navigation
{
	internal class BreadcrumbOverlay : MapOverlay
	{
		#region Regular members

		public BreadcrumbOverlay(JourneyLogger journeyLogger, BreadcrumbOptions options, AircraftDisplayOptions aircraftDisplayOptions)
		{
			this.journeyLogger = journeyLogger;
			this.options = options;
			this.aircraftDisplayOptions = aircraftDisplayOptions;
			Layer = 29;
			Visibility = MapOverlayVisibility.VisibleWhenNoTouch;
			// With a debugger attached, the overlay also stays visible during touch, replacing the
			// default set just above.
			if (Debugger.IsAttached)
			{
				Visibility = MapOverlayVisibility.Visible;
			}
			// All three sources share one handler, so any change discards the cached points and
			// requests a redraw; Dispose unhooks the same three.
			options.OptionsChanged += OnOptionsChanged;
			aircraftDisplayOptions.OptionsChanged += OnOptionsChanged;
			journeyLogger.DisplayLogChanged += OnOptionsChanged;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Unsubscribes the three handlers added in the constructor before base disposal, so those
		/// objects no longer call into this overlay.
		/// </summary>
		public override void Dispose()
		{
			options.OptionsChanged -= OnOptionsChanged;
			aircraftDisplayOptions.OptionsChanged -= OnOptionsChanged;
			journeyLogger.DisplayLogChanged -= OnOptionsChanged;
			base.Dispose();
		}

		#endregion

		#region Private methods

		private void OnOptionsChanged(object sender, EventArgs e)
		{
			// A null cache makes the next Draw rebuild the points from the current log, options
			// and projection.
			cachedBreadcrumbs = null;
			Invalidate();
		}

		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			RecordingFlightLog log = journeyLogger.DisplayLog;
			if (!options.ShowBreadcrumbs || log == null)
			{
				return;
			}
			// We need to flush the cached points if it is no longer aligned to the global grid, because the drawing sub-system can no longer use previously drawn geometry.
			if (cachedBreadcrumbs != null && !MercatorProjection.AreProjectionsEqual((MercatorProjection) e.Projection, cachedBreadcrumbs.Projection))
			{
				cachedBreadcrumbs = null;
			}
			if (cachedBreadcrumbs == null)
			{
				cachedBreadcrumbs = CachedBreadcrumbPoints.FromSnapshots(log, aircraftDisplayOptions.TrailType, (MercatorProjection)e.Projection, e.RenderingEnvironment);
			}
			// FromSnapshots returns null when the log is empty or fewer than two points survive
			// clipping and thinning, so the result is checked again.
			if (cachedBreadcrumbs == null)
			{
				return;
			}
			// Turds draws a separate lozenge at each cached point; every other trail type draws
			// one connected line.
			if (aircraftDisplayOptions.TrailType == AircraftTrailType.Turds)
			{
				DrawTrailBreadcrumbs(context, e.Projection, cachedBreadcrumbs, e.RenderingEnvironment);
			}
			else
			{
				DrawTrailLine(context, e.Projection, cachedBreadcrumbs, e.RenderingEnvironment);
			}
		}

		private void DrawTrailBreadcrumbs(DrawingContext context, PortableProjection projection, CachedBreadcrumbPoints cachedBreadcrumbs, MapRenderingEnvironment renderingEnvironment)
		{
			// Twelve vertices are reused for every lozenge, because ProduceLozengePolygon
			// overwrites all of them on each call.
			PointF[] turdPolygon = new PointF[12];
			PelroZoSolidBrush brush = new PelroZoSolidBrush(aircraftDisplayOptions.TrailColor);
			PelroZoPen pen = new PelroZoPen(aircraftDisplayOptions.OutlineColor);
			for (int i = 0; i < cachedBreadcrumbs.Points.Length; i++)
			{
				PointF position = cachedBreadcrumbs.Points[i];
				// GetTrackAtPosition returns NaN when fewer than two points exist; such a point
				// becomes a 1.7 mm round dot instead of an oriented lozenge.
				float track = GetTrackAtPosition(cachedBreadcrumbs.Points, i);
				if (float.IsNaN(track))
				{
					// Give up trying to join dots...
					float dotSize = ScaledRendering.MMPrecise(1.7f);
					context.DrawEllipse(new RectangleF(position.X - dotSize / 2, position.Y - dotSize / 2, dotSize, dotSize), brush, pen);
				}
				else
				{
					ProduceLozengePolygon(turdPolygon, position, track, breadcrumbLengthPixels, breadcrumbWidthPixels);
					context.DrawPolygon(turdPolygon, brush, pen);
				}
			}
			// Walk through the snapshots that overlap the last vertex until we run out or accumulate the desired amount
			// of spacing, just so we see the turd temporarily.
			IList<NewFlightLogSnapshot> snapshots = journeyLogger.DisplayLog.Snapshots;
			// LastSnapshotIndex was the log's last snapshot when the cache was built, so later
			// snapshots are the ones logged since; each that lies more than SpacingNm from the
			// previous mark gets a lozenge drawn directly, without caching.
			EarthPosition lastPosition = snapshots[cachedBreadcrumbs.LastSnapshotIndex].Position;

			for (int i = cachedBreadcrumbs.LastSnapshotIndex + 1; i < snapshots.Count; i++)
			{
				if (GreatCircle.CalculateDistance(lastPosition, snapshots[i].Position) > cachedBreadcrumbs.SpacingNm)
				{
					// Subtracting the map rotation from the snapshot's track keeps the lozenge
					// aligned with the ground track on a rotated map.
					ProduceLozengePolygon(turdPolygon,
							projection.WorldToLocalPlatform(snapshots[i].Position),
							snapshots[i].TrackDegrees - projection.Rotation,
							breadcrumbLengthPixels,
							breadcrumbWidthPixels
						);
					context.DrawPolygon(turdPolygon, brush, pen);
					lastPosition = snapshots[i].Position;
				}
			}
		}

		private void DrawTrailLine(DrawingContext context, PortableProjection projection, CachedBreadcrumbPoints cachedBreadcrumbs, MapRenderingEnvironment renderingEnvironment)
		{
			// Round ends apply to the cached line only; they are switched off for the continuation
			// drawn below.
			PelroZoPen pen = new PelroZoPen(aircraftDisplayOptions.TrailColor, lineThickness)
			{
				OutlineColor = aircraftDisplayOptions.OutlineColor,
				RoundEnds = true
			};
			context.DrawLines(pen, cachedBreadcrumbs.Points);
			// Draw the remainder from the last point to the next "spacing amount" away.
			List<EarthPosition> continuationPositions =
				new List<EarthPosition>(GetContinuationPositions(journeyLogger.DisplayLog.Snapshots, cachedBreadcrumbs.LastSnapshotIndex, cachedBreadcrumbs.SpacingNm, true));
			// Fewer than two positions means no later snapshot has moved far enough to add a
			// segment.
			if (continuationPositions.Count < 2)
			{
				return;
			}
			PointF[] remainder =
				MapDrawingUtilities.ProjectPositions(renderingEnvironment, projection, new PolylineGeometry(continuationPositions.ToArray())).ToArray();
			pen.RoundEnds = false;
			context.DrawLines(pen, remainder);
		}

		/// <summary>
		/// Lazily yields the position at lastSnapshotIndex when includeFirstPosition is true, then
		/// each later snapshot more than spacingNm from the last yielded position. Example: with
		/// 0.1 nm spacing and later snapshots 0.05, 0.12 and 0.2 nm along a straight track, only
		/// the 0.12 one is yielded, because 0.2 is just 0.08 beyond it.
		/// </summary>
		private static IEnumerable<EarthPosition> GetContinuationPositions(IList<NewFlightLogSnapshot> snapshots, int lastSnapshotIndex, double spacingNm, bool includeFirstPosition)
		{
			// Walk through the snapshots that overlap the last vertex until we run out or accumulate the desired amount
			// of spacing, just so we see the turd temporarily.
			EarthPosition lastPosition = snapshots[lastSnapshotIndex].Position;
			if (includeFirstPosition)
			{
				yield return lastPosition;
			}
			for (int i = lastSnapshotIndex + 1; i < snapshots.Count; i++)
			{
				if (GreatCircle.CalculateDistance(lastPosition, snapshots[i].Position) > spacingNm)
				{
					yield return snapshots[i].Position;
					lastPosition = snapshots[i].Position;
				}
			}
		}

		/// <summary>
		/// Draws a preview of the chosen trail style along a given pixel polyline, with no log or
		/// projection, using the same colours, line thickness and lozenge sizes as the live
		/// overlay; lozenge positions and angles come from PolygonUtilities.GetPointsOnLine with
		/// breadcrumbSpacingPixels.
		/// </summary>
		public static void DrawTrailExample(DrawingContext context, PointF[] line, AircraftDisplayOptions aircraftDisplayOptions)
		{
			if (aircraftDisplayOptions.TrailType == AircraftTrailType.Turds)
			{
				PelroZoSolidBrush brush = new PelroZoSolidBrush(aircraftDisplayOptions.TrailColor);
				PelroZoPen pen = new PelroZoPen(aircraftDisplayOptions.OutlineColor);
				PointF[] turdPolygon = new PointF[12];
				PolygonUtilities.GetPointsOnLine(line, breadcrumbSpacingPixels, breadcrumbSpacingPixels, point =>
				{
					ProduceLozengePolygon(turdPolygon, point.Location, point.AngleAtPoint, breadcrumbLengthPixels, breadcrumbWidthPixels);
					context.DrawPolygon(turdPolygon, brush, pen);
				});
			}
			else
			{
				PelroZoPen pen = new PelroZoPen(aircraftDisplayOptions.TrailColor, lineThickness)
				{
					OutlineColor = aircraftDisplayOptions.OutlineColor,
					RoundEnds = true
				};
				context.DrawLines(pen, line);
			}
		}

		/// <summary>
		/// Fills every vertex of polygon: for vertex i of N, theta = i/N*360, it steps
		/// blobLength*cos(theta) toward angle+180 and then blobWidth*sin(theta) toward angle-90. So
		/// blobLength is the half-length along the track and blobWidth the half-width across it;
		/// with 12 vertices, i=0 lies blobLength from origin opposite to angle, and i=3 lies
		/// blobWidth from origin toward angle-90.
		/// </summary>
		private static void ProduceLozengePolygon(PointF[] polygon, PointF origin, float angle, float blobLengthPixels, float blobWidthPixels)
		{
			for (int i = 0; i < polygon.Length; i++)
			{
				float lensTheta = (((float) i) / polygon.Length) * 360f;
				double semiMajor = blobLengthPixels * Math.Cos(lensTheta * Common.DegreesToRadians);
				double semiMinor = blobWidthPixels * Math.Sin(lensTheta * Common.DegreesToRadians);
				PointF offsetPoint = PolygonUtilities.GetCirclePoint(origin, semiMajor, angle + 180f);
				PointF lensPoint = PolygonUtilities.GetCirclePoint(offsetPoint, semiMinor, angle - 90);
				polygon[i] = lensPoint;
			}
		}

		/// <summary>
		/// End points use the angle of their single adjoining segment. An interior point adds half
		/// of BearingUtilities.GetDifference(previous, next) to the incoming angle instead of
		/// averaging the raw values, which for 350 and 10 would give 180.
		/// </summary>
		private float GetTrackAtPosition(PointF[] points, int index)
		{
			if (points.Length < 2)
			{
				return float.NaN;
			}
			if (index == 0)
			{
				return (float)PolygonUtilities.GetAngleBetween(points[0], points[1]);
			}
			if (index == points.Length - 1)
			{
				return (float)PolygonUtilities.GetAngleBetween(points[points.Length - 2], points[points.Length - 1]);
			}
			float previous = (float) PolygonUtilities.GetAngleBetween(points[index - 1], points[index]);
			float next = (float)PolygonUtilities.GetAngleBetween(points[index], points[index + 1]);
			double diff = BearingUtilities.GetDifference(previous, next);
			return previous + (float)diff / 2;
		}

		#endregion

		#region Private members

		private JourneyLogger journeyLogger;
		private BreadcrumbOptions options;
		private AircraftDisplayOptions aircraftDisplayOptions;
		
		/// <summary>
		/// Holds the projected points together with the snapshot index, spacing and projection they
		/// were built with; null means rebuild on the next Draw.
		/// </summary>
		private CachedBreadcrumbPoints cachedBreadcrumbs;

		#endregion

		#region Global constants

		/// <summary>
		/// These pixel sizes are converted from millimetres once, when the class initialises;
		/// FromSnapshots also uses breadcrumbSpacingPixels to thin the positions for the Turds
		/// style.
		/// </summary>
		public static float breadcrumbSpacingPixels = ScaledRendering.MMPrecise(5f);
		public static float breadcrumbLengthPixels = ScaledRendering.MMPrecise(1.5f);
		public static float breadcrumbWidthPixels = ScaledRendering.MMPrecise(0.75f);

		private static float lineThickness = ScaledRendering.MMPrecise(0.66f);

		#endregion
	}

	/// <summary>
	/// Holds one build's projected points and the inputs needed to extend or invalidate them; every
	/// property is set only by the private constructor.
	/// </summary>
	internal class CachedBreadcrumbPoints
	{
		private CachedBreadcrumbPoints(PointF[] points, int lastSnapshotIndex, double spacingNm, MercatorProjection projection)
		{
			Points = points;
			LastSnapshotIndex = lastSnapshotIndex;
			SpacingNm = spacingNm;
			Projection = projection;
		}

		public static CachedBreadcrumbPoints FromSnapshots(NewFlightLog flightLog, AircraftTrailType trailType, MercatorProjection projection, MapRenderingEnvironment renderingEnvironment)
		{
			if (flightLog.Snapshots.Count == 0)
			{
				return null;
			}
			// Margin equal to 5 mm of screen, converted to nautical miles through the projection's
			// rough scale, so marks just outside the view are kept. Example: at 20 pixels per nm,
			// with 5 mm as 30 pixels, the region grows by 1.5 nm.
			double clipSizeNM = (1 / projection.RoughPixelsPerNauticalMile) * ScaledRendering.MM(5f);
			SphereRegion clippingRegion = projection.ClippingRegion.InflateNauticalMiles(clipSizeNM);
			IReadOnlyList<EarthPosition> candidatePositions = flightLog.Positions;
			SphereRegion logRegion = new SphereRegion(candidatePositions);
			// Chop away the positional history that is no longer currently visible for efficiency.
			if (!clippingRegion.CrossesDateline && !logRegion.CrossesDateline)
			{
				// Clipping is skipped when either region crosses the dateline, and then every
				// logged position is kept.
				candidatePositions = GeometryUtilities.ClipPolyline(clippingRegion, candidatePositions.ToArray());
			}
			if (candidatePositions.Count < 2)
			{
				return null;
			}
			// A [ThreadStatic] field starts null on each thread, so each thread creates its own
			// list on first use and clears it before each build; ToArray copies the contents out
			// before returning.
			if (intermediatePositions == null)
			{
				intermediatePositions = new List<EarthPosition>();
			}
			intermediatePositions.Clear();
			// This is the line-drawing part. Calculate a series of evenly-spaced output geometry points along the position input series.
			EarthPosition lastMerc = candidatePositions[candidatePositions.Count - 1];
			// The walk starts from the newest position, so the thinned points run from newest to
			// oldest and the newest is always kept.
			intermediatePositions.Add(lastMerc);
			RectangleF clientBoundsPlatform = projection.GetClientBoundsInPlatformCoordinates();
			float modSpacing =  trailType == AircraftTrailType.Turds ? BreadcrumbOverlay.breadcrumbSpacingPixels : ScaledRendering.MM(0.33f);
			// Converts the pixel spacing to a ground distance by measuring from the client area's
			// top-left corner to a point modSpacing pixels to its right; that one value is used
			// for the whole view.
			double renderSpacing = GreatCircle.CalculateDistance(
				projection.LocalToWorldPlatform(new PointF(clientBoundsPlatform.X, clientBoundsPlatform.Y)),
				projection.LocalToWorldPlatform(new PointF(clientBoundsPlatform.X + modSpacing, clientBoundsPlatform.Y))
				);

			// Keeps each position more than renderSpacing from the last one kept; the first pass
			// compares the newest position with itself, and that zero distance never exceeds a
			// positive spacing.
			for (int i = candidatePositions.Count - 1; i >= 0; i--)
			{
				if (GreatCircle.CalculateDistance(lastMerc, candidatePositions[i]) > renderSpacing)
				{
					intermediatePositions.Add(candidatePositions[i]);
					lastMerc = candidatePositions[i];
				}
			}
			if (intermediatePositions.Count < 2)
			{
				return null;
			}

			// LastSnapshotIndex is the log's final snapshot rather than the last clipped one, so
			// continuation drawing starts from the newest logged position; the stored Clone is
			// what Draw tests against each frame's projection with AreProjectionsEqual.
			return new CachedBreadcrumbPoints(
					MapDrawingUtilities.ProjectPositions(renderingEnvironment, projection, intermediatePositions.ToArray(), logRegion.CrossesDateline).ToArray(),
					flightLog.Snapshots.Count - 1,
					renderSpacing,
					projection.Clone()
				);
		}

		/// <summary>
		/// The points on the line.
		/// </summary>
		public PointF[] Points { get; private set; }

		/// <summary>
		/// Index of the last snapshot that contributed to these points.
		/// </summary>
		public int LastSnapshotIndex { get; private set; }

		/// <summary>
		/// The spacing used to draw the intermediate points.
		/// </summary>
		public double SpacingNm { get; private set; }

		/// <summary>
		/// Projection used to generate the points.
		/// </summary>
		public MercatorProjection Projection { get; private set; }

		[ThreadStatic]
		private static List<EarthPosition> intermediatePositions;
	}
}
