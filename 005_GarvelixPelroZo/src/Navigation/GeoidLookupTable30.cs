using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Garvelix.PelroZo.Navigation
{
   /// <summary>
   /// Little engine takes a lat and lon and converts it to a geoid height. This reads
   /// data at 30′ intervals. Values read from the stream are cached.
   /// </summary>
   public class GeoidLookupTable30 : IDisposable
   {
      const int LATRECORDS = 361;
      const int LONRECORDS = 720;
      private Stream stream;
      private Dictionary<int, float> cache;

      public GeoidLookupTable30(Stream dataStream)
      {
         this.stream = dataStream;
         this.cache = new Dictionary<int, float>();
      }

      /// <summary>
      /// Correct an ellipsoid altitude to approximately an MSL altitude.
      /// </summary>
      public float CorrectEllipsoidAltitude(double longitude, double latitude, float ellipsoidAltitude)
      {
         if (float.IsNaN(ellipsoidAltitude))
            return ellipsoidAltitude;

         // The geoid height is in feet, and dividing by 3.28084 gives metres. The altitude passed
         // in must therefore be in metres.
         float correction = this.GetGeoidHeight(longitude, latitude) / 3.28084f;
         return ellipsoidAltitude - correction;
      }

      public float GetGeoidHeight(double longitude, double latitude)
      {
         // Rows run from 90°N, so latitude 90 gives row 0 and -90 gives row 360, which is 361 rows
         // in total. Longitudes west of 0 wrap by adding 720 columns. For example, -0.5° gives -1
         // and wraps to column 719.
         int latindex = (int) Math.Round((90 - latitude) * 2);
         int lonindex = (int) Math.Round(longitude * 2);
         if (lonindex < 0) lonindex += LONRECORDS;

         // Each record is a 2-byte Int16 giving centimetres. The byte offset doubles as the cache
         // key, so one entry is stored per grid cell.
         int offset = latindex * LONRECORDS * 2 + lonindex * 2;
         float height;
         if (this.cache.TryGetValue(offset, out height))
            return height;

         this.stream.Seek(offset, SeekOrigin.Begin);
         byte[] buffer = new byte[2];
         this.stream.Read(buffer, 0, buffer.Length);
         // BitConverter uses the machine's byte order, so the data file must match it.
         float metres = (Int16) BitConverter.ToInt16(buffer, 0) / 100f;
         height = metres * 3.28084f;

         this.cache[offset] = height;
         return height;
      }

      public void Dispose()
      {
         if (this.stream != null)
            this.stream.Close();
      }
   }
}
