/*
 * Holds a width × height raster with several byte channels, and reads and writes it in a small
 * binary format. The format is a magic number, the total length, a 16-bit width and height, a
 * channel count and the channel identifiers, then the DEFLATE-compressed Data running to the end
 * of the stream. LoadFrom checks the header before sizing or reusing the buffer, and can stop
 * after the header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Garvelix.Aviation.Weather.Forecasts
{
	public class ProjectedDataGrid
	{
		int width;
		int height;
		byte[] channels;
		/// <summary>
		/// Holds width * height * channel-count bytes, though a reused grid may keep a larger
		/// buffer.
		/// </summary>
		public byte[] Data;
		Garvelix.Mapping.SphereRegion region;

		public ProjectedDataGrid(int width, int height, byte[] channels, Garvelix.Mapping.SphereRegion region)
		{
			if (channels == null || channels.Length == 0)
				throw new ArgumentException("channels");

			this.width = width;
			this.height = height;
			this.channels = channels;
			this.region = region;

			Data = new byte[width * height * channels.Length];
		}

		/// <summary>
		/// Returns the position of the identifier in the channel list, or -1 if it is absent.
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

		public void Serialize(Stream stream)
		{
			byte[] uncompressedSection = ToBytes();
			stream.Write(uncompressedSection, 0, uncompressedSection.Length);
		}

		byte[] ToBytes()
		{
			using (MemoryStream stream = new())
			{
				BinaryWriter writer = new(stream);
				writer.Write(0x11250485);

				// This placeholder is overwritten at the end with the total length, which LoadFrom
				// compares with stream.Length.
				writer.Write(new byte[4]);

				// Width and height must fit in 16 bits to survive these casts.
				writer.Write((ushort)width);
				writer.Write((ushort)height);
				writer.Write((byte)channels.Length);
				for (int i = 0; i < channels.Length; i++)
					writer.Write(channels[i]);

				byte[] compressedData = CompressDataZipFormat(Data);
				writer.Write(compressedData);

				stream.Seek(4, SeekOrigin.Begin);
				writer.Write((int)stream.Length);

				return stream.ToArray();
			}
		}

		public static byte[] CompressDataZipFormat(byte[] uncompressedData)
		{
			using (MemoryStream inputStream = new(uncompressedData))
                using (MemoryStream outputStream = new())
                {
                    // The DeflateStream is disposed before ToArray so that its final block reaches
                    // outputStream.
                    using (DeflateStream compressionStream = new(outputStream, CompressionMode.Compress))
                        inputStream.CopyTo(compressionStream);
                    return outputStream.ToArray();
                }
		}

		public static ProjectedDataGrid LoadFrom(Stream stream, Garvelix.Mapping.SphereRegion region)
		{
			return LoadFrom(stream, region, null);
		}

		/// <summary>
		/// Reads the header only (size and channels), leaving Data unfilled and the region empty.
		/// </summary>
		public static ProjectedDataGrid LoadHeadersOnly(Stream stream)
		{
			return LoadFrom(stream, Garvelix.Mapping.SphereRegion.Empty, null, true);
		}

		public void ReplaceWith(Stream stream, Garvelix.Mapping.SphereRegion region)
		{
			LoadFrom(stream, region, this);
		}

		static ProjectedDataGrid LoadFrom(Stream stream, Garvelix.Mapping.SphereRegion region, ProjectedDataGrid reuse, bool headersOnly = false)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");
			// At least eight bytes are needed for the magic number and the length field.
			if (stream.Length < 8)
				throw new InvalidOperationException();

            BinaryReader reader = new(stream);

			if (reader.ReadInt32() != 0x11250485)
				throw new InvalidOperationException();
			if (reader.ReadInt32() != stream.Length)
				throw new InvalidOperationException();

			int width = reader.ReadUInt16();
			int height = reader.ReadUInt16();
			int channelCount = reader.ReadByte();

			byte[] channels = new byte[channelCount];
			for (int i = 0; i < channelCount; i++)
				channels[i] = reader.ReadByte();

			long requiredSize = (long)width * height * channelCount;
			if (requiredSize > 0x7FFFFFC7) // Array.MaxLength, which net48 lacks
				throw new InvalidOperationException();

			ProjectedDataGrid result;
			if (reuse != null)
			{
				reuse.width = width;
				reuse.height = height;
				reuse.channels = channels;
				reuse.region = region;

				int dataSize = (int)requiredSize;
				// A larger existing buffer is kept, so bytes past the new size still hold earlier
				// contents.
				if (reuse.Data.Length < dataSize)
					reuse.Data = new byte[dataSize];

				result = reuse;
			}
			else
			{
				result = new ProjectedDataGrid(width, height, channels, region);
			}
			if (headersOnly)
				return result;

			// The MemoryStream over Data cannot grow, so decompressed output longer than Data
			// throws rather than reallocating.
			using (MemoryStream target = new MemoryStream(result.Data))
            using (DeflateStream source = new(stream, CompressionMode.Decompress))
                source.CopyTo(target);

			return result;
		}

		public int Width { get { return width; } }
		public int Height { get { return height; } }
		public byte[] Channels { get { return channels; } }
		public Garvelix.Mapping.SphereRegion Region { get { return region; } }
	}
}
