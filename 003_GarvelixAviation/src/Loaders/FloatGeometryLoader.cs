/*
 * Rebuilds map geometries and entities from two parallel encodings, and writes geometries back
 * into them. WriteGeometryFloats puts type tags, counts, start indices and flags on a main writer,
 * and every coordinate and radius as a float on a points writer. ReadGeometry7 reads the same tags
 * from a BinaryReader while taking floats from a span through the ref cursor dai, which every read
 * advances. CreateEntityCore reads one geometry and then its entity's trailing fields, so the
 * reader and the cursor must both start at the same record.
 */
using Garvelix.Mapping;
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Garvelix.Aviation.Loaders;

internal static class FloatGeometryLoader
{
    // [MethodImpl(MethodImplOptions.AggressiveOptimization)]: net48 has no tiered JIT, so the attribute has no net48 form
    public static GeographyEntity CreateEntityCore(BinaryReader reader, SphereRegion clippingRegion, ReadOnlySpan<float> floatArray, ref int dai, SkgEntityType type, float enforceLineComplexity, ChartLoadingEnvironment loadingEnvironment)
    {
        // The geometry comes first because its tag and counts precede the kind-specific fields in
        // the main stream; reading any field below before it would misalign this record and every
        // later one.
        Geometry geometry = ReadGeometry7(reader, clippingRegion, floatArray, ref dai, enforceLineComplexity, loadingEnvironment);
        switch (type)
        {
            case SkgEntityType.Land:
                string geogDef = reader.ReadString();
                bool usage;
                // FromSerializedString reports through usage whether a 32-bit data value follows
                // the string, and only then is that value read.
                TerrainGeography terrain = TerrainGeography.FromSerializedString((AreaGeometry)geometry, geogDef, out usage);
                if (usage)
                    terrain.Data = reader.ReadUInt32();
                return terrain;

            case SkgEntityType.Lake:
                return new GroundCover((AreaGeometry)geometry, GroundCoverType.InlandWaterBody);

            case SkgEntityType.BuiltUp:
                return new BuiltUpGeography((AreaGeometry)geometry);

            case SkgEntityType.Sand:
                return new Sand((AreaGeometry)geometry);

            case SkgEntityType.Railway:
                // This railway form stores only a tunnel flag as a bool, while Railway2 stores the
                // full flags as one byte.
                RailwayFlags flags = RailwayFlags.Default;
                if (reader.ReadBoolean())
                    flags |= RailwayFlags.Tunnel;
                return new Railway(flags, (MultiplePointsGeometry)geometry);

            case SkgEntityType.Railway2:
                return new Railway((RailwayFlags)reader.ReadByte(), (MultiplePointsGeometry)geometry);

            case SkgEntityType.Road:
                // Road stores only the bool and takes RoadTiny as its type. Road2 adds a type byte
                // before the bool, and because C# evaluates arguments left to right, the argument
                // order is the read order.
                return new Road(RoadType.RoadTiny, reader.ReadBoolean(), (PolylineGeometry)geometry);

            case SkgEntityType.Road2:
                return new Road((RoadType)reader.ReadByte(), reader.ReadBoolean(), (PolylineGeometry)geometry);

            case SkgEntityType.Road3:
                return new Road(reader.ReadUInt32(), (PolylineGeometry)geometry);

            case SkgEntityType.River:
                return new River(RiverType.SmallLE500K, (PolylineGeometry)geometry);

            case SkgEntityType.River2:
                return new River((RiverType)reader.ReadByte(), (PolylineGeometry)geometry);

            case SkgEntityType.Trees:
                return new TreesGeography((AreaGeometry)geometry);

            case SkgEntityType.SceneryLabel:
                // Arguments are evaluated left to right, so the type byte is read before the label
                // string, as the stream lays them out.
                return new NameLine((PolylineGeometry)geometry, (SceneryLabelType)reader.ReadByte(), reader.ReadString());

            case SkgEntityType.GroundCover:
                return new GroundCover((AreaGeometry)geometry, (GroundCoverType)reader.ReadByte());

            case SkgEntityType.GroundCover2:
                return new GroundCover((AreaGeometry)geometry, reader.ReadUInt32());

            case SkgEntityType.PowerLineScenery:
                // The 32-bit value is read and discarded so the reader moves past it to the next
                // record.
                reader.ReadInt32();
                return new PowerLineScenery((PolylineGeometry)geometry);

            case SkgEntityType.GeographicalBorder:
                return new GeographicalBorder(reader.ReadString(), (PolylineGeometry)geometry);

            case SkgEntityType.Coastline:
                return new Coastline((PolylineGeometry)geometry);

            default:
                throw new NotSupportedException();
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static EarthPosition[] ReadPointsAndEnforceLineComplexity(ReadOnlySpan<float> floatArray, int pointCount, ref int dai, float lineComplexityThreshold, bool polygon, ChartLoadingEnvironment loadingEnvironment)
    {
        // NaN turns thinning off: points go straight into a new array of exactly pointCount, which
        // is returned as is.
        if (float.IsNaN(lineComplexityThreshold))
        {
            EarthPosition[] directTarget = new EarthPosition[pointCount];
            ReadPointsCore(floatArray, pointCount, ref dai, directTarget);
            return directTarget;
        }

        // A rented array may be longer than pointCount, so the reduction is given the explicit
        // range 0 to pointCount - 1 instead of the array length.
        EarthPosition[] prerawArray = loadingEnvironment.PositionArrayCache.Rent(pointCount);
        ReadPointsCore(floatArray, pointCount, ref dai, prerawArray);

        EarthPosition[] resultArray = loadingEnvironment.ReduceLineComplexity(prerawArray, 0, pointCount - 1, lineComplexityThreshold);

        // A polygon reduced to two points would be a line, so the raw point halfway along is put
        // between them; with 9 points that is prerawArray[4]. This reads the rented array, so it
        // has to come before the Return below.
        if (polygon && resultArray.Length == 2)
            resultArray = new[] { resultArray[0], prerawArray[pointCount / 2], resultArray[1] };

        loadingEnvironment.PositionArrayCache.Return(prerawArray);
        return resultArray;
    }

    /// <summary>
    /// Copies pointCount coordinate pairs into targetArray and advances arrayPointer by two per
    /// point; starting at 10 with 3 points, it reads floats 10 to 15 and leaves the pointer at 16.
    /// A target shorter than pointCount throws before anything is copied.
    /// </summary>
    public static void ReadPointsCore(ReadOnlySpan<float> floatArray, int pointCount, ref int arrayPointer, EarthPosition[] targetArray)
    {
        if (pointCount > targetArray.Length)
            throw new InvalidOperationException();

        for (int i = 0; i < pointCount; i++)
        {
            // Each pair is stored latitude then longitude, as WriteGeometryFloats writes it, so
            // the second float is passed to EarthPosition first.
            targetArray[i] = new EarthPosition(floatArray[arrayPointer + 1], floatArray[arrayPointer]);
            arrayPointer += 2;
        }
    }

    // [MethodImpl(MethodImplOptions.AggressiveOptimization)]: net48 has no tiered JIT, so the attribute has no net48 form
    public static Geometry ReadGeometry7(BinaryReader reader, SphereRegion clippingRegion, ReadOnlySpan<float> floatArray, ref int dai, float enforceLineComplexity, ChartLoadingEnvironment loadingEnvironment)
    {
        int type = reader.ReadInt32();
        switch (type)
        {
            case 0:
                // Moves past the two zero floats that WriteGeometryFloats puts in the points
                // stream ahead of polygon coordinates.
                dai++; dai++;

                int pointCount = reader.ReadInt32();
                EarthPosition[] points = ReadPointsAndEnforceLineComplexity(floatArray, pointCount, ref dai, enforceLineComplexity, true, loadingEnvironment);

                return new PolygonGeometry(points, clippingRegion);

            case 3:
                dai++; dai++;

                int pointCount2 = reader.ReadInt32();

                int[] startIndices = new int[reader.ReadInt32()];
                for (int i = 0; i < startIndices.Length; i++)
                    startIndices[i] = reader.ReadInt32();

                // NaN keeps every point as written, so the start indices read above still refer to
                // the right positions.
                EarthPosition[] points2 = ReadPointsAndEnforceLineComplexity(floatArray, pointCount2, ref dai, float.NaN, false, loadingEnvironment);

                return new HolyPolygonGeometry(points2, startIndices, clippingRegion);

            case 1:
                int pointCount3 = reader.ReadInt32();
                EarthPosition[] points3 = ReadPointsAndEnforceLineComplexity(floatArray, pointCount3, ref dai, enforceLineComplexity, false, loadingEnvironment);

                return new PolylineGeometry(points3, clippingRegion);

            case 4:
                int stepCount = reader.ReadInt32();

                ComplexGeometryStep[] steps = new ComplexGeometryStep[stepCount];
                for (int i = 0; i < steps.Length; i++)
                {
                    // For each step, the main stream carries the step type and, for an arc, a
                    // clockwise flag. The points stream carries the step position and, for an arc,
                    // the radius and end position: five floats in all.
                    int stepType = reader.ReadInt32();
                    float lat = floatArray[dai++];
                    float lon = floatArray[dai++];
                    EarthPosition searchPos = new EarthPosition(lon, lat);
                    // Only 0 means a plain step; any other value reads the arc fields, and the
                    // writer uses 1 for arcs.
                    if (stepType == 0)
                        steps[i] = new ComplexGeometryStep(searchPos);
                    else
                    {
                        bool clockwise = reader.ReadBoolean();
                        float radius = floatArray[dai++];
                        float lat2 = floatArray[dai++];
                        float lon2 = floatArray[dai++];
                        steps[i] = new ComplexGeometryArcStep(searchPos, radius, new EarthPosition(lon2, lat2), clockwise);
                    }
                }
                return new ComplexGeometry(steps, clippingRegion);

            case 5:
                float clat = floatArray[dai++];
                float clon = floatArray[dai++];
                float crad = floatArray[dai++];
                return new CircleGeometry(new EarthPosition(clon, clat), crad, clippingRegion);

            case 2:
                float plat = floatArray[dai++];
                float plon = floatArray[dai++];
                return new PositionGeometry(new EarthPosition(plon, plat));

            default:
                throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Writes one geometry in the layout ReadGeometry7 reads. When verticalGeometry is given, its
    /// four positions go to mainWriter before the tag, so the reader of the record must consume
    /// them before calling ReadGeometry7. Doubles are narrowed to float, so coordinates come back
    /// with float precision.
    /// </summary>
    public static void WriteGeometryFloats(BinaryWriter mainWriter, BinaryWriter pointsWriter, Geometry geometry, VerticalGeometry verticalGeometry)
    {
        if (verticalGeometry != null)
        {
            WriteVerticalPosition(mainWriter, verticalGeometry.Bottom);
            WriteVerticalPosition(mainWriter, verticalGeometry.BottomMax);
            WriteVerticalPosition(mainWriter, verticalGeometry.Top);
            WriteVerticalPosition(mainWriter, verticalGeometry.TopMax);
        }

        // Branches are tested in order and the first matching type wins, so a type that also
        // matches a later branch must stay above it.
        if (geometry is CircleGeometry circleGeometry)
        {
            mainWriter.Write((int)5);
            pointsWriter.Write((float)circleGeometry.Centre.LatitudeInDegrees);
            pointsWriter.Write((float)circleGeometry.Centre.LongitudeInDegrees);
            pointsWriter.Write((float)circleGeometry.Radius);
        }
        else if (geometry is HolyPolygonGeometry holyPolyGeometry)
        {
            mainWriter.Write((int)3);
            // These two zero floats are the ones ReadGeometry7 steps over with its two dai
            // increments for tags 0 and 3.
            pointsWriter.Write(0f);
            pointsWriter.Write(0f);
            mainWriter.Write(holyPolyGeometry.Points.Length);

            foreach (EarthPosition pos in holyPolyGeometry.Points)
            {
                pointsWriter.Write((float)pos.LatitudeInDegrees);
                pointsWriter.Write((float)pos.LongitudeInDegrees);
            }

            mainWriter.Write(holyPolyGeometry.StartIndices.Length);
            foreach (int i in holyPolyGeometry.StartIndices)
                mainWriter.Write(i);
        }
        else if (geometry is PolygonGeometry polyGeometry)
        {
            mainWriter.Write((int)0);
            pointsWriter.Write(0f);
            pointsWriter.Write(0f);
            mainWriter.Write(polyGeometry.Points.Length);

            foreach (EarthPosition pos in polyGeometry.Points)
            {
                pointsWriter.Write((float)pos.LatitudeInDegrees);
                pointsWriter.Write((float)pos.LongitudeInDegrees);
            }
        }
        else if (geometry is PolylineGeometry lineGeometry)
        {
            mainWriter.Write((int)1);

            mainWriter.Write(lineGeometry.Points.Length);

            foreach (EarthPosition pos in lineGeometry.Points)
            {
                pointsWriter.Write((float)pos.LatitudeInDegrees);
                pointsWriter.Write((float)pos.LongitudeInDegrees);
            }
        }
        else if (geometry is PositionGeometry musGeometry)
        {
            mainWriter.Write((int)2);
            pointsWriter.Write((float)musGeometry.Position.LatitudeInDegrees);
            pointsWriter.Write((float)musGeometry.Position.LongitudeInDegrees);
        }
        else if (geometry is ComplexGeometry complexGeometry)
        {
            mainWriter.Write((int)4);
            mainWriter.Write((int)complexGeometry.Steps.Length);
            foreach (ComplexGeometryStep step in complexGeometry.Steps)
            {
                mainWriter.Write(step is ComplexGeometryArcStep ? 1 : 0);
                pointsWriter.Write((float)step.Point.LatitudeInDegrees);
                pointsWriter.Write((float)step.Point.LongitudeInDegrees);
                if (step is ComplexGeometryArcStep arcStep)
                {
                    mainWriter.Write(arcStep.Clockwise);
                    pointsWriter.Write((float)arcStep.Radius);
                    pointsWriter.Write((float)arcStep.ToPoint.LatitudeInDegrees);
                    pointsWriter.Write((float)arcStep.ToPoint.LongitudeInDegrees);
                }
            }
        }
        else
            throw new NotSupportedException();
    }

    /// <summary>
    /// Writes a type byte and an int. The Unlimited and Invalid values both use type byte 1, with
    /// int.MaxValue and int.MinValue respectively; other positions have their value cast to int.
    /// </summary>
    private static void WriteVerticalPosition(BinaryWriter mainWriter, VerticalPosition vp)
    {
        if (vp == VerticalPosition.Unlimited)
        {
            mainWriter.Write((byte)1);
            mainWriter.Write((int)int.MaxValue);
        }
        else if (vp == VerticalPosition.Invalid)
        {
            mainWriter.Write((byte)1);
            mainWriter.Write((int)int.MinValue);
        }
        else
        {
            mainWriter.Write((byte)vp.Type);
            mainWriter.Write((int)vp.Value);
        }
    }
}
