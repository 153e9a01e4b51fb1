/*
 * Draws visual reporting points on the map overlay and answers hit tests against their last drawn
 * positions. Draw clears the stored rectangles and queries the clipping manager for the visible
 * region. It keeps only VisualReportingPoint entities that pass the entity cull, the
 * mapping-option cull and a type filter. Each kept point is drawn as a symbol, labelled when a
 * label style applies, and recorded both for HitTest and in the frame's render results.
 */
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping;

internal class WaypointAerialOverlay : MapOverlay
{
    // Currently showing waypoints.
    private readonly List<KeyValuePair<Waypoint, RectangleF>> showingWaypoints;

    private readonly DataManager dataManager;
    /// <summary>
    /// Provides the entities that fall within the current clipping region and scale.
    /// </summary>
    private readonly EarthClippingManager clippingManager;
    /// <summary>
    /// Controls per-waypoint culling through ShouldCullPositionedEntity.
    /// </summary>
    private readonly MappingOptions mappingOptions;

    /// <summary>
    /// Creates a new WaypointAerialOverlay.
    /// </summary>
    /// <param name="dataManager">Data manager.</param>
    /// <param name="clippingManager">Clipping manager.</param>
    /// <param name="mappingOptions">Mapping options.</param>
    public WaypointAerialOverlay(DataManager dataManager, EarthClippingManager clippingManager, MappingOptions mappingOptions)
    {
        this.dataManager = dataManager;
        this.clippingManager = clippingManager;
        this.mappingOptions = mappingOptions;

        // Empty until the first Draw, so earlier hit tests find nothing.
        showingWaypoints = [];
    }

    /// <inheritdoc />
    public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
    {
        // Every stored waypoint whose rectangle contains the point is returned, so overlapping
        // symbols yield several results and a miss yields an empty list.
        List<Waypoint> hitWaypoints = [];

        foreach (KeyValuePair<Waypoint, RectangleF> pair in showingWaypoints)
        {
            if (pair.Value.Contains(point))
            {
                hitWaypoints.Add(pair.Key);
            }
        }

        return hitWaypoints;
    }

    /// <summary>
    /// Draws the waypoints.
    /// </summary>
    protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
    {
        // Clearing first stops stale rectangles from a previous frame answering hit tests.
        showingWaypoints.Clear();

        // Assemble a list of waypoints that we should be drawing.
        List<VisualReportingPoint> showWaypoints = [];
        float pixelSizeUnscaled = ScaledRendering.MM(1); // We need a semi-constant size for culling.
        // These two culling sizes are computed the same way as in the airfield overlay and passed
        // to both the region query and ShouldCull.
        float dotSize = pixelSizeUnscaled / ScaledRendering.DotsPerInch * (float)e.Projection.Scale / 72913.4f;

        foreach (Entity entity in clippingManager.GetEntities(e.Projection.ClippingRegion, e.Projection.Scale, pixelSizeUnscaled, dotSize))
        {
            if (!entity.ShouldCull(e.Projection.ClippingRegion, e.Projection.Scale, pixelSizeUnscaled, dotSize))
            {
                // All three checks must pass. The pattern match also drops any entity that is not
                // a VisualReportingPoint.
                if (entity is VisualReportingPoint waypoint
                    && !mappingOptions.ShouldCullPositionedEntity(waypoint)
                    && this.ShouldFeatureOnAerialOverlay(waypoint))
                {
                    showWaypoints.Add(waypoint);
                }
            }
        }

        // Render the waypoints.
        foreach (VisualReportingPoint waypoint in showWaypoints)
        {
            // The symbol size depends only on the reporting-point type, not on the map scale.
            int size = (int)SpotEntityRendering.GetReportingPointSizePixels(waypoint.Type);
            Point p = e.Projection.WorldToLocalPlatform(waypoint.Position).Round();
            // The rectangle is centred on the rounded point using integer halves. For example, a
            // size of 9 at (50,50) gives x = y = 46 and a width of 9.
            Rectangle r = new(p.X - size / 2, p.Y - size / 2, size, size);

            SpotEntityRendering.DrawReportingPointSymbol(e.Context, r, waypoint.Type, waypoint.Flags, ChartRenderer.Current);
            // The hit-test list stores the rectangle after EnsureHitTestSize, while
            // EntityRenderResults receives the unmodified one.
            showingWaypoints.Add(new KeyValuePair<Waypoint, RectangleF>(waypoint, ScaledRendering.EnsureHitTestSize(r)));
            PelroZoLabelStyle ls = ChartRenderer.Current.GetEntityLabelStyle(waypoint, e.Projection.Scale, e.Printing);
            if (!ls.IsEmpty)
            {
                // The label text is FriendlyNameAndIdentifier, aligned as a point label on the
                // symbol rectangle.
                string label = waypoint.FriendlyNameAndIdentifier;
                MapRequestedLabel renderLabel = new(label, NativeMap.AdjustLabelStyle(ls), MapLabelAlignmentStrategy.CreatePoint(r));
                e.LabelContext.AddLabel(renderLabel);
            }
            e.EntityRenderResults.Add(EntityRenderResult.CreateHitTestRectangle(waypoint, r));
        }
    }

    /// <summary>
    /// Checks whether a waypoint should be shown on the aerial overlay.
    /// </summary>
    /// <param name="waypoint">Waypoint.</param>
    private bool ShouldFeatureOnAerialOverlay(VisualReportingPoint waypoint)
    {
        // Mandatory, discretionary, intersection and holding points are shown. Every other
        // reporting-point type returns false and is left off this overlay.
        switch (waypoint.Type)
        {
            case ReportingPointType.Mandatory:
            case ReportingPointType.Discretionary:
            case ReportingPointType.Intersection:
            case ReportingPointType.Holding:
                return true;
            default:
                return false;
        }
    }
}
