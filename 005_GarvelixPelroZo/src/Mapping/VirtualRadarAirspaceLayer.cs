/*
 * Draws a side-on view of the airspaces a route passes through in the virtual radar, and remembers
 * each drawn shape for hit testing. Draw clears the hit-test list and calls DrawAirspaces.
 * DrawAirspaces drops airspaces that are out of view by route distance and by screen bounds, and
 * builds each remaining outline with GetPassedAirspaceGeometry. It then draws any alterations or
 * NOTAMs, and either fills the shape at once or collects it into a group. RenderAggregateAirspace
 * merges each group with a Clipper union and fills it as one outline. Tops and floors that follow
 * terrain are sampled from the en-route elevation tables, and a change to either options object
 * redraws the view.
 */
using ClipperLib;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    class VirtualRadarAirspaceLayer : VirtualRadarLayer
    {
        private readonly DataManager dataManager;
        private readonly MappingOptions mappingOptions;
        private readonly NotamMappingOptions notamMappingOptions;
        /// <summary>
        /// Each polygon drawn in the last Draw, in local pixels, paired with its AirspaceEntity.
        /// HitTest searches only this list, so it reflects the most recent render.
        /// </summary>
        private readonly List<KeyValuePair<PointF[], object>> inspectionObjects;

        public VirtualRadarAirspaceLayer(DataManager dataManager, MappingOptions mappingOptions, NotamMappingOptions notamMappingOptions)
        {
            this.dataManager = dataManager;
            this.mappingOptions = mappingOptions;
            this.notamMappingOptions = notamMappingOptions;
            this.inspectionObjects = new List<KeyValuePair<PointF[], object>>();
            this.DrawingOrder = 20;
        }

        protected internal override void Draw(VirtualRadarRenderingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
        {
            // Cleared first so hit testing never returns airspaces from an earlier frame or scroll
            // position.
            this.inspectionObjects.Clear();
            this.DrawAirspaces(context, clippingRectangle, printing);
        }

        private void DrawAirspaces(VirtualRadarRenderingContext context, RectangleF clippingRectangle, bool printing)
        {
            // Groups of aggregatable airspaces. Each group is keyed by its first member and drawn
            // as one merged outline after the loop.
            var airspaceAggregations = new List<List<PassedGeometryEntity<AirspaceEntity>>>();

            // Plot Airspaces
            double worldLeft = this.VirtualRadar.LocalToWorldCore(new PointF(clippingRectangle.X, 0)).X;
            // Local X maps to distance along the route, so the left and right edges of the
            // clipping rectangle give the visible distance range. The Y passed in does not matter
            // here.
            double worldRight = this.VirtualRadar.LocalToWorldCore(new PointF(clippingRectangle.Right, 0)).X;
            foreach (var airspaceProjection in this.VirtualRadar.Results.GeometryEntityResults)
            {
                // Check if it's in Range
                if (this.ShouldDisplayAirspace(airspaceProjection.Airspace))
                {
                    // Quick check on route distance: an airspace is kept when its span overlaps
                    // the visible range. For example, an airspace spanning 30–45 is kept for a
                    // view of 40–60.
                    if (airspaceProjection.EndsDistance >= worldLeft && airspaceProjection.BeginsDistance <= worldRight)
                    {
                        var cislo = GetPassedAirspaceGeometry(this.VirtualRadar, airspaceProjection);
                        // Second check on the actual pixel outline. It also drops shapes that
                        // overlap the view horizontally but lie entirely above or below it.
                        if (PolygonUtilities.GetPolygonBounds(cislo).IntersectsWith(clippingRectangle))
                        {
                            // Recorded before drawing, using the airspace's own outline even when
                            // it is later drawn only as part of a merged group.
                            this.inspectionObjects.Add(new KeyValuePair<PointF[], object>(cislo, airspaceProjection.Airspace));

                            bool isINALayer = ChartRenderer.Current.CanAirspaceBeAggregated(airspaceProjection.Airspace);
                            if (isINALayer)
                            {
                                AddAirspaceToAggregations(airspaceAggregations, airspaceProjection);
                            }
                            // Alterations are drawn for every visible airspace with a non-empty
                            // identifier, aggregated or not. They are skipped entirely when no
                            // DataManager was supplied.
                            if (airspaceProjection.Airspace.Identifier.Length > 0 && dataManager != null)
                            {
                                // Render airspace alterations or NOTAMs
                                var airspaceAlterations = dataManager.AirspaceAlterationsManager.
                                    FindAlterations(airspaceProjection.Airspace, false,
                                        notamMappingOptions);
                                if (airspaceAlterations != null)
                                {
                                    using (var airspaceAlterationsPath = new System.Drawing.Drawing2D.GraphicsPath())
                                    {
                                        airspaceAlterationsPath.AddPolygon(cislo);
                                        // no good reason to choose this diameter, other than it seems to look right...
                                        float diameter = AirspaceRendering.GetAirspaceAlterationThickness(1 /
                                            VirtualRadar.MilesPerPixel);

                                        // The thickness is derived from pixels per mile (1 /
                                        // MilesPerPixel), so it depends on the current zoom.
                                        AirspaceRendering.RenderAirspaceAlterations(context.Context, airspaceProjection.Airspace,
                                            airspaceAlterationsPath, diameter, airspaceAlterations);
                                    }
                                }
                            }
                            // An aggregatable airspace is not drawn on its own here; it is drawn
                            // once, as part of its merged group below. (The chart features are
                            // always VFR, IFR or radio, never none.)
                            if (!isINALayer)
                            {
                                // NaN when the elevation tables have no entries inside the
                                // airspace's span. Otherwise it is the highest terrain under the
                                // airspace, converted to a local Y and passed on to the fill.
                                float terrainElevation = this.FindHighestTerrainElevationBetween(airspaceProjection.BeginsDistance, airspaceProjection.EndsDistance);
                                float terrainElevationPoint = float.IsNaN(terrainElevation) == true ?
                                    float.NaN :
                                    this.VirtualRadar.WorldToLocalCore(0, terrainElevation).Y;

                                this.DrawAirspace(context, airspaceProjection.Airspace, cislo,
                                    isINALayer == true ? AirspaceEdgeDrawMode.IsBeingAggregated :
                                    AirspaceEdgeDrawMode.DrawNonAggregatedEdges,
                                    terrainElevationPoint);
                            }
                        }
                    }
                }
            }
            // Merged groups are drawn only after every airspace that is drawn on its own has been
            // handled in the loop above.
            if (airspaceAggregations.Count != 0)
            {
                // Pen sizes for the merged outlines come from fixed arguments here, not from the
                // current zoom.
                ChartRenderer.GetAirspacePenSizes(
                    ScaledRendering.MM(3.0f),
                    500000f,
                    out var defaultThinPenSize, out var defaultFillPenSize);
                this.RenderAggregateAirspace(context, airspaceAggregations,
                    defaultThinPenSize, defaultFillPenSize);
            }
        }

        /// <summary>
        /// Highest terrain elevation among entries whose route distance lies in [beginsDistance,
        /// endsDistance], or NaN if there are none. Both bounds are converted to leg-relative
        /// distances on the legs they fall on, and each leg is assumed sorted by distance so
        /// the scan stops at the first entry past the end.
        /// </summary>
        private float FindHighestTerrainElevationBetween(double beginsDistance, double endsDistance)
        {
            // NaN means no entry has been found yet. The first entry that qualifies replaces it,
            // and later ones are combined with Math.Max.
            float result = float.NaN;
            var legs = VirtualRadar.Results.Parameters.Legs;
            double beginsOnLeg, endsOnLeg;
            var beginsLeg = VirtualRadar.Results.Parameters.GetLegFromDistance(beginsDistance, out beginsOnLeg);
            var endsLeg = VirtualRadar.Results.Parameters.GetLegFromDistance(endsDistance, out endsOnLeg);
            // A bound that falls off the route (null leg) widens the search. A missing start
            // begins at leg 0 with no lower limit, and a missing end runs through the last leg
            // with no upper limit.
            int firstLeg = beginsLeg != null ? Array.IndexOf(legs, beginsLeg) : 0;
            int lastLeg = endsLeg != null ? Array.IndexOf(legs, endsLeg) : legs.Length - 1;
            if (beginsLeg == null)
            {
                beginsOnLeg = double.NegativeInfinity;
            }
            if (endsLeg == null)
            {
                endsOnLeg = double.PositiveInfinity;
            }
            // Math.Max guards against IndexOf returning -1. Legs strictly between the first and
            // last contribute every entry. For example, begins at 3 on leg 1 and ends at 5 on leg
            // 2 takes the leg 1 entries at 3 or more and the leg 2 entries up to 5.
            for (int legIndex = Math.Max(firstLeg, 0); legIndex <= lastLeg; ++legIndex)
            {
                foreach (var entry in VirtualRadar.Results.EnrouteElevations[legIndex])
                {
                    // Checked before the lower bound, so on the last leg the scan stops at the
                    // first entry past the end. When the first and last leg are the same, both
                    // limits apply.
                    if (legIndex == lastLeg && entry.Distance > endsOnLeg)
                    {
                        break;
                    }
                    else if (legIndex != firstLeg || entry.Distance >= beginsOnLeg)
                    {
                        result = float.IsNaN(result) == true ?
                            entry.Elevation :
                            Math.Max(result, entry.Elevation);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Searches the groups in order and compares only with each group's first member. The first
        /// group that accepts the airspace wins; if none does, a new one-member group is started.
        /// Group membership therefore depends on the order in which airspaces arrive.
        /// </summary>
        private static void AddAirspaceToAggregations(
            List<List<PassedGeometryEntity<AirspaceEntity>>> airspaceAggregations,
            PassedGeometryEntity<AirspaceEntity> airspaceProjection)
        {
            bool addedToAggregation = false;
            foreach (var aggregation in airspaceAggregations)
            {
                if (ChartRenderer.Current.IsAirspaceAggregateWith(aggregation[0].Airspace, airspaceProjection.Airspace))
                {
                    aggregation.Add(airspaceProjection);
                    addedToAggregation = true;
                    break;
                }
            }

            if (!addedToAggregation)
            {
                var newAggregation = new List<PassedGeometryEntity<AirspaceEntity>>();
                newAggregation.Add(airspaceProjection);
                airspaceAggregations.Add(newAggregation);
            }
        }

        private void RenderAggregateAirspace(
            VirtualRadarRenderingContext context,
            List<List<PassedGeometryEntity<AirspaceEntity>>> airspaceAggregations,
            float defaultThinPenSize, float defaultFillPenSize)
        {
            // One Clipper instance is reused and cleared for each group, so each union sees only
            // that group's paths.
            var clipper = new ClipperLib.Clipper();
            foreach (var aggregation in airspaceAggregations)
            {
                clipper.Clear();
                var subjPath = new List<List<IntPoint>>();
                foreach (var projection in aggregation)
                {
                    // Outlines are rebuilt here rather than taken from DrawAirspaces, then
                    // converted to Clipper's integer points.
                    var airspaceBoundary = GetPassedAirspaceGeometry(this.VirtualRadar, projection);
                    subjPath.Add(ClipperBridge.PointsToIntPoints(airspaceBoundary));
                }
                // Grows every polygon by 1.0 before the union, so shapes that only touch overlap
                // and merge into a single outline.
                subjPath = ClipperBridge.BufferPolygons(subjPath, 1.0f);
                clipper.AddPaths(subjPath, PolyType.ptSubject, true);
                List<List<IntPoint>> geomUnion = new List<List<IntPoint>>();
                // If the union fails, the whole group is skipped and nothing is drawn for those
                // airspaces.
                if (clipper.Execute(ClipType.ctUnion, geomUnion))
                {
                    var firstAirspace = aggregation[0].Airspace;
                    // Picks the airspace whose style drives the group. This is the first member,
                    // unless it is a CTR; then the first later non-CTR member replaces it and, no
                    // longer being a CTR, stays. For [CTR, TMA, CTR] the TMA is chosen; for [TMA,
                    // CTR] the TMA stays.
                    for (int i = 1; i < aggregation.Count; ++i)
                    {
                        // Give a CTR higher priority to determine rendering, if it's
                        // merged with an airspace of another type
                        if (firstAirspace.SubType == "CTR" &&
                            aggregation[i].Airspace.SubType != "CTR")
                        {
                            firstAirspace = aggregation[i].Airspace;
                        }
                    }

                    // Draws the merged rings with RectangleF.Empty as the bounds argument and the
                    // weekend-view flag from the mapping options.
                    AirspaceRendering.RenderAggregateAirspacePolygons(
                        context.Context,
                        ChartRenderer.Current,
                        firstAirspace,
                        geomUnion,
					    RectangleF.Empty, defaultThinPenSize, defaultFillPenSize, this.mappingOptions.WeekendView, context.LabelContext);

                    // Each union ring is filled separately in the chosen airspace's style, in
                    // aggregated edge mode, with NaN as the terrain point.
                    foreach (var geom in geomUnion)
                    {
                        PointF[] geomPoints = ClipperBridge.IntPointsToPoints(geom);
                        this.DrawAirspace(context, firstAirspace, geomPoints, AirspaceEdgeDrawMode.IsBeingAggregated,
                            float.NaN);
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can change how a single outline is filled. The factor 1 and the
        /// weekend-view flag are passed straight through.
        /// </summary>
        protected virtual void DrawAirspace(VirtualRadarRenderingContext context, AirspaceEntity airspace, PointF[] polygon,
            AirspaceEdgeDrawMode edgeDrawMode, float terrainElevationPoint)
        {
            AirspaceRendering.FillOrthographicAirspaceView(airspace, ChartRenderer.Current,
                context.Context, polygon, edgeDrawMode, this.mappingOptions.WeekendView, 1, terrainElevationPoint);
        }

        /// <summary>
        /// Virtual filter applied before any geometry is built. Returning false keeps the airspace
        /// out of drawing, aggregation, alterations and hit testing.
        /// </summary>
        protected virtual bool ShouldDisplayAirspace(AirspaceEntity airspace)
        {
            return AirspaceRendering.ShouldDisplayAirspaceInVirtualRadar(airspace, this.dataManager, this.mappingOptions,
                this.notamMappingOptions);
        }
        /// <summary>
        /// Builds a closed outline in local pixels: the top edge from route start to end, then the
        /// floor from end back to start. A flat airspace over route distance 10–20 gives four
        /// points: top at 10, top at 20, floor at 20, floor at 10. A top or floor that follows
        /// terrain is replaced by sampled points from GetBumpyAirspacePoints.
        /// </summary>
        public static PointF[] GetPassedAirspaceGeometry(VirtualRadarBase virtualRadar, PassedGeometryEntity<AirspaceEntity> passedAirspace)
        {
            const float OffsetPixels = 10;
            float offsetMM = ScaledRendering.MM(OffsetPixels);
            // Local Y of altitude 0 at distance 0. It is used below to find floors that lie
            // exactly on that line.
            float earthRadiusPixels = virtualRadar.WorldToLocalCore(0, 0).Y;

            PointF[] verticalPoints;
            {
                VerticalPosition airspaceVerticalPosition = passedAirspace.Airspace.VerticalGeometry.Top;
                VerticalPosition airspaceVerticalPositionMax = passedAirspace.Airspace.VerticalGeometry.TopMax;
                // A top, or its MAX companion, that follows terrain cannot be drawn as a straight
                // line, so it is sampled along the route instead.
                if (airspaceVerticalPosition.Type == VerticalPositionType.Terrain ||
                    (airspaceVerticalPositionMax != VerticalPosition.Invalid &&
                     airspaceVerticalPositionMax.Type == VerticalPositionType.Terrain))
                {
                    verticalPoints = GetBumpyAirspacePoints(virtualRadar, passedAirspace,
                        airspaceVerticalPosition, airspaceVerticalPositionMax);
                }
                else
                {
                    verticalPoints = new PointF[2];
                    verticalPoints[0] = virtualRadar.WorldToLocalCore(passedAirspace.BeginsDistance,
                        passedAirspace.Airspace.VerticalGeometry.Top.GetAltitude(0));
                    // Clamps the top so it is never more than the offset above the top edge of the
                    // view (smaller Y is higher). This keeps very high tops from producing
                    // coordinates far off screen.
                    verticalPoints[0].Y = Math.Max(verticalPoints[0].Y, -offsetMM);
                    // An airspace that starts at route distance 0 has its left edge pushed off
                    // screen by the offset, so no vertical edge is drawn at the route start.
                    if (passedAirspace.BeginsDistance == 0.0)
                    {
                        verticalPoints[0].X = -offsetMM;
                    }

                    verticalPoints[1] = virtualRadar.WorldToLocalCore(passedAirspace.EndsDistance,
                        passedAirspace.Airspace.VerticalGeometry.Top.GetAltitude(0));
                    verticalPoints[1].Y = Math.Max(verticalPoints[1].Y, -offsetMM);
                    // Likewise, an airspace that continues past the route end has its right edge
                    // pushed past it by the offset.
                    if (passedAirspace.EndsAfterRouteFinishes == true)
                    {
                        verticalPoints[1].X += offsetMM;
                    }
                }
            }

            PointF[] verticalPointsBottom;
            {
                VerticalPosition airspaceVerticalPosition = passedAirspace.Airspace.VerticalGeometry.Bottom;
                VerticalPosition airspaceVerticalPositionMax = passedAirspace.Airspace.VerticalGeometry.BottomMax;
                // A Surface floor is drawn as sea level, so it takes the flat branch unless the
                // MAX floor follows terrain.
                if (airspaceVerticalPosition == VerticalPosition.Surface)
                {
                    airspaceVerticalPosition = VerticalPosition.SeaLevel;
                }
                if (airspaceVerticalPosition.Type == VerticalPositionType.Terrain ||
                    (airspaceVerticalPositionMax != VerticalPosition.Invalid &&
                     airspaceVerticalPositionMax.Type == VerticalPositionType.Terrain))
                {
                    verticalPointsBottom = GetBumpyAirspacePoints(virtualRadar, passedAirspace,
                        airspaceVerticalPosition, airspaceVerticalPositionMax);
                    // Reversed so the sampled floor runs from end back to start, continuing the
                    // outline after the top edge.
                    Array.Reverse(verticalPointsBottom);
                }
                else
                {
                    verticalPointsBottom = new PointF[2];
                    verticalPointsBottom[0] = virtualRadar.WorldToLocalCore(passedAirspace.EndsDistance,
                        airspaceVerticalPosition.GetAltitude(0));
                    // A floor exactly on the altitude-0 line is pushed down by the offset, so the
                    // fill extends below that line instead of ending on it.
                    if (verticalPointsBottom[0].Y == earthRadiusPixels)
                    {
                        verticalPointsBottom[0].Y += offsetMM;
                    }
                    if (passedAirspace.EndsAfterRouteFinishes == true)
                    {
                        verticalPointsBottom[0].X += offsetMM;
                    }

                    verticalPointsBottom[1] = virtualRadar.WorldToLocalCore(passedAirspace.BeginsDistance,
                        airspaceVerticalPosition.GetAltitude(0));
                    if (verticalPointsBottom[1].Y == earthRadiusPixels)
                    {
                        verticalPointsBottom[1].Y += offsetMM;
                    }
                    if (passedAirspace.BeginsDistance == 0.0)
                    {
                        verticalPointsBottom[1].X = -offsetMM;
                    }
                }
            }

            // Joins the top points and then the floor points. The polygon closes implicitly from
            // the last floor point back to the first top point.
            PointF[] result = new PointF[verticalPoints.Length + verticalPointsBottom.Length];
            Array.Copy(verticalPoints, 0, result, 0, verticalPoints.Length);
            Array.Copy(verticalPointsBottom, 0, result, verticalPoints.Length, verticalPointsBottom.Length);

            return result;
        }

        /// <summary>
        /// Samples max((int)(span × 2), 2) points, evenly spaced from BeginsDistance to
        /// EndsDistance inclusive. For example, a span of 7.3 gives 14 points 7.3/13 apart, and a
        /// span of 0.4 still gives 2. Points are returned in local pixels, in increasing route
        /// distance.
        /// </summary>
        private static PointF[] GetBumpyAirspacePoints(VirtualRadarBase virtualRadar, PassedGeometryEntity<AirspaceEntity> passedAirspace,
            VerticalPosition verticalPosition, VerticalPosition verticalPositionMax)
        {
            // Take a point every half nm along the route.
            PointF[] result = new PointF[Math.Max((int)((passedAirspace.EndsDistance - passedAirspace.BeginsDistance) * 2), 2)];
            for (int i = 0; i < result.Length; ++i)
            {
                // Terrain stays 0 when the sample distance falls on no leg.
                double maxElevation = 0.0;
                // Find the leg that the distance is on.
                double distance = passedAirspace.BeginsDistance +
                    ((double)i / (result.Length - 1)) * (passedAirspace.EndsDistance - passedAirspace.BeginsDistance);
                double distanceOnLeg;
                var leg = virtualRadar.Results.Parameters.GetLegFromDistance(distance, out distanceOnLeg);
                if (leg != null)
                {

                    // Find the nearest enroute elevation entry to the distance
                    int legIndex = Array.IndexOf(virtualRadar.Results.Parameters.Legs, leg);
                    // Linear search for the nearest entry on this leg. When two distances are
                    // equal the earlier entry is kept, because only a strictly smaller error
                    // replaces the current one.
                    int entryIndex = -1;
                    double currentError = double.MaxValue;
                    var entries = virtualRadar.Results.EnrouteElevations[legIndex];
                    for (int j = 0; j < entries.Length; ++j)
                    {
                        var error = Math.Abs(entries[j].Distance - distanceOnLeg);
                        if (error < currentError)
                        {
                            currentError = error;
                            entryIndex = j;
                        }
                    }
                    maxElevation = entries[entryIndex].Elevation;
                }
                // Round the elevation up to the nearest foot.
                maxElevation = Math.Ceiling(maxElevation);
                // The terrain is passed as a whole number, so a position relative to terrain uses
                // the rounded-up ground height.
                double thisAltitude = verticalPosition.GetAltitude((int)maxElevation);

                // If there's a 'MAX', use the higher of the two altitudes.
                if (verticalPositionMax != VerticalPosition.Invalid)
                {
                    thisAltitude = Math.Max(thisAltitude, verticalPositionMax.GetAltitude((int)maxElevation));
                }

                result[i] = virtualRadar.WorldToLocalCore(distance, (float)thisAltitude);
            }

            return result;
        }

        /// <summary>
        /// Returns every airspace whose polygon from the last Draw contains the point, in drawing
        /// order, so overlapping airspaces all appear. The list is empty when nothing was drawn or
        /// nothing is hit.
        /// </summary>
        public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
        {
            var result = new List<object>();
            foreach (var item in this.inspectionObjects)
            {
                if (PolygonUtilities.PointInPolygon(item.Key, point))
                {
                    result.Add(item.Value);
                }
            }

            return result;
        }

        protected override void OnAddedToVirtualRadar()
        {
            // Subscribed on attach and unsubscribed on detach, so option changes stop invalidating
            // a layer that has left its view. The cast throws InvalidCastException if the NOTAM
            // options object is not a BufferedOptions.
            this.mappingOptions.OptionsChanged += this.OnMappingOptionsChanged;
            ((BufferedOptions)this.notamMappingOptions).OptionsChanged += this.OnMappingOptionsChanged;
        }

        protected override void OnRemovedFromVirtualRadar()
        {
            this.mappingOptions.OptionsChanged -= this.OnMappingOptionsChanged;
            ((BufferedOptions)this.notamMappingOptions).OptionsChanged -= this.OnMappingOptionsChanged;
        }

        private void OnMappingOptionsChanged(object sender, EventArgs e)
        {
            this.Invalidate();
        }
    }
}
