/*
 * Supplies the drawing choices for a dark, sparse chart by overriding the high-contrast renderer's
 * hooks for terrain, sea and ground-cover colours, label styles, aerodrome symbols and airspace
 * pens. The constructor builds the terrain style and two solid brushes once, and later calls hand
 * back those same objects instead of making new ones. Many entity kinds are hidden by returning an
 * empty label style or a null symbol, pen or brush. Anything not handled here is passed to the
 * base renderer. Airspace outlines are coloured by type, and active airspaces are drawn at about a
 * third of full opacity.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Dark, low-detail chart renderer used as a heatmap background.
    /// </summary>
    class HeatmapChartRenderer : HighContrastChartRenderer
    {
        /// <summary>
        /// Built once in the constructor and returned unchanged for every scale by
        /// GetTerrainRendering.
        /// </summary>
        TerrainRenderingStyle terrainRendering;
        PelroZoBrush urbanBrush;
        PelroZoBrush waterBrush;
        /// <summary>
        /// Shared by SeaColor and waterBrush, so the sea and inland water are drawn in the same
        /// colour.
        /// </summary>
        Color waterColour;

        public HeatmapChartRenderer() : base()
        {
            // Relief shading and the plain-colour mode for small scales are both switched off,
            // which leaves flat fills.
            terrainRendering = new TerrainRenderingStyle()
            {
                ShadeRelief = false,
                ShouldUsePlainColoursAtSmallScale = false
            };

            terrainRendering.LandBorderColor = Color.FromArgb(0, 128, 0);
            terrainRendering.LandFillColor = Color.Black;

            // A single band keyed at 50000 that reuses the land fill colour, so any elevation tint
            // taken from this table is the same black as lowland.
            terrainRendering.ElevationColors = new KeyValuePair<int, Color>[] {
                new KeyValuePair<int,Color>(50000, terrainRendering.LandFillColor),
            };

            waterColour = Color.FromArgb(44, 51, 61);

            urbanBrush = new PelroZoSolidBrush(Color.FromArgb(32, 32, 32));
            waterBrush = new PelroZoSolidBrush(waterColour);
        }

        public override TerrainRenderingStyle GetTerrainRendering(double scale)
        {
            return terrainRendering;
        }

        public override Color SeaColor
        {
            get
            {
                return waterColour;
            }
        }

        public override PelroZoBrush GetGroundCoverBrush(Garvelix.PelroZo.Mapping.PortableProjection projection, Garvelix.Aviation.GroundCoverType type, double largestDimensionNm, out PelroZoPen borderPen)
        {
            // Assigned before the switch so it is set on every path, including the null returns;
            // no ground cover gets a border here.
            borderPen = null;

            switch (type)
            {
                case GroundCoverType.Urban: return urbanBrush;
                case GroundCoverType.Water:
                case GroundCoverType.WaterFromOsm:
                    return waterBrush;
                // Other cover types return null and get no fill brush from this renderer.
                default:
                    return null;
            }
        }

        public override PelroZoLabelStyle GetEntityLabelStyle(Entity entity, double scale, bool printing)
        {
            // Labels for airspace, reporting points, powered fixed-wing aerodromes and
            // obstructions are blanked before the base style is consulted.
            if (entity is AirspaceEntity)
            {
                return PelroZoLabelStyle.Empty;
            }

            if (entity is ReportingPoint)
            {
                return PelroZoLabelStyle.Empty;
            }

            Aerodrome airfield = entity as Aerodrome;
            if (airfield != null && airfield.TrafficType == AirfieldPrimaryTrafficType.OperatedUsingFixedWingPowered)
            {
                return PelroZoLabelStyle.Empty;
            }

            if (entity is Obstruction)
            {
                return PelroZoLabelStyle.Empty;
            }

            PelroZoLabelStyle style = base.GetEntityLabelStyle(entity, scale, printing);

            // Only a non-empty base style is restyled. For example, a label the base renderer
            // would draw has its font scaled to 85% and turned grey.
            if (!style.IsEmpty)
            {
                style.FontSizeMultiplier = 0.85f;
                style.ForeColor = Color.Gray;
            }

            return style;
        }

        public override PelroZoWaypointSymbol GetAerodromeSymbol(Aerodrome airfield)
        {
            // Powered fixed-wing aerodromes get no symbol, which matches their blank labels.
            if (airfield.TrafficType == AirfieldPrimaryTrafficType.OperatedUsingFixedWingPowered)
            {
                return null;
            }

            PelroZoPen pen;
            // Both military facility types that take public traffic get the blue outline; every
            // other facility is green.
            if (airfield.FacilityType == AirfieldFacilityType.MilitaryAirfieldWithPublicTraffic
                || airfield.FacilityType == AirfieldFacilityType.MinorMilitaryAirfieldWithPublicTraffic)
            {
                pen = new PelroZoPen(Color.FromArgb(100, 149, 237));
            }
            else
            {
                pen = new PelroZoPen(Color.FromArgb(0, 128, 0));
            }
            
            // Black fill, so the symbol stays visible on the dark background
            return new PelroZoWaypointSymbol(pen, new PelroZoSolidBrush(ColorUtility.Black));
        }

        public override PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile, AirspaceRenderFlags renderFlags)
        {
            // Active and ActiveMilitary airspaces are faded: alpha becomes (int)(255 × 0.33) = 84,
            // while any other state keeps full alpha 255.
            float activeScale = (airspace.Active == AirspaceActive.Active || airspace.Active == AirspaceActive.ActiveMilitary) ? 0.33f : 1.0f;

            switch (airspace.Type)
            {
                case AirspaceType.ClassCTZ:
                case AirspaceType.ClassDTZ:
                case AirspaceType.RestrictedArea:
                    PelroZoPen p = new PelroZoPen(ColorUtility.FromArgb((int)(255f * activeScale), 255, 0, 0), (eighthMile * 1.0f));
                    // Only a CTZ whose state is exactly Active is dashed; an ActiveMilitary CTZ
                    // keeps a solid line.
                    if (airspace.Type == AirspaceType.ClassCTZ && airspace.Active == AirspaceActive.Active)
                    {
                        p.DashStyle = PelroZoDashStyle.Dash;
                    }
                    return p;

                case AirspaceType.Matz:
                    {
                        Color col = Color.FromArgb((int)(255f * activeScale), 10, 203, 238);

                        if (airspace.Classification == AirspaceClassification.GlidingSector)
                        {
                            col = Color.FromArgb((int)(255f * activeScale), 124, 252, 0);
                        }

                        PelroZoPen pen = new PelroZoPen(col, 0.8f * eighthMile);

                        // SubType is compared as an exact, case-sensitive string.
                        if (airspace.SubType == "CTR")
                        {
                            pen.DashStyle = PelroZoDashStyle.Dash82;
                        }

                        return pen;
                    }

                case AirspaceType.Mrt:
                    return new PelroZoPen(Color.FromArgb((int)(255f * activeScale), 8, 146, 170), eighthMile * 1.5f) { DashStyle = PelroZoDashStyle.Dot, RoundEnds = true };

                case AirspaceType.Atz:
                    return new PelroZoPen(Color.FromArgb((int)(255f * activeScale), 115, 37, 117), eighthMile * 1.5f) { DashStyle = PelroZoDashStyle.Dot, RoundEnds = true };

                case AirspaceType.DangerArea:
                    if (airspace.IsParachuteDropzone())
                    {
                        return new PelroZoPen(Color.FromArgb((int)(255f * activeScale), Color.Gray), 1.0f * eighthMile);
                    }
                    // A danger area that is not a parachute drop zone falls through to the null
                    // return and gets no outline.
                    break;

                case AirspaceType.TraceableNotam:
                    NotamDefaultAirspace notamAirspace = airspace as NotamDefaultAirspace;
                    // Falls back to DummyNotam when the airspace is not a NotamDefaultAirspace, so
                    // a pen is still produced.
                    return CreateNotamPen(notamAirspace != null ? notamAirspace.Notam : DummyNotam, eighthMile);
            }

            // Airspace types without a case here get no outline pen.
            return null;
        }

        public override PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, AirspaceRenderFlags renderFlags, out AirspaceFillRule fillRule)
        {
            // No airspace is filled on this chart, whatever the flags are.
            fillRule = AirspaceFillRule.NeverFill;
            return null;
        }

        public override PelroZoWaypointSymbol GetReportingPointSymbol(ReportingPointType waypointType, WaypointFlags flags)
        {
            // Reporting points get no symbol for any type or flags, and their labels are also
            // blanked.
            return null;
        }

        public override PelroZoWaypointSymbol CreateSymbolForEntity(Entity entity)
        {
            PointOfInterest poi = entity as PointOfInterest;
            if (poi != null)
            {
                // Points of interest are hidden on this chart
                return null;
            }
            // Every entity other than a point of interest uses the base renderer's symbol.
            return base.CreateSymbolForEntity(entity);
        }

        public override string ShortName
        {
            get { return "skdhm"; }
        }

        public override string FriendlyName
        {
            get { return "PelroZo Heatmap"; }
        }
    }
}
