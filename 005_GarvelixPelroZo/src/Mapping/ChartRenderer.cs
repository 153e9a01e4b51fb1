/*
 * Supplies the pens, brushes, colours, styles and symbols that map drawing uses for routes,
 * airspace, NOTAMs, roads, terrain, labels and waypoints. Subclasses fill in the abstract members
 * and may override the virtual defaults. One renderer is the process-wide Current, and assigning a
 * different instance raises ChartRendererChanged. Objects built once in the static constructor
 * (the fixed NOTAM, the virtual radar style and the NOTAM obstruction style) are shared by every
 * renderer unless a subclass overrides the property that returns them. Projection-based helpers
 * first reduce a PortableProjection to pen sizes through GetAirspacePenSizes and then call their
 * size-based overloads, and colour choices are ordered checks where the first match wins.
 */
using System.Drawing;
using System.Linq;

using System;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal abstract class ChartRenderer
	{
		public static readonly Color UserWaypointLabelColor = ColorUtility.FromArgb(140, 0, 139);
		/// <summary>
		/// CreateNotamPen uses this colour for WV NOTAMs whose item E contains "RED ARROWS",
		/// compared case-insensitively.
		/// </summary>
		public static readonly Color MagicRedArrowsColor = ColorUtility.FromArgb(128, 128, 129);
		public static readonly Color DefaultNotamColor = ColorUtility.FromArgb(100, 139, 0, 139);

		#region Static
		/// <summary>
		/// Static, so it is raised with a null sender; it fires only through the Current setter,
		/// never for the initial renderer set in the static constructor.
		/// </summary>
		public static event EventHandler ChartRendererChanged;

		private static ChartRenderer current;

		/// <summary>
		/// Fills every static field before any member is used. Because the styles are single shared
		/// objects, changing one of their settable members changes it for all renderers that do not
		/// override the property returning it.
		/// </summary>
		static ChartRenderer()
		{
			// Exposed to subclasses through DummyNotam; it is valid from DateTime.MinValue to
			// DateTime.MaxValue, and its other values are fixed here rather than read from data.
			dummyNotam = new Notam(NotamIdentifier.Empty, IcaoEntity.GetIcaoEntity("XXXX"), "XX", "XX", NotamTraffic.IfrVfr, NotamPurpose.M, NotamScope.Aerodrome, 0, 999, EarthPosition.Unknown, 5, "EGTT", DateTime.MinValue, DateTime.MaxValue, false, String.Empty, String.Empty, String.Empty, String.Empty);
			// Written to the field directly, so Current has a renderer from first use and no
			// change event is raised.
			current = new SkyDemonTerrainChartRenderer();
			

			virtualRadarStyle = new VirtualRadarRenderingStyle()
				{
					SkyColor1 = ColorUtility.FromArgb(90, 165, 255),
					SkyColor2 = ColorUtility.FromArgb(174, 254, 255),
					WindColor = Color.FromArgb(100, 30, 87, 153),
					TextColor = ColorUtility.FromArgb(20, 58, 102),
					ForegroundLandColor1 = ColorUtility.FromArgb(132, 208, 61),
					ForegroundLandColor2 = ColorUtility.FromArgb(106, 170, 30),
					ForegroundLandOutlineColor = ColorUtility.FromArgb(0, 128, 0),
					BackgroundLandColor1 = ColorUtility.FromArgb(220, 201, 177, 96),
					BackgroundLandColor2 = ColorUtility.FromArgb(220, 201, 177, 96),
					BackgroundLandOutlineColor = ColorUtility.FromArgb(208, 134, 69)
				};

		
			// Uses the same colour that CreateNotamPen gives OB and OL NOTAMs.
			notamObstructionRenderingStyle = new ObstructionRenderingStyle(ColorUtility.FromArgb(160, 20, 220));
		}

		protected ChartRenderer()
		{
		}

		private static void OnChartRendererChanged(EventArgs e)
		{
			if (ChartRendererChanged != null)
			{
				ChartRendererChanged(null, e);
			}
		}

		public static ChartRenderer Current
		{
			get
			{
				return current;
			}
			set
			{
				// ChartRenderer defines no equality operator, so this compares references:
				// assigning the instance that is already current raises nothing.
				if (value != current)
				{
					current = value;
					OnChartRendererChanged(EventArgs.Empty);
				}
			}
		}


		#endregion



		private static Notam dummyNotam;

		protected Notam DummyNotam
		{
			get
			{
				return dummyNotam;
			}
		}

		public abstract string ShortName
		{
			get;
		}

		public abstract string FriendlyName
		{
			get;
		}

		private static VirtualRadarRenderingStyle virtualRadarStyle;

		public virtual VirtualRadarRenderingStyle VirtualRadarStyle
		{
			get
			{
				return virtualRadarStyle;
			}
		}
	
		#region Route Analyzer
		
		/// <summary>
		/// Picks a thickness from the scale denominator, with larger denominators giving thinner
		/// lines. For example, 400000 fails the 750000 and 500000 tests, passes 350000 and returns
		/// MMPrecise(5).
		/// </summary>
		private static float GetFlywayThickness(float scale)
		{
			if (scale >= 750000)
			{
				return ScaledRendering.MMPrecise(2);
			}
			else if (scale >= 500000)
			{
				return ScaledRendering.MMPrecise(4);
			}
			else if (scale >= 350000)
			{
				return ScaledRendering.MMPrecise(5);
			}
			else if (scale >= 250000)
			{
				return ScaledRendering.MMPrecise(6);
			}
			else
			{
				return ScaledRendering.MMPrecise(8);
			}
		}

		/// <summary>
		/// Uses the same kind of table as GetFlywayThickness with one more step at 1000000. Below
		/// 250000 it calls MM instead of MMPrecise.
		/// </summary>
		private static float GetMiscRouteThickness(float scale)
		{
			if (scale >= 1000000)
			{
				return ScaledRendering.MMPrecise(0.33f);
			}
			else if (scale >= 750000)
			{
				return ScaledRendering.MMPrecise(0.5f);
			}
			else if (scale >= 500000)
			{
				return ScaledRendering.MMPrecise(0.66f);
			}
			else if (scale >= 350000)
			{
				return ScaledRendering.MMPrecise(0.75f);
			}
			else if (scale >= 250000)
			{
				return ScaledRendering.MMPrecise(1f);
			}
			else
			{
				return ScaledRendering.MM(1.5f);
			}
		}

		/// <summary>
		/// Color.Empty marks a route type that has no colour. CreateRoutePen turns that into a null
		/// pen, so those routes are not drawn.
		/// </summary>
		protected virtual Color GetRouteColor(AirwaySection route)
		{
			switch (route.Type)
			{
				case AirwayType.MilitaryRoute: return Color.FromArgb(192, ColorUtility.DarkBlue);
				case AirwayType.Senet: return Color.FromArgb(192, ColorUtility.DarkGreen);
				case AirwayType.Rnav: return ColorUtility.FromArgb(192, ColorUtility.Gray);
				case AirwayType.Sul: return ColorUtility.DarkRed;
				case AirwayType.PublishedDepartureRouteRnav: return ColorUtility.FromArgb(96, ColorUtility.DarkBlue);
				case AirwayType.River: return Color.FromArgb(96, 40, 120, 200);
				case AirwayType.Vrp:
					// The length check keeps an empty parent identifier from being indexed, and
					// such a route falls to the second colour.
					if (route.Parent.Identifier.Length > 0 && route.Parent.Identifier[0] == 'U')
					{
						return ColorUtility.FromArgb(0, 128, 0);
					}
					else
					{
						return ColorUtility.FromArgb(86, 20, 0);
					}
				default: return Color.Empty;
			}
		}

		/// <summary>
		/// Returns null when GetRouteColor gives no colour. Otherwise the width comes from the
		/// route type: scale tables for Senet, military, Sul and river routes, and eighthMile
		/// multiples with a floor for the rest. For example, eighthMile 4 on an Rnav route gives
		/// max(2, 3) = 3, and eighthMile 0.5 on a departure RNAV route gives max(3, 2) = 3.
		/// </summary>
		public virtual SkyDemonPen CreateRoutePen(AirwaySection route, float eighthMile, float scale)
		{
			Color c = GetRouteColor(route);

			if (c.IsEmpty)
				return null;

			float penSize;

			if (route.Type == AirwayType.Senet || route.Type == AirwayType.MilitaryRoute || route.Type == AirwayType.Sul)
			{
				penSize = GetMiscRouteThickness(scale);
			}
			else if (route.Type == AirwayType.River)
			{
				penSize = GetFlywayThickness(scale);
			}
			else if (route.Type == AirwayType.Rnav)
			{
				penSize = Math.Max(2.0f, eighthMile * 0.75f);
			}
			else if (route.Type == AirwayType.PublishedDepartureRouteRnav)
			{
				penSize = Math.Max(3.0f, eighthMile * 4.0f);
			}
			else
			{
				penSize = Math.Max(2.0f, eighthMile * 0.75f);
			}

            // Routes default to dashed with round ends. Departure RNAV routes are dotted, and
            // rivers are solid with square ends.
            bool roundEnds = true;

			SkyDemonDashStyle style = SkyDemonDashStyle.Dash3_3;

            if (route.Type == AirwayType.PublishedDepartureRouteRnav)
            {
                style = SkyDemonDashStyle.Dot;
            }
            else if (route.Type == AirwayType.River)
            {
                style = SkyDemonDashStyle.Solid;
                roundEnds = false;
            }

			return new SkyDemonPen(c, penSize) { DashStyle = style, RoundEnds = roundEnds };
		}

		#endregion

		#region Airspace

		/// <summary>
		/// The thin size is pixelsPerMile / 7, capped at MM(0.5) and then floored at 1. For
		/// example, 14 pixels per mile gives 2 before the cap, and 3 gives 0.43, which is raised to
		/// 1. The fill size comes from a scale table and is then floored at 3 pixels.
		/// </summary>
		public static void GetAirspacePenSizes(float pixelsPerMile, float scale, out float thinPenSize, out float fillPenSize)
		{
			thinPenSize = Math.Min(pixelsPerMile / 7.0f, ScaledRendering.MM(0.5f));
			thinPenSize = Math.Max(thinPenSize, 1.0f);

			if (scale >= 1000000)
			{
				fillPenSize = ScaledRendering.MMPrecise(1.5f);
			}
			else if (scale >= 750000)
			{
				fillPenSize = ScaledRendering.MMPrecise(2f);
			}
			else if (scale >= 500000)
			{
				fillPenSize = ScaledRendering.MMPrecise(3f);
			}
			else if (scale >= 350000)
			{
				fillPenSize = ScaledRendering.MMPrecise(3.5f);
			}
			else if (scale >= 250000)
			{
				fillPenSize = ScaledRendering.MMPrecise(4f);
			}
			else
			{
				fillPenSize = ScaledRendering.MMPrecise(5f);
			}

			fillPenSize = Math.Max(fillPenSize, 3.0f);
		}

		#endregion

		#region NOTAMs

		public static SkyDemonPen CreateNotamPen(NotamDefaultAirspace notam, PortableProjection projection)
		{
			float thinPenSize, fillPenSize;
			// Only the thin size is used here; the fill size is discarded.
			GetAirspacePenSizes((float)projection.RoughPixelsPerNauticalMile, (float)projection.Scale, out thinPenSize, out fillPenSize);
			return CreateNotamPen(notam.Notam, thinPenSize);
		}

		/// <summary>
		/// The checks run in order and the first match decides. For example, Code1 "RT" with Code2
		/// "CD" gets the RT pen, not the deactivated one. Matched pens are 1.33 times
		/// airspacePenSize (3 becomes 3.99), while the fallback keeps the unscaled size in the
		/// translucent DefaultNotamColor.
		/// </summary>
		public static SkyDemonPen CreateNotamPen(Notam notam, float airspacePenSize)
		{
			float notamPenSize = airspacePenSize * 1.33f;

			if (notam.Code1 == "RT")
			{
				return new SkyDemonPen(Color.FromArgb(223, 66, 7), notamPenSize);
			}
			else if (notam.Code2 == "CD" || notam.Code2 == "AW")
			{
				return new SkyDemonPen(SkyDemonColorTable.DeactivatedColor, notamPenSize);
			}
			else if (NotamInterpretation.IsCode2Activated(notam.Code2))
			{
				return new SkyDemonPen(SkyDemonColorTable.ActivatedColor, notamPenSize);
			}
			else if (notam.Code1 == "WU" || notam.Code1 == "WZ")
			{
				return new SkyDemonPen(ColorUtility.FromArgb(101, 156, 239), notamPenSize);
			}
			else if (notam.Code1 == "RO" && notam.Code2 == "LT")
			{
				return new SkyDemonPen(ColorUtility.FromArgb(255, 100, 11), notamPenSize);
			}
			else if (notam.Code1[0] == 'W')
			{
				if (notam.Code1 == "WC")
				{
					return new SkyDemonPen(ColorUtility.FromArgb(180, 180, 180), notamPenSize);
				}
				else if (notam.Code1 == "WE")
				{
					return new SkyDemonPen(ColorUtility.FromArgb(255, 100, 11), notamPenSize);
				}
				else if (notam.Code1 == "WV" && notam.ItemE.IndexOf("RED ARROWS", StringComparison.InvariantCultureIgnoreCase) != -1)
				{
					return new SkyDemonPen(MagicRedArrowsColor, notamPenSize);
				}
				else
				{
					return new SkyDemonPen(ColorUtility.FromArgb(128, 128, 128), notamPenSize);
				}
			}
			else if (notam.Code1 == "OB" || notam.Code1 == "OL")
			{
				return new SkyDemonPen(ColorUtility.FromArgb(160, 20, 220), notamPenSize);
			}
			
			return new SkyDemonPen(DefaultNotamColor, airspacePenSize);
		}
		/// <summary>
		/// A null NOTAM fails the first test and gets the hatched brush. Only the WW/LW pair gets
		/// the translucent grey solid fill.
		/// </summary>
		protected static SkyDemonBrush CreateNotamBrush(Notam notam)
		{
			if (notam != null && notam.Code1 == "WW" && notam.Code2 == "LW")
			{
				return new SkyDemonSolidBrush(ColorUtility.FromArgb(50, 128, 128, 128));
			}
			else
			{
				return new SkyDemonHatchBrush(SkyDemonHatchStyle.LightDownwardDiagonal, ColorUtility.FromArgb(80, 255, 0, 255), ColorUtility.Transparent);
			}
		}

        #endregion

        #region Geographical Borders

        /// <summary>
        /// Renderers that do not override this return null, so callers must treat a null pen as "no
        /// border drawn".
        /// </summary>
        public virtual SkyDemonPen CreateGeographicalBorderPen(GeographicalBorder border, PortableProjection projection)
        {
            return null;
        }

        #endregion

        #region Airspace

		/// <summary>
		/// Passes the thin airspace pen size into the abstract overload's eighthMile parameter, so
		/// subclasses receive the thin size under that name.
		/// </summary>
		public SkyDemonPen CreateAirspaceOutlinePen(AirspaceEntity airspace, PortableProjection projection, AirspaceRenderFlags renderFlags)
		{
			float thinPenSize, fillPenSize;
			GetAirspacePenSizes((float)projection.RoughPixelsPerNauticalMile, (float)projection.Scale, out thinPenSize, out fillPenSize);
			return CreateAirspaceOutlinePen(airspace, thinPenSize, renderFlags);
		}

		public abstract SkyDemonPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile, AirspaceRenderFlags renderFlags);

        #region Aggregation

		/// <summary>
		/// By default nothing is aggregated: the brush and pen are null and fillPenSize is 1.
		/// Overrides must still assign both out parameters.
		/// </summary>
		public virtual SkyDemonBrush CreateAirspaceAggregateBrush(AirspaceEntity airspace, float defaultThinPenSize, float defaultFillPenSize, AirspaceRenderFlags renderFlags, out float fillPenSize, out SkyDemonPen pen)
		{
			fillPenSize = 1;
			pen = null;

			return null;
		}

        public virtual bool CanAirspaceBeAggregated(AirspaceEntity airspace)
        {
            return false;
        }

        public virtual bool IsAirspaceAggregateWith(AirspaceEntity aggregate, AirspaceEntity candidate)
        {
            return false;
        }


        #endregion

        public abstract SkyDemonBrush CreateAirspaceFillBrush(AirspaceEntity airspace, AirspaceRenderFlags renderFlags, out AirspaceFillRule fillRule);

		/// <summary>
		/// Gives 0.2 when the DrawFaded flag is set or the airspace is Inactive or Unspecified, and
		/// 1 otherwise. Either condition alone is enough.
		/// </summary>
		internal static float GetOpacityModifier(AirspaceEntity airspace, AirspaceRenderFlags renderFlags)
		{
			if ((renderFlags & AirspaceRenderFlags.DrawFaded) != 0 || airspace.Active == AirspaceActive.Inactive || airspace.Active == AirspaceActive.Unspecified)
			{
				return 0.2f;
			}
			else
			{
				return 1;
			}
		}

		#endregion

		#region Roads

        /// <summary>
        /// medianPen is null unless the road has a median. At 40 pixels per mile, a median road
        /// gets max(3, 6) = 6 with a 1-pixel median pen, and a plain road gets max(1.5, 3.5) = 3.5,
        /// so callers must null-check medianPen.
        /// </summary>
        public virtual SkyDemonPen CreateRoadPen(Road road, PortableProjection projection, out SkyDemonPen medianPen)
		{
            medianPen = null;
		
			if (road.Median)
			{
                medianPen = new SkyDemonPen(ColorUtility.FromArgb(255, 255, 0), 1.0f);
                return new SkyDemonPen(ColorUtility.FromArgb(200, 217, 18, 31), Math.Max(3, (float)projection.RoughPixelsPerNauticalMile * 0.15f));
			}
			else
			{
				return new SkyDemonPen(ColorUtility.FromArgb(150, 217, 18, 31), Math.Max(1.5f, (float)projection.RoughPixelsPerNauticalMile * 0.0875f));
			}
		}

		#endregion

		#region Terrain


		public abstract TerrainRenderingStyle GetTerrainRendering(double scale);

		public abstract Color SeaColor
		{
			get;
		}

		#endregion

		#region Rivers

		public abstract SkyDemonPen CreateRiverPen(River river, PortableProjection projection);

		#endregion

		#region Railways

		public abstract SkyDemonPen GetRailwayPen(Railway railway, PortableProjection projection, out bool drawCentreline);

		#endregion

		#region Obstructions

		public abstract ObstructionRenderingStyle ObstructionRenderingStyle
		{
			get;
			
		}

		#endregion

		#region NOTAMS


		private static ObstructionRenderingStyle notamObstructionRenderingStyle;

		public virtual ObstructionRenderingStyle NotamObstructionRenderingStyle
		{
			get
			{
				return notamObstructionRenderingStyle;
			}
		}
		#endregion
		#region Spot Elevations

		private static readonly Color textAnnotationColor = ColorUtility.Black;
		public virtual Color TextAnnotationColor
		{
			get
			{
				return textAnnotationColor;
			}
		}
		#endregion

		#region Natural Features Cover

		public abstract SkyDemonBrush GetGroundCoverBrush(PortableProjection projection, GroundCoverType type, double largestDimensionNm, out SkyDemonPen borderPen);

		private static readonly Color spotElevationColor = ColorUtility.FromArgb(0, 0, 0);

		public virtual Color SpotElevationColor
		{
			get
			{
				return spotElevationColor;
			}
		}
		#endregion

		#region Labels

		public abstract SkyDemonLabelStyle GetEntityLabelStyle(Entity entity, double scale, bool printing);

		#endregion

		#region Radio Aids
		private static readonly Color radioAidLinkColor = ColorUtility.FromArgb(0, 0, 0);

		public virtual Color RadioAidLinkColor
		{
			get
			{
				return radioAidLinkColor;
			}
		}

		#endregion

		#region Sceneries

		/// <summary>
		/// The Blue ranges rely on the enum's declared order. Blue1–Blue6 and Blue7–Blue9 get the
		/// same colour, and any value outside the listed cases gets the final colour.
		/// </summary>
		public virtual Color GetSceneyLabelColor(SceneryLabelType type, double scale)
		{
			if (type == SceneryLabelType.Hydro)
			{
				return ColorUtility.FromArgb(160, 0, 0, 0);
			}
			else if (type >= SceneryLabelType.Blue1 && type <= SceneryLabelType.Blue6)
			{
				return ColorUtility.FromArgb(128, 39, 103, 198);
			}
            else if (type >= SceneryLabelType.Blue7 && type <= SceneryLabelType.Blue9)
            {
                return ColorUtility.FromArgb(128, 39, 103, 198);
            }
            else if (type == SceneryLabelType.Lights)
            {
                return ColorUtility.FromArgb(210, 127, 51, 0);
            }
			else
			{
				return ColorUtility.FromArgb(128, 75, 85, 4);
			}
		}

		#endregion

		public abstract SkyDemonWaypointSymbol GetAerodromeSymbol(Aerodrome aerodrome);

		public abstract SkyDemonWaypointSymbol GetRadioAidSymbol(RadioAid radioAid);

		public abstract SkyDemonWaypointSymbol GetReportingPointSymbol(ReportingPointType waypointType, WaypointFlags flags);

		/// <summary>
		/// Only PointOfInterest entities get a symbol here; every other entity returns null unless
		/// a subclass adds more.
		/// </summary>
		public virtual SkyDemonWaypointSymbol CreateSymbolForEntity(Entity entity)
		{
			if (entity is PointOfInterest)
			{
				return new SkyDemonWaypointSymbol(new SkyDemonPen(Color.White), new SkyDemonSolidBrush(ColorUtility.FromArgb(133, 81, 41)));
			}

			return null;
		}


		/// <summary>
		/// Fixes the abstract overload to a scale of 500000 with printing off.
		/// </summary>
		public SkyDemonLabelStyle GetEntityLabelStyle(Entity entity)
		{
			return GetEntityLabelStyle(entity, 500000, false);
		}

		/// <summary>
		/// A label for the entity in the style of its map label (at 1:500000, not printing): the
		/// reporting point text the map shows, otherwise the entity's name.
		/// </summary>
		public PelroZoLabel CreateEntityLabel(Entity entity)
		{
			SkyDemonLabelStyle style = GetEntityLabelStyle(entity);

			// Name-only text is the default. For a reporting point it is overwritten by the out
			// parameter of the static helper below, and that helper's alternative text is
			// discarded.
			string text = entity.ToString(EntityInformationFormattingType.NameOnly);
			ReportingPoint reportingPoint = entity as ReportingPoint;
			if (reportingPoint != null)
			{
				string alternativeText;
				GermanDfsChartRenderer.GetLabelTextFromReportingPoint(reportingPoint, out text, out alternativeText);
			}

			// Layer and font size multiplier go through the constructor, and colours and weight
			// through the initialiser, so the label keeps every style setting it copies.
			return new PelroZoLabel(text, style.ForeColor, style.Layer, style.FontSizeMultiplier)
			{
				BackColor = style.BackColor,
				Bold = style.Bold,
				Italic = style.Italic,
			};
		}
	}
}
