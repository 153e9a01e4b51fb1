/*
 * Reads geoid heights from a file of big-endian 16-bit values on a quarter-degree grid, converts
 * each to feet and caches it by byte offset, then subtracts it to turn ellipsoid altitudes into
 * heights above the geoid. The file stays open from construction until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Garvelix.Aviation.Managers
{
    public class GeoidLookupTable : IDisposable
    {
        private const int LATRECORDS = 721;
        private const int LONRECORDS = 1440;
        private string dataFile;
        private FileStream stream;
        private Dictionary<int, float> cache;

        public GeoidLookupTable(string dataFile)
        {
            this.dataFile = dataFile;
            cache = new Dictionary<int, float>();
            stream = new FileStream(dataFile, FileMode.Open, FileAccess.Read);
        }

        public float CorrectEllipsoidAltitude(double longitude, double latitude, float ellipsoidAltitude)
        {
            if (float.IsNaN(ellipsoidAltitude))
                return ellipsoidAltitude;

            float geoidHeight = GetGeoidHeight(longitude, latitude);
            return ellipsoidAltitude - geoidHeight;
        }

        public float GetGeoidHeight(double longitude, double latitude)
        {
            // Rows run from latitude 90 down to -90 and columns eastward from longitude 0, four
            // per degree. Longitude -0.5 gives -2, which wraps to 1438, and latitude 45 gives row
            // 180, so the offset is 180*1440*2 + 1438*2 = 521276.
            int latRecord = (int)Math.Round((90 - latitude) * 4);
            int lonRecord = (int)Math.Round(longitude * 4);
            if (lonRecord < 0)
                lonRecord += LONRECORDS;
            int offset = latRecord * LONRECORDS * 2 + lonRecord * 2;
            float result;
            if (cache.TryGetValue(offset, out result))
                return result;

            stream.Seek(offset, SeekOrigin.Begin);
            byte[] array = new byte[2];
            stream.Read(array, 0, array.Length);
            short value = BitConverter.ToInt16(array, 0);
            // On a little-endian host this swaps the bytes, so the file is read as big-endian.
            value = IPAddress.HostToNetworkOrder(value);
            float val =  value / 100f;

            float resultFeet = val * 3.28084f;

            cache[offset] = resultFeet;

            return resultFeet;
        }

        public void Dispose()
        {
            if (stream != null)
                stream.Close();
        }
    }
}
