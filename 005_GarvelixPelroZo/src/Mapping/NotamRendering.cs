/*
 * Draws one NOTAM on the chart, choosing how from its override representation. A route is drawn as
 * a dashed polyline, with an optional translucent band and optional chevrons. A set of positions
 * is drawn as crosses or obstacle icons. A reference to existing airspace draws nothing once it
 * resolves to at least one airspace. Every other case sends the NOTAM's own area through the
 * general airspace renderer, with wide-radius NOTAMs left unfilled. Route NOTAMs with certain
 * codes also get time labels parsed from the free text, and the route and position paths register
 * hit-test results with the event arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using ClipperLib;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Scraping;

namespace Garvelix.PelroZo.Mapping
{
    internal static class NotamRendering
    {
        public static void RenderNotam(RenderEntityEventArgs e, NotamDefaultAirspace notamAirspace, SkyDemonRenderSession state, float waypointScale, NotamMappingOptions notamMappingOptions, DataManager dataManager)
        {
            Notam notam = notamAirspace.Notam;
            NotamRepresentation representation = notam.OverrideRepresentation;
            // With no override, control falls straight through to the original geometry below.
            if (representation != null)
            {
                NotamRouteRepresentation routeRepresentation = representation as NotamRouteRepresentation;
                if (routeRepresentation != null)
                {
                    RenderNotamWithRouteRepresentation(e, notam, routeRepresentation, state.ChartRenderer);
                    return;
                }
                NotamPositionsRepresentation positionsRepresentation = representation as NotamPositionsRepresentation;
                if (positionsRepresentation != null)
                {
                    RenderNotamWithPositionsRepresentation(e, notam, positionsRepresentation, state.ChartRenderer);
                    return;
                }
                NotamReferenceToExistingAirspace existingAirspaceRef = representation as NotamReferenceToExistingAirspace;
                if (existingAirspaceRef != null)
                {
                    // Resolve is called only while the reference reports itself unresolved, and it
                    // uses the airspace and alteration managers from the supplied data manager.
                    if (!existingAirspaceRef.Resolved)
                    {
                        existingAirspaceRef.Resolve(dataManager.AirspaceManager, dataManager.AirspaceAlterationsManager);
                    }
                    // A null or empty result falls through to the original geometry, unless the
                    // code check below stops it.
                    if (existingAirspaceRef.Airspaces != null && existingAirspaceRef.Airspaces.Length > 0)
                    {
                        return; // drawn by ordinary airspace drawing in this case, do nothing
                    }
                    if (notam.Code2 == "CD")
                    {
                        // hopeless, can't draw at all.
                        return;
                    }
                }
            }
            // Reached in three cases: there is no override; a reference found no airspaces and the
            // second code is not the stopping one; or the override is of any other type.
            RenderNotamOriginalGeometry(e, notamAirspace, notamAirspace.Geometry, state, waypointScale, notamMappingOptions, dataManager, notam);
            // The extra marker is drawn after the area so that it sits on top of it.
            if (notam.Code1 == "WU" && notamAirspace.Geometry is CircleGeometry notamGeometry) // we special case an uninformative circle
            {
                var centreInViewspace = e.Projection.WorldToLocalPlatform(notamGeometry.Centre);
                // The edge point lies one radius away on bearing 0 from the centre, so the screen
                // distance between the two projected points is the circle's on-screen radius.
                var edgeInViewspace = e.Projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(notamGeometry.Centre, 0, notamGeometry.Radius));
                var drawingCircleRadius = ScaledRendering.MM(4);
                // The marker appears only when the on-screen circle is wider than the marker. With
                // a 4 mm marker radius, the projected radius must exceed 8 mm, so a small
                // zoomed-out circle gets no marker.
                if (PolygonUtilities.CalculateDistance(centreInViewspace, edgeInViewspace) > drawingCircleRadius * 2)
                {
                    var outerRingPen = ChartRenderer.CreateNotamPen(notam, ScaledRendering.MMPrecise(0.3f));
                    var outerRingSharedPen = new SkyDemonPen(outerRingPen.Color, outerRingPen.Thickness);
                    // The inner ring uses a transparent colour, so only the outer ring, in the
                    // NOTAM pen's colour and thickness, is visible.
                    var innerRingSharedPen = new SkyDemonPen(ColorUtility.Transparent, 1);
                    AircraftRendering.DrawPlanDrone(e.Context, centreInViewspace, 0, drawingCircleRadius, outerRingSharedPen, innerRingSharedPen, false, RectangleF.Empty, ColorUtility.Transparent);
                }
                
            }
        }

        /// <summary>
        /// Draws a NOTAM given as discrete points: an optional faint radius ring first, then a mark
        /// and a hit-test rectangle for each position.
        /// </summary>
        private static void RenderNotamWithPositionsRepresentation(RenderEntityEventArgs e, Notam notam, NotamPositionsRepresentation positionsRepresentation, ChartRenderer chartRenderer)
        {
            // Stroke width is one eighth of a nautical mile in pixels, at least 2 px, then capped
            // at 0.75 mm; the cap wins if it is below 2 px. At 40 px/NM this gives 5 px before the
            // cap.
            var minimalPossibleStrokeWidth = Math.Min(Math.Max((float)e.Projection.RoughPixelsPerNauticalMile * 0.125f, 2), ScaledRendering.MM(0.75f));
            var relatedPen = ChartRenderer.CreateNotamPen(notam, minimalPossibleStrokeWidth);
            // A null pen ends the method with nothing drawn and no hit-test results.
            if (relatedPen == null)
            {
                return;
            }
            if (positionsRepresentation.ShowRadius)
            {
                // The ring uses the pen colour at alpha 50 and is centred on the NOTAM's own
                // position and radius, not on the listed positions.
                SkyDemonPen radiationRingPen = e.Context.ConfigureSharedPen(ColorUtility.FromArgb(50, relatedPen.Color), minimalPossibleStrokeWidth);
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, Notam.CreateNotamLateralGeometry(notam.Position, notam.Radius), null, radiationRingPen);
            }

            // When the scale exceeds 1,000,000 the individual marks are skipped, but the radius
            // ring above has already been drawn.
            if (e.Projection.Scale > 1000000)
            {
                return;
            }

            foreach (EarthPosition position in positionsRepresentation.Positions)
            {
                PointF positionPoint = e.Projection.WorldToLocalPlatform(position);
                RectangleF hitTestBounds;

                // This code pair is drawn as an obstacle icon whose bottom centre stands on the
                // point, 5 mm tall and a third as wide.
                if (notam.Code1 == "OB" && notam.Code2 == "CE")
                {
                    var height = ScaledRendering.MM(5);
                    var width = height * 0.33f;
                    var obstructionBounds = new RectangleF(positionPoint.X - width / 2, positionPoint.Y - height, width, height);
                    ObstructionRendering.RenderIcaoObstruction(e.Context, obstructionBounds, chartRenderer.NotamObstructionRenderingStyle, true);
                    hitTestBounds = obstructionBounds;
                }
                else
                {
                    // Other positions get an X whose half-size is half a nautical mile in pixels,
                    // capped at 3 mm. The hit-test square is the X's bounding box, 2 × size on
                    // each side.
                    var size = Math.Min((float)e.Projection.RoughPixelsPerNauticalMile / 2, ScaledRendering.MM(3));
                    e.Context.DrawLine(relatedPen, new PointF(positionPoint.X - size, positionPoint.Y - size), new PointF(positionPoint.X + size, positionPoint.Y + size));
                    e.Context.DrawLine(relatedPen, new PointF(positionPoint.X + size, positionPoint.Y - size), new PointF(positionPoint.X - size, positionPoint.Y + size));
                    hitTestBounds = new RectangleF(positionPoint.X - size, positionPoint.Y - size, size * 2, size * 2);
                }
                
                
                e.AddResult(EntityRenderResult.CreateHitTestRectangle(e.Entity, hitTestBounds));
            }
        }

        /// <summary>
        /// Draws a NOTAM given as a route line: a band when it is wide enough, a dashed centre
        /// line, optional chevrons and, for some codes, time labels. It then registers the whole
        /// polyline for hit-testing.
        /// </summary>
        private static void RenderNotamWithRouteRepresentation(RenderEntityEventArgs e, Notam notam, NotamRouteRepresentation routeRepresentation, ChartRenderer chartRenderer)
        {
            PolylineGeometry routeGeometry = routeRepresentation.Geometry;
            var minimalPossibleStrokeWidth = Math.Min(Math.Max((float)e.Projection.RoughPixelsPerNauticalMile * 0.125f, 2), ScaledRendering.MM(0.75f));

            var relatedPen = ChartRenderer.CreateNotamPen(notam, 1);
            if (relatedPen == null)
            {
                return;
            }
            // A zero raw width means no band. Otherwise the band is drawn only when wider than
            // twice the outline width: 0.5 NM at 20 px/NM gives 10 px, which is drawn if the
            // outline is under 5 px.
            if (routeRepresentation.WidthRaw != 0)
            {
                float areaWidthInPixels = (float)e.Projection.RoughPixelsPerNauticalMile * routeRepresentation.WidthNm;
                if (areaWidthInPixels > minimalPossibleStrokeWidth * 2)
                {
                    SkyDemonPen brocadeLinePen = e.Context.ConfigureSharedPen(relatedPen, areaWidthInPixels);
                    // Alpha 64 keeps the band translucent, and round joins keep the thick stroke
                    // from spiking at sharp route corners.
                    brocadeLinePen.Color = Color.FromArgb(64, relatedPen.Color);
                    brocadeLinePen.RoundJoins = true;
                    MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, routeGeometry, null, brocadeLinePen);
                }
            }
            // The dashed outline is drawn after the band so it lies over it, and its projected
            // points are kept for the chevrons.
            SkyDemonPen outlinePen = e.Context.ConfigureSharedPen(relatedPen, minimalPossibleStrokeWidth);
            outlinePen.DashStyle = SkyDemonDashStyle.Dash;
            var result = MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, routeGeometry, null, outlinePen);
            // Chevrons need the route flag and a scale no coarser than 1,000,000, and their size
            // is three times the outline width.
            if (routeRepresentation.DirectionArrows && e.Projection.Scale <= 1000000)
            {
                DrawDirectionMarkers(e.Context, result, outlinePen, minimalPossibleStrokeWidth * 3);
            }

            if (relatedPen != null)
            {
                // DrawRedArrowsTimings gives up without drawing unless the coordinates in the text
                // match the route.
                if (notam.Code1 == "WV" || notam.Code1 == "WE")
                {
                    if (notam.Code2 == "LW")
                    {
                        DrawRedArrowsTimings(e.Context, e.RenderingEnvironment, e.Projection, routeGeometry, notam, e.Fonts.SmallFont, relatedPen);
                    }
                }
            }
                
            e.AddResult(EntityRenderResult.CreateHitTestPolylineGeometry(e.Entity, routeGeometry));
        }

        /// <summary>
        /// Places open chevrons along the projected line. GetPointsOnLine is given 25 mm and 12 mm
        /// spacing values and calls back with a location and a line angle for each point.
        /// </summary>
        private static void DrawDirectionMarkers(DrawingContext context, ReadOnlySpan<PointF> line, SkyDemonPen originalPen, float markerSize)
        {
            var markerColor = originalPen.Color;
            // A pen in this particular colour has its chevrons drawn in the fixed colour (255, 80,
            // 30) instead; pens of any other colour keep their own.
            if (markerColor == ChartRenderer.MagicRedArrowsColor)
            {
                markerColor = ColorUtility.FromArgb(255, 80, 30);
            }
            // Chevron strokes are at most 0.4 mm thick, however thick the outline pen is.
            SkyDemonPen arrowPen = new SkyDemonPen(markerColor, Math.Min(originalPen.Thickness, ScaledRendering.MM(0.4f)));
            PolygonUtilities.GetPointsOnLine(line, ScaledRendering.MM(25), ScaledRendering.MM(12), lp =>
            {
                // Each chevron is two strokes meeting at the location. Their ends lie 1.2 × marker
                // size away at the line angle ±135°, so the apex sits on the line.
                context.DrawLines(arrowPen,
                    PolygonUtilities.GetCirclePoint(lp.Location, markerSize * 1.2, lp.AngleAtPoint - 135),
                    lp.Location,
                    PolygonUtilities.GetCirclePoint(lp.Location, markerSize * 1.2, lp.AngleAtPoint + 135));
            });
        }

        private static void RenderNotamOriginalGeometry(RenderEntityEventArgs e, NotamDefaultAirspace notamAirspace, AreaGeometry geometry, SkyDemonRenderSession state, float waypointScale, NotamMappingOptions notamMappingOptions, DataManager dataManager, Notam notam)
        {
            // The single-element array means the loop body runs once, for the given geometry.
            var airspaces = new[] {geometry};
            foreach (var airspace in airspaces)
            {
                // radius of 15 NM is an approximate boundary between Approximate and Precise NOTAMs
                // attempt to render those approximate NOTAMS with edges only, so they are now obviously not precise
                AirspaceFillRule fillRule = (AirspaceFillRule)(-1);
                // Radius 20 gives NeverFill. Radius exactly 15 keeps the other value, because the
                // test is strictly greater than.
                if (notam.Radius > 15)
                {
                    fillRule = AirspaceFillRule.NeverFill;
                }
                AirspaceRendering.RenderAirspace(e, notamAirspace, airspace, state, waypointScale, fillRule, dataManager);
            }
        }
        
        /// <summary>
        /// Intersects the NOTAM area with the boundaries of every FIR it lists, returning the
        /// clipped pieces or null. shouldTryAgain stays true only when null comes from a listed FIR
        /// with no FIR-type airspace; it is false when clipping yields nothing or throws.
        /// </summary>
        private static AreaGeometry[] ClipNotamGeometryToFIRs(Notam notam, AreaGeometry geometry, AirspaceManager airspaceManager, Clipper clipper, out bool shouldTryAgain)
        {
            shouldTryAgain = true;
            List<AreaGeometry> firBoundaries = new List<AreaGeometry>();
            foreach (var fir in notam.ApplicableFirs)
            {
                int foundCount = 0;
                foreach (var firAirspace in airspaceManager.FindAirspacesByIdentifier(fir.Identifier))
                {
                    if (firAirspace.Type == AirspaceType.Fir)
                    {
                        firBoundaries.Add(firAirspace.Geometry);
                        foundCount++;
                    }
                }

                // One missing FIR abandons the whole clip rather than clipping against a partial
                // set of boundaries.
                if (foundCount == 0)
                    return null;
            }

            shouldTryAgain = false;

            List<AreaGeometry> result;
            
            try
            {
                // Clipping runs in a local Mercator projection centred on the NOTAM position at
                // scale 250,000.
                var projection = new MercatorProjection(96) { CentrePoint = notam.Position, Scale = 250000 };
                result = new List<AreaGeometry>(ClipperBridge.ClipTwoDimensionalGeometry(geometry, firBoundaries, projection, clipper));
                if (result.Count == 0)
                    return null;
            }
            catch
            {
                // Any clipping exception returns null, except when a debugger is attached, where
                // it is rethrown.
                if (Debugger.IsAttached)
                    throw;
                
                return null;
            }

            return result.ToArray();
        }
        
        private static void RenderNotamWithAlternateGeometry(RenderEntityEventArgs e, NotamDefaultAirspace notamAirspace, Geometry geometry, SkyDemonRenderSession state, float waypointScale, DataManager dataManager, NotamMappingOptions notamMappingOptions)
        {
            Notam notam = notamAirspace.Notam;
        }

        /// <summary>
        /// Labels each route point with a time found in the NOTAM's free text. The coordinates
        /// matched in the text must equal the route points one for one and in order, and each must
        /// be followed by a valid time; any mismatch draws nothing.
        /// </summary>
        private static void DrawRedArrowsTimings(DrawingContext context, MapRenderingEnvironment projectedDataCache, PortableProjection projection, PolylineGeometry line, Notam notam, Font font, SkyDemonPen pen)
        {
            var matches = ScrapingUtilities.FindCleanCoordinateMatches(notam.ItemE);
            if (matches.Length != line.Points.Length)
                return;

            TimeSpan[] timings = new TimeSpan[line.Points.Length];
            for (var i = 0; i < matches.Length; i++)
            {
                if (matches[i].Position != line.Points[i])
                    return;

                int positionAfter = matches[i].Index + matches[i].Length;
                // The text from the end of one match to the start of the next, or to the end for
                // the last match, is searched for that point's time. With 'A 1015 B', where A and
                // B are matches, A's segment is ' 1015 ', giving 10:15.
                string candidateText = i < matches.Length - 1 ? notam.ItemE.Substring(positionAfter, matches[i + 1].Index - positionAfter) : notam.ItemE.Substring(positionAfter);
                timings[i] = GetTimingFromCandidateText(candidateText);
                if (timings[i] == TimeSpan.MinValue)
                    return;
            }

            // Labels are placed in screen space, so the route is projected once here.
            var screenPositions = MapDrawingUtilities.ProjectPositions(projectedDataCache, projection, line);

            // The first label faces back along the first leg (+180°), and the last label continues
            // the last leg. An interior label sits perpendicular to the incoming leg, turned by
            // half the heading change, on the side set by the turn direction.
            for (var i = 0; i < timings.Length; i++)
            {
                PointF screenPosition = screenPositions[i];
                float rotation;
                if (i == 0)
                {
                    rotation = PolygonUtilities.GetAngleBetween(screenPositions[0], screenPositions[1]) + 180;
                }
                else if (i == screenPositions.Length - 1)
                {
                    rotation = PolygonUtilities.GetAngleBetween(screenPositions[screenPositions.Length - 2], screenPositions[screenPositions.Length - 1]);
                }
                else
                {
                    float angle1 = PolygonUtilities.GetAngleBetween(screenPositions[i - 1], screenPositions[i]);
                    float angle2 = PolygonUtilities.GetAngleBetween(screenPositions[i], screenPositions[i + 1]);
                    float delta = (float)BearingUtilities.GetDifference(angle1, angle2);
                    if (BearingUtilities.IsToTheLeftOf(angle1, angle2))
                    {
                        rotation = angle1 + 90 + delta / 2;
                    }
                    else
                    {
                        rotation = angle1 - 90 + delta / 2;
                    }
                }

                // The time is added to today's UTC date only so it can be formatted; only hours
                // and minutes come from the text.
                var text = FormattingOptions.Default.FormatTime(DateTime.UtcNow.Date.Add(timings[i]), false);

                var bounds = context.MeasureText(text, font);
                // The label centre is pushed out along the rotation by half the pen width, half
                // the text height and 1 mm, which clears the line.
                var locationPoint = PolygonUtilities.GetCirclePoint(screenPosition, pen.Thickness / 2 + bounds.Height / 2 + ScaledRendering.MM(1), rotation);
                using (var path = locationPoint.CreateRoundedRectangle(rotation, bounds.Width, bounds.Height, 1))
                {
                    context.DrawPath(path, new SkyDemonSolidBrush(ColorUtility.FromArgb(128, 255, 255, 255)), null);
                }
                IndependentText.DrawRotatedLabel(context, font, text, locationPoint, rotation, TextVAlign.Middle, ColorUtility.Black, true);
            }
        }

        /// <summary>
        /// Returns the first valid HHMM group, with hours 0–23 and minutes 0–59, skipping text in
        /// parentheses; MinValue means none was found. For ' (REF 0900) 2460 1130' it skips 0900,
        /// rejects 2460 and returns 11:30.
        /// </summary>
        private static TimeSpan GetTimingFromCandidateText(string candidateText)
        {
            for (int i = 0; i <= candidateText.Length - 4; i++)
            {
                if (IsTimingGroup(candidateText, i))
                {
                    int hour = int.Parse(candidateText.Substring(i, 2), CultureInfo.InvariantCulture);
                    int minute = int.Parse(candidateText.Substring(i + 2, 2), CultureInfo.InvariantCulture);
                    if (hour <= 23 && minute < 60)
                        return new TimeSpan(hour, minute, 0);
                }
                else if (candidateText[i] == '(')
                {
                    var j = candidateText.IndexOf(')', i + 1);
                    if (j != -1)
                    {
                        // Jumping to the closing bracket lets the loop's i++ resume just after it,
                        // while an unclosed '(' is read as ordinary text.
                        i = j;
                    }
                }
            }

            return TimeSpan.MinValue;
        }

        private static bool IsTimingGroup(string candidateText, int i)
        {
            if (i > candidateText.Length - 4)
                return false;
            // A group counts when four digits are followed by whitespace, a full stop or the end
            // of the text; the character before the group is not checked.
            bool leftOk = char.IsDigit(candidateText, i) && char.IsDigit(candidateText, i + 1) && char.IsDigit(candidateText, i + 2) && char.IsDigit(candidateText, i + 3);
            bool rightOk;
            if (i == candidateText.Length - 4)
            {
                rightOk = true;
            }
            else
            {
                rightOk = char.IsWhiteSpace(candidateText, i + 4) || candidateText[i + 4] == '.';
            }

            return leftOk && rightOk;
        }
    }
}
