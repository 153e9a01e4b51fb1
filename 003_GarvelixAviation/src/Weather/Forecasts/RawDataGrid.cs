/*
 * Holds a regular latitude/longitude grid of byte samples with several channels per cell, and
 * reads and writes it as a binary record on a stream. Data is stored row by row from the first
 * latitude point, with each row running along longitude and one byte per channel in every cell.
 * Cell (x, y), channel c, therefore sits at (y * LongitudePointCount + x) * channel count + c.
 * Callers look up a channel's position once with GetChannelOffset and pass it to GetValue or
 * GetInterpolationValues. CreateSubGrid copies a rectangular window into a new grid with the same
 * channels and spacing.
 */
using System;
using System.IO;

using Garvelix.Mapping;

namespace Garvelix.Aviation.Weather.Forecasts
{
	public class RawDataGrid
	{
		/// <summary>
		/// Represents the size of the data grid.
		/// </summary>
		private LatLonGridModel gridModel;

		/// <summary>
		/// Represents the channels available per grid cell.
		/// </summary>
		private byte[] channels;

		/// <summary>
		/// All of the data stored in two-dimensional points, where each grid cell repeats <c>channels</c> times.
		/// </summary>
		public byte[] Data;

		/// <summary>
		/// The buffer is sized as points times channel count and starts zeroed. The channel array
		/// is stored by reference, so the same array is shared with any grid built from it, such as
		/// a sub-grid.
		/// </summary>
		public RawDataGrid(double firstPointLongitude, double firstPointLatitude, int longitudePointCount, int latitudePointCount, double longitudeIncrement, double latitudeIncrement, byte[] channels)
		{
			if (channels == null || channels.Length == 0)
				throw new ArgumentException("channels");

			this.gridModel = new LatLonGridModel(firstPointLongitude, firstPointLatitude, longitudePointCount, latitudePointCount, longitudeIncrement, latitudeIncrement);
			this.channels = channels;

			this.Data = new byte[longitudePointCount * latitudePointCount * channels.Length];
		}

		/// <summary>
		/// Returns the position of the channel id inside each cell, or -1 when the grid lacks it;
		/// for channels {3, 4}, id 4 gives 1.
		/// </summary>
		public int GetChannelOffset(byte channelIdentifier)
		{
			for (int i = 0; i < channels.Length; i++)
			{
				if (channels[i] == channelIdentifier)
					return i;
			}

			return -1;
		}

		public static RawDataGrid Deserialize(Stream stream)
		{
			if (stream.Length < 8)
				throw new ArgumentException();

			BinaryReader r = new BinaryReader(stream);

			// The stream must begin with the same four-byte stamp that ToBytes writes.
			int stamp = r.ReadInt32();

			if (stamp != 0x111D4F26)
				throw new ArgumentException();

			// The length field counts the whole record from the stamp on, so the check below
			// requires the stream to hold that many bytes from where the record began.
			int fileLength = r.ReadInt32();

			if (stream.Length < stream.Position - 8 + fileLength)
				throw new ArgumentException();

			double firstPointLongitude = r.ReadDouble();
			double firstPointLatitude = r.ReadDouble();
			int longitudePointCount = r.ReadInt32();
			int latitudePointCount = r.ReadInt32();
			double longitudeIncrement = r.ReadDouble();
			double latitudeIncrement = r.ReadDouble();

			// The channel count is a single byte, followed by one byte per channel id.
			byte[] channels = new byte[r.ReadByte()];

			for (int i = 0; i < channels.Length; i++)
				channels[i] = r.ReadByte();

			RawDataGrid grid = new RawDataGrid(firstPointLongitude, firstPointLatitude, longitudePointCount, latitudePointCount, longitudeIncrement, latitudeIncrement, channels);
			// Cell bytes follow the header directly; their count is implied by the point counts
			// and channel count rather than read from the stream.
			stream.Read(grid.Data, 0, grid.Data.Length);

			return grid;
		}

		public void Serialize(Stream stream)
		{
			byte[] bytes = ToBytes();

			stream.Write(bytes, 0, bytes.Length);
		}

		private byte[] ToBytes()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				BinaryWriter w = new BinaryWriter(stream);

				// Layout is stamp, a four-byte length placeholder, the six grid-model values, the
				// channel count and ids, then Data; with two channels the header is
				// 4+4+8+8+4+4+8+8+1+2 = 51 bytes.
				w.Write(0x111D4F26);
				w.Write(new byte[4]);

				w.Write(this.gridModel.FirstPointLongitude);
				w.Write(this.gridModel.FirstPointLatitude);
				w.Write(this.gridModel.LongitudePointCount);
				w.Write(this.gridModel.LatitudePointCount);
				w.Write(this.gridModel.LongitudeIncrement);
				w.Write(this.gridModel.LatitudeIncrement);

				w.Write((byte)this.channels.Length);

				for (int i = 0; i < this.channels.Length; i++)
					w.Write(this.channels[i]);

				w.Write(Data);

				// Goes back over the placeholder and stores the total length, header included,
				// which Deserialize compares with the stream size.
				stream.Seek(4, SeekOrigin.Begin);
				w.Write((int)stream.Length);

				return stream.ToArray();
			}
		}

		/// <summary>
		/// Transforms a sphere region into another data grid.
		/// </summary>
		/// <param name="region">Region in degrees.</param>
		/// <returns>A subgrid overlaying the region specified.</returns>
		public RawDataGrid CreateSubGrid(SphereRegion region)
		{
			// Specified region must be able to be formed by using partial cells, only
			double test = (region.LongitudeStart - gridModel.FirstPointLongitude) % gridModel.LongitudeIncrement;

			if (Math.Abs(test) > 0.001)
				throw new InvalidOperationException();

			test = (region.FurthestSouth - gridModel.FirstPointLatitude) % gridModel.LatitudeIncrement;

			if (Math.Abs(test) > 0.001)
				throw new InvalidOperationException();

			// Partial cells at the far edges are dropped; an increment of 0.5 and a span of 3.2
			// give 6 points.
			int longitudePointCount = (int)Math.Floor(region.LongitudeSpan / gridModel.LongitudeIncrement);
			int latitudePointCount = (int)Math.Floor(region.LatitudeSpan / gridModel.LatitudeIncrement);

			RawDataGrid clippedGrid = new RawDataGrid(region.LongitudeStart, region.FurthestSouth, longitudePointCount, latitudePointCount, gridModel.LongitudeIncrement, gridModel.LatitudeIncrement, this.channels);

			// Start cell of the window in the source grid; for example, source longitude 10,
			// region start 12 and increment 0.5 give offsetX 4. The remainder checks above require
			// the start to lie on a grid point within 0.001.
			int offsetX = (int)((region.LongitudeStart - this.gridModel.FirstPointLongitude) / this.gridModel.LongitudeIncrement);
			int offsetY = (int)((region.FurthestSouth - this.gridModel.FirstPointLatitude) / this.gridModel.LatitudeIncrement);

			int originalIndex = offsetY * this.gridModel.LongitudePointCount * channels.Length + offsetX * channels.Length;
			int clippedIndex = 0;

			// Each latitude row is copied as one contiguous block. The source index advances by a
			// full source row, while the destination index advances by the narrower clipped row.
			for (int i = 0; i < latitudePointCount; i++)
			{
				Array.Copy(this.Data, originalIndex, clippedGrid.Data, clippedIndex, longitudePointCount * channels.Length);

				originalIndex += this.gridModel.LongitudePointCount * channels.Length;
				clippedIndex += longitudePointCount * channels.Length;
			}

			return clippedGrid;
		}

		public int GetValue(EarthPosition position, int channelOffset)
		{
			// The grid model's int.MinValue result means no cell was found, and it is passed
			// through unchanged so callers can test for it.
			int v00Index = this.gridModel.GetGridIndex(position.LongitudeInDegrees, position.LatitudeInDegrees);

			if (v00Index == int.MinValue)
				return int.MinValue;

			return this.Data[v00Index * channels.Length + channelOffset];
		}

		public bool GetInterpolationValues(EarthPosition position, int channelOffset, out int topLeftValue, out int bottomLeftValue, out int topRightValue, out int bottomRightValue, out double percentageLeftRight, out double percentageBottomTop)
		{
			topLeftValue = 0;
			bottomLeftValue = 0;
			topRightValue = 0;
			bottomRightValue = 0;

			int v00Index, v01Index;

			// v00Index is read as the bottom-left cell and v01Index as the top-left cell; each
			// right-hand neighbour is the next index in the same row.
			if (!gridModel.GetInterpolationGridIndices(position.LongitudeInDegrees, position.LatitudeInDegrees, out v00Index, out v01Index, out percentageLeftRight, out percentageBottomTop))
				return false;

			topLeftValue = this.Data[v01Index * channels.Length + channelOffset];
			// When the horizontal fraction is zero, the right column is not read and the left
			// value is reused, since it would carry no weight.
			topRightValue = (percentageLeftRight == 0) ? topLeftValue : this.Data[(v01Index + 1) * channels.Length + channelOffset];

			bottomLeftValue = this.Data[v00Index * channels.Length + channelOffset];
			bottomRightValue = (percentageLeftRight == 0) ? bottomLeftValue : this.Data[(v00Index + 1) * channels.Length + channelOffset];

			return true;
		}

		public byte[] Channels
		{
			get { return this.channels; }
		}
	}
}
