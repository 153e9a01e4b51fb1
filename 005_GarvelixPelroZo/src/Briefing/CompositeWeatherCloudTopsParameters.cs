/*
 * Turns packed cloud-top bytes from a projected data grid into a coloured map bitmap, plus a key
 * and point queries for it. The constructor builds two 256-entry tables once: one maps each raw
 * tops byte to a colour index, and one maps each index to a packed ARGB int. Indices 1–49 cover
 * tops below GoodCloudtops and 50–99 cover tops from it upward. DecodeInputImage then needs only
 * two array lookups per pixel. DrawKey draws the same two palettes as bars, and HitTest unpacks
 * the raw channels at one pixel.
 */
using System;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Threading;

	using Garvelix.Aviation.Weather.Forecasts;

	#region Composite Weather CloudTops Parameters

	internal class CompositeWeatherCloudTopsParameters : CompositeWeatherParameters
	{
		/// <summary>
		/// Tops threshold in feet. It is read by the constructor to build the lookups and by
		/// DrawKey for its label, so writing it after construction changes the key text but not the
		/// decoded colours.
		/// </summary>
		public int GoodCloudtops;

		/// <summary>
		/// Shared alpha of 210 out of 255, so every tops colour stays slightly see-through over the
		/// map.
		/// </summary>
		private const int TRANSPARENTCOLOR = 210;
		/// <summary>
		/// Five evenly spaced stops for indices 50–99. The key's right bar uses stops 0, 0.25, 0.5,
		/// 0.75 and 1 to match the spacing GetColor assumes.
		/// </summary>
		public static Color[] FlareColors = new[]
		{
			Color.FromArgb(TRANSPARENTCOLOR, 236, 175, 128),
			Color.FromArgb(TRANSPARENTCOLOR, 228, 113, 94),
			Color.FromArgb(TRANSPARENTCOLOR, 193, 064, 103),
			Color.FromArgb(TRANSPARENTCOLOR, 133, 48, 112),
			Color.FromArgb(TRANSPARENTCOLOR, 074, 034, 098),
		};
		public static Color[] SalmonColors = new[]
		{
			Color.FromArgb(TRANSPARENTCOLOR, 250, 128, 114),
			Color.FromArgb(TRANSPARENTCOLOR, 198, 104, 93),
			Color.FromArgb(TRANSPARENTCOLOR, 147, 81, 073),
			Color.FromArgb(TRANSPARENTCOLOR, 096, 058, 053),
			Color.FromArgb(TRANSPARENTCOLOR, 046, 035, 034),
		};
		/// <summary>
		/// Two stops blended across indices 1–49 and drawn as the key's left bar.
		/// </summary>
		public static Color[] TestColors = new []
		{
			Color.FromArgb(TRANSPARENTCOLOR,255, 255, 255),//transparent white
			Color.FromArgb(TRANSPARENTCOLOR, 164, 204, 144),
		};

		/// <summary>
		/// Maps a raw tops byte (0–255) to a colour index. Index 0 means no data.
		/// </summary>
		private byte[] topsLookup;
		Color[] fullColorLookup;
		/// <summary>
		/// Packed ARGB int for each colour index, in the format GetRawColor produces. Each int is
		/// written straight into the bitmap.
		/// </summary>
		int[] colorLookup;//ARGB color lookup for each intensity

		public CompositeWeatherCloudTopsParameters(int goodCloudtops)
		{
			this.GoodCloudtops = goodCloudtops;

			this.topsLookup = new byte[256];
			for (int i = 0; i < this.topsLookup.Length; i++)
			{
				// Each possible byte is unpacked to feet and classified once, so decoding never
				// repeats this work per pixel.
				this.topsLookup[i] = this.CalculateTopsResult(CompositeWeatherTileRenderer.UnpackTopsIntoFeet((byte)i));
			}

			this.fullColorLookup = new Color[256];
			this.colorLookup = new int[256];
			// Index 0 is transparent, 1–49 are blended from TestColors, 50–99 from FlareColors,
			// and 100 or above is magenta.
			for (int i = 0; i < this.colorLookup.Length; i++)
			{
				Color argb;
				if (i == 0)
					//no data case
				{
					argb = Color.Transparent;
				}
				else if (i >= 1 && i < 50)
					//low-medium cloudtops
				{
					argb = GetColor(TestColors, CompositeWeatherTileRenderer.GetPercentage(i, 1, 49, 0, 1));
				}
				else if (i >= 50 && i < 100)
					//high cloudtops
				{
					argb = GetColor(FlareColors, CompositeWeatherTileRenderer.GetPercentage(i, 50, 99, 0, 1));
				}
				else
					//towering cloudtops
				{
					argb = Color.Magenta;
				}

				this.fullColorLookup[i] = argb;
				this.colorLookup[i] = CompositeWeatherPersonalThresholdParameters.GetRawColor(argb);
			}
		}

		/// <summary>
		/// Spreads percentage over the palette's gaps and blends the two nearest entries. With 5
		/// colours and 0.6, scalar is 2.4, so entries 2 and 3 are blended at 0.4. With 0.5, both
		/// indices are 2. Indices stay inside the palette only while percentage is between 0 and 1.
		/// </summary>
		public static Color GetColor(Color[] palette, float percentage)
		{
			float scalar = (percentage * (palette.Length - 1));
			int lowerIndex = (int)Math.Floor(scalar);
			int upperIndex = (int)Math.Ceiling(scalar);
			Color lower = palette[lowerIndex];
			Color higher = palette[upperIndex];
			float blend = scalar - lowerIndex;
			return ColorUtility.InterpolateColors(lower, higher, blend);
		}

		byte CalculateTopsResult(float topsFeet)
		{
			// NaN (no tops) maps to index 0, the transparent entry.
			if (float.IsNaN(topsFeet))
			{
				return 0;
			}

			float result;
			if (topsFeet < this.GoodCloudtops)
			{
				//Parts 1: 1k increments from 0k to goodcloudtops
				topsFeet = (float)(Math.Floor(topsFeet / 1000) * 1000);
				result = CompositeWeatherTileRenderer.GetPercentage(topsFeet, 0, GoodCloudtops, 1, 49);
			}
			else
			{
				//Part 2: 2k increments from goodcloudtops to maxceiling
				topsFeet = (float)(Math.Floor(topsFeet / 2000) * 2000);
				result = CompositeWeatherTileRenderer.GetPercentage(topsFeet, this.GoodCloudtops, 35000, 50, 99);
			}

			return (byte)Math.Round(result);
		}

		/// <summary>
		/// Produces one output pixel per input pixel; pixelSpacing is not used here. It reads only
		/// channel 2 of the interleaved grid and returns null if cancellation is seen, so callers
		/// must handle null.
		/// </summary>
		public override unsafe MemoryBitmap DecodeInputImage(ProjectedDataGrid rawImage, int pixelSpacing, CancellationToken cancellationToken)
		{
			int outputWidth = rawImage.Width;
			int outputHeight = rawImage.Height;

			MemoryBitmap bitmap = MemoryBitmap.Create(rawImage.Width, rawImage.Height);
			bool cancelled = false;
			int tOffset = rawImage.GetChannelOffset(2);
			using (MemoryBitmapData resultData = bitmap.LockBits())
			{
				int* resultScan0 = (int*)resultData.Scan0;
				for (int y = 0; y < outputHeight; y++)
				{
					// The grid stores Channels.Length bytes per pixel, one row after another, so a
					// row starts at y × Width × channel count.
					int tRowBase = y * rawImage.Width * rawImage.Channels.Length;
					// Stride is in bytes, while the pointer steps in 4-byte ints.
					int resultRowBase = y * resultData.Stride / 4;
					for (int x = 0; x < outputWidth; x++)
					{
						byte tData = rawImage.Data[tRowBase + tOffset];
						tRowBase += rawImage.Channels.Length;

						byte result = this.topsLookup[tData];

						int iResult = this.colorLookup[result];
						resultScan0[resultRowBase++] = iResult;
					}

					// Cancellation is checked once per row, not per pixel, to keep the inner loop
					// small.
					if (cancellationToken.IsCancellationRequested)
					{
						cancelled = true;
						break;
					}
				}
			}

			// The bitmap is disposed only after the using block has released its lock.
			if (cancelled)
			{
				bitmap.Dispose();
				return null;
			}

			return bitmap;
		}

		/// <summary>
		/// Converts feet to the user's vertical units. Concise mode shows thousands with a "k": a
		/// converted 3000 gives "3k", and 3500 gives "3.5k". A fraction under 0.01 is dropped.
		/// </summary>
		private static string FormatCeiling(float ceilingFeet, bool concise)
		{
			double p = Aviation.FormattingOptions.Default.ConvertVerticalDistance(ceilingFeet);
			if (concise)
			{
				p /= 1000;
				if (p % 1 < .01)
					return p.ToString("n0") + "k";
				return p.ToString("n1") + "k";
			}
			return p.ToString("n0");
		}

		/// <summary>
		/// Draws a one-row key centred at the bottom of clientBounds and returns its rectangle. The
		/// row holds a label, the threshold value, and two gradient bars.
		/// </summary>
		public override Rectangle DrawKey(DrawingContext context, Rectangle clientBounds, FontCache mapFonts)
		{
			Color nameForeColor = ColorUtility.FromArgb(44, 133, 243);
			Color nameGradientEdgeColor = ColorUtility.FromArgb(32, 91, 218);

			// Keys narrower than 80 mm use a short label, no unit suffix, and "k" values.
			bool conciseFormatting = clientBounds.Width < ScaledRendering.MM(80);
			string ceilingLabelText = conciseFormatting ? "Tops" : "Lowest Tops";
			if (!conciseFormatting)
			{
				ceilingLabelText = ceilingLabelText + " (" + Aviation.FormattingOptions.Default.GetVerticalDistanceUnits() + ")";
			}

			string goodCeilingText1 = FormatCeiling(this.GoodCloudtops, conciseFormatting);

			Font labelFont = mapFonts.SmallFont;
			Size labelSize = context.MeasureText(ceilingLabelText, labelFont);
			Size gradientLabelSize = context.MeasureText("AaBbCc", mapFonts.MediumFont);
			int columnaWidth = context.MeasureText(goodCeilingText1, mapFonts.MediumFont).Width + UIElementSize.StandardPadding;
			// Each column is at least 6 mm wide (concise) or 10 mm wide, even when the value text
			// is shorter.
			columnaWidth = Math.Max(columnaWidth, (int)ScaledRendering.MM(conciseFormatting ? 6 : 10));

			//measure labels
			int labelWidth = labelSize.Width;
			int boxWidth = UIElementSize.StandardPadding + UIElementSize.StandardPadding + labelWidth + (columnaWidth * 2);

			float shadowSize = ScaledRendering.MM(1f); //so we're big enough for a little shadow just like other key files
			int gap = (int)ScaledRendering.MM(.5f);
			// Inner height is one text row plus gap plus shadow. After the text row, about gap
			// plus shadow is left for the bars.
			float boxHeight = UIElementSize.StandardPadding + UIElementSize.StandardPadding + (gradientLabelSize.Height * 1f/*values*/) + gap + shadowSize; //includes room for a drop-shadow
			Rectangle boxRectangle = Rectangle.Round(new RectangleF(clientBounds.X + (clientBounds.Width / 2) - (boxWidth / 2), clientBounds.Bottom - boxHeight, boxWidth, boxHeight));

			Rectangle nameArea;

			using (var backgroundPath = ((RectangleF)boxRectangle).CreateRoundedRectangle(UIElementSize.StandardPadding, UIElementSize.StandardPadding, 0, 0))
			{
				context.DrawPath(backgroundPath, new SkyDemonSolidBrush(Color.White), null);
				context.DrawPath(backgroundPath, null, new SkyDemonPen(nameGradientEdgeColor));
			}

			nameArea = boxRectangle;
			nameArea.Inflate(-UIElementSize.StandardPadding, -UIElementSize.StandardPadding);

			context.DrawText(ceilingLabelText, labelFont, new Rectangle(nameArea.X, nameArea.Y, labelSize.Width, labelSize.Height), TextHAlign.Center, TextVAlign.Middle, false, nameForeColor);
			nameArea.X += labelWidth;
			nameArea.Width -= labelWidth;
			// The text box spans two columns and is centred, so the threshold value sits over the
			// join between the two bars.
			context.DrawText(goodCeilingText1, mapFonts.MediumFont, new Rectangle(nameArea.X, nameArea.Y, columnaWidth * 2, gradientLabelSize.Height), TextHAlign.Center, TextVAlign.Middle, false, nameForeColor);

			nameArea.Y += gradientLabelSize.Height;
			nameArea.Height -= gradientLabelSize.Height;

			context.DrawHorizontalGradient(new RectangleF(nameArea.X, nameArea.Y, columnaWidth, nameArea.Height), TestColors,
				new[] { 0f, 1f });
			context.DrawHorizontalGradient(new RectangleF(nameArea.X + columnaWidth, nameArea.Y, columnaWidth, nameArea.Height), FlareColors,
				new[] { 0f, 0.25f, 0.5f, 0.75f, 1f });

			return boxRectangle;
		}

		/// <summary>
		/// Reads the channels at one pixel. Tops is NaN when channel 2 is absent, because
		/// GetChannelOffset then returns -1.
		/// </summary>
		public override object HitTest(CompositeWeatherInputTile inputTile, ProjectedDataGrid bitmap, int inputBasePixel, CompositeHitTestFlags flags)
		{
			int tOffset = bitmap.GetChannelOffset(0);
			int cOffset = bitmap.GetChannelOffset(1);
			int tpOffset = bitmap.GetChannelOffset(2);
			byte t = bitmap.Data[inputBasePixel + tOffset];
			byte c = bitmap.Data[inputBasePixel + cOffset];
			byte tp = (tpOffset != -1) ? bitmap.Data[inputBasePixel + tpOffset] : (byte)0;
			// Visibility is decoded only when the VirtualRadar flag is set; otherwise it is NaN.
			float v = ((flags & CompositeHitTestFlags.VirtualRadar) == CompositeHitTestFlags.VirtualRadar)
				? CompositeWeatherTileRenderer.UnpackVisibilityIntoMetres(t)
				: float.NaN;
			float ceiling = CompositeWeatherTileRenderer.UnpackCeilingIntoFeet(c);
			// Always true here, so TopsSpecified is set whatever the flags are.
			bool virtualRadarColorApplies = true;
			var tops = (tpOffset != -1) ? CompositeWeatherTileRenderer.UnpackTopsIntoFeet(tp) : Single.NaN;
			return new CompositeWhatsHereData()
			{
				Model = inputTile.Model,
				Timestamp = inputTile.Timestamp,
				TopsSpecified = virtualRadarColorApplies,
				TopsFeet = tops,
				CeilingFeet = ceiling,
				VisibilityMetres = v
			};
		}
	}

	#endregion
}
