/*
 * Draws an airfield's ground map as a top-level flow element and hands the remaining space back to
 * the flow. DrawPage widens the airfield's ground clipping region to at least 150 m in each
 * direction. It measures the region's aspect ratio under a Mercator projection at scale 10000 or
 * 25000, then builds candidate layouts: the map beside the text, a strip across the top, or the
 * whole area. FindBestMapConfiguration picks one by the scale each layout's fitted projection
 * reaches, and PrintedMapConfiguration supplies the projection and drawing state for the chosen
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	class FlowAirfieldMap : FlowParentElement
	{
		Aerodrome airfield;
		DataManager dataManager;
		Options options;
		bool saveInk;
		TerrainTileDiskCache terrainTileDiskCache;

		public FlowAirfieldMap(Aerodrome airfield, DataManager dataManager, Options options, bool saveInk, TerrainTileDiskCache terrainTileDiskCache)
		{
			this.airfield = airfield;
			this.dataManager = dataManager;
			this.options = options;
			this.saveInk = saveInk;
			this.terrainTileDiskCache = terrainTileDiskCache;
		}

		static void InflateClippingRegionWest(ref SphereRegion region, double distanceNm)
		{
			// Moves due west from the western edge at the region's central latitude and adds that
			// point, so the region grows on one side only; the other three helpers do the same
			// along their own bearing.
			EarthPosition centre = new EarthPosition(region.LongitudeStart, region.Centre.LatitudeInDegrees);
			EarthPosition west = GreatCircle.CalculatePosition(centre, 270, distanceNm);
			region.AddRangePoint(west);
		}
		
		static void InflateClippingRegionEast(ref SphereRegion region, double distanceNm)
		{
			EarthPosition centre = new EarthPosition(region.LongitudeStart + region.LongitudeSpan, region.Centre.LatitudeInDegrees);
			EarthPosition east = GreatCircle.CalculatePosition(centre, 90, distanceNm);
			region.AddRangePoint(east);
		}

		static void InflateClippingRegionNorth(ref SphereRegion region, double distanceNm)
		{
			EarthPosition centre = new EarthPosition(region.Centre.LongitudeInDegrees, region.FurthestNorth);
			EarthPosition north = GreatCircle.CalculatePosition(centre, 0, distanceNm);
			region.AddRangePoint(north);
		}

		static void InflateClippingRegionSouth(ref SphereRegion region, double distanceNm)
		{
			EarthPosition centre = new EarthPosition(region.Centre.LongitudeInDegrees, region.FurthestSouth);
			EarthPosition south = GreatCircle.CalculatePosition(centre, 180, distanceNm);
			region.AddRangePoint(south);
		}

		public static readonly int PADDINGPIXELS = (int)ScaledRendering.MM(5);
		// Not used: the map is only placed at the top level of a flow, never inside a ColumnFlow,
		// and its size depends on the page space left, which only DrawPage knows.
		public override Size[] Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			throw new NotSupportedException();
		}

		public override DrawResult DrawPage(DrawingContext context, Font baseFont, ref Rectangle bounds, Rectangle originalBounds, bool skipDrawing)
		{
			SphereRegion region = airfield.GroundClippingRegion;

			// Ensure enough width and height
			double oldWidth = region.GetApproximateWidth() * 1852.0;
			if (oldWidth < 150)
			{
				InflateClippingRegionEast(ref region, ((150 - oldWidth) / 2) / 1852.0);
				InflateClippingRegionWest(ref region, ((150 - oldWidth) / 2) / 1852.0);
			}
			double oldHeight = region.GetApproximateHeight() * 1852.0;
			if (oldHeight < 150)
			{
				InflateClippingRegionNorth(ref region, ((150 - oldHeight) / 2) / 1852.0);
				InflateClippingRegionSouth(ref region, ((150 - oldHeight) / 2) / 1852.0);
			}

			// Airfields with mapped ground features are measured at 10000, others at 25000; the
			// same value is the target when choosing a layout.
			int suitableMapScale = airfield.HasMappedGroundFeatures() ? 10000 : 25000;
			MercatorProjection unscaledProjection = new MercatorProjection(ScaledRendering.DotsPerInch)
			{ 
				ClientBounds = new RectangleF(0, 0, 800, 600), 
				Scale = suitableMapScale 
			};
			// Projected pixel width of the top edge, and below it the height of the west edge,
			// each with 5 mm of padding added on both sides.
			float unscaledWidth = unscaledProjection.WorldToLocalCore(new EarthPosition(region.LongitudeStart + region.LongitudeSpan, region.FurthestNorth)).X - unscaledProjection.WorldToLocalCore(new EarthPosition(region.LongitudeStart, region.FurthestNorth)).X;
			unscaledWidth += PADDINGPIXELS * 2;
			float unscaledHeight = unscaledProjection.WorldToLocalCore(new EarthPosition(region.LongitudeStart, region.FurthestSouth)).Y - unscaledProjection.WorldToLocalCore(new EarthPosition(region.LongitudeStart, region.FurthestNorth)).Y;
			unscaledHeight += PADDINGPIXELS * 2;
			float unscaledAspectRatio = unscaledWidth / unscaledHeight;
		
			// Ugly work-around for airfield maps
			if (Double.IsNaN(unscaledAspectRatio))
				unscaledAspectRatio = 1;
			if (unscaledAspectRatio < 0.1)
				unscaledAspectRatio = 0.1f;
			// Wide maps are stretched to the page width while keeping their ratio: 300×150 pixels
			// in 900-pixel bounds becomes 900×450.
			if (unscaledAspectRatio > 1.5 && unscaledWidth < bounds.Width)
			{
				unscaledWidth = bounds.Width;
				unscaledHeight = unscaledWidth / unscaledAspectRatio;
			}
			
			// This holds the larger of the two dimensions. It never goes below
			// 30 mm.
			int maxLargestDimension = (int)Math.Max(Math.Ceiling(unscaledWidth), Math.Ceiling(unscaledHeight));
			maxLargestDimension = Math.Max(maxLargestDimension, (int)ScaledRendering.MM(30));

			List<PrintedMapConfiguration> mapConfigs = new List<PrintedMapConfiguration>();

			// Side-by-side layouts are tried only when the page is at least 100 mm wider than
			// tall, and each is kept only if 100 mm stays free beside the map; one uses the aspect
			// ratio, the other its inverse.
			if (bounds.Width - bounds.Height >= ScaledRendering.MM(100))
			{
				int rotatedWidth = (int)(bounds.Height * unscaledAspectRatio);
				if (bounds.Width - rotatedWidth >= ScaledRendering.MM(100))
					mapConfigs.Add(new PrintedMapConfiguration(new Rectangle(bounds.X, bounds.Y, rotatedWidth, bounds.Height), region, 0, true, suitableMapScale));
				rotatedWidth = (int)(bounds.Height / unscaledAspectRatio);
				if (bounds.Width - rotatedWidth >= ScaledRendering.MM(100))
					mapConfigs.Add(new PrintedMapConfiguration(new Rectangle(bounds.X, bounds.Y, rotatedWidth, bounds.Height), region, 0, true, suitableMapScale));
			}

			// headerWidth holds a strip height, capped at maxLargestDimension; when 50 mm or less
			// would remain below it, the strip takes the whole height.
			int headerWidth = Math.Min((int)(bounds.Width * unscaledAspectRatio), maxLargestDimension);
			// See if we need to make a bit extra top space than naturally
			if (bounds.Height - headerWidth <= ScaledRendering.MM(50))
				headerWidth = bounds.Height;
			mapConfigs.Add(new PrintedMapConfiguration(new Rectangle(bounds.X, bounds.Y, bounds.Width, headerWidth), region, 0, false, suitableMapScale));
			int headerHeight = Math.Min((int)(bounds.Width / unscaledAspectRatio), maxLargestDimension);
			// See if we need to make a bit extra top space than naturally
			if (bounds.Height - headerHeight <= ScaledRendering.MM(50))
				headerHeight = bounds.Height;

			// Equal heights would only add a duplicate candidate, as would the full area when
			// either strip already fills it.
			if (headerHeight != headerWidth)
				mapConfigs.Add(new PrintedMapConfiguration(new Rectangle(bounds.X, bounds.Y, bounds.Width, headerHeight), region, 0, false, suitableMapScale));
			int fullHeight = bounds.Height;
			if (fullHeight != headerWidth && fullHeight != headerHeight)
				mapConfigs.Add(new PrintedMapConfiguration(bounds, region, 0, false, suitableMapScale));

			PrintedMapConfiguration best = FindBestMapConfiguration(mapConfigs, suitableMapScale);
			// bounds is passed by ref, so shrinking it here hands the flow the space beside or
			// below the map; both branches also take an item spacing off the height.
			if (best.AlignedLeft)
			{
				bounds.X += best.Bounds.Width + Printing.ItemSpacingPixels;
				bounds.Width -= best.Bounds.Width + Printing.ItemSpacingPixels;
				bounds.Height -= Printing.ItemSpacingPixels;
			}
			else
			{
				bounds.Y += best.Bounds.Height + (int)ScaledRendering.MM(1);
				bounds.Height -= best.Bounds.Height + (int)ScaledRendering.MM(1);
				bounds.Height -= Printing.ItemSpacingPixels;
			}

			// Space is consumed even when drawing is skipped, so skipped and real passes lay out
			// the same; Complete is returned either way.
			if (!skipDrawing)
				DrawMap(context, best, baseFont);

			return DrawResult.Complete;
		}
		
		private PrintedMapConfiguration FindBestMapConfiguration(List<PrintedMapConfiguration> mapConfigs, int targetScale)
		{
			// sort by scale, biggest first
			mapConfigs.Sort(CompareProjections);
			
			// select the map configuration with the biggest but sufficient scale that fits on the page.
			PrintedMapConfiguration bestConfig = null;
			// The last candidate whose Scale value does not exceed the target wins, so among equal
			// scales the smaller area is chosen; if every candidate exceeds the target, the first,
			// with the lowest value, is used.
			foreach(PrintedMapConfiguration mapConfig in mapConfigs)
			{
				if (mapConfig.Projection.Scale <= targetScale)
					bestConfig = mapConfig;
			}
			
			// fall back on smallest configuration - but bigger than requested scale
			if (bestConfig == null)
				bestConfig = mapConfigs[0];
			
			return bestConfig;
		}
		
		private static int CompareProjections(PrintedMapConfiguration p1, PrintedMapConfiguration p2)
		{
			// biggest scale first
			int scaleCompare = p1.Projection.Scale.CompareTo(p2.Projection.Scale);
			if (scaleCompare != 0)
				return scaleCompare;
			
			// biggest area first
			int area1 = p1.Bounds.Width * p1.Bounds.Height;
			int area2 = p2.Bounds.Width * p2.Bounds.Height;
			return area2.CompareTo(area1);
		}
		
		void DrawMap(DrawingContext context, PrintedMapConfiguration config, Font baseFont)
		{
			Rectangle bounds;
			MercatorProjection projection = config.ApplyConfigurationStart(context, out bounds);
			// NOTAMs and traffic guidance are turned off for the printed airfield map.
			MappingOptions mappingOptions = new MappingOptions();
			mappingOptions.Vfr.ShowNotam = false;
			AirfieldDetailRenderingOptions airfieldDetailRenderingOptions = new AirfieldDetailRenderingOptions();
			airfieldDetailRenderingOptions.ShowTrafficGuidance = false;

			ChartPrinting.PrintMapInContext(context, bounds, projection, baseFont, null, null, null, dataManager, mappingOptions, options.NotamMappingOptions, false, true, true, true, true, airfieldDetailRenderingOptions, terrainTileDiskCache, null);

			// Restores the context saved in ApplyConfigurationStart; the two calls must always be
			// paired.
			config.ApplyConfigurationFinish(context);
		}
	}

	class PrintedMapConfiguration
	{
		Rectangle bounds;
		SphereRegion region;
		MercatorProjection projection;
		double borderMiles;
		bool alignedLeft;
		
		public PrintedMapConfiguration(Rectangle bounds, SphereRegion region, double borderMiles, bool alignedLeft, int targetScale)
		{
			this.bounds = bounds;
			this.region = region;
			this.borderMiles = borderMiles;
			this.alignedLeft = alignedLeft;
			
			// The projection is fitted to the padded size, and its Scale is what the candidates
			// are ranked by.
			MercatorProjection projection = MercatorProjection.CreateProjectionFor(region, borderMiles, GetMapClientBoundsFromBounds(bounds), ScaledRendering.DotsPerInch);
			
			this.projection = projection;
		}

		SizeF GetMapClientBoundsFromBounds(Rectangle bounds)
		{
			// Takes 5 mm of padding off each side, falling back to the full dimension when less
			// than one pixel would remain.
			int width = bounds.Width - FlowAirfieldMap.PADDINGPIXELS * 2;
			if (width < 1)
				width = bounds.Width;
			int height = bounds.Height - FlowAirfieldMap.PADDINGPIXELS * 2;
			if (height < 1)
				height =bounds.Height;
			return new SizeF(width, height);
		}

		public MercatorProjection ApplyConfigurationStart(DrawingContext context, out Rectangle bounds)
		{
			context.Save();
			bounds = Bounds;
			if (Rotated)
			{
				context.Translate(Bounds.X, Bounds.Bottom);
				context.Rotate(-90);
				bounds = new Rectangle(0, 0, bounds.Height, bounds.Width);
			}
			
			MercatorProjection projection = MercatorProjection.CreateProjectionFor(Region, this.borderMiles, GetMapClientBoundsFromBounds(bounds), ScaledRendering.DotsPerInch);
			// Fitted to the padded size, then given the whole rectangle, placed at the origin, as
			// its client area.
			projection.ClientBounds = new RectangleF(0, 0, bounds.Width, bounds.Height);

			return projection;
		}
		
		public void ApplyConfigurationFinish(DrawingContext context)
		{
			context.Restore();
		}

		public Rectangle Bounds
		{
			get { return bounds; }
		}

		public SphereRegion Region
		{
			get { return region; }
		}

		public MercatorProjection Projection
		{
			get { return projection; }
		}
		
		public bool Rotated
		{
			get { return false; }
		}
		
		public bool AlignedLeft
		{
			get { return alignedLeft; }
		}
	}
}
