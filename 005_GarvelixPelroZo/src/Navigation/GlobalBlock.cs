/*
 * Maps positions on the earth to fixed-size map blocks and reads values out of them.
 * EncodeBlockNumber turns a position into a GlobalBlockAddress, a hemisphere flag plus a block
 * number. DecodeBlockNumber reverses that into a south-west corner and spans, which Create scales
 * into a GlobalBlock. GetBinValue then picks one of 4×32 bytes for a position inside that block.
 * BitInputStream reads most-significant-bit-first values from a byte range.
 */
using System;
using System.Diagnostics;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
   /// <summary>
   /// A global block is the basic map data item that we use, containing 4x32 bytes.
   /// </summary>
   struct GlobalBlockAddress
   {
      public bool South;
      public int BlockNumber;

      public GlobalBlockAddress(bool south, int blockNumber)
      {
         this.South = south;
         this.BlockNumber = blockNumber;
      }

      public override int GetHashCode()
      {
         // Equal addresses compare field by field, so they always produce the same XOR hash, which
         // lets the struct serve as a dictionary key.
         return BlockNumber.GetHashCode() ^ South.GetHashCode();
      }

      public override bool Equals(object obj)
      {
         if (obj is GlobalBlockAddress)
            return (GlobalBlockAddress)obj == this;
         // Objects that are not a GlobalBlockAddress fall back to ValueType.Equals.
         return base.Equals(obj);
      }

      public static bool operator ==(GlobalBlockAddress left, GlobalBlockAddress right)
      {
         return left.South == right.South && left.BlockNumber == right.BlockNumber;
      }

      public static bool operator !=(GlobalBlockAddress left, GlobalBlockAddress right)
      {
         return !(left == right);
      }
   }

   class GlobalBlock
   {
      public const double LatSpan = 0.06666667014360428;    // 4 NM N-S all the time.
      private SphereRegion region;
      private float lonSpan;
      private float latSpan;

      public GlobalBlock()
      {
      }

      /// <summary>
      /// intensities must hold at least 128 bytes laid out as 4 rows of 32, starting with the
      /// northernmost row.
      /// </summary>
      public byte GetBinValue(byte[] intensities, EarthPosition position)
      {
         // Limit the position to the block. This deals with situations near the edges.
         if (position.LongitudeInDegrees < this.region.LongitudeStart)
            position.LongitudeInDegrees = (float)this.region.LongitudeStart;
         // The clamps keep both offsets non-negative, so the Math.Min caps below only have to
         // bound the upper end.
         if (position.LongitudeInDegrees > this.region.LongitudeStart + this.region.LongitudeSpan)
            position.LongitudeInDegrees = (float)this.region.LongitudeStart + (float)this.region.LongitudeSpan;
         if (position.LatitudeInDegrees < this.region.FurthestSouth)
            position.LatitudeInDegrees = (float)this.region.FurthestSouth;
         if (position.LatitudeInDegrees > this.region.FurthestNorth)
            position.LatitudeInDegrees = (float)this.region.FurthestNorth;

         // Now we find the row and column for the position and get the right value out of the block.
         int row = Math.Min((int) Math.Round((this.region.FurthestNorth - position.LatitudeInDegrees) / this.latSpan * 4), 3);
         int column = Math.Min((int) Math.Round((position.LongitudeInDegrees - this.region.LongitudeStart) / this.lonSpan * 32), 31);
         // A position on the north-west corner gives row 0 and column 0, so index 0. One on the
         // south-east corner computes 4 and 32, which are capped to 3 and 31, so index 127.
         // Rounding sends a point more than halfway into a row or column to the next one.
         int index = row * 32 + column;
         return intensities[index];
      }

      /// <summary>
      /// Fetches the sphere region that corresponds with this block.
      /// </summary>
      public SphereRegion Region
      {
         get { return this.region; }
      }

      /// <summary>
      /// Create a global block for an encoded block number.
      /// </summary>
      public static GlobalBlock Create(GlobalBlockAddress address, int scaleFactor)
      {
         EarthPosition southWest;
         float lonSpan, latSpan;
         // Create returns null for any address DecodeBlockNumber rejects.
         if (!DecodeBlockNumber(address.South, address.BlockNumber, out southWest, out lonSpan, out latSpan))
            return null;
         
         // The south-west corner stays fixed while both spans grow. A scaleFactor of 2 on a 0.8°
         // block gives a region 1.6° wide and about 0.1333° tall.
         lonSpan *= scaleFactor;
         latSpan *= scaleFactor;
         SphereRegion region = SphereRegion.FromSpan(
            southWest.LongitudeInDegrees, lonSpan, southWest.LatitudeInDegrees, southWest.LatitudeInDegrees + latSpan);

         GlobalBlock block = new GlobalBlock();
         block.region = region;
         block.lonSpan = lonSpan;
         block.latSpan = latSpan;
         return block;
      }

      /// <summary>
      /// Encode a block number from a location and return the south and block number.
      /// </summary>
      public static GlobalBlockAddress EncodeBlockNumber(EarthPosition position)
      {
         // Here "south" means beyond ±60° latitude. The returned South flag instead means a
         // latitude below zero.
         bool south = Math.Abs(position.LatitudeInDegrees) >= 60;
         double longitude = position.LongitudeInDegrees < 0 ? 360 + position.LongitudeInDegrees : position.LongitudeInDegrees;
         double lonBlock = south ? 1.6f : 0.8f;
         int lonIndex = (int)(longitude / lonBlock);
         if (south)
            lonIndex *= 2;
         // For latitude 51.5 and longitude −1.0, the longitude becomes 359. The column is
         // (int)(359/0.8) = 448 and the row is (int)(51.5/LatSpan) = 772, so the block number is
         // 772×450+448 = 347848. At |latitude| 60 the row is 900, which is where block 405000
         // starts.
         int address = (int)(Math.Abs(position.LatitudeInDegrees) / LatSpan) * 450 + lonIndex;
         return new GlobalBlockAddress() { South = position.LatitudeInDegrees < 0, BlockNumber = address };
      }

      /// <summary>
      /// Decode a block number to a south-west position.
      /// </summary>
      public static bool DecodeBlockNumber(bool south, int blockNumber, out EarthPosition southWest, out float lonSpan, out float latSpan)
      {
         latSpan = (float) LatSpan;
         southWest = EarthPosition.Unknown;
         lonSpan = 0.0f;
         if (blockNumber < 0 || blockNumber > 607498) return false;
         // Above 60° Encode doubles the column index, so valid high-latitude numbers are always
         // even.
         if (blockNumber > 405000 && blockNumber % 2 == 1) return false;

         float latitude = (blockNumber / 450) * latSpan;
         if (blockNumber < 405000)
            lonSpan = 0.8f;
         else
            lonSpan = 1.6f;
         // Block 347848 decodes to column 448, giving 358.4°, which wraps to −1.6°, and row 772,
         // giving about 51.467°. That corner contains the encoded position.
         float longitude = (blockNumber % 450) * 0.8f;
         if (longitude >= 180) longitude -= 360;
         if (south)
         {
            // Rows count away from the equator. In the southern hemisphere the negated latitude is
            // the block's northern edge, so one span is subtracted to reach its southern edge.
            latitude = -latitude;
            latitude -= latSpan;
         }

         southWest = new EarthPosition(longitude, latitude);
         return true;
      }
   }

   /// <summary>
   /// Bits are read from bit 7 down to bit 0 of each byte. The stream starts at index start of
   /// data.
   /// </summary>
   class BitInputStream
   {
      byte[] data;
      int start;
      int length;
      int bytePosition;
      int bitPosition;

      public BitInputStream(byte[] data, int start, int length)
      {
         this.data = data;
         this.start = start;
         this.length = length;
         this.bytePosition = start;
         this.bitPosition = 7;
      }

      /// <summary>
      /// Move safely to the start of the next whole byte.
      /// </summary>
      public void FinishCurrentByte()
      {
         // An already byte-aligned stream is left where it is. The Debug.Assert bounds checks run
         // only in debug builds.
         if (this.bitPosition != 7)
         {
            this.bytePosition++;
            this.bitPosition = 7;
            Debug.Assert(this.bytePosition < this.start + this.length);
         }
      }

      public bool ReadBoolean()
      {
         Debug.Assert(this.bytePosition < this.start + this.length);
         bool result = ((this.data[this.bytePosition] >> this.bitPosition) & 1) == 1;
         this.bitPosition--;
         if (this.bitPosition < 0)
         {
            this.bytePosition++;
            this.bitPosition = 7;
         }

         return result;
      }

      public int ReadInt(int bits)
      {
         int result = 0;
         // For a byte starting 101, ReadInt(3) builds 1, shifts to 2, keeps 2, shifts to 4, then
         // adds 1 to give 5. The final bit is not shifted, and ReadInt(0) returns 0.
         for (int i = 0; i < bits; i++)
         {
            bool bit = this.ReadBoolean();
            result |= bit ? 1 : 0;
            if (i < bits - 1)
               result <<= 1;
         }

         return result;
      }

      /// <summary>
      /// This is an absolute index into data, including the start offset, not a count from start.
      /// </summary>
      public int BytePosition
      {
         get { return this.bytePosition; }
      }
   }
}
