using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Renderer for routes made up of sections.
    /// </summary>
    internal static partial class RouteRendering2
    {
        private static int vorCompassRoseSize;
        private static float magneticDeclination;
        private static Size magTrackTextSize;
        private static Dictionary<EarthPosition, Waypoint> waypointPositionLookup = new Dictionary<EarthPosition, Waypoint>();

        internal static void NotifyChartsChanged()
        {
            lock (waypointPositionLookup)
            {
                // The cached position-to-waypoint matches become stale when the charts change, so
                // they are all dropped.
                waypointPositionLookup.Clear();
            }
        }

        /// <summary>
        /// Perform initialization before performing rendering.
        /// </summary>
        public static void PrepareForRenderSession(BeforeRenderEventArgs e, DataManager dataManager)
        {
            vorCompassRoseSize = RadioAidRendering.CalculateVorCompassRoseSize(e.Projection);
            MagneticDeclinationWarning warning;
            // The declination is worked out once per session at the projection centre at sea
            // level. Every track drawn in this session uses that one value.
            magneticDeclination = dataManager.MagneticDeclination.CalculateDeclination(
                DateTime.UtcNow, (float) e.Projection.CentrePoint.LatitudeInDegrees, (float) e.Projection.CentrePoint.LongitudeInDegrees, 0, out warning);

            using(Font front = FontSizing.CreateReadingFont(e.BaseFontSize))
                magTrackTextSize = IndependentText.MeasureTextSingleLine(e.Context, "999", front);
            // Adds 1 mm of slack to the width of "999" so that track text has clearance from the
            // line gaps cut around it.
            magTrackTextSize.Width += (int) ScaledRendering.MM(1);
        }

        /// <summary>
        /// Gets the label to be displayed for a specified airway section.
        /// </summary>
        private static string GetAirwaySectionLabel(AirwaySection airwaySection)
        {
            if (airwaySection.Type == AirwayType.HoldingPattern)
            {
                // A holding pattern with a zero minimum level gets no label, because the method
                // falls through to return null.
                if (airwaySection.MinimumLevel.Value != 0)
                    return FormattingOptions.Default.FormatVerticalDistance(airwaySection.MinimumLevel.GetAltitude((int) VerticalPosition.UnitOfHeight.Altitude), false) + "+";
            }
            else if (airwaySection.Type == AirwayType.UserAirway || airwaySection.Type == AirwayType.ATSAirway || airwaySection.Type == AirwayType.Plog)
                return airwaySection.Parent.Identifier;
            else if (airwaySection.Type == AirwayType.User)
                return airwaySection.Parent.Identifier;
            return null;
        }

        /// <summary>
        /// Renders a section of an airway.
        /// </summary>
        /// <remarks>
        ///     <para>When rendering airways, the "airway section" is a basic unit of
        ///     rendering.  Note that a single airway uses just one route section to
        ///     represent the between its start and end position, regardless of the number
        ///     of waypoints represented on the map.</para>
        /// </remarks>
        public static void RenderRouteSection(RenderEntityEventArgs e, AirwaySection airwaySection,
                    DataManager dataManager, List<LinearSegment> skipSegments, float waypointScale,
                    int maximumDrawnFlightLevel, ChartRenderer chartRenderer)
        {
            PointF[] screenPoints = MapDrawingUtilities.ProjectPositions(e.RenderingEnvironment, e.Projection, airwaySection.Geometry).ToArray();

            float thinPenSize, thickPenSize;
            ChartRenderer.GetAirspacePenSizes((float) e.Projection.RoughPixelsPerNauticalMile, (float) e.Projection.Scale, out thinPenSize, out thickPenSize);
            SkyDemonPen routePen = chartRenderer.CreateAirwayPen(airwaySection, thinPenSize);
            if (routePen == null)
                return;         // Was filtered out.

            SkyDemonLabelStyle labelStyle = chartRenderer.GetEntityLabelStyle(airwaySection, e.Projection.Scale, e.Printing);

            if (airwaySection.Type == AirwayType.HoldingPattern)
            {
                // Render the holding pattern.
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, airwaySection.Geometry, null, routePen);

                // Label both ends.
                if (!labelStyle.IsEmpty)
                {
                    string labelText = GetAirwaySectionLabel(airwaySection);
                    // Each label is anchored to a zero-size box at the end point, inflated by half
                    // the pen thickness so the label clears the line. Note that labelText may be
                    // null here.
                    Rectangle boundingRectangle = Rectangle.Inflate(
                        new Rectangle(Point.Round(screenPoints[0]), new Size()), (int) routePen.Thickness / 2, (int) routePen.Thickness / 2);
                    e.LabelContext.AddLabel(new MapRequestedLabel(labelText, labelStyle, MapLabelAlignmentStrategy.CreatePoint(boundingRectangle)));

                    boundingRectangle = Rectangle.Inflate(
                        new Rectangle(Point.Round(screenPoints[screenPoints.Length - 1]), new Size()), (int) routePen.Thickness / 2, (int) routePen.Thickness / 2);
                    e.LabelContext.AddLabel(new MapRequestedLabel(labelText, labelStyle, MapLabelAlignmentStrategy.CreatePoint(boundingRectangle)));
                }
            }
            else if (airwaySection.Type == AirwayType.UserAirway || airwaySection.Type == AirwayType.ATSAirway || airwaySection.Type == AirwayType.Plog ||
                airwaySection.Type == AirwayType.LowLevelAirway)
            {
                // Render the route.
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, airwaySection.Geometry, null, routePen);
                // screenPoints needs at least two points here. The second point from each end
                // gives the direction of the end marker.
                DrawRouteSegmentEndMarker(e.Context, e.Projection, screenPoints[0], screenPoints[1], routePen);
                DrawRouteSegmentEndMarker(e.Context, e.Projection, screenPoints[screenPoints.Length - 1], screenPoints[screenPoints.Length - 2], routePen);

                if (!labelStyle.IsEmpty)
                {
                    string routeIdentifier = GetAirwaySectionLabel(airwaySection);

                    string levelLabel;
                    if (airwaySection.Type == AirwayType.HoldingPattern)
                        levelLabel = null;
                    else if (airwaySection.MinimumLevel.Value > 0)
                        levelLabel = AirspaceEntity.FormatFriendlyVerticalGeometry(airwaySection.CreateVerticalGeometry());
                    else if (airwaySection.MaximumLevel.Value > 0 && airwaySection.MaximumLevel != VerticalPosition.Unlimited)
                        levelLabel = FormattingOptions.Default.FormatLevel(airwaySection.MaximumLevel, false, false);
                    else
                        levelLabel = null;

                    // Level restrictions are only shown at scales of 1:500000 or finer. A null
                    // level label also yields no restriction label.
                    MapRequestedLabel restrictionLabel = (levelLabel != null && e.Projection.Scale <= 500000 ?
                        new MapRequestedLabel(levelLabel, 
                            new SkyDemonLabelStyle(routePen.Color, 0, 1), MapLabelAlignmentStrategy.CreatePolyline(screenPoints, null)) :
                        null);

                    if (string.IsNullOrEmpty(routeIdentifier) && restrictionLabel != null)
                    {
                        // We have a restriction but no identifier.  In this situation, promote the restriction as the
                        // identifier.
                        routeIdentifier = restrictionLabel.Text;
                        restrictionLabel = null;

                        labelStyle.ForeColor = labelStyle.BackColor;
                        // The label colours are inverted when a level is promoted to the
                        // identifier. The new background is white when the HSV value is below 160,
                        // otherwise black, so the text stays readable.
                        labelStyle.BackColor = (ColorUtility.ColorToHsv(labelStyle.ForeColor).Value < 160 ? ColorUtility.White : ColorUtility.Black);
                    }

                    if (routeIdentifier != null)
                        e.LabelContext.AddLabel(new MapRequestedLabel(routeIdentifier,
                            labelStyle, MapLabelAlignmentStrategy.CreatePolyline(screenPoints, restrictionLabel)));
                }
            }
            else        // air routes
            {
                float magneticDeclinationLabelDistance = ScaledRendering.MM(25);
                PointF lastMagneticDeclinationPoint = new PointF(-9999, -9999);
                double lastHDG = double.NaN;

                for (int i = 0; i < screenPoints.Length - 1; i++)
                {
                    LinearSegment lineSegment = new LinearSegment(
                        airwaySection.Geometry.Points[i], airwaySection.Geometry.Points[i + 1]);

                    // Segments already drawn as part of an earlier merged overlap are skipped
                    // here. Skipping them avoids drawing and labelling the same stretch twice.
                    if (skipSegments != null && skipSegments.Contains(lineSegment))
                        continue;

                    string routeIdentifier = airwaySection.Parent.Identifier;
                    VerticalPosition minimumHeight = airwaySection.MinimumLevel;
                    VerticalPosition maximumHeight = airwaySection.MaximumLevel;
                    AirwayDirection direction = airwaySection.Direction;
                    double HDG = GreatCircle.CalculateHeading(lineSegment.Position1, lineSegment.Position2);

                    Waypoint startWaypoint = ResolveRouteWaypoint(dataManager.WaypointManager, lineSegment.Position1);
                    Waypoint endWaypoint = ResolveRouteWaypoint(dataManager.WaypointManager, lineSegment.Position2);

                    lastHDG = HDG;

                    bool isSegmentStart = false, isSegmentFinish = false;

                    // Work out if this line segment goes to or from a waypoint
                    isSegmentStart = startWaypoint is RadioAid;

                    if (i == 0)
                    {
                        // It's the first so check if we're not connecting to another section and hence it's the start of the route.
                        AirwaySection previousSection = airwaySection.GetPreviousSection();
                        // A first segment counts as a route start when no section comes before it
                        // or when the track bends by 1 degree or more. A NaN track also counts as
                        // a bend.
                        if (previousSection == null || AreTracksDifferent(HDG, previousSection.FinishingTrack))
                            isSegmentStart = true;
                    }

                    isSegmentFinish = endWaypoint is RadioAid;

                    if (i == screenPoints.Length - 2)
                    {
                        // It's the last so check if we're not connecting to another section and hence it's the finish of the route
                        AirwaySection nextSection = airwaySection.GetNextSection();
                        // The same test is applied at the finish, against the starting track of
                        // the next section.
                        if (nextSection == null || AreTracksDifferent(HDG, nextSection.StartingTrack))
                            isSegmentFinish = true;
                    }

                    SkyDemonPen pen = routePen;

                    // Find the coincident parts to the current segment.
                    List<CoincidentSectionPart> coincidentSections = FindCoincidentSectionParts(e.RenderList, e.EntityIndex + 1, lineSegment.Position1, lineSegment.Position2);
                    if (coincidentSections != null)
                        MergeCoincidentSegments(airwaySection, lineSegment, ref routeIdentifier, ref minimumHeight, ref maximumHeight, ref direction, ref pen, coincidentSections, skipSegments);

                    // The backward track is the forward track minus the declination minus 180. It
                    // can come out negative or above 360, and FormatAngle is relied on to present
                    // it.
                    RenderAirTrafficRouteSegment(e, pen, screenPoints[i], screenPoints[i + 1], startWaypoint, endWaypoint,
                        isSegmentStart ? HDG - magneticDeclination : double.NaN, isSegmentFinish ? HDG - magneticDeclination - 180 : double.NaN,
                        i == 0, i == screenPoints.Length - 2, waypointScale);

                    if (!labelStyle.IsEmpty)
                    {
                        var labelPoint = new PointF((screenPoints[i].X + screenPoints[i + 1].X) / 2, (screenPoints[i].Y + screenPoints[i + 1].Y) / 2);
                        // Labels are spaced at least 25 mm apart along the route. The start value
                        // of -9999,-9999 makes the first segment always get a label.
                        if (PolygonUtilities.CalculateDistance(lastMagneticDeclinationPoint, labelPoint) >= magneticDeclinationLabelDistance)
                        {
                            // The flight level passed in is never below 195, so limits are
                            // formatted against at least that level even when the drawn maximum is
                            // lower.
                            string limitsText = AirspaceEntity.FormatFriendlyVerticalGeometry(new VerticalGeometry(minimumHeight, maximumHeight), Math.Max(maximumDrawnFlightLevel, 195));

                            LabelIndividualSegment(e, direction, labelStyle,
                                routeIdentifier, routePen.Color, limitsText,
                                labelPoint, PolygonUtilities.GetAngleBetween(screenPoints[i], screenPoints[i + 1]), routePen);
                            lastMagneticDeclinationPoint = labelPoint;
                        }
                    }
                }
            }

            // Add the hit testing geometry.
            e.AddResult(EntityRenderResult.CreateHitTestPolylineGeometry(e.Entity, airwaySection.Geometry));
        }

        /// <summary>
        /// Draws a terminating line to demarcate the end of a route section.
        /// </summary>
        private static void DrawRouteSegmentEndMarker(DrawingContext context, PortableProjection projection, PointF endPoint, PointF nextPoint, SkyDemonPen routePen)
        {
            float angle = PolygonUtilities.GetAngleBetween(endPoint, nextPoint);
            // The end marker is four pen widths long on each side of the line, capped at a third
            // of a nautical mile in pixels.
            double lineSegmentLength = Math.Min(routePen.Thickness * 4, projection.RoughPixelsPerNauticalMile * 0.33f);
            PointF p1 = PolygonUtilities.GetCirclePoint(endPoint, lineSegmentLength, angle - 90);
            // p2 mirrors p1 through the end point, so the marker is centred across the line.
            PointF p2 = new PointF(endPoint.X + (endPoint.X - p1.X), endPoint.Y + (endPoint.Y - p1.Y));
            float penSize = Math.Max(ScaledRendering.ThinPenSize, routePen.Thickness / 2);
            SkyDemonPen routeEndPen = new SkyDemonPen(routePen.Color, penSize);
            context.DrawLine(routeEndPen, p1, p2);
        }

        /// <summary>
        /// Implements hit testing for a route section.
        /// </summary>
        private static bool HitTestRoute(PointF point, object hitTestData, PortableProjection projection, out double area)
        {
            PointF[] points = (PointF[]) hitTestData;
            area = 0;
            // A point hits the route when it lies within half the hit-test size of the polyline.
            // The reported area is always zero.
            return PolygonUtilities.DistanceToPolyline(point, points) <= ScaledRendering.HitTestSize / 2;
        }

        /// <summary>
        /// Searches the remaining portion of the render list for other sections that are coincident (in the same or the reverse direction) with the current section.
        /// </summary>
        private static List<CoincidentSectionPart> FindCoincidentSectionParts(List<Entity> renderList, int startIndex, EarthPosition startPosition, EarthPosition finishPosition)
        {
            // Serves as a quick bounding test so that sections far from this segment are not
            // scanned point by point.
            SphereRegion linearRegion = new SphereRegion(new EarthPosition[] { startPosition, finishPosition });

            List<CoincidentSectionPart> result = null;

            for (int i = startIndex; i < renderList.Count; i++)
            {
                AirwaySection section = renderList[i] as AirwaySection;
                if (section == null)
                    continue;
                PolylineGeometry geometry = section.Geometry;

                // Check if the two are disjoint, and just skip it if so.
                if (!linearRegion.IntersectsWith(geometry.ClippingRegion))
                    continue;

                for (int j = 0; j < geometry.Points.Length - 1; j++)
                {
                    // Matches either direction of travel. Only segments whose end points are
                    // exactly equal count as coincident.
                    if ((geometry.Points[j] == startPosition && geometry.Points[j + 1] == finishPosition) ||
                        (geometry.Points[j + 1] == startPosition && geometry.Points[j] == finishPosition))
                    {
                        if (result == null)
                            result = new List<CoincidentSectionPart>();
                        result.Add(new CoincidentSectionPart(section, 
                            new LinearSegment(geometry.Points[j], geometry.Points[j + 1])));
                    }
                }
            }


            // Returns null, not an empty list, when nothing overlaps.
            return result;
        }

        /// <summary>
        /// Resolves the waypoint represented at a specified position.
        /// </summary>
        private static Waypoint ResolveRouteWaypoint(WaypointManager waypointManager, EarthPosition position)
        {
            Waypoint waypoint;
            // The lock keeps lookups and inserts atomic, because the cache is shared across all
            // rendering calls.
            lock (waypointPositionLookup)
            {
                if (waypointPositionLookup.TryGetValue(position, out waypoint))
                    return waypoint;

                // A route position matches a radio aid or visual reporting point within 0.1 of the
                // position. The result is cached even when it is null, so misses are not searched
                // again until the charts change.
                waypoint = waypointManager.FindNearest(GetRouteWaypoints(waypointManager), position, 0.1);
                waypointPositionLookup[position] = waypoint;
            }
            return waypoint;
        }

        /// <summary>
        /// Helper for features loaded from multiple sources where some of the sections should be skipped.
        /// </summary>
        private class CoincidentSectionPart
        {
            public AirwaySection Section;
            public LinearSegment Part;

            public CoincidentSectionPart(AirwaySection section, LinearSegment part)
            {
                Section = section;
                Part = part;
            }
        }

        /// <summary>
        /// Gets an enumerable of various waypoints against which route targets may be matched.
        /// </summary>
        private static IEnumerable<Waypoint> GetRouteWaypoints(WaypointManager waypointManager)
        {
            foreach (var waypoint in waypointManager.RadioAidManager)
                yield return waypoint;
            foreach (var waypoint in waypointManager.VisualReportingPointManager)
                yield return waypoint;
        }

        /// <summary>
        /// Determines if two tracks are different.
        /// </summary>
        private static bool AreTracksDifferent(double track1, double track2)
        {
            // A missing track is treated as different, so a section next to an unknown track is
            // marked as a route start or finish.
            if (double.IsNaN(track1) || double.IsNaN(track2))
                return true;

            // Lie and say that it's ok if they differ by just a smidge because of rounding issues.
            return Math.Abs(track1 - track2) >= 1;
        }

        /// <summary>
        /// Renders a line segment of an air route.
        /// </summary>
        /// <param name="e">Details for rendering the segment.</param>
        /// <param name="pen">The pen to render the segment with.</param>
        /// <param name="p1">Starting point of the segment.</param>
        /// <param name="p2">Finishing point of the segment.</param>
        /// <param name="w1">Waypoint at the start of the segment, if any.</param>
        /// <param name="w2">Waypoint at the end of the segment, if any.</param>
        /// <param name="forwardTrack">The track in the forwards direction.</param>
        /// <param name="backwardTrack">The track in the backwards direction.</param>
        /// <param name="isSegmentStart">True if this is the start of an individual
        /// segment between waypoints (i.e. an airway), false if it's a constituent
        /// line that represents one hop along the airway.</param>
        /// <param name="isSegmentFinish">True if this is the finish of an individual
        /// segment between waypoints (i.e. an airway), false if it's a constituent
        /// line that represents one hop along the airway.</param>
        /// <param name="waypointScale">Scale applied to the size of waypoints.</param>
        /// <remarks><para>Waypoints, if any, should not be rendered here - instead they
        /// should be rendered as part of the area rendering process and should then be
        /// included on drag handles so that they can be repositioned separately from
        /// the air route itself.</para></remarks>
        private static void RenderAirTrafficRouteSegment(RenderEntityEventArgs e, SkyDemonPen pen, PointF p1, PointF p2,
                    Waypoint w1, Waypoint w2, double forwardTrack, double backwardTrack, bool isSegmentStart, bool isSegmentFinish,
                    float waypointScale)
        {
            float angle = PolygonUtilities.GetAngleBetween(p1, p2);
            float lineLength = PolygonUtilities.CalculateDistance(p1, p2);

            // Shorten the ends of the line to make space for waypoints.
            SkyDemonPen thinPen = new SkyDemonPen(pen.Color, 1);
            float fromWaypointExtra = 0, toWaypointExtra = 0;

            // The tick half-length is a quarter of a nautical mile in pixels, capped at 1 mm.
            float tickSize = Math.Min((float) e.Projection.RoughPixelsPerNauticalMile / 4, ScaledRendering.MM(1));

            if (w1 != null)
            {
                fromWaypointExtra = RouteRendering2.GetWaypointSize(w1, e.Projection.Scale, waypointScale) / 2 + ScaledRendering.MM(1.5);
                // The gap is only cut when the line is longer than twice the gap. Otherwise the
                // gap is reset to zero, so the VOR label offset and the text-room test below use
                // the uncut length.
                if (lineLength > fromWaypointExtra * 2)
                {
                    p1 = PolygonUtilities.GetCirclePoint(p1, fromWaypointExtra, angle);
                    e.Context.DrawLine(thinPen,
                        PolygonUtilities.GetCirclePoint(p1, tickSize, angle - 90), PolygonUtilities.GetCirclePoint(p1, tickSize, angle + 90));
                    lineLength -= fromWaypointExtra;
                }
                else fromWaypointExtra = 0;
            }
            else if(isSegmentStart)
                e.Context.DrawLine(thinPen,
                    PolygonUtilities.GetCirclePoint(p1, tickSize, angle - 90), PolygonUtilities.GetCirclePoint(p1, tickSize, angle + 90));

            if (w2 != null)
            {
                toWaypointExtra = RouteRendering2.GetWaypointSize(w2, e.Projection.Scale, waypointScale) / 2 + ScaledRendering.MM(1.5);
                if (lineLength > toWaypointExtra * 2)
                {
                    p2 = PolygonUtilities.GetCirclePoint(p2, toWaypointExtra, angle - 180);
                    e.Context.DrawLine(thinPen,
                        PolygonUtilities.GetCirclePoint(p2, tickSize, angle - 90), PolygonUtilities.GetCirclePoint(p2, tickSize, angle + 90));
                    lineLength -= toWaypointExtra;
                }
                else toWaypointExtra = 0;
            }
            else if (isSegmentFinish)
                e.Context.DrawLine(thinPen,
                    PolygonUtilities.GetCirclePoint(p2, tickSize, angle - 90), PolygonUtilities.GetCirclePoint(p2, tickSize, angle + 90));

            // If the line is too short relative to the text, just render the directed
            // line.
            if (lineLength < magTrackTextSize.Width * 4)
            {
                // Below four widths of "999" there is no room for both track labels beside the
                // waypoint gaps. Clearing both tracks makes the next test draw a plain line.
                forwardTrack = double.NaN;
                backwardTrack = double.NaN;
            }

            if (double.IsNaN(forwardTrack) && double.IsNaN(backwardTrack))
            {
                e.Context.DrawLine(pen, p1, p2);
                return;
            }

            // Calculate the interval angle.
            float offsetAngle = (float) BearingUtilities.Normalize(angle);
            // Folds the line's screen angle into 0..180 and then turns it 90 degrees back. For
            // example, 250 becomes 70 and then -20, so the track text stays upright whether the
            // segment runs left or right.
            if (offsetAngle > 180)
                offsetAngle -= 180;
            offsetAngle -= 90;

            // Render the line with applicable middle markings
            PointF middle = new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);

            if (double.IsNaN(forwardTrack))
                e.Context.DrawLine(pen, p1, middle);
            else
            {
                float forwardLabelPosition = Math.Min(lineLength * 0.1f, ScaledRendering.MM(8));
                if (w1 is RadioAid && ((RadioAid) w1).IsVor)
                    forwardLabelPosition = Math.Max(forwardLabelPosition, vorCompassRoseSize / 2 - fromWaypointExtra);

                PointF labelStart = PolygonUtilities.GetCirclePoint(p1, forwardLabelPosition, angle);
                PointF labelEnd = PolygonUtilities.GetCirclePoint(p1, forwardLabelPosition + magTrackTextSize.Width, angle);

                e.Context.DrawLine(pen, p1, labelStart);
                e.Context.DrawLine(pen, labelEnd, middle);
                PointF labelMiddle = new PointF((labelStart.X + labelEnd.X) / 2, (labelStart.Y + labelEnd.Y) / 2);
                IndependentText.DrawRotatedLabel(e.Context, e.Fonts.SmallFont, FormattingOptions.Default.FormatAngle(forwardTrack, false),
                    labelMiddle, offsetAngle, TextVAlign.Middle, pen.Color);
            }

            if (double.IsNaN(backwardTrack))
                e.Context.DrawLine(pen, middle, p2);
            else
            {
                float backwardLabelPosition = Math.Min(lineLength * 0.1f, ScaledRendering.MM(8));

                if (w2 is RadioAid && ((RadioAid) w2).IsVor)
                    backwardLabelPosition = Math.Max(backwardLabelPosition, vorCompassRoseSize / 2 - toWaypointExtra);

                PointF labelStart = PolygonUtilities.GetCirclePoint(p2, backwardLabelPosition, angle - 180);
                PointF labelEnd = PolygonUtilities.GetCirclePoint(p2, backwardLabelPosition + magTrackTextSize.Width, angle - 180);

                e.Context.DrawLine(pen, p2, labelStart);
                e.Context.DrawLine(pen, labelEnd, middle);
                PointF labelMiddle = new PointF((labelStart.X + labelEnd.X) / 2, (labelStart.Y + labelEnd.Y) / 2);
                IndependentText.DrawRotatedLabel(e.Context, e.Fonts.SmallFont, FormattingOptions.Default.FormatAngle(backwardTrack, false),
                    labelMiddle, offsetAngle, TextVAlign.Middle, pen.Color);
            }
        }

        /// <summary>
        /// Get the size in pixels that should be used when drawing a waypoint.
        /// </summary>
        private static float GetWaypointSize(Waypoint waypoint, double mapScale, float entityScale)
        {
            RadioAid radioAid = waypoint as RadioAid;
            if (radioAid != null)
                return RadioAidRendering.GetRadioAidSize(radioAid) * entityScale;

            if (waypoint is ReportingPoint)
                return SpotEntityRendering.GetReportingPointSizePixels(ReportingPointType.NotSpecified) * entityScale;
            // Any other waypoint type falls back to 10 pixels, scaled.
            return 10 * entityScale;
        }

        /// <summary>
        /// Renders a label that directs the user along an airway towards or away from a radio aid.
        /// </summary>
        public static void DrawDirectionalLabel(DrawingContext context, string text, PointF point,
                    float angle, AirwayDirection direction, Font font,
                    Color backColor, Color textColor, Color borderColor)
        {
            Size textSize = context.MeasureText(text, font);

            // For some reason the measured text size here is, in both .Net1 and .Net2,
            // around 11% larger than the true size.  We suppress this here.
            textSize.Height = (int) (textSize.Height * 0.9);
            textSize.Width += UIElementSize.StandardPadding;

            // p_back is the back-left corner. From there the box runs the text width along the
            // angle and the text height across it, so it is centred on the point.
            PointF p_back = PolygonUtilities.GetCirclePoint(point, textSize.Height / 2, angle - 90);
            p_back = PolygonUtilities.GetCirclePoint(p_back, textSize.Width / 2, angle + 180);
            PointF p_1 = PolygonUtilities.GetCirclePoint(p_back, textSize.Width, angle);
            PointF p_2 = PolygonUtilities.GetCirclePoint(p_1, textSize.Height, angle + 90);
            PointF p_3 = PolygonUtilities.GetCirclePoint(p_back, textSize.Height, angle + 90);

            PointF[] polygon;
            // FlyCleared adds a point at the front, FlyReverse adds one at the back, and
            // CeaseFlying adds both. Each point extends half the text height beyond the box.
            if (direction == AirwayDirection.FlyCleared)
                polygon = new PointF[]{
                    p_back,
                    p_1,
                    PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(p_1, textSize.Height / 2, angle + 90), textSize.Height / 2, angle),
                    p_2, p_3
                };
            else if (direction == AirwayDirection.FlyReverse)
                polygon = new PointF[]{
                    p_back,
                    p_1,
                    p_2,
                    p_3,
                    PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(p_back, textSize.Height / 2, angle + 90), textSize.Height / 2, angle - 180)
                };
            else if (direction == AirwayDirection.CeaseFlying)
                polygon = new PointF[]{
                    p_back,
                    p_1,
                    PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(p_1, textSize.Height / 2, angle + 90), textSize.Height / 2, angle),
                    p_2, p_3,
                    PolygonUtilities.GetCirclePoint(PolygonUtilities.GetCirclePoint(p_back, textSize.Height / 2, angle + 90), textSize.Height / 2, angle - 180)
                };
            else
                polygon = new PointF[]{
                    p_back,
                    p_1,
                    p_2,
                    p_3
                };

            // Draw the polygon.
            float borderThickness = Math.Max(ScaledRendering.MM(0.25), 1);
            context.DrawPolygon(polygon, new SkyDemonSolidBrush(backColor),
                new SkyDemonPen(borderColor, borderThickness));

            IndependentText.DrawRotatedLabel(context, font, text, point, angle + 90, TextVAlign.Middle, textColor, true);
        }

        private static void LabelIndividualSegment(RenderEntityEventArgs e, AirwayDirection direction,
                    SkyDemonLabelStyle routeIdentifierStyle, string routeIdentifier, Color limitsColor, string limitsText,
                    PointF point, float angle, SkyDemonPen linePen)
        {
            // Calculate the text offset angle.  Basically, the text should always be to the north of the
            // line and should be in a direction where the text centre is within 90 degrees either side
            // of the angle, which will put it over the line.
            float offsetAngle = (float) BearingUtilities.Normalize(angle);
            // Same folding as the track labels, so the limits text sits on one side of the line
            // and reads upright.
            if (offsetAngle > 180)
                offsetAngle -= 180;
            offsetAngle -= 90;

            PointF labelPoint;
            // This line assumes routeIdentifier is not null. An empty identifier draws no box, and
            // the limits text is offset 2 mm instead.
            if (routeIdentifier.Length != 0)
            {
                Font font = e.Fonts.MediumFont;
                RouteRendering2.DrawDirectionalLabel(e.Context, routeIdentifier, point, angle, direction, font,
                    routeIdentifierStyle.BackColor, routeIdentifierStyle.ForeColor, routeIdentifierStyle.ForeColor);
                Size labelSize = e.Context.MeasureText(routeIdentifier, font);
                // The limits text is moved one text height away from the identifier so the two do
                // not overlap.
                labelPoint = PolygonUtilities.GetCirclePoint(point, labelSize.Height, offsetAngle + 180);
            }
            else
                labelPoint = PolygonUtilities.GetCirclePoint(point, ScaledRendering.MM(2), offsetAngle + 180);

            if (limitsText != null)
            {
                Font font = e.Fonts.MediumFont;
                IndependentText.DrawRotatedLabel(e.Context, font, limitsText,
                    labelPoint, offsetAngle, TextVAlign.Middle, limitsColor);
            }
        }
    }
}
