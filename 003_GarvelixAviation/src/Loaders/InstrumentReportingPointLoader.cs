/*
 * Loads airway reporting points from text or from a binary file. The text loader looks at the
 * first line. If it starts with N or S and two digits, the whole stream goes to
 * VisualReportingPointLoader's CSV reader; otherwise each line is split into a fixed-width id and
 * a coordinate. Both text paths rewind the stream, so it must be seekable.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.IO;

namespace Garvelix.Aviation.Loaders;

public static class InstrumentReportingPointLoader
{
    const int BINARYKEY = unchecked((int)0xE943292E);

    public static EntityPackage<VisualReportingPoint> LoadInstrumentReportingPoints(Stream stream)
    {
        List<VisualReportingPoint> instrumentPoints = new();

        StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        if (reader.Peek() != -1)
        {
            string firstLine = reader.ReadLine();
            if (firstLine.Length >= 3 && firstLine[0] is 'N' or 'S' && char.IsDigit(firstLine, 1) && char.IsDigit(firstLine, 2))
            {
                stream.Seek(0, SeekOrigin.Begin);
                return VisualReportingPointLoader.LoadReportingPointsFromCsv(stream);
            }
        }

        stream.Seek(0, SeekOrigin.Begin);
        // A fresh reader is needed after the rewind, because the first one may already have
        // buffered data past the first line.
        reader = new StreamReader(stream, System.Text.Encoding.UTF8);
        while (reader.Peek() != -1)
        {
            string line = reader.ReadLine();
            if (line.Length == 0)
                continue;

            try
            {
                // The id is the first five characters and the coordinate starts at index 6, so the
                // character at index 5 is skipped. A line shorter than six characters throws, and
                // the error is wrapped with the line text below.
                string id = line.Substring(0, 5);
                string coordinate = line.Substring(6);
                var point = new VisualReportingPoint(EarthPosition.Parse(coordinate), string.Empty,
                    id, ReportingPointType.AirwaysReportingPoint, WaypointFlags.None, string.Empty);
                instrumentPoints.Add(point);
            }
            catch (Exception e)
            {
                throw new Exception($"Error reading reporting point \"{line}\": {e.Message}", e);
            }
        }

        return new EntityPackage<VisualReportingPoint>(instrumentPoints);
    }

    public static EntityPackage<VisualReportingPoint> LoadIrpsFromBinary(Stream stream)
    {
        BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8);

        int header = reader.ReadInt32();
        if (header != BINARYKEY)
            throw new NotSupportedException();

        int count = reader.ReadInt32();

        double[] positionArray = new double[count * 2];

        // The positions are one block of count × 2 doubles at 8 bytes each (count 3 gives 48
        // bytes), copied in one call. The id strings follow, one per point and in the same order.
        byte[] raw = reader.ReadBytes(positionArray.Length * 8);
        Buffer.BlockCopy(raw, 0, positionArray, 0, raw.Length);

        VisualReportingPoint[] filePointArray = new VisualReportingPoint[count];

        for (int i = 0; i < count; i++)
        {
            EarthPosition pos = new EarthPosition(positionArray[i * 2], positionArray[i * 2 + 1]);

            filePointArray[i] = new VisualReportingPoint(pos, string.Empty,
                reader.ReadString(), ReportingPointType.AirwaysReportingPoint, WaypointFlags.None, string.Empty);
        }

        return new EntityPackage<VisualReportingPoint>(filePointArray);
    }
}
