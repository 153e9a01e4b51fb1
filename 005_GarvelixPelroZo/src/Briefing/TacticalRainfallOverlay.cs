/*
 * Draws rainfall radar as 5-degree tiles over the map, fading in between scales 250000 and 500000
 * and shading visible tiles that have no loaded data in translucent red. Callers get a tile
 * through one of the Borrow methods, which creates it in presentTiles if needed and flags a
 * refresh; NotifyTilesUpdated then applies that refresh and either redraws or raises TilesUpdated.
 * UpdateLoadedTiles keeps onscreenTiles equal to the existing tiles inside the visible region;
 * view changes and option changes call it. A one-minute timer drops tiles not updated for six
 * minutes. The overlay's sync lock guards the tile lists, and each tile's own sync lock guards its
 * bitmap.
 */
namespace Garvelix.PelroZo.Briefing {

	using System;
	using System.Collections.Generic;

	using System.Drawing;
	using System.Drawing.Drawing2D;		// For using InterpolationMode
	using System.Drawing.Imaging;		// For using ImageAttributes

	using Garvelix.PelroZo.Drawing;							// To allow us to work with coloured lines etc
	using Garvelix.PelroZo.Mapping;							// For access to MapOverlay class
	using Garvelix.Mapping;							// For access to EarthPosition etc
	using Garvelix.Aviation;

	/// <summary>
	/// A class to show tactical radar.
	/// </summary>
	internal class TacticalRainfallOverlay : MapOverlay {

		/// <summary>
		/// Alpha 50 of 255. New tile bitmaps are filled with this colour, so unfilled parts of a
		/// loaded tile look the same as tiles that are missing.
		/// </summary>
		public static readonly Color NoDataColor = ColorUtility.FromArgb(50, ColorUtility.Red);

		private WeatherWarningOptions weatherOptions;
		private object sync = new object();
		/// <summary>
		/// Every tile that has been created, keyed by Position (south-west corner in whole degrees)
		/// and found by linear search. Guarded by sync.
		/// </summary>
		private List<TacticalRadarTile> presentTiles;
		/// <summary>
		/// Set when a new tile is created. NotifyTilesUpdated consumes it so that a new tile can
		/// join onscreenTiles.
		/// </summary>
		private bool queueUpdateLoadedTiles;
		/// <summary>
		/// The subset of presentTiles inside the current clipping region. Only these are rendered.
		/// </summary>
		private List<TacticalRadarTile> onscreenTiles;
		/// <summary>
		/// Rebuilt on each Draw with the screen polygons of the no-data squares.
		/// </summary>
		private List<Point[]> blankSpaces;
		private IndependentTimer unloadTimer;

		public event EventHandler TilesUpdated;

		public TacticalRainfallOverlay(WeatherWarningOptions weatherOptions) {
			this.weatherOptions = weatherOptions;
			this.Layer = 14;
			this.presentTiles = new List<TacticalRadarTile>();
			this.onscreenTiles = new List<TacticalRadarTile>();
			this.blankSpaces = new List<Point[]>();
			// Once a minute, evicts stale tiles in OnUnloadTimerTick.
			this.unloadTimer = new IndependentTimer(TimeSpan.FromMinutes(1));
			this.unloadTimer.Tick += new EventHandler(OnUnloadTimerTick);
			this.unloadTimer.Start();
			// An options change goes through the same handler as a view change, so turning
			// rainfall off unloads the tiles.
			weatherOptions.OptionsChanged += new EventHandler(OnDependentItemChanged);
		}

		public override void Dispose() {
			this.weatherOptions.OptionsChanged -= new EventHandler(OnDependentItemChanged);
			if(this.unloadTimer != null) {
				this.unloadTimer.Tick -= new EventHandler(OnUnloadTimerTick);
				this.unloadTimer.Dispose();
				this.unloadTimer = null;
			}
			base.Dispose();
		}

		private void OnUnloadTimerTick(object sender, EventArgs e) {
			lock(this.sync) {
				// Walks backwards so RemoveAt does not skip the element after each removal.
				for(int i = this.presentTiles.Count - 1; i >= 0; i--) {
					TacticalRadarTile tile = this.presentTiles[i];
					// LastUpdated is set at construction and by NotifyUpdated. A tile nobody has
					// refreshed for 6 minutes is dropped.
					if((DateTime.UtcNow - tile.LastUpdated).TotalMinutes >= 6) {
						this.presentTiles.RemoveAt(i);
					}
				}
			}
			// Called outside the lock. Evicted tiles are no longer found by GetTilesFromRegion, so
			// this removes them from onscreenTiles as well.
			this.UpdateLoadedTiles();
		}

		protected virtual void OnTilesUpdated(EventArgs e) {
			if(this.TilesUpdated != null) {
				this.TilesUpdated(this, e);
			}
		}

		/// <summary>
		/// Notification that we've been added to a map
		/// </summary>
		protected internal override void OnAddedToMap() {
			base.OnAddedToMap();

			// We hook into the map's projection, so we know when the view changes
			this.Map.Projection.VisibleAreaChanged += new EventHandler(this.OnDependentItemChanged);
			// The handler for scale changes is empty. Scale only affects opacity, which Draw reads
			// on every paint.
			this.Map.Projection.ScaleChanged += new EventHandler(this.OnMapScaleChanged);

			// When rainfall is hidden, nothing is loaded. OnDependentItemChanged loads it later if
			// the option is turned on.
			if(this.weatherOptions.ShowUatRainfall) {
				this.UpdateLoadedTiles();
			}
		}

		/// <summary>
		/// Notification that we were removed from the map
		/// </summary>
		protected internal override void OnRemovedFromMap() {
			// The handlers are detached before unloading, so a late projection change cannot
			// reload tiles.
			this.Map.Projection.VisibleAreaChanged -= new EventHandler(this.OnDependentItemChanged);
			this.Map.Projection.ScaleChanged -= new EventHandler(this.OnMapScaleChanged);

			// We unload every tile (stop watching for notification)
			//  Using UnloadAllTiles here because it Invalidates the map too
			this.UnloadAllTiles();

			// Let the base class do its thing
			base.OnRemovedFromMap();
		}

		/// <summary>
		/// The map scale has altered
		/// </summary>
		private void OnMapScaleChanged(object sender, EventArgs e) {
		}

		/// <summary>
		/// With createIfNecessary false, this returns only tiles that already exist. A region with
		/// no borrowed tiles gives an empty list.
		/// </summary>
		private List<TacticalRadarTile> GetTilesFromRegion(SphereRegion clippingRegion, bool createIfNecessary) {
			List<TacticalRadarTile> tiles = new List<TacticalRadarTile>();
			foreach(Point position in GetTilePositionsFromRegion(clippingRegion)) {
				TacticalRadarTile tile = this.GetTileForPosition(position, createIfNecessary);
				if(tile != null) {
					tiles.Add(tile);
				}
			}
			return tiles;
		}

		/// <summary>
		/// Both borrow methods behave the same way: they return the existing tile at that key or
		/// create one.
		/// </summary>
		public TacticalRadarTile BorrowTileForMakingEmpty(Point tilePosition) {
			return this.GetTileForPosition(tilePosition, true);
		}

		public TacticalRadarTile BorrowTileForFilling(Point tilePosition) {
			return this.GetTileForPosition(tilePosition, true);
		}

		/// <summary>
		/// Gets the description of an overlay based on the position
		/// </summary>
		/// <param name="tilePosition">The position of the overlay.</param>
		private TacticalRadarTile GetTileForPosition(Point tilePosition, bool createIfNecessary) {
			// The lock is re-entrant, so the inner lock on the same object below takes it again
			// without blocking.
			lock(this.sync) {
				foreach(TacticalRadarTile tile in this.presentTiles) {
					if(tile.Position == tilePosition) {
						return tile;
					}
				}
				if(createIfNecessary) {
					TacticalRadarTile newTile;
					lock(this.sync) {
						newTile = new TacticalRadarTile(tilePosition);
						this.presentTiles.Add(newTile);
					}

					// The new tile does not appear on screen until UpdateLoadedTiles runs, which
					// NotifyTilesUpdated does when it sees this flag.
					this.queueUpdateLoadedTiles = true;

					return newTile;
				}
				return null;
			}
		}

		/// <summary>
		/// Clears onscreenTiles but leaves presentTiles, so tiles keep their data and reappear when
		/// shown again.
		/// </summary>
		private void UnloadAllTiles() {
			foreach(TacticalRadarTile tile in this.onscreenTiles) {
				this.UnloadTile(tile);
			}
			this.onscreenTiles.Clear();
			this.Invalidate();
		}

		/// <summary>
		/// With rainfall shown but no map, nothing happens. With rainfall hidden, everything
		/// visible is unloaded, even if a map is attached.
		/// </summary>
		private void OnDependentItemChanged(object sender, EventArgs e) {
			if(this.Map != null && weatherOptions.ShowUatRainfall) {
				this.UpdateLoadedTiles();
			} else {
				if(!weatherOptions.ShowUatRainfall) {
					this.UnloadAllTiles();
				}
			}
		}

		private void UpdateLoadedTiles() {
			// With no map, the needed list is empty, so the second loop unloads every onscreen
			// tile.
			List<TacticalRadarTile> tilesNeeded = this.Map != null ? this.GetTilesFromRegion(this.Map.Projection.ClippingRegion, false) : new List<TacticalRadarTile>();

			bool changed = false;

			// Adds tiles that entered the view, then removes the ones that left it. The map
			// repaints only if either loop changed something.
			foreach(TacticalRadarTile tile in tilesNeeded) {
				if(!this.onscreenTiles.Contains(tile)) {
					this.LoadTile(tile);
					this.onscreenTiles.Add(tile);
					changed = true;
				}
			}
			for(int i = this.onscreenTiles.Count - 1; i >= 0; i--) {
				TacticalRadarTile tile = this.onscreenTiles[i];
				if(!tilesNeeded.Contains(tile)) {
					this.UnloadTile(tile);
					this.onscreenTiles.RemoveAt(i);
					changed = true;
				}
			}
			if(changed) {
				this.Invalidate();
			}
		}

		private void LoadTile(TacticalRadarTile tile) {
		}

		private void UnloadTile(TacticalRadarTile tile) {
		}

		/// <summary>
		/// Maps scale to alpha. Up to 250000 gives 0, so nothing is drawn. From 500000 upward gives
		/// 1. In between it is linear: for example, 375000 gives (375000-250000)/250000 = 0.5.
		/// </summary>
		private static float GetOpacityFromScale(double scale) {
			if(scale <= 250000) {
				return 0;
			}
			float opacity = 1;
			if(scale < 500000) {
				opacity = (float)(scale - 250000) / 250000;
			}
			return opacity;
		}

		/// <summary>
		/// Performs drawing for this overlay
		/// </summary>
		/// <param name="e">Event arguments</param>
		/// <param name="mapFonts">Collection of cached fonts</param>
		/// <param name="context">Drawing context</param>
		/// <param name="printing">True if this is being drawn on a piece of paper, false if it's any normal drawing.</param>
		protected internal override void Draw(OverlayRenderEventArgs e, DrawingContext context, FontCache mapFonts, bool printing) {
			// Cleared before the early returns, so a hidden or zoomed-in view leaves no stale
			// polygons.
			this.blankSpaces.Clear();

			if(!this.weatherOptions.ShowUatRainfall) {
				return;
			}

			float opacity = GetOpacityFromScale(e.Projection.Scale);
			if(opacity == 0) {
				return;
			}

			lock(this.sync) {
				foreach(TacticalRadarTile tile in this.onscreenTiles) {
					// Locks are taken in the order overlay then tile. Holding the tile's lock
					// keeps its bitmap from being disposed or written while it is drawn.
					lock(tile.sync) {
						RenderMapResult(context, tile, e.Projection, opacity);
					}
				}
			}

			// No Data plotting
			lock(this.sync) {
				// Any visible 5-degree cell without an onscreen tile is shaded red, whether it was
				// never borrowed or was evicted.
				foreach(Point tilePosition in GetTilePositionsFromRegion(e.Projection.ClippingRegion)) {
					if(FindLoadedTile(tilePosition) == null) {
						SphereRegion tileRegion = SphereRegion.FromSpan(tilePosition.X, 5, tilePosition.Y, tilePosition.Y + 5);
						Point[] tilePoints = this.DrawNoDataTile(context, e.Projection, tileRegion);
						blankSpaces.Add(tilePoints);
					}
				}
			}
		}

		public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles) {
			return base.HitTest(point, enlargeRectangles);
		}

		public void NotifyTilesUpdated(List<Point> tilePositions) {
			// When the overlay is not displayed, listeners are told at once, because no repaint
			// will follow.
			if(this.Map == null || !this.weatherOptions.ShowUatRainfall) {
				this.OnTilesUpdated(EventArgs.Empty);
				return;
			}

			// Applies a refresh queued by a tile created since the last update, so the new tile is
			// rendered.
			if(this.queueUpdateLoadedTiles) {
				this.UpdateLoadedTiles();
				this.queueUpdateLoadedTiles = false;
			}

			// If any updated tile touches the visible area, the overlay invalidates and returns
			// without raising TilesUpdated. The event fires only when no updated tile is on
			// screen.
			foreach(Point tilePosition in tilePositions) {
				// Work out the region included by this tile
				SphereRegion tileRegion = SphereRegion.FromSpan(tilePosition.X, 5, tilePosition.Y, tilePosition.Y + 5);

				// Now, see if this tile overlaps with the tiles we can see...
				if(tileRegion.IntersectsWith(this.Map.EffectiveProjection.ClippingRegion)) {
					// Yes...it does, so redraw and return
					this.Invalidate();
					return;
				}
			}

			// No tiles were on screen...let's just raise the event.
			this.OnTilesUpdated(EventArgs.Empty);
		}

		private Point[] DrawNoDataTile(DrawingContext context, PortableProjection projection, SphereRegion tileRegion) {
			SkyDemonPen pen = new SkyDemonPen(ColorUtility.Red, ScaledRendering.MM(1));

			// The four corners are projected inside a coordinate group centred on the tile, and
			// the group is left before drawing.
			projection.EnterCoordinateGroup(tileRegion.Centre, false);

			PointF topleft = projection.WorldToLocalPlatform(
				new EarthPosition(tileRegion.LongitudeStart, tileRegion.FurthestNorth));
			PointF topright = projection.WorldToLocalPlatform(
				new EarthPosition(tileRegion.LongitudeStart + tileRegion.LongitudeSpan, tileRegion.FurthestNorth));
			PointF bottomright = projection.WorldToLocalPlatform(
				new EarthPosition(tileRegion.LongitudeStart + tileRegion.LongitudeSpan, tileRegion.FurthestSouth));
			PointF bottomleft = projection.WorldToLocalPlatform(
				new EarthPosition(tileRegion.LongitudeStart, tileRegion.FurthestSouth));

			projection.LeaveCoordinateGroup();

			// The corners are rounded to whole pixels, filled with NoDataColor, and returned for
			// blankSpaces.
			Point[] points = new Point[] { Point.Round(topleft), Point.Round(topright), Point.Round(bottomright), Point.Round(bottomleft) };
			context.DrawPolygon(points, new SkyDemonSolidBrush(TacticalRainfallOverlay.NoDataColor), null);
			return points;
		}

		private TacticalRadarTile FindLoadedTile(Point tilePosition) {
			foreach(TacticalRadarTile tile in this.onscreenTiles) {
				if(tile.Position == tilePosition) {
					return tile;
				}
			}
			return null;
		}

		/// <summary>
		/// Snaps the region outward to the 5-degree grid and yields one key per cell, as (west
		/// longitude, south latitude).
		/// </summary>
		public static IEnumerable<Point> GetTilePositionsFromRegion(SphereRegion clippingRegion) {
			// Floor, not truncation, so negative values round down. For example, a start of -7.3
			// gives floor(-1.46) = -2, which becomes -10. An end of 2.7 gives 0, so longitudes
			// -10, -5 and 0 are produced.
			int startLon = ((int)Math.Floor(clippingRegion.LongitudeStart / 5)) * 5;
			int finishLon = ((int)Math.Floor((clippingRegion.LongitudeStart + clippingRegion.LongitudeSpan) / 5)) * 5;

			// Latitudes snap the same way. South 48.2 and north 52 give 45 and 50, so with the
			// longitudes above there are 6 keys.
			int startLat = ((int)Math.Floor(clippingRegion.FurthestSouth / 5)) * 5;
			int finishLat = ((int)Math.Floor(clippingRegion.FurthestNorth / 5)) * 5;

			// Now, figure the regions
			for(int lon = startLon; lon <= finishLon; lon += 5) {
				// The longitude is passed through Normalize180 and rounded back to an int before
				// it becomes the X of the key.
				int fixedLon = (int)Math.Round(BearingUtilities.Normalize180(lon));
				for(int lat = startLat; lat <= finishLat; lat += 5) {
					yield return new Point(fixedLon, lat);
				}
			}
		}

		/// <summary>
		/// Computes the tile's four screen corners. It draws a straight rectangle when the
		/// projected tile is axis-aligned, otherwise a rotated image about the tile centre.
		/// </summary>
		private void RenderMapResult(DrawingContext context, TacticalRadarTile tile, PortableProjection projection, float opacity) {
			Bitmap map = tile.Bitmap;

			PointF bottomLeft = projection.WorldToLocalPlatform(
				new EarthPosition(tile.Position.X, tile.Position.Y + 5));
			PointF bottomRight = projection.WorldToLocalPlatform(
				new EarthPosition(tile.Position.X + 5, tile.Position.Y + 5));
			PointF topLeft = projection.WorldToLocalPlatform(
				new EarthPosition(tile.Position.X, tile.Position.Y));
			PointF topRight = projection.WorldToLocalPlatform(
				new EarthPosition(tile.Position.X + 5, tile.Position.Y));

			// Nearest-neighbour keeps radar cells as hard-edged blocks when the bitmap is scaled.
			context.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;

			using(ImageAttributes ia = new ImageAttributes()) {
				ColorMatrix cm = new ColorMatrix();
				// Matrix33 scales the alpha channel, which applies the scale-based opacity to the
				// whole bitmap.
				cm.Matrix33 = opacity;
				ia.SetColorMatrix(cm);

				// The fast path needs the bottom edge to be horizontal and the left edge vertical
				// after rounding, with a positive width.
				if(Math.Round(bottomLeft.Y) == Math.Round(bottomRight.Y)  &&
					Math.Round(bottomLeft.X) == Math.Round(topLeft.X) && bottomRight.X > bottomLeft.X) {
					Rectangle drawRect = new Rectangle(
						(int)Math.Round(bottomLeft.X), (int)Math.Round(bottomLeft.Y),
						(int)Math.Round(bottomRight.X - bottomLeft.X), (int)Math.Ceiling(topLeft.Y - bottomLeft.Y)
					);
					// When the target is within one pixel of the bitmap size, the bitmap is copied
					// pixel for pixel instead of scaled.
					if(Math.Abs(drawRect.Width - map.Width) <= 1 && Math.Abs(drawRect.Height - map.Height) <= 1) {
						context.Graphics.DrawImageUnscaled(map, drawRect.X, drawRect.Y);
					} else {
						// The source rectangle is shifted by half a pixel so nearest-neighbour
						// samples line up with pixel centres at the edges.
						context.Graphics.DrawImage(map, drawRect, -0.5f, -0.5f, map.Width, map.Height, GraphicsUnit.Pixel, ia);
					}
					return;
				}

				// Measures the tilt of the bottom edge, offset by 90 degrees. DrawImage negates it
				// again, so the edge's rotation is what is applied.
				float angle = (float)PolygonUtilities.GetAngleBetween(bottomLeft, bottomRight) - 90f;
				angle = -angle;

				// The centre is the mean of the four corners. Width and height are edge lengths,
				// so a skewed quad becomes a rotated rectangle.
				PointF centre = new PointF(
					(bottomLeft.X + bottomRight.X + topLeft.X + topRight.X) / 4,
					(bottomLeft.Y + bottomRight.Y + topLeft.Y + topRight.Y) / 4
				);
				SizeF size = new SizeF(
					PolygonUtilities.CalculateDistance(bottomLeft, bottomRight),
					PolygonUtilities.CalculateDistance(bottomLeft, topLeft)
				);

				DrawImage(context.Graphics, centre, size, angle, map, ia);
			}
		}

		private static void DrawImage(Graphics graphics, PointF centre, SizeF size, float rotation, Image image, ImageAttributes ia) {
			// The caller's transform is saved and restored, so rotating one tile does not affect
			// later drawing.
			Matrix save = graphics.Transform;
			graphics.TranslateTransform(centre.X, centre.Y);
			graphics.RotateTransform(-rotation);
			graphics.DrawImage(image, Rectangle.Round(new RectangleF(-size.Width / 2f, -size.Height / 2f, size.Width, size.Height)), -0.5f, -0.5f, image.Width, image.Height, GraphicsUnit.Pixel, ia);
			graphics.Transform = save;
		}
	}

	/// <summary>
	/// One 5-degree radar cell, with a Mercator-projected ARGB bitmap sized to match the map's
	/// projection. Writers and renderers coordinate through the public sync object.
	/// </summary>
	internal class TacticalRadarTile : IDisposable {
		/// <summary>
		/// Public so the overlay can hold this lock while it renders the bitmap.
		/// </summary>
		public object sync = new object();

		private DateTime lastUpdated;
		private Point position;
		private MercatorProjection projection;
		private int pixelWidth;
		private int pixelHeight;
		private Bitmap bitmap;

		public unsafe TacticalRadarTile(Point position) {
			this.position = position;
			this.lastUpdated = DateTime.UtcNow;

			// Calculate the size of this map tile...
			SphereRegion tileRegion = SphereRegion.FromSpan(
				position.X, 5, position.Y, position.Y + 5
			);

			// This first projection only measures the tile's pixel size at 96 dpi and 1.12 pixels
			// per mile.
			this.projection = new MercatorProjection(96);
			this.projection.PixelsPerMile = 1.12;

			EarthPosition topLeft = new EarthPosition(position.X + 5, position.Y);
			EarthPosition bottomRight = new EarthPosition(position.X, position.Y + 5);

			// The dateline flag keeps the two corners on the same side when the cell spans ±180.
			this.projection.EnterCoordinateGroup(topLeft, GeometryUtilities.CrossesDateline(topLeft.LongitudeInDegrees, bottomRight.LongitudeInDegrees));
			PointF bottomLeft = this.projection.WorldToLocalCore(topLeft);
			PointF topRight = this.projection.WorldToLocalCore(bottomRight);
			this.projection.LeaveCoordinateGroup();

			// Ceiling rounds a fractional extent up, so the bitmap never falls short of the
			// projected area.
			this.pixelWidth = (int)Math.Ceiling(bottomLeft.X - topRight.X);
			this.pixelHeight = (int)Math.Ceiling(bottomLeft.Y - topRight.Y);

			// Replaced by a projection fitted to exactly this region and pixel size, which
			// Projection exposes.
			this.projection = MercatorProjection.CreateProjectionFor(tileRegion, 0, new SizeF(this.pixelWidth, this.pixelHeight), 96);

			// Create a bitmap, and clear it...
			this.bitmap = new Bitmap(this.pixelWidth, this.pixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			System.Drawing.Imaging.BitmapData data = this.bitmap.LockBits(
				new Rectangle(0, 0, this.PixelWidth, this.PixelHeight),
				ImageLockMode.WriteOnly,
				System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			// For 32bpp the stride is width × 4, so SetPixel can index the locked data with
			// y*pixelWidth+x.
			int* pixels = (int*)data.Scan0;

			for(int y = 0; y < this.pixelHeight; y++) {
				for(int x = 0; x < this.PixelWidth; x++) {
					this.SetPixel(pixels, x, y, TacticalRainfallOverlay.NoDataColor);
				}
			}

			this.bitmap.UnlockBits(data);
		}

		/// <summary>
		/// Locks so the bitmap is not freed mid-render. Setting it to null makes a second call do
		/// nothing.
		/// </summary>
		public void Dispose() {
			lock (this.sync) {
				if (bitmap != null) {
					this.bitmap.Dispose();
					bitmap = null;
				}
			}
		}

		public int PixelWidth {
			get {
				return this.pixelWidth;
			}
		}

		public int PixelHeight {
			get {
				return this.pixelHeight;
			}
		}

		public MercatorProjection Projection {
			get {
				return this.projection;
			}
		}

		/// <summary>
		/// Packs the colour as B | G&lt;&lt;8 | R&lt;&lt;16 | A&lt;&lt;24, which in little-endian
		/// memory is the BGRA byte order of Format32bppArgb.
		/// </summary>
		public unsafe void SetPixel(int* pixels, int x, int y, Color c) {
			pixels[(y * this.pixelWidth) + x] =
				c.B |
				(c.G << 8) |
				(c.R << 16) |
				(c.A << 24);
		}

		public Bitmap Bitmap {
			get {
				return this.bitmap;
			}
		}

		/// <summary>
		/// Gets the timestamp of when this tile was last updated.
		/// </summary>
		public DateTime LastUpdated {
			get {
				return this.lastUpdated;
			}
		}

		public Point Position {
			get {
				return this.position;
			}
		}
		/// <summary>
		/// Notifies this tile that it has been updated and needs to be repainted.
		/// </summary>
		public void NotifyUpdated() {
			this.lastUpdated = DateTime.UtcNow;
		}
	}
}
