/*
 * Reads elevations in metres from one SRTM3 tile of 1201 by 1201 16-bit samples, 1200 intervals
 * per degree, whose south-west corner is (tileX, tileY). Sample row y counts north from the
 * southern edge, but the file stores the northern row first, so every offset uses ROWS - 1 - y.
 * Stream reads happen under streamLock. CacheBlock copies a region into a rented array held by
 * Srtm3CachedTile for in-memory lookups. -32768 means no data. -9999 counts as no data for nearest
 * lookups but as 0 in interpolation.
 */
using System;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers;

internal class Srtm3Tile : IDisposable
{
	/// <summary>
	/// Rectangle copied by CacheBlock, row-major in RowData with row 0 at StartYPos, the
	/// southernmost cached row, so the next row lies further north.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Implementation detail that does not need to be publicly visible.")]
	internal class Srtm3CachedTile
	{
		private Srtm3Tile tile;

		public int StartYPos;
		public int YLength;

		public int StartXPos;
		public int XLength;

		public short[] RowData;

		public Srtm3CachedTile(Srtm3Tile tile)
		{
			this.tile = tile;
		}

		public double GetElevationMetres(Garvelix.Mapping.EarthPosition position)
		{
			// There are 1200 intervals per degree on both axes, so half a degree east of tileX is
			// column 600.
			double xpos = (position.LongitudeInDegrees - tile.tileX) * (double)(ROWS - 1);
			double ypos = (position.LatitudeInDegrees - tile.tileY) * (double)(COLS - 1);

			int intxpos = (int)Math.Round(xpos);
			int intypos = (int)Math.Round(ypos);

			// Rounding can land one past the rectangle's east or north edge, and such a position
			// is stepped back onto the edge.
			if (intxpos == StartXPos + XLength)
				intxpos--;

			if (intypos == StartYPos + YLength)
				intypos--;

			short val = RowData[GetIndexInRowData(intxpos, intypos)];
			return val == -32768 || val == -9999 ? double.NaN : (double)val;
		}

		private int GetIndexInRowData(int xPos, int yPos)
		{
			int yDataPos = yPos - StartYPos;
			int xDataPos = xPos - StartXPos;
			return yDataPos * XLength + xDataPos;
		}

		public double GetInterpolatedElevationMetres(Garvelix.Mapping.EarthPosition position)
		{
			double xpos = (position.LongitudeInDegrees - tile.tileX) * (double)(ROWS - 1);
			double ypos = (position.LatitudeInDegrees - tile.tileY) * (double)(COLS - 1);

			int intxpos = (int)xpos;
			int intypos = (int)ypos;

			// Interpolate linearly along the top and bottom edges of the square, then between them, skipping missing samples.

			double xfrac = xpos - intxpos;
			double yfrac = ypos - intypos;

			short elev1;
			short elev2;
			GetDoubleElevationMetresCore(intxpos, intypos, out elev1, out elev2);
			short elev3;
			short elev4;
			// The last cached row has no row further north, so the first pair is reused.
			if (intypos == StartYPos + YLength - 1)
			{
				elev4 = elev1;
				elev3 = elev2;
			}
			else
				GetDoubleElevationMetresCore(intxpos, intypos + 1, out elev4, out elev3);

			double top;
			double bottom;
			// Each pair falls back to whichever sample exists, and the blend then falls back to
			// whichever pair exists. With elev1 missing, elev2 150, elev4 200, elev3 220, xfrac
			// 0.5 and yfrac 0.25, top is 150, bottom is 210 and the result is 165.
			if (elev1 == -32768 && elev2 == -32768)
				top = double.NaN;
			else if (elev1 == -32768)
				top = elev2;
			else if (elev2 == -32768)
				top = elev1;
			else
				top = elev1 + (xfrac * (elev2 - elev1));
			if (elev4 == -32768 && elev3 == -32768)
				bottom = double.NaN;
			else if (elev4 == -32768)
				bottom = elev3;
			else if (elev3 == -32768)
				bottom = elev4;
			else
				bottom = elev4 + (xfrac * (elev3 - elev4));

			double val;
			if (double.IsNaN(top) && double.IsNaN(bottom))
				val = double.NaN;
			else if (double.IsNaN(top))
				val = bottom;
			else if (double.IsNaN(bottom))
				val = top;
			else
				val = top + yfrac * (bottom - top);

			return val;
		}

		private void GetDoubleElevationMetresCore(int x, int y, out short elev1, out short elev2)
		{
			int index = GetIndexInRowData(x, y);
			elev1 = RowData[index];
			// Void markers become 0 here, so interpolation blends them in as 0 metres instead of
			// skipping them.
			if (elev1 == -9999)
				elev1 = 0;

			if (x == StartXPos + XLength - 1)
				elev2 = elev1;
			else
				elev2 = RowData[index + 1];
			if (elev2 == -9999)
				elev2 = 0;
		}
	}

	private const int ROWS = 1201;
	private const int COLS = 1201;

	/// <summary>
	/// Guards the stream position and readCache, which every read and Dispose share.
	/// </summary>
	private object streamLock = new object();

	private Stream stream;
	private int tileX;
	private int tileY;
	private ArrayCache<short> shortArrayCache;

	/// <summary>
	/// LoadCachedRow grows this buffer to fit a whole row span, and it is only touched under
	/// streamLock.
	/// </summary>
	private byte[] readCache = new byte[4];

	public Srtm3Tile(Stream stream, int tileX, int tileY, ArrayCache<short> shortArrayCache)
	{
		this.stream = stream;
		this.tileX = tileX;
		this.tileY = tileY;
		this.shortArrayCache = shortArrayCache;
	}

	/// <summary>
	/// Taking the lock keeps the stream from being closed between a seek and its read.
	/// </summary>
	public void Dispose()
	{
		lock (streamLock)
			stream.Dispose();
	}

	public double GetInterpolatedElevationMetres(Garvelix.Mapping.EarthPosition position)
	{
		double xpos = (position.LongitudeInDegrees - tileX) * (double)(ROWS - 1);
		double ypos = (position.LatitudeInDegrees - tileY) * (double)(COLS - 1);

		int intxpos = (int)xpos;
		int intypos = (int)ypos;

		int intypos2 = intypos + 1;

		double xfrac = xpos - intxpos;
		double yfrac = ypos - intypos;

		try
		{
			short elev1;
			short elev2;
			GetDoubleElevationMetresCore(intxpos, intypos, out elev1, out elev2);

			short elev3;
			short elev4;
			// Row 1200 is the northern edge with no row above it, so the first pair is reused. Any
			// exception from the reads yields NaN.
			if (intypos2 == ROWS)
			{
				elev4 = elev1;
				elev3 = elev2;
			}
			else
				GetDoubleElevationMetresCore(intxpos, intypos2, out elev4, out elev3);

			// Interpolate linearly along the top and bottom edges of the square, then between them, skipping missing samples.
			double top;
			double bottom;
			if (elev1 == -32768 && elev2 == -32768)
				top = double.NaN;
			else if (elev1 == -32768)
				top = elev2;
			else if (elev2 == -32768)
				top = elev1;
			else
				top = elev1 + (xfrac * (elev2 - elev1));
			if (elev4 == -32768 && elev3 == -32768)
				bottom = double.NaN;
			else if (elev4 == -32768)
				bottom = elev3;
			else if (elev3 == -32768)
				bottom = elev4;
			else
				bottom = elev4 + (xfrac * (elev3 - elev4));

			double val;
			if (double.IsNaN(top) && double.IsNaN(bottom))
				val = double.NaN;
			else if (double.IsNaN(top))
				val = bottom;
			else if (double.IsNaN(bottom))
				val = top;
			else
				val = top + yfrac * (bottom - top);

			return val;
		}
		catch
		{
			return double.NaN;
		}
	}

	private void GetDoubleElevationMetresCore(int x, int y, out short elev1, out short elev2)
	{
		// Sample row 0 is the last row in the file. For y 0 and x 600 the offset is 1200 * 2402 +
		// 1200 = 2,883,600.
		int offset = ((ROWS - 1 - y) * COLS * 2) + (x * 2);
		lock (streamLock)
		{
			stream.Seek(offset, SeekOrigin.Begin);
			stream.Read(readCache, 0, 4);
			elev1 = SwapByteOrder(BitConverter.ToInt16(readCache, 0));

			// Column 1200 is the last, and the two bytes after it belong to the next stored row,
			// so the sample is reused.
			if (x == 1200)
				elev2 = elev1;
			else
				elev2 = SwapByteOrder(BitConverter.ToInt16(readCache, 2));
		}

		if (elev1 == -9999)
			elev1 = 0;
		if (elev2 == -9999)
			elev2 = 0;
	}

	internal Srtm3CachedTile CacheBlock(SphereRegion region)
	{
		// Turns the region bounds into inclusive sample rows counted from the south, clamped to
		// 0..1200. For tileY 45 and a region from 45.5 down to 45.25, yTop is 600, yBottom is 300
		// and yLength is 301.
		int yTop = (int)((region.FurthestNorth - tileY) * (double)(ROWS - 1));
		yTop = Math.Min(Math.Max(yTop, 0), ROWS - 1);
		int yBottom = (int)((region.FurthestSouth - tileY) * (double)(ROWS - 1));
		yBottom = Math.Min(Math.Max(yBottom, 0), ROWS - 1);
		int yLength = yTop - yBottom + 1;

		int xLeft = (int)((region.LongitudeStart - tileX) * (double)(ROWS - 1));
		xLeft = Math.Min(Math.Max(xLeft, 0), COLS - 1);
		int xRight = (int)((region.LongitudeStart + region.LongitudeSpan - tileX) * (double)(ROWS - 1));
		xRight = Math.Min(Math.Max(xRight, 0), COLS - 1);
		int xLength = xRight - xLeft + 1;

		Srtm3CachedTile result = new Srtm3Tile.Srtm3CachedTile(this);
		result.StartXPos = xLeft;
		result.XLength = xLength;
		result.StartYPos = yBottom;
		result.YLength = yLength;

		result.RowData = this.shortArrayCache.Rent(xLength * yLength);

		// Rows are read while holding streamLock, and if any read throws, null is returned.
		lock (streamLock)
		{
			try
			{
				for (int y = 0; y < result.YLength; y++)
					LoadCachedRow(y + yBottom, xLeft, xLength, result.RowData, y);
			}
			catch
			{
				return null;
			}
		}
		return result;
	}

	private void LoadCachedRow(int y, int x, int xLength, short[] rowData, int rowIndex)
	{
		// Reads xLength adjacent samples of sample row y into row rowIndex of rowData, copying the
		// raw bytes and then swapping each into host order.
		int offset = ((ROWS - 1 - y) * COLS * 2) + (x * 2);
		this.stream.Seek(offset, SeekOrigin.Begin);
		if (this.readCache.Length < xLength * 2)
			this.readCache = new byte[xLength * 2];
		this.stream.Read(this.readCache, 0, xLength * 2);
		Buffer.BlockCopy(this.readCache, 0, rowData, rowIndex * xLength * 2, xLength * 2);

		for (int i = rowIndex * xLength; i < rowIndex * xLength + xLength; i++)
			rowData[i] = SwapByteOrder(rowData[i]);
	}

	public double GetElevationMetres(Garvelix.Mapping.EarthPosition position)
	{
		double xpos = (position.LongitudeInDegrees - this.tileX) * (double)(ROWS - 1);
		double ypos = (position.LatitudeInDegrees - this.tileY) * (double)(COLS - 1);

		// Convert.ToInt32 rounds to the nearest integer, with halves going to even.
		int intxpos = Convert.ToInt32(xpos);
		int intypos = Convert.ToInt32(ypos);

		int val = this.GetElevationMetresCore(intxpos, intypos);
		return val == -32768 ? double.NaN : val;
	}

	private short GetElevationMetresCore(int x, int y)
	{
		int offset = ((ROWS - 1 - y) * COLS * 2) + (x * 2);
		short val;
		try
		{
			lock (streamLock)
			{
				stream.Seek(offset, SeekOrigin.Begin);
				stream.Read(readCache, 0, 2);
				val = SwapByteOrder(BitConverter.ToInt16(readCache, 0));
			}
		}
		catch
		{
			// Ignore errors.
			return -32768;
		}

		// -9999 is mapped to the no-data value, so GetElevationMetres returns NaN for it.
		if (val == -9999)
			val = -32768;
		return val;
	}

	/// <summary>
	/// Swaps the two bytes of a sample, so bytes 01 F4 read as 0xF401 become 500.
	/// </summary>
	private static short SwapByteOrder(short i)
	{
		return (short)(((i & 0xff) << 8) | ((i >> 8) & 0x00ff));
	}
}
