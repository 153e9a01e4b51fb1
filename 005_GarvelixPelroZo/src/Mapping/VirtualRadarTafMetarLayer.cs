/*
 * Draws METAR or TAF weather as pictures in a column over each aerodrome met along the route in
 * the virtual radar view, where x follows distance along the route and y follows height in feet,
 * and records each drawn column for hit testing. Draw clears the hit-test list, then
 * DrawTafsAndMetars walks the spot results and chooses METAR or TAF for the inspection time. It
 * passes the decoded report to helpers that paint low visibility, precipitation and cloud layers
 * inside a column WEATHERWIDTH wide, centred on the aerodrome's route distance. Cloud images vary
 * between aerodromes but stay the same across redraws, because each random generator is seeded
 * from position and cloud base. Changes to the report caches, warning options, inspection time or
 * forecast data invalidate the layer.
 */
namespace Garvelix.PelroZo.Mapping
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Linq;

	using Garvelix.Aviation;
	using Garvelix.Aviation.Managers;
	using Garvelix.Aviation.Weather;
	using Garvelix.PelroZo.Briefing;
	using Garvelix.PelroZo.Drawing;

	internal class VirtualRadarTafMetarLayer : VirtualRadarLayer
	{
		/// <summary>
		/// Column width of 40 mm converted to pixels by ScaledRendering.MM, computed once when the
		/// type is first used.
		/// </summary>
		public static int WEATHERWIDTH = (int)ScaledRendering.MM(40);

		/// <summary>
		/// Rebuilt on every Draw from the columns actually drawn, so HitTest reflects the last
		/// frame only.
		/// </summary>
		private List<KeyValuePair<RectangleF, object>> inspectionObjects;
		private Trip trip;
		private DataManager dataManager;
		private TafMetarContainer tafMetarContainer;
		private WeatherWarningOptions weatherWarningOptions;
		private AtmosphericModelManager atmosphericModel;

		public VirtualRadarTafMetarLayer(Trip trip, DataManager dataManager, TafMetarContainer tafMetarContainer, WeatherWarningOptions weatherWarningOptions, AtmosphericModelManager atmosphericModel)
		{
			this.trip = trip;
			this.dataManager = dataManager;
			this.tafMetarContainer = tafMetarContainer;
			this.weatherWarningOptions = weatherWarningOptions;
			this.atmosphericModel = atmosphericModel;

			this.DrawingOrder = 21;
			this.inspectionObjects = new List<KeyValuePair<RectangleF, object>>();

			tafMetarContainer.MetarCacheChanged += new EventHandler(OnDependentItemChanged);
			tafMetarContainer.TafCacheChanged += new EventHandler(OnDependentItemChanged);
			weatherWarningOptions.OptionsChanged += new EventHandler(OnDependentItemChanged);
			atmosphericModel.TimeService.TimeUpdated += new EventHandler(OnDependentItemChanged);
			atmosphericModel.InspectionDetailsChanged += new EventHandler(OnDependentItemChanged);
			atmosphericModel.ForecastDataChanged += new EventHandler<ForecastDataEventArgs>(OnDependentItemChanged);
		}

		/// <summary>
		/// Returns every report whose column contains the point; overlapping columns give several
		/// results. enlargeRectangles lets EnsureHitTestSize widen each rectangle first.
		/// </summary>
		public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
		{
			List<object> results = new List<object>();

			foreach (KeyValuePair<RectangleF, object> p in this.inspectionObjects)
			{
				RectangleF rectangle = p.Key;

				if (enlargeRectangles)
					rectangle = ScaledRendering.EnsureHitTestSize(rectangle);

				if (rectangle.Contains(point))
					results.Add(p.Value);
			}

			return results;
		}

		/// <summary>
		/// Draws the layer to a graphics context.
		/// </summary>
		protected internal override void Draw(VirtualRadarRenderingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
		{
			this.inspectionObjects.Clear();

			if (this.weatherWarningOptions.ShowTafMetar)
				this.DrawTafsAndMetars(context.Context, clippingRectangle, printing);
		}

        private RectangleF GetWeatherBounds(double distance)
        {
            // Spans the full view height, centred horizontally on the x of the route distance at
            // altitude zero.
            return new RectangleF(VirtualRadar.WorldToLocalCore(distance, 0).X - WEATHERWIDTH / 2, 0, (float)WEATHERWIDTH, VirtualRadar.VerticalPixels);
        }

		private void DrawTafsAndMetars(DrawingContext context, RectangleF clippingRectangle, bool printing)
		{
			List<TafPart> temporaryConditions = null;
			// Maps each aerodrome to the route distance it was last drawn at. A repeat within 1
			// unit of that distance is skipped; a later pass farther along is drawn again and
			// replaces the stored distance.
			Dictionary<Aerodrome, double> airfieldsDrawn = new Dictionary<Aerodrome, double>();

			foreach (Garvelix.Aviation.PassedPositionedEntity ppe in this.VirtualRadar.Results.SpotEntityResults)
			{
				Aerodrome airfield = ppe.Entity as Aerodrome;

				if (airfield != null && airfield.IcaoEntity != null)
				{
					if (airfieldsDrawn.ContainsKey(airfield) && Math.Abs(airfieldsDrawn[airfield] - ppe.DistanceAlongRoute) < 1)
					{
						continue;
					}
					else
                    {
						airfieldsDrawn[airfield] = ppe.DistanceAlongRoute;
					}

					RectangleF bounds = GetWeatherBounds(ppe.DistanceAlongRoute);

					// Columns outside the clipping rectangle are neither drawn nor added to the
					// hit-test list.
					if (bounds.IntersectsWith(clippingRectangle))
					{
						DateTime inspectionTime = this.atmosphericModel.TimeService.EffectiveInspectionTime;
						Metar metar = this.tafMetarContainer.GetCachedMetar(airfield.IcaoEntity);
						Taf taf = this.tafMetarContainer.GetCachedTaf(airfield.IcaoEntity);

						if (metar != null || taf != null)
						{
							// When the chosen report is missing, for example TAF chosen but only a
							// METAR cached, neither branch runs and nothing is drawn for this
							// aerodrome.
							bool useTaf = WeatherTimeService.DetermineMetarOrTaf(inspectionTime, metar, taf);

							if (useTaf && taf != null)
							{
								// GetPart returns the part valid at the inspection time and fills
								// temporaryConditions; a null part leaves the column empty and out
								// of hit testing.
								TafPart part = taf.Decode.GetPart(inspectionTime, out temporaryConditions);

								if (part != null)
								{
									this.DrawTaf(context, bounds, airfield, taf, part, temporaryConditions, printing);
								}
							}
							else if (!useTaf && metar != null)
							{
								this.DrawMetar(context, bounds, airfield, metar, printing);
							}
						}
					}
				}
			}
		}

		private void DrawTaf(DrawingContext context, RectangleF bounds, Aerodrome airfield, Taf taf, TafPart part, List<TafPart> temporaryConditions, bool printing)
		{
			// Cloud bases and precipitation tops are measured from this elevation, which is added
			// to every height drawn below.
			float elevation = (float)airfield.GetElevation(this.dataManager.TerrainElevation);

			if (part.PrevailingVisibility != null)
				this.DrawVisibility(context, bounds, part.PrevailingVisibility, elevation);

			foreach (WeatherInformation weather in part.Weather)
				this.DrawWeatherInformation(context, bounds, weather, elevation, part.CloudLayers, airfield.Position.LongitudeInDegrees.GetHashCode() ^ airfield.Position.LatitudeInDegrees.GetHashCode());

			foreach (CloudInformation cloud in part.CloudLayers)
			{
				int seed = airfield.Position.LongitudeInDegrees.GetHashCode() ^ airfield.Position.LatitudeInDegrees.GetHashCode() ^ cloud.Bottom.GetHashCode();
				float maximumCloudThicknessFeet = this.GetCloudMaximumThicknessFeet(cloud, part.CloudLayers);
				this.DrawCloudInformation(context, bounds, cloud, elevation, maximumCloudThicknessFeet, seed);
			}

			// A 5 mm warning icon at the top centre of the column marks a part with temporary
			// conditions.
			if (temporaryConditions.Count > 0)
			{
				float warningWidth = ScaledRendering.MM(5);
				context.DrawImage(PelroZoGraphicResources.WarningImage, new RectangleF(bounds.X + bounds.Width / 2 - warningWidth / 2, bounds.Y, warningWidth, warningWidth));
			}

			this.inspectionObjects.Add(new KeyValuePair<RectangleF, object>(bounds, taf));
        }

		/// <summary>
		/// Returns the gap from this cloud's bottom up to the nearest higher base among the other
		/// layers, or NaN when none is higher. Example: layers at 1000, 2500 and 4000 give 1500 for
		/// the 1000 layer, which caps its drawn thickness so it does not reach the next layer.
		/// </summary>
		private float GetCloudMaximumThicknessFeet(CloudInformation cloud, ICollection<CloudInformation> cloudLayers)
		{
			float maximumThicknessFeet = float.NaN;

			foreach (CloudInformation otherCloud in cloudLayers)
			{
				if (otherCloud == cloud)
					continue;

				if (otherCloud.HasBottom && otherCloud.Bottom > cloud.Bottom)
				{
					int thickness = otherCloud.Bottom - cloud.Bottom;

					if (float.IsNaN(maximumThicknessFeet) || thickness < maximumThicknessFeet)
						maximumThicknessFeet = thickness;
				}
			}

			return maximumThicknessFeet;
		}

		private void DrawMetar(DrawingContext context, RectangleF bounds, Aerodrome airfield, Metar metar, bool printing)
		{
			float elevation = (float)airfield.GetElevation(this.dataManager.TerrainElevation);

			if (metar.Decode.PrevailingVisibility != null)
				this.DrawVisibility(context, bounds, metar.Decode.PrevailingVisibility, elevation);

			foreach (WeatherInformation weather in metar.Decode.Weather)
				this.DrawWeatherInformation(context, bounds, weather, elevation, metar.Decode.CloudLayers, airfield.Position.LatitudeInDegrees.GetHashCode() ^ airfield.Position.LongitudeInDegrees.GetHashCode());

			foreach (CloudInformation cloud in metar.Decode.CloudLayers)
			{
				int seed = airfield.Position.LongitudeInDegrees.GetHashCode() ^ airfield.Position.LatitudeInDegrees.GetHashCode() ^ cloud.Bottom.GetHashCode();
				float maximumCloudThicknessFeet = this.GetCloudMaximumThicknessFeet(cloud, metar.Decode.CloudLayers);
				this.DrawCloudInformation(context, bounds, cloud, elevation, maximumCloudThicknessFeet, seed);
			}

			this.inspectionObjects.Add(new KeyValuePair<RectangleF, object>(bounds, metar));
		}

		private void DrawVisibility(DrawingContext context, RectangleF bounds, VisibilityInformation visibility, float height)
		{
			// Visibility above 8000 draws nothing.
			if (visibility.Value > 8000)
				return;

			EnrouteElevationEntry[] terrainEntries = VirtualRadarLandLayer.GetTerrainEntriesInViewport(this.VirtualRadar, bounds);

			if (terrainEntries.Length == 0)
				return;

			// Every slot gets the same rounded visibility value, one slot per terrain entry in the
			// column.
			int[] elevations = new int[terrainEntries.Length];
			for (int i = 0; i < elevations.Length; ++i)
				elevations[i] = (int)Math.Round(visibility.Value);

			// Pixel height of 1000 feet, used both as the step and as the cloud height passed to
			// DrawVisibilityLayers.
			float steps = Math.Abs(this.VirtualRadar.WorldToLocalCore(0, 1000).Y - this.VirtualRadar.WorldToLocalCore(0, 0).Y);
			float cloudHeightPixels = steps;
			VirtualRadarCloudOverlay.DrawVisibilityLayers(this.VirtualRadar, context, terrainEntries, elevations, (int)steps, cloudHeightPixels, false);
		}

        private void DrawWeatherInformation(DrawingContext context, RectangleF bounds, WeatherInformation weather, float height, ICollection<CloudInformation> cloud, int seed)
        {
            // int.MaxValue means no cloud base was found; elevation is added only to a real base,
            // and no precipitation is drawn without one.
            int lowestCloudBase = CloudInformation.GetCloudBase(cloud);

			if (lowestCloudBase != int.MaxValue)
				lowestCloudBase += (int)height;

			bool cloudsMatchingVariants = false;

			// Set when any layer is towering cumulus or cumulonimbus; it then suppresses the
			// synthetic storm cloud drawn at the end.
			foreach (CloudInformation c in cloud)

				cloudsMatchingVariants = cloudsMatchingVariants || (c.Type == CloudType.ToweringCumulus || c.Type == CloudType.Cumulonimbus);

            int alpha;
            // Light 50, moderate 120, heavy 200; any other strength throws NotSupportedException
            // and ends the whole draw.
            switch (weather.Strength)
            {
                case WeatherStrength.Light:
                    alpha = 50;
                    break;
                case WeatherStrength.Moderate:
                    alpha = 120;
                    break;
                case WeatherStrength.Heavy:
                    alpha = 200;
                    break;
                default:
                    throw new NotSupportedException();
            }

            WeatherType type = weather.Type;

            // Thunderstorm precipitation is drawn with the rain pattern.
            if (weather.Variant == WeatherVariant.Thunderstorm && weather.Type == WeatherType.Precipitation)
                type = WeatherType.Rain;

            // Types other than rain, drizzle and the snow kinds draw no precipitation.
            switch (type)
			{
				case WeatherType.Rain:
				case WeatherType.Drizzle:
                    if (lowestCloudBase != int.MaxValue)
                    {
                        using (HatchBrush rainBrush = new HatchBrush(HatchStyle.DashedVertical, Color.FromArgb(alpha, Color.Blue), Color.Transparent))
                        {
                            foreach (var r in this.GetVariantRectangles(bounds, weather.Variant, lowestCloudBase))
                                context.Graphics.FillRectangle(rainBrush, r);
                        }
                    }
					break;
                case WeatherType.Snow:
                case WeatherType.SnowGrains:
				case WeatherType.SnowShowersSnow:
                    if (lowestCloudBase != int.MaxValue)
                    {
                        using (HatchBrush snowBrush = new HatchBrush(HatchStyle.SmallConfetti, Color.FromArgb(alpha, Color.White), Color.Transparent))
                        {
                            foreach (var r in this.GetVariantRectangles(bounds, weather.Variant, lowestCloudBase))
     							context.Graphics.FillRectangle(snowBrush, r);
                        }
                    }
					break;
            }

			if (!cloudsMatchingVariants)
			{
				// Heavy rain, hail or thunderstorm without a convective layer in the report adds a
				// parsed broken cumulonimbus layer, drawn with no thickness cap.
				if (weather.Variant == WeatherVariant.HeavyRain || weather.Type == WeatherType.Hail || weather.Type == WeatherType.Thunderstorm)
					this.DrawCloudInformation(context, bounds, CloudInformation.Parse("BKN010CB"), height, float.NaN, seed);
			}
		}

		/// <summary>
		/// Strips run from the lowest base plus 200 feet down to altitude zero. Showers give strips
		/// at 10 to 50 and 70 to 90 percent of the width, thunderstorms at 10 to 40 and 60 to 90
		/// percent, and other variants fill the full width.
		/// </summary>
		private IEnumerable<RectangleF> GetVariantRectangles(RectangleF bounds, WeatherVariant variant, int lowestCloudBase)
		{
			lowestCloudBase += 200;

			float top = this.VirtualRadar.WorldToLocalCore(0, lowestCloudBase).Y;
			float bottom = this.VirtualRadar.WorldToLocalCore(0, 0).Y;

			switch (variant)
			{
				case WeatherVariant.Showers:
					yield return new RectangleF(bounds.X + bounds.Width * 0.1f, top, bounds.Width * 0.4f, bottom - top);
					yield return new RectangleF(bounds.X + bounds.Width * 0.7f, top, bounds.Width * 0.2f, bottom - top);
					break;
				case WeatherVariant.Thunderstorm:
					yield return new RectangleF(bounds.X + bounds.Width * 0.1f, top, bounds.Width * 0.3f, bottom - top);
					yield return new RectangleF(bounds.X + bounds.Width * 0.6f, top, bounds.Width * 0.3f, bottom - top);
					break;
				default:
					yield return new RectangleF(bounds.X, top, bounds.Width, bottom - top);
					break;
			}
		}

		/// <summary>
		/// Thickness is 5000 feet for towering cumulus and cumulonimbus, otherwise 1000 scattered,
		/// 1500 broken, 2000 overcast and 800 for the rest, then capped by maximumThicknessFeet.
		/// Example: broken at 2000 with the next layer at 3000 gives min(1500, 1000) = 1000.
		/// </summary>
		private void DrawCloudInformation(DrawingContext context, RectangleF bounds, CloudInformation cloud, float airfieldElevation, float maximumThicknessFeet, int seed)
		{
			float thickness;

			if (cloud.Type == CloudType.ToweringCumulus || cloud.Type == CloudType.Cumulonimbus)
				thickness = 5000;
			else
			{
				if (cloud.Coverage == CloudCoverage.Scattered)
					thickness = 1000;
				else if (cloud.Coverage == CloudCoverage.Broken)
					thickness = 1500;
				else if (cloud.Coverage == CloudCoverage.Overcast)
					thickness = 2000;
				else
					thickness = 800;
			}

			if (!float.IsNaN(maximumThicknessFeet))
				thickness = Math.Min(thickness, maximumThicknessFeet);

			// The point is the top of the layer: base 2000, elevation 500 and thickness 1000 put
			// it at 3500 feet, and the rectangle extends 1000 feet downwards from there. A cloud
			// without a bottom starts at the airfield elevation.
			PointF bottomPos = this.VirtualRadar.WorldToLocalCore(0, (cloud.HasBottom ? cloud.Bottom : 0) + airfieldElevation + thickness);
			RectangleF cloudBounds = new RectangleF(bounds.X, bottomPos.Y, bounds.Width, thickness / this.VirtualRadar.FeetPerPixel);

			// Seeding from position and base keeps the chosen images the same on every redraw.
			Random r = new Random(seed);

			if (cloud.Type == CloudType.ToweringCumulus || cloud.Type == CloudType.Cumulonimbus)
			{
				WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(cloudBounds.X + cloudBounds.Width * 0, cloudBounds.Y, cloudBounds.Width * 1.0f, cloudBounds.Height)), CloudImageType.CumuloNimbus);
			}
			else
            {
                if (cloud.Coverage == CloudCoverage.Few)
                {
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(cloudBounds.X + cloudBounds.Width * 0.3f, cloudBounds.Y, cloudBounds.Width * 0.4f, cloudBounds.Height)), GetRandomCloudImageType(r, CloudImageType.Few1));
                }
                else if (cloud.Coverage == CloudCoverage.Scattered)
                {
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(cloudBounds.X + cloudBounds.Width * 0.1f, cloudBounds.Y, cloudBounds.Width * 0.3f, cloudBounds.Height)), GetRandomCloudImageType(r, CloudImageType.Cumulus1));
                    WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(new RectangleF(cloudBounds.X + cloudBounds.Width * 0.6f, cloudBounds.Y, cloudBounds.Width * 0.3f, cloudBounds.Height)), GetRandomCloudImageType(r, CloudImageType.Cumulus1));
                }
                else if (cloud.Coverage == CloudCoverage.Broken)
                {
					WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(cloudBounds), GetRandomCloudImageType(r, CloudImageType.Broken1));
                }
                else
                {
					WeatherDrawing.DrawCloud(context, Rectangle.Ceiling(cloudBounds), GetRandomCloudImageType(r, CloudImageType.Stratus1));
                }
            }
		}

		/// <summary>
		/// Picks baseType, the next member or the one after with roughly equal odds, so each base
		/// type needs two members following it in CloudImageType.
		/// </summary>
		private static CloudImageType GetRandomCloudImageType(Random r, CloudImageType baseType)
		{
			double random = r.NextDouble();

			if (random < 0.33)
				return baseType;
			else if (random < 0.66)
				return (CloudImageType)(baseType + 1);
			else
				return (CloudImageType)(baseType + 2);
		}

		/// <summary>
		/// Any dependent change only invalidates the layer; the columns and hit-test list are
		/// rebuilt on the next Draw.
		/// </summary>
		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			this.Invalidate();
		}
	}
}
