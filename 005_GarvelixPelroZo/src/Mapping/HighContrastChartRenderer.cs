/*
 * Supplies the colours, pens, brushes, symbols and label styles for a dark-background,
 * high-contrast chart by overriding ChartRenderer's lookups. The constructor builds the terrain,
 * virtual-radar and obstruction styles, two brushes and two waypoint symbols once, and the
 * matching getters return those same instances on every call. Other methods build a new pen,
 * brush, symbol or label style per call from the static colour fields at the bottom. Most lookups
 * switch on an entity's type or an enum and return null or an empty value for cases this renderer
 * leaves out. Airspace pens and fills scale their alpha by ChartRenderer.GetOpacityModifier, and
 * controlled-airspace borders pick their colour by classification.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Renders a high-contrast chart.
    /// </summary>
    class HighContrastChartRenderer : ChartRenderer
    {
        public HighContrastChartRenderer()
        {
            // The terrain style is built once here, and GetTerrainRendering returns this same
            // object whatever the scale.
            this.terrainRendering = new TerrainRenderingStyle();
            this.terrainRendering.LandBorderColor = ColorUtility.FromArgb(0x36, 0x56, 0x09);
            this.terrainRendering.LandFillColor = ColorUtility.FromArgb(0x0f, 0x1e, 0x00);
            // This holds a single entry keyed 50000 whose colour repeats the LandFillColor value
            // set just above.
            this.terrainRendering.ElevationColors = new KeyValuePair<int, Color>[]
                {
                    new KeyValuePair<int,Color>(50000,ColorUtility.FromArgb(0x0f,0x1e,0x00))
                };

            // Each Color1/Color2 pair is set to the same value. The four-argument Color.FromArgb
            // for WindColor takes alpha first, so the wind colour has alpha 0x64.
            this.virtualRadarStyle = new VirtualRadarRenderingStyle()
                {
                    SkyColor1 = Color.Black,
                    SkyColor2 = Color.Black,
                    WindColor = Color.FromArgb(0x64,0x80,0x80,0x80),
                    TextColor = Color.White,
                    ForegroundLandColor1 = Color.FromArgb(0x28, 0x3f, 0x0b),
                    ForegroundLandColor2 = Color.FromArgb(0x28, 0x3f, 0x0b),
                    ForegroundLandOutlineColor = ColorUtility.FromArgb(106, 170, 30),
                    BackgroundLandColor1 = Color.FromArgb(0x3f, 0x2e, 0x0b),
                    BackgroundLandColor2 = Color.FromArgb(0x3f, 0x2e, 0x0b),
                    BackgroundLandOutlineColor = Color.FromArgb(0x7c, 0x65, 0x25),
                };

            // Like the other fields set here, this obstruction style is one instance, returned by
            // every call to the ObstructionRenderingStyle getter. Its LinkPen is replaced with a
            // separate pen after construction.
            this.obstructionStyle = new ObstructionRenderingStyle(ColorUtility.FromArgb(0xff, 0xa5, 0x00));
            this.obstructionStyle.LinkPen = new PelroZoPen(ColorUtility.FromArgb(0xff, 0xff, 0x00));

            // GetGroundCoverBrush reuses the water brush for all three water-like cover types, and
            // its colour equals seaColor.
            this.waterBodyBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(0x00, 0x00, 0x28));
            this.urbanBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(0xaf, 0x51, 0x32, 0x25));

            // CreateSymbolForEntity returns this one symbol for every Town.
            this.townSymbol = new PelroZoWaypointSymbol(
                new PelroZoPen(ColorUtility.Black),
                new PelroZoSolidBrush(ColorUtility.FromArgb(0xad, 0x5c, 0x00)));

            // The radio-aid symbol has only a pen, with a black outline, and GetRadioAidSymbol
            // returns it for every radio aid.
            this.radioAidSymbol = new PelroZoWaypointSymbol(
                new PelroZoPen(RadioAidColor) { OutlineColor = ColorUtility.Black });
        }

        public override PelroZoWaypointSymbol CreateSymbolForEntity(Entity entity)
        {
            // Towns get the shared townSymbol, and any other entity falls back to the base
            // renderer's symbol.
            Town town = entity as Town;
            if (town != null)
                return this.townSymbol;
            else
                return base.CreateSymbolForEntity(entity);
        }

        

        public override ObstructionRenderingStyle ObstructionRenderingStyle
        {
            get { return this.obstructionStyle; }
        }

        /// <summary>
        /// Scale is ignored. The same object from the constructor comes back each time, so a change
        /// made to it carries into later calls.
        /// </summary>
        public override TerrainRenderingStyle GetTerrainRendering(double scale)
        {
            return this.terrainRendering;
        }

        public override VirtualRadarRenderingStyle VirtualRadarStyle
        {
            get { return this.virtualRadarStyle; }
        }

        public override string ShortName
        {
            get { return "skdhc"; }
        }

        public override string FriendlyName
        {
            get { return "PelroZo High Contrast"; }
        }

        public override PelroZoBrush GetGroundCoverBrush(PortableProjection projection, GroundCoverType type, double largestDimensionNm, out PelroZoPen borderPen)
        {
            // The out parameter must be assigned on every path, so it is set first. No ground
            // cover type gets a border pen here.
            borderPen = null;
            // Foreshore, tidal water and water share the water brush, and urban gets the urban
            // brush. Every other type returns null.
            switch (type)
            {
                case GroundCoverType.Foreshore:
                case GroundCoverType.TidalWater:
                case GroundCoverType.Water:
                    return this.waterBodyBrush;
                case GroundCoverType.Urban:
                    return this.urbanBrush;
            }
            return null;
        }

        protected override Color GetRouteColor(AirwaySection route)
        {
            // ClassD airways reuse the class D airspace outline colour. Military routes are white
            // with alpha 0x40 from the four-argument Color.FromArgb, and every other type is
            // yellow.
            switch (route.Type)
            {
                case AirwayType.ClassD:
                    return HighContrastChartRenderer.classDOutlineColor;
                case AirwayType.Rnav:
                    return Color.Lime;
                case AirwayType.MilitaryRoute:
                    return Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF);
                default:
                    return Color.Yellow;
            }
        }

        public override bool CanAirspaceBeAggregated(AirspaceEntity airspace)
        {
            // Returns false for every airspace, whatever the argument.
            return false;
        }

        public override Color GetSceneyLabelColor(SceneryLabelType type, double scale)
        {
            // Returns Color.Empty for every type and scale.
            return Color.Empty;
        }

        public override PelroZoWaypointSymbol GetReportingPointSymbol(ReportingPointType waypointType, WaypointFlags flags)
        {
            // Both arguments are ignored. Each call builds a new symbol with the same outline and
            // fill colours.
            return new PelroZoWaypointSymbol(new PelroZoPen(VisualReportingPointOutlineColor),new PelroZoSolidBrush(VisualReportingPointFillColor)) { };
        }

        public override PelroZoWaypointSymbol GetAerodromeSymbol(Aerodrome airfield)
        {
            PelroZoPen pen;

            // Disused is tested before facility type, so a disused civilian or military field
            // still gets DisusedAirfieldColor. Any field that is neither civilian nor military
            // falls through to FarmStripColor.
            if (airfield.TrafficType == AirfieldPrimaryTrafficType.Disused)
                pen = new PelroZoPen(DisusedAirfieldColor);
            else if (airfield.FacilityType == AirfieldFacilityType.Civilian)
                pen = new PelroZoPen(CivilianAirfieldColor);
            else if (airfield.FacilityType == AirfieldFacilityType.Military)
                pen = new PelroZoPen(MilitaryAirfieldColor);
            else

                pen = new PelroZoPen(FarmStripColor);

            // Every aerodrome symbol is filled black and only the pen colour varies. A new symbol
            // is made on each call.
            return new PelroZoWaypointSymbol( pen,new PelroZoSolidBrush(ColorUtility.Black)) ;
        }

        public override PelroZoWaypointSymbol GetRadioAidSymbol(RadioAid radioAid)
        {
            // All radio aids share the one symbol built in the constructor.
            return this.radioAidSymbol;
        }

        /// <summary>
        /// The second argument to each label style differs between branches (35, 30, 25, 20, 15,
        /// 10). Entities that match no branch, or match one without a return, get
        /// PelroZoLabelStyle.Empty.
        /// </summary>
        public override PelroZoLabelStyle GetEntityLabelStyle(Entity entity, double scale, bool printing)
        {
			// The is-checks run in this order, so an entity that matched more than one of these
			// types would take the first branch.
			if (entity is Aerodrome)
            {
                Aerodrome aerodrome = (Aerodrome)entity;
                // Labels start as white text on black, and only a disused aerodrome swaps the text
                // colour. The base renderer's GetAirfieldLabelStyle then builds the style using
                // scale and printing.
                Color color = ColorUtility.FromArgb(255, 255, 255);
                Color backColor = ColorUtility.FromArgb(0, 0, 0);

                if(aerodrome.TrafficType == AirfieldPrimaryTrafficType.Disused)
                    color = DisusedAirfieldColor;

                return PelroZoBaseChartRenderer.GetAirfieldLabelStyle(aerodrome, color, backColor, scale, printing);
            }
            else if (entity is Obstruction)
            {
                Obstruction obstruction = (Obstruction)entity;
                // Only obstructions with a clipping height of 500 or more get a label, coloured
                // like the obstruction fill. For example, a height of 499 falls through to the
                // final Empty return.
                if (obstruction.GetHeightForClipping() >= 500)
                    return new PelroZoLabelStyle( this.ObstructionRenderingStyle.FillBrush.Color, 35, PelroZoLabelStyle.SmallFontSize);
            }
            else if (entity is Town)
            {
                return new PelroZoLabelStyle(TownLabelColor, 30, PelroZoLabelStyle.SmallFontSize)
                {
                    Italic = true,
                    OutlineColor = ColorUtility.FromArgb(0, 0, 0)
                };
            }
            else if (entity is ReportingPoint)
            {
                return new PelroZoLabelStyle( ReportingPointLabelColor, 10, PelroZoLabelStyle.SmallFontSize)
                {
                    OutlineColor = ColorUtility.FromArgb(0, 0, 0)
                };
            }
            else if (entity is SpotElevation)
            {
                // Spot elevations use gray text and set no outline colour, unlike the other point
                // labels here.
                return new PelroZoLabelStyle(Drawing.ColorUtility.Gray, 40, PelroZoLabelStyle.SmallFontSize);
            }
            else if (entity is AirspaceEntity)
            {
                AirspaceEntity airspace = (AirspaceEntity)entity;

                // Only the six listed airspace types get a label. Matz, Atz, Gliding and all other
                // types hit the default break and end at Empty.
                switch (airspace.Type)
                {
                    default:
                        // none
                        break;
                    case AirspaceType.DangerArea:
                    case AirspaceType.ProhibitedArea:
                    case AirspaceType.DangerExercise:
                    case AirspaceType.ControlledUpper:
                    case AirspaceType.ControlledLower:
                    case AirspaceType.RadioMandatoryZone:
                        return new PelroZoLabelStyle(airspaceLabelColor, 20, PelroZoLabelStyle.SmallFontSize)
                        {
                            OutlineColor = ColorUtility.Black
                        };
                }
            }
            else if (entity is RadioAid)
            {
                // Radio-aid labels pass 1.0f for the font size instead of SmallFontSize.
                return new PelroZoLabelStyle(RadioAidLabelColor, 25, 1.0f)
                {
                    OutlineColor = ColorUtility.FromArgb(0, 0, 0)
                };
            }
            else if (entity is UserWaypoint)
            {
                return new PelroZoLabelStyle(UserWaypointLabelColor, 15, PelroZoLabelStyle.SmallFontSize)
                {
                    OutlineColor = ColorUtility.FromArgb(0, 0, 0)
                };
            }
            else if (entity is AirwaySection)
            {
                AirwaySection route = (AirwaySection)entity;

                // Military routes get a white label at a scale of 1000000 or less. At a larger
                // scale they go on to the pen check, and since MilitaryRoute is not tested there,
                // they end at Empty. For example, scale 500000 gives the white label and 2000000
                // gives Empty.
                if (route.Type == AirwayType.MilitaryRoute && scale <= 1000000)
                    return new PelroZoLabelStyle(Color.White, 20, 1.0f);

                // The route pen is used here only to check that it is non-null and, for some
                // types, to take its colour as the label background.
                PelroZoPen pen = CreateRoutePen(route, 1.0f, (float)scale);
                if (pen != null)
                {
                    // Rnav, ClassD and OneMinute labels are black text on the route pen's colour,
                    // and MilAerobatic is black on white. Any other type ends at Empty.
                    if (route.Type == AirwayType.Rnav || route.Type == AirwayType.ClassD || route.Type == AirwayType.OneMinute)
                        return new PelroZoLabelStyle(ColorUtility.Black, 20, 1.0f) { BackColor = pen.Color };
                    else if (route.Type == AirwayType.MilAerobatic)
                        return new PelroZoLabelStyle(ColorUtility.Black, 20, 1.0f) { BackColor = ColorUtility.White };
                }
            }

            return PelroZoLabelStyle.Empty;
        }

        public override Color SpotElevationColor
        {
            // This is the same gray that GetEntityLabelStyle uses for spot elevation text.
            get { return ColorUtility.Gray; }
        }

        public override PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile, AirspaceRenderFlags renderFlags)
        {
            // The modifier scales alpha for the danger-type, Matz, Atz, sporting and other-outline
            // pens, while controlled airspace ignores it. For example, a modifier of 0.5 gives a
            // danger-area alpha of (int)(255 × 0.5) = 127.
            float opacityModifier = ChartRenderer.GetOpacityModifier(airspace, renderFlags);

            switch (airspace.Type)
            {
                case AirspaceType.Information:
                    return null;

                case AirspaceType.DangerArea:
                case AirspaceType.ProhibitedArea:
                case AirspaceType.DangerExercise:
                    // Danger-type borders have a black outline. A time-scheduled one is drawn
                    // dashed and its outline is cleared to Color.Empty.
                    PelroZoPen pen = new PelroZoPen(ColorUtility.FromArgb((int)(255f * opacityModifier), suaOutlineColor), eighthMile, ColorUtility.FromArgb(0,0,0));
                    if (airspace.Active == AirspaceActive.TimeSchedule)
                    {
                        pen.DashStyle = PelroZoDashStyle.Dash;
                        pen.OutlineColor = Color.Empty;
                    }
                    return pen;

                case AirspaceType.Matz:
                    // Matz and Atz pens are dotted, round-ended and 1.66 times eighthMile wide.
                    // For example, eighthMile 6 gives a width of 9.96.
                    return new PelroZoPen(ColorUtility.FromArgb((int)(255f * opacityModifier), matzOutlineColor), eighthMile * 1.66f) { DashStyle = PelroZoDashStyle.Dot, RoundEnds = true };

                case AirspaceType.Atz:
                    return new PelroZoPen(ColorUtility.FromArgb((int)(255f * opacityModifier), atzOutlineColor), eighthMile * 1.66f) { DashStyle = PelroZoDashStyle.Dot, RoundEnds = true };

                case AirspaceType.ControlledUpper:
                case AirspaceType.ControlledLower:
                    // Colour comes from the classification, and the width is 1.33 × eighthMile
                    // with a black outline. A CTR sub-type is dashed unless it is class A, and
                    // classification G throws from GetControlledAirspaceBorderColor.
                    PelroZoPen penC = new PelroZoPen(GetControlledAirspaceBorderColor(airspace.Classification), eighthMile * 1.33f, ColorUtility.FromArgb(0, 0, 0));
                    if (airspace.SubType == "CTR" && airspace.Classification != AirspaceClassification.A)
                        penC.DashStyle = PelroZoDashStyle.Dash;
                    return penC;

                case AirspaceType.Gliding:
                case AirspaceType.LowFlying:
                    // Alpha here multiplies the colour's own alpha rather than 255, and the pen is
                    // 0.9 × eighthMile wide.
                    return new PelroZoPen(ColorUtility.FromArgb((int)(sportingOutlineColor.A * opacityModifier), sportingOutlineColor), eighthMile * 0.9f) { DashStyle = PelroZoDashStyle.Dot };

                case AirspaceType.TemporaryNotam:
                    NotamDefaultAirspace notamAirspace = airspace as NotamDefaultAirspace;
                    // If the airspace is not a NotamDefaultAirspace, DummyNotam is
                    // used, so CreateNotamPen always receives a notam.
                    return CreateNotamPen(notamAirspace != null ? notamAirspace.Notam : DummyNotam, eighthMile);

                case AirspaceType.RadioMandatoryZone:
                case AirspaceType.Fir:
                case AirspaceType.UpperFIR:
                case AirspaceType.UpperInformation:
                    // These four types share a dashed pen at eighthMile width. Any type not listed
                    // in this switch returns null.
                    return new PelroZoPen(ColorUtility.FromArgb((int)(otherOutlineColor.A * opacityModifier), otherOutlineColor), eighthMile) { DashStyle = PelroZoDashStyle.Dash };
            }

            return null;
        }

        /// <summary>
        /// Gets the outline colour of a controlled airspace
        /// </summary>
        private static Color GetControlledAirspaceBorderColor(AirspaceClassification classification)
        {
            // Default is grouped with D and Unknown, so any classification not listed gets the
            // class D colour, and G throws NotSupportedException. Class A and ATZ outlines use
            // identical colour values.
            switch (classification)
            {
                case AirspaceClassification.A:
                    return classAOutlineColor;

                default:
                case AirspaceClassification.D:
                case AirspaceClassification.Unknown:
                    return classDOutlineColor;

                case AirspaceClassification.E:
                case AirspaceClassification.F:
                    return classEOutlineColor;

                case AirspaceClassification.G:
                    throw new NotSupportedException();
            }
        }

        public override PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, AirspaceRenderFlags renderFlags, out AirspaceFillRule fillRule)
        {
            // The out parameter is set before the switch so it has a value on every return,
            // including the null ones.
            fillRule = AirspaceFillRule.NeverFill;

            // Only the danger-type hatch uses the modifier, scaling alpha from 128. For example,
            // 0.5 gives 64.
            float opacityModifier = ChartRenderer.GetOpacityModifier(airspace, renderFlags);

            switch (airspace.Type)
            {
                case AirspaceType.Information:
                    return null;

                case AirspaceType.DangerArea:
                case AirspaceType.ProhibitedArea:
                case AirspaceType.DangerExercise:
                    // HIRTA sub-types get hatch style 2 and FillAtGroundLevel. Other danger types
                    // get hatch style 0 and NeverFill.
                    int style = airspace.SubType == "HIRTA" ? 2 : 0;
                    if (airspace.SubType == "HIRTA")
                        fillRule = AirspaceFillRule.FillAtGroundLevel;
                    else
                        fillRule = AirspaceFillRule.NeverFill;    // so annoying when this fills over new airspaces that appear after DMGs change
                    return new PelroZoHatchBrush((PelroZoHatchStyle)style, ColorUtility.FromArgb((int)(128f * opacityModifier), suaOutlineColor), ColorUtility.FromArgb(0, 255, 255, 255));

                case AirspaceType.Matz:
                case AirspaceType.Atz:
                    return null;

                case AirspaceType.ControlledLower:
                case AirspaceType.ControlledUpper:
                    return null;

                case AirspaceType.Gliding:
                case AirspaceType.LowFlying:
                    return null;

                case AirspaceType.TemporaryNotam:
                    NotamDefaultAirspace notamAirspace = airspace as NotamDefaultAirspace;
                    // When the airspace is not a NotamDefaultAirspace, the brush is built from
                    // DummyNotam, the same fallback the outline pen uses.
                    return CreateNotamBrush(notamAirspace != null ? notamAirspace.Notam : DummyNotam);

                case AirspaceType.RadioMandatoryZone:
                case AirspaceType.Fir:
                case AirspaceType.UpperFIR:
                case AirspaceType.UpperInformation:
                    return null;
            }

            return null;
        }

        public override Color SeaColor
        {
            // This has the same colour values as the water body brush.
            get { return seaColor; }
        }

        public override Color TextAnnotationColor
        {
            get { return textAnnotationColor; }
        }

        public override PelroZoPen CreateRiverPen(River river, PortableProjection projection)
        {
            // Returns null for every river.
            return null;
        }

        public override PelroZoPen CreateRoadPen(Road road, PortableProjection projection, out PelroZoPen medianPen)
        {
            medianPen = null;

            // The base width is the larger of 1 and MMPrecise(0.3f) at scale 1000000 or more, or
            // MMPrecise(0.4f) below that. For example, if MMPrecise gives 3, a motorway is 7.5
            // wide, a divided trunk road 5.1, an undivided one 3.3, and a median pen 1.5.
            float medianLineWidth = projection.Scale >= 1000000 ? Math.Max(ScaledRendering.MMPrecise(0.3f), 1) : Math.Max(ScaledRendering.MMPrecise(0.4f), 1);
            
                // Only motorway, trunk and primary roads can get a median pen, and only when
                // road.Median is set. Road types not listed here return null.
                switch (road.Type)
                {
                    case RoadType.Motorway:
                        if (road.Median)
                            medianPen = new PelroZoPen(roadMedianColor, medianLineWidth * 0.5f);
                        return new PelroZoPen(roadColor, medianLineWidth * 2.5f);

                    case RoadType.Trunk: // aka A road
                    case RoadType.Primary: // aka B road
                        if (road.Median)
                            medianPen = new PelroZoPen(roadMedianColor, medianLineWidth * 0.5f);
                        if(road.Median)
                            return new PelroZoPen(roadColor, medianLineWidth * 1.7f);
                        return new PelroZoPen(roadColor, medianLineWidth * 1.1f);

                    case RoadType.Local:
                        return new PelroZoPen(roadColor, medianLineWidth);
                }

            return null;
        }

        public override PelroZoPen GetRailwayPen(Railway railway, PortableProjection projection, out bool drawCentreline)
        {
            // Returns no pen and no centreline for every railway.
            drawCentreline = false;
            return null;
        }


        /// <summary>
        /// These static colours are shared by every instance, and some feed several methods. For
        /// example, classDOutlineColor colours both ClassD airways and class D airspace borders.
        /// </summary>
        private static readonly Color CivilianAirfieldColor = ColorUtility.FromArgb(100, 149, 237);
        private static readonly Color MilitaryAirfieldColor = ColorUtility.FromArgb(198, 21, 21);
        private static readonly Color FarmStripColor = ColorUtility.FromArgb(50, 205, 50);
        private static readonly Color DisusedAirfieldColor = ColorUtility.FromArgb(0xff, 0x6a, 0x00);

        private static readonly Color UserWaypointLabelColor = ColorUtility.FromArgb(255, 192, 203);
        private static readonly Color ReportingPointLabelColor = ColorUtility.FromArgb(0xFF, 0xc0, 0xcb);    // pink
        private static readonly Color RadioAidLabelColor = ColorUtility.FromArgb(200, 200, 255);
        private static readonly Color TownLabelColor = ColorUtility.FromArgb(128, 128, 128);
        private static readonly Color VisualReportingPointFillColor = ColorUtility.FromArgb(255, 255, 255);
        private static readonly Color VisualReportingPointOutlineColor = ColorUtility.FromArgb(0,0,139);
        private static readonly Color AirwaysReportingPointOutlineColor = ColorUtility.FromArgb(0, 255, 255);
        private static readonly Color RadioAidColor = ColorUtility.FromArgb(135,206,250);

        private static readonly Color classAOutlineColor = ColorUtility.FromArgb(255, 56,178);
        private static readonly Color classDOutlineColor = ColorUtility.FromArgb(10, 203, 238);
        private static readonly Color classEOutlineColor = ColorUtility.FromArgb(124, 252, 0);

        private static readonly Color atzOutlineColor = ColorUtility.FromArgb(255, 56, 178);
        private static readonly Color matzOutlineColor = ColorUtility.FromArgb(175, 238, 238);
        private static readonly Color sportingOutlineColor = ColorUtility.FromArgb(255, 255, 0);
        private static readonly Color otherOutlineColor = ColorUtility.FromArgb(0xc8, 0xc8, 0xc8);
        private static readonly Color suaOutlineColor = ColorUtility.FromArgb(255, 0, 0);
        private static readonly Color airspaceLabelColor = ColorUtility.FromArgb(0xc8, 0xc8, 0xc8);

        private static readonly Color seaColor = ColorUtility.FromArgb(0x00, 0x00, 0x28);
        private static readonly Color textAnnotationColor = ColorUtility.White;

        private static readonly Color roadColor = ColorUtility.FromArgb(0x60,0x60,0x60);
        private static readonly Color roadMedianColor = ColorUtility.FromArgb(0xc0, 0xc0, 0xc0);

        /// <summary>
        /// These are set once in the constructor and returned as the same instances by the getters
        /// and lookups.
        /// </summary>
        private TerrainRenderingStyle terrainRendering;
        private VirtualRadarRenderingStyle virtualRadarStyle;
        private ObstructionRenderingStyle obstructionStyle;
        private PelroZoBrush waterBodyBrush;
        private PelroZoBrush urbanBrush;
        private PelroZoWaypointSymbol townSymbol;
        private PelroZoWaypointSymbol radioAidSymbol;
    }
}
