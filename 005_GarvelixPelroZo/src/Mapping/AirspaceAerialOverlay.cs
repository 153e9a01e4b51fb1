using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping;

/// <summary>
/// Draws control zones and danger areas only, and keeps their projected outlines for hit testing.
/// </summary>
internal class AirspaceAerialOverlay : MapOverlay
{
    // Currently showing airspace.
    private readonly List<KeyValuePair<AirspaceEntity, PointF[]>> showingAirspace;

    private readonly DataManager dataManager;
    private readonly EarthClippingManager clippingManager;
    private readonly MappingOptions mappingOptions;

    /// <summary>
    /// Creates a new AirspaceAerialOverlay.
    /// </summary>
    /// <param name="dataManager">Data manager.</param>
    /// <param name="clippingManager">Clipping manager.</param>
    /// <param name="mappingOptions">Mapping options.</param>
    public AirspaceAerialOverlay(DataManager dataManager, EarthClippingManager clippingManager, MappingOptions mappingOptions)
    {
        this.dataManager = dataManager;
        this.clippingManager = clippingManager;
        this.mappingOptions = mappingOptions;

        showingAirspace = [];
    }

    /// <inheritdoc />
    public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
    {
        List<object> hitItems = [];

        foreach (KeyValuePair<AirspaceEntity, PointF[]> pair in showingAirspace)
        {
            if (PolygonUtilities.PointInPolygon((ReadOnlySpan<PointF>)pair.Value, point))
            {
                hitItems.Add(pair.Key);
            }
        }

        return hitItems;
    }

    private static bool ShouldDrawAirspace(AirspaceEntity airspace)
    {
        // Only want to show a subset, danger and CTR. Otherwise the map is just filled with grey.
        switch (airspace.Type)
        {
            case AirspaceType.CtrCta:
                // Of the controlled types only the CTR subtype is drawn, and the match is an
                // exact, case-sensitive string comparison.
                return airspace.SubType == "CTR";
            case AirspaceType.DangerArea:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Draws the airspace.
    /// </summary>
    protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
    {
        // The outlines kept for hit testing are rebuilt on each draw, so stale projections are
        // never tested.
        showingAirspace.Clear();

        // Assemble a list of airspace are that we should be drawing.
        List<AirspaceEntity> showAirspace = [];
        float pixelSizeUnscaled = ScaledRendering.MM(1); // We need a semi-constant size for culling.
        float dotSize = pixelSizeUnscaled / ScaledRendering.DotsPerInch * (float)e.Projection.Scale / 72913.4f;

        foreach (Entity entity in clippingManager.GetEntities(e.Projection.ClippingRegion, e.Projection.Scale, pixelSizeUnscaled, dotSize))
        {
            if (!entity.ShouldCull(e.Projection.ClippingRegion, e.Projection.Scale, pixelSizeUnscaled, dotSize))
            {
                AirspaceEntity airspace = entity as AirspaceEntity;
                if (airspace is not null && !mappingOptions.ShouldCullAirspace(airspace) && ShouldDrawAirspace(airspace))
                {
                    showAirspace.Add(airspace);
                }
            }
        }

        // Render the airspace.
        foreach (AirspaceEntity airspace in showAirspace)
        {
            this.DrawAirspace(e, airspace);
        }
    }

    private void DrawAirspace(OverlayRenderEventArgs e, AirspaceEntity airspace)
    {
        ChartRenderer renderer = ChartRenderer.Current;
        AirspaceRenderFlags flags = AirspaceRenderFlags.None;
        // Airspace active only on weekdays is drawn faded when the weekend view is on; otherwise it
        // is drawn normally.
        if (mappingOptions.WeekendView && airspace.Active == AirspaceActive.WeekDay)
        {
            flags |= AirspaceRenderFlags.DrawFaded;
        }

        ChartRenderer.GetAirspacePenSizes((float)e.Projection.RoughPixelsPerNauticalMile, (float)e.Projection.Scale, out float penSize, out float penHalfSize);

        // Render any fill.
        PelroZoBrush airspaceFillBrush = renderer.CreateAirspaceFillBrush(airspace, flags, out AirspaceFillRule fillRule);
        AreaGeometry geometry = airspace.Geometry;
        if (airspaceFillBrush is not null)
        {
            var path = MapDrawingUtilities.ConfigurePath(e.RenderingEnvironment, e.Projection, geometry);
            // The fill follows the inside of the edges, penHalfSize wide, rather than the whole
            // area.
            e.Context.FillPathEdges(path, airspaceFillBrush, penHalfSize);
        }

        // Draw the outline of our airspace.
        PelroZoPen airspaceOutlinePen = renderer.CreateAirspaceOutlinePen(airspace, penSize, flags);

        if (airspaceOutlinePen is not null)
        {
            // The close dots pen doesn't work well for straight lines as the dot spacing can vary due to the 
            // two dimensional projection.
            if (airspaceOutlinePen.DashStyle == PelroZoDashStyle.CloseDots)
            {
                var path = MapDrawingUtilities.ConfigurePath(e.RenderingEnvironment, e.Projection, geometry);
                e.Context.StrokeInsidePath(path, airspaceOutlinePen);
            }
            else
            {
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, null, e.Projection, geometry, null, airspaceOutlinePen);
            }
        }

        // Cleared airspace is never added for hit testing, so it cannot be tapped.
        if (airspace.Type != AirspaceType.Cleared)
        {
            // The outline is projected at draw time, so it only matches this frame's camera until
            // the next draw.
            PointF[] projectedPoints = MapDrawingUtilities.ProjectPositions(e.RenderingEnvironment, e.Projection, airspace.Geometry).ToArray();
            showingAirspace.Add(new KeyValuePair<AirspaceEntity, PointF[]>(airspace, projectedPoints));
        }
    }
}
