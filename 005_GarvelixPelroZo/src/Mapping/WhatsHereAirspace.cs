using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The column of controlled airspace above a point, drawn beside the What's Here list: each
	/// layer from its floor to its ceiling, in the colour of its class and marked with its class,
	/// from the ground at the bottom, with the aircraft's altitude as a line across. The column
	/// shows 10,000 ft for every 100 mm of height.
	/// </summary>
	internal class WhatsHereAirspace : BasicView
	{
		/// <summary>
		/// The width of the column in pixels.
		/// </summary>
		public static readonly int WhatsHereAirspaceSize = (int)ScaledRendering.MM(12);

		float altitude;
		List<WhatsHereControlledAirspaceLayer> layers;

		public WhatsHereAirspace(DataManager dataManager, EarthPosition position, float altitude, MappingOptions mappingOptions)
		{
			this.altitude = altitude;
			this.layers = new List<WhatsHereControlledAirspaceLayer>();

			float terrainElevation = dataManager.TerrainElevation.GetMaximumElevationFeet(position);
			foreach (AirspaceEntity airspace in dataManager.AirspaceManager)
			{
				if (airspace.Classification == AirspaceClassification.Unknown || airspace.Classification == AirspaceClassification.G)
					continue;
				if (mappingOptions.ShouldCullAirspace(airspace) || !airspace.Geometry.ContainsPosition(position))
					continue;

				layers.Add(new WhatsHereControlledAirspaceLayer
				{
					Class = airspace.Classification,
					BottomAltitude = (int)airspace.VerticalGeometry.GetBottomAltitude(terrainElevation),
					TopAltitude = (int)airspace.VerticalGeometry.GetTopAltitude(terrainElevation),
					OriginalBottomLevel = airspace.VerticalGeometry.Bottom,
					OriginalTopLevel = airspace.VerticalGeometry.Top,
				});
			}

			layers.Sort((a, b) => a.BottomAltitude.CompareTo(b.BottomAltitude));
		}

		static float FeetPerPixel
		{
			get { return 10000f / ScaledRendering.MM(100); }
		}

		/// <summary>
		/// True when a column of the given height in pixels would show some of the airspace.
		/// </summary>
		public bool HasAirspaceOnscreen(int heightPixels)
		{
			foreach (WhatsHereControlledAirspaceLayer layer in layers)
			{
				if (layer.BottomAltitude < heightPixels * FeetPerPixel)
					return true;
			}
			return false;
		}

		public override SizeF Measure(float availableWidth, float availableHeight)
		{
			return new SizeF(Math.Min(WhatsHereAirspaceSize, availableWidth), availableHeight);
		}

		protected override void Draw(DrawingContext context)
		{
			Rectangle bounds = Bounds;
			using (Font font = FontSizing.CreateReadingFont(SdFontSize.Small))
			{
				foreach (WhatsHereControlledAirspaceLayer layer in layers)
				{
					float top = bounds.Bottom - layer.TopAltitude / FeetPerPixel;
					float bottom = bounds.Bottom - layer.BottomAltitude / FeetPerPixel;
					if (bottom < bounds.Top)
						continue;
					top = Math.Max(top, bounds.Top);

					RectangleF band = new RectangleF(bounds.X, top, bounds.Width, bottom - top);
					Color color = GetClassColor(layer.Class);
					context.DrawRectangle(Rectangle.Round(band), new PelroZoSolidBrush(ColorUtility.FromArgb(60, color)), new PelroZoPen(color, 1));
					context.DrawText(layer.Class.ToString(), font, Rectangle.Round(band), TextHAlign.Center, TextVAlign.Middle, false, color);
				}

				if (!float.IsNaN(altitude))
				{
					float y = bounds.Bottom - altitude / FeetPerPixel;
					context.DrawLine(new PelroZoPen(ColorUtility.Black, ScaledRendering.MM(0.5f)), new PointF(bounds.X, y), new PointF(bounds.Right, y));
				}
			}
		}

		/// <summary>
		/// The outline colours the chart gives the classes: A and B purple, E green, F olive, the
		/// others dark blue.
		/// </summary>
		static Color GetClassColor(AirspaceClassification classification)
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
				default:
					return ColorUtility.FromArgb(0, 0, 139);
			}
		}
	}
}
