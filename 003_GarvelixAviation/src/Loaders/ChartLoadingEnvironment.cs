using System;
using System.IO;
using System.Runtime.InteropServices;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// Buffers shared by the loaders while one thread loads chart files, so that loading does not
    /// allocate anew for every block it reads.
    /// </summary>
    public class ChartLoadingEnvironment
    {
        private byte[] floatBuffer = new byte[0];

        public ChartLoadingEnvironment()
        {
            ByteArrayCache = new ArrayCache<byte>();
            PositionArrayCache = new ArrayCache<EarthPosition>();
        }

        public ArrayCache<byte> ByteArrayCache { get; private set; }
        public ArrayCache<EarthPosition> PositionArrayCache { get; private set; }

        /// <summary>
        /// Reads count little-endian floats from the stream. The result lives in a buffer of this
        /// environment and is only good until the next call.
        /// </summary>
        public ReadOnlySpan<float> ReadFloatsFromStream(Stream stream, int count)
        {
            int byteCount = count * 4;
            if (floatBuffer.Length < byteCount)
                floatBuffer = new byte[byteCount];
            for (int read = 0, n; read < byteCount; read += n)
                if ((n = stream.Read(floatBuffer, read, byteCount - read)) == 0) throw new EndOfStreamException();
            return MemoryMarshal.Cast<byte, float>(new ReadOnlySpan<byte>(floatBuffer, 0, byteCount));
        }

        /// <summary>
        /// Reduces points[first..last] to the points that keep the line within tolerance (nautical
        /// miles) of its course, as GeometryUtilities.ReduceLineComplexity does; the result is a new
        /// array, so points may be a rented one.
        /// </summary>
        public EarthPosition[] ReduceLineComplexity(EarthPosition[] points, int first, int last, float tolerance)
        {
            EarthPosition[] range = new EarthPosition[last - first + 1];
            Array.Copy(points, first, range, 0, range.Length);
            return GeometryUtilities.ReduceLineComplexity(range, tolerance, false);
        }
    }
}
