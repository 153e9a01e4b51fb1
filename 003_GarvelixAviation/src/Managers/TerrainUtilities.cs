/*
 * Loads a landlocked table holding one bit per block from a stream and answers lookups. The format
 * is an Int32 bit count followed by ceil(count/32) Int32 words, where bit j of word k is bit
 * 32k+j.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using Garvelix.Aviation;

namespace Garvelix.Aviation.Managers
{
    public static class TerrainUtilities
    {
        static BitArray landlockedBlocks;

        public static void InitializeLandlockedBlocks(Stream stream)
        {
            landlockedBlocks = DeserializeBitArray(stream);
        }

        public static bool IsLandlockedBlock(int blockAddress)
        {
            // Returns false until InitializeLandlockedBlocks has run; an address outside the table
            // throws ArgumentOutOfRangeException.
            if (landlockedBlocks != null)
                return landlockedBlocks[blockAddress];

            return false;
        }

        public static BitArray DeserializeBitArray(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            int count = reader.ReadInt32();
            int[] intArray = new int[(count + 31) / 32];
            for (int i = 0; i < intArray.Length; i++)
                intArray[i] = reader.ReadInt32();
            BitArray bitArray = new BitArray(intArray);
            // Trims the padding bits of the last word: a count of 40 reads 2 words (64 bits) and
            // keeps 40, and a negative count yields an empty array.
            bitArray.Length = Math.Max(count, 0);
            return bitArray;
        }

        public static void SerializeBitArray(BitArray bitArray, Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(bitArray.Length);
            for (int i = 0; i < bitArray.Length; i += 32)
            {
                int val = 0;
                for (int j = 0; j < 32; j++)
                {
                    if (i + j < bitArray.Length && bitArray[i + j])
                        val |= 1 << j;
                }
                writer.Write(val);
            }
        }
    }
}
