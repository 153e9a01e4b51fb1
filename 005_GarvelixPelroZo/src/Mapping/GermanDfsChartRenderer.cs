/*
 * Supplies the colours, pens, brushes, symbols and label styles that the base chart renderer asks
 * for when drawing a German DFS-style chart. Each override looks at an entity's type,
 * classification, subtype or the map scale and returns a styling object, or null or an empty label
 * style to leave the item undrawn. Colours and one terrain style are built once in the static
 * constructor and shared by every instance. Per-instance pens, brushes and symbols are built in
 * the instance constructor and handed out again on each call. The airspace outline and fill
 * methods both scale colour alpha by ChartRenderer.GetOpacityModifier, and class G controlled
 * airspace that reaches the colour helpers throws NotSupportedException.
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
	/// A renderer that draws a GDI style German 1:500,000 DFS chart.
	/// </summary>
    class GermanDfsChartRenderer : PelroZoBaseChartRenderer
	{
		/// <summary>
		/// The airspace outline and fill code reads the .A of these colours and multiplies it by an
		/// opacity modifier, so the alpha stored here is the highest opacity those pens and brushes
		/// can reach.
		/// </summary>
		private static readonly Color pinkColor = ColorUtility.FromArgb(70, 180, 10, 0);
        private static readonly Color solidBlueColor = ColorUtility.FromArgb(230, 0x00, 0x00, 0xa8);
        private static readonly Color halfBlueColor = ColorUtility.FromArgb(0x50, 0x00, 0x46, 0xff);
        private static readonly Color quarterBlueColor = ColorUtility.FromArgb(0x20, 0x00, 0x46, 0xff);
        private static readonly Color classAOutlineColor = ColorUtility.FromArgb(0xed, 0x84, 0x14, 0x54);
        private static readonly Color suaOutlineColor =  ColorUtility.FromArgb(0xdb, 0x00, 0x30);
        private static readonly Color seaColor = ColorUtility.FromArgb(186, 216, 241);
        private static readonly Color riverColor = ColorUtility.FromArgb(0, 159, 199);
        private static readonly Color roadColor = ColorUtility.FromArgb(255, 0, 0);
        private static readonly Color roadMedianColor = ColorUtility.FromArgb(255, 255, 255);
        private static readonly Color railwayColor = ColorUtility.FromArgb(0, 0, 0);

	    /// <summary>
	    /// One instance is shared by every renderer of this class, and GetTerrainRendering returns
	    /// it for any scale, so changing its properties changes terrain drawing for all of them.
	    /// </summary>
	    private static TerrainRenderingStyle terrainRendering;

        /// <summary>
        /// Built per instance in the constructor and returned unchanged by the
        /// ObstructionRenderingStyle property and used for obstruction label colour.
        /// </summary>
        private ObstructionRenderingStyle obstructionStyle;

        private PelroZoBrush urbanBrush;
        private PelroZoBrush treesBrush;
        private PelroZoBrush waterBodyBrush;
        private PelroZoPen urbanPen;
        private PelroZoPen waterBodyPen;
        /// <summary>
        /// GetRailwayPen changes the thickness and colour of this pen and returns it on every call,
        /// so each caller shares one pen whose state reflects the latest call.
        /// </summary>
        private PelroZoPen railwayPen;

	    /// <summary>
	    /// Built once per instance; CreateSymbolForEntity returns this same object for every Town,
	    /// and GetRadioAidSymbol does the same with radioAidSymbol.
	    /// </summary>
	    private PelroZoWaypointSymbol townSymbol;
        private PelroZoWaypointSymbol radioAidSymbol;

		/// <summary>
		/// Runs once before first use of the class and fills the shared terrain style with land
		/// colours, country edges and elevation bands.
		/// </summary>
		static GermanDfsChartRenderer()
		{
            terrainRendering = new TerrainRenderingStyle();
            terrainRendering.LandFillColor = ColorUtility.FromArgb(250, 250, 250);
            terrainRendering.LandBorderColor = ColorUtility.FromArgb(32, 173, 207);
            terrainRendering.ShouldDrawCountryEdges = true;
            // The keys rise from 1000 to 20000 while the grey darkens from 250 to 190, so higher
            // bands draw slightly darker.
            terrainRendering.ElevationColors = new KeyValuePair<int, Color>[] 
            { 
                new KeyValuePair<int, Color>(1000, ColorUtility.FromArgb(250, 250, 250)),
                new KeyValuePair<int, Color>(2000, ColorUtility.FromArgb(245, 245, 245)),
                new KeyValuePair<int, Color>(3000, ColorUtility.FromArgb(240, 240, 240)),
                new KeyValuePair<int, Color>(6000, ColorUtility.FromArgb(235, 235, 235)),
                new KeyValuePair<int, Color>(10000, ColorUtility.FromArgb(230, 230, 230)),
                new KeyValuePair<int, Color>(15000, ColorUtility.FromArgb(210, 210, 210)),
                new KeyValuePair<int, Color>(20000, ColorUtility.FromArgb(190, 190, 190))
            };
		}

        public GermanDfsChartRenderer()
		{
            // Color.FromArgb(int, Color) keeps the RGB of solidBlueColor but replaces its alpha
            // with 160; the lighting pen then reuses the fill brush colour so obstruction lights
            // match the obstruction fill.
            obstructionStyle = new ObstructionRenderingStyle(Color.FromArgb(160, solidBlueColor));
            obstructionStyle.LightingPen = new PelroZoPen(obstructionStyle.FillBrush.Color);

            urbanBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(249, 205, 0));
            urbanPen = new PelroZoPen(ColorUtility.FromArgb(115, 101, 29));
            treesBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(89, 132, 255, 0));
            waterBodyBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(161, 207, 230));
            waterBodyPen = new PelroZoPen(ColorUtility.FromArgb(84, 169, 211));
            railwayPen = new PelroZoPen(railwayColor);

            // Towns get a dark brown outline with a yellow fill, while radio aids get only a blue
            // pen and no brush.
            townSymbol = new PelroZoWaypointSymbol(new PelroZoPen(ColorUtility.FromArgb(75, 60, 0)), new PelroZoSolidBrush(ColorUtility.FromArgb(248, 204, 0)));
            radioAidSymbol = new PelroZoWaypointSymbol(new PelroZoPen(solidBlueColor));
		}

        public override PelroZoWaypointSymbol CreateSymbolForEntity(Entity entity)
        {
            // Only towns are handled here; every other entity type gets whatever the base renderer
            // chooses.
            if (entity is Town) return townSymbol;

            return base.CreateSymbolForEntity(entity);
        }

        public override ObstructionRenderingStyle ObstructionRenderingStyle
        {
            get { return obstructionStyle; }
        }

        /// <summary>
        /// The scale is ignored, so every zoom level shares the single static terrain style.
        /// </summary>
        public override TerrainRenderingStyle GetTerrainRendering(double scale)
        {
            return terrainRendering;
        }

		public override string ShortName
        {
            get { return "dedfs2"; }
        }

		public override string FriendlyName
        {
            get { return "German DFS"; }
        }

        public override PelroZoPen CreateGeographicalBorderPen(GeographicalBorder border, PortableProjection projection)
        {
            // Every geographical border gets a new 0.75 mm black pen, whatever the border or
            // projection.
            return new PelroZoPen(Color.Black, ScaledRendering.MM(0.75f));
        }

		/// <summary>
		/// Only class E CTR/CTA airspace with an empty subtype can be merged; a CTR subtype or any
		/// other class returns false. SubType is read through .Length, so it is expected to be
		/// non-null here.
		/// </summary>
		public override bool CanAirspaceBeAggregated(AirspaceEntity airspace)
		{
			if ((airspace.Type == AirspaceType.CtrCta) &&
				(airspace.Classification == AirspaceClassification.E) &&
				(airspace.SubType.Length == 0))
            {
                return true;
            }

			return false;
		}

        public override bool IsAirspaceAggregateWith(AirspaceEntity aggregate, AirspaceEntity candidate)
        {
            // Two airspaces belong to one aggregate only when type, classification and subtype all
            // match; the subtype comparison is the ordinal string equality of ==.
            if ((aggregate.Type == candidate.Type) && (aggregate.Classification == candidate.Classification) && (aggregate.SubType == candidate.SubType))
            {
                return true;
            }

            return false;
        }

        public override PelroZoBrush CreateAirspaceAggregateBrush(AirspaceEntity airspace, float defaultThinPenSize, float defaultFillPenSize, AirspaceRenderFlags renderFlags, out float fillPenSize, out PelroZoPen pen)
        {
            // No brush and no pen are supplied for aggregates, and the fill pen size passes
            // through unchanged from the default.
            pen = null;
            fillPenSize = defaultFillPenSize;

            return null;
        }

        public override PelroZoBrush GetGroundCoverBrush(PortableProjection projection, GroundCoverType type, double largestDimensionNm, out PelroZoPen borderPen)
        {
            borderPen = null;

            switch (type)
            {
                case GroundCoverType.Urban:

                    // Urban areas whose largest dimension is under 1.3 nm get no brush and keep a
                    // null border pen; an area of 1.0 nm is skipped, while one of exactly 1.3 nm
                    // is filled and outlined.
                    if (largestDimensionNm < 1.3)
                    {
                        return null;
                    }

                    borderPen = urbanPen;
                    return urbanBrush; 

                // Wooded and planted areas are filled without a border, since borderPen stays
                // null.
                case GroundCoverType.WOOD:
                case GroundCoverType.Trees:
                case GroundCoverType.PLANTED:
                    return treesBrush;

                // Sand shares the water brush and border pen with rivers and inland water bodies.
                case GroundCoverType.Sand:
                case GroundCoverType.InlandWaterRiver:
                case GroundCoverType.InlandWaterBody:
                    borderPen = waterBodyPen;
                    return waterBodyBrush;

                default:
                    // Any other cover type goes to the base renderer, which also sets borderPen
                    // through the out parameter.
                    return base.GetGroundCoverBrush(projection, type, largestDimensionNm, out borderPen);
            }
        }

        public override PelroZoWaypointSymbol GetAerodromeSymbol(Aerodrome airfield)
        {
            Color outlineColor;

            // Helipads and heliports are outlined in black, and all other aerodromes in solid
            // blue.
            if ((airfield.FacilityType == AirfieldFacilityType.Helipad) || (airfield.FacilityType == AirfieldFacilityType.Heliport))
            {
                outlineColor = Color.Black;
            }
            else
            {
                outlineColor = solidBlueColor;
            }

            PelroZoPen pen = new PelroZoPen(outlineColor);
            PelroZoSolidBrush brush = null;

            // Heliports get a yellow fill and non-military fields a white fill; a military field
            // that is not a heli site keeps a null brush and is drawn as an outline only.
            if ((airfield.FacilityType == AirfieldFacilityType.Helipad) || (airfield.FacilityType == AirfieldFacilityType.Heliport))
            {
                brush = new PelroZoSolidBrush(Color.FromArgb(255, 216, 0));
            }
            else if (airfield.TrafficType != AirfieldPrimaryTrafficType.Military)
            {
                brush = new PelroZoSolidBrush(ColorUtility.White);
            }

            // A new symbol is built on each call, unlike the shared town and radio aid symbols.
            return new PelroZoWaypointSymbol(pen, brush);
        }

        public override PelroZoWaypointSymbol GetRadioAidSymbol(RadioAid radioAid)
        {
            return radioAidSymbol;
        }

        /// <summary>
        /// Builds the label text for a reporting point. It starts with the friendly name plus
        /// identifier as primary text and the identifier as alternate text. For mandatory or
        /// lighthouse points the later checks overwrite these in turn: a single letter, then a
        /// two-character letter-digit name, then a letter-digit identifier, so the identifier test
        /// wins when several match. For example, identifier "N1" makes the primary text the
        /// phonetic word for 'N' followed by " 1", with "N1" as the alternate.
        /// </summary>
        public static void GetLabelTextFromReportingPoint(ReportingPoint rp, out string primaryText, out string alternateText)
        {
            primaryText = rp.FriendlyNameAndIdentifier;

            // The alternate text is kept only when name and identifier are both non-empty and
            // differ; otherwise it is null so the same text is not shown twice.
            if ((rp.Name.Length != 0) && (rp.Identifier.Length != 0) && (rp.Name != rp.Identifier))
			{
                alternateText = rp.Identifier;
			}
			else
			{
				alternateText = null;
			}

            // A reporting point that is not a VisualReportingPoint counts as Optional, so the
            // phonetic replacements below are skipped for it.
            ReportingPointType rpType = (rp as VisualReportingPoint) == null ? Aviation.ReportingPointType.Optional : ((VisualReportingPoint)rp).Type;

            if ((rpType == ReportingPointType.Mandatory) || (rpType == Aviation.ReportingPointType.LighthouseOrBeacon))
			{
                string single = rp.GetSingleLetter();

                // GetSingleLetter can return null, in which case the texts set above stay as they
                // were.
                if (single != null)
                {
                    primaryText = Phonetics.GetPhoneticString(single[0]);
                    alternateText = single;
                }

                // Only a name of exactly two characters, a letter followed by a digit such as
                // "E2", is spelled phonetically with its digit kept.
                if ((rp.Name.Length == 2) && Char.IsLetter(rp.Name, 0) && Char.IsDigit(rp.Name, 1))
                {
                    primaryText = Phonetics.GetPhoneticString(rp.Name[0]) + " " + rp.Name[1].ToString();
                    alternateText = rp.Name;
                }

                if ((rp.Identifier.Length == 2) && Char.IsLetter(rp.Identifier, 0) && Char.IsDigit(rp.Identifier, 1))
                {
                    primaryText = Phonetics.GetPhoneticString(rp.Identifier[0]) + " " + rp.Identifier[1].ToString();
                    alternateText = rp.Identifier;
                }
			}

        }

        /// <summary>
        /// Tests the entity against each type in turn and returns the first style that applies.
        /// Some branches can fall through without returning, such as low obstructions, unstyled
        /// airways and other road types. Those go on to the later checks and end at
        /// PelroZoLabelStyle.Empty when nothing else matches.
        /// </summary>
        public override PelroZoLabelStyle GetEntityLabelStyle(Entity entity, double scale, bool printing)
        {
            Aerodrome aerodrome = entity as Aerodrome;

            if (aerodrome != null)
            {
                Color outlineColor = solidBlueColor;

                // The label outline follows GetAerodromeSymbol: black for heli sites and blue for
                // everything else, with a white fill in both cases.
                if ((aerodrome.FacilityType == AirfieldFacilityType.Helipad) || (aerodrome.FacilityType == AirfieldFacilityType.Heliport))
                {
                    outlineColor = Color.Black;
                }

                return GetAirfieldLabelStyle(aerodrome, outlineColor, ColorUtility.White, scale, printing);
            }

            Obstruction o = entity as Obstruction;

            if (o != null)
            {
                // Only obstructions whose clipping height is 500 or more get this label style; one
                // at 499 falls through to the remaining checks.
                if (o.GetHeightForClipping() >= 500)
                {
                    return new PelroZoLabelStyle(this.ObstructionRenderingStyle.FillBrush.Color, 35, PelroZoLabelStyle.SmallFontSize);
                }
            }

            Town t = entity as Town;

            if (t != null)
            {
                // Large towns are labelled at full size and in bold, and all other towns in the
                // small font without bold.
                float emSize = (t.Importance == TownImportance.Large) ? 1f : PelroZoLabelStyle.SmallFontSize;
                bool bold = t.Importance == TownImportance.Large;

                return new PelroZoLabelStyle(ColorUtility.Black, 30, emSize)
                {
                    Bold = bold
                }; 
            }

            VisualReportingPoint vrp = entity as VisualReportingPoint;

            if (vrp != null)
            {
                ReportingPointType rpType = vrp.Type;
                // Mandatory and lighthouse points, the ones whose text
                // GetLabelTextFromReportingPoint may spell phonetically, are shown bold at full
                // size; all others use the small font. Both kinds get a white outline.
                if ((rpType == ReportingPointType.Mandatory) || (rpType == ReportingPointType.LighthouseOrBeacon))
                {
                    return new PelroZoLabelStyle(solidBlueColor, 10, 1f)
                    {
                        Bold = true,
                        OutlineColor = ColorUtility.White
                    };
                }

                return new PelroZoLabelStyle(solidBlueColor, 10, PelroZoLabelStyle.SmallFontSize)
                {
                    OutlineColor = ColorUtility.White
                };
            }

            AirspaceEntity airspace = entity as AirspaceEntity;

            if (airspace != null)
            {
                // ATZs get no label, just as CreateAirspaceOutlinePen and CreateAirspaceFillBrush
                // give them no pen and no brush.
                if (airspace.Type == AirspaceType.Atz)
                {
                    return PelroZoLabelStyle.Empty;
                }

                else
                {
                    // Other airspaces keep the base style, but their background is set to white at
                    // alpha 192 so the label stands out from the fills beneath it.
                    PelroZoLabelStyle style = base.GetEntityLabelStyle(airspace, scale, printing);
                    style.BackColor = ColorUtility.FromArgb(192, 255, 255, 255);
                    return style;
                }
            }

            if (entity is SpotElevation)
            {
                return new PelroZoLabelStyle(ColorUtility.Black, 40, PelroZoLabelStyle.SmallFontSize);
            }

            if (entity is PointOfInterest)
            {
                return new PelroZoLabelStyle(ColorUtility.FromArgb(98, 55, 0), 45, PelroZoLabelStyle.SmallFontSize)
                {
                    Italic = true
                };
            }

            if (entity is RadioAid)
            {
                return new PelroZoLabelStyle(solidBlueColor, 25, 1.0f)
                {
                    Bold = true,
                    OutlineColor = ColorUtility.White
                }; 
            }

            if (entity is UserWaypoint)
            {
                return new PelroZoLabelStyle(ChartRenderer.UserWaypointLabelColor, 15, PelroZoLabelStyle.SmallFontSize)
                {
                    OutlineColor = ColorUtility.White
                }; 
            }

            AirwaySection section = entity as AirwaySection;

            if (section != null)
            {
                // Airway labels appear only at scales of 1,000,000 or less and only when
                // CreateRoutePen gives a pen. Upper airway types use white text on the pen's
                // colour and lower airways black text on white. Other airway types fall through.
                if (scale <= 1000000)
                {
                    PelroZoPen pen = CreateRoutePen(section, 1, (float)scale);

                    if (pen != null)
                    {
                        if ((section.Type == AirwayType.UpperAirway) || (section.Type == AirwayType.UpperGNSSAirway) || (section.Type == AirwayType.UpperRNAVAirway))
                        {
                            return new PelroZoLabelStyle(ColorUtility.White, 20, 1f)
                            {
                                BackColor = pen.Color
                            };
                        }

                        if (section.Type == AirwayType.LowerAirway)
                        {
                            return new PelroZoLabelStyle(ColorUtility.Black, 20, 1f)
                            {
                                BackColor = ColorUtility.White
                            };
                        }
                    }
                }
           }

           MountainPass mp = entity as MountainPass;

           if (mp != null)
           {
                return new PelroZoLabelStyle(ColorUtility.Black, 29, PelroZoLabelStyle.SmallFontSize)
                {
                    Italic = true
                };
           }

            RoadLabel label = entity as RoadLabel;

            if (label != null)
            {
                // Expressway labels use white text on half-transparent red with a red outline,
                // plain roads use red text, and other road types fall through to the empty style.
                switch (label.Type)
                {
                    case RoadType.Expressway:
                    case RoadType.Expressway_Twinway_UIA:
                    case RoadType.Expressway_Multilane_UIA:
                        return new PelroZoLabelStyle(roadMedianColor, 40, PelroZoLabelStyle.SmallFontSize)
                        {
                            BackColor = ColorUtility.FromArgb(192, roadColor),
                            OutlineColor = roadColor
                        };

                    case RoadType.Road:
                        return new PelroZoLabelStyle(roadColor, 40, PelroZoLabelStyle.SmallFontSize);

                     default:
                         break;
                }
            }

            // Any entity not matched above gets an empty label style.
            return PelroZoLabelStyle.Empty;
        }

        /// <summary>
        /// Widths are multiples of eighthMile, and alpha is the colour's own alpha times the
        /// opacity modifier, cut to an int. For example, if solidBlueColor.A is 230 and the
        /// modifier is 0.5, the pen alpha is 115. Types with no case, and FIS sectors whose subtype
        /// is not "FIS", get null.
        /// </summary>
        public override PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile, AirspaceRenderFlags renderFlags)
        {
            float opacityModifier = ChartRenderer.GetOpacityModifier(airspace, renderFlags);

            switch (airspace.Type)
            {
                case AirspaceType.Atz:
                    return null;

                case AirspaceType.MOA:
                    return new PelroZoPen(ColorUtility.FromArgb((int)(suaOutlineColor.A * opacityModifier), suaOutlineColor), eighthMile * 1.33f);

                case AirspaceType.Aerial_Firing:
                case AirspaceType.LowFlyingArea:
                    return new PelroZoPen(ColorUtility.FromArgb((int)(suaOutlineColor.A * opacityModifier), suaOutlineColor), eighthMile);

                case AirspaceType.NoFlyZone:
                case AirspaceType.NoGliding:
                    return new PelroZoPen(ColorUtility.FromArgb((int)(solidBlueColor.A * opacityModifier), solidBlueColor), eighthMile * 1.25f)
                    {
                        DashStyle = PelroZoDashStyle.Dot
                    };

                case AirspaceType.RadioMandatoryZone:
                case AirspaceType.CtrCta:

                    float penSize;

                    // Class E is tested first, so a class E CTR gets the 1.5× width rather than
                    // 1.1×. With eighthMile 4, class E gives 6, a non-E CTR gives 4.4, and
                    // anything else gives 4.
                    if (airspace.Classification == AirspaceClassification.E)
                    {
                        penSize = eighthMile * 1.5f;
                    }
                    else if (airspace.SubType == "CTR")
                    {
                        penSize = eighthMile * 1.1f;
                    }
                    else
                    {
                        penSize = eighthMile;
                    }

                    // Class G throws NotSupportedException inside
                    // GetControlledAirspaceBorderColor, so it must not reach this branch.
                    Color borderColor = GetControlledAirspaceBorderColor(airspace.Classification);
                    borderColor = ColorUtility.FromArgb((int)(borderColor.A * opacityModifier), borderColor);
                    PelroZoPen pen = new PelroZoPen(borderColor, penSize);

                    // CTRs are dashed whatever their class; other controlled airspace keeps a
                    // solid line.
                    if (airspace.SubType == "CTR")
                    {
                        pen.DashStyle = PelroZoDashStyle.Dash82;
                    }

                    return pen;

                case AirspaceType.FIRUIR:
                case AirspaceType.DangerArea:

                    // Parachute drop zones and aerobatics areas get a dashed red line one
                    // eighth-mile wide, and other FIR/UIR and danger areas a thinner solid blue
                    // line at 0.7×.
                    if (airspace.IsParachuteDropzone() || (airspace.SubType == "Aerobatics"))
                    {
                        return new PelroZoPen(ColorUtility.FromArgb((int)(suaOutlineColor.A * opacityModifier), suaOutlineColor), eighthMile * 1f)
                        {
                            DashStyle = PelroZoDashStyle.Dash3_3
                        };
                    }

                    return new PelroZoPen(ColorUtility.FromArgb((int)(solidBlueColor.A * opacityModifier), solidBlueColor), eighthMile * 0.7f);

                case AirspaceType.NOTAMDefaultBoundingBox:
                    NotamDefaultAirspace notamAirspace = airspace as NotamDefaultAirspace;
                    // Airspace that is not a NotamDefaultAirspace is styled from DummyNotam, so
                    // CreateNotamPen always gets a NOTAM.
                    return CreateNotamPen((notamAirspace != null) ? notamAirspace.Notam : DummyNotam, eighthMile);

                case AirspaceType.FISSector:
                    // This colour is fixed and is not scaled by the opacity modifier. The width is
                    // twice eighthMile but never less than 0.5 mm.
                    if (airspace.SubType == "FIS")
                    {
                        return new PelroZoPen(ColorUtility.FromArgb(192, 0, 192, 50), Math.Max(eighthMile * 2, ScaledRendering.MMPrecise(0.5f)))
                        {
                            DashStyle = PelroZoDashStyle.Dash
                        };
                    }
                    break;

                case AirspaceType.Bird_Sanctuary:
                case AirspaceType.Microlight_Training_Area:
                case AirspaceType.Glider_Site:
                case AirspaceType.Parachuting:
                    // The checks run in order, so the first match wins: bird zone, then
                    // transponder-mandatory, then radio-mandatory, and otherwise a dashed blue
                    // line.
                    if (AirspaceEntity.IsBirdZone(airspace))
                    {
                        return new PelroZoPen(ColorUtility.FromArgb((int)(230 * opacityModifier), 1, 190, 26), eighthMile * 1f);
                    }

                    if (AirspaceEntity.IsTransponderMandatoryZone(airspace))
                    {
                        return new PelroZoPen(ColorUtility.FromArgb((int)(128 * opacityModifier), 0, 0, 0), eighthMile * 3)
                        {
                            DashStyle = PelroZoDashStyle.DashDot
                        };
                    }

                    if (AirspaceEntity.IsRadioMandatoryZone(airspace))
                    {
                        return new PelroZoPen(ColorUtility.FromArgb((int)(solidBlueColor.A * opacityModifier), solidBlueColor), eighthMile)
                        {
                            DashStyle = PelroZoDashStyle.Dash3_3
                        };
                    }

                    return new PelroZoPen(ColorUtility.FromArgb((int)(solidBlueColor.A * opacityModifier), solidBlueColor), eighthMile)
                    {
                        DashStyle = PelroZoDashStyle.Dash
                    };

                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// fillRule starts as FillAtGroundLevel and is changed to NeverFill only for the hatched
        /// types below. Types with no case return null and keep the default rule.
        /// </summary>
        public override PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, AirspaceRenderFlags renderFlags, out AirspaceFillRule fillRule)
        {
            fillRule = AirspaceFillRule.FillAtGroundLevel;
            float opacityModifier = ChartRenderer.GetOpacityModifier(airspace, renderFlags);

            switch (airspace.Type)
            {
                case AirspaceType.Atz:
                    return null;

                case AirspaceType.MOA:
                case AirspaceType.LowFlyingArea:
                    fillRule = AirspaceFillRule.NeverFill;
                    return new PelroZoHatchBrush(PelroZoHatchStyle.LightUpwardDiagonal, ColorUtility.FromArgb((int)(suaOutlineColor.A * opacityModifier), suaOutlineColor), Color.Transparent);

                case AirspaceType.Aerial_Firing:
                    // The hatch style is picked by casting the enum from its raw value: 2 for
                    // HIRTA, otherwise 0. Changing the order of PelroZoHatchStyle members changes
                    // which pattern appears here.
                    int hatch = (airspace.SubType == "HIRTA") ? 2 : 0;

                    // HIRTA areas are filled at ground level, and all other aerial firing areas
                    // use NeverFill.
                    if (airspace.SubType == "HIRTA")
                    {
                        fillRule = AirspaceFillRule.FillAtGroundLevel;
                    }
                    else
                    {
                        fillRule = AirspaceFillRule.NeverFill;
                    }

                    return new PelroZoHatchBrush((PelroZoHatchStyle)hatch, ColorUtility.FromArgb((int)(suaOutlineColor.A  * opacityModifier), suaOutlineColor), Color.Transparent); 

                case AirspaceType.RadioMandatoryZone:
                    // This fill is not scaled by the opacity modifier. A class G zone throws from
                    // GetControlledAirspaceFillColor.
                    return new PelroZoSolidBrush(GetControlledAirspaceFillColor(airspace.Classification));

                case AirspaceType.NoFlyZone:
                case AirspaceType.NoGliding:
                    return null;

                case AirspaceType.CtrCta:
                    
                    // The CTR subtype is checked before class, so every CTR is filled pink, class
                    // E and F included. Non-CTR class E and F airspace is left unfilled, and class
                    // A falls through to the same pink from GetControlledAirspaceFillColor.
                    if (airspace.SubType == "CTR")
                    {
                        return new PelroZoSolidBrush(ColorUtility.FromArgb((int)(pinkColor.A * opacityModifier), pinkColor));
                    }

                    if ((airspace.Classification == AirspaceClassification.E) || (airspace.Classification == AirspaceClassification.F))
                    {
                        return null;
                    }

                    Color fillColor = GetControlledAirspaceFillColor(airspace.Classification);
                    fillColor = ColorUtility.FromArgb((int)(fillColor.A * opacityModifier), fillColor);

                    return new PelroZoSolidBrush(fillColor);

                case AirspaceType.FIRUIR:
                case AirspaceType.DangerArea:
                    return null;
                
                case AirspaceType.NOTAMDefaultBoundingBox:
                    NotamDefaultAirspace notamAirspace = airspace as NotamDefaultAirspace;
                    // As in the outline pen, DummyNotam stands in when the airspace carries no
                    // NOTAM of its own.
                    return ChartRenderer.CreateNotamBrush((notamAirspace != null) ? notamAirspace.Notam : DummyNotam);
                
                case AirspaceType.Glider_Site:
                    return new PelroZoSolidBrush(ColorUtility.FromArgb((int)(quarterBlueColor.A * opacityModifier), quarterBlueColor));
                
                // Parachuting areas get a green dot hatch and use NeverFill.
                case AirspaceType.Parachuting:
                    fillRule = AirspaceFillRule.NeverFill;
                    return new PelroZoHatchBrush(PelroZoHatchStyle.Dots, ColorUtility.FromArgb((int)(0x80 * opacityModifier), 20, 124, 20), ColorUtility.Transparent);
                
                case AirspaceType.Bird_Sanctuary:
                    fillRule = AirspaceFillRule.NeverFill;

                    // Bird zones get the same green dot hatch as parachuting areas.
                    // Radio-mandatory bird-sanctuary areas switch back to a ground-level
                    // quarter-blue fill, and any other bird-sanctuary area gets no brush.
                    if (AirspaceEntity.IsBirdZone(airspace))
                    {
                        return new PelroZoHatchBrush(PelroZoHatchStyle.Dots, ColorUtility.FromArgb((int)(0x80 * opacityModifier), 20, 124, 20), ColorUtility.Transparent);
                    }

                    if (AirspaceEntity.IsRadioMandatoryZone(airspace))
                    {
                        fillRule = AirspaceFillRule.FillAtGroundLevel;
                        return new PelroZoSolidBrush(ColorUtility.FromArgb((int)(quarterBlueColor.A * opacityModifier), quarterBlueColor));
                    }

                    return null;
            }

            return null;
        }

        /// <summary>
        /// Class A maps to pink, classes E and F to transparent, and G throws
        /// NotSupportedException. Every other class reaches the default and gets half blue; where
        /// the default label sits in the switch makes no difference.
        /// </summary>
        private static Color GetControlledAirspaceFillColor(AirspaceClassification classification)
        {
            switch (classification)
            {
                case AirspaceClassification.A:
                    return pinkColor;

                default:
                    return halfBlueColor;

                case AirspaceClassification.E:
                case AirspaceClassification.F:
                    return Color.Transparent;

                case AirspaceClassification.G:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Class A maps to its own outline colour, class G throws, and every other class falls to
        /// solid blue.
        /// </summary>
        private Color GetControlledAirspaceBorderColor(AirspaceClassification classification)
        {
            switch (classification)
            {
                case AirspaceClassification.A:
                    return classAOutlineColor;

                default:
                    return solidBlueColor;

                case AirspaceClassification.G:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The percent from CommonRenderer.GetPercentage multiplies the pen alpha. The shared
        /// railwayPen is changed and returned, so a caller must finish with it before calling
        /// again. drawCentreline is always false here.
        /// </summary>
        public override PelroZoPen GetRailwayPen(Railway railway, PortableProjection projection, out bool drawCentreline)
        {
            drawCentreline = false;

            float percent = CommonRenderer.GetPercentage((float)projection.Scale, 50000, 100000, 0.25f, 1f);

            // The thickness is 0.4 mm, but never below 1.
            railwayPen.Thickness = Math.Max(ScaledRendering.MMPrecise(0.4f), 1);

            // Railways flagged as venue entrances use alpha 0x5c times percent, and all others
            // 0xff times percent, so entrances draw fainter.
            if ((railway.Flags & RailwayFlags.IsVenueEntrance) == RailwayFlags.IsVenueEntrance)
            {
                railwayPen.Color = ColorUtility.FromArgb((int)(0x5c * percent), railwayColor);
            }
            else
            {
                railwayPen.Color = ColorUtility.FromArgb((int)(0xff * percent), railwayColor);
            }

            return railwayPen;
        }

        /// <summary>
        /// Returns a new pen for each road, and sets medianPen only for expressways that have a
        /// median. Types with no case get null for both. The outline is darkened red only at scales
        /// of 250,000 or less and is transparent above that.
        /// </summary>
        public override PelroZoPen CreateRoadPen(Road road, PortableProjection projection, out PelroZoPen medianPen)
        {
            medianPen = null;

            float percent = CommonRenderer.GetPercentage((float)projection.Scale, 50000, 100000, 0.25f, 1f);
           
            float standardSize = Math.Max(ScaledRendering.MMPrecise(0.4f), 1);
            // For example, at scale 250000 the border shows, and at 250001 the outline becomes
            // transparent.
            bool showBorder = projection.Scale <= 250000;

            switch (road.Type)
            {
                case RoadType.Expressway:
                case RoadType.Expressway_Multilane_UIA:
                case RoadType.Expressway_Twinway_UIA:

                    if (road.Median)
                    {
                        // With a standard size of 2, a median expressway draws a red band 5 wide
                        // with a white median pen 2 wide, while an expressway without a median is
                        // 2.4 wide.
                        medianPen = new PelroZoPen(roadMedianColor, standardSize);

                        return new PelroZoPen(roadColor, standardSize * 2.5f)
                        {
                            OutlineColor = (!showBorder) ? ColorUtility.Transparent : ColorUtility.AdjustColorBrightness(roadColor, -100)
                        };
                    }

                    return new PelroZoPen(roadColor, standardSize * 1.2f)
                    {
                        OutlineColor = (!showBorder) ? ColorUtility.Transparent : ColorUtility.AdjustColorBrightness(roadColor, -100)
                    };

                case RoadType.Road:
                    return new PelroZoPen(roadColor, standardSize)
                    {
                        OutlineColor = (!showBorder) ? ColorUtility.Transparent : ColorUtility.AdjustColorBrightness(roadColor, -75)
                    };

                 // Local roads are dotted, have no outline and are not faded by percent.
                 case RoadType.Local:
                    return new PelroZoPen(ColorUtility.FromArgb(128, 92, 92), standardSize * 1.5f)
                    {
                        DashStyle = PelroZoDashStyle.Dot
                    };

                case RoadType.MainPedestrianPathway:
                    // Pedestrian pathways are the only road type whose alpha, for both line and
                    // outline, is scaled by percent.
                    return new PelroZoPen(ColorUtility.FromArgb((int)(0xff * percent), 255, 255, 255), standardSize)
                    {
                        OutlineColor = ColorUtility.FromArgb((int)(0xff * percent), 128, 128, 128)
                    };

                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Returns the static sea colour, the same for every instance.
        /// </summary>
        public override Color SeaColor
        {
            get { return seaColor; }
        }
	}
}
