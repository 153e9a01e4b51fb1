using System;
using System.Drawing;
using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
    /// <summary>
    /// Turns a grid of per-cell counts into a bitmap, colouring each non-zero cell by its rank
    /// among all non-zero counts, so a few very busy cells don't wash out the rest.
    /// </summary>
    internal class HeatmapColouring
    {
        private short[,] data;

        public HeatmapColouring(short[,] data)
        {
            this.data = data;
        }

        public unsafe Bitmap Colour(HeatmapColourTable colours)
        {
            int width = data.GetLength(0);
            int height = data.GetLength(1);

            float[,] normalisedData = NormaliseData(data);

            // Remap 0-1 into 0.05-1. This makes the very lowest values not get coloured at all, which tends
            // to help simplify the image.
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    var value = normalisedData[x, y];
                    // Worked example: a quantile of 0 becomes 0.05 and 0.5 becomes 0.525, so the
                    // output range is 0.05 to 1. NaN stays NaN.
                    value = 0.05f + (value * 0.95f);
                    normalisedData[x, y] = value;
                }
            }

            MemoryBitmap bmp = MemoryBitmap.Create(width, height);
            using (MemoryBitmapData data = bmp.LockBits())
            {
                int* pixels = (int*)(void*)data.Scan0;

                // Stride is counted in ints, not bytes, so this assumes the locked rows are
                // exactly width 32-bit pixels with no padding.
                int stride = width;

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        var value = normalisedData[x, y];
                        int colour;
                        if (float.IsNaN(value))
                        {
                            // Zero-count cells map to 0 rather than a table entry, leaving them
                            // out of the colour scale.
                            colour = 0;
                        }
                        else
                        {
                            // With a 256-entry table, 0.05 gives index Ceiling(12.75) = 13 and 1.0
                            // gives 255, so the index never goes past the end.
                            colour = colours.Colours[(int)Math.Ceiling(value * (colours.Colours.Length - 1))];
                        }

                        pixels[y * stride + x] = colour;
                    }
                }
            }

            return bmp.Bitmap;
        }

        private static float[,] NormaliseData(short[,] data)
        {
            // Assume data is the frequency that something occurs, rendered into the range 0-int16.Max.
            // Produce a quantile normalised version of it with values in the range 0-1, ignoring zero entries.
            // Zero entries become NaN.

            int dataWidth = data.GetLength(0);
            int dataHeight = data.GetLength(1);

            int maxValue = 0;

            foreach (var value in data)
            {
                if (value > maxValue)
                {
                    maxValue = value;
                }
            }

            // Negative inputs are outside the assumed range and would index below zero here;
            // maxValue starts at 0, so an all-zero grid gives a one-slot table.
            int[] valueCounts = new int[maxValue + 1];

            foreach (var value in data)
            {
                if (value == 0)
                {
                    continue;
                }

                valueCounts[value]++;
            }

            int total = 0;

            foreach (var count in valueCounts)
            {
                total += count;
            }

            float[] quantiles = new float[maxValue + 1];
            for (short value = 1; value <= maxValue; value++)
            {
                var countLower = GetCountLower(value, valueCounts);

                // When every cell is zero, total is 0, but this loop doesn't run, so there is no
                // division by zero.
                float quantile = countLower / (float)total;

                quantiles[value] = quantile;
            }


            float[,] renderedData = new float[dataWidth, dataHeight];

            for (int x = 0; x < dataWidth; x++)
            {
                for (int y = 0; y < dataHeight; y++)
                {
                    var value = data[x, y];

                    if (value == 0)
                    {
                        renderedData[x, y] = float.NaN;
                        continue;
                    }

                    // Return the quantile value for this position, i.e. the fraction of values which are smaller
                    // than the value at this position.
                    var quantile = quantiles[value];
                    renderedData[x, y] = quantile;
                }
            }

            return renderedData;
        }

        private static int GetCountLower(short value, int[] valueCounts)
        {
            // Return the count of every value stored in valueCounts which is smaller than `value`.

            int result = 0;

            // Starts at 1 because zero counts are never tallied. This runs once per distinct
            // value, which is quadratic in maxValue.
            for (int i = 1; i < value; i++)
            {
                result += valueCounts[i];
            }

            return result;
        }
    }
}
