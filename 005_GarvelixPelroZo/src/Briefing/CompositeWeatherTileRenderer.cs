/*
 * Builds output tiles for a composite weather layer: each requested input tile's grid is loaded,
 * decoded by a CompositeWeatherParameters subclass at the tile's pixel spacing, and stored with
 * that spacing. Static helpers choose a spacing for a tile row, interpolate between bounds and
 * unpack the byte codes used for visibility, ceiling and tops.
 */
using Garvelix.Aviation.Weather.Forecasts;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

namespace Garvelix.PelroZo.Briefing
{
	internal class CompositeWeatherTileRenderer
	{
		private CompositeWeatherTileRequest[] tileRequests;
		private CompositeWeatherParameters parameters;
		private List<CompositeWeatherOutputTile> outputTiles;

		public CompositeWeatherTileRenderer(CompositeWeatherTileRequest[] tileRequests, CompositeWeatherParameters parameters)
		{
			this.tileRequests = tileRequests;
			this.parameters = parameters;
			this.outputTiles = new List<CompositeWeatherOutputTile>();
			CancellationTokenSource = new CancellationTokenSource();
		}

		public CancellationTokenSource CancellationTokenSource { get; private set; }

		public List<CompositeWeatherOutputTile> OutputTiles { get { return outputTiles; } }

		/// <summary>
		/// Starts from the tile width in pixels divided by 5 and then by 60, scaled by the cosine
		/// of tileY in radians, and doubles the spacing while that figure is still at least
		/// projectionPixelsPerNauticalMile. For a width of 1200 at tileY 0 and a value of 1, the
		/// figure goes 4, 2, 1, 0.5, giving a spacing of 8.
		/// </summary>
		public static int GetPixelSpacing(double projectionPixelsPerNauticalMile, int tileY, int tileWidthPixels)
		{
			int pixelSpacing = 1;
			float minutesDegreesWiseCross = ((float)tileWidthPixels / 5f) / 60f;
			minutesDegreesWiseCross *= (float)Math.Cos((double)(tileY * 0.017453292f));
			while (minutesDegreesWiseCross >= projectionPixelsPerNauticalMile)
			{
				pixelSpacing *= 2;
				minutesDegreesWiseCross /= 2;
			}
			return pixelSpacing;
		}

		/// <summary>
		/// The previous grid is passed back into GetBitmap for each tile. Cancellation or a null
		/// decode ends the run with the tiles already added. A tile with no grid, or one whose
		/// processing throws, still gets an output tile with null raster data.
		/// </summary>
		public void Run(CancellationToken cancellationToken)
		{
			outputTiles.Clear();
			ProjectedDataGrid bitmap = null;
			for (int tileIndex = 0; tileIndex < tileRequests.Length; tileIndex++)
			{
				CompositeWeatherTileRequest tileRequest = tileRequests[tileIndex];
				try
				{
					bitmap = tileRequest.InputTile.GetBitmap(bitmap);

					if (cancellationToken.IsCancellationRequested)
						break;

					MemoryBitmap rasterData = null;
					if (bitmap != null)
					{
						rasterData = parameters.DecodeInputImage(bitmap, tileRequest.PixelSpacing, cancellationToken);
						if (rasterData == null)
							break;
					}
					CompositeWeatherOutputTile outputTile = new CompositeWeatherOutputTile(tileRequest.InputTile, parameters, rasterData, tileRequest.PixelSpacing);
					outputTiles.Add(outputTile);
				}
				catch (Exception)
				{
					CompositeWeatherOutputTile outputTile = new CompositeWeatherOutputTile(tileRequest.InputTile, parameters, null, tileRequest.PixelSpacing);
					outputTiles.Add(outputTile);
				}
			}
		}

		/// <summary>
		/// Clamps to the result bounds outside the value range and interpolates linearly inside it:
		/// 15 between 10 and 20, mapped to 0 and 100, gives 50.
		/// </summary>
		public static float GetPercentage(float value, float lowerValue, float upperValue, float lowerResult, float upperResult)
		{
			// calculate percentage and scale percentage between lower and upper bounds
			if (value < lowerValue)
				return lowerResult;
			if (value > upperValue)
				return upperResult;
			float somewhere = (value - lowerValue) / (upperValue - lowerValue);
			somewhere = lowerResult + (upperResult - lowerResult) * somewhere;
			return somewhere;
		}

		/// <summary>
		/// 255 means no value; otherwise the top bit is dropped and the rest counts hundreds of
		/// metres, so 133 gives 5 and then 500 metres.
		/// </summary>
		public static float UnpackVisibilityIntoMetres(byte value)
		{
			if (value == 255)
				return float.NaN;
			value &= 127;
			return (ushort)(value * 100);
		}

		/// <summary>
		/// 255 and 253 mean no value. Below 60, steps are 50 feet (40 gives 2000); from 60 to 229,
		/// steps are 100 feet less 3000 (100 gives 7000); anything else gives 20000.
		/// </summary>
		public static float UnpackCeilingIntoFeet(byte value)
		{
			if (value == 255 || value == 253)
				return float.NaN;
			if (value < 60)
				return (ushort)(value * 50);
			if (value < 230)
				return (ushort)(value * 100 - 3000);
			return 20000;
		}

		/// <summary>
		/// 255 and 253 mean no value. Below 250, each step is 200 feet (50 gives 10000), while 250,
		/// 251, 252 and 254 give 20000.
		/// </summary>
		public static float UnpackTopsIntoFeet(byte value)
		{
			if (value == 255 || value == 253)
				return float.NaN;
			if (value < 250)
				return value * 200;
			return 20000;
		}

	}

	/// <summary>
	/// Pairs an input tile with the pixel spacing Run decodes it at.
	/// </summary>
	internal class CompositeWeatherTileRequest
	{
		public CompositeWeatherInputTile InputTile;
		public int PixelSpacing;

		public CompositeWeatherTileRequest(CompositeWeatherInputTile inputTile, int pixelSpacing)
		{
			InputTile = inputTile;
			PixelSpacing = pixelSpacing;
		}
	}

	internal abstract class CompositeWeatherParameters
	{
		/// <summary>
		/// The base never matches, so a subclass must override this for two parameter sets to count
		/// as matching.
		/// </summary>
		public virtual bool MatchWith(CompositeWeatherParameters p)
		{
			return false;
		}

		public abstract MemoryBitmap DecodeInputImage(ProjectedDataGrid bitmap, int pixelSpacing, CancellationToken cancellationToken);

		public abstract Rectangle DrawKey(DrawingContext context, Rectangle clientBounds, FontCache mapFonts);

		public abstract object HitTest(CompositeWeatherInputTile inputTile, ProjectedDataGrid bitmap, int inputBasePixel, CompositeHitTestFlags flags);
	}
}
