/*
 * Prints a one-page chart centred on a given position at a given scale. The constructor only
 * stores its inputs. DrawPage draws the title block first, builds a Mercator projection from the
 * bounds left afterwards, and hands everything to ChartPrinting with grid, north arrow and scale
 * bar turned off.
 */
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Analysis;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Mapping
{
	class PointChartPrinter : SkyDemonPrintDocument
	{
		EarthPosition centrePosition;
		double scale;
		DataManager dataManager;
		Options options;
		FlightLogsOverlay flightLogsOverlay;
		RouteInteractionOverlay routeInteractionOverlay;
		TerrainTileDiskCache terrainTileDiskCache;

		public PointChartPrinter(DeviceLogin license, EarthPosition centrePosition, double scale, 
			DataManager dataManager, Options options,
			FlightLogsOverlay flightLogsOverlay, RouteInteractionOverlay routeInteractionOverlay,
			TerrainTileDiskCache terrainTileDiskCache)
			: base(license, options.BriefingPackOptions)
		{
			this.centrePosition = centrePosition;
			this.scale = scale;
			this.dataManager = dataManager;
			this.options = options;
			this.flightLogsOverlay = flightLogsOverlay;
			this.routeInteractionOverlay = routeInteractionOverlay;
			this.terrainTileDiskCache = terrainTileDiskCache;
		}

		public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
		{
			// The chart is always a single page, whatever size is available.
			return 1;
		}

		protected override void DrawPage(DrawingContext context, int pageNumber, Rectangle bounds)
		{
			// Title
			string title = "SkyDemon Chart";
			string cartography = options.MappingOptions.CurrentMappingOptions.FriendlyDeclutteringDescription;
			// Bounds is passed by ref, so the projection below is sized from the bounds DrawTitle
			// leaves behind.
			Printing.DrawTitle(context, dataManager, ref bounds, title, string.Empty, SaveInk, centrePosition, cartography);
			
			// Create intended projection
			MercatorProjection projection = new MercatorProjection(Printing.Dpi);
			projection.Scale = scale;
			// Client bounds start at 0,0 with only the page area's size; the page offset reaches
			// PrintMapInContext separately through bounds.
			projection.ClientBounds = new Rectangle(0, 0, bounds.Width, bounds.Height);
			projection.CentrePoint = centrePosition;

			// Print map
			ChartPrinting.PrintMapInContext(
				context, bounds, projection,
				null, null, null,
				flightLogsOverlay ?? (MapOverlay)routeInteractionOverlay,
				dataManager, options.MappingOptions, options.NotamMappingOptions,
				showGrid: false, showNorth: false, showScale: false,
				useWhiteInsteadOfSeaColor: SaveInk, useWhiteInsteadOfLandColor: SaveInk,
				airfieldDetailRenderingOptions: null,
				terrainTileDiskCache: terrainTileDiskCache);
		}
	}
}
