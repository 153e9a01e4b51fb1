namespace Garvelix.Aviation.Managers
{
	using System;
	using System.IO;
	using Garvelix.Mapping;

	// Represents an SRTM3 tile, which covers 1 degree of latitude and 1 degree of longitude, at 3 arc seconds of latitude and longitude (a 1201x1201 grid).
	internal class Srtm3Tile : IDisposable
	{
		private Stream stream;
		private int tileX;
		private int tileY;

		/// <summary>
		/// 1201 samples per side, so neighbouring 1-degree tiles share an edge row and column.
		/// </summary>
		const int ROWS = 1201;
		const int COLS = 1201;

		private object streamLock = new object();

		public Srtm3Tile(Stream stream, int tileX, int tileY)
		{
			this.stream = stream;
			this.tileX = tileX;
			this.tileY = tileY;
		}
		
		public void Dispose()
		{
			lock (streamLock)
			{
				stream.Dispose();
			}
		}

		public double GetInterpolatedElevationMetres(EarthPosition position)
		{
			double rawX = (position.LongitudeInDegrees - tileX) * 1200;
			// Unlike SRTM30, y counts northward from the tile's southern edge, so file offsets
			// reverse the row.
			double rawY = (position.LatitudeInDegrees - tileY) * 1200;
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

			double inter1;
			double inter2;

			// Then do the bilinear interpolation from those four values.
			// If one value of a row is -32768, the other value of that row is used.
			// If both values of a row are -32768, only the other row is used,
			// and if both rows are unobtainable the result is NaN.

			if (val11 == -32768 && val21 == -32768) // Both corners of the first row are unobtainable.
			{
				inter1 = double.NaN;
			}
			else if (val11 == -32768)
			{
				inter1 = val21;
			}
			else if (val21 == -32768)
			{
				inter1 = val11;
			}
			else
			{
				inter1 = val11 + dx * (val21 - val11);
			}


			if (val12 == -32768 && val22 == -32768) // Both corners of the second row are unobtainable.
			{
				inter2 = double.NaN;
			}
			else if (val12 == -32768)
			{
				inter2 = val22;
			}
			else if (val22 == -32768)
			{
				inter2 = val12;
			}
			else
			{
				inter2 = val22 + dx * (val12 - val22);
			}

			double elevation;

			if (double.IsNaN(inter1) && double.IsNaN(inter2))
			{
				elevation = double.NaN;
			}
			else if (double.IsNaN(inter1))
			{
				elevation = inter2;
			}
			else if (double.IsNaN(inter2))
			{
				elevation = inter1;
			}
			else
			{
				elevation = inter1 + dy * (inter2 - inter1);
			}

			return elevation;
		}

		private void GetDoubleElevationMetresCore(int x, int y, out short elev1, out short elev2)
		{
			// The rows are stored from north to south, so the row index is reversed
			int adjust = (ROWS - 1 - y) * COLS * 2 + x * 2;

			byte[] buffer = new byte[4];

			lock (streamLock)
			{
				stream.Seek(adjust, SeekOrigin.Begin);
				stream.Read(buffer, 0, buffer.Length);
			}

			elev1 = SwapByteOrder(BitConverter.ToInt16(buffer, 0));

			if (x == COLS - 1)
			{
				elev2 = elev1;
			}
			else
			{
				elev2 = SwapByteOrder(BitConverter.ToInt16(buffer, 2));
			}

			// -9999 becomes 0 here for interpolation, but GetElevationMetresCore turns it into a
			// void instead.
			if (elev1 == -9999) // Sometimes anomalous elevations exist in the {3|30}" DEMs, which we will return as a null elevation (0 feet).
			{
				elev1 = 0;
			}

			if (elev2 == -9999)
			{
				elev2 = 0;
			}
		}

		internal Srtm3CachedTile CacheBlock(SphereRegion region)
		{
			int yTop = (int)((region.FurthestNorth - tileY) * 1200);
			yTop = Math.Min(Math.Max(yTop, 0), ROWS - 1);

			int yBottom = (int)((region.FurthestSouth - tileY) * 1200);
			yBottom = Math.Min(Math.Max(yBottom, 0), ROWS - 1);

			// yTop is the northern row and has the larger index, so the subtraction order is
			// reversed from SRTM30.
			int yLength = (yTop - yBottom) + 1;

			int xLeft = (int)((region.LongitudeStart - tileX) * 1200);
			xLeft = Math.Min(Math.Max(xLeft, 0), COLS - 1);

			int xRight = (int)((region.LongitudeStart + region.LongitudeSpan - tileX) * 1200);
			xRight = Math.Min(Math.Max(xRight, 0), COLS - 1);

			int xLength = (xRight - xLeft) + 1;

			Srtm3CachedTile result = new Srtm3CachedTile(this)
			{
				StartXPos = xLeft,
				XLength = xLength,
				StartYPos = yBottom,	// Reversing the direction of the SRTM3 stream means we start at the bottom row...
				YLength = yLength
			};

			result.RowData = new short[result.YLength][];

			lock (streamLock)
			{
				try
				{
					for (int j = 0; j < result.RowData.Length; j++)
					{
						result.RowData[j] = LoadCachedRow(j + yBottom, xLeft, xLength);
					}
				}
				catch
				{
					// A partial read discards the whole block and returns null.
					return null;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Callers must hold streamLock, because this seeks the shared stream.
		/// </summary>
		private short[] LoadCachedRow(int y, int x, int xLength)
		{
			int adjust = (ROWS - 1 - y) * COLS * 2 + x * 2; // The row index is reversed, as the rows are stored from north to south.

			stream.Seek(adjust, SeekOrigin.Begin);

			byte[] buffer = new byte[xLength * 2];

			stream.Read(buffer, 0, buffer.Length);

			short[] result = new short[buffer.Length / 2];
			Buffer.BlockCopy(buffer, 0, result, 0, buffer.Length);

			for (int i = 0; i < result.Length; i++)
			{
				result[i] = SwapByteOrder(result[i]);
			}

			return result;
		}

		public double GetElevationMetres(EarthPosition position)
		{
			double x = (position.LongitudeInDegrees - tileX) * 1200;
			double y = (position.LatitudeInDegrees - tileY) * 1200;

			// Convert.ToInt32 rounds half to even, which differs from the Math.Round used in the
			// cached tile.
			int x1 = Convert.ToInt32(x);
			int y1 = Convert.ToInt32(y);

			int val = GetElevationMetresCore(x1, y1);

			if (val != -32768)
			{
				return val;
			}

			return double.NaN;
		}

		private short GetElevationMetresCore(int x, int y)
		{
			int adjust = (ROWS - 1 - y) * COLS * 2 + x * 2;

			byte[] buffer = new byte[2];

			try
			{
				// The SRTM files are stored in big-endian format, hence the use of SwapByteOrder.
				
				lock (this.streamLock)
				{
					stream.Seek(adjust, SeekOrigin.Begin);
					stream.Read(buffer, 0, buffer.Length);
				}
			}
			catch
			{
				return -32768;
			}
			
			short result = SwapByteOrder(BitConverter.ToInt16(buffer, 0));

			if (result == -9999) // Sometimes anomalous elevations exist in the {3|30}" DEMs, which we treat as missing data.
			{
				result = -32768;
			}

			return result;
		}
		
		private static short SwapByteOrder(short i)
		{
			return (short)(((i & 0xFF) << 0x08) | (i >> 0x08 & 0xFF));
		}
		
		internal class Srtm3CachedTile
		{
			private Srtm3Tile tile;

			public int StartYPos;
			public int YLength;
			public int StartXPos;
			public int XLength;
			public short[][] RowData;
			
			public Srtm3CachedTile(Srtm3Tile tile)
			{
				this.tile = tile;
			}

			public double GetElevationMetres(EarthPosition position)
			{
				double x = (position.LongitudeInDegrees - tile.tileX) * 1200;
				double y = (position.LatitudeInDegrees - tile.tileY) * 1200;

				int x1 = (int)Math.Round(x);
				int y1 = (int)Math.Round(y);
	
				// If we are on the right-most meridian then bring us back in line so that we don't
				// go onto another tile looking for the data.
	
				if (x1 == (StartXPos + XLength))
				{
					x1--;
				}
				
				// Row ranges start at the southern row yBottom, so indices here count northward.
				if (y1 == (StartYPos + YLength))
				{
					y1--;
				}
	
				short[] row = RowData[y1 - StartYPos];

				short val = row[x1 - StartXPos];

				if (val != -32768 && val != -9999)
				{
					return val;
				}

				return double.NaN;
			}
	
			public double GetInterpolatedElevationMetres(EarthPosition position)
			{
				double rawX = (position.LongitudeInDegrees - tile.tileX) * 1200;
				double rawY = (position.LatitudeInDegrees - tile.tileY) * 1200;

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

				if (y == (StartYPos + YLength - 1))
				{
					val22 = val11;
					val12 = val21;
				}
				else
				{
					GetDoubleElevationMetresCore(x, y + 1, out val22, out val12);
				}

				double inter1;
				double inter2;
	
				// Then do the bilinear interpolation from those four values.
				// If one value of a row is -32768, the other value of that row is used.
				// If both values of a row are -32768, only the other row is used,
				// and if both rows are unobtainable the result is NaN.

				if (val11 == -32768 && val21 == -32768) // Both corners of the first row are unobtainable.
				{
					inter1 = double.NaN;
				}
				else if (val11 == -32768)
				{
					inter1 = val21; 
				}
				else if (val21 == -32768)
				{
					inter1 = val11;
				}
				else
				{
					inter1 = val11 + dx * (val21 - val11);
				}
				
				
				if (val12 == -32768 && val22 == -32768) // Both corners of the second row are unobtainable.
				{
					inter2 = double.NaN;
				}
				else if (val12 == -32768)
				{
					inter2 = val22;
				}
				else if (val22 == -32768)
				{
					inter2 = val12;
				}
				else
				{
					inter2 = val22 + dx * (val12 - val22);
				}
				
				double elevation;
				
				if (double.IsNaN(inter1) && double.IsNaN(inter2))
				{
					elevation = double.NaN;
				}
				else if (double.IsNaN(inter1))
				{
					elevation = inter2;
				}
				else if (double.IsNaN(inter2))
				{
					elevation = inter1;
				}
				else
				{
					elevation = inter1 + dy * (inter2 - inter1);
				}
				
				return elevation;
			}

			private void GetDoubleElevationMetresCore(int x, int y, out short elev1, out short elev2)
			{
				short[] row = RowData[y - StartYPos];

				elev1 = row[x - StartXPos];

				if (elev1 == -9999)
				{
					elev1 = 0;
				}

				if (x == StartXPos + XLength - 1)
				{
					elev2 = elev1;
					return;
				}

				elev2 = row[x + 1 - StartXPos];

				if (elev2 == -9999)
				{
					elev2 = 0;
				}
			}
		}
	}
}
