/*
 * Supplies the colours, pens and brushes for the chart style it reports as "French SIA",
 * overriding its base renderer where this style differs and handing other ground cover types back
 * to the base class. Airspace outlines and fills are chosen by a switch on airspace type.
 * Controlled airspace is coloured by classification through two private helpers, while red and
 * blue airspace colours take their alpha from a per-airspace opacity modifier. Plain colours and
 * the terrain colour table are static and shared, whereas the pens and brushes built here are new
 * objects on each call.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Color = System.Drawing.Color;

namespace Garvelix.PelroZo.Mapping
{
    class FrenchChartRenderer : PelroZo1ChartRenderer
    {
        /// <summary>
        /// Shared by Edsz, restricted and danger area outlines and hatches, and in each of them its
        /// alpha is replaced by the opacity modifier.
        /// </summary>
        private static readonly Color redColor = ColorUtility.FromArgb(235, 70, 70);
        /// <summary>
        /// Used at full alpha for controlled borders of class C, class E and unlisted classes, and
        /// with modified alpha for terminal route area outlines.
        /// </summary>
        private static readonly Color blueColor = ColorUtility.FromArgb(70, 70, 130);
        private static readonly Color seaColor = ColorUtility.FromArgb(179, 229, 251);
        private static readonly Color landOutlineColor = ColorUtility.FromArgb(0, 152, 228);
        private static readonly Color riverColor = ColorUtility.FromArgb(0, 152, 228);
        private static readonly Color radioAidColor = ColorUtility.FromArgb(0, 0, 255);
        private static readonly Color obstructionColor = ColorUtility.FromArgb(57, 44, 119);
        private static readonly Color obstructionMultipleColor = ColorUtility.FromArgb(128, 128, 128);

        /// <summary>
        /// Pairs of rising keys, from 1000 to 20000, with colours; GetTerrainColors returns this
        /// same array instance for every scale, so all callers share it.
        /// </summary>
        private static readonly KeyValuePair<int, Color>[] terrainColors = new KeyValuePair<int, Color>[]
		{
		    new KeyValuePair<int, Color>(1000, ColorUtility.FromArgb(250, 250, 250)),
            new KeyValuePair<int, Color>(2000, ColorUtility.FromArgb(250, 250, 227)),
            new KeyValuePair<int, Color>(3000, ColorUtility.FromArgb(250, 250, 200)),
            new KeyValuePair<int, Color>(5000, ColorUtility.FromArgb(250, 234, 162)),
            new KeyValuePair<int, Color>(8000, ColorUtility.FromArgb(250, 211, 147)),
            new KeyValuePair<int, Color>(12000, ColorUtility.FromArgb(247, 177, 125)),
            new KeyValuePair<int, Color>(20000, ColorUtility.FromArgb(215, 233, 237))
		};

        private static readonly Color roadColor = ColorUtility.Gray;
        private static readonly Color roadMedianColor = ColorUtility.White;

        private static readonly Color railwayColor = ColorUtility.Black;

        // Constructor

        public FrenchChartRenderer()
        { }

        // Public methods & properties

        public override string ShortName
        {
            get { return "frvfr"; }
        }

        public override string FriendlyName
        {
            get { return "French SIA"; }
        }

        /// <summary>
        /// Town, water and isle areas get fixed solid fills, and only isles also get a border pen;
        /// every other type falls through to the base renderer, which sets borderPen itself.
        /// </summary>
        public override PelroZoBrush CreateGroundCoverBrush(PortableProjection projection, GroundCoverType type, out PelroZoPen borderPen)
        {
            // Assigned first because an out parameter must be set on every path, including the
            // cases that return without a border.
            borderPen = null;

            switch (type)
            {
                case GroundCoverType.Town:
                    return new PelroZoSolidBrush(ColorUtility.FromArgb(201, 221, 108));
                case GroundCoverType.Sea:
                case GroundCoverType.SalineLagoon:
                case GroundCoverType.FreshwaterLagoon:
                    return new PelroZoSolidBrush(ColorUtility.FromArgb(185, 232, 250));
                case GroundCoverType.Isle:
                    borderPen = new PelroZoPen(ColorUtility.FromArgb(0, 0, 10));
                    return new PelroZoSolidBrush(ColorUtility.FromArgb(254, 249, 68));
                default:
                    return base.CreateGroundCoverBrush(projection, type, out borderPen);
            }
        }

        public override bool CanAirspaceBeAggregated(AirspaceEntity airspace)
        {
            return false;
        }

        public override PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile)
        {
            // The modifier sets alpha as (int)(255 * opacity); for example 0.5 gives (int)127.5 =
            // 127. The classification-based and fixed colours below ignore it.
            float opacity = GetOpacityModifier(airspace);

            switch (airspace.Type)
            {
                case AirspaceType.AdiznFirst:
                    return new PelroZoPen(ColorUtility.Black, eighthMile);
                case AirspaceType.Edsz:
                case AirspaceType.RestrictedArea:
                case AirspaceType.DangerZone:
                    return new PelroZoPen(ColorUtility.FromArgb((int)(255 * opacity), redColor), eighthMile);
                case AirspaceType.ControlledEsterelWest:
                    // Controlled borders are a third wider than the eighth-mile base width; for an
                    // eighthMile of 3 the pen is 3.99 units wide.
                    PelroZoPen borderPen = new PelroZoPen(GetControlledAirspaceBorderColor(airspace.Classification), eighthMile * 1.33f);
                    // Only class A is drawn solid; every other class gets a dotted border.
                    if (airspace.Classification != AirspaceClassification.A)
                        borderPen.DashStyle = PelroZoDashStyle.Dot;
                    return borderPen;
                case AirspaceType.TerminalRouteAreaLower:
                case AirspaceType.TerminalRouteAreaUpper:
                    return new PelroZoPen(ColorUtility.FromArgb((int)(255 * opacity), blueColor), eighthMile * 1.33f) { DashStyle = PelroZoDashStyle.Dot };
                case AirspaceType.ControlledTma:
                    // Reuses the borderPen local declared in the previous case, which compiles
                    // because all sections of a switch block share one scope; it is assigned
                    // afresh here.
                    borderPen = new PelroZoPen(GetControlledAirspaceBorderColor(airspace.Classification), eighthMile * 1.33f);
                    // A CTR subtype is dashed and any other TMA subtype stays solid; the test is
                    // an exact, case-sensitive string match.
                    if (airspace.SubType == "CTR")
                        borderPen.DashStyle = PelroZoDashStyle.Dash;
                    return borderPen;
                case AirspaceType.Gliding:
                case AirspaceType.TrafficCircuitArea:
                    return new PelroZoPen(ColorUtility.Gray, eighthMile);
                case AirspaceType.Notam:
                    NotamDefaultAirspace nda1 = airspace as NotamDefaultAirspace;
                    // An airspace typed Notam that is not a NotamDefaultAirspace falls back to
                    // DummyNotam, so a pen is still produced.
                    return CreateNotamPen(nda1 != null ? nda1.Notam : DummyNotam, eighthMile);
                case AirspaceType.Utl:
                    return new PelroZoPen(ColorUtility.FromArgb(150, ColorUtility.FromArgb(0, 0, 138)), eighthMile) { DashStyle = PelroZoDashStyle.Dash };
                default:
                    // Any type not listed above yields no outline pen.
                    return null;
            }
        }

        /// <summary>
        /// Follows CreateAirspaceOutlinePen type by type; fills are hatched, solid or null, and
        /// fillRule stays NeverFill on every path.
        /// </summary>
        public override PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, out AirspaceFillRule fillRule)
        {
            fillRule = AirspaceFillRule.NeverFill;

            float opacity = GetOpacityModifier(airspace);

            switch (airspace.Type)
            {
                case AirspaceType.AdiznFirst:
                    return null;
                case AirspaceType.Edsz:
                    // Edsz uses a cross-hatch and restricted or danger areas a single diagonal,
                    // both over a transparent background so only the hatch lines are painted.
                    return new PelroZoHatchBrush(PelroZoHatchStyle.DiagonalCross, ColorUtility.FromArgb((int)(255 * opacity), redColor), Color.Transparent);
                case AirspaceType.RestrictedArea:
                case AirspaceType.DangerZone:
                    return new PelroZoHatchBrush(PelroZoHatchStyle.LightUpwardDiagonal, ColorUtility.FromArgb((int)(255 * opacity), redColor), Color.Transparent);
                case AirspaceType.ControlledEsterelWest:
                    return new PelroZoSolidBrush(GetControlledAirspaceFillColor(airspace.Classification));
                case AirspaceType.TerminalRouteAreaLower:
                case AirspaceType.TerminalRouteAreaUpper:
                    return null;
                case AirspaceType.ControlledTma:
                    return new PelroZoSolidBrush(GetControlledAirspaceFillColor(airspace.Classification));
                case AirspaceType.Gliding:
                case AirspaceType.TrafficCircuitArea:
                    // A fixed alpha of 40 out of 255 gives a faint grey wash that ignores the
                    // opacity modifier.
                    return new PelroZoSolidBrush(ColorUtility.FromArgb(40, ColorUtility.Gray));
                case AirspaceType.Notam:
                    NotamDefaultAirspace nda1 = airspace as NotamDefaultAirspace;
                    return CreateNotamBrush(nda1 != null ? nda1.Notam : DummyNotam);
                case AirspaceType.Utl:
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Alpha sets the emphasis: A and C fill at 153 of 255, E at 41 and F at 50. Class C and
        /// any unlisted class share the default arm, while G throws NotSupportedException, so a
        /// class G airspace must not reach this helper.
        /// </summary>
        private static Color GetControlledAirspaceFillColor(AirspaceClassification classification)
        {
            switch (classification)
            {
                case AirspaceClassification.A:
                    return ColorUtility.FromArgb(153, ColorUtility.FromArgb(231, 26, 41));
                case AirspaceClassification.C:
                default:
                    return ColorUtility.FromArgb(153, ColorUtility.FromArgb(49, 48, 123));
                case AirspaceClassification.E:
                    return ColorUtility.FromArgb(41, ColorUtility.FromArgb(68, 68, 160));
                case AirspaceClassification.F:
                    return ColorUtility.FromArgb(50, ColorUtility.FromArgb(218, 165, 33));
                case AirspaceClassification.G:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Same class arms as the fill helper: A gets a red, C, E and unlisted classes get
        /// blueColor, F reuses the RGB of the class F fill at full alpha, and G again throws
        /// NotSupportedException.
        /// </summary>
        private Color GetControlledAirspaceBorderColor(AirspaceClassification classification)
        {
            switch (classification)
            {
                case AirspaceClassification.A:
                    return ColorUtility.FromArgb(209, 52, 63);
                case AirspaceClassification.C:
                default:
                    return blueColor;
                case AirspaceClassification.E:
                    return blueColor;
                case AirspaceClassification.F:
                    return ColorUtility.FromArgb(218, 165, 33);
                case AirspaceClassification.G:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The scale argument is not used.
        /// </summary>
        public override KeyValuePair<int, Color>[] GetTerrainColors(double scale)
        {
            return terrainColors;
        }

        /// <summary>
        /// Uses the same colour as the isle ground cover fill, and TownWaypointPen matches the isle
        /// border; each access builds a new object.
        /// </summary>
        public override PelroZoBrush TownWaypointBrush
        {
            get { return new PelroZoSolidBrush(ColorUtility.FromArgb(254, 249, 68)); }
        }

        public override PelroZoPen TownWaypointPen
        {
            get { return new PelroZoPen(ColorUtility.FromArgb(0, 0, 10)); }
        }

        /// <summary>
        /// Roads with a median get a wide grey pen plus a 1-unit white median pen, with a minimum
        /// width of 3: an eighthMile of 2 gives max(3, 2.4) = 3, and 5 gives 6.
        /// </summary>
        public override PelroZoPen CreateRoadPen(Road road, MercatorProjection projection, out PelroZoPen medianPen)
        {
            medianPen = null;

            if (road.Median)
            {
                medianPen = new PelroZoPen(roadMedianColor, 1);
                return new PelroZoPen(roadColor, Math.Max(3f, projection.EighthMile * 1.2f));
            }
            else
            {
                // Plain roads use 0.7 of an eighth mile with a minimum of 1.5; an eighthMile of 4
                // gives 2.8.
                return new PelroZoPen(roadColor, Math.Max(1.5f, projection.EighthMile * 0.7f));
            }
        }

        public override Color RailwayColor
        {
            get { return railwayColor; }
        }

        public override Color SeaColor
        {
            get { return seaColor; }
        }

        public override Color LandOutlineColor
        {
            get { return landOutlineColor; }
        }

        public override Color RiverColor
        {
            get { return riverColor; }
        }

        public override Color ObstructionMultipleColor
        {
            get { return obstructionMultipleColor; }
        }
    }
}
