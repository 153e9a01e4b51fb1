/*
 * Reads elevations in metres from one SRTM30 tile of 6000 rows by 4800 columns of 16-bit samples,
 * stored row by row. The tile covers 40 degrees of longitude and 50 of latitude from its
 * north-west corner (tileX, tileY). Single lookups seek into the stream. Region queries clip the
 * region to sample indices and read whole row spans into arrays rented from the ArrayCache. Those
 * spans are either scanned for a maximum or kept in a Srtm30CachedTile for in-memory lookups. The
 * value -32768 means no data and is reported as NaN.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers;

internal class Srtm30Tile
{
	/// <summary>
	/// Holds a rectangle copied from the tile: YLength rows from StartYPos and XLength columns from
	/// StartXPos, stored row-major in RowData. Srtm30CachedBlock.Dispose hands RowData back to the
	/// ArrayCache.
	/// </summary>
	internal class Srtm30CachedTile
	{
		private Srtm30Tile tile;

		public int StartYPos;
		public int YLength;

		public int StartXPos;
		public int XLength;

		public short[] RowData;

		public Srtm30CachedTile(Srtm30Tile tile)
		{
			this.tile = tile;
		}

		public double GetElevationMetres(EarthPosition position)
		{
			// Uses the tile's mapping of 4800 columns per 40 degrees and 6000 rows per 50, which
			// is 120 samples per degree. For example, 10 degrees east of tileX is column 1200.
			double xpos = (position.LongitudeInDegrees - tile.tileX) / 40 * 4800;
			double ypos = (tile.tileY - position.LatitudeInDegrees) / 50 * 6000;

			int intxpos = (int)Math.Round(xpos);
			int intypos = (int)Math.Round(ypos);

			// A position on the east or south edge of the rectangle can round to one past its last
			// column or row, so it is stepped back onto the edge.
			if (intxpos == StartXPos + XLength)
				intxpos--;

			if (intypos == StartYPos + YLength)
				intypos--;

			short val = RowData[GetIndexInRowData(intxpos, intypos)];
			return val == -32768 ? double.NaN : (double)val;
		}

		private int GetIndexInRowData(int xPos, int yPos)
		{
			int yDataPos = yPos - StartYPos;
			int xDataPos = xPos - StartXPos;
			// With StartXPos 100, StartYPos 10 and XLength 50, sample (130, 12) is at index 2 * 50
			// + 30 = 130.
			return yDataPos * XLength + xDataPos;
		}

		public double GetInterpolatedElevationMetres(Garvelix.Mapping.EarthPosition position)
		{
			double xpos = (position.LongitudeInDegrees - tile.tileX) / 40f * 4800f;
			double ypos = (tile.tileY - position.LatitudeInDegrees) / 50f * 6000f;

			int intxpos = (int)xpos;
			int intypos = (int)ypos;

			double xfrac = xpos - intxpos;
			double yfrac = ypos - intypos;

			short elev1;
			short elev2;

			GetDoubleElevationMetresCore(intxpos, intypos, out elev1, out elev2);
			short elev3;
			short elev4;
			// The last cached row has no row below it, so the top pair is reused and yfrac has no
			// effect.
			if (intypos == StartYPos + YLength - 1)
			{
				elev4 = elev1;
				elev3 = elev2;
			}
			else
				GetDoubleElevationMetresCore(intxpos, intypos + 1, out elev4, out elev3);

			if (elev1 == -32768 || elev2 == -32768 || elev3 == -32768 || elev4 == -32768)
				return double.NaN;
			else
			{
				// Bilinear blend, where elev1 and elev2 are the left and right samples of row
				// intypos and elev4 and elev3 are those of the next row. With 100, 200, 300, 400,
				// xfrac 0.25 and yfrac 0.5, top is 125, bottom is 325 and the result is 225.
				double top = elev1 + (xfrac * (elev2 - elev1));
				double bottom = elev4 + (xfrac * (elev3 - elev4));
				double val = top + yfrac * (bottom - top);

				return val;
			}
		}

		private void GetDoubleElevationMetresCore(int x, int y, out short elev1, out short elev2)
		{
			int index = GetIndexInRowData(x, y);
			elev1 = RowData[index];

			if (x == StartXPos + XLength - 1)
				elev2 = elev1;
			else
				elev2 = RowData[index + 1];
		}
	}

	private const int ROWS = 6000;
	private const int COLS = 4800;
	private const int CACHESIZE = 5000;


	/// <summary>
	/// Every read on this tile shares this buffer and the stream position, and Srtm30Dem makes each
	/// call on a tile while holding its syncRoot lock.
	/// </summary>
	private byte[] readCache = new byte[4];
	private Stream stream;
	private int tileX;
	private int tileY;
	private ArrayCache<short> shortArrayCache;

	private Dictionary<int, short> elevationCache;

	public Srtm30Tile(Stream stream, int tileX, int tileY, ArrayCache<short> shortArrayCache)
	{
		this.stream = stream;
		this.tileX = tileX;
		this.tileY = tileY;
		this.shortArrayCache = shortArrayCache;

		this.elevationCache = new Dictionary<int, short>();
	}

	public Stream Stream
	{
		get { return this.stream; }
	}

	public double GetInterpolatedElevationMetres(Garvelix.Mapping.EarthPosition position)
	{
		double xpos = (position.LongitudeInDegrees - tileX) / 40f * 4800f;
		double ypos = (tileY - position.LatitudeInDegrees) / 50f * 6000f;

		int intxpos = (int)xpos;
		int intypos = (int)ypos;

		int intypos2 = intypos + 1;

		double xfrac = xpos - intxpos;
		double yfrac = ypos - intypos;

		short elev1;
		short elev2;
		short elev3;
		short elev4;
		try
		{
			this.GetDoubleElevationMetresCore(intxpos, intypos, out elev1, out elev2);

			// Row 5999 is the last row, so at the southern edge the top pair is reused. Any
			// exception from the reads yields NaN.
			if (intypos2 == Srtm30Tile.ROWS)
			{
				elev4 = elev1;
				elev3 = elev2;
			}
			else
				GetDoubleElevationMetresCore(intxpos, intypos2, out elev4, out elev3);
		}
		catch
		{
			return double.NaN;
		}

		if (elev1 == -32768 || elev2 == -32768 || elev3 == -32768 || elev4 == -32768)
			return double.NaN;

		double top = elev1 + (xfrac * (elev2 - elev1));
		double bottom = elev4 + (xfrac * (elev3 - elev4));
		double val = top + yfrac * (bottom - top);

		return val;
	}

	private void GetDoubleElevationMetresCore(int x, int y, out short elev1, out short elev2)
	{
		// Each sample takes two bytes, so row 3000, column 1200 is at 3000 * 9600 + 2400 =
		// 28,802,400. Four bytes are read to get this sample and its east neighbour with one seek.
		int offset = (y * COLS * 2) + (x * 2);
		stream.Seek(offset, SeekOrigin.Begin);
		stream.Read(readCache, 0, 4);
		elev1 = SwapByteOrder(BitConverter.ToInt16(readCache, 0));

		if (x == 4799)
			elev2 = elev1;
		else
			elev2 = SwapByteOrder(BitConverter.ToInt16(readCache, 2));
	}

	private void GetRegionParameters(SphereRegion region, out int yTop, out int yLength, out int xLeft, out int xLength)
	{
		// Converts the region bounds to inclusive sample indices clamped into the tile. For a tile
		// at (-180, 90) and a region from 65 down to 60 degrees north, yTop is 3000, yBottom is
		// 3600 and yLength is 601.
		yTop = (int)((this.tileY - region.FurthestNorth) / 50 * 6000);
		yTop = Math.Min(Math.Max(yTop, 0), ROWS - 1);
		int yBottom = (int)((this.tileY - region.FurthestSouth) / 50 * 6000);
		yBottom = Math.Min(Math.Max(yBottom, 0), ROWS - 1);
		yLength = yBottom - yTop + 1;

		xLeft = (int)((region.LongitudeStart - this.tileX) / 40 * 4800);
		xLeft = Math.Min(Math.Max(xLeft, 0), COLS - 1);
		int xRight = (int)((region.LongitudeStart + region.LongitudeSpan - this.tileX) / 40 * 4800);
		xRight = Math.Min(Math.Max(xRight, 0), COLS - 1);
		xLength = xRight - xLeft + 1;
	}

	public float GetMaximumElevationMetres(SphereRegion region)
	{
		GetRegionParameters(region, out var yTop, out var yLength, out var xLeft, out var xLength);

		short[] x = this.shortArrayCache.Rent(xLength);

		float max = float.NaN;
		for (int y = 0; y < yLength; y++)
		{
			try
			{
				LoadCachedRow(y + yTop, xLeft, xLength, x, 0);
			}
			catch
			{
				return float.NaN;
			}

			for (int xi = 0; xi < xLength; xi++)
			{
				short elev = x[xi];

				// No-data samples are skipped, so the result stays NaN when every sample in the
				// region is missing.
				if (elev == -32768)
					continue;

				if (float.IsNaN(max))
					max = elev;
				else if (elev > max)
					max = elev;
			}
		}
		this.shortArrayCache.Return(x);
		return max;
	}

	internal Srtm30CachedTile CacheBlock(SphereRegion region)
	{
		GetRegionParameters(region, out var yTop, out var yLength, out var xLeft, out var xLength);

		Srtm30CachedTile result = new Srtm30Tile.Srtm30CachedTile(this);
		result.StartXPos = xLeft;
		result.XLength = xLength;
		result.StartYPos = yTop;
		result.YLength = yLength;

		result.RowData = this.shortArrayCache.Rent(xLength * yLength);

		try
		{
			for (int y = 0; y < result.YLength; y++)
				LoadCachedRow(y + yTop, xLeft, xLength, result.RowData, y);
		}
		catch
		{
			return null;
		}
		return result;
	}

	private void LoadCachedRow(int y, int x, int xLength, short[] rowData, int rowIndex)
	{
		int offset = (y * COLS * 2) + x * 2;
		this.stream.Seek(offset, SeekOrigin.Begin);
		if (this.readCache.Length < xLength * 2)
			this.readCache = new byte[xLength * 2];
		this.stream.Read(this.readCache, 0, xLength * 2);
		// The raw bytes are copied straight into the shorts, and each short is then swapped into
		// host order.
		Buffer.BlockCopy(readCache, 0, rowData, rowIndex * xLength * 2, xLength * 2);

		for (int i = rowIndex * xLength; i < rowIndex * xLength + xLength; i++)
			rowData[i] = SwapByteOrder(rowData[i]);
	}


	public double GetElevationMetres(EarthPosition position)
	{
		double xpos = (position.LongitudeInDegrees - this.tileX) / 40 * 4800;
		double ypos = (this.tileY - position.LatitudeInDegrees) / 50 * 6000;

		int intxpos = (int)Math.Round(xpos);
		int intypos = (int)Math.Round(ypos);

		// Rounding at the eastern edge can give column 4800, one past the last, so it is pulled
		// back.
		if (intxpos == COLS)
			intxpos--;

		int val = this.GetElevationMetresCore(intxpos, intypos);
		return val == -32768 ? double.NaN : val;
	}

	private short GetElevationMetresCore(int x, int y)
	{
		int offset = (y * COLS * 2) + (x * 2);

		if (this.elevationCache.TryGetValue(offset, out short result))
			return result;

		try
		{
			this.stream.Seek(offset, SeekOrigin.Begin);
			// A short read counts as no data and is not stored in elevationCache.
			if (this.stream.Read(this.readCache, 0, 2) < 2)
				return -32768;
		}
		catch
		{
			// Ignore errors.
			return -32768;
		}

		result = SwapByteOrder(BitConverter.ToInt16(readCache, 0));

		// Add the value to the cache.
		try
		{
			this.elevationCache[offset] = result;
		}
		catch (System.OutOfMemoryException)
		{
			// Clear the cache if there's not enough memory to add new values.
			elevationCache.Clear();
		}

		// If the cache is large, clear its contents.
		if (elevationCache.Count > CACHESIZE)
			elevationCache.Clear();

		return result;
	}

	/// <summary>
	/// BitConverter.ToInt16 reads in host order while the file stores the high byte first, so the
	/// bytes are swapped. For example, bytes 01 F4 read as 0xF401 become 0x01F4, which is 500. The
	/// mask drops the sign bits that the shift copies in for negative values.
	/// </summary>
	private static short SwapByteOrder(short i)
	{
		return (short)(((i & 0xff) << 8) | ((i >> 8) & 0x00ff));
	}
}
