using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.Mapping.PropertyTypes;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Exposes an aeronautical chart renderer in the style of the Italian VFR chart.
	/// </summary>
	internal class ItalianChartRenderer : SkyDemon1ChartRenderer
	{
		#region Implementation
		/// <summary>
		/// Terrain bands run from low to high elevation. The same table is returned for every
		/// scale.
		/// </summary>
		static readonly KeyValuePair<int, Color>[] terrainColors = new KeyValuePair<int, Color>[]
		{
			new KeyValuePair<int, Color>( 250, ColorUtility.FromArgb(255, 255, 255) ),
			new KeyValuePair<int, Color>( 500, ColorUtility.FromArgb(235, 232, 227) ),
			new KeyValuePair<int, Color>( 1000, ColorUtility.FromArgb(235, 242, 204) ),
			new KeyValuePair<int, Color>( 2000, ColorUtility.FromArgb(212, 222, 140) ),
			new KeyValuePair<int, Color>( 3000, ColorUtility.FromArgb(242, 227, 199) ),
			new KeyValuePair<int, Color>( 5000, ColorUtility.FromArgb(237, 204, 163) ),
			new KeyValuePair<int, Color>( 8000, ColorUtility.FromArgb(229, 194, 138) ),
			new KeyValuePair<int, Color>( 11000, ColorUtility.FromArgb(217, 181, 130) ),
			new KeyValuePair<int, Color>( 15000, ColorUtility.FromArgb(208, 134, 69) ),
		};
		#endregion

		#region ChartRenderer

		/// <summary>
		/// The custom-defined short identifier for this renderer.
		/// </summary>
		public override string ShortName
		{
			get
			{
				return "itap";
			}
		}

		/// <summary>
		/// A friendly description of the chart.
		/// </summary>
        public override string FriendlyName
        {
            get
            {
                return "Italian Avioportolano VFR";
            }
        }

        /// <summary>
        /// Creates a ground cover brush.
        /// </summary>
        /// <param name="projection">The projection to use.</param>
        /// <param name="type">The ground cover type to create the brush for.</param>
        /// <param name="borderPen">When the method returns, holds the border pen for the ground cover type, or null.</param>
        /// <returns>A <see cref="SkyDemonBrush"/> object that can be used to render the ground cover of the given type.</returns>
        public override SkyDemonBrush CreateGroundCoverBrush(PortableProjection projection, GroundCoverType type, out SkyDemonPen borderPen)
        {
            borderPen = null;
            switch (type)
            {
                // Sand uses the same pale blue as water, and this matches SeaColor and RiverColor.
                case GroundCoverType.Sand:
                case GroundCoverType.WaterInland:
                case GroundCoverType.WaterSea:
                    return new SkyDemonSolidBrush(ColorUtility.FromArgb(189, 224, 237));
                case GroundCoverType.BuildUpAreas:
                    borderPen = new SkyDemonPen(ColorUtility.FromArgb(186, 103, 31));
                    return new SkyDemonSolidBrush(ColorUtility.FromArgb(232, 130, 5));
                default:
                    return base.CreateGroundCoverBrush (projection, type, out borderPen);
            }
        }

        /// <summary>
        /// Checks if an airspace can be aggregated.
        /// </summary>
        /// <param name="airspace">The airspace.</param>
        /// <returns>True if the airspace can be aggregated, false otherwise.</returns>
        public override bool CanAirspaceBeAggregated(AirspaceEntity airspace)
        {
            // Every airspace is drawn on its own, even where it could be merged with its
            // neighbours.
            return false;
        }

        /// <summary>
        /// Creates an airspace outline pen.
        /// </summary>
        /// <param name="airspace">The airspace to create the outline pen for.</param>
        /// <param name="eighthMile">Th length of an eighth nautical mile.</param>
        /// <returns>An instance of <see cref="SkyDemonPen"/> or null to skip rendering.</returns>
        public override SkyDemonPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile)
        {
            // The opacity modifier scales only the alpha of the dimmable colours below; for
            // example 0.5 turns 255 into 127. Restricted, radio mandatory, danger and prohibited
            // pens keep a fixed alpha.
            float dim = GetOpacityModifier(airspace);
            switch (airspace.Type)
            {
                case AirspaceType.Restricted:
                    // Restricted airspace gets a white line with a black outline, one eighth mile
                    // wide.
                    return new SkyDemonPen(ColorUtility.White, eighthMile) { OutlineColor = ColorUtility.Black };
                case AirspaceType.ControlArea:
                case AirspaceType.ControlAreaExtension:
                case AirspaceType.ControlZone:
                    // A floor above zero selects blue, and an airspace reaching the ground selects
                    // red. Bottom.Value is read directly, so VerticalGeometry and Bottom must
                    // never be null here.
                    return airspace.VerticalGeometry.Bottom.Value > 0 ?
                        new SkyDemonPen(ColorUtility.FromArgb((int)(255 * dim), 62, 74, 153), eighthMile * 1.5f) :
                        new SkyDemonPen(ColorUtility.FromArgb((int)(255 * dim), 226, 21, 26), eighthMile * 1.5f);
                case AirspaceType.TerminalManoeuvringArea:
                case AirspaceType.AerodromeTrafficZone:
                    return airspace.VerticalGeometry.Bottom.Value > 0 ?
                        new SkyDemonPen(ColorUtility.FromArgb((int)(255 * dim), 62, 74, 153), eighthMile) :
						new SkyDemonPen(ColorUtility.FromArgb((int)(255 * dim), 226, 21, 26), eighthMile);
                case AirspaceType.OutsideControlledAirspace:                    
                case AirspaceType.Category_G:
					return null;
                case AirspaceType.RadioMandatoryZone:
                case AirspaceType.RadioMandatoryZoneExtension:
                    return new SkyDemonPen(ColorUtility.FromArgb(253, 196, 0), eighthMile);

                case AirspaceType.Notam:
                    NotamDefaultAirspace notamArea = airspace as NotamDefaultAirspace;
                    // A Notam-typed airspace that is not a NotamDefaultAirspace falls back to
                    // DummyNotam, so the shared Notam styling always has a Notam to work with.
                    return ChartRenderer.CreateNotamPen(notamArea != null ? notamArea.Notam : DummyNotam, eighthMile);
                case AirspaceType.DangerArea:
                    return new SkyDemonPen(ColorUtility.FromArgb(210, 105, 30), eighthMile * 2);
                case AirspaceType.Hazard:
                    return new SkyDemonPen(ColorUtility.FromArgb(20, 124, 54), eighthMile * 1.5f);
                case AirspaceType.ProhibitedArea:
                    // Bird zones are classed as prohibited but take the green hazard styling
                    // rather than the dashed blue.
                    if (AirspaceEntity.IsBirdZone(airspace))
                        return new SkyDemonPen(ColorUtility.FromArgb(20, 124, 54), eighthMile * 1.5f);
                    return new SkyDemonPen(ColorUtility.FromArgb(150, 0, 0, 139), eighthMile * 1.2f) { DashStyle = SkyDemonDashStyle.Dash };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates an airspace fill brush.
        /// </summary>
        /// <param name="airspace">The airspace to create the fill brush for.</param>
        /// <param name="fillRule">When the method returns, holds the fill rule to follow.</param>
        /// <returns>An instance of <see cref="SkyDemonBrush"/> or null to skip rendering.</returns>
        public override SkyDemonBrush CreateAirspaceFillBrush(AirspaceEntity airspace, out AirspaceFillRule fillRule)
        {
            // The default is FillAtGroundLevel; each case that must never be filled overrides it
            // before returning.
            fillRule = AirspaceFillRule.FillAtGroundLevel;
            float dim = GetOpacityModifier(airspace);
            switch (airspace.Type)
            {
                case AirspaceType.ControlArea:
                case AirspaceType.ControlAreaExtension:
                case AirspaceType.ControlZone:
                    // Controlled airspace is drawn with a hatch instead of a fill. The colour is
                    // blue when the floor is above ground and dark red when it starts at ground
                    // level, and the two use different base alphas (128 and 153).
                    fillRule = AirspaceFillRule.NeverFill;
                    return airspace.VerticalGeometry.Bottom.Value > 0 ?
                        new SkyDemonHatchBrush(SkyDemonHatchStyle.LightDownwardDiagonal, ColorUtility.FromArgb((int)(128 * dim), 62, 74, 153), ColorUtility.Transparent) :
                        new SkyDemonHatchBrush(SkyDemonHatchStyle.LightDownwardDiagonal, ColorUtility.FromArgb((int)(153 * dim), 124, 32, 28), ColorUtility.Transparent);
                case AirspaceType.OutsideControlledAirspace:
                case AirspaceType.Category_G:
                    // Class G and uncontrolled airspace have no outline pen but get a faint grey
                    // wash: 51 of 255 alpha at full opacity.
                    return new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(51 * dim), 0, 0, 0));
                case AirspaceType.TerminalManoeuvringArea:
                case AirspaceType.AerodromeTrafficZone:
                    fillRule = AirspaceFillRule.NeverFill;
                    return airspace.VerticalGeometry.Bottom.Value > 0 ?
                        new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(128 * dim), 70, 112, 182)) :
                        new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(128 * dim), 226, 21, 26));
                case AirspaceType.RadioMandatoryZone:
                case AirspaceType.RadioMandatoryZoneExtension:
                    return new SkyDemonSolidBrush(ColorUtility.FromArgb((int)(102 * dim), 253, 196, 0));

                case AirspaceType.Notam:
                    NotamDefaultAirspace notamArea = airspace as NotamDefaultAirspace;
                    return ChartRenderer.CreateNotamBrush(notamArea != null ? notamArea.Notam : DummyNotam);
                case AirspaceType.DangerArea:
                    fillRule = AirspaceFillRule.NeverFill;
                    return new SkyDemonSolidBrush(ColorUtility.FromArgb(100, 210, 105, 30));
                case AirspaceType.Hazard:
                    fillRule = AirspaceFillRule.NeverFill;
                    return new SkyDemonHatchBrush(SkyDemonHatchStyle.LightDownwardDiagonal, ColorUtility.FromArgb((int)(128 * dim), 20, 124, 20), ColorUtility.Transparent);
                case AirspaceType.ProhibitedArea:
                    fillRule = AirspaceFillRule.NeverFill;
                    // A prohibited area that is not a bird zone returns no brush at all, so only
                    // its dashed outline is drawn.
                    return AirspaceEntity.IsBirdZone(airspace) ? new SkyDemonHatchBrush(SkyDemonHatchStyle.LightDownwardDiagonal, ColorUtility.FromArgb((int)(128 * dim), 20, 124, 20), ColorUtility.Transparent) : null;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Gets the array of terrain colours to use for the given scale.
        /// </summary>
        /// <param name="scale">The scale (1:N).</param>
        /// <returns>The array of terrain colours.</returns>
        public override KeyValuePair<int, Color>[] GetTerrainColors(double scale)
        {
            return terrainColors;
        }

        /// <summary>
        /// Gets the town waypoint pen.
        /// </summary>
        public override SkyDemonPen TownWaypointPen
        {
            get
            {
                return new SkyDemonPen(ColorUtility.FromArgb(186, 103, 31));
            }
        }

        /// <summary>
        /// Gets the town waypoint brush.
        /// </summary>
        public override SkyDemonBrush TownWaypointBrush
        {
            get
            {
                return new SkyDemonSolidBrush(ColorUtility.FromArgb(232, 130, 5));
            }
        }

        /// <summary>
        /// Create a road pen.
        /// </summary>
        /// <param name="road">The road to create the pen for.</param>
        /// <param name="projection">The projection in use.</param>
        /// <param name="medianPen">When the method returns, holds the pen for the median, or null.</param>
        /// <returns>A <see cref="SkyDemonPen"/> object that can be used to render the road, or null to skip.</returns>
        public override SkyDemonPen CreateRoadPen(Road road, MercatorProjection projection, out SkyDemonPen medianPen)
        {
            medianPen = null;
            if (road.Median)
            {
                medianPen = new SkyDemonPen(ColorUtility.FromArgb(247, 231, 45), 1);
                // Road widths follow the map scale but have a floor in pixels: 3 for divided roads
                // and 1.5 for others. A divided road also gets a thin yellow centre pen one pixel
                // wide.
                return new SkyDemonPen(ColorUtility.FromArgb(218, 86, 66), Math.Max(3, projection.EighthMile * 1.2f));
            }
            return new SkyDemonPen(ColorUtility.FromArgb(218, 86, 66), Math.Max(1.5f, projection.EighthMile * 0.7f));
        }

        /// <summary>
        /// Gets the colour of railways.
        /// </summary>
        public override Color RailwayColor
        {
            get { return ColorUtility.Black; }
        }

        /// <summary>
        /// Gets the colour of the sea.
        /// </summary>
        public override Color SeaColor
        {
            get { return ColorUtility.FromArgb(189, 224, 237); }
        }

        /// <summary>
        /// Gets the colour of rivers.
        /// </summary>
        public override Color RiverColor
        {
            get { return ColorUtility.FromArgb(189, 224, 237); }
        }

        /// <summary>
        /// Gets the colour of the outline of land.
        /// </summary>
        public override Color LandOutlineColor
        {
            get { return ColorUtility.FromArgb(159, 197, 95); }
        }

        /// <summary>
        /// Gets the colour to use for spot elevations.
        /// </summary>
        public override Color SpotElevationColor
        {
            get { return ColorUtility.FromArgb(86, 34, 0); }
        }

        /// <summary>
        /// Creates a label for the given entity.
        /// </summary>
        /// <param name="entity">The entity to create a label for.</param>
        /// <param name="options">The labelling options.</param>
        /// <param name="scale">The active scale.</param>
        /// <param name="printing">True if rendering to print, otherwise false.</param>
        /// <returns>A <see cref="SkyDemonLabel"/> that can be used to draw the entity, or null.</returns>
        public override SkyDemonLabel CreateEntityLabel(Entity entity, EntityLabellingOptions options, double scale, bool printing)
        {
            Aerodrome airfield = entity as Aerodrome;
            if (airfield != null)
            {
                return CreateAirfieldLabel(airfield, ColorUtility.Black, ColorUtility.White, options, scale, printing);
            }
            else if (entity is ReportingPoint)
            {
				return new SkyDemonLabel(entity.Name, ColorUtility.FromArgb(62, 74, 153), 10) { Italic = true };
            }
            else if (entity is RadioAid)
            {
				return new SkyDemonLabel(((RadioAid)entity).Identifier, ColorUtility.Black, 25, 0.85f);
            }
            else if (entity is Town)
            {
                // Major towns get full label priority and bold text; all other towns get a
                // priority of 0.85 and regular text.
                float priority = ((Town)entity).Importance == TownImportance.Major ? 1 : 0.85f;
                bool bold = ((Town)entity).Importance == TownImportance.Major;
				return new SkyDemonLabel(entity.Name, ColorUtility.FromArgb(61, 24, 0), 30, priority) { Bold = bold };
            }
            else if (entity is UserWaypoint)
            {
				return new SkyDemonLabel(entity.Name, UserWaypointLabelColor, 15, 0.85f) { ShadowColor = ColorUtility.White };
            }
            else if (entity is Obstruction)
            {
                Obstruction obstruction = (Obstruction)entity;
                bool show;
                // Power lines and wind turbines get a tighter scale limit (1:250,000 on screen,
                // 1:350,000 printed) than other obstructions (1:350,000 and 1:500,000). Either
                // way, no label is made below a height of 500.
                if (obstruction.Type == ObstructionType.AirTrafficLine || obstruction.Type == ObstructionType.WindTurbine)
                {
                    show = ((printing == false && scale <= 250000) || /* on screen */
                         (printing && scale <= 350000) /* printed */
                         ) && !(obstruction.Height < 500); // don't show labels for really low ones
                }
                else
                {
                    show = ((printing == false && scale <= 350000) || /* on screen */
                         (printing && scale <= 500000) /* printed */
                         ) && !(obstruction.Height < 500); // don't show labels for really low ones
                }
                if (show)
                {
                    string text = string.Empty;
                    // At 1:100,000 or larger the full formatted altitude fits; at smaller scales
                    // the short form below is used.
                    if (scale <= 100000)
                    {
                        text = FormattingOptions.Default.FormatVerticalDistance(obstruction.Altitude);
                    }
                    else
                    {
                        // Above 1:100,000 the altitude is shown in thousands rounded up to the
                        // next hundred, e.g. 1234 becomes 13 hundreds and prints as "1.3"; it is
                        // formatted in the current culture, so the decimal separator follows the
                        // device locale.
                        text = ((int)Math.Ceiling(obstruction.Altitude / 100d) / 10d).ToString("f1", CultureInfo.CurrentCulture);
                    }
					return new SkyDemonLabel(text, ObstructionColor, 35, 0.85f);
                }
                else
                    return null;
            }
            else if (entity is SpotElevation)
            {
                SpotElevation spotElevation = (SpotElevation)entity;
                return new SkyDemonLabel(FormattingOptions.Default.FormatVerticalDistance(spotElevation.Elevation, false), ColorUtility.FromArgb(86, 34, 0), 40, 0.85f);
            }
            return null;
        }

        public override SkyDemonWaypointSymbol CreateWaypointSymbol(Waypoint waypoint, float outlineThickness)
        {
			Aerodrome aerodrome = waypoint as Aerodrome;
			if (aerodrome != null)
			{
                SkyDemonPen pen = new SkyDemonPen(ColorUtility.Black, outlineThickness);
                SkyDemonBrush brush = null;
                // Aerodromes not available for VFR are drawn as an outline only; every other
                // aerodrome gets a white fill.
                if (aerodrome.TrafficType != AirfieldPrimaryTrafficType.NotAvailableForVFR)
                {
                    brush = new SkyDemonSolidBrush(ColorUtility.White);
                }
                return new SkyDemonWaypointSymbol(pen, brush);
			}

			VisualReportingPoint vrp = waypoint as VisualReportingPoint;
			if (vrp != null)
			{
				// Only obligatory visual reporting points get the white-filled symbol here; other
				// visual reporting points use the base chart's symbol.
				if (vrp.Type == NewWaypointType.ObligatoryVisual)
				{
                    return new SkyDemonWaypointSymbol(new SkyDemonPen(ColorUtility.Black, outlineThickness), new SkyDemonSolidBrush(ColorUtility.White));
				}
				else
					return base.CreateWaypointSymbol(waypoint, outlineThickness);
			}

			if (waypoint is InstrumentReportingPoint)
			{
                return new SkyDemonWaypointSymbol(new SkyDemonPen(ColorUtility.Black, outlineThickness));
			}
            
			if (waypoint is RadioAid)
			{
                return new SkyDemonWaypointSymbol(new SkyDemonPen(ColorUtility.Black, outlineThickness));
			}

			// Any waypoint kind not handled above, such as towns or user waypoints, throws, so
			// callers must only pass these kinds.
			throw new NotSupportedException();
        }
		#endregion
	}

	/// <summary>
	/// The curve data is held as a centre, a radius and a start and sweep angle, with Length stored
	/// next to them.
	/// </summary>
	internal struct PolygonCurve
	{
		public PointF Centre;
		public float Radius;
		public float StartAngle;
		public float SweepAngle;
		public float Length;
	}

	/// <summary>
	/// Point1 and Point2 are integer pixel points, and Distance is an integer value stored with the
	/// edge.
	/// </summary>
	internal struct PolygonEdge
	{
		public Point Point1;
		public Point Point2;
		public int Distance;
	}
}
