/*
 * Reads and writes spot elevations in two binary layouts. The first is a headerless run of fixed
 * 20-byte records, each an Int32 elevation followed by two radian doubles. The second starts with
 * counts of unnamed and named entries, then stores all coordinate pairs, one UInt32 per entry and
 * finally the names, so unnamed entries come before named ones when read back.
 */
using Garvelix.Mapping;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;

namespace Garvelix.Aviation.Loaders
{
	public static class SpotElevationLoader
	{
		/// <summary>
		/// Sizes the array from the stream length at 20 bytes per record, so 200 bytes give 10
		/// records; disposing the reader at the end of the using block also closes the stream.
		/// </summary>
		public static EntityPackage<SpotElevation> LoadSpotElevations(Stream stream)
		{
			SpotElevation[] spotElevations = new SpotElevation[(int)stream.Length / 20];
			using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
			{
				// Read to End Of File
				var i = 0;
				while (stream.Position < stream.Length)
				{
					// Read in Binary order (as to not crawl internals) from Spot Elevations
					// Spot Elevations are fixed length: 4 (int) + 8 + 8 = 20 bytes
					var spotElevation = reader.ReadInt32();
					var longitude = reader.ReadDouble();
					var latitude = reader.ReadDouble();
					var position = EarthPosition.FromRadians(latitude, longitude);
					// The Int32 elevation is narrowed to ushort, so values outside 0 to 65535
					// wrap.
					spotElevations[i++] = new SpotElevation(position, null, (ushort)spotElevation, 0);
				}
			}
			return new EntityPackage<SpotElevation>(spotElevations);
		}

		/// <summary>
		/// Writes the records LoadSpotElevations reads, with no header or count, since that loader
		/// infers the count from the stream length; the writer is not disposed, so the stream stays
		/// open.
		/// </summary>
		public static void WriteSpotElevations(Stream stream, List<SpotElevation> spotElevations)
		{
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
			foreach (SpotElevation spotElevation in spotElevations)
			{
				writer.Write((int)spotElevation.ElevationFeet);
				writer.Write((double)spotElevation.Position.LatitudeInRadians);
				writer.Write((double)spotElevation.Position.LongitudeInRadians);
			}
		}

		public static EntityPackage<SpotElevation> LoadSpotElevations2(Stream stream, ChartLoadingEnvironment loadingEnvironment)
		{
			BinaryReader reader = new BinaryReader(stream);
			int withoutLabeled = reader.ReadInt32();
			int labeled = reader.ReadInt32();
			long total = (long)withoutLabeled + labeled;
			// The stream must still hold 20 bytes per entry (16 of coordinates and 4 of UInt32); 3
			// unnamed and 2 named entries need at least 100 bytes, and the length-prefixed names
			// follow after that.
			if (withoutLabeled < 0 || labeled < 0
				|| total > int.MaxValue / (2 * sizeof(double))
				|| total * (2 * sizeof(double) + sizeof(uint)) > stream.Length - stream.Position)
			{
				throw new InvalidDataException();
			}
			var spotElevations = new SpotElevation[withoutLabeled + labeled];

			byte[] doublePointsArr = loadingEnvironment.ByteArrayCache.Rent((withoutLabeled + labeled) * 2 * sizeof(double));
			stream.Read(doublePointsArr, 0, (withoutLabeled + labeled) * 2 * sizeof(double));
			Span<double> doublePoints = MemoryMarshal.Cast<byte, double>(doublePointsArr);
			byte[] cleverDataArr = loadingEnvironment.ByteArrayCache.Rent((withoutLabeled + labeled) * sizeof(uint));
			stream.Read(cleverDataArr, 0, (withoutLabeled + labeled) * 4);
			Span<uint> cleverDatas = MemoryMarshal.Cast<byte, uint>(cleverDataArr);

			int currentPoint = 0;

			for (int i = 0; i < withoutLabeled; i++)
			{
				// currentPoint indexes both arrays and carries on into the named entries, whose
				// coordinates and data follow the unnamed ones in the same blocks.
				spotElevations[currentPoint] = new SpotElevation(new EarthPosition(doublePoints[currentPoint * 2 + 1], doublePoints[currentPoint * 2]), null, cleverDatas[currentPoint]);
				currentPoint++;
			}

			for (int i = 0; i < labeled; i++)
			{
				spotElevations[currentPoint] = new SpotElevation(new EarthPosition(doublePoints[currentPoint * 2 + 1], doublePoints[currentPoint * 2]), reader.ReadString(), cleverDatas[currentPoint]);
				currentPoint++;
			}

			loadingEnvironment.ByteArrayCache.Return(doublePointsArr);
			loadingEnvironment.ByteArrayCache.Return(cleverDataArr);
			return new EntityPackage<SpotElevation>(spotElevations);
		}

		/// <summary>
		/// Splits entries on whether Name is null, keeping the order within each group; a later
		/// LoadSpotElevations2 returns all unnamed entries first, so the original interleaving is
		/// lost.
		/// </summary>
		public static void WriteSpotElevations2(Stream stream, List<SpotElevation> spotElevations)
		{
			BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);

			var withoutLabeled = new List<SpotElevation>();
			var labeled = new List<SpotElevation>();
			foreach (var spotElevation in spotElevations)
				(spotElevation.Name != null ? labeled : withoutLabeled).Add(spotElevation);

			writer.Write(withoutLabeled.Count);
			writer.Write(labeled.Count);
			foreach (SpotElevation spotElevation in withoutLabeled)
			{
				writer.Write(spotElevation.Position.LatitudeInDegrees);
				writer.Write(spotElevation.Position.LongitudeInDegrees);
			}
			foreach (SpotElevation spotElevation in labeled)
			{
				writer.Write(spotElevation.Position.LatitudeInDegrees);
				writer.Write(spotElevation.Position.LongitudeInDegrees);
			}
			foreach (SpotElevation spotElevation in withoutLabeled)
				writer.Write(spotElevation.CleverData);
			foreach (SpotElevation spotElevation in labeled)
				writer.Write(spotElevation.CleverData);
			foreach (SpotElevation spotElevation in labeled)
				writer.Write(spotElevation.Name);
		}
	}
}
