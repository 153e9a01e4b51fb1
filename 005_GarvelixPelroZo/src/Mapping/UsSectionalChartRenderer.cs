/*
 * Supplies the drawing style for a sectional-chart look by overriding base renderer hooks that
 * return pens, brushes and colours for ground cover, airspaces, terrain bands, roads, towns and
 * map features. Ground cover types it does not handle fall back to the base renderer. Airspace
 * outline and fill are chosen mainly by AirspaceType, with sub-type and classification selecting
 * colour and dash style. For some types an inactive airspace scales the alpha argument by 0.3.
 * Static readonly colours, pens, brushes and the terrain table are shared across all calls, while
 * most airspace pens and brushes are built fresh on each call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Drawing.Primitives;
using Garvelix.PelroZo.Drawing.Sinks;


namespace Garvelix.PelroZo.Mapping
{
	internal class UsSectionalChartRenderer : PelroZo1ChartRenderer
	{
		public UsSectionalChartRenderer()
		{
		}

		public override string ShortName
		{
			get { return "ussect"; }
		}
		public override string FriendlyName
		{
			get { return "US Sectional"; }
		}

		/// <summary>
		/// Sand gets a new brush on each call. Urban returns the shared static brush and pen, which
		/// are also returned for town waypoints, so changing them would affect both. Every other
		/// type defers to the base renderer, which assigns borderPen itself.
		/// </summary>
		public override PelroZoBrush CreateGroundCoverBrush(MercatorProjection projection, GroundCoverType type, out PelroZoPen borderPen)
		{
			borderPen = null;

			switch (type)
			{
				case GroundCoverType.Sand:
					return new PelroZoSolidBrush(ColorUtility.FromArgb(143, 171, 193));

				case GroundCoverType.Urban:
					borderPen = urbanAreaPen;
					return urbanAreaBrush;

				default: return base.CreateGroundCoverBrush(projection, type, out borderPen);
			}
		}

		private static readonly Color firColor = ColorUtility.Blue;

		/// <summary>
		/// Widths are multiples of eighthMile, so outlines scale with the projection. For
		/// ClassA/C/D an active airspace passes 200 to FromArgb, while an inactive one passes
		/// (int)(200 × 0.3) = 60. FIR ignores Active, and types without a case return null.
		/// </summary>
		public override PelroZoPen CreateAirspaceOutlinePen(AirspaceEntity airspace, float eighthMile)
		{
			float alpha = airspace.Active == AirspaceActive.Inactive ? 0.3f : 1;

			switch (airspace.Type)
			{
				case AirspaceType.Fir: return new PelroZoPen(firColor, eighthMile * 4);

				case AirspaceType.ClassA:
				case AirspaceType.ClassC:
				case AirspaceType.ClassD:
					// An exact, case-sensitive sub-type match switches these classes to a
					// different base colour.
					if (airspace.SubType == "Military Operations Area" || airspace.SubType == "Alert Area")
					{
						return new PelroZoPen(ColorUtility.FromArgb((int)(200 * alpha), ColorUtility.FromArgb(86, 30, 67)), eighthMile);
					}
					else
					{
						return new PelroZoPen(ColorUtility.FromArgb((int)(200 * alpha), ColorUtility.FromArgb(38, 67, 99)), eighthMile);
					}

				case AirspaceType.Controlled: {
					// Class A is solid and every other classification is dotted; class G throws
					// from GetControlledAirspaceBorderColor.
					PelroZoPen pen = new PelroZoPen(GetControlledAirspaceBorderColor(airspace.Classification), eighthMile * 1.33f);
					if (airspace.Classification != AirspaceClassification.A)
					{
						pen.DashStyle = PelroZoDashStyle.Dot;
					}
					return pen;
				}

				case AirspaceType.TemporaryReservation:
					return new PelroZoPen(ColorUtility.FromArgb((int)(255 * alpha), ColorUtility.FromArgb(0, 0, 138)), eighthMile) {DashStyle = PelroZoDashStyle.Dot};

				case AirspaceType.Restricted:
					return new PelroZoPen(ColorUtility.FromArgb((int)(255 * alpha), ColorUtility.FromArgb(0, 0, 138)), eighthMile) { DashStyle = PelroZoDashStyle.Dot };

				case AirspaceType.Military: {
					// Military starts at 2 × eighthMile; classes D and E become dashed and drop
					// back to 1.33 × eighthMile.
					PelroZoPen pen = new PelroZoPen(GetControlledAirspaceBorderColor(airspace.Classification), eighthMile * 2);
					if (airspace.Classification == AirspaceClassification.D || airspace.Classification == AirspaceClassification.E)
					{
						pen.DashStyle = PelroZoDashStyle.Dash;
						pen.Thickness = eighthMile * 1.33f;
					}

					return pen;
				}
				
				case AirspaceType.ParachuteDropping:
				case AirspaceType.Nas:
					return new PelroZoPen(ColorUtility.Gray, eighthMile);

				case AirspaceType.Notam: {
					Notam notam = airspace as Notam;
					// An airspace typed as Notam that is not a Notam object gets a fixed width of
					// 1 that does not scale with eighthMile.
					return notam != null ? CreateNotamPen(notam, eighthMile) : new PelroZoPen(ColorUtility.FromArgb(100, 140, 0, 139), 1);
				}

				case AirspaceType.Farfus:
					return new PelroZoPen(ColorUtility.FromArgb(150, ColorUtility.FromArgb(0, 0, 138)), eighthMile) { DashStyle = PelroZoDashStyle.DashDot };

				default: return null;
			}
		}

		/// <summary>
		/// Class A is built from three components; B through E carry fixed alpha values of 150 or
		/// 200. F and any unlisted class use the default, while G throws NotSupportedException to
		/// its caller.
		/// </summary>
		private Color GetControlledAirspaceBorderColor(AirspaceClassification classification)
		{
			switch (classification)
			{
				case AirspaceClassification.A: return ColorUtility.FromArgb(139, 0, 0);
				case AirspaceClassification.B: return ColorUtility.FromArgb(150, ColorUtility.FromArgb(0, 101, 130));
				case AirspaceClassification.C: return ColorUtility.FromArgb(150, ColorUtility.FromArgb(93, 41, 89));
				case AirspaceClassification.D: return ColorUtility.FromArgb(200, ColorUtility.FromArgb(40, 59, 74));
				case AirspaceClassification.E: return ColorUtility.FromArgb(200, ColorUtility.FromArgb(73, 46, 77));
				case AirspaceClassification.G: throw new NotSupportedException();
				default: return ColorUtility.FromArgb(150, ColorUtility.FromArgb(0, 0, 138));


			}
		}

		/// <summary>
		/// No branch changes fillRule, so every result is reported with NeverFill. A null return
		/// means no fill brush. Hatch alpha is 175 when active and (int)(175 × 0.3) = 52 when
		/// inactive.
		/// </summary>
		public override PelroZoBrush CreateAirspaceFillBrush(AirspaceEntity airspace, out AirspaceFillRule fillRule)
		{
			fillRule = AirspaceFillRule.NeverFill;
			float alpha = airspace.Active == AirspaceActive.Inactive ? 0.3f : 1;
				
			switch (airspace.Type)
			{
				case AirspaceType.Fir: return null;

				case AirspaceType.ClassA:
				case AirspaceType.ClassC:
				case AirspaceType.ClassD:
					if (airspace.SubType == "Military Operations Area" || airspace.SubType == "Alert Area")
					{
						return new PelroZoHatchBrush(PelroZoHatchStyle.LightUpwardDiagonal, ColorUtility.FromArgb((int)(175 * alpha), ColorUtility.FromArgb(86, 30, 67)), Color.Transparent);
					}
					else
					{
						return new PelroZoHatchBrush(PelroZoHatchStyle.LightUpwardDiagonal, ColorUtility.FromArgb((int)(175 * alpha), ColorUtility.FromArgb(38, 67, 99)), Color.Transparent);
					}

				case AirspaceType.Controlled:
					return new PelroZoSolidBrush(GetControlledAirspaceFillColor(airspace.Classification));

				case AirspaceType.TemporaryReservation:
				case AirspaceType.Restricted:
					return null;

				case AirspaceType.Military:
					return null;

				case AirspaceType.ParachuteDropping:
				case AirspaceType.Nas:
					return new PelroZoSolidBrush(ColorUtility.FromArgb(40, ColorUtility.Gray));

				case AirspaceType.Notam:	return CreateNotamBrush(airspace as Notam);

				case AirspaceType.Farfus: return null;

				default: return null;
			}
		}

		/// <summary>
		/// Classes A, B and C get translucent fills with alpha 30; D, E and F are transparent; G
		/// throws; anything else gets the default.
		/// </summary>
		private static Color GetControlledAirspaceFillColor(AirspaceClassification classification)
		{
			switch (classification)
			{
				case AirspaceClassification.A: return ColorUtility.FromArgb(30, ColorUtility.Red);
				case AirspaceClassification.B:
				case AirspaceClassification.C: return ColorUtility.FromArgb(30, ColorUtility.FromArgb(126, 83, 147));
				case AirspaceClassification.D:
				case AirspaceClassification.E:
				case AirspaceClassification.F: return Color.Transparent;
				case AirspaceClassification.G: throw new NotSupportedException();
				default: return ColorUtility.FromArgb(30, ColorUtility.Blue);
			}
		}

		private static readonly Color seaColor = ColorUtility.FromArgb(187, 216, 220);

		private static readonly Color landOutlineColor = ColorUtility.FromArgb(81, 114, 131);
		private static readonly Color riverColor = ColorUtility.FromArgb(0, 152, 228);

		private static readonly Color radioAidColor = ColorUtility.FromArgb(0, 0, 255);

		private static readonly Color obstructionColor = ColorUtility.FromArgb(57, 44, 119);

		private static readonly Color obstructionMultipleColor = ColorUtility.FromArgb(128, 128, 128);

		/// <summary>
		/// Keys ascend from 1000 to 20000. GetTerrainColors returns this same array for every
		/// scale, so all callers share one instance.
		/// </summary>
		private static readonly KeyValuePair<int, Color>[] terrainColors = new KeyValuePair<int, Color>[]
			{
				new KeyValuePair<int, Color>(1000, ColorUtility.FromArgb(195, 215, 167)),
				new KeyValuePair<int, Color>(2000, ColorUtility.FromArgb(180, 200, 147)),
				new KeyValuePair<int, Color>(3000, ColorUtility.FromArgb(252, 231, 164)),
				new KeyValuePair<int, Color>(5000, ColorUtility.FromArgb(247, 191, 104)),
				new KeyValuePair<int, Color>(7000, ColorUtility.FromArgb(210, 127, 55)),
				new KeyValuePair<int, Color>(9000, ColorUtility.FromArgb(192, 88, 49)),
				new KeyValuePair<int, Color>(12000, ColorUtility.FromArgb(167, 67, 43)),
				new KeyValuePair<int, Color>(20000, ColorUtility.FromArgb(250, 250, 250))
			};

		public override KeyValuePair<int, Color>[] GetTerrainColors(double scale)
		{
			return terrainColors;
		}

		/// <summary>
		/// Shared by urban ground cover and the town waypoint properties.
		/// </summary>
		private static readonly PelroZoBrush urbanAreaBrush = new PelroZoSolidBrush(ColorUtility.FromArgb(255, 241, 0));
		private static readonly PelroZoPen urbanAreaPen = new PelroZoPen(ColorUtility.FromArgb(68, 60, 23));

		public override PelroZoBrush TownWaypointBrush
		{
			get { return urbanAreaBrush; }
		}

		public override PelroZoPen TownWaypointPen
		{
			get { return urbanAreaPen; }
		}

		private static readonly Color roadColor = ColorUtility.Gray;
		private static readonly Color roadMedianColor = ColorUtility.White;

		/// <summary>
		/// A road with a median gets a median pen of width 1 and a road width of max(3, 1.2 ×
		/// eighthMile); with eighthMile 2 that is 3, and with 5 it is 6. Other roads use max(1.5,
		/// 0.7 × eighthMile), giving 3.5 at 5, and leave medianPen null.
		/// </summary>
		public override PelroZoPen CreateRoadPen(Road road, MercatorProjection projection, float entityScale, out PelroZoPen medianPen)
		{
			medianPen = null;
			
			if (road.Median)
			{
				if (road.Median)
				{
					medianPen = new PelroZoPen(roadMedianColor, 1);
				}

				return new PelroZoPen(roadColor, Math.Max(3, projection.EighthMile*1.2f));
			}
			else
			{
				return new PelroZoPen(roadColor, Math.Max(1.5f, projection.EighthMile*0.7f));
			}
		}

		private static readonly Color railwayColor = ColorUtility.Black;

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
