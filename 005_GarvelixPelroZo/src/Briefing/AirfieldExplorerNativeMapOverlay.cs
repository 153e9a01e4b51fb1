/*
 * Draws one airfield's detail onto a native map overlay, along with the visual reporting points
 * linked to it. The constructor scans the reporting points once and keeps those whose associated
 * identifiers include the airfield's ICAO entity identifier. Each Render call then draws the
 * filtered, unculled mapped entities immediately, except traffic guidance entities, which it
 * collects. It then draws the linked reporting point symbols and queues their labels. The
 * collected guidance is drawn in one call after that, and all labels are drawn last, so guidance
 * sits above the detail and labels sit above everything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
    class AirfieldExplorerNativeMapOverlay
    {
        DataManager dataManager;
        Aerodrome airfield;
        /// <summary>
        /// Reporting points linked to the airfield, built once in the constructor and reused by
        /// every Render call.
        /// </summary>
        List<Entity> otherEntities;

        public AirfieldExplorerNativeMapOverlay(DataManager dataManager, Aerodrome airfield)
        {
            this.dataManager = dataManager;
            this.airfield = airfield;

            this.otherEntities = new List<Entity>();
            // With no ICAO entity there is nothing to match against, so the list stays empty and
            // Render draws only the airfield's own mapped entities.
            if (airfield.IcaoEntity != null)
            {
                foreach (VisualReportingPoint reportingPoint in dataManager.WaypointManager.VisualReportingPointManager)
                {
                    // IndexOf returns -1 when the identifier is absent, so any non-negative index
                    // means this point lists the airfield among its associated entities.
                    if (Array.IndexOf(reportingPoint.GetAssociatedEntities(), airfield.IcaoEntity.Identifier) >= 0)
                    {
                        otherEntities.Add(reportingPoint);
                    }
                }
            }
        }

        public void Render(NativeMapOverlayRenderEventArgs e)
        {
            // Fonts and the label context are created fresh on each render, so no label placement
            // carries over between frames.
            FontCache fonts = new FontCache(FontCache.DefaultFontSize);
            LabelContext labelContext = new LabelContext(FontCache.DefaultFontSize);
            List<AirfieldTrafficGuidance> guidance = new List<AirfieldTrafficGuidance>();
            // The clipping region is read once and reused for every cull test in both loops.
            SphereRegion ecr = e.Projection.ClippingRegion;
            foreach (Entity entity in airfield.MappedEntities)
            {
                // Both this test and the reporting point test pass the same 1 mm size and the same
                // size divided by rough pixels per nautical mile, so mapped entities and reporting
                // points are culled by identical rules.
                if (AirfieldExplorerZoomToScreen.ShouldDrawMappedEntityOnNativeMap(entity) && !entity.ShouldCull(ecr, e.Projection.Scale, ScaledRendering.MM(1), ScaledRendering.MM(1) / (float)e.Projection.RoughPixelsPerNauticalMile))
                {
                    // Guidance is held back here rather than drawn, so it can be drawn in one
                    // batch after every other detail.
                    AirfieldTrafficGuidance atg = entity as AirfieldTrafficGuidance;
                    if (atg != null)
                    {
                        guidance.Add(atg);
                    }
                    else
                    {
                        // Every other entity that passes the filter and cull is drawn immediately,
                        // in the order MappedEntities yields it.
                        AirfieldDetailRendering.RenderAirfieldDetail(airfield, airfield.Runways, e.Context, ChartRenderer.Current, null, e.Projection, entity, fonts, null, false, false, null);
                    }
                }
            }
            foreach (Entity other in otherEntities)
            {
                if (!other.ShouldCull(ecr, e.Projection.Scale, ScaledRendering.MM(1), ScaledRendering.MM(1) / (float)e.Projection.RoughPixelsPerNauticalMile))
                {
                    VisualReportingPoint rp = other as VisualReportingPoint;
                    if (rp != null)
                    {
                        float size = SpotEntityRendering.GetReportingPointSizePixels(rp.Type);
                        var screen = e.Projection.WorldToLocalPlatform(rp.Position);
                        // The symbol square is centred on the projected point and truncated to
                        // whole pixels. For example, size 12 at (100.7, 50.2) gives the rectangle
                        // (94, 44, 12, 12).
                        var rect = new Rectangle((int)(screen.X - size / 2f), (int)(screen.Y - size / 2f), (int)size, (int)size);
                        SpotEntityRendering.DrawReportingPointSymbol(e.Context, rect, rp.Type, rp.Flags, ChartRenderer.Current);

                        var style = ChartRenderer.Current.GetEntityLabelStyle(rp, e.Projection.Scale, false);
                        // An empty style means the current chart style wants no label at this
                        // scale, so only the symbol is drawn.
                        if (!style.IsEmpty)
                        {
                            // Labels are queued, not drawn, so the label context can place them
                            // all together at the end of the frame.
                            labelContext.AddLabel(new MapRequestedLabel(rp.FriendlyNameAndIdentifier, style, MapLabelAlignmentStrategy.CreatePoint(rect)));
                        }
                    }
                }
            }
            AirfieldTrafficGuidance[] guidanceArray = guidance.ToArray();
            // Guidance is drawn after all mapped detail and reporting point symbols, so it appears
            // on top of them.
            TrafficGuidanceRendering.DrawTrafficGuidances(e.Context, e.Projection, airfield, airfield.Runways, guidanceArray, null, fonts.SmallFont, ChartRenderer.Current);
            // Labels are drawn last, limited to the projection's client bounds rounded to whole
            // pixels.
            labelContext.Draw(e.Context, Rectangle.Round(e.Projection.ClientBounds));
        }
    }
}
