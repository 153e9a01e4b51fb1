/*
 * Draws route graphics on a map through a DrawingContext: turning points, route segments with
 * direction arrows, alternate routes, a ring around a local-flight centre and an information
 * callout. CreateRouteSegmentOnMap projects a course into platform coordinates, clips it to the
 * view and wraps it in a RouteSegmentDrawing. The segment drawing methods then read that object's
 * buffered polygon, centreline and lazily measured length. Flags passed to each call adjust
 * colours: Hot blends toward the selection marker colour, DragInProgress fades the route and
 * Danger switches to red.
 */
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Planning
{
  internal static class RouteDrawing
  {
    /// <summary>
    /// With a waypoint, this draws the waypoint's own symbol between Save and Restore, with an
    /// optional landing halo and hover ring. Without a waypoint, it draws a plain ellipse that
    /// fills bounds.
    /// </summary>
    public static void DrawTurningPoint(DrawingContext context, RectangleF bounds, bool landing, Waypoint waypoint, PortableProjection projection, bool hot)
    {
      if (waypoint != null)
      {
        // The halo is a square 1.75 times the width, centred on bounds. For example, bounds 20
        // wide at (0,0) give a 35-wide square starting at (-7.5,-7.5).
        float hitBoxSize = bounds.Width * 1.75f;
        RectangleF hitBox = new RectangleF(bounds.X + bounds.Width / 2 - hitBoxSize / 2, bounds.Y + bounds.Height / 2 - hitBoxSize / 2, hitBoxSize, hitBoxSize);
        context.Save();
        if (landing)
        {
          context.DrawEllipse(hitBox, new SkyDemonSolidBrush(ColorUtility.FromArgb(128, 255, 117, 133)), new SkyDemonPen(SkyDemonColorTable.RouteTurningpointStrokeColor));
        }
        if (hot)
        {
          context.DrawEllipse(ScaledRendering.EnsureHitTestSize(bounds), new SkyDemonSolidBrush(ColorUtility.FromArgb(75, SystemColors.Highlight)), new SkyDemonPen(SystemColors.Highlight));
        }
        SpotEntityRendering.DrawWaypointSymbol(context, waypoint, bounds, projection.Rotation, ChartRenderer.Current);
        context.Restore();
      }
      else
      {
        // Landing points get a fixed fill colour instead of the table's turning-point fill.
        SkyDemonBrush fillBrush = new SkyDemonSolidBrush(landing ? Color.FromArgb(255, 117, 133) : SkyDemonColorTable.RouteTurningpointFillColor);
        SkyDemonPen strokePen = new SkyDemonPen(SkyDemonColorTable.RouteTurningpointStrokeColor);
        context.Graphics.DrawEllipse(bounds, fillBrush, strokePen);
        if (hot)
        {
          // For a hot point, a second ellipse with no pen is laid over the first, its fill blended
          // 20% toward the stroke colour.
          fillBrush = new SkyDemonSolidBrush(ColorUtility.InterpolateColors(SkyDemonColorTable.RouteTurningpointFillColor, SkyDemonColorTable.RouteTurningpointStrokeColor, 0.2f));
          context.DrawEllipse(bounds, fillBrush, null);
        }
      }
    }

    public static void DrawAlternateRoute(DrawingContext context, RouteSegmentDrawing segment, RouteSegmentDrawingFlags flags)
    {
      Color fillColor = SkyDemonColorTable.RouteAlternateColor;

      // Hot moves the colour 60% of the way toward the selection marker colour.
      if (flags.HasFlag(RouteSegmentDrawingFlags.Hot))
      {
        fillColor = ColorUtility.InterpolateColors(fillColor, SkyDemonColorTable.RouteSelectionMarkerColor, 0.6f);
      }

      SkyDemonPen pen = new SkyDemonPen(fillColor, segment.Thickness);
      pen.DashStyle = SkyDemonDashStyle.Dash;
      context.DrawLines(pen, segment.Line);
    }

    /// <summary>
    /// Fills a ring of thicknessPixels screen width just outside the circle of the given radius
    /// around centre.
    /// </summary>
    public static void DrawLocalFlightBoundary(DrawingContext context, PortableProjection projection, EarthPosition centre, double radius, float thicknessPixels, bool drawFaded)
    {
      projection.GetClientBoundsInPlatformCoordinates();
      // The pixel thickness is converted to the radius's distance unit so it can be added to
      // radius. For example, 6 px at 3 px per mile gives 2.
      float thicknessMiles = thicknessPixels / (float)projection.RoughPixelsPerNauticalMile;

      var positions = new System.Collections.Generic.List<EarthPosition>();

      EarthPosition[] boundaryOuter = new CircleGeometry(centre, radius + thicknessMiles).GetPointsUnfiltered();
      // Nothing is drawn if either circle produces no points.
      if (boundaryOuter == null)
      {
        return;
      }

      positions.AddRange(boundaryOuter);
      // This index marks where the inner circle starts. It is passed with 0 as the two ring start
      // offsets of the polygon.
      int firstHoleIndex = positions.Count;

      EarthPosition[] boundaryInner = new CircleGeometry(centre, radius).GetPointsUnfiltered();
      if (boundaryInner == null)
      {
        return;
      }

      // Reversing the inner circle gives it the opposite winding to the outer one, the usual way a
      // hole is marked.
      Array.Reverse(boundaryInner);
      positions.AddRange(boundaryInner);

      var ring = new HolyPolygonGeometry(positions.ToArray(), new int[] { 0, firstHoleIndex });

      var fillColor = SkyDemonColorTable.RouteFillColor;
      if (drawFaded)
      {
        // A faded ring keeps a quarter of its alpha, so alpha 200 becomes 50.
        fillColor = ColorUtility.FromArgb((int)(fillColor.A * 0.25f), fillColor);
      }

      SkyDemonBrush fillBrush = new SkyDemonSolidBrush(fillColor);
      // The edge is 0.2 mm wide after scaling, but never narrower than 1 pixel.
      float edgePenWidth = Math.Max(ScaledRendering.MM(0.2f), 1.0f);
      SkyDemonPen edgePen = new SkyDemonPen(SkyDemonColorTable.RouteEdgeColor, edgePenWidth);
      MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, ring, fillBrush, edgePen);
    }

    /// <summary>
    /// Draws a teardrop callout: a point at spikePoint curving out to a round bulb of bulbRadius at
    /// bulbOrigin, with a letter i centred in the bulb.
    /// </summary>
    public static void DrawInformationBox(DrawingContext context, PointF spikePoint, PointF bulbOrigin, float bulbRadius, float opacity)
    {
      float spikeAngle = PolygonUtilities.GetAngleBetween(spikePoint, bulbOrigin);
      // The spike curves meet the bulb 120 degrees either side of the spike direction.
      PointF bulbInner1 = PolygonUtilities.GetCirclePoint(bulbOrigin, bulbRadius, spikeAngle - 120);
      PointF bulbInner2 = PolygonUtilities.GetCirclePoint(bulbOrigin, bulbRadius, spikeAngle + 120);

      SkyDemonBrush fillBrush = new SkyDemonSolidBrush(ColorUtility.White);
      SkyDemonPen strokePen = new SkyDemonPen(ColorUtility.FromArgb(32, 91, 218));
      Color mediumStrokeColor = ColorUtility.FromArgb(44, 133, 243);

      // The Bezier control points sit at 0.75 and 1.2 times the bulb radius, 15 and 35 degrees off
      // the spike direction. Together they shape the flared neck.
      PointF spikeInner1 = PolygonUtilities.GetCirclePoint(spikePoint, bulbRadius * 0.75f, spikeAngle - 15);
      PointF spikeOuter1 = PolygonUtilities.GetCirclePoint(spikePoint, bulbRadius * 1.2f, spikeAngle - 35);

      PointF spikeInner2 = PolygonUtilities.GetCirclePoint(spikePoint, bulbRadius * 0.75f, spikeAngle + 15);
      PointF spikeOuter2 = PolygonUtilities.GetCirclePoint(spikePoint, bulbRadius * 1.2f, spikeAngle + 35);

      RectangleF bulbHitBox = new RectangleF(bulbOrigin.X - bulbRadius, bulbOrigin.Y - bulbRadius, bulbRadius * 2, bulbRadius * 2);

      // Opacity replaces the alpha of the fill, stroke and text colours. For example, 0.5 gives
      // alpha 127.
      if (opacity != 1.0f)
      {
        fillBrush = new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(opacity * 255.0f), ((SkyDemonSolidBrush)fillBrush).Color));
        strokePen = new SkyDemonPen(ColorUtility.FromArgb((int)(opacity * 255.0f), strokePen.Color), strokePen.Thickness);
        mediumStrokeColor = ColorUtility.FromArgb((int)(opacity * 255.0f), mediumStrokeColor);
      }

      using (GraphicsPath path = new GraphicsPath())
      {
        path.AddBezier(spikePoint, spikeInner1, spikeOuter1, bulbInner1);
        // The arc sweeps 240 degrees of the bulb between the two spike curves.
        path.AddArc(bulbHitBox, (spikeAngle - 90.0f) - 120.0f, 240.0f);
        path.AddBezier(bulbInner2, spikeOuter2, spikeInner2, spikePoint);
        path.CloseFigure();
        context.DrawPath(path, fillBrush, strokePen);
      }

      // The font is fitted to the bulb's full height.
      using (Font font = CreateSerifFontToFitHeight(context, "i", (int)bulbHitBox.Height))
      {
        context.DrawText("i", font, Rectangle.Round(bulbHitBox), TextHAlign.Center, TextVAlign.Middle, false, mediumStrokeColor, ColorUtility.Transparent);
      }
    }

    public static Font CreateSerifFontToFitHeight(DrawingContext context, string text, int height)
    {
      // Fits a bold italic Times New Roman font to the given height, measured on the letter i.
      return IndependentText.CreateFontToFitHeight(context, "Times New Roman", FontStyle.Bold | FontStyle.Italic, (float)height, "i");
    }

    /// <summary>
    /// Draws the whole route as a thick polyline instead of a polygon.
    /// </summary>
    public static void DrawRouteEntirety(DrawingContext context, RouteSegmentDrawing segment, RouteSegmentDrawingFlags flags)
    {
      float edgePenWidth = Math.Max(ScaledRendering.MM(0.2f), 1.0f);

      // During a drag, a single translucent pass is drawn.
      bool dragInProgress = (flags & RouteSegmentDrawingFlags.DragInProgress) == RouteSegmentDrawingFlags.DragInProgress;
      if (dragInProgress)
      {
        var edgePen = context.ConfigureSharedPen(ColorUtility.FromArgb(64, SkyDemonColorTable.RouteFillColor), segment.Thickness);
        edgePen.RoundJoins = true;
        context.DrawLines(edgePen, segment.Line);
      }
      else
      {
        // Otherwise, an edge-coloured stroke wider by one edge width on each side is drawn first.
        // The fill stroke is then drawn over it, leaving a thin outline.
        var edgePen = context.ConfigureSharedPen(SkyDemonColorTable.RouteEdgeColor, segment.Thickness + edgePenWidth * 2.0f);
        edgePen.RoundJoins = true;
        context.DrawLines(edgePen, segment.Line);
        // Alpha is forced to 255 so the edge stroke underneath does not show through.
        edgePen = context.ConfigureSharedPen(System.Drawing.Color.FromArgb(255, SkyDemonColorTable.RouteFillColor), segment.Thickness);
        edgePen.RoundJoins = true;
        context.DrawLines(edgePen, segment.Line);
      }

      // Arrows are drawn only on segments longer than 10 mm, spaced 15 mm apart.
      if (segment.Length > ScaledRendering.MM(10.0f))
      {
        DrawDirectionMarkers(context, segment, 15.0f, 1.3f);
      }
    }

    public static void DrawRouteSegment(DrawingContext context, RouteSegmentDrawing segment, RouteSegmentDrawingFlags flags, bool directionMarkers)
    {
      Color fillColor = SkyDemonColorTable.RouteFillColor;
      Color edgeColor = SkyDemonColorTable.RouteEdgeColor;
      float edgePenWidth = Math.Max(ScaledRendering.MM(0.2f), 1.0f);

      // Flags apply in order: Danger sets red, Hot then blends whatever colour is current, and
      // DragInProgress finally cuts its alpha to a quarter. A hot danger segment therefore blends
      // from red.
      if (flags.HasFlag(RouteSegmentDrawingFlags.Danger))
      {
        fillColor = Color.FromArgb(230, 255, 40, 55);
        edgeColor = SkyDemonColorTable.RouteEdgeDangerColor;
      }

      if (flags.HasFlag(RouteSegmentDrawingFlags.Hot))
      {
        fillColor = ColorUtility.InterpolateColors(fillColor, SkyDemonColorTable.RouteSelectionMarkerColor, 0.6f);
      }

      if (flags.HasFlag(RouteSegmentDrawingFlags.DragInProgress))
      {
        fillColor = ColorUtility.FromArgb((int)(fillColor.A * 0.25f), fillColor);
      }

      // SkipPolygon suppresses both the polygon and the arrows below it.
      if (!flags.HasFlag(RouteSegmentDrawingFlags.SkipPolygon))
      {
        context.DrawPolygon(segment.Polygon, new SkyDemonSolidBrush(fillColor), new SkyDemonPen(edgeColor, edgePenWidth));
      }

      if (flags.HasFlag(RouteSegmentDrawingFlags.CurrentlyNavigating))
      {
        // While navigating, a centreline at 30% of the segment thickness marks the active leg.
        SkyDemonPen pen = new SkyDemonPen(SkyDemonColorTable.RouteSelectionMarkerColor, segment.Thickness * 0.3f);
        context.DrawLines(pen, segment.Line);
      }

      if (directionMarkers && segment.Length > ScaledRendering.MM(10.0f) && !flags.HasFlag(RouteSegmentDrawingFlags.SkipPolygon))
      {
        DrawDirectionMarkers(context, segment, 50.0f, 1.3f);
      }
    }

    private unsafe static void DrawDirectionMarkers(DrawingContext context, RouteSegmentDrawing segment, float arrowSpacingMM, float radiusMultiplier)
    {
      var arrowSpacing = ScaledRendering.MM(arrowSpacingMM);
      // The leftover length is split so that half of it comes before the first arrow. For example,
      // length 100 with spacing 30 gives ceil(77.5/30)=3 arrows and an offset of 40, so arrows
      // start at 20. A short segment still gets 1 arrow, placed at half its length.
      var directionMarkerCount = Math.Max((int)Math.Ceiling((segment.Length - arrowSpacing * 0.75f) / arrowSpacing), 1);
      float directionMarkerOffset = segment.Length - (directionMarkerCount - 1) * arrowSpacing;

      SkyDemonPen arrowPen = new SkyDemonPen(SkyDemonColorTable.RouteDirectionMarkerColor, segment.Thickness * 0.25f);

      PolygonUtilities.GetPointsOnLine(segment.Line, arrowSpacing, directionMarkerOffset / 2.0f, (PolygonUtilities.LinePoint point) =>
      {
        // The three chevron points live on the stack, so no array is allocated for each arrow.
        var points = stackalloc PointF[3];

        // The chevron arms run back at ±135 degrees from the line direction, each thickness times
        // radiusMultiplier long, with the vertex on the line.
        points[0] = PolygonUtilities.GetCirclePoint(point.Location, segment.Thickness * radiusMultiplier, point.AngleAtPoint - 135);
        points[1] = point.Location;
        points[2] = PolygonUtilities.GetCirclePoint(point.Location, segment.Thickness * radiusMultiplier, point.AngleAtPoint + 135);

        Span<PointF> span = new Span<PointF>(points, 3);

        context.DrawLines(arrowPen, span);
      });
    }

    public static float GetRouteThickness(float halfMileThickness)
    {
      float min = ScaledRendering.MM(1.75f);
      float max = ScaledRendering.MM(2.25f);
      // Takes 80% of the half-mile thickness, clamped between 1.75 and 2.25 mm. For example, 2.5
      // mm gives 2.0 mm, and 5 mm gives 2.25 mm.
      return Math.Min(Math.Max(halfMileThickness * 0.8f, min), max);
    }

    public static RouteSegmentDrawing CreateRouteSegmentOnMap(CourseBase course, PortableProjection transform, float thickness)
    {
      const double resampleDistanceMiles = 0.1;

      // Longitudes alone are compared, with latitude set to 0. Whichever end of the course is
      // nearer the map centre becomes the anchor, so the whole course projects on that end's side
      // of the dateline.
      double distanceToStart = GreatCircle.CalculateDistance(new EarthPosition(course.Start.LongitudeInDegrees, 0.0), new EarthPosition(transform.CentrePoint.LongitudeInDegrees, 0.0));
      double distanceToEnd = GreatCircle.CalculateDistance(new EarthPosition(course.Finish.LongitudeInDegrees, 0.0), new EarthPosition(transform.CentrePoint.LongitudeInDegrees, 0.0));
      EarthPosition dateLineAnchor = distanceToStart < distanceToEnd ? course.Start : course.Finish;

      // The course is sampled every 0.1 miles so curved great-circle paths stay smooth on screen.
      EarthPosition[] positions = course.GetPositions(resampleDistanceMiles);
      PointF[] positionsOnMap = new PointF[positions.Length];

      transform.EnterCoordinateGroup(dateLineAnchor, course.ClippingRegion.CrossesDateline);
      for (int i = 0; i < positions.Length; ++i)
      {
        positionsOnMap[i] = transform.WorldToLocalPlatform(positions[i]);
      }
      transform.LeaveCoordinateGroup();

      RectangleF clientBounds = transform.GetClientBoundsInPlatformCoordinates();
      // The clip rectangle is enlarged by twice the thickness so the buffered ends of a clipped
      // line stay outside the visible area.
      clientBounds.Inflate(thickness * 2.0f, thickness * 2.0f);
      positionsOnMap = PolygonUtilities.ClipPolylineToRectangle(positionsOnMap, clientBounds);

      // This returns null when fewer than two points survive clipping, for example when the course
      // is entirely off screen. Callers must handle null.
      if (positionsOnMap.Length < 2)
      {
        return null;
      }

      return RouteSegmentDrawing.FromLine(positionsOnMap, thickness, false);
    }
  }

  /// <summary>
  /// Holds a segment's screen centreline, its thickness and the outline polygon buffered from them.
  /// Instances come only from FromLine.
  /// </summary>
  internal class RouteSegmentDrawing
  {
    /// <summary>
    /// A cached length, where 0 means not yet measured.
    /// </summary>
    float length;

    private RouteSegmentDrawing()
    {
    }

    public static RouteSegmentDrawing FromLine(PointF[] line, float thickness, bool snapPixels)
    {
      RouteSegmentDrawing result = new RouteSegmentDrawing() { Line = line, Thickness = thickness };
      result.Polygon = PolygonUtilities.BufferPolylineNaive(line, thickness);

      // When snapping, polygon points whose Y is within 0.1 of a neighbour's Y are rounded to
      // whole pixels so near-horizontal edges render crisply. For example, 10.4 and 10.45 both
      // become 10.
      if (snapPixels)
      {
        const float ScanlineSnapFactor = 1.0f;
        for (int i = 0; i < result.Polygon.Length; ++i)
        {
          bool pointAhead = (i > 0) && Math.Abs(result.Polygon[i - 1].Y - result.Polygon[i].Y) < 0.1;
          bool pointBehind = (i < result.Polygon.Length - 1) && Math.Abs(result.Polygon[i + 1].Y - result.Polygon[i].Y) < 0.1;
          if (pointAhead || pointBehind)
          {
            result.Polygon[i].Y = (float)Math.Round(result.Polygon[i].Y * ScanlineSnapFactor) / ScanlineSnapFactor;
          }
        }
      }

      return result;
    }

    public float Length
    {
      get
      {
        // A line that really measures 0 is remeasured on every read.
        if (length == 0)
        {
          length = PolygonUtilities.MeasureLine(Line);
        }
        return length;
      }
    }

    public PointF[] Polygon { get; set; }
    public PointF[] Line { get; set; }
    public float Thickness { get; set; }
  }
}
