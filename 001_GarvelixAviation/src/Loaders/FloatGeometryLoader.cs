using System;
using System.IO;
using System.Diagnostics.Contracts;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Binary loader for geometry based on single-precision floating point numbers ("floats").
    /// </summary>
    internal static class FloatGeometryLoader
    {
        /// <summary>
        /// Instantiates a Garvelix.Aviation.GeographyEntity.
        /// </summary>
        /// <param name="reader">The reader of the skg stream.</param>
        /// <param name="clippingRegion">The clipping region of the skg stream.</param>
        /// <param name="floatArray">The float array of the skg stream.</param>
        /// <param name="dai">The array index of the skg stream.</param>
        /// <param name="type">The type of geography entity to create.</param>
        /// <param name="enforceLineComplexity">The enforced line complexity applied to the SKG file.</param>
        /// <returns>Returns the new instantiated Garvelix.Aviation.GeographyEntity object.</returns>
        public static GeographyEntity CreateEntityCore(BinaryReader reader, SphereRegion clippingRegion, float[] floatArray, ref int dai, SkgEntityType type, float enforceLineComplexity)
        {
            // The geometry must be read first: the per-type fields that follow it in the stream
            // come after the geometry data.
            Geometry geography = ReadGeometry7(reader, clippingRegion, floatArray, ref dai, enforceLineComplexity);
            switch (type)
            {
                case SkgEntityType.Land:
                    {//land, two letter code followed by the country code
                        // The first two characters are the code and the rest is the country code,
                        // so "ABXYZ" gives code "AB" and country "XYZ". A string shorter than two
                        // characters throws.
                        string code = reader.ReadString();
                        string countryCode = code.Substring(2);
                        code = code.Substring(0, 2);
                        return new TerrainGeography(countryCode, code, (AreaGeometry)geography);
                    }
                case SkgEntityType.Lake:
                    {
                        return new GroundCover((AreaGeometry)geography, GroundCoverType.InlandWaterBody);
                    }
                case SkgEntityType.BuiltUp:
                    {
                        return new BuiltUpGeography((AreaGeometry)geography);
                    }
                case SkgEntityType.Sand:
                    {
                        return new Sand((AreaGeometry)geography);
                    }
                case SkgEntityType.Railway:
                    {//railway,tunnel (tunnel is a boolean)
                        RailwayFlags flags = RailwayFlags.Default;
                        // The older format stores only a tunnel flag; Railway2 stores the full
                        // flags byte.
                        if (reader.ReadBoolean()) flags |= RailwayFlags.Tunnel;
                        return new Railway(flags, (MultiplePointsGeometry)geography);
                    }
                case SkgEntityType.Railway2:
                    {//railway2, Railway flags in binary value
                        return new Railway((RailwayFlags)reader.ReadByte(), (MultiplePointsGeometry)geography);
                    }
                case SkgEntityType.Road:
                    {//road,exit (exit is a boolean)
                        // The older road record has no type, so it defaults to Primary.
                        return new Road(RoadType.Primary, reader.ReadBoolean(), (PolylineGeometry)geography);
                    }
                case SkgEntityType.Road2:
                    {//road, road type in binary value, exit (exit is a boolean)
                        return new Road((RoadType)reader.ReadByte(), reader.ReadBoolean(), (PolylineGeometry)geography);
                    }
                case SkgEntityType.River:
                    {
                        // The older river record has no type, so it defaults to SmallLE500K.
                        return new River(RiverType.SmallLE500K, (PolylineGeometry)geography);
                    }
                case SkgEntityType.River2:
                    {//river2,river type in binary value
                        return new River((RiverType)reader.ReadByte(), (PolylineGeometry)geography);
                    }
                case SkgEntityType.Trees:
                    {
                        return new TreesGeography((AreaGeometry)geography);
                    }
                case SkgEntityType.SceneryLabel:
                    {//scenery label type in binary value, label text
                        // Arguments are evaluated left to right, so the type byte is read before
                        // the label string, which is the order they are stored in.
                        return new NameLine((PolylineGeometry)geography, (SceneryLabelType)reader.ReadByte(), reader.ReadString());
                    }
                case SkgEntityType.GroundCover:
                    {
                        return new GroundCover((AreaGeometry)geography, (GroundCoverType)reader.ReadByte());
                    }
                case SkgEntityType.PowerLineScenery:
                    {
                        // The Int32 is read and thrown away only to keep the reader in step with
                        // the stream.
                        reader.ReadInt32();
                        return new PowerLineScenery((PolylineGeometry)geography);
                    }
                case SkgEntityType.GeographicalBorder:
                    {
                        return new GeographicalBorder(reader.ReadString(), (PolylineGeometry)geography);
                    }
                // An unknown type throws, because its size is unknown and the stream cannot be
                // kept in step.
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reads geometry corrdinates from the floatArray.
        /// </summary>
        /// <param name="reader">An aritrary Reader, currently used so we can read the type of the goemetry structure.</param>
        /// <param name="clippingRegion">The clipping region.</param>
        /// <param name="floatArray">The array to read the coordinates from.</param>
        /// <param name="dai">Incremented as the coordinates are read.</param>
        /// <param name="enforceLineComplexity">The enforced line complexity used to generate this SKG file.</param>
        /// <returns>The Garvelix.Mapping.Geometry structure read.</returns>
        public static Geometry ReadGeometry7(BinaryReader reader, SphereRegion clippingRegion, float[] floatArray, ref int dai, float enforceLineComplexity)
        {
            // The type codes here must match the ones WriteGeometryFloats writes: 0 polygon, 1
            // polyline, 2 position, 3 holed polygon, 4 complex, 5 circle.
            int type = reader.ReadInt32();
            switch (type)
            {
                case 0:
                    {
                        // Skips the two bounding-box floats stored ahead of the polygon points.
                        dai += 1;//Bounding box min.
                        dai += 1;
                        int pointCount = reader.ReadInt32();
                        var pp = ReadPoints7(floatArray, ref dai, pointCount);
                        pp = SkgLoader.EnforceLineComplexity(pp, enforceLineComplexity, true);
                        return new PolygonGeometry(pp, clippingRegion);
                    }
                case 3:
                    {
                        dai += 1;//Bounding box min.
                        dai += 1;
                        int pointCount = reader.ReadInt32();
                        EarthPosition[] points = ReadPoints7(floatArray, ref dai, pointCount);
                        // These are read after the points, in the same order the writer stores
                        // them.
                        int startIndexUsed = reader.ReadInt32();
                        int[] startIndices = new int[startIndexUsed];
                        for (int i = 0; i < startIndices.Length; ++i)
                        {
                            startIndices[i] = reader.ReadInt32();
                        }
                        return new HolyPolygonGeometry(points, startIndices, clippingRegion);
                    }
                case 1:
                    {
                        int pointCount = reader.ReadInt32();
                        var pp = ReadPoints7(floatArray, ref dai, pointCount);
                        // Passes false here, where the polygon case passes true.
                        pp = SkgLoader.EnforceLineComplexity(pp, enforceLineComplexity, false);
                        return new PolylineGeometry(pp, clippingRegion);
                    }
                case 4:
                    {
                        int stepCount = reader.ReadInt32();
                        ComplexGeometryStep[] steps = new ComplexGeometryStep[stepCount];
                        for (int i = 0; i < steps.Length; ++i)
                        {
                            int t = reader.ReadInt32();
                            // Floats are read as longitude then latitude, while the writer stores
                            // latitude then longitude.
                            float longitude = floatArray[dai++];
                            float latitude = floatArray[dai++];
                            EarthPosition point = new EarthPosition(latitude, longitude);
                            if (t == 0)
                            {
                                steps[i] = new ComplexGeometryStep(point);
                            }
                            else
                            {
                                // The clockwise flag is read from the main stream, and radius and
                                // end point from the float array, just as the writer splits them.
                                bool clockwise = reader.ReadBoolean();
                                float radius = floatArray[dai++];
                                float toLongitude = floatArray[dai++];
                                float toLatitude = floatArray[dai++];
                                steps[i] = new ComplexGeometryArcStep(point, radius, new EarthPosition(toLatitude, toLongitude), clockwise);
                            }
                        }
                        return new ComplexGeometry(steps, clippingRegion);
                    }
                case 5:
                    {
                        float longitude = floatArray[dai++];
                        float latitude = floatArray[dai++];
                        float radius = floatArray[dai++];
                        return new CircleGeometry(new EarthPosition(latitude, longitude), radius, clippingRegion);
                    }
                case 2:
                    {
                        float longitude = floatArray[dai++];
                        float latitude = floatArray[dai++];
                        return new PositionGeometry(new EarthPosition(latitude, longitude));
                    }
                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reads the points from the floatArray.
        /// </summary>
        /// <param name="floatArray">The array to read from.</param>
        /// <param name="arrayPointer">Increments by the number of floats read, so calling ReadPoints7 multiple times you can load multiple PointGeometry structures.</param>
        /// <param name="pointCount">The number of points within the structure.</param>
        /// <returns>Returns an array of the loaded points.</returns>
        public static EarthPosition[] ReadPoints7(float[] floatArray, ref int arrayPointer, int pointCount)
        {
            // Each point uses two floats, [longitude, latitude], so three points advance
            // arrayPointer by 6.
            EarthPosition[] points = new EarthPosition[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                // EarthPosition takes latitude first, so the second float of each pair is passed
                // first.
                points[i] = new EarthPosition(floatArray[arrayPointer + 1], floatArray[arrayPointer]);
                arrayPointer += 2;
            }
            return points;
        }

        /// <summary>
        /// Writes the float values used by the geometry to the specified streams.
        /// </summary>
        /// <param name="mainWriter">The binary writer to write the non-point values to (unaffected by endianness).</param>
        /// <param name="pointsWriter">The binary writer to write the point values to (affected by endianness).</param>
        /// <param name="geometry">The geometry to write.</param>
        /// <param name="verticalGeometry">The vertical geometry to write. Can be null.</param>
        public static void WriteGeometryFloats(BinaryWriter mainWriter, BinaryWriter pointsWriter, Geometry geometry, VerticalGeometry verticalGeometry)
        {
            // The four vertical positions are written in the order Bottom, BottomMax, Top, TopMax,
            // ahead of the geometry type code.
            if (verticalGeometry != null)
            {
                WriteVerticalPosition(mainWriter, verticalGeometry.Bottom);
                WriteVerticalPosition(mainWriter, verticalGeometry.BottomMax);
                WriteVerticalPosition(mainWriter, verticalGeometry.Top);
                WriteVerticalPosition(mainWriter, verticalGeometry.TopMax);
            }

            CircleGeometry circle = geometry as CircleGeometry;
            if (circle != null)
            {
                mainWriter.Write(5);
                pointsWriter.Write((float)circle.Centre.LatitudeInDegrees);
                pointsWriter.Write((float)circle.Centre.LongitudeInDegrees);
                pointsWriter.Write((float)circle.Radius);
                return;
            }

            HolyPolygonGeometry holyPolygon = geometry as HolyPolygonGeometry;
            if (holyPolygon != null)
            {
                mainWriter.Write(3);
                // Two zero floats fill the bounding-box slots that the reader skips with dai += 1
                // twice.
                pointsWriter.Write((float)0); //Box min.
                pointsWriter.Write((float)0);
                mainWriter.Write(holyPolygon.Points.Length);

                foreach (EarthPosition p in holyPolygon.Points)
                {
                    pointsWriter.Write((float)p.LatitudeInDegrees);
                    pointsWriter.Write((float)p.LongitudeInDegrees);
                }

                // The count of start indices comes after all the points, in the main stream.
                mainWriter.Write(holyPolygon.StartIndices.Length);
                foreach (int c in holyPolygon.StartIndices)
                {
                    mainWriter.Write((int)c);
                }
                return;
            }

            //That polygon must always come before polyline because it is derived polyline!
            PolygonGeometry polygon = geometry as PolygonGeometry;
            // This check must come before the polyline one, or polygons would be written with type
            // code 1.
            if (polygon != null)
            {
                mainWriter.Write(0);
                pointsWriter.Write((float)0); //Box min.
                pointsWriter.Write((float)0);
                mainWriter.Write(polygon.Points.Length);

                foreach (EarthPosition p in polygon.Points)
                {
                    pointsWriter.Write((float)p.LatitudeInDegrees);
                    pointsWriter.Write((float)p.LongitudeInDegrees);
                }

                return;
            }

            PolylineGeometry polyline = geometry as PolylineGeometry;
            if (polyline != null)
            {
                mainWriter.Write(1);
                mainWriter.Write(polyline.Points.Length);

                foreach (EarthPosition p in polyline.Points)
                {
                    pointsWriter.Write((float)p.LatitudeInDegrees);
                    pointsWriter.Write((float)p.LongitudeInDegrees);
                }
                return;
            }

            PositionGeometry position = geometry as PositionGeometry;
            if (position != null)
            {
                mainWriter.Write(2);

                pointsWriter.Write((float)position.Position.LatitudeInDegrees);
                pointsWriter.Write((float)position.Position.LongitudeInDegrees);
                return;
            }

            ComplexGeometry complex = geometry as ComplexGeometry;
            if (complex != null)
            {
                mainWriter.Write(4);
                mainWriter.Write(complex.Steps.Length);

                foreach (ComplexGeometryStep step in complex.Steps)
                {
                    ComplexGeometryArcStep arcStep = step as ComplexGeometryArcStep;
                    // A 1 marks an arc step, which carries the clockwise flag and three extra
                    // floats: radius, then the end point's latitude and longitude.
                    mainWriter.Write(arcStep != null ? 1 : 0);
                    pointsWriter.Write((float)step.Point.LatitudeInDegrees);
                    pointsWriter.Write((float)step.Point.LongitudeInDegrees);
                    if (arcStep != null)
                    {
                        mainWriter.Write(arcStep.Clockwise);
                        pointsWriter.Write((float)arcStep.Radius);
                        pointsWriter.Write((float)arcStep.ToPoint.LatitudeInDegrees);
                        pointsWriter.Write((float)arcStep.ToPoint.LongitudeInDegrees);
                    }
                }
                return;
            }

            throw new NotSupportedException();
        }

        private static void WriteVerticalPosition(BinaryWriter mainWriter, VerticalPosition vp)
        {
            // Unlimited and Invalid both use type byte 1, with int.MaxValue and int.MinValue as
            // their values.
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
                mainWriter.Write((byte)(int)vp.Type);
                // The value is cast to int, so any fraction is lost.
                mainWriter.Write((int)vp.Value);
            }
        }
    }
}
