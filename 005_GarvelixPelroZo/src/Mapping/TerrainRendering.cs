/*
 * Fills terrain under land areas during a map render, in one of several modes picked per render.
 * Each render must call OnBeforeRender first, then any number of RenderTerrainInsideRectangle or
 * RenderTerrainInsidePolygon calls, then OnAfterRender, because the mode, the projection and the
 * bitmaps are kept in fields between these calls. In primary mode a screen-sized bitmap is built
 * from terrain tiles fetched from the tile engine at a quantized resolution, rotated to match the
 * map, and painted through a TextureBrush. Render-ahead mode instead samples elevation into a
 * coarse bitmap. Requests to invalidate or clear caches that arrive during a primary render wait
 * until OnAfterRender.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	internal class TerrainRendering :IDisposable
	{
		public TerrainRendering(TerrainTileEngine tileEngine)
		{
			this.tileEngine = tileEngine;
			// Any tile change only marks the layer invalid, so it is rebuilt on the next primary
			// render.
			tileEngine.TilesChanged += OnTilesChanged;
			ChartRenderer.ChartRendererChanged += OnChartRendererChanged;
		}

		public void Dispose()
		{
			// Disposes the layer, brush and placeholder bitmaps; the render-ahead bitmap is freed
			// only in OnAfterRender.
			ClearCaches();
		}

		private void OnTilesChanged(object sender, EventArgs e)
		{
			InvalidateCachesAsap();
		}

		/// <summary>
		/// The checks run in order, so with relief off Flat wins even for a render-ahead job, and a
		/// non-Mercator projection with relief on and no render-ahead flag gets None, which draws
		/// no terrain.
		/// </summary>
		public void OnBeforeRender(BeforeRenderEventArgs e, bool showRelief, ChartRenderer chartRenderer)
		{
			this.chartRenderer = chartRenderer;

			bool renderAhead = (e.Job.Flags & MapRenderJobFlags.RenderAhead) == MapRenderJobFlags.RenderAhead;

			if (!showRelief)
				currentRenderType = TerrainRenderType.Flat;
			else if (renderAhead) {
				currentRenderType = TerrainRenderType.RenderAhead;
				PrepareForRenderAhead(e);
			}
			else if (e.Projection is MercatorProjection) {
				currentRenderType = TerrainRenderType.Primary;
				PrepareForMainRender(e);
			}
			else {
				// Mercator Projection is the only projection that should EVER be able to do a primary render
				// Any other projection has to do so at a much higher pixel resolution or not at all
				currentRenderType = TerrainRenderType.None;
			}
		}

		/// <summary>
		/// Use the render ahead cache to prepare for render ahead render
		/// </summary>
		private void PrepareForRenderAhead(BeforeRenderEventArgs e)
		{
			// Builds a coarse bitmap with one pixel for each 60 screen pixels. For example, a 600
			// by 300 client area gives a 10 by 5 bitmap, later stretched over the screen. The
			// Math.Max keeps each side at least 1.
			wholeScreenBounds = Rectangle.Round(e.Projection.GetClientBoundsInPlatformCoordinates());

			const int scale = 60;
			Size bitmapSize = new Size(
				Math.Max((int)(e.Projection.ClientBounds.Width / scale), 1),
				Math.Max((int)(e.Projection.ClientBounds.Height / scale), 1));

			renderAheadBitmap = MemoryBitmap.Create(bitmapSize.Width, bitmapSize.Height);

			KeyValuePair<int, Color>[] coloursByElevation = chartRenderer.GetTerrainRendering(e.Projection.Scale).ElevationColors;

			unsafe
			{
				using (MemoryBitmapData data = renderAheadBitmap.LockBits())
				{
					int* pixels = (int*)(void*)data.Scan0;
					for (int x = 0; x < bitmapSize.Width; x++)
					{
						for (int y = 0; y < bitmapSize.Height; y++)
						{
							EarthPosition ep = e.Projection.LocalToWorldPlatform(new PointF(wholeScreenBounds.X + x * scale, wholeScreenBounds.Y + y * scale));
							// The peak elevation at each sampled point is coloured; NaN, meaning
							// no data, is treated as sea level.
							float terrainElevation = tileEngine.DataManager.TerrainElevation.GetMaximumElevationFeet(ep);
							if (float.IsNaN(terrainElevation))
								terrainElevation = 0;
							Color terrainColor = TerrainTileRenderJob.GetColorForElevation(coloursByElevation, (int)terrainElevation);
							// Stride is in bytes and each pixel is one 4-byte int, so Stride / 4
							// is the row length in pixels.
							int colorIndex = y * data.Stride / 4 + x;
							pixels[colorIndex] = ColorUtility.GetRawColor(terrainColor);
						}
					}
				}
			}
		}

		private void PrepareForMainRender(BeforeRenderEventArgs e)
		{
			MercatorProjection newProjection = e.Projection as MercatorProjection;
			if (newProjection == null) return;

			// Each flag is true when there is no earlier projection, so the first render always
			// invalidates and builds the layer.
			bool scaleChanged = projection == null || newProjection.Scale != projection.Scale;
			bool sizeChanged = projection == null || newProjection.ClientBounds.Width != projection.ClientBounds.Width || newProjection.ClientBounds.Height != projection.ClientBounds.Height;
			bool rotationChanged = projection == null || newProjection.Rotation != projection.Rotation;
			bool offsetChanged = projection == null || newProjection.PixelOffset != projection.PixelOffset;
			// The stored clone is the baseline for the next render's comparison and the geometry
			// that DrawTerrainLayer uses.
			projection = newProjection.Clone();

			if (scaleChanged || rotationChanged || offsetChanged || sizeChanged) {
				terrainLayerStatus = TerrainLayerStatus.Invalid;
			}
			if (sizeChanged) {
				// Only a size change drops the bitmap; other changes reuse it, as
				// EnsureTerrainLayer creates a new bitmap only when the field is null.
				if (terrainLayer != null) terrainLayer.Dispose();
				terrainLayer = null;
			}

			// Always make sure any pending invalidations are cancelled when this
			// method is called then call again when the render is finished
			pendingCacheClearance = false;
			// Requests recorded before this point belong to the earlier frame, whose change this
			// render already picks up, so they are dropped.
			pendingInvalidation = false;
		}

		public void OnAfterRender(bool cancelled)
		{
			TerrainRenderType renderType = currentRenderType;
			// After this, Asap requests act at once instead of waiting.
			currentRenderType = TerrainRenderType.None;

			if (renderType == TerrainRenderType.RenderAhead) {
				if (renderAheadBitmap != null) {
					renderAheadBitmap.Dispose();
					renderAheadBitmap = null;
				}
			}
			else if (renderType == TerrainRenderType.Primary) {
				if (pendingCacheClearance) ClearCaches();
				// A Valid layer was drawn with some placeholder tiles, so it is marked invalid to
				// force a rebuild next time, when more tiles may have arrived. ValidAndComplete
				// layers are kept.
				if (terrainLayerStatus == TerrainLayerStatus.Valid) terrainLayerStatus = TerrainLayerStatus.Invalid;
				if (pendingInvalidation) InvalidateCaches();
			}
		}

		public void InvalidateCachesAsap()
		{
			// During a primary render the layer is being used for many polygons, so changing its
			// state would rebuild it mid-frame; the request waits for OnAfterRender.
			if (currentRenderType == TerrainRenderType.Primary) pendingInvalidation = true;
			else InvalidateCaches();
		}

		private void InvalidateCaches()
		{
			terrainLayerStatus = TerrainLayerStatus.Invalid;
		}

		public void ClearCachesAsap()
		{
			// Clearing disposes the layer and brush that the current primary render is still
			// painting with, so it waits until OnAfterRender.
			if (currentRenderType == TerrainRenderType.Primary) pendingCacheClearance = true;
			else ClearCaches();
		}

		private void ClearCaches()
		{
			// A new default projection is not null, so the next PrepareForMainRender compares
			// against it. Its status is Invalid anyway, so the layer is rebuilt.
			projection = new MercatorProjection(ScaledRendering.DotsPerInch);
			terrainLayerStatus = TerrainLayerStatus.Invalid;

			if (terrainLayer != null) {
				terrainLayer.Dispose();
				terrainLayer = null;
			}
			if (emptyImage != null) {
				emptyImage.Dispose();
				emptyImage = null;
			}
			if (screenBrush != null) {
				screenBrush.Dispose();
				screenBrush = null;
			}
		}

		private TerrainLayerStatus EnsureTerrainLayer(Color landFillColor, CancellationToken cancellationToken)
		{
			// Rebuilds only when there is no bitmap or the layer is marked invalid; otherwise the
			// cached status is returned and the same bitmap is reused for every polygon in the
			// frame.
			if (terrainLayer == null || terrainLayerStatus == TerrainLayerStatus.Invalid) {
				Size bitmapSize = new Size((int)Math.Ceiling(projection.ClientBounds.Width), (int)Math.Ceiling(projection.ClientBounds.Height));

				if (bitmapSize.Width <= 0 || bitmapSize.Height <= 0) {
					// Bitmap with 0 width/height is impossible. Even a 1x1px image is useless for mapping.
					// Must avoid setting terrainLayerStatus to anything when this method fails
					// As we don't want to call .Dispose on terrainLayer (as it's null)
					return TerrainLayerStatus.Invalid;
				}

				// An existing bitmap is reused, because PrepareForMainRender disposes it whenever
				// the size changes.
				if (terrainLayer == null) terrainLayer = new Bitmap(bitmapSize.Width, bitmapSize.Height);

				// The old brush wraps a stale image, so it is dropped before redrawing and rebuilt
				// afterwards.
				if (screenBrush != null) {
					screenBrush.Dispose();
					screenBrush = null;
				}

				DrawTerrainLayerResult drawTerrainLayerResult = DrawTerrainLayer(terrainLayer, landFillColor, cancellationToken);
				
				try {
					// The brush is created even after a cancelled draw, so a later call can still
					// paint with it, but the Invalid result below makes the next call redraw.
					screenBrush = new TextureBrush(terrainLayer);
				}
				catch (OutOfMemoryException) {
					return TerrainLayerStatus.Invalid;
				}

				if (drawTerrainLayerResult == DrawTerrainLayerResult.Cancelled)
					return TerrainLayerStatus.Invalid;

				// Completed means at least one tile was a placeholder, so the layer is only Valid
				// and OnAfterRender will force a rebuild.
				terrainLayerStatus = drawTerrainLayerResult == DrawTerrainLayerResult.CompletedWithAllTiles ? TerrainLayerStatus.ValidAndComplete : TerrainLayerStatus.Valid;
			}
			return terrainLayerStatus;
		}

		public TerrainLayerStatus RenderTerrainInsideRectangle(DrawingContext context, RectangleF clientRectangle, Color landColor, CancellationToken cancellationToken)
		{
			TerrainLayerStatus result;
			if (currentRenderType == TerrainRenderType.Flat) {
				context.Graphics.Clear(landColor);
				result = TerrainLayerStatus.ValidAndComplete;
			}
			else if (currentRenderType == TerrainRenderType.RenderAhead) {
				// Stretches the coarse elevation bitmap over the whole rectangle.
				context.Graphics.DrawImage(renderAheadBitmap.Bitmap, Rectangle.Round(clientRectangle), new Rectangle(0, 0, renderAheadBitmap.Width, renderAheadBitmap.Height), GraphicsUnit.Pixel);
				result = TerrainLayerStatus.ValidAndComplete;
			}
			else if (currentRenderType == TerrainRenderType.Primary) {
				// Primary mode returns Invalid without drawing when the layer cannot be built or
				// was cancelled.
				result = EnsureTerrainLayer(landColor, cancellationToken);
				if (result == TerrainLayerStatus.Invalid) return result;

				// Allow pixel-perfect first render, which I believe is unnecessary as the edges of the image are almost always off-screen
				// but we keep it here in case it turns out to be needed after all
				if (Math.Abs(clientRectangle.Width - projection.ClientBounds.Width) < 1 && Math.Abs(clientRectangle.Height - projection.ClientBounds.Height) < 1 && context.Graphics.Transform.OffsetX == 0 & context.Graphics.Transform.OffsetY == 0)
					context.Graphics.DrawImageUnscaled(terrainLayer, (int)clientRectangle.X, (int)clientRectangle.Y);
				else
					context.Graphics.DrawImage(terrainLayer, Rectangle.Round(clientRectangle), new Rectangle(0, 0, terrainLayer.Width, terrainLayer.Height), GraphicsUnit.Pixel);
			}
			else {
				// The None mode draws nothing but still reports ValidAndComplete here, unlike the
				// polygon method, which returns Invalid for the same mode.
				result = TerrainLayerStatus.ValidAndComplete;
			}
			return result;
		}

		public TerrainLayerStatus RenderTerrainInsidePolygon(DrawingContext context, GraphicsPath path, string countryCode, double scale, bool localTerrain, CancellationToken cancellationToken)
		{
			TerrainRenderingStyle terrainRenderingInfo = chartRenderer.GetTerrainRendering(scale);

			Color landBorderColor = terrainRenderingInfo.LandBorderColor;
			Color landColor = terrainRenderingInfo.LandFillColor;
			Color countryBorderColor = Color.Empty;
			// Country colouring applies only when the style allows plain colours, the scale
			// qualifies and the country has a nonzero colour code. It then draws country edges
			// with a darker land border and a border colour at alpha 192, or else fills the land
			// with the country colour.
			byte countryColor = TerrainColouring.GetCountryColourCode(countryCode);
			if (terrainRenderingInfo.ShouldUsePlainColoursAtSmallScale && TerrainColouring.ShouldDisplayColouredCountries(scale) && countryColor != 0) {
				var colourFromMap = TerrainColouring.GetColourFromColourCode(countryColor);
				if (terrainRenderingInfo.ShouldDrawCountryEdges) {
					landBorderColor = ColorUtility.AdjustColorBrightness(colourFromMap, -75);
					countryBorderColor = Color.FromArgb(192, colourFromMap);
				}
				else landColor = colourFromMap;
			}

			TerrainLayerStatus result;
			if (currentRenderType == TerrainRenderType.Flat) {
				context.DrawPath(path, context.ConfigureSharedBrush(landColor), null);
				result = TerrainLayerStatus.ValidAndComplete;
			}
			else if (currentRenderType == TerrainRenderType.RenderAhead) {
				// Saving and restoring the graphics state keeps the polygon clip from affecting
				// later drawing.
				GraphicsState state = context.Graphics.Save();
				try {
					context.Graphics.SetClip(path);
				}
				catch (ExternalException) { }
				// The bitmap covers the whole screen and the clip limits it to the polygon.
				context.Graphics.DrawImage(renderAheadBitmap.Bitmap, wholeScreenBounds);
				context.Graphics.Restore(state);
				result = TerrainLayerStatus.ValidAndComplete;
			}
			else if (currentRenderType == TerrainRenderType.Primary) {
				result = EnsureTerrainLayer(terrainRenderingInfo.LandFillColor, cancellationToken);

				if (result == TerrainLayerStatus.Invalid)
					return result;

				try
				{
					// The brush tiles the screen-sized layer from the origin, so filling the
					// polygon shows the layer pixels at the same screen positions as the map.
					context.Graphics.FillPath(screenBrush, path);
				}
				catch (NotImplementedException) { // GDI+ can reach an error where the drawn polygon errors due to its complexity
				}
				catch (ExternalException) {
				}
			}
			else {
				result = TerrainLayerStatus.Invalid;
			}

			// A border colour with alpha zero (Color.Empty) means no country edges. Smaller scales
			// draw wider edges: for example, a scale of 4e6 is below 5e6 but at least 3e6, so the
			// edge is 2 mm.
			if (countryBorderColor.A != 0) {
				float borderWidth;
				if (scale >= 5e6) borderWidth = ScaledRendering.MM(1);
				else if (scale >= 3e6) borderWidth = ScaledRendering.MM(2);
				else borderWidth = ScaledRendering.MM(5);
				context.FillPathEdges(path, context.ConfigureSharedBrush(countryBorderColor), borderWidth);
			}

			// The land outline is drawn in every mode except for local terrain.
			if (!localTerrain) {
				SkyDemonPen pen = context.ConfigureSharedPen(landBorderColor, 1f);
				pen.RoundJoins = true;
				context.DrawPath(path, null, pen);
			}
			return result;
		}
		
		double GetTerrainPixelsPerMile(double projectionPixelsPerMile)
		{
			// Caps terrain resolution at 30 mm per mile or 160 pixels, whichever is less. Above
			// that cap, the layer is drawn at the cap and stretched.
			float maxPixelsPerMile = Math.Min(ScaledRendering.MM(30), 160);
			// At normal map scales, just use our max pixels per mile to allow pixel stretching for zooming
			if (projectionPixelsPerMile > maxPixelsPerMile)
				return maxPixelsPerMile;

			// When the map is zoomed out, only allow a few different pixels-per-mile settings
			// This allows us to fine-turn our cached resolutions so the zoomed-out ones aren't redrawn every time
			if (fixedPixelsPerMile == null) {
				// Built once and shared by every instance: the last entry is the cap and each
				// earlier entry is the floor of 90% of the next. With a cap of 160 the entries run
				// ..., 104, 116, 129, 144, 160.
				fixedPixelsPerMile = new float[30];
				float pixels = maxPixelsPerMile;
				for (int i = fixedPixelsPerMile.Length - 1; i >= 0; i--) {
					fixedPixelsPerMile[i] = pixels;
					pixels = (float)Math.Floor(pixels * 0.9f);
				}
			}

			// Returns the smallest table entry at or above the request, so a request of 120 gets
			// 129 and nearby zooms share the same tiles. A request below all entries is returned
			// unchanged.
			for (int i = 0; i < fixedPixelsPerMile.Length; i++) {
				if (fixedPixelsPerMile[i] >= projectionPixelsPerMile)
					return fixedPixelsPerMile[i];
			}

			return projectionPixelsPerMile;
		}

		private static float[] fixedPixelsPerMile;

		DrawTerrainLayerResult DrawTerrainLayer(Bitmap layer, Color landFillColor, CancellationToken cancellationToken)
		{
			// Rounds and wraps rotation into 0 to 359; for example, -30.4 becomes -30 and then
			// 330.
			int layerRotationDegreesClamped = (int)Math.Round(projection.Rotation);
			while (layerRotationDegreesClamped < 0) layerRotationDegreesClamped += 360;
			layerRotationDegreesClamped = layerRotationDegreesClamped % 360;

			MercatorProjection myProjection = projection.Clone();
			// Tiles are drawn unrotated and each is then rotated, so the projections used for
			// mapping positions have no rotation.
			myProjection.Rotation = 0;

			MercatorProjection terrainProjection = myProjection.Clone();

			// Only maintain a few different pixel resolutions
			terrainProjection.PixelsPerMile = GetTerrainPixelsPerMile(terrainProjection.PixelsPerMile);

			// Make our terrain projection size exactly match our big bitmap size
			EarthPosition origCentrePoint = terrainProjection.CentrePoint;
			terrainProjection.EnterCoordinateGroup(origCentrePoint, false);
			// Maps three screen corners to world positions and then into terrain pixels, which
			// gives how large the screen area is at the quantized resolution.
			PointF terrainRightPoint = terrainProjection.WorldToLocalCore(myProjection.LocalToWorldWithoutWrapping(new PointF(myProjection.ClientBounds.Right, myProjection.ClientBounds.Top)));
			PointF terrainLeftPoint = terrainProjection.WorldToLocalCore(myProjection.LocalToWorldWithoutWrapping(new PointF(myProjection.ClientBounds.Left, myProjection.ClientBounds.Top)));
			PointF terrainBottomPoint = terrainProjection.WorldToLocalCore(myProjection.LocalToWorldWithoutWrapping(new PointF(myProjection.ClientBounds.Right, myProjection.ClientBounds.Bottom)));
			terrainProjection.LeaveCoordinateGroup();

			// When the screen covers less than one terrain pixel, the layer is neither cleared nor
			// drawn, and the result counts as complete without all tiles.
			if (terrainRightPoint.X - terrainLeftPoint.X < 1 || terrainBottomPoint.Y - terrainRightPoint.Y < 1)
			{
				return DrawTerrainLayerResult.Completed;
			}
			
			terrainProjection.ClientBounds = new RectangleF(0, 0, terrainRightPoint.X - terrainLeftPoint.X, terrainBottomPoint.Y - terrainRightPoint.Y);
			terrainProjection.CentrePoint = origCentrePoint;

			// Work out screen bounds in terrainProjection's pixel coordinate system
			RectangleF screenBoundsTopLeftOrigin = new RectangleF(0, 0, terrainProjection.ClientBounds.Width, terrainProjection.ClientBounds.Height);
			if (layerRotationDegreesClamped % 360 != 0)
				screenBoundsTopLeftOrigin = AdjustRectangleForRotation(screenBoundsTopLeftOrigin, layerRotationDegreesClamped);
			PointF bitmapCentreAdjustment = new PointF(terrainProjection.PixelOffset.X + terrainProjection.ClientBounds.Width / 2, terrainProjection.PixelOffset.Y + terrainProjection.ClientBounds.Height / 2);
			// Moves the bounds to be relative to the projection's pixel origin, the frame in which
			// tile indices are counted.
			screenBoundsTopLeftOrigin.X += (-bitmapCentreAdjustment.X - terrainProjection.ClientBounds.X);
			screenBoundsTopLeftOrigin.Y += (-bitmapCentreAdjustment.Y - terrainProjection.ClientBounds.Y);

			// Tiles sit on a 300-pixel grid but each image is drawn boxSize + 300 wide, so
			// neighbouring images overlap. boxActualSize converts that width to layer pixels by
			// the ratio of resolutions.
			float boxSize = TerrainDrawingMetrics.boxSize + 300;
			float boxActualSize = (float)(boxSize * (myProjection.PixelsPerMile / terrainProjection.PixelsPerMile));
			RectangleF outerBounds = myProjection.ClientBounds;
			// Inflates by half the box diagonal, so a rotated box whose centre lies off screen but
			// whose corner reaches in is still drawn.
			outerBounds.Inflate((float)Math.Sqrt(Math.Pow(boxActualSize, 2) * 2)/2, (float)Math.Sqrt(Math.Pow(boxActualSize, 2) * 2) / 2);
			bool isComplete = true;
			using (Graphics terrainLayerGraphics = Graphics.FromImage(layer)) {
				terrainLayerGraphics.Clear(landFillColor);
				
				// Decide how many drawing tiles are needed and render each of them on a Bitmap
				for (int x = (int)Math.Floor(screenBoundsTopLeftOrigin.X / 300); x < Math.Floor((double)screenBoundsTopLeftOrigin.Right / 300) + 1; x++) // Could have just used screenBoundsTopLeftOrigin.X + width, but .Right should help prevent misaligned boxes
				{
					for (int y = (int)Math.Floor(screenBoundsTopLeftOrigin.Y / 300); y < Math.Floor((double)screenBoundsTopLeftOrigin.Bottom / 300) + 1; y++) // Could have just used screenBoundsTopLeftOrigin.Y + height, but .Bottom should help prevent misaligned boxes
					{
						TerrainTileEntry result = tileEngine.FetchTile(TerrainTileAddress.CreateForProjection(terrainProjection, x, y), chartRenderer);
						Bitmap bmp = null;
						if (result != null)
							bmp = result.Image;

						// Tile not available yet - use the placeholder image instead.
						if (bmp == null)
						{
							// A missing tile is drawn with the checkerboard placeholder and makes
							// the result incomplete, so the layer is rebuilt after this render.
							bmp = GetEmptyImage(landFillColor);
							isComplete = false;
						}

						// Work out terrainProjection pixel location, convert to EarthPosition, then convert that to our bitmap's coordinates
						PointF boxCenterInTerrainProjectionPixels = new PointF((x * 300 + bitmapCentreAdjustment.X + (boxSize / 2)), (y * 300 + bitmapCentreAdjustment.Y + (boxSize / 2)));
						EarthPosition boxCenterPosition = terrainProjection.LocalToWorld(boxCenterInTerrainProjectionPixels);
						PointF boxCenterInBitmapProjectionPixels = myProjection.WorldToLocal(boxCenterPosition);

						if (layerRotationDegreesClamped % 360 != 0) {
							boxCenterInBitmapProjectionPixels = RotatePoint(boxCenterInBitmapProjectionPixels, new PointF(myProjection.ClientBounds.Width / 2, myProjection.ClientBounds.Height / 2), layerRotationDegreesClamped);

							// If the image is not requiring drawing, don't draw it:
							if (!outerBounds.Contains(boxCenterInBitmapProjectionPixels)) continue;
						}
						// The lock keeps any other code that locks the same Bitmap from using it
						// during this draw.
						lock (bmp) DrawImage(terrainLayerGraphics, boxCenterInBitmapProjectionPixels, new SizeF(boxActualSize, boxActualSize), layerRotationDegreesClamped, bmp);
						
						// Checked after each tile, so a cancelled layer is left partly drawn and
						// the caller gets Invalid.
						if (cancellationToken.IsCancellationRequested) { // Stop rendering if a new render request is received
							return DrawTerrainLayerResult.Cancelled;
						}
					}
				}
			}

			if (!isComplete)
				return DrawTerrainLayerResult.Completed;

			return DrawTerrainLayerResult.CompletedWithAllTiles;
		}

		private void DrawImage(Graphics graphics, PointF centre, SizeF size, float rotation, Image image)
		{
			Matrix oldTransform = graphics.Transform;

			// Centres the image on the origin and rotates by -rotation, the same sense as
			// RotatePoint, then puts back the earlier transform.
			graphics.TranslateTransform(centre.X, centre.Y);
			graphics.RotateTransform(-rotation);

			RectangleF drawBounds = new RectangleF(-size.Width / 2, -size.Height / 2, size.Width, size.Height);
			try
			{
				graphics.DrawImage(image, drawBounds);
			}
			catch (InvalidOperationException)
			{
				// Transformation matrix is singular so imge cannot be drawn. Never let this stop terrain drawing though.
			}
			catch (ArgumentException ex)
			{
				// Wraps the error with the draw bounds to help find bad geometry.
				throw new Exception("Exception while drawing terrain image at " + drawBounds.ToString(), ex);
			}
			graphics.Transform = oldTransform;
		}

		void OnChartRendererChanged(object sender, EventArgs e)
		{
			// The placeholder's colours come from the chart style, so a style change drops it and
			// invalidates the layer.
			if (emptyImage != null) {
				emptyImage.Dispose();
				emptyImage = null;
			}
			terrainLayerStatus = TerrainLayerStatus.Invalid;
		}

		Bitmap GetEmptyImage(Color landFillColor) {
			// Built once and cached, so the landFillColor of later calls is ignored until
			// OnChartRendererChanged or ClearCaches drops the image.
			if (emptyImage == null) {
				//Fill empty image with colours
				int color1 = ColorUtility.GetRawColor(landFillColor);
				int color2 = ColorUtility.GetRawColor(ColorUtility.AdjustColorBrightness(landFillColor, -10));

				int width = 300 / TerrainDrawingMetrics.boxSize + 1;
				int height = 300 / TerrainDrawingMetrics.boxSize + 1;
				emptyImage = MemoryBitmap.Create(width, height);

				unsafe
				{
					using (MemoryBitmapData data = emptyImage.LockBits()) {
						int* pixels = (int*)(void*)data.Scan0;
						int stride = width;

						for (int y = 0; y < height; y++) {
							int rowValue = y / 15;
							for (int x = 0; x < width; x++) {
								// Makes a checkerboard of 15-pixel cells using the fill colour and
								// a shade 10 darker. For example, pixel (20, 5) lies in odd column
								// 1 and even row 0, so it gets the darker colour.
								if (x / 15 % 2 == 1) {
									pixels[y * stride + x] = rowValue % 2 == 1 ? color1 : color2;
								}
								else {
									pixels[y * stride + x] = rowValue % 2 == 1 ? color2 : color1;
								}
							}
						}
					}
				}
			}
			return emptyImage.Bitmap;
		}

		RectangleF AdjustRectangleForRotation(RectangleF bounds, float rotation) {
			// Rotates the four corners about the centre and returns their axis-aligned bounding
			// box; for example, a 100 by 50 rectangle at 90 degrees becomes 50 by 100 with the
			// same centre.
			PointF centrePoint = new PointF(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
			PointF topLeft = new PointF(bounds.X, bounds.Y);
			PointF bottomRight = new PointF(bounds.Right, bounds.Bottom);
			PointF topRight = new PointF(bounds.Right, bounds.Y);
			PointF bottomLeft = new PointF(bounds.X, bounds.Bottom);

			topLeft = RotatePoint(topLeft, centrePoint, rotation);
			bottomRight = RotatePoint(bottomRight, centrePoint, rotation);
			topRight = RotatePoint(topRight, centrePoint, rotation);
			bottomLeft = RotatePoint(bottomLeft, centrePoint, rotation);

			float x = Math.Min(Math.Min(Math.Min(topLeft.X, bottomRight.X), topRight.X), bottomLeft.X);
			float y = Math.Min(Math.Min(Math.Min(topLeft.Y, bottomRight.Y), topRight.Y), bottomLeft.Y);
			float xBottom = Math.Max(Math.Max(Math.Max(topLeft.X, bottomRight.X), topRight.X), bottomLeft.X);
			float yBottom = Math.Max(Math.Max(Math.Max(topLeft.Y, bottomRight.Y), topRight.Y), bottomLeft.Y);

			return new RectangleF(x, y, xBottom - x, yBottom - y);
		}

		PointF RotatePoint(PointF point, PointF origin, float rotation) {
			// Negating the angle makes positive degrees turn counterclockwise on a y-down screen:
			// at 90, an offset of (1, 0) becomes (0, -1), pointing up.
			rotation = rotation * (float)(Math.PI / -180);
			double x = origin.X + (Math.Cos(rotation) * (point.X - origin.X) - Math.Sin(rotation) * (point.Y - origin.Y));
			double y = origin.Y + (Math.Sin(rotation) * (point.X - origin.X) + Math.Cos(rotation) * (point.Y - origin.Y));
			return new PointF((float)x, (float)y);
		}

		private TerrainTileEngine tileEngine;
		private object sync = new object();
		
		/// <summary>
		/// If not null, the render type we're doing right now
		/// </summary>
		private TerrainRenderType currentRenderType;

		private MemoryBitmap renderAheadBitmap;

		private Rectangle wholeScreenBounds;

		/// <summary>
		/// Holds the clone taken in PrepareForMainRender, which sizes and places the primary layer.
		/// </summary>
		private MercatorProjection projection;
		/// <summary>
		/// Set when a request arrives during a primary render and acted on in OnAfterRender.
		/// </summary>
		bool pendingInvalidation, pendingCacheClearance;

		/// <summary>
		/// Invalid, Valid (drawn with placeholders) or ValidAndComplete; only ValidAndComplete
		/// survives OnAfterRender.
		/// </summary>
		private TerrainLayerStatus terrainLayerStatus;
		private ChartRenderer chartRenderer;
		private MemoryBitmap emptyImage;
		private Bitmap terrainLayer;
		private TextureBrush screenBrush;
	}

	/// <summary>
	/// Base for terrain colouring that can change at run time; subclasses map elevation to colour
	/// and call OnTilesNeedRedrawing to tell listeners to redraw.
	/// </summary>
	internal abstract class DynamicTerrainBase
	{
		public event EventHandler TilesNeedRedrawing;

		public abstract System.Drawing.Color GetTerrainColor(float terrainElevation);

		public abstract int CacheToken { get; }
		
		protected virtual void OnTilesNeedRedrawing(EventArgs e)
		{
			// Raises the event only when there are subscribers.
			if (TilesNeedRedrawing != null)
				TilesNeedRedrawing(this, e);
		}
	}
}
