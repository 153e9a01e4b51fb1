/*
 * Draws aerodromes on the map overlay and answers taps against what it drew last. Draw clears the
 * stored hit areas, then takes candidate entities for the visible region from the clipping
 * manager. It keeps only aerodromes that pass both the entity cull and the mapping-option cull.
 * Each kept aerodrome is drawn as a symbol, with ground detail underneath when zoomed in, gets
 * labels, and has its rectangle recorded. HitTest reads only those recorded rectangles, so its
 * answers reflect the most recent Draw.
 */
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping;

internal class AirfieldAerialOverlay : MapOverlay
{
    // Currently showing airports.
    private readonly List<KeyValuePair<Aerodrome, RectangleF>> showingAirfields;

    private readonly DataManager dataManager;
    /// <summary>
    /// Supplies the candidate entities for the current clipping region and scale.
    /// </summary>
    private readonly EarthClippingManager clippingManager;
    /// <summary>
    /// Decides per-aerodrome culling and supplies the airfield labelling setting.
    /// </summary>
    private readonly MappingOptions mappingOptions;

    /// <summary>
    /// Creates a new AirfieldAerialOverlay.
    /// </summary>
    /// <param name="dataManager">Data manager.</param>
    /// <param name="clippingManager">Clipping manager.</param>
    /// <param name="mappingOptions">Mapping options.</param>
    public AirfieldAerialOverlay(DataManager dataManager, EarthClippingManager clippingManager, MappingOptions mappingOptions)
    {
        this.dataManager = dataManager;
        this.clippingManager = clippingManager;
        this.mappingOptions = mappingOptions;

        // Starts empty, so a HitTest before the first Draw returns no aerodromes.
        showingAirfields = [];
    }

    /// <inheritdoc />
    public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
    {
        // Every aerodrome whose stored rectangle contains the point is returned, in draw order.
        // Overlapping symbols yield several hits, and a miss yields an empty list.
        List<Aerodrome> hitAerodromes = [];

        foreach (KeyValuePair<Aerodrome, RectangleF> pair in showingAirfields)
        {
            if (pair.Value.Contains(point))
            {
                hitAerodromes.Add(pair.Key);
            }
        }

        return hitAerodromes;
    }

    /// <summary>
    /// Draws the airfields.
    /// </summary>
    protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
    {
        // Clearing first stops rectangles from a previous frame being hit-tested after the view
        // has moved.
        showingAirfields.Clear();

        // Assemble a list of airports that we should be drawing.
        List<Aerodrome> showAirfields = [];
        // The 1 mm size and the dotSize derived from it are passed to both the clipping manager
        // query and each entity's ShouldCull.
        float pixelSizeUnscaled = ScaledRendering.MM(1); // We need a semi-constant size for culling.
        float dotSize = pixelSizeUnscaled / ScaledRendering.DotsPerInch * (float)e.Projection.Scale / 72913.4f;

        // Entities are culled again after the region query. The "as" cast drops every entity that
        // is not an Aerodrome.
        foreach (Entity entity in clippingManager.GetEntities(e.Projection.ClippingRegion, e.Projection.Scale, pixelSizeUnscaled, dotSize))
        {
            if (!entity.ShouldCull(e.Projection.ClippingRegion, e.Projection.Scale, pixelSizeUnscaled, dotSize))
            {
                Aerodrome aerodrome = entity as Aerodrome;
                if (aerodrome is not null && !mappingOptions.ShouldCullPositionedEntity(aerodrome))
                {
                    showAirfields.Add(aerodrome);
                }
            }
        }

        // Render the airfields.
        foreach (Aerodrome airfield in showAirfields)
        {
            // The rectangle is centred on the rounded screen point using integer halves. For
            // example, a size of 15 at (100,100) gives x = y = 93 and a width of 15.
            int size = (int)AirfieldSymbolRendering.GetAirfieldSizePixels(airfield, e.Projection.Scale);
            Point p = e.Projection.WorldToLocalPlatform(airfield.Position).Round();
            Rectangle r = new(p.X - size / 2, p.Y - size / 2, size, size);

            // At a scale of 250,000 or below, ground detail is drawn first so the symbol lands on
            // top of it. Above that, only the symbol is drawn, with its two boolean arguments set
            // to true.
            if (e.Projection.Scale <= 250_000)
            {
                // Zoomed in.
                this.DrawAirfieldGroundDetails(e, airfield);
                AirfieldSymbolRendering.RenderAirfieldSymbol(e.Context, airfield, ChartRenderer.Current, r, false, false, e.Projection.Rotation);
            }
            else
            {
                // Zoomed out.
                AirfieldSymbolRendering.RenderAirfieldSymbol(e.Context, airfield, ChartRenderer.Current, r, true, true, e.Projection.Rotation);
            }

            // The hit-test list stores the rectangle after ScaledRendering.EnsureHitTestSize,
            // while EntityRenderResults below receives the unmodified symbol rectangle.
            showingAirfields.Add(new KeyValuePair<Aerodrome, RectangleF>(airfield, ScaledRendering.EnsureHitTestSize(r)));
            PelroZoLabelStyle ls = ChartRenderer.Current.GetEntityLabelStyle(airfield, e.Projection.Scale, e.Printing);
            // Labels are added only when the chart renderer returns a non-empty label style for
            // this aerodrome at this scale.
            if (!ls.IsEmpty)
            {
                AirfieldSymbolRendering.AddLabels(e.LabelContext, r, airfield, NativeMap.AdjustLabelStyle(ls), mappingOptions.CurrentMappingOptions.EntityLabelling.AirfieldLabelling);
            }
            e.EntityRenderResults.Add(EntityRenderResult.CreateHitTestRectangle(airfield, r));
        }
    }

    /// <summary>
    /// Renders additional airfield ground detail.
    /// </summary>
    private void DrawAirfieldGroundDetails(OverlayRenderEventArgs e, Aerodrome airfield)
    {
        // Traffic guidance entities are collected here and drawn in one call after all other
        // mapped entities, so they sit above the other ground detail.
        List<AirfieldTrafficGuidance> guidances = new();

        // The same options instance, with AerialPhotography set, is shared by the detail and
        // guidance rendering calls.
        AirfieldDetailRenderingOptions airfieldRenderingOptions = new() { AerialPhotography = true };
        float pixelSizeUnscaled = ScaledRendering.MM(1); // We need a semi-constant size for culling.
        float dotSize = pixelSizeUnscaled / ScaledRendering.DotsPerInch * (float)e.Projection.Scale / 72913.4f;

        foreach (Entity entity in airfield.MappedEntities)
        {
            if (AirfieldExplorerZoomToScreen.ShouldDrawMappedEntityOnNativeMap(entity) && !entity.ShouldCull(e.Projection.ClippingRegion, e.Projection.Scale, pixelSizeUnscaled, dotSize))
            {
                if (entity is AirfieldTrafficGuidance guidance)
                {
                    guidances.Add(guidance);
                }
                else
                {
                    // Runway clipping is requested only when the entity is the main perimeter.
                    bool clipRunway = entity is AirfieldMainPerimeter;
                    AirfieldDetailRendering.RenderAirfieldDetail(
                        airfield,
                        airfield.Runways,
                        e.Context,
                        ChartRenderer.Current,
                        null,
                        e.Projection,
                        entity,
                        e.FontCache,
                        null,
                        clipRunway,
                        false,
                        airfieldRenderingOptions);
                }
            }
        }

        // The guidance drawing call runs even when no guidance passed the filters, in which case
        // it receives an empty array.
        AirfieldTrafficGuidance[] finalTrafficGuidances = guidances.ToArray();
        TrafficGuidanceRendering.DrawTrafficGuidances(e.Context, e.Projection, airfield, airfield.Runways, finalTrafficGuidances, airfieldRenderingOptions, e.FontCache.SmallFont, ChartRenderer.Current);
    }
}
