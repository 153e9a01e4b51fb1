using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Map overlay that shows the rainfall radar tiles which the RainfallDownloader has brought
	/// into the rainfall cache, for the inspection time, with the area outside the radar's
	/// coverage shaded.
	/// </summary>
	internal class RainfallOverlay : MapOverlay
	{
		private RainfallDataManager rainfallManager;
		private WeatherTimeService timeService;
		private WeatherWarningOptions weatherOptions;

		/// <summary>
		/// Bitmaps of the tiles drawn last, keyed by tile; tiles not drawn again are released
		/// after each draw.
		/// </summary>
		private Dictionary<RadarTile, Bitmap> loadedBitmaps;

		public RainfallOverlay(RainfallDataManager rainfallManager, WeatherTimeService timeService, WeatherWarningOptions weatherOptions)
		{
			this.rainfallManager = rainfallManager;
			this.timeService = timeService;
			this.weatherOptions = weatherOptions;

			this.Layer = 14;
			this.loadedBitmaps = new Dictionary<RadarTile, Bitmap>();

			timeService.TimeUpdated += OnDependentItemChanged;
			rainfallManager.TileAvailabilityChanged += OnDependentItemChanged;
			weatherOptions.OptionsChanged += OnDependentItemChanged;
		}

		public override void Dispose()
		{
			timeService.TimeUpdated -= OnDependentItemChanged;
			rainfallManager.TileAvailabilityChanged -= OnDependentItemChanged;
			weatherOptions.OptionsChanged -= OnDependentItemChanged;

			ReleaseBitmapsNotIn(new HashSet<RadarTile>());

			base.Dispose();
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing)
		{
			if (!weatherOptions.ShowRainfall)
			{
				ReleaseBitmapsNotIn(new HashSet<RadarTile>());
				return;
			}

			// Faded in as the map zooms out, as the composite weather is.
			float opacity = CompositeOverlay.GetOpacityFromScale(e.Projection.Scale);
			if (opacity == 0)
			{
				return;
			}

			DateTime timestamp = RainfallDataManager.GetTimestampFromTime(timeService.EffectiveInspectionTime);
			HashSet<RadarTile> drawn = new HashSet<RadarTile>();

			foreach (Point position in RainfallDataManager.GetTilePositionsFromRegion(e.Projection.ClippingRegion))
			{
				RadarTile tile = rainfallManager.GetTileForTimestamp(timestamp, position);
				Bitmap bitmap = tile != null ? GetBitmap(tile) : null;
				if (bitmap != null)
				{
					drawn.Add(tile);
					// Tiles span 5 degrees each way from their south-west corner; corners are
					// given top left, top right, bottom right, bottom left.
					MapDrawingUtilities.OverlayImage(context, bitmap, new EarthPosition[]
					{
						new EarthPosition(position.X, position.Y + RainfallDataManager.LATSPAN),
						new EarthPosition(position.X + RainfallDataManager.LONSPAN, position.Y + RainfallDataManager.LATSPAN),
						new EarthPosition(position.X + RainfallDataManager.LONSPAN, position.Y),
						new EarthPosition(position.X, position.Y),
					},
					e.Projection, opacity);
				}
			}

			ReleaseBitmapsNotIn(drawn);

			DrawCoverageLimits(context, e.Projection, RainfallDataManager.CoveredRegion);
		}

		/// <summary>
		/// A tile file that cannot be read is treated as missing.
		/// </summary>
		private Bitmap GetBitmap(RadarTile tile)
		{
			Bitmap bitmap;
			if (!loadedBitmaps.TryGetValue(tile, out bitmap))
			{
				try
				{
					using (var stream = FileSystem.OpenReadStream(tile.File))
					using (var image = new Bitmap(stream))
					{
						// Copied, so the file stream can be closed while the bitmap is kept.
						bitmap = new Bitmap(image);
					}
				}
				catch
				{
					bitmap = null;
				}
				loadedBitmaps[tile] = bitmap;
			}
			return bitmap;
		}

		private void ReleaseBitmapsNotIn(HashSet<RadarTile> keep)
		{
			List<RadarTile> release = new List<RadarTile>();
			foreach (var pair in loadedBitmaps)
			{
				if (!keep.Contains(pair.Key))
				{
					release.Add(pair.Key);
				}
			}

			foreach (RadarTile tile in release)
			{
				Bitmap bitmap = loadedBitmaps[tile];
				loadedBitmaps.Remove(tile);
				if (bitmap != null)
				{
					bitmap.Dispose();
				}
			}
		}

		/// <summary>
		/// Corners of a region on the screen, projected in one coordinate group centred on the
		/// region so all four stay on the same side of the dateline.
		/// </summary>
		private static PointF[] GetCorners(PortableProjection projection, SphereRegion region)
		{
			projection.EnterCoordinateGroup(region.Centre, false);
			PointF[] corners = new PointF[]
			{
				projection.WorldToLocalPlatform(new EarthPosition(region.LongitudeStart, region.FurthestNorth)),
				projection.WorldToLocalPlatform(new EarthPosition(region.LongitudeStart + region.LongitudeSpan, region.FurthestNorth)),
				projection.WorldToLocalPlatform(new EarthPosition(region.LongitudeStart + region.LongitudeSpan, region.FurthestSouth)),
				projection.WorldToLocalPlatform(new EarthPosition(region.LongitudeStart, region.FurthestSouth)),
			};
			projection.LeaveCoordinateGroup();
			return corners;
		}

		/// <summary>
		/// Shades the visible map outside the covered region, where the weather source has no
		/// data, and outlines the edge of the covered region.
		/// </summary>
		public static void DrawCoverageLimits(DrawingContext context, PortableProjection projection, SphereRegion coveredRegion)
		{
			// A view wholly inside the covered region has nothing to shade.
			if (coveredRegion.Contains(projection.ClippingRegion))
				return;

			PointF[] corners = GetCorners(projection, coveredRegion);
			RectangleF clientBounds = projection.GetClientBoundsInPlatformCoordinates();

			// With alternate filling, the part of the screen inside the covered region is
			// excluded from the shading.
			using (GraphicsPath path = new GraphicsPath(FillMode.Alternate))
			{
				path.AddRectangle(clientBounds);
				path.AddPolygon(corners);
				context.DrawPath(path, new SkyDemonSolidBrush(TacticalRainfallOverlay.NoDataColor), null);
			}

			context.DrawPolygon(corners, null, new SkyDemonPen(ColorUtility.Red, ScaledRendering.MM(0.5f)));
		}
	}
}
