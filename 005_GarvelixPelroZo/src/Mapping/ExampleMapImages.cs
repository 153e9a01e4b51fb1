/*
 * Produces small sample bitmaps of map entities for table views, and links double-tap centering
 * between the map and the virtual radar profile. ExampleMapImages keeps one
 * ExampleEntityImagesForSize per pixel size. CreateEntityImage picks a drawing routine by entity
 * type and runs it through CreateExampleImage, which wraps a new bitmap in an antialiased
 * DrawingContext. MapCenteringService is an event source, and both overlays subscribe to it and
 * raise it from their double-tap handlers. A request carrying a proximity (from the map) makes the
 * radar overlay mark matching route distances. A request with NaN proximity (from the radar) makes
 * the map overlay request a highlight.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    internal static class ExampleMapImages
    {
        // Utility

        public static Bitmap GetImageForTableView(Entity entity, int imageSize)
        {
            // Goes through the per-size cache rather than CreateEntityImage directly, so table
            // views share the bitmaps held for that size.
            return GetOrCreateEntityImage(entity, imageSize);
        }


        // Image Caching

        private static Dictionary<int, ExampleEntityImagesForSize> imageCacheForSize;

        public static Bitmap GetOrCreateEntityImage(Entity entity, int imageSize)
        {
            // The per-size object does the per-entity work; this method only selects or creates
            // the object for the requested size.
            return GetOrCreateImageCache(imageSize).GetOrCreateEntityImage(entity);
        }
        private static ExampleEntityImagesForSize GetOrCreateImageCache(int imageSize)
        {
            if (imageCacheForSize == null)
            {
                imageCacheForSize = new Dictionary<int, ExampleEntityImagesForSize>();
            }
            ExampleEntityImagesForSize result;
            // A miss builds the container for this size and stores it, so later calls with the
            // same size reuse it.
            if (!imageCacheForSize.TryGetValue(imageSize, out result))
            {
                result = new ExampleEntityImagesForSize(imageSize);
                imageCacheForSize[imageSize] = result;
            }
            return result;
        }

        #region Demo Geometries

        /// <summary>
        /// Sample entities with empty names and the same fixed position, used only as inputs when
        /// drawing legend-style images; their property initializers choose which symbol variant is
        /// drawn.
        /// </summary>
        public static readonly Aerodrome ExampleAirfield = new Aerodrome(String.Empty, EarthPosition.SkyDemon, null, String.Empty);
        public static readonly Aerodrome ExamplePrivateHeliport = new Aerodrome(String.Empty, EarthPosition.SkyDemon, null, String.Empty) { TrafficType = AirfieldPrimaryTrafficType.Heliport, FacilityType = AirfieldFacilityType.PrivateAerodrome };
        public static readonly Aerodrome ExampleHospitalHeliport = new Aerodrome(String.Empty, EarthPosition.SkyDemon, null, String.Empty) { TrafficType = AirfieldPrimaryTrafficType.Heliport, FacilityType = AirfieldFacilityType.Hospital };
        public static readonly Aerodrome ExampleMilitaryHeliport = new Aerodrome(String.Empty, EarthPosition.SkyDemon, null, String.Empty) { TrafficType = AirfieldPrimaryTrafficType.Heliport, FacilityType = AirfieldFacilityType.Military };

        public static readonly VisualReportingPoint ExampleVrp = new VisualReportingPoint(EarthPosition.SkyDemon, String.Empty, String.Empty, ReportingPointType.VisualReportingPoint, WaypointFlags.None, String.Empty);
        public static readonly VisualReportingPoint ExampleIrp = new VisualReportingPoint(EarthPosition.SkyDemon, String.Empty, String.Empty, ReportingPointType.Irp, WaypointFlags.None, String.Empty);

        public static readonly Town ExampleTown = new Town(String.Empty, EarthPosition.SkyDemon, TownImportance.Major);
        public static readonly RadioAid ExampleRadioAid = new RadioAid(String.Empty, String.Empty, EarthPosition.SkyDemon, RadioAidType.VorDme, 0, 0.0, 0.0m, 0.0);
        public static readonly Waypoint ExampleUserWaypoint = new UserWaypoint(String.Empty, String.Empty, EarthPosition.SkyDemon);

        /// <summary>
        /// A NOTAM-derived airspace built with the default geometry, so an airspace-shaped sample
        /// exists without a real area; the arguments only configure the sample.
        /// </summary>
        public static readonly AirspaceEntity ExampleNotamAirspace = NotamDefaultAirspace.CreateWithDefaultGeometry(new Notam(new NotamIdentifier(), IcaoEntity.GetIcaoEntity("EGTT"), "XX", "XX", NotamTraffic.All, NotamPurpose.DoWhatYouWant, NotamScope.Aerodrome, 0, 100, EarthPosition.SkyDemon, 9, "EGTT", DateTime.MinValue, DateTime.MaxValue, false, String.Empty, String.Empty, String.Empty, String.Empty));

        /// <summary>
        /// Tests entity types in order and the first match wins, so a type that matches more than
        /// one branch is drawn by the earlier branch. Unhandled types return null, so callers must
        /// allow for a missing image.
        /// </summary>
        public static Bitmap CreateEntityImage(Entity entity, int imageSize)
        {
            if (entity is Obstruction obstruction)
            {
                // Compute the bounds of the obstruction marker.
                int height = (int)(imageSize * .9);
                // The marker is 90% of the image tall and its width depends on the obstruction
                // type; for imageSize 32, height is (int)28.8 = 28.
                int width = (int)ObstructionRendering.GetObstructionWidth(obstruction.Type, height);
                // Centres the marker with integer division, e.g. imageSize 32 and width 10 give X
                // = 16 - 5 = 11 and Y = 16 - 14 = 2.
                RectangleF bounds = new RectangleF(
                    imageSize / 2 - width / 2,
                    imageSize / 2 - height / 2,
                    width, height
                );

                // Draw just that marker.
                return CreateExampleImage(imageSize, imageSize, (context, bounds2) =>
                {
                    // The symbol is anchored at the bottom centre of the precomputed bounds, not
                    // of the delegate's bounds2, which covers the whole image.
                    ObstructionRendering.DrawObstructionSymbol(context, obstruction, new PointF(bounds.X + bounds.Width / 2, bounds.Bottom), bounds.Width, bounds.Height, 10, ChartRenderer.Current, false);
                });
            }

            AirspaceEntity airspace = entity as AirspaceEntity;
            if (airspace != null)
            {
                // The inset rectangle leaves about 8.3% padding on each side; for imageSize 32 it
                // is (2.656, 2.656, 26.656, 26.656), which rounds to (3, 3, 27, 27).
                return CreateExampleImage(imageSize, imageSize, (context, bounds) =>
                {
                    // Fit the diagram to the BOUNDS with a little padding.
                    DrawExampleAirspace(context, airspace,
                        Rectangle.Round(new RectangleF(
                        imageSize * .083f, imageSize * .083f,
                        imageSize * .833f, imageSize * .833f)),
                        false
                    );
                });
            }

            AirwaySection routeSegment = entity as AirwaySection;
            if (routeSegment != null)
            {
                return CreateExampleImage(imageSize, imageSize, (context, bounds) =>
                {
                    // The heading from start to finish sets the line angle, so the sample line
                    // points the same way as the real segment.
                    double lineAngle = Garvelix.Mapping.GreatCircle.CalculateHeading(routeSegment.StartPosition, routeSegment.FinishPosition);
                    SkyDemonPen pen = ChartRenderer.Current.CreateRoutePen(routeSegment, 2f, 500000f);
                    // Both ends lie on a circle of radius half the image around the centre, at the
                    // heading and the heading minus 180, so the line crosses the full image
                    // through its centre.
                    context.DrawLine(pen,
                        PolygonUtilities.GetCirclePoint(new Point(imageSize / 2, imageSize / 2), imageSize * .5f, lineAngle),
                        PolygonUtilities.GetCirclePoint(new Point(imageSize / 2, imageSize / 2), imageSize * .5f, lineAngle - 180)
                    );
                });
            }

            SpotElevation spot = entity as SpotElevation;
            if (spot != null)
            {
                return CreateExampleImage(imageSize, imageSize, (context, bounds) =>
                {
                    int spotSizePixels = (int)SpotEntityRendering.GetSpotElevationSizePixels();
                    // Bounds is an integer Rectangle, so the centre uses integer division; a 32
                    // pixel image gives the point (16, 16).
                    PointF spotPoint = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
                    SpotEntityRendering.DrawSpotElevation(context, spotPoint, spotSizePixels, ChartRenderer.Current);
                });
            }

            WildlifeArea wildlifeArea = entity as WildlifeArea;
            if (wildlifeArea != null)
            {
                return CreateExampleImage(imageSize, imageSize, (context, bounds) =>
                {
                    // The wildlife area is drawn as a wildlife-sanctuary airspace built from its
                    // area geometry, from surface to unlimited, so it reuses the airspace drawing
                    // path. The cast needs the geometry to be an AreaGeometry.
                    AirspaceEntity airspaceStandIn = new AirspaceEntity(AirspaceType.WildlifeSanctuary, AirspaceClassification.Unknown, AirspaceActive.No, AirspaceApplicability.Unspecified, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, (AreaGeometry)wildlifeArea.Geometry, new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Unlimited));
                    DrawExampleAirspace(context, airspaceStandIn, Rectangle.Round(new RectangleF(
                        imageSize * .083f, imageSize * .083f,
                        imageSize * .833f, imageSize * .833f)),
                        false
                    );
                });
            }

            Waypoint waypoint = entity as Waypoint;
            if (waypoint != null)
            {
                return CreateExampleImage(imageSize, imageSize, (context, bounds) =>
                {
                    // The waypoint icon is scaled into the full image with no padding, unlike the
                    // airspace and POI branches.
                    SpotEntityRendering.DrawScaledWaypointIconInsideBounds(context, waypoint, Rectangle.Round(new RectangleF(0, 0, imageSize, imageSize)), ChartRenderer.Current);
                });
            }

            if (entity is PowerLineScenery)
            {
                return CreateExampleImage(imageSize, imageSize, (context, bounds) =>
                {
                    GeographyRendering.DrawExamplePowerLine(context, bounds, ChartRenderer.Current);
                });
            }

            PointOfInterest poi = entity as PointOfInterest;
            if (poi != null)
            {
                return CreateExampleImage(imageSize, imageSize, (context, bounds) =>
                {
                    // Fit the example POI icon into the bounds with some padding.
                    SkyDemonWaypointSymbol symbol = ChartRenderer.Current.CreateSymbolForEntity(poi);
                    // Shrinks each side by 15%, truncated; a 32 pixel image gives Inflate(-4, -4),
                    // leaving a 24 by 24 box at (4, 4).
                    bounds.Inflate((int)(-bounds.Width * .15), (int)(-bounds.Height * .15));
                    PointOfInterestRendering.RenderPointOfInterest(context, bounds, poi.Type, symbol);
                });
            }

            return null;
        }

        #endregion


        #region Rendering Routines

        /// <summary>
        /// The returned bitmap belongs to the caller. The Graphics and DrawingContext are disposed
        /// before returning, so the delegate must finish drawing during the call.
        /// </summary>
        public static Bitmap CreateExampleImage(int width, int height, DrawPreviewDelegate d)
        {
            Bitmap image = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(image))
            {
                // Antialiasing is set before the context is built, so every delegate draws with
                // smoothed lines and text.
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                using (DrawingContext context = new DrawingContext(graphics))
                {
                    // The delegate receives bounds at the origin with the full bitmap size, which
                    // is why the branches above can use either bounds or imageSize.
                    d(context, new Rectangle(0, 0, width, height));
                }
            }
            return image;
        }

        /// <summary>
        /// Draws the area first, then, when includeClass is true and the classification is known,
        /// puts the first letter of the classification's enum name over it.
        /// </summary>
        public static void DrawExampleAirspace(DrawingContext context, AirspaceEntity airspace, Rectangle bounds, bool includeClass)
        {
            DrawExampleAirspace(context, new[] { airspace }, bounds);

            if (airspace.Classification != AirspaceClassification.Unknown && includeClass)
            {
                String letter = airspace.Classification.ToString().Substring(0, 1);
                // The font is sized to fit the letter at half the bounds height; a null font means
                // nothing fit, and then no letter is drawn.
                using (Font font = IndependentText.CreateFontToFitWidth(context, FontSizing.ReadingFontFamily, bounds.Height * .5f, letter))
                {
                    if (font != null)
                    {
                        context.MeasureText(letter, font);
                        context.DrawText(letter, font, bounds, TextHAlign.Center, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.Transparent);
                    }
                }
            }
        }

        /// <summary>
        /// Styles every area using the first entry's pens and brushes, then draws all of them in a
        /// single projection fitted to their combined region. The array must hold at least one
        /// airspace with MultiplePointsGeometry.
        /// </summary>
        public static void DrawExampleAirspace(DrawingContext context, AirspaceEntity[] airspace, Rectangle bounds)
        {
            ChartRenderer chartRenderer = ChartRenderer.Current;
            // Outline width is 7% of the box width; for a 27 pixel box that is 1.89.
            float outlineThickness = bounds.Width * .07f;
            SkyDemonPen outlinePen = chartRenderer.CreateAirspaceOutlinePen(airspace[0], outlineThickness, AirspaceRenderFlags.None);
            if (outlinePen != null && outlinePen.DashStyle == SkyDemonDashStyle.CloseDots)
            {
                // Close-dotted outlines are thinned to 60% of that width, e.g. 1.89 becomes about
                // 1.13.
                outlinePen.Thickness *= .6f;
            }
            SkyDemonBrush fillBrush;
            AirspaceFillRule fillRule;
            fillBrush = chartRenderer.CreateAirspaceFillBrush(airspace[0], AirspaceRenderFlags.None, out fillRule);
            Color fillWashColor = Color.Empty;
            // For airspace that can be aggregated, the aggregate style fills gaps: its solid
            // colour becomes a wash when there is no fill brush, and its pen is used when there is
            // no outline pen.
            if (chartRenderer.CanAirspaceBeAggregated(airspace[0]))
            {
                float aggregateThickness;
                SkyDemonPen aggregatePen;
                SkyDemonBrush aggregateBrush = chartRenderer.CreateAirspaceAggregateBrush(airspace[0], outlineThickness, outlineThickness * 2f, AirspaceRenderFlags.None, out aggregateThickness, out aggregatePen);
                if (fillBrush == null && aggregateBrush is SkyDemonSolidBrush)
                {
                    fillWashColor = ((SkyDemonSolidBrush)aggregateBrush).Color;
                }
                if (outlinePen == null && aggregatePen != null)
                {
                    outlinePen = aggregatePen;
                }
            }

            // Combine geometries.
            SphereRegion clippingRegion = ((MultiplePointsGeometry)airspace[0].Geometry).ClippingRegion;
            for (int i = 1; i < airspace.Length; i++)
            {
                // Each area's clipping region is merged into one, so the projection below frames
                // all areas together.
                clippingRegion = SphereRegion.Union(clippingRegion, ((MultiplePointsGeometry)airspace[i].Geometry).ClippingRegion);
            }

            // Paired with Restore at the end, so the translate below does not leak into the
            // caller's context.
            context.Save();

            // Configure the presentation space.
            MercatorProjection projection = MercatorProjection.CreateProjectionFor(clippingRegion, 0, bounds.Size, ScaledRendering.DotsPerInch);
            context.Translate(bounds.X, bounds.Y);
            foreach (AirspaceEntity a in airspace)
            {
                // Fill.
                if (!fillWashColor.IsEmpty)
                {
                    // The wash is a thick stroke of 35% of the box width kept inside the path, so
                    // it shows as a coloured border band rather than a full fill.
                    context.StrokeInsidePath(MapDrawingUtilities.ConfigurePath(null, projection, (MultiplePointsGeometry)a.Geometry), context.ConfigureSharedPen(fillWashColor, bounds.Width * .35f));
                }

                // Outline.
                if (outlinePen != null && outlinePen.DashStyle == SkyDemonDashStyle.CloseDots)
                {
                    // Close-dotted outlines are stroked inside the path, so the dots stay within
                    // the shape's edge.
                    context.StrokeInsidePath(MapDrawingUtilities.ConfigurePath(null, projection, (MultiplePointsGeometry)a.Geometry), outlinePen);
                }
                else
                {
                    // Other styles draw fill and outline together; either may be null.
                    MapDrawingUtilities.DrawTwoDimensionalGeometry(context, null, projection, a.Geometry, fillBrush, outlinePen);
                }
            }


            context.Restore();
        }

        #endregion
    }

    internal class MapCenteringService
    {
        /// <summary>
        /// Raised with NaN proximity when a caller gives only a position, and with a distance in
        /// miles when it gives a search radius.
        /// </summary>
        public event EventHandler<MapCenterRequestedEventArgs> CenterOnPosition;

        protected virtual void OnCenterOnPosition(MapCenterRequestedEventArgs e)
        {
            if (CenterOnPosition != null)
            {
                CenterOnPosition(this, e);
            }
        }

        public void CallForCenter(EarthPosition position)
        {
            // NaN marks that there is no proximity; both overlays branch on double.IsNaN.
            OnCenterOnPosition(new MapCenterRequestedEventArgs(position, double.NaN));
        }
        public void CallForCenter(EarthPosition position, double proximityMiles)
        {
            OnCenterOnPosition(new MapCenterRequestedEventArgs(position, proximityMiles));
        }
    }

    internal class MapCenterRequestedEventArgs : EventArgs
    {
        private EarthPosition position;
        private double proximityMiles;

        /// <summary>
        /// The properties are read-only, so a handler cannot alter the request seen by later
        /// subscribers.
        /// </summary>
        public MapCenterRequestedEventArgs(EarthPosition position, double proximityMiles) { this.position = position; this.proximityMiles = proximityMiles; }

        public EarthPosition Position { get { return position; } }
        public double ProximityMiles { get { return proximityMiles; } }
    }

    /// <summary>
    /// Marks the route distances nearest a position chosen on the map, fades the marks over
    /// HIGHLIGHT_DURATION milliseconds, and turns a double tap on the profile into a position-only
    /// centre request.
    /// </summary>
    internal class MapCenteringVirtualRadarOverlay : VirtualRadarOverlay
    {
        MapCenteringService mapCentering;

        List<double> highlightDistances;
        IndependentTimer highlightTimer;
        DateTime highlightStart;
        /// <summary>
        /// Milliseconds; used both for fading in DrawForeground and for the removal check in the
        /// timer tick.
        /// </summary>
        int HIGHLIGHT_DURATION = 15000;

        public MapCenteringVirtualRadarOverlay(MapCenteringService mapCentering)
        {
            this.mapCentering = mapCentering;
            this.highlightDistances = new List<double>();
            // The 500 ms tick drives the fade redraws and the timeout check; it runs only while
            // highlights exist.
            this.highlightTimer = new IndependentTimer(TimeSpan.FromMilliseconds(500));
            highlightTimer.Tick += OnHighlightTimerTick;
            mapCentering.CenterOnPosition += OnCenterOnPosition;
        }

        void OnCenterOnPosition(object sender, MapCenterRequestedEventArgs e)
        {
            // NaN-proximity requests come from this overlay's own double tap and are ignored here,
            // so they do not highlight the tapped point again.
            if (VirtualRadar == null || VirtualRadar.Results == null || double.IsNaN(e.ProximityMiles)) return;

            List<double> positions = new List<double>();

            // Running sum of earlier leg lengths, so each match is turned into a distance from the
            // start of the route.
            double totalDistance = 0;
            foreach (CourseBase leg in VirtualRadar.Results.Parameters.Legs)
            {
                double crossTrackDistance;
                double crossTrackError = leg.CalculateCrossTrackError(e.Position, out crossTrackDistance);
                // Keeps a leg only if the position is within the proximity sideways and its
                // along-track distance falls within the leg. E.g. legs of 10 and 20 miles, and a
                // point 5 miles into the second leg with 0.2 miles cross-track and 0.5 proximity,
                // gives 15.
                if (Math.Abs(crossTrackError) <= e.ProximityMiles && crossTrackDistance >= 0 && crossTrackDistance <= leg.Distance)
                {
                    double headingToPosition = GreatCircle.CalculateHeading(leg.Start, e.Position);
                    // The heading from the leg start to the position must be within 90 degrees of
                    // the leg track, which keeps only points ahead of the leg start.
                    if (BearingUtilities.AreAnglesClose(leg.Track, headingToPosition, 90))
                    {
                        positions.Add(totalDistance + crossTrackDistance);
                    }
                }

                totalDistance += leg.Distance;
            }

            if (positions.Count > 0)
            {
                // Does nothing when no leg matched, so existing highlights stay as they are.
                HighlightDistances(positions);
            }
        }

        void OnHighlightTimerTick(object sender, EventArgs e)
        {
            // Once the duration has passed, highlights are cleared and the timer stopped, but one
            // more redraw still runs so the last marks disappear.
            if (DateTime.UtcNow > highlightStart.AddMilliseconds(HIGHLIGHT_DURATION))
            {
                RemoveHighlights();
            }
            SetNeedsDisplay();
        }

        /// <summary>
        /// Replaces any earlier highlights, restarts the fade clock and the timer, then scrolls the
        /// profile so a mark is visible. The distances are enumerated again by the scroll step.
        /// </summary>
        public void HighlightDistances(IEnumerable<double> distances)
        {
            highlightDistances.Clear();
            highlightDistances.AddRange(distances);
            highlightStart = DateTime.UtcNow;
            highlightTimer.IsEnabled = true;
            SetNeedsDisplay();
            EnsureAtLeastOneDistanceShowing(distances);
        }

        public void RemoveHighlights()
        {
            highlightDistances.Clear();
            highlightTimer.IsEnabled = false;
        }

        /// <summary>
        /// Highlights are route distances, so new results would leave them pointing at the wrong
        /// places.
        /// </summary>
        protected internal override void OnResultsChanged()
        {
            RemoveHighlights();
        }

        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            // Only double taps are claimed; every other gesture passes to other handlers.
            if (type == MapGestureType.DoubleTap) return true;

            return false;
        }
        public override void TouchDoubleTap(PointF point)
        {
            if (VirtualRadar != null && VirtualRadar.Results != null)
            {
                PointF localPoint = VirtualRadar.LocalToWorldCore(point);
                // An empty point from the conversion, or one beyond the route's total distance,
                // has no route position and is ignored.
                if (localPoint != PointF.Empty && localPoint.X < VirtualRadar.Results.Parameters.TotalDistance)
                {
                    EarthPosition position = VirtualRadar.Results.Parameters.GetPosition(localPoint.X);
                    if (position != EarthPosition.Unknown)
                    {
                        // Sent without proximity, so the map overlay highlights the position and
                        // this overlay's own handler skips it.
                        mapCentering.CallForCenter(position);
                    }
                }
            }
        }

        protected internal override void DrawForeground(DrawingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
        {
            if (highlightDistances.Count > 0)
            {
                // Fraction of the fade elapsed, clamped to 0..1; at 7500 ms alpha is (int)(255 *
                // 0.5) = 127, and at 15000 ms or later it is 0.
                double lifetime = (DateTime.UtcNow - highlightStart).TotalMilliseconds / HIGHLIGHT_DURATION;
                lifetime = Math.Min(Math.Max(lifetime, 0), 1);
                int alpha = (int)(255 * (1 - lifetime));

                Color baseColor = ColorUtility.FromArgb(alpha, ColorUtility.Yellow);
                Color hairColor = ColorUtility.FromArgb(alpha, ColorUtility.Black);

                foreach (double distance in highlightDistances)
                {
                    float x = VirtualRadar.WorldToLocalCore(distance, 0).X;
                    // Each mark sits at the route distance's local x, centred vertically in the
                    // clipping rectangle.
                    PointF position = new PointF(x, clippingRectangle.Top + clippingRectangle.Height / 2);

                    float size = ScaledRendering.MM(8);
                    RectangleF positionCircle = new RectangleF(position.X - size, position.Y - size, size * 2, size * 2);

                    SkyDemonPen pen1 = new SkyDemonPen(baseColor, ScaledRendering.MM(.5f), hairColor);
                    // An 8 mm radius circle with a yellow outline and a white fill at half the
                    // mark alpha, plus a full-height black vertical line at the exact distance.
                    context.DrawEllipse(positionCircle, new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(alpha * .5f), ColorUtility.White)), pen1);

                    SkyDemonPen pen2 = new SkyDemonPen(hairColor, Math.Max(ScaledRendering.MM(.25f), 1));
                    context.DrawLine(pen2, new PointF(position.X, clippingRectangle.Top), new PointF(position.X, clippingRectangle.Bottom));
                }
            }
        }

        /// <summary>
        /// First tries to centre all marks at once when their span fits in the visible width and
        /// the needed offset lies between 0 and the maximum offset. Otherwise it leaves the view
        /// alone if any mark is already in the window, and failing that animates to centre the
        /// first mark outside it.
        /// </summary>
        private void EnsureAtLeastOneDistanceShowing(IEnumerable<double> distances)
        {
            RectangleF area = RectangleF.Empty;
            foreach (double distance in distances)
            {
                float x = VirtualRadar.WorldToLocalCore(distance, 0).X;
                // Each distance is a 2 pixel wide box around its x, so a single mark still gives a
                // non-empty union.
                RectangleF point = new RectangleF(x - 1, 0, 2, 1);

                area = (area == RectangleF.Empty) ? point : RectangleF.Union(area, point);
            }

            if (area != RectangleF.Empty && area.Width <= VirtualRadar.HorizontalPixels)
            {
                // Offset that puts the middle of the span at the centre of the view; e.g. a span
                // from 400 to 500 with 300 visible pixels gives 450 - 150 = 300.
                float targetLocalTeleportX = area.X + area.Width / 2 - VirtualRadar.HorizontalPixels / 2;
                if (targetLocalTeleportX >= 0 && targetLocalTeleportX <= VirtualRadar.GetMaxXOffset())
                {
                    VirtualRadar.AnimateTo(targetLocalTeleportX, 1000);
                    return;
                }
            }

            // The visible slice of the profile, taken from the current horizontal offset and the
            // visible pixel width.
            Rectangle window = new Rectangle(
                VirtualRadar.Bounds.X + (int)VirtualRadar.XOffset,
                VirtualRadar.Bounds.Y,
                (int)VirtualRadar.HorizontalPixels,
                VirtualRadar.Bounds.Height
            );
            foreach (double distance in distances)
            {
                float x = VirtualRadar.WorldToLocalCore(distance, 0).X;
                RectangleF point = new RectangleF(x - 1, 0, 2, 1);
                if (point.Right >= window.Left && point.Left <= window.Right)
                {
                    return;
                }
            }
            foreach (double distance in distances)
            {
                float x = VirtualRadar.WorldToLocalCore(distance, 0).X;
                RectangleF point = new RectangleF(x - 1, 0, 2, 1);

                {
                    if (point.Right >= window.Left && point.Left <= window.Right)
                    {
                        continue;
                    }
                }

                // Found a possible distance to center.
                float x2 = point.X + point.Width / 2 - VirtualRadar.HorizontalPixels / 2;
                VirtualRadar.AnimateTo(x2, 1000);
                break;
            }
        }
    }

    /// <summary>
    /// Map overlay that turns a double tap into a centre request with a tap-sized search radius. It
    /// answers radar-side requests that have no proximity by asking the highlighting service to
    /// mark the position.
    /// </summary>
    internal class MapCenteringOverlay : MapOverlay
    {
        MapCenteringService mapCentering;
        MapHighlightingService highlightingService;

        public MapCenteringOverlay(MapCenteringService mapCentering, MapHighlightingService highlightingService)
        {
            this.mapCentering = mapCentering;
            this.highlightingService = highlightingService;
            // Places this overlay at layer 100 among the map overlays.
            this.Layer = 100;
            mapCentering.CenterOnPosition += OnCenterOnPosition;
        }

        void OnCenterOnPosition(object sender, MapCenterRequestedEventArgs e)
        {
            if (double.IsNaN(e.ProximityMiles))
            {
                // Highlights the point without zooming or scrolling the map. Requests that carry a
                // proximity come from this overlay's own tap and are left to the radar overlay.
                highlightingService.RequestHighlight(new HighlightRequestedEventArgs(e.Position, new PositionGeometry(e.Position)) { ZoomAndScrollMap = false });
            }
        }

        public override bool WouldLikeGesture(MapGestureType type, PointF location, object data)
        {
            if (type == MapGestureType.DoubleTap) return true;

            return false;
        }
        public override void TouchDoubleTap(PointF point)
        {
            EarthPosition position = Projection.LocalToWorldPlatform(point);

            // The proximity is the ground distance covered by HitTestSize pixels to the right of
            // the tap, so the radar search radius follows the map's zoom.
            double proximityMiles = GreatCircle.CalculateDistance(Projection.LocalToWorldPlatform(point), Projection.LocalToWorldPlatform(new PointF(point.X + ScaledRendering.HitTestSize, point.Y)));

            mapCentering.CallForCenter(position, proximityMiles);
        }

        /// <summary>
        /// Draws nothing; this overlay acts only through its gesture and event handlers.
        /// </summary>
        internal protected override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
        {

        }
    }
}
