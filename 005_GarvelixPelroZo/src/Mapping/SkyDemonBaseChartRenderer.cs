/*
 * Supplies the colours, pens, brushes, waypoint symbols and label styles a chart renderer draws
 * with, and picks among them by entity kind, subtype, flags and the projection's scale. The
 * constructor builds the reusable pens, brushes and symbols once. The override methods either
 * return those shared instances or build new ones when colour, alpha or width depends on the scale
 * or the entity. Airspace styling runs through a small set of helpers: classification colour
 * lookups, the opacity modifier, the USA class E tests and the aggregation rules. Label colours
 * are taken from symbol and outline pens, so changing a symbol or outline colour also changes the
 * matching label colour.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Pens, brushes and symbols that never vary are held in instance fields and handed out by
	/// reference. Anything that varies with scale, flags or subtype is created fresh on each call.
	/// </summary>
	internal abstract class SkyDemonBaseChartRenderer : ChartRenderer
	{
		/// <summary>
		/// Outline colour of the disused-airfield symbol. GetEntityLabelStyle reads that symbol's
		/// pen colour, so disused airfield labels take this colour too.
		/// </summary>
		static readonly Color DisusedAirfieldColor = ColorUtility.FromArgb(121, 51, 0);

		/// <summary>
		/// Outline of the civilian airfield symbol, and so also the label colour of civilian
		/// airfields. GetAerodromeSymbol falls back to the civilian symbol for unlisted facility
		/// types, so those airfields use it as well.
		/// </summary>
		static readonly Color CivilianAirfieldColor = ColorUtility.FromArgb(57, 44, 119);

		/// <summary>
		/// Outline of the military airfield symbol, and so also the label colour for military
		/// facilities.
		/// </summary>
		static readonly Color MilitaryAirfieldColor = ColorUtility.FromArgb(141, 39, 89);

		/// <summary>
		/// Outline of the private airfield symbol, used for the PrivateAerodrome facility type.
		/// </summary>
		static readonly Color FarmStripColor = ColorUtility.FromArgb(0, 100, 0);

        /// <summary>
        /// Has the same RGB as AirwaysReportingPointOutlineColor, so VRP and IRP symbols share an
        /// outline. VRP and IRP symbols are told apart only by which field they come from.
        /// </summary>
        static readonly Color VisualReportingPointOutlineColor = ColorUtility.FromArgb(0, 0, 128);

		/// <summary>
		/// Outline of the glider turning point symbol. It is paired with the lighter fill colour
		/// below.
		/// </summary>
		static readonly Color GliderWaypointOutlineColor = ColorUtility.FromArgb(8, 101, 168);

		/// <summary>
		/// Fill of the glider turning point symbol.
		/// </summary>
		static readonly Color GliderWaypointFillColor = ColorUtility.FromArgb(131, 192, 237);

		/// <summary>
		/// Outline colour of the IRP symbol, which GetReportingPointSymbol returns for en-route and
		/// designated waypoints.
		/// </summary>
		static readonly Color AirwaysReportingPointOutlineColor = ColorUtility.FromArgb(0, 0, 128);

        /// <summary>
        /// Fill colour for the VRP and IRP symbols. The mandatory VRP symbol uses it as its outline
        /// instead, which inverts the normal VRP look.
        /// </summary>
        static readonly Color ReportingPointFillColor = ColorUtility.White;

		/// <summary>
		/// Outline of the one radio aid symbol, which is returned for every radio aid.
		/// </summary>
		static readonly Color RadioAidColor = ColorUtility.FromArgb(0, 0, 139);

		/// <summary>
		/// Shared by waterBodyBrush, the Sea case of GetGroundCoverBrush and the SeaColor property,
		/// so changing it recolours all three together.
		/// </summary>
		static readonly Color seaColor = ColorUtility.FromArgb(185, 215, 255);

		/// <summary>
		/// Base colour of all three railway pens. GetRailwayPen later replaces only the alpha of
		/// these pens, not the RGB.
		/// </summary>
		static readonly Color railwayColor = ColorUtility.FromArgb(58, 47, 48);

		/// <summary>
		/// Returned by the ObstructionRenderingStyle property. Its FillBrush colour is reused for
		/// winch-launch airspace outlines and for obstruction labels.
		/// </summary>
		ObstructionRenderingStyle obstructionStyle;

		/// <summary>
		/// Returned for InlandWaterBody, Glacier2 and IceShelf ground cover. The Sea case builds
		/// its own brush instead.
		/// </summary>
		SkyDemonBrush waterBodyBrush;

		SkyDemonBrush mudflatBrush;

		/// <summary>
		/// GetGroundCoverBrush returns this only for the baseball, soccer and football field cover
		/// types.
		/// </summary>
		SkyDemonBrush treesBrush;

		/// <summary>
		/// Urban fill used below 1:250000 and at 1:1000000 or larger scale numbers. It is drawn
		/// with no border pen.
		/// </summary>
		SkyDemonBrush urbanBrushFaint;

		/// <summary>
		/// Urban fill used in the 250000–999999 scale band. In that band it is paired with urbanPen
		/// as the border.
		/// </summary>
		SkyDemonBrush urbanBrushHard;

		SkyDemonBrush glacierBrush;

		SkyDemonBrush sandBrush;

		SkyDemonBrush sportingBrush;

		SkyDemonBrush drylakeBrush;

		SkyDemonPen waterBodyPen;

		SkyDemonPen urbanPen;

		SkyDemonPen glacierPen;

		SkyDemonPen sportingPen;

		SkyDemonPen drylakePen;

		/// <summary>
		/// These three railway pens are returned by reference from GetRailwayPen. That method
		/// rewrites their Color alpha on every call.
		/// </summary>
		SkyDemonPen railwayPen;

		SkyDemonPen railwayDisusedPen;

		SkyDemonPen railwayDoublePen;

		SkyDemonWaypointSymbol civilianAirfieldSymbol;

		SkyDemonWaypointSymbol militaryAirfieldSymbol;

		SkyDemonWaypointSymbol privateAirfieldSymbol;

		/// <summary>
		/// Built with a null fill brush, so a disused airfield draws as an outline only.
		/// </summary>
		SkyDemonWaypointSymbol disusedAirfieldSymbol;

		/// <summary>
		/// Shared by hospital helipads and offshore platforms. It has a black outline and a yellow
		/// fill.
		/// </summary>
		SkyDemonWaypointSymbol hospitalOffshoreHelipadSymbol;

		SkyDemonWaypointSymbol townSymbol;

		SkyDemonWaypointSymbol radioAidSymbol;

		SkyDemonWaypointSymbol vrpSymbol;

		/// <summary>
		/// Built with outline and fill swapped relative to vrpSymbol, so mandatory points show as
		/// an inverted VRP marker.
		/// </summary>
		SkyDemonWaypointSymbol vrpMandatorySymbol;

		SkyDemonWaypointSymbol irpSymbol;

		SkyDemonWaypointSymbol gliderTurnpointSymbol;

		/// <summary>
		/// Builds every shared drawing object once per renderer instance. Callers that change a
		/// returned object, as GetRailwayPen does, change it for all later callers too.
		/// </summary>
		protected SkyDemonBaseChartRenderer()
		{
			// Built from the same RGB as CivilianAirfieldColor, but as a separate value rather
			// than by reusing that field.
			this.obstructionStyle = new ObstructionRenderingStyle(ColorUtility.FromArgb(57, 44, 119));

			// common
			this.waterBodyBrush = new SkyDemonSolidBrush(seaColor);
			this.waterBodyPen = new SkyDemonPen(ColorUtility.FromArgb(0, 152, 228));
			// Gold dots are hatched on a transparent background, so whatever lies beneath the
			// mudflat stays visible between the dots.
			this.mudflatBrush = new SkyDemonHatchBrush(SkyDemonHatchStyle.Dots, ColorUtility.FromArgb(221, 173, 13), ColorUtility.Transparent);
			this.sandBrush = new SkyDemonHatchBrush(SkyDemonHatchStyle.Dots, System.Drawing.Color.FromArgb(238, 208, 170), System.Drawing.Color.FromArgb(218, 185, 141));
			// White at alpha 128, so the glacier fill half-covers the base map underneath.
			this.glacierBrush = new SkyDemonSolidBrush(System.Drawing.Color.FromArgb(128, 255, 255, 255));
			this.glacierPen = new SkyDemonPen(System.Drawing.Color.FromArgb(152, 213, 243));
			// The leading value is alpha, giving 204 over 255 opacity for the field green.
			this.treesBrush = new SkyDemonSolidBrush(ColorUtility.FromArgb(204, 188, 213, 72));
			this.urbanBrushFaint = new SkyDemonSolidBrush(ColorUtility.FromArgb(192, 243, 227, 184));
			this.urbanBrushHard = new SkyDemonSolidBrush(ColorUtility.FromArgb(224, 255, 255, 0));
			this.urbanPen = new SkyDemonPen(ColorUtility.FromArgb(168, 168, 0));
			// Floors the scaled 0.2 width at 1.0, so railway lines never come out thinner than 1.
			// For example, if MMPrecise(0.2f) returned 0.6, the width used would be 1.0.
			float minimumPixelLineWidth = Math.Max(ScaledRendering.MMPrecise(0.2f), 1.0f);
			this.railwayPen = new SkyDemonPen(railwayColor, minimumPixelLineWidth);
			this.railwayDisusedPen = new SkyDemonPen(railwayColor, minimumPixelLineWidth);
			// The disused pen differs from railwayPen only by this dash style. Colour and width
			// are the same.
			this.railwayDisusedPen.DashStyle = SkyDemonDashStyle.Dash3_3;
			// The double-track width is not floored at 1.0, unlike the other two railway pens.
			this.railwayDoublePen = new SkyDemonPen(railwayColor, ScaledRendering.MMPrecise(0.5f));
			this.sportingBrush = new SkyDemonSolidBrush(System.Drawing.Color.FromArgb(128, 196, 221, 28));
			this.sportingPen = new SkyDemonPen(System.Drawing.Color.FromArgb(196, 221, 28));
			this.drylakeBrush = new SkyDemonSolidBrush(System.Drawing.Color.FromArgb(128, 245, 240, 229));
			this.drylakePen = new SkyDemonPen(System.Drawing.Color.FromArgb(183, 145, 94));
			
			// Airports
			this.civilianAirfieldSymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(SkyDemonBaseChartRenderer.CivilianAirfieldColor),
				new SkyDemonSolidBrush(System.Drawing.Color.White));
			// The military symbol differs from the civilian one only in outline colour; both are
			// filled white.
			this.militaryAirfieldSymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(SkyDemonBaseChartRenderer.MilitaryAirfieldColor),
				new SkyDemonSolidBrush(System.Drawing.Color.White));
			this.privateAirfieldSymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(SkyDemonBaseChartRenderer.FarmStripColor),
				new SkyDemonSolidBrush(System.Drawing.Color.White));
			// A null fill brush, so no fill is drawn for disused airfields.
			this.disusedAirfieldSymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(DisusedAirfieldColor),
				null);
			this.hospitalOffshoreHelipadSymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(System.Drawing.Color.Black),
				new SkyDemonSolidBrush(System.Drawing.Color.FromArgb(255, 216, 0)));

			// Towns
			this.townSymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(ColorUtility.FromArgb(100, 100, 0)),
				new SkyDemonSolidBrush(ColorUtility.FromArgb(255, 255, 0)));

			// Radio Aids
			this.radioAidSymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(SkyDemonBaseChartRenderer.RadioAidColor),
				new SkyDemonSolidBrush(ColorUtility.White));

			// VRPs
			this.vrpSymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(SkyDemonBaseChartRenderer.VisualReportingPointOutlineColor),
				new SkyDemonSolidBrush(SkyDemonBaseChartRenderer.ReportingPointFillColor));
			// Outline and fill are the reverse of vrpSymbol: white outline with a navy fill.
			this.vrpMandatorySymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(ReportingPointFillColor),
				new SkyDemonSolidBrush(SkyDemonBaseChartRenderer.VisualReportingPointOutlineColor));

			// IRPs
			this.irpSymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(SkyDemonBaseChartRenderer.AirwaysReportingPointOutlineColor),
				new SkyDemonSolidBrush(SkyDemonBaseChartRenderer.ReportingPointFillColor));

			// Glider reporting points
			this.gliderTurnpointSymbol = new SkyDemonWaypointSymbol(
				new SkyDemonPen(SkyDemonBaseChartRenderer.GliderWaypointOutlineColor),
				new SkyDemonSolidBrush(SkyDemonBaseChartRenderer.GliderWaypointFillColor));
		}

		/// <summary>
		/// Picks one of the three shared railway pens and sets its alpha from the scale.
		/// drawCentreline is true only for a non-disused double track at scale 350000 or below. The
		/// returned pen is a shared field, so its colour reflects the latest call, and a caller
		/// keeping it across calls sees later changes.
		/// </summary>
		public override SkyDemonPen GetRailwayPen(Railway railway, PortableProjection projection, out bool drawCentreline)
		{
			drawCentreline = false;
			SkyDemonPen pen;
			// Disused is tested first, so a disused double track gets the dashed pen with no
			// centreline.
			if (railway.Flags.HasFlag(RailwayFlags.Disused))
			{
				pen = this.railwayDisusedPen;
			}
			else if (railway.Flags.HasFlag(RailwayFlags.Double) && projection.Scale <= 350000)
			{
				// Double track above 1:350000 falls through to the plain railwayPen.
				pen = this.railwayDoublePen;
				drawCentreline = true;
			}
			else
			{
				pen = this.railwayPen;
			}

            // Fade factor from CommonRenderer.GetPercentage, called with the 25000–50000 scale
            // band and the 0.25–1.0 output range. The same call appears in the river and road
            // pens.
            float percentage = CommonRenderer.GetPercentage((float)projection.Scale, 25000.0f, 50000.0f, 0.25f, 1.0f);
			if (railway.Flags.HasFlag(RailwayFlags.Siding))
			{
				// Sidings use a quarter of the normal alpha. For example, with a factor of 0.5 a
				// siding gets alpha (int)(64×0.5)=32, while a normal track gets
				// (int)(255×0.5)=127.
				pen.Color = System.Drawing.Color.FromArgb((int)(64.0f * percentage), pen.Color);
			}
			else
			{
                pen.Color = System.Drawing.Color.FromArgb((int)(255.0f * percentage), pen.Color);
			}
			return pen;
		}

		/// <summary>
		/// Only Town entities get a symbol here, the shared townSymbol. Every other entity goes to
		/// the base class.
		/// </summary>
		public override SkyDemonWaypointSymbol CreateSymbolForEntity(Entity entity)
		{
			if (entity is Town)
			{
				return this.townSymbol;
			}

			return base.CreateSymbolForEntity(entity);
		}

		public override ObstructionRenderingStyle ObstructionRenderingStyle
		{
			get { return this.obstructionStyle; }
		}

		/// <summary>
		/// Builds a new grey pen at alpha 96. The width steps up as the scale number falls:
		/// 1:600000 gives 6 and 1:400000 gives 7, before ScaledRendering.MM is applied.
		/// </summary>
		public override SkyDemonPen CreateGeographicalBorderPen(GeographicalBorder border, PortableProjection projection)
		{
			float width;
			if (projection.Scale >= 1000000)
			{
				width = 4;
			}
			else if (projection.Scale >= 750000)
			{
				width = 5;
			}
			else if (projection.Scale >= 500000)
			{
				width = 6;
			}
			else
			{
				width = 7;
			}

			// Rivers override the scale-based width, so a river border is 0.75 at every scale.
			if (border.Type == GeographicalBorderType.River)
			{
				width = 0.75f;
			}

			return new SkyDemonPen(System.Drawing.Color.FromArgb(96, System.Drawing.Color.Gray), ScaledRendering.MM(width));
		}

		/// <summary>
		/// Maps a ground cover type to a fill brush and an optional border pen. largestDimensionNm
		/// is not consulted here. Unlisted types return null with a null border pen.
		/// </summary>
		public override SkyDemonBrush GetGroundCoverBrush(PortableProjection projection, GroundCoverType type, double largestDimensionNm, out SkyDemonPen borderPen)
		{
			// Reset first, because most cases return without a border pen.
			borderPen = null;
			switch (type)
			{
			// This case, and the Airfield, Snow, Sea and WetLand cases, allocate a new brush on
			// each call. The other cases return shared fields.
			case GroundCoverType.MajorObstructionZone:
				return new SkyDemonSolidBrush(ColorUtility.FromArgb(160, 90, 90, 90));
			case GroundCoverType.Airfield:
				return new SkyDemonSolidBrush(ColorUtility.FromArgb(100, 255, 182, 38));
			case GroundCoverType.Glacier:
				// Glacier is the only case that gets a border pen at every scale.
				borderPen = this.glacierPen;
				return this.glacierBrush;
			case GroundCoverType.Snow:
				return new SkyDemonSolidBrush(ColorUtility.FromArgb(200, 255, 255, 255));
			case GroundCoverType.InlandWaterBody:
			case GroundCoverType.Glacier2:
			case GroundCoverType.IceShelf:
				// Water outlines appear only when the scale number exceeds 250000. At 1:250000
				// exactly, the fill has no border.
				if (projection.Scale > 250000)
				{
					borderPen = this.waterBodyPen;
				}
				return this.waterBodyBrush;
			case GroundCoverType.Sea:
				return new SkyDemonSolidBrush(SeaColor);
			case GroundCoverType.Mudflats:
				return this.mudflatBrush;
			case GroundCoverType.Sand:
				return this.sandBrush;
			case GroundCoverType.BaseballField:
			case GroundCoverType.SoccerField:
			case GroundCoverType.FootballField:
				return this.treesBrush;
			case GroundCoverType.Urban:
				// Inside the 250000–999999 band the harder yellow fill gets a border pen. Outside
				// it, the faint fill is used with none; for example, 1:200000 and 1:1000000 both
				// take the faint brush.
				if (projection.Scale < 250000 || projection.Scale >= 1000000)
				{
					return this.urbanBrushFaint;
				}
				else
				{
					borderPen = this.urbanPen;
					return this.urbanBrushHard;
				}
			case GroundCoverType.Sporting:
				// Sporting and dry lake areas use the same 250000–999999 band for their border
				// pen. Their fill brush is the same at every scale.
				if (projection.Scale >= 250000 && projection.Scale < 1000000)
				{
					borderPen = this.sportingPen;
				}
				return this.sportingBrush;
			case GroundCoverType.WetLand:
				// Dots at alpha 64 on Color.Empty, so the wetland background stays unpainted.
				return new SkyDemonHatchBrush(SkyDemonHatchStyle.Dots, System.Drawing.Color.FromArgb(64, 130, 160, 26), System.Drawing.Color.Empty);
			case GroundCoverType.DryLake:
				if (projection.Scale >= 250000 && projection.Scale < 1000000)
				{
					borderPen = this.drylakePen;
				}
				return this.drylakeBrush;
			default:
				return null;
			}
		}

		/// <summary>
		/// Returns a new river pen, or null when the river type is not drawn in the current scale
		/// band. Alpha follows the same 25000–50000 fade factor as roads and railways. Widths are
		/// multiples of the base width, which is floored at 1.0.
		/// </summary>
		public override SkyDemonPen CreateRiverPen(River river, PortableProjection projection)
		{
			// Floor of 1.0 under the scaled 0.3 width, so the multipliers below never apply to a
			// base below 1.0.
			float minimumPixelLineWidth = Math.Max(ScaledRendering.MMPrecise(0.3f), 1.0f);
            float percentage = CommonRenderer.GetPercentage((float)projection.Scale, 25000.0f, 50000.0f, 0.25f, 1.0f);
            System.Drawing.Color color = System.Drawing.Color.FromArgb((int)(255.0f * percentage), 119, 194, 245);
			// At 1:750000 and above only creeks and springs are drawn. Every other river type
			// returns null.
			if (projection.Scale >= 750000)
			{
				switch (river.Type)
				{
				case RiverType.Creek:
					return new SkyDemonPen(color, minimumPixelLineWidth * 1.0f);
				case RiverType.Spring:
					return new SkyDemonPen(color, minimumPixelLineWidth * 1.3f);
				default:
					return null;
				}
			}
			else if (projection.Scale >= 350000 && projection.Scale < 750000)
			{
				// In the 350000–749999 band, Ditch and Stream both use the base width, while the
				// multipliers apply only to springs and creeks.
				switch (river.Type)
				{
				case RiverType.Spring:
					return new SkyDemonPen(color, minimumPixelLineWidth * 1.5f);
				case RiverType.Creek:
					return new SkyDemonPen(color, minimumPixelLineWidth * 1.3f);
				case RiverType.Stream:
					return new SkyDemonPen(color, minimumPixelLineWidth * 1.0f);
				case RiverType.Ditch:
					return new SkyDemonPen(color, minimumPixelLineWidth);
				default:
					return null;
				}
			}
			else
			{
				// Widens the base by 1.25 at 1:100000 or below. For example, a spring with base
				// 1.0 becomes 1.0×1.25×2.5 = 3.125.
				if (projection.Scale <= 100000)
				{
					minimumPixelLineWidth *= 1.25f;
				}
				// Below 1:350000, locks and canals are drawn too, at the base width.
				switch (river.Type)
				{
				case RiverType.Spring:
					return new SkyDemonPen(color, minimumPixelLineWidth * 2.5f);
				case RiverType.Creek:
					return new SkyDemonPen(color, minimumPixelLineWidth * 2.0f);
				case RiverType.Stream:
					return new SkyDemonPen(color, minimumPixelLineWidth * 1.5f);
				case RiverType.Ditch:
				case RiverType.Lock:
				case RiverType.Canal:
					return new SkyDemonPen(color, minimumPixelLineWidth * 1.0f);
				default:
					return null;
				}
			}
		}

		/// <summary>
		/// Returns a new road pen, or null when the road type is hidden at this scale. medianPen is
		/// set only for roads flagged Median, and callers are left to draw it over the road pen.
		/// The blue colour is used for motorways and the red-orange colour for expressways and
		/// major arterials.
		/// </summary>
		public override SkyDemonPen CreateRoadPen(Road road, PortableProjection projection, out SkyDemonPen medianPen)
		{
			medianPen = null;
			float minimumPixelLineWidth = Math.Max(ScaledRendering.MMPrecise(0.3f), 1.0f);
            float percentage = CommonRenderer.GetPercentage((float)projection.Scale, 25000.0f, 50000.0f, 0.25f, 1.0f);
			System.Drawing.Color color = ColorUtility.FromArgb((int)(255.0f * percentage), 50, 141, 211);
			System.Drawing.Color otherColor = ColorUtility.FromArgb((int)(255.0f * percentage), 229, 68, 43);
			// Above 1:750000 only motorways are drawn, at 2.5 times the base width.
			if (projection.Scale > 750000)
			{
				if (road.Type == RoadType.Motorway)
				{
					if (road.Median)
					{
						// The white median pen is the base width, narrower than any road pen it
						// sits on.
						medianPen = new SkyDemonPen(ColorUtility.White, minimumPixelLineWidth);
					}
					return new SkyDemonPen(color, minimumPixelLineWidth * 2.5f);
				}
				else
				{
					return null;
				}
			}
			else if (projection.Scale <= 750000 && projection.Scale > 250000)
			{
				// In the band above 1:250000 up to 1:750000, expressways and major arterials join
				// motorways.
				switch (road.Type)
				{
				case RoadType.Motorway:
					if (road.Median)
					{
						medianPen = new SkyDemonPen(ColorUtility.White, minimumPixelLineWidth);
					}
					return new SkyDemonPen(color, minimumPixelLineWidth * 3.0f);
				case RoadType.Expressway:
				case RoadType.MajorArterial:
				{
					if (road.Median)
					{
						medianPen = new SkyDemonPen(ColorUtility.FromArgb(255, 255, 125), minimumPixelLineWidth * 0.75f);
					}
					// A road with a median is drawn wider, 2.4 times the base instead of 1.3,
					// leaving room for the pale yellow median line at 0.75 times the base.
					return road.Median ? new SkyDemonPen(otherColor, minimumPixelLineWidth * 2.4f) : new SkyDemonPen(otherColor, minimumPixelLineWidth * 1.3f);
				}
				default:
					return null;
				}
			}
			else
			{ // <= 250000
				// At 1:50000 or below, the base widens by 1.25. For example, a motorway with base
				// 1.0 becomes 1.25×4 = 5.
				if (projection.Scale <= 50000)
				{
					minimumPixelLineWidth *= 1.25f;
				}
				switch (road.Type)
				{
				case RoadType.Motorway:
					if (road.Median)
					{
						medianPen = new SkyDemonPen(ColorUtility.White, minimumPixelLineWidth);
					}
					return new SkyDemonPen(color, minimumPixelLineWidth * 4.0f);
				case RoadType.Expressway:
				case RoadType.MajorArterial:
				{
					if (road.Median)
					{
						medianPen = new SkyDemonPen(ColorUtility.FromArgb(255, 255, 125), minimumPixelLineWidth * 0.75f);
					}
					return road.Median ? new SkyDemonPen(otherColor, minimumPixelLineWidth * 3.0f) : new SkyDemonPen(otherColor, minimumPixelLineWidth * 1.5f);
				}
				case RoadType.Highway:
				{
					// Highways get their own amber colour with the same fade as the other roads.
					System.Drawing.Color highwayColor = ColorUtility.FromArgb((int)(255.0f * percentage), 214, 166, 36);
					return new SkyDemonPen(highwayColor, minimumPixelLineWidth * 1.2f);
				}
				case RoadType.Boulevard:
					// The boulevard colour has no alpha term, so it is not faded by the scale
					// factor.
					return new SkyDemonPen(ColorUtility.FromArgb(128, 92, 92), minimumPixelLineWidth * 1.5f) { DashStyle = SkyDemonDashStyle.Dot };
				case RoadType.Arterial:
				case RoadType.EnvironmentallySignificantRoute:
					// Arterials use a reduced maximum alpha of 192, scaled by the fade factor.
					return new SkyDemonPen(ColorUtility.FromArgb((int)(192.0f * percentage), 128, 128, 128), minimumPixelLineWidth);
				default:
					return null;
				}
			}
		}

		/// <summary>
		/// Picks a shared symbol by reporting point type. Any type not named in a case, as well as
		/// the listed VRP-like types, falls to the default branch.
		/// </summary>
		public override SkyDemonWaypointSymbol GetReportingPointSymbol(ReportingPointType waypointType, WaypointFlags flags)
		{
			switch (waypointType)
			{
			case ReportingPointType.IntersectionOrIntegratedTransitionWaypoint:
			case ReportingPointType.ReportingPoint:
			case ReportingPointType.ReportingPointInTma:
			case ReportingPointType.VisualReportingPoint:
			case ReportingPointType.NondesignatedVfrReportingPoint:
			case ReportingPointType.TemporaryReportingPoint:
			default:
				// Only the VRP-like types check the Mandatory flag. En-route, designated and
				// glider points ignore it.
				if (flags.HasFlag(WaypointFlags.Mandatory))
				{
					return this.vrpMandatorySymbol;
				}
				return this.vrpSymbol;
			case ReportingPointType.EnRouteReportingPoint:
			case ReportingPointType.DesignatedWp:
				return this.irpSymbol;
			case ReportingPointType.GliderTurningPoint:
				return this.gliderTurnpointSymbol;
			}
		}

		/// <summary>
		/// Returns the shared symbol for an aerodrome. A Disused traffic type wins over any
		/// facility type.
		/// </summary>
		public override SkyDemonWaypointSymbol GetAerodromeSymbol(Aerodrome airfield)
		{
			if (airfield.TrafficType == AirfieldPrimaryTrafficType.Disused)
			{
				return this.disusedAirfieldSymbol;
			}

			switch (airfield.FacilityType)
			{
			case AirfieldFacilityType.Civilian:
				return this.civilianAirfieldSymbol;
			case AirfieldFacilityType.Military:
				return this.militaryAirfieldSymbol;
			case AirfieldFacilityType.PrivateAerodrome:
				return this.privateAirfieldSymbol;
			case AirfieldFacilityType.Hospital:
			case AirfieldFacilityType.OffshorePlatform:
				return this.hospitalOffshoreHelipadSymbol;
			// Unrecognised facility types are drawn with the civilian symbol.
			default:
				return this.civilianAirfieldSymbol;
			}
		}

		/// <summary>
		/// Every radio aid shares one symbol, whatever its kind.
		/// </summary>
		public override SkyDemonWaypointSymbol GetRadioAidSymbol(RadioAid radioAid)
		{
			return this.radioAidSymbol;
		}

		/// <summary>
		/// Builds an airfield label from the given colours. Font size depends only on TrafficType.
		/// Priority comes from TrafficType and, for the mixed types, also from whether FacilityType
		/// is civilian or military.
		/// </summary>
		public static SkyDemonLabelStyle GetAirfieldLabelStyle(Aerodrome airfield, System.Drawing.Color color, System.Drawing.Color shadowColor, double scale, bool printing)
		{
			float size = 1.0f;

			if (airfield.TrafficType == AirfieldPrimaryTrafficType.CivilianMixed)
			{
				size = 1.1f;
			}
			else if (airfield.TrafficType == AirfieldPrimaryTrafficType.Disused)
			{
				size = SkyDemonLabelStyle.SmallFontSize;
			}

			// Mixed-traffic airfields get 3 or 4 (civilian) or 5 or 6 (military), depending on
			// whether the facility is civilian or military. Gliding sites get 27, disused sites
			// 99, and everything else 28.
			byte priority;
			switch (airfield.TrafficType)
			{
			case AirfieldPrimaryTrafficType.CivilianMixed:
				if (airfield.FacilityType == AirfieldFacilityType.Civilian || airfield.FacilityType == AirfieldFacilityType.Military)
				{
					priority = 3;
				}
				else
				{
					priority = 4;
				}
				break;
			case AirfieldPrimaryTrafficType.MilitaryMixed:
				if (airfield.FacilityType == AirfieldFacilityType.Civilian || airfield.FacilityType == AirfieldFacilityType.Military)
				{
					priority = 5;
				}
				else
				{
					priority = 6;
				}
				break;
			case AirfieldPrimaryTrafficType.Disused:
				priority = 99;
				break;
			case AirfieldPrimaryTrafficType.GlidingSite:
				priority = 27;
				break;
			default:
				priority = 28;
				break;
			}

            // shadowColor becomes the outline colour of the label.
            return new SkyDemonLabelStyle(color, priority, size) { OutlineColor = shadowColor };
		}

		/// <summary>
		/// Tests the entity against a chain of types, and the first match decides the style.
		/// Entities that match none, or that fail a scale or height condition, end at
		/// SkyDemonLabelStyle.Empty.
		/// </summary>
		public override SkyDemonLabelStyle GetEntityLabelStyle(Entity entity, double scale, bool printing)
		{

			Aerodrome airfield = entity as Aerodrome;
			if (airfield != null)
			{
				// The label text uses the airfield symbol's outline colour, so label and symbol
				// colours change together.
				return GetAirfieldLabelStyle(airfield, this.GetAerodromeSymbol(airfield).Pen.Color, ColorUtility.White, scale, printing);
			}

			Obstruction obstruction = entity as Obstruction;
			// Obstructions below 500 (as returned by GetHeightForClipping) fall through the
			// remaining checks and end with the empty style.
			if (obstruction != null && obstruction.GetHeightForClipping() >= 500)
			{
                return new SkyDemonLabelStyle(this.ObstructionRenderingStyle.FillBrush.Color, 35, SkyDemonLabelStyle.SmallFontSize);
			}

            Town town = entity as Town;
            if (town != null)
            {
                // Major towns get full size, bold, a white outline and priority 1. Other towns get
                // the small font, no outline and priority 30.
                float size = town.Importance == TownImportance.Major ? 1.0f : SkyDemonLabelStyle.SmallFontSize;
                bool bold = town.Importance == TownImportance.Major;
                byte priority = town.Importance == TownImportance.Major ? (byte)1 : (byte)30;
                System.Drawing.Color outline = town.Importance == TownImportance.Major ? System.Drawing.Color.White : System.Drawing.Color.Empty;
                return new SkyDemonLabelStyle(ColorUtility.FromArgb(61, 24, 0), priority, size)
                {
                    Bold = bold,
                    OutlineColor = outline
                };
            }

			// The VRP label colour is fixed and does not follow the VRP symbol colours.
			VisualReportingPoint vrp = entity as VisualReportingPoint;
			if (vrp != null)
			{
				System.Drawing.Color color = ColorUtility.FromArgb(140, 0, 139);
				float size;
                // Only the intersection, reporting point and visual reporting point types get
                // full-size text. All other types get the small font.
                switch (vrp.Type)
                {
                    case ReportingPointType.IntersectionOrIntegratedTransitionWaypoint:
                    case ReportingPointType.ReportingPoint:
                    case ReportingPointType.VisualReportingPoint:
                        size = 1.0f;
                        break;
                    default:
                        size = SkyDemonLabelStyle.SmallFontSize;
                        break;
                }
                return new SkyDemonLabelStyle(color, 10, size) { OutlineColor = ColorUtility.White };
			}

            AirspaceEntity airspace = entity as AirspaceEntity;
            if (airspace != null)
            {
                // Airspace labels are built by GetAirspaceLabelStyle, which takes its colour from
                // the airspace outline pen.
                return GetAirspaceLabelStyle(airspace, scale, printing);
            }

			// Points of interest are labelled only below 1:250000. At larger scale numbers they
			// fall through and end with the empty style.
			if (entity is PointOfInterest && scale < 250000)
			{
				return new SkyDemonLabelStyle(ColorUtility.FromArgb(98, 55, 0), 45, SkyDemonLabelStyle.SmallFontSize) { Italic = true };
			}

			if (entity is RadioAid)
			{
				return new SkyDemonLabelStyle(ColorUtility.FromArgb(0, 0, 138), 25, 1.0f) { OutlineColor = ColorUtility.White };
			}

			if (entity is UserWaypoint)
			{
                return new SkyDemonLabelStyle(ChartRenderer.UserWaypointLabelColor, 15, SkyDemonLabelStyle.SmallFontSize) { OutlineColor = ColorUtility.White };
			}

			if (entity is SpotElevation)
			{
                return new SkyDemonLabelStyle(ColorUtility.Black, 40, SkyDemonLabelStyle.SmallFontSize);
			}

			// Airway label rules are tested in order. Oceanic designated routes up to 1:750000 and
			// oceanic tracks up to 1:1000000 get their styles first. High-level airways above
			// 1:500000 get no label.
			AirwaySection airway = entity as AirwaySection;
            if (airway != null)
            {
                if (airway.Type == AirwayType.OceanicDesignatedRoute && scale <= 750000)
                {
                    return new SkyDemonLabelStyle(ColorUtility.Black, 20, 0.9f) { BackColor = ColorUtility.White };
                }

                if (airway.Type == AirwayType.OceanicTrack && scale <= 1000000)
                {
                    return new SkyDemonLabelStyle(System.Drawing.Color.FromArgb(22, 68, 114), 20, 1.0f);
                }

                if (airway.Type == AirwayType.HighLevel && scale > 500000)
                {
                    return SkyDemonLabelStyle.Empty;
                }

                // If GetRouteColor returns an empty colour, or the airway is a type not handled
                // below, the airway falls through to the later checks.
                var color = this.GetRouteColor(airway);
                if (color.IsEmpty == false)
                {
                    if (airway.Type == AirwayType.HighLevel || airway.Type == AirwayType.HighLevelAgasCid || airway.Type == AirwayType.HighLevelRnavCid)
                    {
                        return new SkyDemonLabelStyle(ColorUtility.White, 20, 0.9f) { BackColor = color };
                    }

                    if (airway.Type == AirwayType.LowLevelRnav)
                    {
                        return new SkyDemonLabelStyle(ColorUtility.Black, 20, 1.0f) { BackColor = ColorUtility.White };
                    }
                }
            }

            if (entity is MountainPass)
            {
                return new SkyDemonLabelStyle(ColorUtility.FromArgb(90, 0, 60), 29, 1.0f) { OutlineColor = System.Drawing.Color.White };
            }

            RoadLabel road = entity as RoadLabel;
            if (road != null)
            {
                // Road types other than the three listed fall out of the switch and get the empty
                // style.
                switch (road.Type)
                {
                    case RoadType.Expressway:
                    case RoadType.MajorArterial:
                        return new SkyDemonLabelStyle(ColorUtility.White, 40, SkyDemonLabelStyle.SmallFontSize) { BackColor = ColorUtility.FromArgb(192, 255, 94, 25), OutlineColor = ColorUtility.FromArgb(192, 70, 17) };
                    case RoadType.Motorway:
                        return new SkyDemonLabelStyle(ColorUtility.White, 40, SkyDemonLabelStyle.SmallFontSize) { BackColor = ColorUtility.FromArgb(220, 50, 141, 211), OutlineColor = ColorUtility.FromArgb(35, 99, 148) };
                    case RoadType.Highway:
                        return new SkyDemonLabelStyle(ColorUtility.FromArgb(127, 51, 0), 40, SkyDemonLabelStyle.SmallFontSize);
                }
            }
            
            return SkyDemonLabelStyle.Empty;

		}

        /// <summary>
        /// USA class E areas whose bottom is 0 or 700 get no label. Others get a colour from their
        /// outline pen, darkened, with a priority and size chosen by airspace type.
        /// </summary>
        protected SkyDemonLabelStyle GetAirspaceLabelStyle(AirspaceEntity airspace, double scale, bool printing)
        {
            if (IsUsaClassE(airspace))
            {
                var airspaceType = this.GetUsaClassEAggregateType(airspace);
                if (airspaceType == UsaClassEType.Surface || airspaceType == UsaClassEType.Low)
                {
                    return SkyDemonLabelStyle.Empty;
                }
            }

			// Passes 1.0 as eighthMile and no render flags, because only the pen colour is used
			// here.
			SkyDemonPen pen = CreateAirspaceOutlinePen(airspace, 1.0f, AirspaceRenderFlags.None);
			System.Drawing.Color color;
			if (pen == null)
			{
				color = ColorUtility.Black;
			}
			else
			{
				Hsv hsv = ColorUtility.ColorToHsv(pen.Color);
				// Caps the HSV value at 60 so light outline colours give a darker label colour.
				// Hue and saturation are kept.
				hsv.Value = Math.Min(hsv.Value, 60);
				color = ColorUtility.HsvToColor(hsv);
			}
            byte priority;
            // FIR is 21; R, TRA and prohibited areas are 22; TCA and CtrCta are 23 to 25 by class;
            // training types are 25; and all others are 26.
            if (airspace.Type == AirspaceType.Fir)
            {
                // FIR
                priority = 21;
            }
            else if (airspace.Type == AirspaceType.RestrictedArea || airspace.Type == AirspaceType.TemporaryRestrictedArea || airspace.Type == AirspaceType.ProhibitedArea)
            {
                // TRA, R, D airspace
                priority = 22;
            }
            else if (airspace.Type == AirspaceType.TerminalControlArea || airspace.Type == AirspaceType.CtrCta)
            {
                if (airspace.Classification == AirspaceClassification.A)
                {
                    priority = 23;
                }
                else if (airspace.Classification == AirspaceClassification.B || airspace.Classification == AirspaceClassification.C || airspace.Classification == AirspaceClassification.D)
                {
                    priority = 24;
                }
                else
                {
                    priority = 25;
                }
            }
            else if (airspace.Type == AirspaceType.MilitaryTrainingArea || airspace.Type == AirspaceType.Training || airspace.Type == AirspaceType.GliderProhibited)
            {
                priority = 25;
            }
            else
            {
                // airspaces which aren't normally tagged, but hopefully would not overlap with vrp labels etc
                priority = 26;
            }

			// Atzb gets 1.2, FIR 1.0, and TCA or CtrCta 0.9. All other airspace types keep the
			// small font.
			float size = SkyDemonLabelStyle.SmallFontSize;
			if (airspace.Type == AirspaceType.Atzb)
			{
				size = 1.2f;
			}
			else if (airspace.Type == AirspaceType.Fir)
			{
				size = 1.0f;
			}
			else if (airspace.Type == AirspaceType.TerminalControlArea || airspace.Type == AirspaceType.CtrCta)
			{
				size = 0.9f;
			}

			return new SkyDemonLabelStyle(color, priority, size);
        }

		/// <summary>
		/// Builds a new outline pen per airspace type, or returns null for unlisted types. Most
		/// cases scale alpha by GetOpacityModifier. The Atzb, CtrCta and Fir cases use fixed
		/// colours instead. Widths are multiples of eighthMile, some of them floored by Math.Max.
		/// </summary>
		public override SkyDemonPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile, AirspaceRenderFlags renderFlags)
		{
			float opacityModifier = GetOpacityModifier(airspace, renderFlags);
			switch (airspace.Type)
			{
			case AirspaceType.Atzb:
				// Alpha is a fixed 92, and the width is at least the scaled 0.75 even when
				// eighthMile×4 is smaller.
				return new SkyDemonPen(ColorUtility.FromArgb(92, 0, 0, 128), Math.Max(eighthMile * 4, ScaledRendering.MMPrecise(0.75f)))
				{
					DashStyle = SkyDemonDashStyle.Dash3_3,
					RoundEnds = true
				};
			case AirspaceType.RestrictedArea:
				return new SkyDemonPen(ColorUtility.FromArgb((int)(255.0f * opacityModifier), 192, 0, 0), eighthMile * 1.33f);
			case AirspaceType.TemporaryRestrictedArea:
			{
                // The TRA/TSA test comes first, so those areas get the dashed blue pen before the
                // TFR check is reached.
                if (AirspaceEntity.IsTraOrTsa(airspace))
                {
                    return new SkyDemonPen(ColorUtility.FromArgb((int)(150.0f * opacityModifier), 0, 0, 139), eighthMile) { DashStyle = SkyDemonDashStyle.Dash };
                }
				System.Drawing.Color color = ColorUtility.FromArgb((int)(255.0f * opacityModifier), 160, 0, 0);
                // The TFR subtype gets twice the width of other restricted areas.
                return airspace.SubType == "TFR" ? new SkyDemonPen(color, eighthMile * 2.0f) : new SkyDemonPen(color, eighthMile);
			}
			case AirspaceType.ProhibitedArea:
			{
				// HIRTA prohibited areas are drawn at 0.7 of the normal width. An intermittent
				// prohibited area is dashed.
				SkyDemonPen thick = new SkyDemonPen(
					ColorUtility.FromArgb((int)(255.0f * opacityModifier), 255, 0, 0),
					airspace.SubType == "HIRTA" ? eighthMile * 0.7f : eighthMile);
				if (airspace.Active == AirspaceActive.Intermittent)
				{
					thick.DashStyle = SkyDemonDashStyle.Dash;
				}
				return thick;
			}
			// CtrCta uses the classification border colour with no opacity scaling. Class G gives
			// a transparent pen.
			case AirspaceType.CtrCta:
				return new SkyDemonPen(
					this.GetControlledAirspaceBorderColor(airspace.Classification),
					eighthMile);
            case AirspaceType.Training:
                return new SkyDemonPen(ColorUtility.FromArgb((int)(255.0f * opacityModifier), ColorUtility.FromArgb(48, 52, 186)), eighthMile * 1.66f) { DashStyle = SkyDemonDashStyle.Dot, RoundEnds = true };
            case AirspaceType.MilitaryTrainingArea:
                return new SkyDemonPen(ColorUtility.FromArgb((int)(255.0f * opacityModifier), ColorUtility.FromArgb(142, 30, 94)), eighthMile * 1.66f) { DashStyle = SkyDemonDashStyle.Dot, RoundEnds = true };
			case AirspaceType.TerminalControlArea:
			{
				// Class A TCAs are 1.4 times wider. The opacity modifier scales the class colour's
				// own alpha rather than replacing it.
				float scale = eighthMile;
                if (airspace.Classification == AirspaceClassification.A)
				{
					scale *= 1.4f;
				}
                System.Drawing.Color originalColor = this.GetControlledAirspaceBorderColor(airspace.Classification);
                System.Drawing.Color color = ColorUtility.FromArgb((int)(originalColor.A * opacityModifier), originalColor);
				SkyDemonPen pen = new SkyDemonPen(color, scale);
                // The dash checks run in order and the last match wins. A USA class E area at 1200
                // or above is set to Dash82 by IsUsaCtr only if its bottom is 0, but the High or
                // Misc check then sets DashSpace. A surface class E area (bottom 0) keeps Dash82.
                if (airspace.SubType == "CTR" && airspace.Classification != AirspaceClassification.A)
				{
					pen.DashStyle = SkyDemonDashStyle.Dash82;
				}
				if (SkyDemonBaseChartRenderer.IsUsaCtr(airspace))
				{
					pen.DashStyle = SkyDemonDashStyle.Dash82;
				}
				if (SkyDemonBaseChartRenderer.IsUsaClassE(airspace))
				{
					UsaClassEType type = this.GetUsaClassEAggregateType(airspace);
					if (type == UsaClassEType.High || type == UsaClassEType.Misc)
					{
						pen.DashStyle = SkyDemonDashStyle.DashSpace;
					}
				}
				return pen;
			}
			case AirspaceType.GliderProhibited:
			case AirspaceType.GliderSector:
				// Winch launching is tested before parachute dropzones, so an area that is both
				// gets the obstruction-coloured pen.
				if (airspace.IsWinchLaunching())
				{
					return new SkyDemonPen(ColorUtility.FromArgb((int)(192 * opacityModifier), this.ObstructionRenderingStyle.FillBrush.Color), eighthMile * 0.85f);
				}
                if (airspace.IsParachuteDropzone())
                {
                    // Parachute dropzone pens are never thinner than 1.0.
                    return new SkyDemonPen(ColorUtility.FromArgb((int)(128 * opacityModifier), 24, 70, 150), Math.Max(eighthMile * 1.0f, 1.0f));
                }
				return new SkyDemonPen(ColorUtility.FromArgb((int)(160 * opacityModifier), 30, 90, 130), eighthMile * 1.0f);
			case AirspaceType.Notam:
			{
				NotamDefaultAirspace defaultAirspace = airspace as NotamDefaultAirspace;
				// Airspace that is not a NotamDefaultAirspace is styled from DummyNotam, so
				// CreateNotamPen always receives a notam.
				return CreateNotamPen(defaultAirspace != null ? defaultAirspace.Notam : DummyNotam, eighthMile);
			}
			case AirspaceType.Fir:
			{
                // The FIS subtype gets a wider dotted green pen, floored at the scaled 0.5. Other
                // FIRs are floored at 2.0.
                if (airspace.SubType == "FIS")
                {
                    return new SkyDemonPen(ColorUtility.FromArgb(192, 0, 128, 0), Math.Max(eighthMile * 2.5f, ScaledRendering.MMPrecise(0.5f))) { DashStyle = SkyDemonDashStyle.DotSpace, RoundEnds = true };
                }
				return new SkyDemonPen(ColorUtility.Green, Math.Max(eighthMile * 1.5f, 2.0f)) { DashStyle = SkyDemonDashStyle.DotSpace, RoundEnds = true };
			}
			case AirspaceType.SportsActivity:
            case AirspaceType.BirdSanctuary:
            case AirspaceType.FormationArea:
            case AirspaceType.NonControlled:
                // The subtype and zone checks run in order: AIAA, bird zone, transponder zone,
                // radio zone, then HPZ/HTZ. Whatever matches none gets the dashed navy pen.
                if (airspace.SubType == "AIAA")
                {
                    return new SkyDemonPen(ColorUtility.FromArgb((int)(92 * opacityModifier), 48, 52, 186), eighthMile * 1.2f) { DashStyle = SkyDemonDashStyle.DashDot };
                }
				if (AirspaceEntity.IsBirdZone(airspace))
				{
					return new SkyDemonPen(ColorUtility.FromArgb((int)(192 * opacityModifier), 35, 93, 40), eighthMile) { DashStyle = SkyDemonDashStyle.Dash };
				}
                if (AirspaceEntity.IsTransponderMandatoryZone(airspace))
                {
                    return new SkyDemonPen(ColorUtility.FromArgb((int)(75 * opacityModifier), 255, 0, 0), eighthMile * 6) { DashStyle = SkyDemonDashStyle.CloseDots };
                }
                if (AirspaceEntity.IsRadioMandatoryZone(airspace))
                {
                    return new SkyDemonPen(ColorUtility.FromArgb((int)(75 * opacityModifier), 0, 0, 255), eighthMile * 5) { DashStyle = SkyDemonDashStyle.CloseDots };
                }
				if (airspace.SubType == "HPZ" || airspace.SubType == "HTZ")
				{
					return new SkyDemonPen(ColorUtility.FromArgb((int)(150 * opacityModifier), 0, 0, 139), eighthMile * 1.2f) { DashStyle = SkyDemonDashStyle.Dot };
				}
				return new SkyDemonPen(ColorUtility.FromArgb((int)(150 * opacityModifier), 0, 0, 139), eighthMile * 1.2f) { DashStyle = SkyDemonDashStyle.Dash };
			default:
				return null;
			}
		}

        /// <summary>
        /// Treats any class B–E airspace whose vertical bottom value is 0 as a USA CTR. The
        /// airspace type is not checked.
        /// </summary>
        public static bool IsUsaCtr(AirspaceEntity airspace)
        {
            return (airspace.Classification == AirspaceClassification.B
                || airspace.Classification == AirspaceClassification.C
                || airspace.Classification == AirspaceClassification.D
                || airspace.Classification == AirspaceClassification.E) && airspace.VerticalGeometry.Bottom.Value == 0;
        }

        /// <summary>
        /// Requires class E and a SubType of exactly eight characters: "Class E" followed by one
        /// digit. For example, "Class E2" passes, but "Class E" and "Class E22" do not.
        /// </summary>
        public static bool IsUsaClassE(AirspaceEntity airspace)
        {
            return airspace.Classification == AirspaceClassification.E
                && airspace.SubType.Length == 8 && airspace.SubType.StartsWith("Class E") && char.IsDigit(airspace.SubType, 7);
        }

        /// <summary>
        /// Decides whether an airspace may join an aggregate. CtrCta and TCA may, except USA class
        /// E. Prohibited areas may unless they are HIRTA. Training areas may. Every other type
        /// returns false.
        /// </summary>
        public override bool CanAirspaceBeAggregated(AirspaceEntity airspace)
        {
			if (airspace.Type == AirspaceType.CtrCta || airspace.Type == AirspaceType.TerminalControlArea)
			{
                if (IsUsaClassE(airspace))
                {
                    // USA Class E surface and class E low side by side make ugly renderings
                    return false;
                }
				return true;
			}
            if (airspace.Type == AirspaceType.ProhibitedArea && airspace.SubType != "HIRTA")
            {
				return true;
            }
			if (airspace.Type == AirspaceType.Training)
			{
				return true;
			}
			return false;
        }

        /// <summary>
        /// Two CTA or TCA types aggregate when they share classification and Active state.
        /// Prohibited areas need the same Active state, and training areas need the same Active
        /// state and SubType. Mixed types return false.
        /// </summary>
        public override bool IsAirspaceAggregateWith(AirspaceEntity aggregate, AirspaceEntity candidate)
        {
            if (aggregate.Type == AirspaceType.TerminalControlArea || aggregate.Type == AirspaceType.CtrCta)
            {
                if (candidate.Type == AirspaceType.TerminalControlArea || candidate.Type == AirspaceType.CtrCta)
                {
					if (candidate.Classification == aggregate.Classification)
					{
						return candidate.Active == aggregate.Active;
					}
                }
            }
            if (aggregate.Type == AirspaceType.ProhibitedArea && candidate.Type == AirspaceType.ProhibitedArea)
            {
                return aggregate.Active == candidate.Active;
            }
            if (aggregate.Type == AirspaceType.Training && candidate.Type == AirspaceType.Training)
            {
                return aggregate.Active == candidate.Active && aggregate.SubType == candidate.SubType;
            }
            return false;
        }

        /// <summary>
        /// Groups USA class E areas by their bottom value. This grouping decides the labelling,
        /// dash style and fill of those areas.
        /// </summary>
        enum UsaClassEType
        {
            Surface,
            Low,
            High,
            Misc
        };

        /// <summary>
        /// A bottom of 0 is Surface, exactly 700 is Low, 1200 or more is High, and everything else
        /// is Misc, for example 500 or 1000.
        /// </summary>
        private UsaClassEType GetUsaClassEAggregateType(AirspaceEntity airspace)
        {
            int bottom = airspace.VerticalGeometry.Bottom.Value;
            if (bottom == 0)
            {
                return UsaClassEType.Surface;
            }
            else if (bottom == 700)
            {
                return UsaClassEType.Low;
            }
            else if (bottom >= 1200)
            {
                return UsaClassEType.High;
            }
            else
            {
                return UsaClassEType.Misc;
            }
        }

		/// <summary>
		/// Returns the fill brush for an aggregated airspace group and may enlarge fillPenSize. pen
		/// is always null here. Unlisted types return null. defaultThinPenSize is not read.
		/// </summary>
		public override SkyDemonBrush CreateAirspaceAggregateBrush(AirspaceEntity airspace, float defaultThinPenSize, float defaultFillPenSize, AirspaceRenderFlags renderFlags, out float fillPenSize, out SkyDemonPen pen)
		{
			pen = null;
			// Starts from the caller's default so that only class A and TRA cases change it.
			fillPenSize = defaultFillPenSize;
			float opacityModifier = GetOpacityModifier(airspace, renderFlags);
			switch (airspace.Type)
			{
			case AirspaceType.TerminalControlArea:
			case AirspaceType.CtrCta:
			{
                if (airspace.Classification == AirspaceClassification.A)
				{
					// Class A gets a fill band 1.5 times the default width.
					fillPenSize *= 1.5f;
				}
                System.Drawing.Color originalColor = GetControlledAirspaceFillColor(airspace.Classification);
                // The opacity modifier scales the class colour's alpha. For example, class E alpha
                // 30 with a modifier of 0.5 gives 15. Class F has alpha 0 and yields no brush.
                // Class G throws NotSupportedException in GetControlledAirspaceFillColor.
                System.Drawing.Color color = ColorUtility.FromArgb((int)(originalColor.A * opacityModifier), originalColor);
				return this.ConvertColorToBrush(color);
			}
			case AirspaceType.ProhibitedArea:
				return new SkyDemonHatchBrush(SkyDemonHatchStyle.LightUpwardDiagonal, ColorUtility.FromArgb((int)(150 * opacityModifier), 255, 0, 0), ColorUtility.Transparent);
			case AirspaceType.TemporaryRestrictedArea:
				// This case ignores any earlier change and sets the size from the default
				// directly.
				fillPenSize = defaultFillPenSize * 1.5f;
				return new SkyDemonHatchBrush(SkyDemonHatchStyle.LightDownwardDiagonal, ColorUtility.FromArgb((int)(150 * opacityModifier), ColorUtility.Red), ColorUtility.Transparent);
			case AirspaceType.Training:
				return new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(20 * opacityModifier), 0, 0, 139));
			default:
				return null;
			}
		}

        /// <summary>
        /// A colour with alpha 0 gives null instead of an invisible brush, which tells callers
        /// there is nothing to fill.
        /// </summary>
        protected SkyDemonBrush ConvertColorToBrush(System.Drawing.Color color)
        {
            if (color.A == 0)
            {
                return null;
            }
            return new SkyDemonSolidBrush(color);
        }

        /// <summary>
        /// Returns the per-airspace fill brush and sets fillRule. The fill rule stays
        /// FillAtGroundLevel unless a case sets NeverFill. NonControlled sets NeverFill even when
        /// it returns null.
        /// </summary>
        public override SkyDemonBrush CreateAirspaceFillBrush(AirspaceEntity airspace, AirspaceRenderFlags renderFlags, out AirspaceFillRule fillRule)
        {
            fillRule = AirspaceFillRule.FillAtGroundLevel;
			float opacityModifier = GetOpacityModifier(airspace, renderFlags);
            switch (airspace.Type)
            {
                case AirspaceType.RestrictedArea:
                    return new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(125 * opacityModifier), 255, 0, 0));
                case AirspaceType.TemporaryRestrictedArea:
                    // TRA/TSA areas get a blue upward hatch. Other temporary restricted areas get
                    // a red downward hatch. Both are set to NeverFill.
                    if (AirspaceEntity.IsTraOrTsa(airspace))
                    {
                        fillRule = AirspaceFillRule.NeverFill;
                        return new SkyDemonHatchBrush(SkyDemonHatchStyle.LightUpwardDiagonal, ColorUtility.FromArgb((int)(100 * opacityModifier), 0, 0, 139), ColorUtility.FromArgb(0, 255, 255, 255));
                    }
                    else
                    {
                        fillRule = AirspaceFillRule.NeverFill;
						return new SkyDemonHatchBrush(SkyDemonHatchStyle.LightDownwardDiagonal, ColorUtility.FromArgb((int)(150 * opacityModifier), ColorUtility.Red), ColorUtility.Transparent);
                    }
                case AirspaceType.ProhibitedArea:
					// HIRTA gets a red grid over a faint red background. Other prohibited areas
					// have no per-airspace fill.
					if (airspace.SubType == "HIRTA")
					{
						return new SkyDemonHatchBrush(SkyDemonHatchStyle.SmallGrid, ColorUtility.FromArgb((int)(100 * opacityModifier), 255, 0, 0), ColorUtility.FromArgb((int)(15 * opacityModifier), 255, 0, 0));
					}
					return null;
				case AirspaceType.Training:
                    fillRule = AirspaceFillRule.NeverFill;
                    return new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(20 * opacityModifier), 0, 0, 139));
                case AirspaceType.MilitaryTrainingArea:
                    return new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(47 * opacityModifier), 255, 0, 0));
                case AirspaceType.TerminalControlArea:
                    // A CTR subtype, or any class B–E area with bottom 0, gets a solid fill here.
                    // The fill colour depends on classification.
                    if (airspace.SubType == "CTR" || IsUsaCtr(airspace))
                    {
                        if (airspace.Classification == AirspaceClassification.A)
                        {
                            // FromArgb(alpha, colour) replaces the class colour's alpha of 45 with
                            // 47 times the modifier. For example, a modifier of 1.0 gives alpha
                            // 47.
                            return new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(47 * opacityModifier), GetControlledAirspaceFillColor(airspace.Classification)));
                        }
                        else if (airspace.Classification == AirspaceClassification.E)
                        {
							return new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(32 * opacityModifier), 0, 92, 0));
                        }
                        else
                        {
							return new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(47 * opacityModifier), 255, 0, 0));
						}
                    }
                    else if (IsUsaClassE(airspace))
                    {
                        // Only Low class E areas (bottom 700) are filled, with the same colour
                        // rule as the aggregate brush.
                        if (this.GetUsaClassEAggregateType(airspace) == UsaClassEType.Low)
                        {
                            System.Drawing.Color originalColor = GetControlledAirspaceFillColor(airspace.Classification);
                            System.Drawing.Color color = ColorUtility.FromArgb((int)(originalColor.A * opacityModifier), originalColor);
                            return this.ConvertColorToBrush(color);
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // Normal CTA's are handled via aggregation
                        return null;
                    }
                case AirspaceType.GliderProhibited:
                case AirspaceType.GliderSector:
                    return null;
                case AirspaceType.Notam:
                    NotamDefaultAirspace defaultAirspace = airspace as NotamDefaultAirspace;
                    // Airspace that is not a NotamDefaultAirspace is filled from DummyNotam.
                    return CreateNotamBrush(defaultAirspace != null ? defaultAirspace.Notam : DummyNotam);
                case AirspaceType.FormationArea:
                    fillRule = AirspaceFillRule.NeverFill;
                    return new SkyDemonHatchBrush(SkyDemonHatchStyle.Dots, ColorUtility.FromArgb((int)(128 * opacityModifier), 20, 124, 20), ColorUtility.Transparent);
                case AirspaceType.NonControlled:
                    fillRule = AirspaceFillRule.NeverFill;
                    if (AirspaceEntity.IsBirdZone(airspace))
                    {
                        return new SkyDemonHatchBrush(SkyDemonHatchStyle.Dots, ColorUtility.FromArgb((int)(128 * opacityModifier), 20, 124, 20), ColorUtility.Transparent);
                    }
					else if (airspace.SubType == "Low-Level Route" && (renderFlags & AirspaceRenderFlags.EnrouteScaleOrLarger) == AirspaceRenderFlags.EnrouteScaleOrLarger)
					{
						// The low-level route shade is used only when every bit of
						// EnrouteScaleOrLarger is set. Its alpha of 60 is not scaled by the
						// opacity modifier.
						return new SkyDemonSolidBrush(ColorUtility.FromArgb(60, 0, 0, 0));
					}
                    return null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Fill colour by class: red for A and B, green for E, fully transparent for F, blue for C,
        /// D and any other class. Class G throws NotSupportedException.
        /// </summary>
        private static System.Drawing.Color GetControlledAirspaceFillColor(AirspaceClassification classification)
        {
            switch (classification)
            {
                case AirspaceClassification.A:
                case AirspaceClassification.B:
                    return ColorUtility.FromArgb(45, 255, 0, 0);
                case AirspaceClassification.E:
                    return ColorUtility.FromArgb(30, 0, 128, 0);
                case AirspaceClassification.F:
                    // Alpha 0 leads ConvertColorToBrush to return null, so class F gets no fill.
                    return ColorUtility.FromArgb(0, 0, 0, 0);
                case AirspaceClassification.G:
                    throw new NotSupportedException();
                default:
                    return ColorUtility.FromArgb(30, 0, 0, 255);
            }
        }

        /// <summary>
        /// Border colour by class. A and B share the same colour as the military training outline.
        /// Class G is transparent, and C, D and other classes get navy.
        /// </summary>
        private System.Drawing.Color GetControlledAirspaceBorderColor(AirspaceClassification classification)
        {
            switch (classification)
            {
                case AirspaceClassification.A:
                case AirspaceClassification.B:
                    return ColorUtility.FromArgb(142, 30, 94);
                case AirspaceClassification.E:
                    return ColorUtility.FromArgb(0, 92, 0);
                case AirspaceClassification.F:
                    return ColorUtility.FromArgb(60, 128, 0);
                case AirspaceClassification.G:
                    return ColorUtility.Transparent;
                default:
                    return ColorUtility.FromArgb(0, 0, 139);
            }
        }
        
        /// <summary>
        /// Exposes seaColor, the same colour the shared water and sea brushes use.
        /// </summary>
        public override System.Drawing.Color SeaColor
        {
            get { return seaColor; }
        }
    }
}
