/*
 * Reads and writes obstruction lists in a binary format and in CSV, keeping the link from an
 * obstruction to the one it is connected to. The binary format stores that link as the target's
 * list index, and the CSV stores it as an id column. Both loaders resolve links only after every
 * record exists, because a link may point forward. A height of -1 is read as ushort.MaxValue in
 * both loaders.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.IO;

namespace Garvelix.Aviation.Loaders;

public static class ObstructionLoader
{
    public static EntityPackage<Obstruction> LoadBinaryObstructions(Stream stream)
    {
        // Disposing the BinaryReader also closes the stream passed in, since it is not created
        // with leaveOpen.
        using (BinaryReader binStream = new BinaryReader(stream, System.Text.Encoding.UTF8))
        {
            int obstructionCount = binStream.ReadInt32();

            Obstruction[] resultArray = new Obstruction[obstructionCount];

            int[] connectedToIdArray = new int[obstructionCount];

            for (int i = 0; i < obstructionCount; i++)
            {
                string name = binStream.ReadString();
                double lat = binStream.ReadDouble();
                double lon = binStream.ReadDouble();
                ObstructionType type = (ObstructionType)binStream.ReadInt32();
                int count = binStream.ReadInt32();
                ObstructionLit lit = (ObstructionLit)binStream.ReadInt32();
                int alt = binStream.ReadInt32();
                int height = binStream.ReadInt32();

                // Link indices are kept aside and resolved in the second loop, because index i may
                // point to a record not yet read; -1 means no link.
                connectedToIdArray[i] = binStream.ReadInt32();

                if (height == -1) height = ushort.MaxValue;

                resultArray[i] = new(name, new(lon, lat), type, count, lit, alt, (ushort)height);
            }

            for (int i = 0; i < obstructionCount; i++)
            {
                if (connectedToIdArray[i] != -1)
                    resultArray[i].ConnectedTo = resultArray[connectedToIdArray[i]];
            }

            return new(resultArray);
        }
    }

    public static void WriteBinaryObstructions(List<Obstruction> obstructions, FileStream stream)
    {
        // Field order here must match LoadBinaryObstructions exactly; the using block closes the
        // FileStream when it ends.
        using (BinaryWriter mainStream = new BinaryWriter(stream, System.Text.Encoding.UTF8))
        {
            mainStream.Write(obstructions.Count);

            foreach (Obstruction obst in obstructions)
            {
                mainStream.Write(obst.Name);
                mainStream.Write(obst.Position.LatitudeInDegrees);
                mainStream.Write(obst.Position.LongitudeInDegrees);
                mainStream.Write((int)obst.Type);
                mainStream.Write(obst.Count);
                mainStream.Write((int)obst.Lit);
                mainStream.Write(obst.Altitude);
                mainStream.Write((int)obst.Height);
                // IndexOf gives the target's position in the list, which is the index the loader
                // resolves. A target not in the list yields -1, which is read back as no link.
                int connectedToId = obst.ConnectedTo != null ? obstructions.IndexOf(obst.ConnectedTo) : -1;
                mainStream.Write(connectedToId);
            }
        }
    }

    public static void SaveObstructions(StreamWriter writer, IEnumerable<Obstruction> obstructionsEnum)
    {
        List<Obstruction> obstructions = new(obstructionsEnum);

        List<string[]> csvLines = new();

        for (int i = 0; i < obstructions.Count; i++)
        {
            Obstruction obstruction = obstructions[i];
            // An altitude below -200 throws before anything is written, since the CSV is built
            // only after the loop.
            if (obstruction.Altitude < -200)
                throw new NotSupportedException();
            // The columns are name, row index as id, type number, count, position, altitude,
            // height, lit letter, and linked row index or null when there is no link. Numbers use
            // the invariant culture.
            csvLines.Add(new string[] { obstruction.Name, i.ToString(System.Globalization.CultureInfo.InvariantCulture), ((int)obstruction.Type).ToString(System.Globalization.CultureInfo.InvariantCulture), obstruction.Count.ToString(System.Globalization.CultureInfo.InvariantCulture), obstruction.Position.ToPlainString(), obstruction.Altitude.ToString(System.Globalization.CultureInfo.InvariantCulture), obstruction.Height.ToString(System.Globalization.CultureInfo.InvariantCulture)
              , FormatLit(obstruction.Lit), obstruction.ConnectedTo != null ? obstructions.IndexOf(obstruction.ConnectedTo).ToString(System.Globalization.CultureInfo.InvariantCulture) : null });
        }

        string contents = Csv.CreateCsv(csvLines);
        writer.Write(contents);
    }

    public static EntityPackage<Obstruction> LoadObstructions(Stream stream)
    {
        List<Obstruction> targetList = new List<Obstruction>();
        Dictionary<string, Obstruction> identifierDictionary = new Dictionary<string, Obstruction>();
        Dictionary<Obstruction, string> connectedDictionary = new Dictionary<Obstruction, string>();

        string csvContents;
        using (StreamReader m = new StreamReader(stream, System.Text.Encoding.UTF8))
        {
            csvContents = m.ReadToEnd();
        }

        // ConvertLineToObstruction unpacks the state array in this exact order: list, id map, link
        // map.
        Csv.ParseCsvEx(csvContents, ConvertLineToObstruction, new object[] { targetList, identifierDictionary, connectedDictionary });

        foreach (KeyValuePair<Obstruction, string> c in connectedDictionary)
        {
            Obstruction endObstr;
            // Links are resolved only after all rows are parsed; an id that no row declared leaves
            // ConnectedTo unset.
            if (identifierDictionary.TryGetValue(c.Value, out endObstr))
                c.Key.ConnectedTo = endObstr;
        }

        return new EntityPackage<Obstruction>(targetList);
    }

    private static void ConvertLineToObstruction(List<string> columns, object[] state)
    {
        List<Obstruction> parsedList = (List<Obstruction>)state[0];
        Dictionary<string, Obstruction> outputDictionary = (Dictionary<string, Obstruction>)state[1];
        Dictionary<Obstruction, string> connectedDictionary = (Dictionary<Obstruction, string>)state[2];

        try
        {
            string name = columns[0];
            string id = columns[1];
            ObstructionType type = (ObstructionType)int.Parse(columns[2]);
            int count = int.Parse(columns[3]);
            string position = columns[4];
            int altitude = int.Parse(columns[5]);
            int height = int.Parse(columns[6]);
            if (height == -1)
                height = ushort.MaxValue;
            ObstructionLit lit = ConvertLit(columns[7]);
            string connectedId = columns[8];

            Obstruction xo = new(name, EarthPosition.Parse(position), type, count, lit, altitude, (ushort)height);
            parsedList.Add(xo);

            // A repeated id replaces the earlier entry, so links to it resolve to the last row
            // with that id. An empty link column records no link.
            outputDictionary[id] = xo;
            if (connectedId.Length != 0)
                connectedDictionary[xo] = connectedId;
        }
        catch (Exception e)
        {
            // Any parse or cast error is rethrown with the obstruction name in the message and the
            // original exception as the inner one.
            throw new Exception($"Error reading obstruction \"{columns[0]}\": {e.Message}", e);
        }
    }

    private static string FormatLit(ObstructionLit lit)
    {
        switch (lit)
        {
            case ObstructionLit.Yes:
                return "Y";

            case ObstructionLit.No:
                return "N";

            case ObstructionLit.Unknown:
                return "?";

            default:
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// This is the inverse of FormatLit. Only Y, N and ? are accepted, case-sensitively, and
    /// anything else throws.
    /// </summary>
    private static ObstructionLit ConvertLit(string lit)
    {
        switch (lit)
        {
            case "Y":
                return ObstructionLit.Yes;

            case "N":
                return ObstructionLit.No;

            case "?":
                return ObstructionLit.Unknown;

            default:
                throw new NotSupportedException();
        }
    }
}
