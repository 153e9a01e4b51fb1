/*
 * Draws airway sections on a map: route lines, direction chevrons, end markers and labels, with
 * ATS routes drawn segment by segment with magnetic track values and any overlapping airways
 * merged in. PrepareForRenderSession fills three static values (VOR compass rose size, declination
 * at the projection centre, track-label width), and segment drawing reads them, so it must run
 * before any section in a session is rendered. RenderRouteSection is the entry point for each
 * section. When consecutive sections of one airway sit next to each other in the render list, the
 * first draws the whole line and the later ones skip it. Resolved waypoints are cached by position
 * until NotifyChartsChanged clears the cache.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;

using Garvelix.PelroZo.Drawing;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;

using Garvelix.Mapping;

using Geometry = Garvelix.PelroZo.Drawing.PolygonUtilities;

namespace Garvelix.PelroZo.Mapping {
    internal static partial class RouteRendering {

        /// <summary>
        /// Maps an exact vertex position to the radio aid or reporting point found there, so each
        /// vertex is searched once. The cache lasts across render sessions, and every access locks
        /// the dictionary itself.
        /// </summary>
        private static Dictionary<EarthPosition, Waypoint> waypointPositionLookup = new Dictionary<EarthPosition, Waypoint>();
        /// <summary>
        /// Set by PrepareForRenderSession. Used so track labels next to a VOR start outside half of
        /// its compass rose.
        /// </summary>
        private static int vorCompassRoseSize;
        /// <summary>
        /// Declination at the projection centre for the current UTC time. It is subtracted from
        /// true great-circle headings to give the magnetic tracks printed on ATS segments.
        /// </summary>
        private static float magneticDeclination;
        /// <summary>
        /// Width of "999" in the reading font plus 1 mm. It sets the length of the gap left in the
        /// line for a track label, and segments shorter than four times this width get no track
        /// labels.
        /// </summary>
        private static Size magTrackTextSize;

        /// <summary>
        /// Dropping every cached position forces waypoints to be searched again, so positions that
        /// now match different aids are picked up.
        /// </summary>
        internal static void NotifyChartsChanged() {
            lock (waypointPositionLookup) {
                waypointPositionLookup.Clear();
            }
        }
        public static void PrepareForRenderSession(BeforeRenderEventArgs e, DataManager dataManager) {
            vorCompassRoseSize = RadioAidRendering.CalculateVorCompassRoseSize(e.Projection);

            // The declination warning is taken only because the call requires an out argument. It
            // is never read.
            MagneticDeclinationWarning unused;
            // Declination is computed once per session, at the projection centre and altitude 0,
            // rather than per segment.
            magneticDeclination = dataManager.MagneticDeclination.CalculateDeclination(
                DateTime.UtcNow, (float) e.Projection.CentrePoint.LatitudeInDegrees, (float) e.Projection.CentrePoint.LongitudeInDegrees, 0,
                out unused
            );

            using (var font = FontSizing.CreateReadingFont(e.BaseFontSize))
                magTrackTextSize = IndependentText.MeasureTextSingleLine(e.Context, "999", font);
            // Adds 1 mm so the label gap is a little wider than the text.
            magTrackTextSize.Width += (int) (ScaledRendering.MM(1));

        }

        /// <summary>
        /// Chains sections that follow each other both in the render list and through
        /// GetNextSection. The first of the chain gets all their projected points as one polyline.
        /// Example: with render list [A1, A2, A3] where A2 is next of A1 and A3 is next of A2, A1
        /// returns the points of all three. A2 and A3 return an empty span, because their previous
        /// section sits directly before them.
        /// </summary>
        private static ReadOnlySpan<PointF> GetPointsForAllOnscreenSegments(RenderEntityEventArgs e, AirwaySection airwaySection) {
            var previousSection = airwaySection.GetPreviousSection();
            // Returning null gives an empty ReadOnlySpan, which the caller tests with IsEmpty.
            if (previousSection != null && e.EntityIndex > 0 && e.RenderList[e.EntityIndex - 1] == previousSection) {
                // This is a later part of an airway that's already been rendered - don't draw anything
                return null;
            }
            var firstSection = airwaySection;
            var lastSection = airwaySection;
            int allPointsCount = airwaySection.Geometry.Points.Length;
            // Walks forward through the render list and stops at the first entry that is not the
            // next section of the chain, or when the chain ends. allPointsCount totals the points
            // of every joined section.
            for (int j = e.EntityIndex + 1; j < e.RenderList.Count; ++j)  {
                lastSection = lastSection.GetNextSection();
                if (lastSection == null || e.RenderList[j] != lastSection) break;
                allPointsCount += lastSection.Geometry.Points.Length;
                firstSection = lastSection; // Drawing all the way to the end of this airway
            }
            
            // Despite its name, firstSection ends up as the last joined section. It equals
            // airwaySection only when nothing follows.
            if (firstSection == airwaySection) {
                // Only this section is relevant
                return MapDrawingUtilities.ProjectPositions(e.RenderingEnvironment, e.Projection, airwaySection.Geometry);
            } else {
                // Need to build a combined array of points in all following segments
                var combinedPointsForAllOnscreenSegments = new EarthPosition[allPointsCount];
                // Copies each section's points in chain order into one array. The loop ends when
                // offset reaches the total counted above, so it follows exactly the sections that
                // were counted.
                int offset = 0;
                lastSection = airwaySection;
                while (true) {
                    Array.Copy(lastSection.Geometry.Points, 0, combinedPointsForAllOnscreenSegments, offset, lastSection.Geometry.Points.Length);
                    offset += lastSection.Geometry.Points.Length;
                    if (offset == allPointsCount) break;
                    lastSection = lastSection.GetNextSection();
                }
                return MapDrawingUtilities.ProjectPositions(e.RenderingEnvironment, e.Projection, combinedPointsForAllOnscreenSegments, false);
            }
        }

        /// <summary>
        /// Gets the pen and label style, then registers hit-test geometry. ATS routes go to
        /// RenderAtsRouteSection. Other types draw the chained line, then per-section direction
        /// arrows, end markers chosen by airway type, and the label.
        /// </summary>
        public static void RenderRouteSection(RenderEntityEventArgs e, AirwaySection airwaySection, DataManager dataManager,
            List<LinearSegment> skipSegments, float waypointScale, int maximumDrawnFlightLevel, ChartRenderer chartRenderer
        ) {

            // Get pen, label style based on mode
            ChartRenderer.GetAirspacePenSizes((float) e.Projection.RoughPixelsPerNauticalMile, (float) e.Projection.Scale, out float minSize, out _);
            var routePen = chartRenderer.CreateRoutePen(airwaySection, minSize, (float) e.Projection.Scale);
            // Returning here also skips the hit-test geometry added below, so a section hidden by
            // settings cannot be picked.
            if (routePen == null) return; // Not rendering owing to user settings
            var labelStyle = chartRenderer.GetEntityLabelStyle(airwaySection, e.Projection.Scale, e.Printing);

            // Add hit test geometry to render result
            e.AddResult(EntityRenderResult.CreateHitTestPolylineGeometry(e.Entity, airwaySection.Geometry));

            if (airwaySection.Type == AirwayType.AtsRoute) {
                RenderAtsRouteSection(e, airwaySection, dataManager, skipSegments, routePen, labelStyle, waypointScale, maximumDrawnFlightLevel);
                return;
            }

            // Only the first section of a chain gets a non-empty span here. Arrows, markers and
            // labels below still use this section's own projected points, so each section gets its
            // own.
            var allSegmentsPoints = GetPointsForAllOnscreenSegments(e, airwaySection);
            if (!allSegmentsPoints.IsEmpty) {
                e.Context.DrawLines(routePen, allSegmentsPoints);
            }

            // Draw direction indicators
            var projectedPoints = MapDrawingUtilities.ProjectPositions(e.RenderingEnvironment, e.Projection, airwaySection.Geometry);
            // Only one-way sections get arrows; ForwardsAndBackwards and any other direction value
            // get none.
            if (airwaySection.Direction == AirwayDirection.Forwards || airwaySection.Direction == AirwayDirection.Backwards) {
                if (airwaySection.Type != AirwayType.Flyway) // Flyways have their own marker, indicating the direction inside it
                    DrawRouteSegmentDirectionIndicators(airwaySection.Direction, e.Context, e.RenderingEnvironment, e.Projection, projectedPoints, routePen);
            }

            // Draw markers to help identify end of this part of the route
            if (airwaySection.Type == AirwayType.Flyway) {

                // Flyway start
                var segmentEnd = GetRouteSegmentStart(airwaySection, e.Projection, projectedPoints);
                // A join is always marked. A cap at the start is drawn unless the flyway runs only
                // forwards, so a forward flyway shows no cap where it begins.
                if (segmentEnd.Type == RouteSegmentEndMarkerType.Join || airwaySection.Direction != AirwayDirection.Forwards) {
                    DrawFlywaySegmentEndMarker(e.Context, e.Projection, segmentEnd, routePen);
                }

                // Flyway finish
                segmentEnd = GetRouteSegmentFinish(airwaySection, e.Projection, projectedPoints);
                // Mirrors the start rule: a cap at the finish is drawn unless the flyway runs only
                // backwards.
                if (segmentEnd.Type == RouteSegmentEndMarkerType.Join || airwaySection.Direction != AirwayDirection.Backwards) {
                    DrawFlywaySegmentEndMarker(e.Context, e.Projection, segmentEnd, routePen);
                }

            } else if (airwaySection.Type == AirwayType.OnlyRnavWaypoints || airwaySection.Type == AirwayType.Arrival || airwaySection.Type == AirwayType.TerminalArrival) {

                // RNAV-only markers at each end
                DrawRouteSegmentEndMarker(e.Context, e.Projection, GetRouteSegmentStart(airwaySection, e.Projection, projectedPoints), routePen);
                DrawRouteSegmentEndMarker(e.Context, e.Projection, GetRouteSegmentFinish(airwaySection, e.Projection, projectedPoints), routePen);

            }

            // Corridors are labelled with their levels at both ends. Every other type gets one
            // label along the line.
            if (!labelStyle.IsEmpty) {
                // Label the airway               
                string friendlyLevel = airwaySection.GetFriendlyLevels(false);
                if (airwaySection.Type == AirwayType.Corridor) { // Corridors get unconnected labels (don't follow line) at each end
                    if (friendlyLevel != null) {
                        // A zero-size rectangle at the first point, grown by half the pen
                        // thickness on each side. Example: a 6 px pen gives a 6 x 6 area centred
                        // on the point.
                        var labelAreaAtStart = Rectangle.Inflate(new Rectangle(Point.Round(projectedPoints[0]), new Size(0, 0)), (int) routePen.Thickness / 2, (int) routePen.Thickness / 2);
                        e.LabelContext.AddLabel(new PelroZo.Mapping.MapRequestedLabel(
                            friendlyLevel, labelStyle, MapLabelAlignmentStrategy.CreatePoint(labelAreaAtStart)
                        ));
                        var labelAreaAtEnd = Rectangle.Inflate(new Rectangle(Point.Round(projectedPoints[^1]), new Size(0, 0)), (int) routePen.Thickness / 2, (int) routePen.Thickness / 2);
                        e.LabelContext.AddLabel(new PelroZo.Mapping.MapRequestedLabel(
                            friendlyLevel, labelStyle, MapLabelAlignmentStrategy.CreatePoint(labelAreaAtEnd)
                        ));
                        // Corridors with no level text fall through and get no label.
                        return;
                    }
                } else {
                    // Label text: identifier and levels give "id levels" with the bare identifier
                    // as alternative text; levels alone give just the levels; an identifier alone
                    // is used as it stands.
                    var routeIdentifier = airwaySection.Parent.Identifier;
                    string alternativeText = null;
                    if (!string.IsNullOrEmpty(routeIdentifier) && friendlyLevel != null) {
                        routeIdentifier = routeIdentifier + " " + friendlyLevel;
                        alternativeText = airwaySection.Parent.Identifier;
                    } else if (string.IsNullOrEmpty(routeIdentifier) && friendlyLevel != null) {
                        routeIdentifier = friendlyLevel;
                    }
                    if (routeIdentifier != null) {
                        e.LabelContext.AddLabel(new PelroZo.Mapping.MapRequestedLabel(
                            routeIdentifier, labelStyle, MapLabelAlignmentStrategy.CreatePolyline([.. projectedPoints])
                        ) { AlternativeText = alternativeText });
                    }
                }                
            }
        }

        /// <summary>
        /// Draws an ATS section one screen segment at a time. Each segment skips what is already
        /// drawn, resolves the waypoints at its ends, decides which ends show a magnetic track,
        /// merges coincident airways from later in the render list, and is labelled at spaced
        /// intervals.
        /// </summary>
        private static void RenderAtsRouteSection(
            RenderEntityEventArgs e, AirwaySection airwaySection, DataManager dataManager, List<LinearSegment> skipSegments,
            PelroZoPen pen, PelroZoLabelStyle labelStyle, float waypointScale, int maximumDrawnFlightLevel
        ) {

            // It's a rat's nest, but this section deals more specifically with ATS airway segments

            var projectedPoints = MapDrawingUtilities.ProjectPositions(e.RenderingEnvironment, e.Projection, airwaySection.Geometry);
            // Segment labels sit at segment midpoints, at least 25 mm apart. The far-off starting
            // point ensures the first segment is always labelled.
            float labelDistance = ScaledRendering.MM(25);
            var lastLabelPoint = new PointF(-9999, -9999);
            double lastHeading = double.NaN;
            for (int i = 0; i < projectedPoints.Length - 1; ++i) {

                var segment = new LinearSegment(airwaySection.Geometry.Points[i], airwaySection.Geometry.Points[i + 1]);
                // Segments in skipSegments were drawn already, either as part of a procedure or
                // merged in by an earlier coincident section.
                if (skipSegments != null && skipSegments.Contains(segment))
                    continue; // Avoid showing a portion of the airway which is within a SID or STAR which has already been drawn
                
                string segmentIdentifier = airwaySection.Parent.Identifier;
                var segmentMinFL = airwaySection.MinimumLevel;
                var segmentMaxFL = airwaySection.MaximumLevel;

                var segmentDirection = airwaySection.Direction;

                // True great-circle heading from the first to the second position. The track
                // passed on for the start is heading minus declination, and for the end the same
                // minus 180. Example: heading 90 and declination 2 give 88 and -92.
                double heading = GreatCircle.CalculateHeading(segment.Position1, segment.Position2);
                var wpt1 = ResolveRouteWaypoint(dataManager.WaypointManager, segment.Position1);
                var wpt2 = ResolveRouteWaypoint(dataManager.WaypointManager, segment.Position2);
                lastHeading = heading;

                bool segmentStartsAtWaypoint = false;
                bool segmentEndsAtWaypoint = false;

                // The start shows a track when it sits on a radio aid. On the first segment it
                // also shows one when there is no previous section or the previous section
                // finishes on a track at least 1 degree different.
                if (wpt1 is RadioAid) segmentStartsAtWaypoint = true;
                if (i == 0) {
                    // Consider whether there's a departure procedure                        
                    var prevSection = airwaySection.GetPreviousSection();
                    if (prevSection == null || AreTracksDifferent(heading, prevSection.FinishingTrack))
                        segmentStartsAtWaypoint = true;
                }
                if (wpt2 is RadioAid) segmentEndsAtWaypoint = true;
                // Same test for the finish on the last segment, against the next section's
                // starting track.
                if (i == projectedPoints.Length - 2) {
                    // Consider whether there's an arrival procedure
                    var nextSection = airwaySection.GetNextSection();
                    if (nextSection == null || AreTracksDifferent(heading, nextSection.StartingTrack))
                        segmentEndsAtWaypoint = true;
                }

                // Identify concurrent airways                    
                var relevantPen = pen;
                // Only entries after this one in the render list are searched. Their matching
                // parts are added to skipSegments, so they are not drawn twice.
                var parts = FindCoincidentSectionParts(e.RenderList, e.EntityIndex + 1, segment.Position1, segment.Position2);
                if (parts != null)
                    MergeCoincidentSegments(airwaySection, segment, ref segmentIdentifier, ref segmentMinFL, ref segmentMaxFL, ref segmentDirection, ref relevantPen, parts, skipSegments);

                // Draw the segment
                RenderAirTrafficRouteSegment(e, relevantPen, projectedPoints[i], projectedPoints[i + 1], wpt1, wpt2,
                    segmentStartsAtWaypoint ? heading - magneticDeclination : double.NaN, segmentEndsAtWaypoint ? heading - magneticDeclination - 180 : double.NaN,
                    i == 0, i == projectedPoints.Length - 2, waypointScale
                );

                // Label the segment
                if (!labelStyle.IsEmpty) {
                    // Midpoint of the segment on screen. A label is placed only if it is at least
                    // labelDistance from the previous label.
                    var position = new PointF((projectedPoints[i].X + projectedPoints[i + 1].X) / 2, (projectedPoints[i].Y + projectedPoints[i + 1].Y) / 2);
                    if (Geometry.CalculateDistance(lastLabelPoint, position) >= labelDistance) {
                        // The upper reference level passed for formatting is never below 195.
                        var friendlyLevel = AirspaceEntity.FormatFriendlyVerticalGeometry(new VerticalGeometry(segmentMinFL, segmentMaxFL),
                            Math.Max(maximumDrawnFlightLevel, 195), false, false, false);
                        LabelIndividualSegment(e, segmentDirection, labelStyle, segmentIdentifier, pen.Color, friendlyLevel,
                            position, Geometry.GetAngleBetween(projectedPoints[i], projectedPoints[i + 1]), pen
                        );
                        lastLabelPoint = position;                        
                    }
                }

            }

        }

        /// <summary>
        /// Describes the marker at the last point. The angle of the final screen segment points
        /// outward. With a next section, the marker is a Join turned half the bearing difference
        /// toward that section's first segment: a route angle of 90 and a difference of 40 give
        /// 110. Without one, it is a Cap along the route angle. Needs at least two points.
        /// </summary>
        private static RouteSegmentEnd GetRouteSegmentFinish(AirwaySection airwaySection, PortableProjection projection, ReadOnlySpan<PointF> points) {
            float routeAngle = Geometry.GetAngleBetween(points[^2], points[^1]);
            var nextSection = airwaySection.GetNextSection();
            if (nextSection != null) {
                // Consider angle between these two
                var nextGeometry = nextSection.Geometry.Points;
                float nextAngle = Geometry.GetAngleBetween(projection.WorldToLocalPlatform(nextGeometry[0]), projection.WorldToLocalPlatform(nextGeometry[1]));
                return new RouteSegmentEnd(points[^1], RouteSegmentEndMarkerType.Join, routeAngle + (float) BearingUtilities.GetDifference(routeAngle, nextAngle) / 2);
            } else {
                return new RouteSegmentEnd(points[^1], RouteSegmentEndMarkerType.Cap, routeAngle);
            }
        }
        private static RouteSegmentEnd GetRouteSegmentStart(AirwaySection airwaySection, PortableProjection projection, ReadOnlySpan<PointF> points) {
            // Measured from the second point to the first, so the angle points outward from the
            // start, the same way the finish angle points outward from the end.
            float routeAngle = Geometry.GetAngleBetween(points[1], points[0]);
            var previousSection = airwaySection.GetPreviousSection();
            if (previousSection != null) {
                // Consider angle between these two
                var previousGeometry = previousSection.Geometry.Points;
                // The previous section's last two points are taken in reverse, so both angles
                // point away from the join before being split.
                float previousAngle = Geometry.GetAngleBetween(projection.WorldToLocalPlatform(previousGeometry[^1]), projection.WorldToLocalPlatform(previousGeometry[^2]));
                return new RouteSegmentEnd(points[0], RouteSegmentEndMarkerType.Join, routeAngle + (float) BearingUtilities.GetDifference(routeAngle, previousAngle) / 2);
            } else {
                return new RouteSegmentEnd(points[0], RouteSegmentEndMarkerType.Cap, routeAngle);
            }
        }

        /// <summary>
        /// Places double-headed chevrons along the projected line, about 30 mm apart and centred.
        /// Example: a 100 mm line gives ceil((100 - 22.5) / 30) = 3 arrows. The two gaps between
        /// them use 60 mm, leaving 40 mm, half of which (20 mm) is passed with the spacing. Short
        /// lines still get one arrow.
        /// </summary>
        private unsafe static void DrawRouteSegmentDirectionIndicators(
                AirwayDirection direction, DrawingContext context, MapRenderingEnvironment renderingEnvironment,
                PortableProjection projection, ReadOnlySpan<PointF> points, PelroZoPen routePen
        ) {
            // Mark direction using double arrows
            // Spacing of these is 30 mm, but may need more
            const int marginMM = 30;

            float arrowRadius = routePen.Thickness * 3;                                    

            float lineLength = Geometry.MeasureLine(points);
            // Backward sections use the same chevrons turned round.
            int angleReverse = direction == AirwayDirection.Backwards ? 180 : 0;

            float margin = ScaledRendering.MM(marginMM);                    
            int arrowCount = Math.Max((int) Math.Ceiling((lineLength - margin * 0.75f) / margin), 1);
            float remainingLength = lineLength - (arrowCount - 1) * margin;

            float arrowThickness = Math.Max(routePen.Thickness * 0.5f, ScaledRendering.MMPrecise(0.5f));

            // Draw arrow shape as a double-headed angle
            var arrowPen = new PelroZoPen(routePen.Color, arrowThickness);
            Geometry.GetPointsOnLine(points, margin, remainingLength / 2, point => {
                var arrowShape = new PointF[3];
                // The arms sit at plus and minus 135 degrees from the travel direction, three pen
                // thicknesses long, and meet at the line point to form a chevron.
                arrowShape[0] = Geometry.GetCirclePoint(point.Location, arrowRadius, point.AngleAtPoint + angleReverse - 135);
                arrowShape[1] = point.Location;
                arrowShape[2] = Geometry.GetCirclePoint(point.Location, arrowRadius, point.AngleAtPoint + angleReverse + 135);
                context.DrawLines(arrowPen, arrowShape);
            });

        }

        /// <summary>
        /// A Cap is a filled shape through the end point, the two sides at plus and minus 90
        /// degrees, and a tip along the outward angle, each one pen thickness away, so the end
        /// comes to a point. A Join draws a tunnel entrance with a thin 0.5 mm pen.
        /// </summary>
        private static void DrawFlywaySegmentEndMarker(DrawingContext context, PortableProjection projection, RouteSegmentEnd end, PelroZoPen routePen) {

            if (end.Type == RouteSegmentEndMarkerType.Cap) {

                float thickness = routePen.Thickness;
                var a = Geometry.GetCirclePoint(end.Point, thickness, end.Angle - 90);
                var b = Geometry.GetCirclePoint(end.Point, thickness, end.Angle);
                var c = Geometry.GetCirclePoint(end.Point, thickness, end.Angle + 90);
                var brush = context.ConfigureSharedBrush(routePen.Color);
                context.DrawPolygon([end.Point, a, b, c], brush);

            } else {

                // Which side of the segment does it come from?
                float thickness = routePen.Thickness;
                float thinThickness = ScaledRendering.MMPrecise(0.5f);
                // Forcing alpha to 255 makes the marker opaque even if the route colour is
                // translucent.
                var tunnelPen = context.ConfigureSharedPen(Color.FromArgb(255, routePen.Color), thinThickness);
                GeographyRendering.RenderTunnelEntrance(context, end.Point, end.Angle, thickness, tunnelPen);

            }

        }

        /// <summary>
        /// The pen is a third of the route thickness, but never under 0.33 mm. A Cap is a flat bar
        /// across the end, 1.5 route thicknesses to each side. A Join draws a tunnel entrance three
        /// thicknesses wide.
        /// </summary>
        private static void DrawRouteSegmentEndMarker(DrawingContext context, PortableProjection projection, RouteSegmentEnd end, PelroZoPen routePen) {
            var thinThickness = Math.Max(routePen.Thickness * 0.33f, ScaledRendering.MMPrecise(0.33f));
            var brush = context.ConfigureSharedPen(Color.FromArgb(255, routePen.Color), thinThickness);
            if (end.Type == RouteSegmentEndMarkerType.Cap) {
                
                float thickness = routePen.Thickness * 1.5f;                    
                var flatEnd = Geometry.GetCirclePoint(end.Point, thickness, end.Angle - 90);
                // Reflects flatEnd through the end point to get the far end of the bar.
                var flatEnd2 = new PointF(end.Point.X + (end.Point.X - flatEnd.X), end.Point.Y + (end.Point.Y - flatEnd.Y));
                context.DrawLine(brush, flatEnd, flatEnd2);

            } else {

                // Which side of the segment does it come from?
                float thickness = routePen.Thickness * 3;                    
                GeographyRendering.RenderTunnelEntrance(context, end.Point, end.Angle, thickness, brush);

            }

        }

        /// <summary>
        /// A hit means the point lies within half of HitTestSize of the polyline stored as hit-test
        /// data. The area reported is always 0.
        /// </summary>
        private static bool HitTestRoute(PointF point, object hitTestData, PortableProjection projection, out double area) {
            var lineSegments = (PointF[]) hitTestData;
            area = 0;
            return Geometry.DistanceToPolyline(point, lineSegments) <= ScaledRendering.HitTestSize / 2;
        }

        private class CoincidentSectionPart {
            public AirwaySection Section;
            public LinearSegment Part;
            public CoincidentSectionPart(AirwaySection section, LinearSegment part) {
                Section = section;
                Part = part;
            }
        }

        /// <summary>
        /// Finds parts of later airway sections whose vertices equal this segment's two positions
        /// exactly, in either order. A bounding region built from both ends is checked first to
        /// skip distant sections. Returns null, not an empty list, when nothing matches. A section
        /// that repeats the pair adds one part per repeat.
        /// </summary>
        private static List<CoincidentSectionPart> FindCoincidentSectionParts(List<Entity> renderList, int startIndex, EarthPosition startPosition, EarthPosition finishPosition) {
            
            var searchBounds = new SphereRegion([startPosition, finishPosition]);
            List<CoincidentSectionPart> parts = null;
            for (int i = startIndex; i < renderList.Count; ++i) {
                var otherSection = renderList[i] as AirwaySection;                
                if (otherSection != null) {
                    var otherGeometry = otherSection.Geometry;
                    if (searchBounds.IntersectsWith(otherGeometry.ClippingRegion)) {
                        for (int j = 0; j < otherGeometry.Points.Length - 1; ++j) {
                            if ((otherGeometry.Points[j] == startPosition && otherGeometry.Points[j + 1] == finishPosition) ||
                                (otherGeometry.Points[j + 1] == startPosition && otherGeometry.Points[j] == finishPosition)
                            ) {
                                if (parts == null) {
                                    parts = new List<CoincidentSectionPart>();
                                }
                                parts.Add(new CoincidentSectionPart(otherSection, new LinearSegment(otherGeometry.Points[j], otherGeometry.Points[j + 1])));
                            }
                        }
                    }
                }
            }
            return parts;
        }

        /// <summary>
        /// Other airways along the same segment are drawn with this one: their identifiers are
        /// joined, the level band covers them all and the direction becomes both ways when theirs
        /// differs (a part running the other way counts reversed). Their parts go on skipSegments,
        /// so that they are not drawn again when their own section is rendered.
        /// </summary>
        private static void MergeCoincidentSegments(AirwaySection airwaySection, LinearSegment segment, ref string identifier,
            ref VerticalPosition minimumLevel, ref VerticalPosition maximumLevel, ref AirwayDirection direction, ref PelroZoPen pen,
            List<CoincidentSectionPart> parts, List<LinearSegment> skipSegments) {
            foreach (var part in parts) {
                var other = part.Section;
                // Example: "A1" meeting B2 becomes "A1/B2", and a further B2 part leaves it
                // unchanged.
                if (!identifier.Split('/').Contains(other.Parent.Identifier))
                    identifier += "/" + other.Parent.Identifier;
                // Levels are compared by GetAltitude(0) values, and the band only ever widens.
                if (other.MinimumLevel.GetAltitude(0) < minimumLevel.GetAltitude(0))
                    minimumLevel = other.MinimumLevel;
                if (other.MaximumLevel.GetAltitude(0) > maximumLevel.GetAltitude(0))
                    maximumLevel = other.MaximumLevel;

                var otherDirection = other.Direction;
                // A part whose first point differs from this segment's first point runs the other
                // way, so its one-way direction is flipped before comparing. Example: this segment
                // Forwards and a reversed part stored Backwards gives Forwards, so the direction
                // does not change.
                if (part.Part.Position1 != segment.Position1) {
                    if (otherDirection == AirwayDirection.Forwards) otherDirection = AirwayDirection.Backwards;
                    else if (otherDirection == AirwayDirection.Backwards) otherDirection = AirwayDirection.Forwards;
                }
                if (otherDirection != direction)
                    direction = AirwayDirection.ForwardsAndBackwards;

                if (skipSegments != null)
                    skipSegments.Add(part.Part);
            }
        }

        /// <summary>
        /// Checks the cache, then searches radio aids and visual reporting points within 0.1 of the
        /// position. Whatever the search returns is cached. The lock is held through the search, so
        /// two callers do not search the same position at once.
        /// </summary>
        private static Waypoint ResolveRouteWaypoint(WaypointManager waypointManager, EarthPosition position) {
            Waypoint result;
            lock (waypointPositionLookup) {
                if (waypointPositionLookup.TryGetValue(position, out result)) {
                    return result;
                }
                result = waypointManager.FindNearest(GetRouteWaypoints(waypointManager), position, 0.1);
                waypointPositionLookup[position] = result;
            }
            return result;
        }

        /// <summary>
        /// Yields radio aids first, then visual reporting points, without building a combined list.
        /// </summary>
        private static IEnumerable<Waypoint> GetRouteWaypoints(WaypointManager waypointManager) {
            foreach (Waypoint wpt in waypointManager.RadioAidManager) { yield return wpt; }
            foreach (Waypoint wpt in waypointManager.VisualReportingPointManager) { yield return wpt; }
        }


        /// <summary>
        /// NaN counts as different, so a missing track always asks for a track value. Otherwise
        /// tracks less than 1 degree apart are the same: 90.0 and 90.6 match, 90 and 91 do not.
        /// </summary>
        private static bool AreTracksDifferent(double track1, double track2) {
            if (double.IsNaN(track1) || double.IsNaN(track2))
                return true;
            return Math.Abs(track1 - track2) >= 1.0;
        }

        /// <summary>
        /// Draws one ATS segment. Each end that has a waypoint is pulled back by half the symbol
        /// size plus 1.5 mm and marked with a small cross tick. Open ends get the tick only at the
        /// start or end of the section. A line is drawn between the ends, with a gap for each
        /// magnetic track label that still fits.
        /// </summary>
        private static void RenderAirTrafficRouteSegment(RenderEntityEventArgs e,
            PelroZoPen pen, PointF p1, PointF p2, Waypoint w1, Waypoint w2, double forwardTrack, double backwardTrack,
            bool isSegmentStart, bool isSegmentFinish, float waypointScale
        ) {

            var angle = Geometry.GetAngleBetween(p1, p2);
            var segmentDistance = Geometry.CalculateDistance(p1, p2);
            var subduedPen = new PelroZoPen(pen.Color, 1);

            float waypointMargin1 = 0, waypointMargin2 = 0;
            // Markers at start and end to indicate procedure waypoints
            float smallLineHalfThickness = Math.Min((float) e.Projection.RoughPixelsPerNauticalMile / 4, ScaledRendering.MM(1f));
            if (w1 != null) {
                waypointMargin1 = GetWaypointSize(w1, e.Projection.Scale, waypointScale) / 2 + ScaledRendering.MM(1.5f);
                // Pulls back only if the segment is longer than twice the margin. Shorter segments
                // keep the end at the symbol centre with a margin of 0.
                if (segmentDistance > waypointMargin1 * 2) {
                    p1 = Geometry.GetCirclePoint(p1, waypointMargin1, angle);
                    // Perpendicular small line
                    e.Context.DrawLine(subduedPen, Geometry.GetCirclePoint(p1, smallLineHalfThickness, angle - 90), Geometry.GetCirclePoint(p1, smallLineHalfThickness, angle + 90));
                    // Shortening the remaining length makes the label space test below use the
                    // visible part.
                    segmentDistance -= waypointMargin1;
                } else {
                    waypointMargin1 = 0; // Small segments which are really short - don't do much
                }                
            } else if (isSegmentStart) {                
                // Perpendicular small line
                e.Context.DrawLine(subduedPen, Geometry.GetCirclePoint(p1, smallLineHalfThickness, angle - 90), Geometry.GetCirclePoint(p1, smallLineHalfThickness, angle + 90));
            }
            if (w2 != null) {
                waypointMargin2 = GetWaypointSize(w2, e.Projection.Scale, waypointScale) / 2 + ScaledRendering.MM(1.5f);
                if (segmentDistance > waypointMargin2 * 2) {
                    p2 = Geometry.GetCirclePoint(p2, waypointMargin2, angle - 180);
                    // Perpendicular small line
                    e.Context.DrawLine(subduedPen, Geometry.GetCirclePoint(p2, smallLineHalfThickness, angle - 90), Geometry.GetCirclePoint(p2, smallLineHalfThickness, angle + 90));
                    segmentDistance -= waypointMargin2;
                } else {
                    waypointMargin2 = 0;
                }
            } else if (isSegmentFinish) {                
                // Perpendicular small line
                e.Context.DrawLine(subduedPen, Geometry.GetCirclePoint(p2, smallLineHalfThickness, angle - 90), Geometry.GetCirclePoint(p2, smallLineHalfThickness, angle + 90));
            }

            // Example: a 6 mm label width needs 24 mm of visible segment before either track is
            // shown.
            if (segmentDistance < magTrackTextSize.Width * 4) {
                forwardTrack = double.NaN; // Not really enough space to draw in track labels
                backwardTrack = double.NaN;
            }

            if (double.IsNaN(forwardTrack) && double.IsNaN(backwardTrack)) {
                // Simple straight line segment without track values
                e.Context.DrawLine(pen, p1, p2);
            } else {
                // Line with track value(s)

                float angleForLabel = (float) BearingUtilities.Normalize(angle);
                // Folds the line angle into 0 to 180, then turns it 90 degrees so the text runs
                // along the line without turning upside down. Example: 200 becomes 20, then -70.
                if (angleForLabel > 180)
                    angleForLabel -= 180;
                angleForLabel -= 90;

                var midPointOfSegment = new PointF((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);

                if (double.IsNaN(forwardTrack)) {
                    // Just draw a line out to the centre
                    e.Context.DrawLine(pen, p1, midPointOfSegment);
                } else {
                    // The label gap starts at 10 percent of the length, at most 8 mm. Next to a
                    // VOR it starts no closer than half the compass rose beyond the margin already
                    // applied.
                    var lengthToLabel = Math.Min(segmentDistance * 0.1f, ScaledRendering.MM(8));
                    if (w1 is RadioAid wpt && wpt.IsVor) {
                        // Need to allow for the compass rose
                        lengthToLabel = Math.Max(lengthToLabel, vorCompassRoseSize / 2 - waypointMargin1);
                    }
                    var lineEndForward = Geometry.GetCirclePoint(p1, lengthToLabel, angle);
                    // The text sits centred in a gap one label width long, and the line resumes
                    // after it up to the midpoint.
                    var labelEndForward = Geometry.GetCirclePoint(p1, lengthToLabel + magTrackTextSize.Width, angle);
                    e.Context.DrawLine(pen, p1, lineEndForward);
                    e.Context.DrawLine(pen, labelEndForward, midPointOfSegment);
                    var trackLabelPoint = new PointF((lineEndForward.X + labelEndForward.X) / 2, (lineEndForward.Y + labelEndForward.Y) / 2);
                    IndependentText.DrawRotatedLabel(e.Context, e.Fonts.SmallFont,
                        FormattingOptions.Default.FormatAngle(forwardTrack, false), trackLabelPoint, angleForLabel, TextVAlign.Middle, pen.Color);
                }

                if (double.IsNaN(backwardTrack)) {
                    // Just draw remainder of line
                    e.Context.DrawLine(pen, midPointOfSegment, p2);
                } else {
                    var lengthToLabel = Math.Min(segmentDistance * 0.1f, ScaledRendering.MM(8));
                    if (w2 is RadioAid wpt && wpt.IsVor) {
                        // Need to allow for the compass rose
                        lengthToLabel = Math.Max(lengthToLabel, vorCompassRoseSize / 2 - waypointMargin2);
                    }
                    // Mirrors the forward case from the other end, stepping back toward the
                    // midpoint.
                    var lineEndBackward = Geometry.GetCirclePoint(p2, lengthToLabel, angle - 180);
                    var labelEndBackward = Geometry.GetCirclePoint(p2, lengthToLabel + magTrackTextSize.Width, angle - 180);
                    e.Context.DrawLine(pen, p2, lineEndBackward);
                    e.Context.DrawLine(pen, labelEndBackward, midPointOfSegment);
                    var trackLabelPointBackward = new PointF((lineEndBackward.X + labelEndBackward.X) / 2, (lineEndBackward.Y + labelEndBackward.Y) / 2);
                    IndependentText.DrawRotatedLabel(e.Context, e.Fonts.SmallFont,
                        FormattingOptions.Default.FormatAngle(backwardTrack, false), trackLabelPointBackward, angleForLabel, TextVAlign.Middle, pen.Color);
                }
            }
        }

        /// <summary>
        /// Symbol size in pixels before the margin: a radio aid's own size, the mandatory reporting
        /// point size for any reporting point, or 10, each multiplied by the entity scale.
        /// </summary>
        private static float GetWaypointSize(Waypoint waypoint, double mapScale, float entityScale) {
            var radioAid = waypoint as RadioAid;
            if (radioAid != null) {
                return RadioAidRendering.GetRadioAidSize(radioAid) * entityScale;
            } else if (waypoint is ReportingPoint) {
                return SpotEntityRendering.GetReportingPointSizePixels(ReportingPointType.Mandatory) * entityScale;
            } else {
                return 10 * entityScale;
            }
        }

        /// <summary>
        /// Draws a box centred across the route line, as long as the text plus padding and 90
        /// percent of its height, with the text on top. The direction adds a pointed nose at the
        /// front, the back or both. Each nose is the middle of that end pushed out by half the box
        /// height.
        /// </summary>
        public static void DrawDirectionalLabel(DrawingContext context, string text, PointF point, float angle,
                AirwayDirection direction, Font font, Color backColor, Color textColor, Color borderColor
        ) {
            // Draw the "label" - actually the line marking direction restrictions on the route
            var textSize = context.MeasureText(text, font);
            textSize.Height = (int) (textSize.Height * 0.9);
            textSize.Width += UIElementSize.StandardPadding;

            float distFromRouteLine = textSize.Height / 2;
            // Offsetting by half the height toward angle - 90, then building the box with sides of
            // full height toward angle + 90, centres the box on the line.
            var centrePointOfArrow = Geometry.GetCirclePoint(point, distFromRouteLine, angle - 90);

            var midPointOfText = Geometry.GetCirclePoint(centrePointOfArrow, textSize.Width / 2, angle - 180);
            var endOfText = Geometry.GetCirclePoint(midPointOfText, textSize.Width, angle);
            var endOfArrow = Geometry.GetCirclePoint(endOfText, textSize.Height, angle + 90);
            var opposite = Geometry.GetCirclePoint(midPointOfText, textSize.Height, angle + 90);

            PointF[] arrowPoints;
            if (direction == AirwayDirection.Forwards) {
                arrowPoints = [
                   midPointOfText,
                   endOfText,
                   Geometry.GetCirclePoint(Geometry.GetCirclePoint(endOfText, textSize.Height / 2, angle + 90), textSize.Height / 2, angle),
                   endOfArrow,
                   opposite
                ];
            } else if (direction == AirwayDirection.Backwards) {
                arrowPoints = [
                   midPointOfText,
                   endOfText,
                   endOfArrow,
                   opposite,
                   Geometry.GetCirclePoint(Geometry.GetCirclePoint(midPointOfText, textSize.Height / 2, angle + 90), textSize.Height / 2, angle - 180)
                ];
            } else if (direction == AirwayDirection.ForwardsAndBackwards) {
                arrowPoints = [
                   midPointOfText,
                   endOfText,
                   Geometry.GetCirclePoint(Geometry.GetCirclePoint(endOfText, textSize.Height / 2, angle + 90), textSize.Height / 2, angle),
                   endOfArrow,
                   opposite,
                   Geometry.GetCirclePoint(Geometry.GetCirclePoint(midPointOfText, textSize.Height / 2, angle + 90), textSize.Height / 2, angle - 180)
                ];
            } else {
                arrowPoints = [
                   midPointOfText,
                   endOfText,
                   endOfArrow,
                   opposite
                ];
            }

            // The border is 0.25 mm thick, but never under 1 px.
            var thickness = Math.Max(ScaledRendering.MM(0.25f), 1);
            context.DrawPolygon(arrowPoints, new PelroZoSolidBrush(backColor), new PelroZoPen(borderColor, thickness));
            IndependentText.DrawRotatedLabel(context, font, text, point, angle + 90, TextVAlign.Middle, textColor, true);
        }

        /// <summary>
        /// Draws the identifier box on the line, with the level text beside it, turned to read
        /// along the line. When an identifier is drawn, the level text moves one text height to the
        /// side, overlapping half the box. Without one, it moves 2 mm.
        /// </summary>
        private static void LabelIndividualSegment(RenderEntityEventArgs e, AirwayDirection direction, PelroZoLabelStyle routeIdentifierStyle, string routeIdentifier,
            Color limitsColor, string limitsText, PointF point, float angle, PelroZoPen linePen
        ) {
            
            float angleForLabel = (float) BearingUtilities.Normalize(angle);
            if (angleForLabel > 180)
                angleForLabel -= 180;
            angleForLabel -= 90;

            var labelPoint = routeIdentifier.Length == 0 ? Geometry.GetCirclePoint(point, ScaledRendering.MM(2), angleForLabel + 180) : point;

            if (routeIdentifier.Length != 0) {

                // Label uses a directional box             
                var font = e.Fonts.MediumFont;
                DrawDirectionalLabel(e.Context, routeIdentifier, point, angle, direction, font,
                    routeIdentifierStyle.BackColor, routeIdentifierStyle.ForeColor, routeIdentifierStyle.ForeColor);
                var size = e.Context.MeasureText(routeIdentifier, font);
                labelPoint = Geometry.GetCirclePoint(point, size.Height, angleForLabel + 180); // Overlap by half the box height

            }

            // A null limits text leaves only the identifier box.
            if (limitsText != null) {
                var font = e.Fonts.MediumFont;
                IndependentText.DrawRotatedLabel(e.Context, font, limitsText, labelPoint, angleForLabel, TextVAlign.Middle, limitsColor);
            }
        }

        /// <summary>
        /// A marker position at a section end, its kind, and an angle in degrees pointing outward
        /// from the section at that end.
        /// </summary>
        private struct RouteSegmentEnd {
            public PointF Point;
            public RouteSegmentEndMarkerType Type;
            public float Angle;
            public RouteSegmentEnd(PointF point, RouteSegmentEndMarkerType type, float angle) {
                Point = point;
                Type = type;
                Angle = angle;
            }
        }

        private enum RouteSegmentEndMarkerType {
            // Use this when it's joining two airways, which change at different angle
            Join,
            // Use this marker for other cases
            Cap
        }

    }

}
