using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;
using System.Threading.Tasks;
using System.Threading;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Class containing constants for terrain tile resolution.
	/// </summary>
	internal static class TerrainDrawingMetrics
	{
		public const int TILESIZE = 300; // The size of each terrain tile, in pixels

		public static int codeVersion = 4; // Terrain rendering version! Increment to regenerate tiles!
		public static int boxSize = 2;

		static TerrainDrawingMetrics()
		{
			// How many pixels per terrain grid cell?
			boxSize = 1;
		}
	}

	/// <summary>
	/// Class containing methods for mapping elevation to colours.
	/// </summary>
	internal static class TerrainColouring
	{
		/// <summary>
		/// True if country-level shading layer should be displayed at the specified chart scale.
		/// </summary>
		public static bool ShouldDisplayColouredCountries(double mapScale)
		{
			// Country colours apply only at scales of 1:3,000,000 or smaller.
			return mapScale >= 3000000.0;
		}

		/// <summary>
		/// Gets the background colour code for terrain drawing, based on a 2-character ISO 3166-1 Alpha-2 country code.
		/// </summary>
		public static byte GetCountryColourCode(string countryCode)
		{
			switch (countryCode)
			{
				case "GB": // United Kingdom
				case "IM": // Isle of Man
				case "JE": // Jersey
				case "GG": // Guernsey
				case "ES": // Spain
				case "TN": // Tunisia
				case "CH": // Switzerland
				case "LI": // Liechtestein
				case "CZ": // Czech Republic (formerly known as Czechia)
				case "SI": // Slovenia
				case "RO": // Romania
				case "GR": // Greece
				case "ME": // Montenegro
				case "RU": // Russian Federation
				case "R!": // Crimea
				case "SY": // Syria
				case "EG": // Egypt
				case "SN": // Senegal
				case "CI": // Ivory Coast
				case "NE": // Niger
				case "LU": // Luxembourg
				case "OM": // Oman
				case "ET": // Ethiopia
				case "CF": // Central African Republic
				case "GQ": // Equatorial Guinea
				case "AF": // Afghanistan
				case "KG": // Kyrgyzstan
				case "NP": // Nepal
				case "QA": // Qatar
				case "UG": // Uganda
				case "BI": // Burundi
				case "AO": // Angola
				case "MW": // Malawi
				case "ZA": // South Africa
				case "GT": // Guatemala
				case "CR": // Costa Rica
				case "JM": // Jamaica
				case "MM": // Myanmar
				case "SG": // Singapore
				case "TL": // Timor-Leste
				case "PH": // Phillipines
				case "BN": // Brunei
				case "VC": // St Vincent and the Grenadines
				case "TT": // Trinidad and Tobago
				case "BS": // Bahamas
				case "BR": // Brazil
					return 1;

				case "IE": // Ireland
				case "DE": // Germany
				case "AD": // Andorra
				case "SK": // Slovakia
				case "LT": // Lithuania
				case "GE": // Georgia
				case "MD": // Moldova
				case "BG": // Bulgaria
				case "KS": // Kosovo
				case "HR": // Croatia
				case "LY": // Libya
				case "LR": // Liberia
				case "BJ": // Benin
				case "IR": // Iran
				case "TJ": // Tajikistan
				case "BT": // Bhutan
				case "ML": // Mali
				case "CY": // Cyprus
				case "IL": // Israel
				case "FI": // Finland
				case "YE": // Yemen
				case "CD": // Congo (Dem. Rep.)
				case "MZ": // Mozambique
				case "KE": // Kenya
				case "CA": // Canada
				case "NA": // Namibia
				case "LS": // Lesotho
				case "SV": // El Salvador
				case "VE": // Venezuela
				case "BZ": // Belize
				case "TH": // Thailand
				case "PG": // Papua New Guinea
				case "JP": // Japan
				case "BB": // Barbados
				case "CL": // Chile
				case "PY": // Paraguay
					return 2;

				case "FR": // France
				case "LB": // Lebanon
				case "PS": // Palestine
				case "PT": // Portugal
				case "DZ": // Algeria
				case "AT": // Austria
				case "RS": // Serbia
				case "PL": // Poland
				case "NO": // Norway
				case "EE": // Estonia
				case "AZ": // Azerbaijan
				case "IQ": // Iraq
				case "BF": // Burkina Faso
				case "CM": // Cameroon
				case "UZ": // Uzbekistan
				case "IN": // India
				case "SO": // Somalia
				case "RW": // Rwanda
				case "SD": // Sudan
				case "GW": // Guinea-Bissau
				case "MX": // Mexico
				case "ZW": // Zimbabwe
				case "SZ": // Eswatini
				case "DO": // Dominican Republic
				case "PA": // Panama
				case "VN": // Vietnam
				case "NZ": // New Zealand
				case "MN": // Mongolia
				case "KR": // Korea
				case "MQ": // Martinique
				case "UY": // Uruguay
				case "PE": // Peru
				case "SR": // Suriname
					return 3;

				case "NL": // Netherlands
				case "SE": // Sweden
				case "BY": // Belarus
				case "TR": // Turkey
				case "HU": // Hungary
				case "BA": // Bosnia and Herzegovina
				case "MA": // Morocco
				case "EH": // Western Sahara
				case "JO": // Jordan
				case "SL": // Sierra Leone
				case "GH": // Ghana
				case "NG": // Nigeria
				case "KW": // Kuwait
				case "KZ": // Kazakhstan
				case "CG": // Congo (Brazzaville)
				case "AL": // Albania
				case "SS": // South Sudan
				case "ZM": // Zambia
				case "ER": // Eritrea
				case "AE": // UAE
				case "PK": // Pakistan
				case "LK": // Sri Lanka
				case "BD": // Bangladesh
				case "IS": // Iceland
				case "MG": // Madagascar
				case "US": // United States
				case "HN": // Honduras
				case "CO": // Colombia
				case "HT": // Haiti
				case "PR": // Puerto Rico
				case "MY": // Malaysia
				case "LA": // Laos
				case "AU": // Australia
				case "TW": // Taiwan
				case "KP": // North Korea
				case "GP": // Guadeloupe
				case "LC": // St Lucia
				case "BO": // Bolivia
				case "GF": // French Guiana
					return 4;

				case "BE": // Belgium
				case "IT": // Italy
				case "DK": // Denmark
				case "FO": // Faroe Islands
				case "UA": // Ukraine
				case "LV": // Latvia
				case "TM": // Turkmenistan
				case "SA": // Saudi Arabia
				case "CN": // China
				case "DJ": // Djibouti
				case "MK": // Macedonia
				case "MR": // Mauritania
				case "GN": // Guinea
				case "TG": // Togo
				case "TD": // Chad
				case "GA": // Gabon
				case "AM": // Armenia
				case "TZ": // Tanzania
				case "GM": // Gambia
				case "GL": // Greenland
				case "BW": // Botswana
				case "NI": // Nicaragua
				case "CU": // Cuba
				case "KH": // Cambodia
				case "ID": // Indonesia
				case "DM": // Dominica
				case "GD": // Grenada
				case "AG": // Antigua and Barbuda
				case "TC": // Turks and Caicos
				case "SX": // Sint Maarten
				case "GY": // Guyana
				case "EC": // Ecuador
				case "AR": // Argentina
					return 5;
			}

			// Codes not listed, including null, get 0, which maps to white.
			return 0;
		}

		/// <summary>
		/// Static WinForms-compatible colour definition for sea.
		/// </summary>
		public static readonly Color SeaColor = ColorUtility.FromArgb(236, 244, 255);

		/// <summary>
		/// Gets the colour to apply to a terrain tile based on its background colour code.
		/// </summary>
		public static Color GetColourFromColourCode(byte colourCode)
		{
			switch (colourCode)
			{
				case 1: return Color.FromArgb(254, 217, 166);
				case 2: return Color.FromArgb(251, 180, 174);
				case 3: return Color.FromArgb(222, 203, 228);
				case 4: return Color.FromArgb(204, 235, 197);
				case 5: return Color.FromArgb(189, 214, 237);
				default: return Color.White;
			}
		}
	}

	/// <summary>
	/// Class representing a job to render terrain tiles in another thread (which is then posted back to the main thread).
	/// </summary>
	unsafe class TerrainTileRenderJob
	{
		private ChartRenderer chartRenderer;
		private Garvelix.Aviation.Managers.TerrainElevationProvider terrainElevation;
		private List<TerrainTileAddress> tileAddresses;
		private double mapScale;
		private System.Threading.CancellationToken cancellationToken;
		private int boxSize;
		private TerrainTileReadyCallback tileReadyCallback;
		private Garvelix.Aviation.ArrayCache2D<float> floatArrayCache;

		private static Color[] terrainColorLookup;
		const int TERRAINCOLORINTERVAL = 50;
		private bool shadeRelief;

		/// <summary>
		/// Creates a render job for the specified tiles and builds the elevation colour lookup for the map scale.
		/// </summary>
		/// <param name="chartRenderer">The chart renderer supplying the terrain rendering style.</param>
		/// <param name="terrainElevation">The provider of terrain elevations.</param>
		/// <param name="tileAddresses">The tiles to render.</param>
		/// <param name="mapScale">The map scale the tiles are rendered for.</param>
		/// <param name="cancellationToken">Token used to abandon rendering.</param>
		/// <param name="boxSize">Pixels per terrain grid cell.</param>
		/// <param name="tileReadyCallback">Called for each tile once it has been drawn.</param>
		/// <param name="floatArrayCache">Pool of elevation arrays.</param>
		public TerrainTileRenderJob(ChartRenderer chartRenderer, Garvelix.Aviation.Managers.TerrainElevationProvider terrainElevation, List<TerrainTileAddress> tileAddresses, double mapScale, System.Threading.CancellationToken cancellationToken, int boxSize, TerrainTileReadyCallback tileReadyCallback, Garvelix.Aviation.ArrayCache2D<float> floatArrayCache)
		{
			this.chartRenderer = chartRenderer;
			this.terrainElevation = terrainElevation;
			this.tileAddresses = tileAddresses;
			this.mapScale = mapScale;
			this.cancellationToken = cancellationToken;
			this.boxSize = boxSize;
			this.tileReadyCallback = tileReadyCallback;
			this.floatArrayCache = floatArrayCache;

			// The lookup is static and shared across jobs. Every new job overwrites it with its
			// own scale's style, so concurrent jobs at different scales see whichever style was
			// written last.
			if(terrainColorLookup == null) terrainColorLookup = new Color[27000 / TERRAINCOLORINTERVAL];

			// Load elevation colours
			int colourIndex = 0;
			TerrainRenderingStyle renderingStyle = chartRenderer.GetTerrainRendering(mapScale);
			shadeRelief = renderingStyle.ShadeRelief;
			KeyValuePair<int, Color>[] sortedElevationColours = renderingStyle.ElevationColors;
			// Each 50 ft bucket takes the colour of the first band whose key is above the bucket's
			// elevation. Buckets beyond the last key get purple. There are 540 buckets, covering 0
			// to 26,950 ft.
			for(int elevationValue = 0; elevationValue < 27000; elevationValue += TERRAINCOLORINTERVAL)
			{
				while(colourIndex < sortedElevationColours.Length && sortedElevationColours[colourIndex].Key <= elevationValue) colourIndex++;
				if(colourIndex < sortedElevationColours.Length)
					terrainColorLookup[elevationValue / TERRAINCOLORINTERVAL] = sortedElevationColours[colourIndex].Value;
				else
					terrainColorLookup[elevationValue / TERRAINCOLORINTERVAL] = ColorUtility.FromArgb(128, 0, 128);
			}
		}


		/// <summary>
		/// Returns the colour for the specified elevation from the supplied sorted elevation colours.
		/// </summary>
		public static Color GetColorForElevation(KeyValuePair<int, Color>[] colors, int elevation)
		{
			// Returns the first colour whose key is above the elevation, or the last colour if
			// none is. An empty array throws.
			Color color = colors[0].Value;
			for(int i = 0; i < colors.Length; i++)
			{
				color = colors[i].Value;
				if(colors[i].Key > elevation) break;
			}
			return color;
		}

		/// <summary>
		/// Renders all tiles of the job in parallel, reporting each tile as it is completed.
		/// </summary>
		public List<TerrainTileEntry> Render()
		{
			List<TerrainTileEntry> results = new List<TerrainTileEntry>(tileAddresses.Count);

			ParallelOptions options = new ParallelOptions();
			options.MaxDegreeOfParallelism = 4;

			try
			{
				// One projection is shared by all tiles, built from the first address's pixels per
				// mile, so every tile in a job must share that scale and the list must not be
				// empty.
				MercatorProjection projection = new MercatorProjection(ScaledRendering.DotsPerInch)
				{
					PixelsPerMile = tileAddresses[0].PixelsPerMile,
				};

				Parallel.For(0, tileAddresses.Count, options, (index, loopState) =>
				{
					TerrainTileEntry entry = DrawTile(projection, tileAddresses[index]);

					if(entry != null)
					{
						// The callback runs on worker threads in parallel, so it must do its own
						// locking.
						tileReadyCallback(entry);

						lock(results)
							results.Add(entry);
					}

					// Cancellation is checked after each tile. Tiles already started still finish,
					// but DrawTile returns null for them.
					if(cancellationToken.IsCancellationRequested)
						loopState.Stop();
				});
			}
			catch(OperationCanceledException) { }

			return results;
		}

		/// <summary>
		/// Renders a single tile.
		/// </summary>
		/// <param name="projection">The projection at the tiles' scale.</param>
		/// <param name="tileAddress">The tile to draw.</param>
		private TerrainTileEntry DrawTile(MercatorProjection projection, TerrainTileAddress tileAddress)
		{
			// The +1 gives one extra cell past the tile edge. For example, TILESIZE 300 with
			// boxSize 1 gives a 301×301 bitmap.
			int pixelWidth = TerrainDrawingMetrics.TILESIZE / boxSize + 1;
			int pixelHeight = TerrainDrawingMetrics.TILESIZE / boxSize + 1;

			// The array is two larger in each dimension so the sampling loop can fill indices
			// -1..pixelWidth (stored at offset +1), which the slope calculation needs. It must go
			// back to the pool before the tile returns, whether or not the tile was cancelled.
			float[,] sharedElevationsArray = floatArrayCache.GetOrCreateArray(pixelWidth + 2, pixelHeight + 2, false);

			Bitmap renderingTile = new Bitmap(pixelWidth, pixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			System.Drawing.Imaging.BitmapData renderingMemory = renderingTile.LockBits(new Rectangle(0, 0, pixelWidth, pixelHeight), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			IntPtr memory = renderingMemory.Scan0;

			bool completeData = true;
			bool someData = false;

			int tileStartX = tileAddress.X * TerrainDrawingMetrics.TILESIZE;
			int tileStartY = tileAddress.Y * TerrainDrawingMetrics.TILESIZE;

			DrawTileReliefShaded(projection, tileStartX, tileStartY, pixelWidth, pixelHeight, ref completeData, ref someData, memory, sharedElevationsArray);
			floatArrayCache.ReturnToPool(sharedElevationsArray);

			// A cancelled tile is discarded after drawing, so a partly drawn bitmap is never
			// cached or reported.
			if(cancellationToken.IsCancellationRequested)
			{
				renderingTile.UnlockBits(renderingMemory);
				renderingTile.Dispose();
				return null;
			}
			else
			{
				// The dynamic terrain cache token is stamped on the entry so FetchTile can tell
				// when the tile has gone stale and queue a re-render.
				int cacheToken = DynamicTerrain != null ? DynamicTerrain.CacheToken : 0;
				renderingTile.UnlockBits(renderingMemory);
				return new TerrainTileEntry(renderingTile, completeData, chartRenderer, tileAddress)
				{
					CacheToken = cacheToken,
				};
			}
		}

		/// <summary>
		/// The colour for missing terrain tiles.
		/// </summary>
		public static readonly Color TerrainMissingColor = Color.FromArgb(255, 234, 243);

		private void DrawTileReliefShaded(MercatorProjection projection, int tileX, int tileY, int pixelWidth, int pixelHeight, ref bool completeData, ref bool someData, IntPtr memory, float[,] sharedElevationsArray)
		{
			EarthPosition p1 = projection.LocalToWorldCore(new PointF(tileX, tileY));
			// The far corner uses pixelWidth on both axes, so the sampled region is square. The
			// latitude and longitude interpolation below divides by the same span, pixelWidth *
			// boxSize + boxSize.
			EarthPosition p2 = projection.LocalToWorldCore(new PointF(tileX + pixelWidth * boxSize + boxSize, tileY + pixelWidth * boxSize + boxSize));
			EarthPosition p1_x = projection.LocalToWorldCore(new PointF(tileX + boxSize                  , tileY));
			EarthPosition p1_y = projection.LocalToWorldCore(new PointF(tileX                            , tileY + boxSize));

			// GreatCircle distances are multiplied by 6076.12 to give feet per grid cell, which
			// matches the elevation units in the slope ratio. Dividing by the same factor further
			// down turns the figure back into the provider's resolution.
			double distanceP1_pX = Garvelix.Mapping.GreatCircle.CalculateDistance(p1, p1_x) * 6076.12;
			double distanceP1_pY = Garvelix.Mapping.GreatCircle.CalculateDistance(p1, p1_y) * 6076.12;

			// Figure out the centre of the map chart...
			EarthPosition p3 = projection.LocalToWorldCore(new PointF(tileX + (pixelWidth / 2) * boxSize + boxSize * 0.5f, tileY + (pixelHeight / 2) * boxSize + boxSize * 0.5f));

			Garvelix.Mapping.SphereRegion terrainRegion = new Garvelix.Mapping.SphereRegion(new Garvelix.Mapping.EarthPosition[] { p1, p2 });

			{
				// Query elevation provider!
				using(Garvelix.Aviation.Managers.InterpolatedTerrainElevationProvider interpolatedTerrain = terrainElevation.BeginInterpolatedData(terrainRegion, Math.Min(distanceP1_pX, distanceP1_pY) / 6076.12))
				for(int y = -1; y < pixelHeight + 1; y++)
				{
					float yPos = tileY + y * boxSize + boxSize * 0.5f;
					// Latitude is interpolated linearly between the corner positions rather than
					// projected per row. At tile scale this is treated as close enough to the
					// Mercator spacing.
					float latitude = p1.LatitudeInDegrees + ((yPos - tileY) / (pixelWidth * boxSize + boxSize)) * (p2.LatitudeInDegrees - p1.LatitudeInDegrees);

					for(int x = -1; x < pixelWidth + 1; x++)
					{
						float xPos = tileX + x * boxSize + boxSize * 0.5f;

						float longitude = p1.LongitudeInDegrees + ((xPos - tileX) / (pixelWidth * boxSize + boxSize)) * (p2.LongitudeInDegrees - p1.LongitudeInDegrees);
						EarthPosition p3b = new EarthPosition(longitude, latitude);

						// Any exception from the elevation provider is recorded as NaN, which
						// marks the tile as incomplete instead of aborting it.
						try
						{
							sharedElevationsArray[x + 1, y + 1] = interpolatedTerrain.GetTerrainElevation(p3b);
						}
						catch(Exception)
						{
							sharedElevationsArray[x + 1, y + 1] = float.NaN;
						}

						if(float.IsNaN(sharedElevationsArray[x + 1, y + 1]))
							completeData = false;
						else if(!someData) someData = true;
					}
				}
			}

			// Smaller-scale maps get a larger divisor, which flattens the relief shading.
			double localScale;
			if(mapScale >= 1000000)
				localScale = 5;
			else if(mapScale >= 750000)
				localScale = 3;
			else if(mapScale >= 500000)
				localScale = 2;
			else if(mapScale >= 350000)
				localScale = 1.5;
			else if(mapScale >= 250000)
				localScale = 1.2;
			else
				localScale = 1;

			unsafe
			{
				// Each 32-bit pixel is written as 0x00RRGGBB, the layout Format32bppRgb uses in
				// memory, so the top byte stays zero and B, G and R sit in the low three bytes.
				int* data = (int*)(void*)memory;
				{
					int dataPos;

					int w = pixelWidth;
					for(int y = 0; y < pixelHeight; y++)
					{
						for(int x = 0; x < pixelWidth; x++)
						{
							// Figure colour
							Color colour;
							if(DynamicTerrain != null)
								colour = DynamicTerrain.GetTerrainColor(sharedElevationsArray[x + 1, y + 1]);
							else
								colour = GetTerrainColor(sharedElevationsArray[x + 1, y + 1]);

							// Relief shading
							if(DynamicTerrain != null || shadeRelief)
							{
								// A NaN neighbour turns the slope into NaN rather than throwing,
								// and the NaN check on brightness below then leaves the base
								// colour unshaded.
								if(!float.IsNaN(sharedElevationsArray[x + 1, y + 1]))
								{
									// Central difference across the neighbouring cells, divided by
									// twice the cell spacing in feet, gives a dimensionless slope.
									// This is why the elevation array carries a one-cell border on
									// every side.
									double height_x = (sharedElevationsArray[x + 2, y + 1] - sharedElevationsArray[x + 0, y + 1]) / (2 * distanceP1_pX);
									double height_y = (sharedElevationsArray[x + 1, y + 0] - sharedElevationsArray[x + 1, y + 2]) / (2 * distanceP1_pY);

									// Light comes from the upper-left: a rise to the east
									// brightens and a rise to the north darkens. The result is
									// clamped to 0..1, with 0.5 meaning flat ground.
									double brightness = Math.Max(0, Math.Min(1, (1 + height_x - height_y) / 2));
									// Dividing the deviation from 0.5 flattens shading at small
									// scales. For example, at localScale 5 a brightness of 1.0
									// becomes 0.6, while at 1 it stays 1.0.
									brightness = (brightness - 0.5) / localScale + 0.5;
									if(!double.IsNaN(brightness))
									{
										// Below 0.5 the colour is darkened by up to 127 levels.
										// Above 0.5 it is blended toward white by up to 0.75 of
										// the way, since 0.5 × 1.5 = 0.75.
										if(brightness < 0.5)
											colour = ColorUtility.AdjustColorBrightness(colour, (int)(((0.5 - brightness) * -255)));
										else
											colour = ColorUtility.InterpolateColors(colour, ColorUtility.White,  (float)(brightness - 0.5) * 1.5f);
									}
								}
								else
								{
									// Cells with no elevation get a 15-pixel checkerboard, with
									// alternate squares darkened by 10, so missing data stands out
									// from flat terrain.
									if((y / 15) % 2 == 0)
									{
										if((x / 15) % 2 == 1)
											colour = ColorUtility.AdjustColorBrightness(colour, -10);
									}
									else
									{
										if((x / 15) % 2 == 0)
											colour = ColorUtility.AdjustColorBrightness(colour, -10);
									}
								}
							}

							dataPos = (y * w + x);
							data[dataPos] = colour.B | (colour.G << 8) | (colour.R << 16);
						}


						// Checks if the operation has been cancelled
						if(cancellationToken.IsCancellationRequested)
							break;
					}
				}
			}
		}

		/// <summary>
		/// Gets the terrain drawing colour from a specified elevation.
		/// </summary>
		private Color GetTerrainColor(double elevation)
		{
			if(double.IsNaN(elevation))
				return TerrainMissingColor;

			if(elevation < 0) elevation = 0;

			// Negative elevations are clamped to 0 beforehand. Anything at or above 27,000 ft
			// falls outside the lookup and gets purple.
			int indexByElevation = (int)elevation / TERRAINCOLORINTERVAL;
			if (indexByElevation < terrainColorLookup.Length)
				return terrainColorLookup[indexByElevation];

			return ColorUtility.FromArgb(128, 0, 128);
		}

		public DynamicTerrainBase DynamicTerrain { get; set; }
	}

	#region Tile Render Caching

	/// <summary>
	/// Class holding the state of terrain tile rendering for the duration of a single render pass.
	/// </summary>
	class RenderTerrainTileState
	{
		public RenderTerrainTileState(PortableProjection projection)
		{
			this.Scale = projection.Scale;
			this.NeededTiles = new HashSet<TerrainTileAddress>();
		}

		/// <summary>
		/// Set of tile addresses that are needed, but not available in the cache.
		/// </summary>
		public HashSet<TerrainTileAddress> NeededTiles { get; private set; }

		/// <summary>
		/// True if the following OnAfterRender call should clear the cache of all terrain.
		/// </summary>
		public bool PendingCacheClearance { get; set; }

		public double Scale { get; private set; }
	}
	
	#endregion // Tile Render Caching

	/// <summary>
	/// Class representing the terrain tile drawing engine. Also holds a cache of terrain-relief tiles.
	/// </summary>
	class TerrainTileEngine : IDisposable
	{
		private TerrainTileEngine(Garvelix.Aviation.DataManager dataManager, bool synchronous, TerrainTileDiskCache diskCache)
		{
			this.dataManager = dataManager;
			this.synchronous = synchronous;
			this.diskCache = diskCache;

			this.tiles = new Dictionary<TerrainTileAddress, TerrainTileEntry>();
			this.floatArrayCache = new Garvelix.Aviation.ArrayCache2D<float>();

			dataManager.TerrainElevation.TerrainDataAvailabilityChanged += OnTerrainDataAvailabilityChanged;
			ChartRenderer.ChartRendererChanged += OnChartRendererChanged;
		}

		/// <summary>
		/// Creates and returns an engine that renders tiles in the background.
		/// </summary>
		/// <param name="dataManager">The DataManager to draw terrain tiles from.</param>
		/// <param name="diskCache">The disk cache for rendered tiles. Can be null.</param>
		/// <param name="dataManagerHost">The host used to raise change notifications on the GUI thread.</param>
		public static TerrainTileEngine CreateAsynchronous(Garvelix.Aviation.DataManager dataManager, TerrainTileDiskCache diskCache, Garvelix.Aviation.IDataManagerHost dataManagerHost)
		{
			return new TerrainTileEngine(dataManager, false, diskCache) { dataManagerHost = dataManagerHost };
		}

		public static TerrainTileEngine CreateSynchronous(Garvelix.Aviation.DataManager dataManager, TerrainTileDiskCache diskCache)
		{
			return new TerrainTileEngine(dataManager, true, diskCache);
		}

		/// <summary>
		/// Clears the cache of Terrain.
		/// </summary>
		public void ClearCache()
		{
			lock(sync)
			{
				// During a render pass, clearing is deferred to OnAfterRender so tiles handed out
				// for that pass are not disposed while being drawn.
				if(renderState != null)
				{
					renderState.PendingCacheClearance = true;
					return;
				}

				foreach(var tileEntry in tiles.Values)
					DisposeTileEntry(tileEntry);

				tiles.Clear();
			}
		}

		private void DisposeTileEntry(TerrainTileEntry entry)
		{
			entry.Image.Dispose();
		}

		protected virtual void OnTilesChanged(EventArgs e)
		{
			// Handlers are invoked later on the host's GUI thread through dataManagerHost. This is
			// null for synchronous engines, so only asynchronous engines should raise this event
			// with subscribers attached.
			if(TilesChanged != null)
				dataManagerHost.EnqueueOperation(delegate () { TilesChanged(this, e); });
		}

		private Dictionary<TerrainTileAddress, TerrainTileEntry> tiles;

		/// <summary>
		/// Occurs whenever the contents of the tile cache are modified.
		/// </summary>
		public event EventHandler TilesChanged;

		private CancellationTokenSource currentJobCancellation;

		public void CancelTerrainOperation()
		{
			lock(sync)
			{
				if(currentJobCancellation != null) currentJobCancellation.Cancel();
			}
		}

		/// <summary>
		/// Implementation of the IDisposable interface. This method automatically disconnects custom event handlers, which could otherwise lead to a memory leaks.
		/// </summary>
		public void Dispose()
		{
			if(dataManager != null)
			{
				dataManager.TerrainElevation.TerrainDataAvailabilityChanged -= OnTerrainDataAvailabilityChanged;
				ChartRenderer.ChartRendererChanged -= OnChartRendererChanged;

				dataManager = null;
			}
		}


		public void OnBeforeRender(MercatorProjection projection)
		{
			lock(sync)
			{
				// OnBeforeRender and OnAfterRender must be paired. A second OnBeforeRender without
				// an OnAfterRender in between throws.
				if(renderState != null) throw new InvalidOperationException();

				renderState = new RenderTerrainTileState(projection);


				// Clean up old tile cache entries
				TerrainTileAddress[] keys = new TerrainTileAddress[tiles.Count];
				tiles.Keys.CopyTo(keys, 0);

				foreach(var key in keys)
				{
					// Tiles that no longer intersect the visible region are disposed to bound
					// memory use.
					if(!projection.ClippingRegion.IntersectsWith(key.Region))
					{
						DisposeTileEntry(tiles[key]);
						tiles.Remove(key);
					}
				}


				// If still processing last tile job, cancel now
				if(currentJobCancellation != null)
					currentJobCancellation.Cancel();
			}
		}

		/// <summary>
		/// Fetch a terrain tile to draw in the map.
		/// Returns null if not yet available (and we've triggered a background job to fetch it).
		/// </summary>
		public TerrainTileEntry FetchTile(TerrainTileAddress tileAddress, ChartRenderer chartRenderer)
		{
			lock (sync)
			{
				// New pixels/mile scale, so clear cache!
				if (tiles.Count > 0 && tiles.Values.FirstOrDefault().Address.PixelsPerMile != tileAddress.PixelsPerMile)
				{
					foreach (var tileEntry in tiles.Values)
						DisposeTileEntry(tileEntry);

					tiles.Clear();
				}
			}


			// Check for cached version
			lock (sync)
			{
				TerrainTileEntry entry;
				if(tiles.TryGetValue(tileAddress, out entry))
				{
					// A stale tile is still returned so something is drawn, while a re-render is
					// queued for it. This needs OnBeforeRender to have set renderState.
					if(DynamicTerrain != null && entry.CacheToken != DynamicTerrain.CacheToken) renderState.NeededTiles.Add(tileAddress);
					return entry; // found a cached version
				}
			}

			// Check for disk-cached version
			if (DynamicTerrain == null && diskCache != null)
			{
				var diskEntry = diskCache.LoadTileFromCacheIfAvailable(tileAddress, chartRenderer);

				if (diskEntry != null)
				{
					lock (sync) tiles[tileAddress] = diskEntry;
					return diskEntry;
				}
			}

			if(synchronous)
			{
				double scale;

				lock(sync)
				{
					scale = renderState.Scale;
				}

				TerrainTileRenderJob job = new TerrainTileRenderJob(chartRenderer, dataManager.TerrainElevation, new List<TerrainTileAddress>(new TerrainTileAddress[] { tileAddress }), scale, System.Threading.CancellationToken.None, TerrainDrawingMetrics.boxSize, TileReadyCallback, floatArrayCache) { DynamicTerrain = DynamicTerrain };

				// The synchronous path renders inline with no cancellation. The result reaches the
				// cache only through TileReadyCallback, which is why it is read back from tiles
				// afterwards.
				job.Render();

				lock(sync)
				{
					TerrainTileEntry entry;
					return tiles.TryGetValue(tileAddress, out entry) ? entry : null;
				}
			}
			else
			{
				lock(sync) renderState.NeededTiles.Add(tileAddress);
				return null;
			}
		}

		private void StartRenderThread(List<TerrainTileAddress> neededTiles, double mapScale, ChartRenderer chartRenderer)
		{
			CancellationToken token;
			lock(sync)
			{
				// Any previous job is cancelled before the new token is made, so only the latest
				// job reports a change.
				if(currentJobCancellation != null) { currentJobCancellation.Cancel(); currentJobCancellation.Dispose(); }
				currentJobCancellation = new System.Threading.CancellationTokenSource();
				token = currentJobCancellation.Token;
			}
			
			System.Threading.Tasks.Task.Run(new Action(delegate() {

				int startTime = Environment.TickCount;

				TerrainTileRenderJob job;

				job = new TerrainTileRenderJob(chartRenderer, dataManager.TerrainElevation, new List<TerrainTileAddress>(neededTiles), mapScale, token, TerrainDrawingMetrics.boxSize, TileReadyCallback, floatArrayCache) { DynamicTerrain = DynamicTerrain };
				List<TerrainTileEntry> results = job.Render();

				startTime = Environment.TickCount - startTime;

				// A null dataManager means the engine was disposed while rendering, so nothing is
				// raised or saved.
				if(dataManager == null) return;
				if(!token.IsCancellationRequested)
					OnTilesChanged(EventArgs.Empty);

				if(diskCache != null && DynamicTerrain == null)
					CacheTileResults(results);
			}));
		}

		private void CacheTileResults(List<TerrainTileEntry> results)
		{
			foreach(var entry in results)
			{
				// Tiles with gaps in their elevation data are kept out of the disk cache so they
				// get re-rendered when data arrives.
				if(!entry.CompleteData) continue;

				lock(sync)
				lock (entry.Image)
					diskCache.SaveTileToCache(entry.Address, entry.Image, entry.ChartRenderer);
			}
		}

		private void TileReadyCallback(TerrainTileEntry tile)
		{
			lock(sync)
			{
				TerrainTileEntry oldEntry;

				if(tiles.TryGetValue(tile.Address, out oldEntry))
					DisposeTileEntry(oldEntry);

				tiles[tile.Address] = tile;
			}
		}

		public void OnAfterRender(bool cancelled, ChartRenderer chartRenderer)
		{
			List<TerrainTileAddress> newNeededTerrainTiles;
			RenderTerrainTileState state;

			lock(sync)
			{
				state = renderState;
				renderState = null;
			}

			// Tiles are only queued when the pass completed, so a cancelled pass starts no
			// background work.
			if(!cancelled && state.NeededTiles.Count > 0)
			{
				newNeededTerrainTiles = new List<TerrainTileAddress>(state.NeededTiles);
				StartRenderThread(newNeededTerrainTiles, state.Scale, chartRenderer);
			}

			if(state.PendingCacheClearance)
				ClearCache();
		}

		public Garvelix.Aviation.DataManager DataManager
		{
			get { return dataManager; }
		}

		public DynamicTerrainBase DynamicTerrain
		{
			get { return dynamicTerrain; }
			set
			{
				if(value != dynamicTerrain)
				{
					if(dynamicTerrain != null)
						dynamicTerrain.TilesNeedRedrawing -= OnDynamicTilesNeedRedrawing;

					dynamicTerrain = value;

					CancelTerrainOperation();
					ClearCache();
					OnTilesChanged(EventArgs.Empty);

					if(dynamicTerrain != null)
						dynamicTerrain.TilesNeedRedrawing += OnDynamicTilesNeedRedrawing;
				}
			}
		}

		void OnDynamicTilesNeedRedrawing(object sender, EventArgs e)
		{
			CancelTerrainOperation();
			OnTilesChanged(EventArgs.Empty);
		}

		private void OnChartRendererChanged(object sender, EventArgs e)
		{
			ClearCache();
			OnTilesChanged(EventArgs.Empty);
		}

		private void OnTerrainDataAvailabilityChanged(object sender, EventArgs e)
		{
			ClearCache();
			OnTilesChanged(EventArgs.Empty);
		}
		
		private Garvelix.Aviation.DataManager dataManager;
		private bool synchronous;
		private TerrainTileDiskCache diskCache;
		private Garvelix.Aviation.IDataManagerHost dataManagerHost = null;

		/// <summary>
		/// The lock is static, so every engine instance serialises on it.
		/// </summary>
		private static object sync = new object();

		/// <summary>
		/// (Portable) state that we need to keep, but only during the Render period
		/// </summary>
		private RenderTerrainTileState renderState;

		private DynamicTerrainBase dynamicTerrain;

		/// <summary>
		/// This is mainly for storing elevations when we Render a tile.
		/// It avoids a barrage of allocations.
		/// </summary>
		private Garvelix.Aviation.ArrayCache2D<float> floatArrayCache;
	}
}
