/*
 * Colours a weather map by a pilot's own ceiling and visibility limits. The constructor turns the
 * four thresholds into 256-entry lookups from raw ceiling and visibility bytes to a severity
 * index. It also builds a table from index to packed ARGB. Bands are good 0–24, marginal 25–99,
 * bad 100–149 and 150–159 for the Ts colours, with magenta above that. DecodeInputImage samples
 * the grid, takes the worse of the two indices per pixel, and writes its colour. DrawKey explains
 * the bands, and HitTest returns the unpacked values at one pixel.
 */
using System;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Threading;

	using Garvelix.Aviation.Weather.Forecasts;

	#region Composite Weather Personal Threshold Parameters

	internal class CompositeWeatherPersonalThresholdParameters : CompositeWeatherParameters
	{
		/// <summary>
		/// Alpha 204 for every band colour except GoodStartColor.
		/// </summary>
		private const int SOLIDOPACITY = 204;
		/// <summary>
		/// Alpha 0, so the best conditions fade to fully transparent and leave the map visible.
		/// </summary>
		public static Color GoodStartColor = Color.FromArgb(000, 135, 252, 63);
		public static Color GoodFinishColor = Color.FromArgb(SOLIDOPACITY, 066, 186, 063);
		public static Color MarginalStartColor = Color.FromArgb(SOLIDOPACITY, 255, 251, 0);
		public static Color MarginalFinishColor = Color.FromArgb(SOLIDOPACITY, 255, 148, 63);
		public static Color BadStartColor = Color.FromArgb(SOLIDOPACITY, 254, 64, 65);
		public static Color BadFinishColor = Color.FromArgb(SOLIDOPACITY, Color.DarkRed);
		public static Color TsStartColor = Color.FromArgb(SOLIDOPACITY, 176, 63, 255);
		public static Color TsFinishColor = Color.FromArgb(SOLIDOPACITY, Color.FromArgb(255, 74, 255));
		/// <summary>
		/// These initial values are always overwritten, because the only constructor assigns all
		/// four fields.
		/// </summary>
		public int GoodCloudbase = 3000;
		public int GoodVisibility = 8000;
		public int MarginalCloudbase = 800;
		public int MarginalVisibility = 5000;
		/// <summary>
		/// Raw ceiling byte to severity index. Like the other lookups, it is built once, so writing
		/// the thresholds later affects MatchWith and DrawKey but not the decoded colours.
		/// </summary>
		byte[] ceilingLookup;

		byte[] visibilityLookup;
		Color[] fullColorLookup;
		int[] colorLookup;
		public CompositeWeatherPersonalThresholdParameters(int goodCloudbase, int goodVisibility, int marginalCloudbase, int marginalVisibility)
		{
			this.GoodCloudbase = goodCloudbase;
			this.GoodVisibility = goodVisibility;
			this.MarginalCloudbase = marginalCloudbase;
			this.MarginalVisibility = marginalVisibility;

			this.ceilingLookup = new byte[256];
			for (int i = 0; i < this.ceilingLookup.Length; i++)
			{
				this.ceilingLookup[i] = this.CalculateCeilingResult(CompositeWeatherTileRenderer.UnpackCeilingIntoFeet((byte)i), goodCloudbase, marginalCloudbase);
			}

			this.visibilityLookup = new byte[256];
			for (int i = 0; i < this.visibilityLookup.Length; i++)
			{
				this.visibilityLookup[i] = this.CalculateVisibilityResult(CompositeWeatherTileRenderer.UnpackVisibilityIntoMetres((byte)i), goodVisibility, marginalVisibility);
			}

			this.fullColorLookup = new Color[256];
			this.colorLookup = new int[256];
			// Severity index to colour. Within each band the index chooses how far to blend from
			// that band's start colour to its finish colour.
			for (int i = 0; i < this.colorLookup.Length; i++)
			{
				int comp = i;
				Color argb;
				if (comp < 25)
				{
					argb = ColorUtility.InterpolateColors(GoodStartColor, GoodFinishColor, CompositeWeatherTileRenderer.GetPercentage(comp, 0, 24, 0, 1));
				}
				else if (comp >= 25 && comp < 100)
				{
					argb = ColorUtility.InterpolateColors(MarginalStartColor, MarginalFinishColor, CompositeWeatherTileRenderer.GetPercentage(comp, 25, 99, 0, 1));
				}
				else if (comp >= 100 && comp < 150)
				{
					argb = ColorUtility.InterpolateColors(BadStartColor, BadFinishColor, CompositeWeatherTileRenderer.GetPercentage(comp, 100, 149, 0, 1));
				}
				else if (comp >= 150 && comp < 160)
				{
					argb = ColorUtility.InterpolateColors(TsStartColor, TsFinishColor, CompositeWeatherTileRenderer.GetPercentage(comp, 150, 159, 0, 1));
				}
				else
				{
					argb = ColorUtility.Magenta;
				}

				this.fullColorLookup[i] = argb;
				this.colorLookup[i] = GetRawColor(argb);
			}
		}

		/// <summary>
		/// Packs alpha, red, green and blue into one int, high byte first. An alpha of 210 sets the
		/// sign bit, giving a negative int. Shifts never throw, even in checked code. The
		/// cloud-tops parameters also build their lookup with this method.
		/// </summary>
		public static int GetRawColor(Color c)
		{
			return c.B | (c.G << 8) | (c.R << 16) | (c.A << 24);
		}

		/// <summary>
		/// Two instances match when all four thresholds are equal. For any other object, the base
		/// MatchWith decides, given the result of the cast.
		/// </summary>
		public override bool MatchWith(CompositeWeatherParameters abstractParameters)
		{
			CompositeWeatherPersonalThresholdParameters param = abstractParameters as CompositeWeatherPersonalThresholdParameters;
			if (param != null)
			{
				return (param.GoodCloudbase == this.GoodCloudbase) && (param.GoodVisibility == this.GoodVisibility) && (param.MarginalCloudbase == this.MarginalCloudbase) && (param.MarginalVisibility == this.MarginalVisibility);
			}
			return base.MatchWith(param);
		}

		byte CalculateCeilingResult(float ceilingFeet, float goodCloudbase, float marginalCloudbase)
		{
			float result;
			// A ceiling at or above the good threshold falls in the good band. The range good to
			// good+500 is given with target 24 down to 0, so higher ceilings get lower, more
			// transparent indices.
			if (float.IsNaN(ceilingFeet) || ceilingFeet >= goodCloudbase)
			{
				//VFR
				float finish = goodCloudbase + 500;
				result = CompositeWeatherTileRenderer.GetPercentage(ceilingFeet, goodCloudbase, finish, 24, 0);
			}
			else if (ceilingFeet >= marginalCloudbase)
			{
				// Between the marginal and good thresholds, the target runs from 99 at the
				// marginal end to 25 at the good end. Lower ceilings are worse.
				result = CompositeWeatherTileRenderer.GetPercentage(ceilingFeet, marginalCloudbase, goodCloudbase, 99, 25);
			}
			else
			{
				// Below marginal, 0 ft maps toward 149 and the marginal threshold toward 100.
				result = CompositeWeatherTileRenderer.GetPercentage(ceilingFeet, 0, marginalCloudbase, 149, 100);
			}

			return (byte)Math.Round(result);
		}

		byte CalculateVisibilityResult(float visibilityMetres, float goodVisibility, float marginalVisibility)
		{
			float result;
			// Uses strict ">", unlike the ceiling test. With good 8000, a visibility of exactly
			// 8000 m falls in the marginal band at its best end (25), while a ceiling exactly at
			// GoodCloudbase counts as good.
			if (float.IsNaN(visibilityMetres) || visibilityMetres > goodVisibility)
			{
				//VFR
				float finish = goodVisibility + 2000;
				result = CompositeWeatherTileRenderer.GetPercentage(visibilityMetres, goodVisibility, finish, 24, 0);
			}
			else if (visibilityMetres > marginalVisibility)
			{
				result = CompositeWeatherTileRenderer.GetPercentage(visibilityMetres, marginalVisibility, goodVisibility, 99, 25);
			}
			else
			{
				result = CompositeWeatherTileRenderer.GetPercentage(visibilityMetres, 0, marginalVisibility, 149, 100);
			}

			return (byte)Math.Round(result);
		}

		/// <summary>
		/// Point-samples every pixelSpacing-th pixel in each direction. A 256-pixel-wide grid with
		/// spacing 4 gives 64 output columns. pixelSpacing must be positive. Returns null when
		/// cancelled.
		/// </summary>
		public override unsafe MemoryBitmap DecodeInputImage(ProjectedDataGrid rawImage, int pixelSpacing, CancellationToken cancellationToken)
		{
			int outputWidth = rawImage.Width / pixelSpacing;
			int outputHeight = rawImage.Height / pixelSpacing;

			MemoryBitmap bitmap = MemoryBitmap.Create(outputWidth, outputHeight);
			bool cancelled = false;
			int vOffset = rawImage.GetChannelOffset(0);
			int cOffset = rawImage.GetChannelOffset(1);
			int tpOffset = rawImage.GetChannelOffset(2);
			using (MemoryBitmapData resultData = bitmap.LockBits())
			{
				int* resultScan0 = (int*)resultData.Scan0;
				for (int y = 0; y < outputHeight; y++)
				{
					// Skips pixelSpacing input rows for each output row. The channel count is
					// included because the grid stores its channels interleaved.
					int tRowBase = (y) * rawImage.Width * rawImage.Channels.Length * pixelSpacing;
					int resultRowBase = y * resultData.Stride / 4;
					for (int x = 0; x < outputWidth; x++)
					{
						byte v = rawImage.Data[tRowBase + vOffset];
						byte c = rawImage.Data[tRowBase + cOffset];
						// Jumps pixelSpacing whole pixels, so the pixels in between are never
						// read.
						tRowBase += rawImage.Channels.Length * pixelSpacing;

						byte visibilityResult = this.visibilityLookup[v];
						byte ceilingResult = this.ceilingLookup[c];
						// Higher index means worse, so the worse limit wins. Visibility index 10
						// (good) and ceiling index 60 (marginal) give 60, which is coloured
						// marginal.
						byte result = Math.Max(visibilityResult, ceilingResult);

						int iResult = this.colorLookup[result];
						resultScan0[resultRowBase++] = iResult;
					}

					if (cancellationToken.IsCancellationRequested)
					{
						cancelled = true;
						break;
					}
				}
			}

			if (cancelled)
			{
				bitmap.Dispose();
				return null;
			}

			return bitmap;
		}

		/// <summary>
		/// Same formatting as FormatCeiling, but converts metres with the visibility units. Concise
		/// 5000 gives "5k" when the conversion leaves metres unchanged.
		/// </summary>
		private static string FormatVisibility(float visibilityMetres, bool concise)
		{
			float p = Aviation.FormattingOptions.Default.ConvertVisibility(visibilityMetres);
			if (concise)
			{
				p /= 1000;
				if (p % 1 < .01)
					return p.ToString("n0") + "k";
				return p.ToString("n1") + "k";
			}
			return p.ToString("n0");
		}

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
		/// Visibility is always decoded here. Tops is NaN when channel 2 is absent.
		/// </summary>
		public override object HitTest(CompositeWeatherInputTile inputTile, ProjectedDataGrid bitmap, int inputBasePixel, CompositeHitTestFlags flags)
		{
			int vOffset = bitmap.GetChannelOffset(0);
			int cOffset = bitmap.GetChannelOffset(1);
			int tpOffset = bitmap.GetChannelOffset(2);
			byte v = bitmap.Data[inputBasePixel + vOffset];
			byte c = bitmap.Data[inputBasePixel + cOffset];
			byte tp = (tpOffset != -1) ? bitmap.Data[inputBasePixel + tpOffset] : (byte)0;
			float visibility = CompositeWeatherTileRenderer.UnpackVisibilityIntoMetres(v);
			float ceiling = CompositeWeatherTileRenderer.UnpackCeilingIntoFeet(c);
			float tops = (tpOffset != -1) ? CompositeWeatherTileRenderer.UnpackTopsIntoFeet(tp) : Single.NaN;
			// TopsSpecified is true only when the VirtualRadar flag is set.
			bool virtualRadarColorApplies = ( flags & CompositeHitTestFlags.VirtualRadar ) == CompositeHitTestFlags.VirtualRadar;
			bool topsDefined = true;
			return new CompositeWhatsHereData()
			{
				Model = inputTile.Model,
				Timestamp = inputTile.Timestamp,
				CeilingFeet = ceiling,
				VisibilityMetres = visibility,
				TopsFeet = tops,
				TopsSpecified = virtualRadarColorApplies && topsDefined
			};
		}

		/// <summary>
		/// Draws a two-row key (ceiling, then visibility) with three gradient bars for good,
		/// marginal and bad. It is centred at the bottom of clientBounds and returns the box drawn.
		/// </summary>
		public override Rectangle DrawKey(DrawingContext context, Rectangle clientBounds, FontCache mapFonts)
		{
			Color nameForeColor = ColorUtility.FromArgb(44, 133, 243);
			Color nameGradientEdgeColor = ColorUtility.FromArgb(32, 91, 218);

			bool conciseFormatting = clientBounds.Width < ScaledRendering.MM(80);
			string ceilingLabelText = LanguageStrings.LabelCeiling;
			if (!conciseFormatting)
			{
				ceilingLabelText = ceilingLabelText + " (" + Aviation.FormattingOptions.Default.GetVerticalDistanceUnits() + ")";
			}
			string visibilityLabelText = LanguageStrings.LabelVisibility;
			if (!conciseFormatting)
			{
				visibilityLabelText = visibilityLabelText + " (" + Aviation.FormattingOptions.Default.GetVisibilityUnits() + ")";
			}

			string goodCeilingText1 = FormatCeiling(this.GoodCloudbase, conciseFormatting);
			string marginalCeilingText1 = FormatCeiling(this.MarginalCloudbase, conciseFormatting);
			string goodVisibilityText1 = FormatVisibility(this.GoodVisibility, conciseFormatting);
			string marginalVisibilityText1 = FormatVisibility(this.MarginalVisibility, conciseFormatting);

			Font labelFont = mapFonts.SmallFont;
			Size labelSize = context.MeasureText(ceilingLabelText, labelFont);
			Size labelSize2 = context.MeasureText(visibilityLabelText, labelFont);
			Size gradientLabelSize = context.MeasureText("AaBbCc", mapFonts.MediumFont);
			int columnaWidth = (int)Math.Max(context.MeasureText(goodCeilingText1, mapFonts.MediumFont).Width, context.MeasureText(marginalCeilingText1, mapFonts.MediumFont).Width);
			int columnaWidth2 = (int)Math.Max(context.MeasureText(goodVisibilityText1, mapFonts.MediumFont).Width, context.MeasureText(marginalVisibilityText1, mapFonts.MediumFont).Width);
			// One column width serves both rows: the widest of the four threshold texts plus
			// padding, with a minimum of 6 or 10 mm.
			columnaWidth = Math.Max(columnaWidth, columnaWidth2) + UIElementSize.StandardPadding;
			columnaWidth = Math.Max(columnaWidth, (int)ScaledRendering.MM(conciseFormatting ? 6 : 10));

			//measure labels
			int labelWidth = Math.Max(labelSize.Width, labelSize2.Width);
			int boxWidth = UIElementSize.StandardPadding + UIElementSize.StandardPadding + labelWidth + (columnaWidth * 3);

			float shadowSize = ScaledRendering.MM(1f); //so we're big enough for a little shadow just like other key files
			int gap = (int)ScaledRendering.MM(.5f);
			// Inner height is two text rows plus gap plus shadow. After both rows and the gap,
			// only about the shadow height is left for the bars.
			float boxHeight = UIElementSize.StandardPadding + UIElementSize.StandardPadding + (gradientLabelSize.Height * 2/*values*/) + gap + shadowSize; //includes room for a drop-shadow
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
			// The visibility label goes one text row below the ceiling label. Both are measured to
			// their own width, so each starts at the left inner edge.
			context.DrawText(visibilityLabelText, labelFont, new Rectangle(nameArea.X, nameArea.Y + gradientLabelSize.Height, labelSize2.Width, labelSize2.Height), TextHAlign.Center, TextVAlign.Middle, false, nameForeColor);
			nameArea.X += labelWidth;
			nameArea.Width -= labelWidth;
			// Each value is centred in a box two columns wide that starts at its column. The good
			// threshold therefore sits over the good/marginal join, and the marginal threshold
			// over the marginal/bad join.
			context.DrawText(goodCeilingText1, mapFonts.MediumFont, new Rectangle(nameArea.X, nameArea.Y, columnaWidth * 2, gradientLabelSize.Height), TextHAlign.Center, TextVAlign.Middle, false, nameForeColor);
			context.DrawText(marginalCeilingText1, mapFonts.MediumFont, new Rectangle(nameArea.X + columnaWidth, nameArea.Y, columnaWidth * 2, gradientLabelSize.Height), TextHAlign.Center, TextVAlign.Middle, false, nameForeColor);

			nameArea.Y += gradientLabelSize.Height;
			nameArea.Height -= gradientLabelSize.Height;

			context.DrawText(goodVisibilityText1, mapFonts.MediumFont, new Rectangle(nameArea.X, nameArea.Y, columnaWidth * 2, gradientLabelSize.Height), TextHAlign.Center, TextVAlign.Middle, false, nameForeColor);
			context.DrawText(marginalVisibilityText1, mapFonts.MediumFont, new Rectangle(nameArea.X + columnaWidth, nameArea.Y, columnaWidth * 2, gradientLabelSize.Height), TextHAlign.Center, TextVAlign.Middle, false, nameForeColor);

			nameArea.Y += gradientLabelSize.Height + gap;
			nameArea.Height -= gradientLabelSize.Height + gap;

			// Only the good, marginal and bad bands get bars. Index ranges 150 and above are not
			// shown in the key.
			context.DrawHorizontalGradient(new RectangleF(nameArea.X, nameArea.Y, columnaWidth, nameArea.Height),
				new[] { GoodStartColor, GoodFinishColor }, new[] { 0f, 1f });
			context.DrawHorizontalGradient(new RectangleF(nameArea.X + columnaWidth, nameArea.Y, columnaWidth, nameArea.Height),
				new[] { MarginalStartColor, MarginalFinishColor }, new[] { 0f, 1f });
			context.DrawHorizontalGradient(new RectangleF(nameArea.X + (columnaWidth * 2), nameArea.Y, columnaWidth, nameArea.Height),
				new[] { BadStartColor, BadFinishColor }, new[] { 0f, 1f });

			return boxRectangle;
		}
	}

	#endregion
}
