using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using ClipperLib;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Font = System.Drawing.Font;
using Rectangle = System.Drawing.Rectangle;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>Can be used to print a JourneyMap spanning more than one page.</summary>
    internal class ChartPrinting
    {
        /// <summary>
        /// Pages are built along the journey: each page's projection is cloned into
        /// PrintedChartPage, and its centre is moved forward until the page no longer shows new
        /// route points.
        /// </summary>
        private readonly Journey journey;
        private readonly double scale;
        private MercatorProjection projection;
        private readonly List<PrintedChartPage> pageConfigurations;

        /// <summary>
        /// The same MercatorProjection is reused and re-centred for every candidate, so each step
        /// sets CentrePoint and Scale again before using it.
        /// </summary>
        public ChartPrinting(Journey journey, double scale, float dpi)
        {
            this.journey = journey;
            this.scale = scale;

            pageConfigurations = new List<PrintedChartPage>();
            projection = new MercatorProjection(dpi) { Scale = scale };
        }

        public List<PrintedChartPage> PageConfigurations => pageConfigurations;

        /// <summary>
        /// Fills PageConfigurations for a page of the given client size, replacing any earlier
        /// result. The journey must have at least one leg, because Legs[0] gives the direction of
        /// the point placed before the start.
        /// </summary>
        public void Initialize(SizeF clientSize)
        {
            projection.ClientBounds = new RectangleF(0, 0, clientSize.Width, clientSize.Height);
            projection.CentrePoint = journey.Start.Position;
            projection.Scale = scale;

            // The smaller side of one page in arcminutes limits how far the points placed before
            // and after the route may reach.
            var viewPortMinimumSphericalDistance = Math.Min(projection.ClippingRegion.GetApproximateWidth(), projection.ClippingRegion.GetApproximateHeight()); // Arcminutes.
            double spacingSphericalDistance;
            // A larger scale value shows more ground per page, so the route is sampled more
            // densely. This keeps several sample points on every page: 1 arcminute up to 1:100000,
            // 0.5 up to 1:250000, and 0.25 above that.
            if (projection.Scale <= 100000)
            {
                spacingSphericalDistance = 1; // Arcminutes.
            }
            else if (projection.Scale <= 250000)
            {
                spacingSphericalDistance = .5; // Arcminutes.
            }
            else
            {
                spacingSphericalDistance = .25; // Arcminutes.
            }

            // We are building up the points along the journey in order to when the next centre point is.
            var includePositions = new List<EarthPosition>();
            {
                // We make one (faked) point before the journey start, along the journey. We do not want the
                // margin area of our first view port to start too close to the start of the journey. As one
                // would have no better way of knowing where the boundary was.
                const float OverMargin = 5f;
                // For example, a page 24 arcminutes across gives min(5, 24/6) = 4 arcminutes
                // behind the start.
                var overMargin = Math.Min(OverMargin, (float) viewPortMinimumSphericalDistance / 6f); // The largest over-margin width is bounded by a sixth of the view port size.
                // Subtracting 180 from the first leg's track gives the opposite direction, so this
                // point lies behind the start on the same line.
                var backPosition = GreatCircle.CalculatePosition(journey.Start.Position, journey.Legs[0].Track - 180, overMargin);
                var backCourse = new GreatCircle(backPosition, journey.Start.Position);
                includePositions.AddRange(backCourse.GetPositions(spacingSphericalDistance));
            }

            foreach (var leg in journey.AllLegs)
            {
                includePositions.AddRange(leg.GetPositions(spacingSphericalDistance));
            }

            // We make one (faked) point after the journey end, along the journey. We do not want the
            // margin area of our last view port to end too close to the end of the journey, as one
            // would have no better way of knowing where the boundary was.
            {
                // The heading comes from the last two sampled points, so the extra end point
                // continues the final direction of the route.
                var finalTrack = GreatCircle.CalculateHeading(includePositions[includePositions.Count - 2], includePositions[includePositions.Count - 1]);
                const float overMargin = 5f;
                var overMargin2 = Math.Min(overMargin, (float) viewPortMinimumSphericalDistance / 6f); // The largest over-margin width is bounded by a sixth of the view port size.
                var frontPosition = GreatCircle.CalculatePosition(includePositions[includePositions.Count - 1], finalTrack, overMargin2);
                var frontCourse = new GreatCircle(includePositions[includePositions.Count - 1], frontPosition);
                includePositions.AddRange(frontCourse.GetPositions(spacingSphericalDistance));
            }

            // And now we can loop round all view ports. Finding the maximum number of exposed points along
            // the journey for each port.
            var includeStartIndex = 0;
            // Each pass of the loop writes this before reading it, so the Unknown value is never
            // compared.
            var centrePoint = EarthPosition.Unknown;

            pageConfigurations.Clear();

            // The first page needs its own start. It uses the first sampled point, which lies
            // before the journey start, and the points visible from there.
            var firstPageCoverageIsDecided = true;
            while (includeStartIndex < includePositions.Count - 1) // We don't need to consider the faked final point inserted at the end of the journey. The loop will check out anyway.
            {
                if (firstPageCoverageIsDecided)
                {
                    // We set the first page to start with the journey start point.
                    centrePoint = includePositions[0];
                    projection.CentrePoint = centrePoint;
                    projection.Scale = scale;
                    // With the centre on the first point, this finds how far the route stays on
                    // the page. That index becomes the reference the first page's centre is then
                    // moved forward from.
                    includeStartIndex = GetLastDrawnPositionIndex(includePositions, projection, 0, Rectangle.Round(projection.ClientBounds));
                    firstPageCoverageIsDecided = false;

                    // We need to refine the first centre point, so that it holds most of the *remainder* of the journey.
                    centrePoint = FindNextCentrePosition(includePositions, projection, includeStartIndex, 0, Rectangle.Round(projection.ClientBounds), centrePoint);
                }
                else
                {
                    // After the first page, the count starts at the last point drawn, so each page
                    // overlaps the one before it by at least that point.
                    var newCentrePosition = FindNextCentrePosition(includePositions, projection, includeStartIndex, includeStartIndex, Rectangle.Round(projection.ClientBounds), centrePoint);
                    // A centre that does not move would produce the same page again, so the loop
                    // would never end.
                    if (newCentrePosition == centrePoint)
                    {
                        // If we are hanging to the same centre point, it means we're done. Abort abort abort.
                        // As any further adjustment would not improve anything, but leave us in an infinite loop,
                        // having an infinite number of pages to print ;)
                        return;
                    }

                    centrePoint = newCentrePosition;
                }

                // We have a our new proposed centre. Now we need to settle on a projection and find the last drawn journey position.
                // Then we keep doing it all over again ;)
                projection.CentrePoint = centrePoint;
                projection.Scale = scale;
                // Each page stores a cloned projection, because the working projection keeps being
                // re-centred after this. The page also stores the point its coverage starts from,
                // not its last drawn point, even though the field is named LastDrawnPosition.
                pageConfigurations.Add(new PrintedChartPage(projection.Clone(), includePositions[includeStartIndex], ColorUtility.GetNextColor()));

                var newLastDrawnPositionIndex = GetLastDrawnPositionIndex(includePositions, projection, includeStartIndex, Rectangle.Round(projection.ClientBounds));
                // If no further point fits on the page, the route cannot move forward, so building
                // stops to avoid an endless run of pages.
                if (newLastDrawnPositionIndex == includeStartIndex)
                {
                    // If we're hanging to the same position index, it means we're done. Abort abort abort.
                    // As any further adjustment would not improve anything, but leave us in an infinite loop,
                    // having an infinite number of pages to print ;)
                    return;
                }

                includeStartIndex = newLastDrawnPositionIndex;
            }
        }

        /// <summary>
        /// Returns the index of the last point in the unbroken run after startIndex that stays
        /// inside marginBounds. It returns startIndex itself when the very next point is already
        /// outside. Points are tested after rounding to whole pixels.
        /// </summary>
        private int GetLastDrawnPositionIndex(List<EarthPosition> includePositions, MercatorProjection projection, int startIndex, Rectangle marginBounds)
        {
            var lastDrawnPositionIndex = startIndex;
            for (var includePositionIndex = startIndex + 1; includePositionIndex < includePositions.Count; includePositionIndex++)
            {
                if (!marginBounds.Contains(Point.Round(projection.WorldToLocal(includePositions[includePositionIndex]))))
                {
                    // The point is outside of the port.
                    break;
                }

                // The point is within the port.
                lastDrawnPositionIndex = includePositionIndex;
            }

            // The last position index that is within the port, is the last drawn position index.
            return lastDrawnPositionIndex;
        }

        /// <summary>
        /// Tries centres moved from startPosition along the direction and length of each later
        /// route segment, and keeps the centre that shows the longest unbroken run of points from
        /// startIndex. It then checks whether centring on the bounding region of those points keeps
        /// all of them in view.
        /// </summary>
        private EarthPosition FindNextCentrePosition(List<EarthPosition> includePositions, MercatorProjection projection, int lastDrawnPositionIndex, int startIndex, Rectangle marginBounds, EarthPosition startPosition)
        {
            // The technique we use is to review every single point of the journey after the last drawn
            // position, shifting the centre along the heading of each segment, and to keep the centre
            // that exposes the greatest number of points. We then try to centre on the exposed points.
            var adjustedCentrePosition = startPosition;
            // Set to -1 so the first candidate is always accepted, even when it shows no points.
            var maxExposedPointCount = -1;
            for (var includePositionIndex = lastDrawnPositionIndex + 1; includePositionIndex < includePositions.Count; includePositionIndex++)
            {
                var includePosition = includePositions[includePositionIndex - 1];
                var followingIncludePosition = includePositions[includePositionIndex];
                var posssibleAdjustmentHeading = GreatCircle.CalculateHeading(includePosition, followingIncludePosition);
                var maximumCandidateCentreDistance = GreatCircle.CalculateDistance(includePosition, followingIncludePosition);
                // Every candidate is measured from the best centre found so far, so a good step
                // carries into the next one.
                var candidateCentrePosition = GreatCircle.CalculatePosition(adjustedCentrePosition, posssibleAdjustmentHeading, maximumCandidateCentreDistance);

                // How many more points would this expose?
                projection.CentrePoint = candidateCentrePosition;
                projection.Scale = scale;
                var exposedPointCount = GetExposedPointCount(includePositions, projection, marginBounds, startIndex);
                if (exposedPointCount > maxExposedPointCount)
                {
                    // This is the new high-score. This is the most desirable centre seen so far.
                    maxExposedPointCount = exposedPointCount;
                    adjustedCentrePosition = projection.CentrePoint;
                }
            }

            // Now, given the adjusted position, is there an optimum centring?
            projection.CentrePoint = adjustedCentrePosition;
            projection.Scale = scale;
            var exposedPositions = new List<EarthPosition>();
            // The region starts at the first point and grows to take in each point that is
            // visible.
            var exposedRegion = new SphereRegion(includePositions[startIndex]);
            for (var includePositionIndex = startIndex; includePositionIndex < includePositions.Count; includePositionIndex++)
            {
                if (!marginBounds.Contains(Point.Round(projection.WorldToLocal(includePositions[includePositionIndex]))))
                {
                    // This one's off the map.
                    break;
                }

                // This position is within the projection.
                // We add it and widen the region we need the centre of, to include this point as well.
                exposedPositions.Add(includePositions[includePositionIndex]);
                exposedRegion.AddRangePoint(includePositions[includePositionIndex]);
            }

            // We now have a new sphere region, which in itself might have a different centre.
            projection.CentrePoint = exposedRegion.Centre;
            projection.Scale = scale;
            // The bounding-region centre replaces the best candidate only when no visible point is
            // lost.
            if (AreAllPointsExposed(projection, exposedPositions, marginBounds))
            {
                // It already includes all points within the previous clipping region.
                // It is the better adjustment. We will go with that.
                adjustedCentrePosition = projection.CentrePoint;
            }

            return adjustedCentrePosition;
        }

        /// <summary>
        /// Returns true for an empty set of positions.
        /// </summary>
        private bool AreAllPointsExposed(MercatorProjection projection, IEnumerable<EarthPosition> positions, Rectangle marginBounds)
        {
            foreach (var position in positions)
            {
                if (!marginBounds.Contains(Point.Round(projection.WorldToLocal(position))))
                {
                    // This point is outside the margin bounds.
                    return false;
                }
            }

            // All points are within the margin bounds.
            return true;
        }

        /// <summary>
        /// Counts only the unbroken run of points inside the page, so a route that leaves the page
        /// and comes back does not count twice.
        /// </summary>
        private int GetExposedPointCount(List<EarthPosition> includePositions, MercatorProjection projection, Rectangle marginBounds, int startIndex)
        {
            // From the start index of list of points, return the number of exposed points in the clipping area.
            var exposedPointCount = 0;
            for (var includePositionIndex = startIndex; includePositionIndex < includePositions.Count; includePositionIndex++)
            {
                if (!marginBounds.Contains(Point.Round(projection.WorldToLocal(includePositions[includePositionIndex]))))
                {
                    // The point is outside of the port.
                    break;
                }

                // This point is exposed.
                exposedPointCount++;
            }

            return exposedPointCount;
        }

        /// <summary>
        /// Draws the base map, then the optional overlays, into bounds. Save/Restore keeps the clip
        /// and the translation from reaching the caller.
        /// </summary>
        public static void PrintMapInContext(DrawingContext context, Rectangle bounds, MercatorProjection projection, Font baseFont, PlanningServices planningServices, Trip trip, MapOverlay flightLog, DataManager dataManager, MappingOptions mappingOptions, Garvelix.Aviation.Managers.NotamMappingOptions notamMappingOptions, bool showGrid, bool showNorth, bool showScale, bool useWhiteInsteadOfSeaColor, bool useWhiteInsteadOfLandColor, AirfieldDetailRenderingOptions airfieldDetailRenderingOptions, TerrainTileDiskCache terrainTileDiskCache, ChartRenderer explicitChartRenderer = null)
        {
            context.Save();

            context.ClipToRect(bounds);
            // After this translation, the projection's local coordinates start at the top-left
            // corner of bounds.
            context.Translate(bounds.X, bounds.Y);

            var mapRenderer = new MapRenderer(dataManager.MapData);
            using (var aviationMapRenderer = new AviationMapRenderer(mapRenderer, dataManager, null, mappingOptions, notamMappingOptions, terrainTileDiskCache, true))
            {
                // The handler is only added to this local renderer, so when no renderer is passed
                // in, its own choice stands.
                aviationMapRenderer.Configure += (o, ea) =>
                {
                    if (explicitChartRenderer != null)
                    {
                        ea.ChartRenderer = explicitChartRenderer;
                    }
                };

                if (baseFont != null)
                {
                    aviationMapRenderer.explicitFontSize = FontSizing.GetSize(baseFont);
                }

                aviationMapRenderer.AirfieldDetailRenderingOptions = airfieldDetailRenderingOptions;

                aviationMapRenderer.CommonRenderer.UseWhiteInsteadOfSeaColor = useWhiteInsteadOfSeaColor;
                aviationMapRenderer.CommonRenderer.UseWhiteInsteadOfLandColor = useWhiteInsteadOfLandColor;

                mapRenderer.Render(context, new MapRenderJob(projection, MapRenderJobFlags.Printing, Size.Empty));
            }

            // Overlays are drawn into the clipped context.
            FontCache fontCache;
            if (baseFont != null)
            {
                fontCache = new FontCache(FontSizing.GetSize(baseFont));
            }
            else
            {
                fontCache = new FontCache(FontCache.DefaultFontSize);
            }

            // All overlays share one set of render arguments and one font cache, so text sizes
            // match across overlays.
            var drawMap = new OverlayRenderEventArgs(context, projection, new MapRenderingEnvironment(), fontCache, true, null);

            if (showGrid)
            {
                var grid = new MapGridOverlay();
                grid.Draw(drawMap, context, fontCache, true);
            }

            if (trip != null)
            {
                var tripOverlay = new RouteInteractionOverlay(planningServices, trip, dataManager, null, null, mappingOptions, null);

                tripOverlay.Draw(drawMap, context, fontCache, true);
            }

            if (flightLog != null)
            {
                flightLog.Draw(drawMap, context, fontCache, true);
            }

            if (showScale)
            {
                var scale = new MapScaleOverlay();
                scale.Draw(drawMap, context, fontCache, true);
            }

            if (showNorth)
            {
                var north = new NorthIndicatorOverlay();
                north.Draw(drawMap, context, fontCache, true);
            }

            // The font cache is disposed here by hand rather than in a using block, so an
            // exception thrown by an overlay would skip this call.
            fontCache.Dispose();

            context.Restore();
        }

        /// <summary>
        /// Draws one chart page: a title with the page number, the map, overlap bands for the pages
        /// just before and after, and a border in the page colour.
        /// </summary>
        public static void DrawChartPage(DrawingContext context, Rectangle marginBounds, int pageBorderSize, List<PrintedChartPage> pageConfigurations, int pageIndex, bool useWhiteInsteadOfSeaColor, SelectiveGeographyLoader geographyLoader, PlanningServices planningServices, Trip trip, DataManager dataManager, MappingOptions mappingOptions, Garvelix.Aviation.Managers.NotamMappingOptions notamMappingOptions, Font baseFont, TerrainTileDiskCache terrainTileDiskCache)
        {
            var page = pageConfigurations[pageIndex];
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }

            if (page.Projection == null)
            {
                throw new ArgumentNullException("page.Projection");
            }

            var title = Printing.GetPrintedJourneyTitle(planningServices);
            var subtitle = LanguageStrings.ButtonEnrouteCharts + " (" + (pageIndex + 1) + "/" + pageConfigurations.Count + ")";
            var declutter = mappingOptions.CurrentMappingOptions.FriendlyDeclutteringDescription;
            // DrawTitle takes marginBounds by ref and shrinks it, so the map gets only the space
            // left below the title.
            Printing.DrawTitle(context, dataManager, ref marginBounds, title, subtitle, useWhiteInsteadOfSeaColor, page.Projection.CentrePoint, declutter);

            // Adjust the margin bounds to allow for the page border and some padding between the border and the map.
            marginBounds.Inflate(-pageBorderSize, -pageBorderSize);

            // The ChartPrinting object calculated the projections without page title margins, so the
            // page projection is rebuilt from the stored client bounds, centre point and scale.
            var pageProjection = new MercatorProjection(ScaledRendering.DotsPerInch) { ClientBounds = page.Projection.ClientBounds, CentrePoint = page.Projection.CentrePoint, Scale = page.Projection.Scale };
            // Geography is loaded synchronously for this page's region before drawing starts.
            geographyLoader.LoadSync(pageProjection.ClippingRegion, (float) pageProjection.Scale);
            PrintMapInContext(context, marginBounds, pageProjection, baseFont, planningServices, trip, null, dataManager, mappingOptions, notamMappingOptions, true, false, true, useWhiteInsteadOfSeaColor, false, null, terrainTileDiskCache);

            // Draw an inset polygon for each other page, that covers the margin overlap of the margins with this page.
            context.Save();
            context.Translate(marginBounds.X, marginBounds.Y);
            // The clip uses the projection's own client bounds, not marginBounds, because the
            // context is already translated.
            context.ClipToRect(pageProjection.ClientBounds);
            // Only the neighbouring pages are marked, since route pages overlap only the pages
            // before and after them.
            foreach (var pageIndexOffset in new[] { -1, 1 })
            {
                var otherPageIndex = pageIndex + pageIndexOffset;
                if (otherPageIndex < 0 || otherPageIndex >= pageConfigurations.Count)
                {
                    continue;
                }

                var otherPage = pageConfigurations[otherPageIndex];
                if (otherPage == null)
                {
                    throw new ArgumentNullException("pages[j]");
                }

                // Reposition to match this page on our pages.
                var adjustedPolygonPages = PolygonUtilities.GetPolygonBounds(CreatePolygonFromRectangle(pageProjection, otherPage.Projection.ClippingRegion));
                // A wide band at half opacity with a thin solid line a fifth of its width drawn
                // over it marks the overlap in the neighbour's colour.
                float thickness = (int) ScaledRendering.MM(5f); // 5 MM.
                DrawRectangleInset(context, adjustedPolygonPages, new PelroZoPen(ColorUtility.FromArgb(128, otherPage.Color), thickness));
                DrawRectangleInset(context, adjustedPolygonPages, new PelroZoPen(otherPage.Color, thickness / 5));
            }

            context.Translate(-marginBounds.X, -marginBounds.Y);
            context.Restore();

            // Draw a border around the projection extents (slack margins cut)
            // Share the half of the border thickness with the margin overlap area.
            marginBounds.Inflate(pageBorderSize, pageBorderSize);
            DrawRectangleInset(context, marginBounds, new PelroZoPen(page.Color, pageBorderSize));
        }

        /// <summary>
        /// Draws the index page: the route over the area covered by all pages, with each page's
        /// outline and number. It needs at least one page, and trip must have a selected journey.
        /// </summary>
        public static void DrawSummaryPage(DrawingContext context, Rectangle marginBounds, int pageBorderSize, List<PrintedChartPage> pageConfigurations, bool useWhiteInsteadOfSeaColor, SelectiveGeographyLoader geographyLoader, PlanningServices planningServices, Trip trip, DataManager dataManager, MappingOptions mappingOptions, Garvelix.Aviation.Managers.NotamMappingOptions notamMappingOptions, Font baseFont, TerrainTileDiskCache terrainTileDiskCache)
        {
            // Draw summary title.
            var title = Printing.GetPrintedJourneyTitle(planningServices);
            var declutter = mappingOptions.CurrentMappingOptions.FriendlyDeclutteringDescription;
            // The title uses the position stored on the last page, which is where that page's
            // coverage starts.
            var latestPosition = pageConfigurations[pageConfigurations.Count - 1].LastDrawnPosition;
            Printing.DrawTitle(context, dataManager, ref marginBounds, title, "Chart Index", useWhiteInsteadOfSeaColor, latestPosition, declutter);

            // Adjust the margin bounds to allow for the page border and some padding between the border and the map.
            marginBounds.Inflate(-pageBorderSize, -pageBorderSize);

            // Find the union of all the page bounds.
            var unionPageClippingRegion = new SphereRegion(trip.SelectedJourney.Start.Position);
            foreach (var page in pageConfigurations)
            {
                unionPageClippingRegion = SphereRegion.Union(unionPageClippingRegion, page.Projection.ClippingRegion);
            }

            // The index page projection is fitted to the union of all pages within the margin bounds.
            var pageProjection = MercatorProjection.CreateProjectionFor(unionPageClippingRegion, 5, marginBounds.Size, ScaledRendering.DotsPerInch);
            geographyLoader.LoadSync(pageProjection.ClippingRegion, (float) pageProjection.Scale);
            PrintMapInContext(context, marginBounds, pageProjection, baseFont, planningServices, trip, null, dataManager, mappingOptions, notamMappingOptions, true, false, true, useWhiteInsteadOfSeaColor, false, null, terrainTileDiskCache);

            DrawIndexPageOverlays(context, marginBounds, pageBorderSize, pageProjection, pageConfigurations);

            // Draw a border around the projection extents (slack margins cut)
            // Share the half of the border thickness with the margin overlap area.
            marginBounds.Inflate(pageBorderSize, pageBorderSize);
            DrawRectangleInset(context, marginBounds, new PelroZoPen(ColorUtility.Gray, pageBorderSize));
        }

        public static void DrawIndexPageOverlays(DrawingContext context, Rectangle marginBounds, int pageBorderSize, MercatorProjection projection, List<PrintedChartPage> pageConfigurations)
        {
            // Draw overlays:
            // - Draw white masks over the index page for areas that are not included on any page.
            // - Draw coloured polygons on top of the index page for each individual page (with a page number).
            context.Translate(marginBounds.X, marginBounds.Y);
            // Clipper works in whole-number coordinates, so the client rectangle is converted
            // before clipping.
            var clientBoundsInClipperCoordinates = ClipperBridge.PointsToIntPoints(new[] {
                new PointF(projection.ClientBounds.X, projection.ClientBounds.Y),
                new PointF(projection.ClientBounds.Right, projection.ClientBounds.Y),
                new PointF(projection.ClientBounds.Right, projection.ClientBounds.Bottom),
                new PointF(projection.ClientBounds.X, projection.ClientBounds.Bottom)});

            // Initialise the clipper object with the page margin bounds that all pages must be attributed to.
            var clipper = new Clipper();
            clipper.AddPath(clientBoundsInClipperCoordinates, PolyType.ptSubject, true);

            // Get the page clipping regions and add them as polygons to the Clipper object.
            foreach (var page in pageConfigurations)
            {
                clipper.AddPath(ClipperBridge.PointsToIntPoints(CreatePolygonFromRectangle(projection, page.Projection.ClippingRegion)), PolyType.ptClip, true);
            }

            // Clip (without union - so we get back outlines for the individual areas that will have masks drawn, not the union of the areas; therefore clipping).
            var xorSolution = new List<List<IntPoint>>();
            // With the whole page as the subject and the pages as clip paths, XOR leaves the areas
            // covered by none of the pages. These are the areas masked in translucent white. Where
            // pages cover something outside the client bounds, that is returned as well.
            clipper.Execute(ClipType.ctXor, xorSolution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);

            // Draw the solution inside a clipping layer, translated to the page offset.
            context.Save();
            var brushMask = new PelroZoSolidBrush(ColorUtility.FromArgb(160, ColorUtility.White));
            using (var path = new GraphicsPath())
            {
                foreach (var polygonPath in xorSolution)
                {
                    path.AddPolygon(ClipperBridge.IntPointsToPoints(polygonPath));
                }

                context.DrawPath(path, brushMask);
            }

            context.Restore();

            // Draw page polygons on top of the index page.
            for (var pageIndex = 0; pageIndex < pageConfigurations.Count; pageIndex++)
            {
                var pageNumber = (pageIndex + 1).ToString();
                var page = pageConfigurations[pageIndex];

                // Draw the polygon.
                DrawPagePolygonOnIndexPage(context, projection, page, pageNumber, pageBorderSize);
            }

            context.Translate(-marginBounds.X, -marginBounds.Y);
        }

        private static void DrawPagePolygonOnIndexPage(DrawingContext context, MercatorProjection projection, PrintedChartPage page, string pageNumber, int pageBorderSize)
        {
            var polygonOnIndexPage = PolygonUtilities.GetPolygonBounds(CreatePolygonFromRectangle(projection, page.Projection.ClippingRegion));

            // Draw the border.
            var pageColor = page.Color;
            var thickness = (float) pageBorderSize;
            DrawRectangleInset(context, polygonOnIndexPage, new PelroZoPen(pageColor, thickness) { RoundJoins = false });
            // Each band is drawn inside the one before, so the three borders never overlap.
            polygonOnIndexPage.Inflate(-thickness, -thickness);

            // Draw the inner border.
            thickness = (float)(pageBorderSize * 1.5);
            DrawRectangleInset(context, polygonOnIndexPage, new PelroZoPen(ColorUtility.FromArgb(128, pageColor), thickness) { RoundJoins = false });
            polygonOnIndexPage.Inflate(-thickness, -thickness);

            // Draw the page number.
            // Find the largest font for 25% of the horizontal width, and the largest font for 50% of the vertical height, and then use whichever is more constrained of these two fonts.
            float fontSizeByWidth, fontSizeByHeight;
            try
            {
                // The sizes are measured with a single digit, so page numbers with more digits can
                // be wider than the share allotted for them.
                using (var fontByWidth = IndependentText.CreateFontToFitWidth(context, FontSizing.ReadingFontFamily, FontStyle.Bold, polygonOnIndexPage.Width * .25f, "2"))
                {
                    fontSizeByWidth = fontByWidth.Size;
                }

                using (var fontByHeight = IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, FontStyle.Bold, polygonOnIndexPage.Height * .5f, "2"))
                {
                    fontSizeByHeight = fontByHeight.Size;
                }
            }
            catch(NullReferenceException)
            {
                return;
            }

            using (var font = FontSizing.CreateReadingFont(Math.Min(fontSizeByWidth, fontSizeByHeight), FontStyle.Bold))
            {
                var textSize = context.MeasureText(pageNumber, font);
                var textBounds = Rectangle.Round(new RectangleF(polygonOnIndexPage.Right - textSize.Width, polygonOnIndexPage.Bottom - textSize.Height, textSize.Width, textSize.Height));

                // Draw a white outline.
                var offset = (int) ScaledRendering.MM(0.5f); // 0.5mm.
                // Drawing the number four times at diagonal offsets leaves a white outline, so it
                // stays readable over map detail.
                foreach (var offsetPoint in new[]
                {
                    new Size(-offset, -offset),
                    new Size(offset, -offset),
                    new Size(offset, offset),
                    new Size(-offset, offset)
                })
                {
                    var unchartedOffsetPageNumberRectangle = new Rectangle(textBounds.X + offsetPoint.Width, textBounds.Y + offsetPoint.Height, textBounds.Width, textBounds.Height);
                    context.DrawText(pageNumber, font, unchartedOffsetPageNumberRectangle, TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.White, ColorUtility.Transparent);
                }

                // Draw the main text in the colour of the page.
                context.DrawText(pageNumber, font, textBounds, TextHAlign.Center, TextVAlign.Middle, false, pageColor, ColorUtility.Transparent);
            }
        }

        /// <summary>
        /// Turns the corners of a region into points on this projection, clockwise from the
        /// north-west corner. The coordinate group is centred on the region so that longitudes are
        /// handled consistently around its centre.
        /// </summary>
        private static PointF[] CreatePolygonFromRectangle(MercatorProjection projection, SphereRegion clippingRegion)
        {
            projection.EnterCoordinateGroup(clippingRegion.Centre, false);
            var polygon = new []
            {
                projection.WorldToLocal(new EarthPosition(clippingRegion.LongitudeStart, clippingRegion.FurthestNorth)),
                projection.WorldToLocal(new EarthPosition(clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan, clippingRegion.FurthestNorth)),
                projection.WorldToLocal(new EarthPosition(clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan, clippingRegion.FurthestSouth)),
                projection.WorldToLocal(new EarthPosition(clippingRegion.LongitudeStart, clippingRegion.FurthestSouth))
            };
            projection.LeaveCoordinateGroup();
            return polygon;
        }

        /// <summary>
        /// Pulls the rectangle in by half the pen width, so the stroke stays fully inside bounds.
        /// </summary>
        private static void DrawRectangleInset(DrawingContext context, RectangleF bounds, PelroZoPen pen)
        {
            bounds.Inflate(-pen.Thickness / 2, -pen.Thickness / 2);
            context.DrawRectangle(bounds, (PelroZoBrush) null, pen);
        }
    }

    /// <summary>
    /// LastDrawnPosition holds the route point where the page's coverage starts.
    /// </summary>
    internal class PrintedChartPage
    {
        public MercatorProjection Projection;
        public EarthPosition LastDrawnPosition;
        public Color Color;

        public PrintedChartPage(MercatorProjection projection, EarthPosition lastDrawingPosition, Color color)
        {
            Projection = projection;
            LastDrawnPosition = lastDrawingPosition;
            Color = color;
        }
    }
}
