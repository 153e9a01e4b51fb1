namespace Garvelix.Aviation.Loaders;

using Garvelix.Mapping;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// TownLoader
/// </summary>
public static class TownLoader
{
    /// <summary>
    /// Writes the given towns to a stream.
    /// </summary>
    /// <param name="stream">
    /// The stream to write to.
    /// </param>
    /// <param name="towns">
    /// The towns.
    /// </param>
    public static void WriteTowns2(Stream stream, IList<Town> towns)
    {
        // Disposing this writer also disposes the stream, so the caller cannot use the stream
        // after this call.
        using var writer = new BinaryWriter(stream, Encoding.UTF8);
        // A leading 0 marks the new format; the version number follows it.
        writer.Write(0);
        // LoadTowns sees the leading 0 as an empty count, then reads this version and the count
        // after it.
        writer.Write(2);
        writer.Write(towns.Count);

        var dataBuilder = new StringBuilder();

        for (int townIndex = 0; townIndex < towns.Count; ++townIndex)
        {
            // The check runs after the header is written, so an empty name leaves a partly written
            // stream behind.
            if (towns[townIndex].Name.Length == 0)
            {
                // Zero-length town names are not allowed.
                throw new InvalidOperationException();
            }

            dataBuilder.Append(towns[townIndex].Name);
        }

        // All names go into one length-prefixed string; the per-town lengths below split it back
        // up.
        writer.Write(dataBuilder.ToString());

        for (int townIndex = 0; townIndex < towns.Count; ++townIndex)
        {
            // Two bytes per town, length then importance, read back at index*2 and index*2+1.
            writer.Write((byte)towns[townIndex].Name.Length);
            writer.Write((byte)towns[townIndex].Importance);
        }

        for (int townIndex = 0; townIndex < towns.Count; ++townIndex)
        {
            // Latitude then longitude as floats, 8 bytes per town.
            writer.Write((float)towns[townIndex].Position.LatitudeInDegrees);
            writer.Write((float)towns[townIndex].Position.LongitudeInDegrees);
        }
    }

    /// <summary>
    /// Reads the sections in the order WriteTowns2 writes them: names, length/importance pairs,
    /// then positions.
    /// </summary>
    private static EntityPackage<Town> LoadTowns2(BinaryReader reader, int count, ChartLoadingEnvironment loadingEnvironment)
    {
        // Each town takes a name length, an importance and two float coordinates.
        CheckEntryCount(reader.BaseStream, count, 2 + 4 * 2);

        var towns = new Town[count];

        string townNameData = reader.ReadString();

        // A rented buffer may be longer than asked for; only the first count*2 bytes are used.
        var townNameLengths = loadingEnvironment.ByteArrayCache.Rent(count * 2);
        VisualReportingPointLoader.ReadBlock(reader.BaseStream, townNameLengths, count * 2);

        var positions = new EarthPosition[count];
        var townPositionData = loadingEnvironment.ByteArrayCache.Rent(count * 4 * 2);
        VisualReportingPointLoader.ReadBlock(reader.BaseStream, townPositionData, count * 4 * 2);

        // Reinterprets the raw bytes as floats in the machine's byte order.
        var townPositionFloats = MemoryMarshal.Cast<byte, float>(townPositionData);
        int townPositionFloatsCursor = 0;
        FloatGeometryLoader.ReadPointsCore(townPositionFloats, count, ref townPositionFloatsCursor, positions);

        int townNameDataCursor = 0;

        // The cursor walks the joined names. For "AB" and "CDE" stored as "ABCDE" with lengths 2
        // and 3, the substrings start at 0 and 2.
        for (int townIndex = 0; townIndex < count; ++townIndex)
        {
            towns[townIndex] =
                new Town(townNameData.Substring(townNameDataCursor, townNameLengths[townIndex * 2]),
                    positions[townIndex], (TownImportance)townNameLengths[townIndex * 2 + 1]);
            townNameDataCursor += townNameLengths[townIndex * 2];
        }

        loadingEnvironment.ByteArrayCache.Return(townPositionData);
        loadingEnvironment.ByteArrayCache.Return(townNameLengths);

        return new EntityPackage<Town>(towns);
    }

    /// <summary>
    /// Loads towns from a stream.
    /// </summary>
    /// <param name="stream">
    /// The stream to read from.
    /// </param>
    /// <param name="loadingEnvironment">
    /// Information about the loading environment.
    /// </param>
    /// <returns>
    /// The towns.
    /// </returns>
    public static EntityPackage<Town> LoadTowns(Stream stream, ChartLoadingEnvironment loadingEnvironment)
    {
        var reader = new BinaryReader(stream, Encoding.UTF8);

        int townCount = reader.ReadInt32();

        int townVersion = 1;

        // A zero count with more data after it marks the versioned format. A zero count at end of
        // stream is a genuinely empty file. A stream that cannot seek is taken to carry the
        // versioned format.
        if (townCount == 0 && (!stream.CanSeek || stream.Position < stream.Length))
        {
            townVersion = reader.ReadInt32();
            townCount = reader.ReadInt32();
        }

        if (townCount == 0)
        {
            return new EntityPackage<Town>(new Town[0]);
        }

        if (townVersion == 1)
        {
            return LoadTowns1(reader, townCount, loadingEnvironment);
        }

        if (townVersion == 2)
        {
            return LoadTowns2(reader, townCount, loadingEnvironment);
        }

        // An unrecognised version gives an empty package, not an error.
        return new EntityPackage<Town>(new Town[0]);
    }

    private static void CheckEntryCount(Stream stream, int count, int minimumBytesPerEntry)
    {
        // The long cast keeps count*size from overflowing int. Non-seekable streams only get the
        // negative check.
        if (count < 0 || (stream.CanSeek && (long)count * minimumBytesPerEntry > stream.Length - stream.Position))
        {
            throw new InvalidDataException();
        }
    }

    private static EntityPackage<Town> LoadTowns1(BinaryReader reader, int townCount, ChartLoadingEnvironment loadingEnvironment)
    {
        // Each town takes at least a name length prefix and an importance.
        CheckEntryCount(reader.BaseStream, townCount, 1 + 4);

        var names = new string[townCount];
        for (int i = 0; i < townCount; ++i)
        {
            names[i] = reader.ReadString();
        }

        var byteImportances = loadingEnvironment.ByteArrayCache.Rent(townCount * 4);
        VisualReportingPointLoader.ReadBlock(reader.BaseStream, byteImportances, townCount * 4);

        var importances = MemoryMarshal.Cast<byte, Int32>(byteImportances);

        var positions = SkgLoader.ReadPoints(reader.BaseStream, townCount, loadingEnvironment);

        var towns = new Town[townCount];
        for (int i = 0; i < townCount; ++i)
        {
            // Importance is stored as an int but only its low byte is kept.
            towns[i] = new Town(names[i], positions[i], (TownImportance)(byte)importances[i]);
        }

        loadingEnvironment.ByteArrayCache.Return(byteImportances);

        return new EntityPackage<Town>(towns);
    }
}
