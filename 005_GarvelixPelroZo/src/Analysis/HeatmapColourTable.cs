/*
 * Reads a heatmap colour table from a stream: an int32 entry count, then four bytes per entry in
 * A, R, G, B order. The first 30% of entries are faded in from transparent. ConvertBitmap writes
 * this format from the top row of a bitmap.
 */
using System.IO;
using System.Drawing;
using System.Text;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Analysis
{
	internal class HeatmapColourTable
	{
		public int[] Colours;

		private HeatmapColourTable(int[] colours)
		{
			Colours = colours;
		}

		public static HeatmapColourTable FromStream(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
			int[] colours = new int[reader.ReadInt32()];
			for (int i = 0; i < colours.Length; i++)
			{
				// The byte order is alpha, red, green, blue, matching what ConvertBitmap writes.
				Color color = Color.FromArgb(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
				// Bodge for low level colouring: fade the lowest colours in from transparent.
				float idx = (float)i / colours.Length;
				// For 100 entries, entry 15 gives idx 0.15 and blends 49.5% of its colour; entries
				// from 30 onward stay unchanged.
				if (idx >= 0.0f && idx < 0.3)
				{
					color = ColorUtility.InterpolateColors(ColorUtility.Transparent, color, idx * 3.3f);
				}
				colours[i] = ColorUtility.GetRawColor(color);
			}
			return new HeatmapColourTable(colours);
		}

		public static void ConvertBitmap(string bitmapPath, string outputPath)
		{
			using (FileStream input = File.Create(outputPath))
			{
				BinaryWriter writer = new BinaryWriter(input, Encoding.UTF8);
				using (Bitmap bitmap = (Bitmap)Image.FromFile(bitmapPath))
				{
					writer.Write(bitmap.Width);
					// One entry is written per pixel of row 0, so the table's length equals the
					// bitmap width.
					for (int i = 0; i < bitmap.Width; i++)
					{
						Color pixel = bitmap.GetPixel(i, 0);
						writer.Write(pixel.A);
						writer.Write(pixel.R);
						writer.Write(pixel.G);
						writer.Write(pixel.B);
					}
				}
			}
		}
	}
}
