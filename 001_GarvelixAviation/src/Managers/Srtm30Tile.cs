namespace Garvelix.Aviation.Managers
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Garvelix.Mapping;

	// Represents an SRTM30 tile, which covers 50 degrees of latitude and 40 degrees of longitude, at 30 arc seconds of arc (a 4800x6000 grid).
	internal class Srtm30Tile
	{
		const int ROWS = 6000;
		const int COLS = 4800;
		const int CACHESIZE = 5000;

		private Stream stream;
		private int tileX;
		private int tileY;

		private Dictionary<int, short> elevationCache;

		public Srtm30Tile(Stream stream, int tileX, int tileY)
		{
			this.stream = stream;
			this.tileX = tileX;
			this.tileY = tileY;
			elevationCache = new Dictionary<int, short>();
		}

		public Stream Stream
		{
			get
			{
				return stream;
			}
		}

		public double GetInterpolatedElevationMetres(EarthPosition position)
		{
			// 120 samples per degree. For example, longitude 10.5 on a tile starting at -20 gives
			// (30.5 / 40) * 4800 = 3660.
			double rawX = (position.LongitudeInDegrees - tileX) / 40 * 4800;
			// Rows count southward from the tile's northern edge, tileY.
			double rawY = (tileY - position.LatitudeInDegrees) / 50 * 6000;
			int x = (int)rawX;
			int y = (int)rawY;
			int y2 = y + 1;		// Bilinear interpolation parameters.

			double dx = rawX - x;
			double dy = rawY - y;

			short val11;
			short val21;
			short val12;
			short val22;

			// First, get the four corners for the interpolation

			try
			{
				// Any read failure, such as a position outside the file, yields NaN rather than an
				// exception.
				GetDoubleElevationMetresCore(x, y, out val11, out val21);

				// The Y coordinate may lie on the overflow row, which is not present in the edge tile.
				// If this is the case then just use the entire bottom row instead.

				if (y2 == ROWS)
				{
					val22 = val11;
					val12 = val21;
				}
				else
				{
					GetDoubleElevationMetresCore(x, y2, out val22, out val12);
				}
			}
			catch
			{
				return double.NaN;
			}

			// -32768 marks a void sample. Any void corner voids the interpolated result.
			if (val11 == -32768 || val21 == -32768 || val12 == -32768 || val22 == -32768)
			{
				return double.NaN;
			}

			// Then do the bilinear interpolation from those four values.

			double inter1 = val11 + dx * (val21 - val11);
			double inter2 = val22 + dx * (val12 - val22);

			double elevation = inter1 + dy * (inter2 - inter1);

			return elevation;
		}

		private void GetDoubleElevationMetresCore(int x, int y, out short elev1, out short elev2)
		{
			// Two bytes per sample, row-major, with 4800 samples per row.
			int adjust = y * COLS * 2 + x * 2;

			byte[] buffer = new byte[4];

			stream.Seek(adjust, SeekOrigin.Begin);
			stream.Read(buffer, 0, buffer.Length);

			elev1 = SwapByteOrder(BitConverter.ToInt16(buffer, 0));

			// On the last column the second sample would belong to the next row, so the first one
			// is repeated.
			if (x == COLS - 1)
			{
				elev2 = elev1;
				return;
			}

			elev2 = SwapByteOrder(BitConverter.ToInt16(buffer, 2));
		}

		/// <summary>
		/// Converts the region into clamped row and column ranges. Regions partly off the tile are
		/// clipped to its edge, and the lengths are always at least 1.
		/// </summary>
		private void GetRegionParameters(SphereRegion region, out int yTop, out int yLength, out int xLeft, out int xLength)
		{
			yTop = (int)((tileY - region.FurthestNorth) / 50 * 6000);
			yTop = Math.Min(Math.Max(yTop, 0), ROWS - 1);

			int yBottom = (int)((tileY - region.FurthestSouth) / 50 * 6000);
			yBottom = Math.Min(Math.Max(yBottom, 0), ROWS - 1);
			
			yLength = (yBottom - yTop) + 1;

			xLeft = (int)((region.LongitudeStart - tileX) / 40 * 4800);
			xLeft = Math.Min(Math.Max(xLeft, 0), COLS - 1);

			int xRight = (int)((region.LongitudeStart + region.LongitudeSpan - tileX) / 40 * 4800);
			xRight = Math.Min(Math.Max(xRight, 0), COLS - 1);
			
			xLength = (xRight - xLeft) + 1;
		}

		/// <summary>
		/// Returns NaN if the block has only voids or if any row fails to read.
		/// </summary>
		public float GetMaximumElevationMetres(SphereRegion region)
		{
			int addressTop;
			int addressHeight;
			int addressLeft;
			int addressWidth;

			GetRegionParameters(region, out addressTop, out addressHeight, out addressLeft, out addressWidth);

			float result = float.NaN;

			for (int y = 0; y < addressHeight; y++)
			{
				short[] elevs = LoadCachedRow(y + addressTop, addressLeft, addressWidth);

				if (elevs == null)
				{
					return float.NaN;
				}

				foreach (short elev in elevs)
				{
					if (elev != -32768)
					{
						if (float.IsNaN(result))
						{
							result = elev;
						}
						else
						{
							if (elev > result)
							{
								result = elev;
							}
						}
					}
				}
			}

			return result;
		}

		internal Srtm30CachedTile CacheBlock(SphereRegion region)
		{
			int yTop;
			int yLength;
			int xLeft;
			int xLength;
			GetRegionParameters(region, out yTop, out yLength, out xLeft, out xLength);

			Srtm30CachedTile result = new Srtm30CachedTile(this)
			{
				StartXPos = xLeft,
				XLength = xLength,
				StartYPos = yTop,
				YLength = yLength
			};

			result.RowData = new short[result.YLength][];

			for (int j = 0; j < result.RowData.Length; j++)
			{
				result.RowData[j] = LoadCachedRow(j + yTop, xLeft, xLength);
			}

			return result;
		}

		/// <summary>
		/// Returns null on any read failure; callers treat null as no data.
		/// </summary>
		private short[] LoadCachedRow(int y, int x, int xLength)
		{
			try
			{
				int adjust = y * COLS * 2 + x * 2;

				stream.Seek(adjust, SeekOrigin.Begin);

				byte[] buffer = new byte[xLength * 2];

				stream.Read(buffer, 0, buffer.Length);

				short[] elevs = new short[buffer.Length / 2];
				// BlockCopy keeps the file's big-endian byte order, so each value must be swapped
				// afterwards.
				Buffer.BlockCopy(buffer, 0, elevs, 0, buffer.Length);

				for (int i = 0; i < elevs.Length; i++)
				{
					elevs[i] = SwapByteOrder(elevs[i]);
				}
				return elevs;
			}
			catch
			{
				return null;
			}
		}

		public double GetElevationMetres(EarthPosition position)
		{
			double x = (position.LongitudeInDegrees - tileX) / 40 * 4800;
			double y = (tileY - position.LatitudeInDegrees) / 50 * 6000;

			// Nearest sample, not interpolation. The result is in metres.
			int x1 = (int)Math.Round(x);
			int y1 = (int)Math.Round(y);

			// If we are on the right-most meridian then bring us back in line so that we don't
			// go onto another tile looking for the data.

			if (x1 == COLS)
			{
				x1--;
			}

			if (y1 == ROWS)
			{
				y1--;
			}

			int val = GetElevationMetresCore(x1, y1);

			if (val != -32768)
			{
				return val;
			}

			return double.NaN;
		}

		private short GetElevationMetresCore(int x, int y)
		{
			int adjust = y * COLS * 2 + x * 2;
			short result;

			// The byte offset serves as the cache key.
			if (elevationCache.TryGetValue(adjust, out result))
			{
				return result;
			}

			byte[] buffer = new byte[2];
			
			try
			{
				// The SRTM files are stored in big-endian format, hence the use of SwapByteOrder.

				stream.Seek(adjust, SeekOrigin.Begin);
				stream.Read(buffer, 0, buffer.Length);
			}
			catch
			{
				return -32768;
			}

			result = SwapByteOrder(BitConverter.ToInt16(buffer, 0));
			
			try
			{
				elevationCache[adjust] = result;
			}
			catch (OutOfMemoryException)
			{
				elevationCache.Clear();
			}

			// Whole cache is dropped once it exceeds 5000 entries, which bounds memory with no
			// eviction order.
			if (elevationCache.Count > CACHESIZE)
			{
				elevationCache.Clear();
			}
			
			return result;
		}

		private static short SwapByteOrder(short i)
		{
			// Swaps the two bytes, e.g. 0x0102 becomes 0x0201. The mask after the shift drops sign
			// extension.
			return (short)(((i & 0xFF) << 0x08) | (i >> 0x08 & 0xFF));
		}
		
		/// <summary>
		/// In-memory copy of a rectangular block of rows. Positions outside that block throw an
		/// IndexOutOfRange exception instead of returning NaN.
		/// </summary>
		internal class Srtm30CachedTile
		{
			private Srtm30Tile tile;

			public int StartYPos;
			public int YLength;
			public int StartXPos;
			public int XLength;
			public short[][] RowData;
			
			public Srtm30CachedTile(Srtm30Tile tile)
			{
				this.tile = tile;
			}

			public double GetElevationMetres(EarthPosition position)
			{
				double x = (position.LongitudeInDegrees - tile.tileX) / 40 * 4800;
				double y = (tile.tileY - position.LatitudeInDegrees) / 50 * 6000;
	
				int x1 = (int)Math.Round(x);
				int y1 = (int)Math.Round(y);
	
				// If we are on the right-most meridian then bring us back in line so that we don't
				// go onto another tile looking for the data.
	
				if (x1 == (StartXPos + XLength))
				{
					x1--;
				}

				if (y1 == (StartYPos + YLength))
				{
					y1--;
				}

				short[] row = RowData[y1 - StartYPos];

				short val = row[x1 - StartXPos];

				if (val != -32768)
				{
					return val;
				}
	
				return double.NaN;
			}
	
			public double GetInterpolatedElevationMetres(EarthPosition position)
			{
				double rawX = (position.LongitudeInDegrees - tile.tileX) / 40 * 4800;
				double rawY = (tile.tileY - position.LatitudeInDegrees) / 50 * 6000;
	
				int x = (int)rawX;
				int y = (int)rawY;
				
				// Bilinear interpolation parameters.
				
				double dx  = rawX - x;
				double dy  = rawY - y;
	
				// First, get the four corners for the interpolation
				
				short val11;
				short val21;

				GetDoubleElevationMetresCore(x, y, out val11, out val21);
	
				// The Y coordinate may lie on the overflow row, which is not present in the edge tile.
				// If this is the case then just use the entire bottom row instead.

				short val22;
				short val12;

				// On the block's last row, that row is reused for the lower corners.
				if (y == (StartYPos + YLength - 1))
				{
					val22 = val11;
					val12 = val21;
				}
				else
				{
					GetDoubleElevationMetresCore(x, y + 1, out val22, out val12);
				}
				
				if (val11 == -32768 || val21 == -32768 || val12 == -32768 || val22 == -32768)
				{
					return double.NaN;
				}
	
				// Then do the bilinear interpolation from those four values.

				double inter1 = val11 + dx * (val21 - val11);
				double inter2 = val22 + dx * (val12 - val22);
				
				double elevation = inter1 + dy * (inter2 - inter1);
	
				return elevation;
			}

			private void GetDoubleElevationMetresCore(int x, int y, out short elev1, out short elev2)
			{
				short[] row = RowData[y - StartYPos];

				elev1 = row[x - StartXPos];

				if (x == StartXPos + XLength - 1)
				{
					elev2 = elev1;
					return;
				}

				elev2 = row[x + 1 - StartXPos];
			}
		}
	}
}
