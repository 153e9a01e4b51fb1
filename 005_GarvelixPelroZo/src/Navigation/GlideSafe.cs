/*
 * Estimates how far the aircraft could glide in every direction before meeting terrain plus a
 * safety margin, and publishes the result through ResultsChanged. Changes to the aircraft,
 * position, altitude, forecast or options all lead to Calculate. Calculate checks the mode and
 * whether the aircraft is over land, then sets Results from CalculateSync. CalculateSync samples
 * winds once, then runs RunCalculation along a fan of bearings, and each run steps forward until
 * the glide meets the terrain floor.
 */
using System;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Navigation
{
	class GlideSafe
	{
		NavigationData navigationData;
		DataManager dataManager;
		AtmosphericModelManager atmosphericModel;
		Trip trip;
		GlideSafeOptions options;
		GlideSafeResults results;

		public event EventHandler ResultsChanged;

		public GlideSafe(NavigationData navigationData,
			DataManager dataManager, AtmosphericModelManager atmosphericModel,
			Trip trip, GlideSafeOptions options)
		{
			this.navigationData = navigationData;
			this.dataManager = dataManager;
			this.atmosphericModel = atmosphericModel;
			this.trip = trip;
			this.options = options;

			// Each subscription ends in Calculate, called directly on the thread that raised the
			// event, so every change reruns the full projection before the event returns.
			trip.AircraftChanged += new EventHandler(OnDependentItemChanged);
			navigationData.GetPositionMonitor(1).ValueChanged += new EventHandler(OnDependentItemChanged);
			navigationData.GetAltitudeMonitor(200).ValueChanged += new EventHandler(OnDependentItemChanged);
			atmosphericModel.ForecastDataChanged += new EventHandler<ForecastDataEventArgs>(OnForecastDataChanged);
			options.OptionsChanged += new EventHandler(OnDependentItemChanged);
		}

		private bool IsPositionOverLand(EarthPosition position)
		{
			// NaN maximum elevation counts as zero. Any non-zero value, even a negative one,
			// counts as land without the slower country search.
			float elev = dataManager.TerrainElevation.GetMaximumElevationFeet(position);
			if (float.IsNaN(elev)) elev = 0;
			if (elev != 0) return true;

			return FindCountryContainingPosition(position) != null;
		}

		private TerrainGeography FindCountryContainingPosition(EarthPosition position)
		{
			// Linear scan that stops at the first Country entity whose geometry holds the
			// position; other geography types are ignored.
			foreach (GeographyEntity ge in dataManager.GeographyManager)
			{
				TerrainGeography tg = ge as TerrainGeography;
				if (tg != null && tg.Type == TerrainGeographyType.Country && tg.Geometry.ContainsPosition(position))
				{
					return tg;
				}
			}
			return null;
		}

		void OnForecastDataChanged(object sender, ForecastDataEventArgs e)
		{
			OnDependentItemChanged(sender, e);
		}

		protected virtual void OnResultsChanged(EventArgs e)
		{
			if (ResultsChanged != null) ResultsChanged(this, e);
		}
		public GlideSafeResults Results
		{
			get { return results; }
			set
			{
				// Reference comparison, so assigning null while already null raises no event, but
				// every new result object does.
				if (value != results)
				{
					results = value;
					OnResultsChanged(EventArgs.Empty);
				}
			}
		}
		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			Calculate();
		}

		public GlideSafeResults CalculateSync(int thresholdFeet)
		{
			// Floor is precise terrain (NaN read as 0) plus the threshold. An aircraft at or below
			// it gets no projection at all.
			float minimumPreciseAltitude = GetPreciseElevationFeet(navigationData.Position, thresholdFeet);
			if (navigationData.Altitude <= minimumPreciseAltitude) return null;

			// One wind per 1000 ft band from 0 up to the first band at or above the aircraft. For
			// example, 4500 ft gives Ceiling(4.5)+1 = 6 entries, for 0 to 5000 ft. All are sampled
			// at the current position and time, not along the glide path.
			Velocity[] windCache = new Velocity[(int)Math.Ceiling(navigationData.Altitude / 1000) + 1];
			for (int i = 0; i < windCache.Length; i++)
			{
				windCache[i] = atmosphericModel.GetWind(DateTime.UtcNow, navigationData.Position,
					VerticalPosition.Altitude(i * 1000));
				if (windCache[i] == Velocity.Invalid) windCache[i] = new Velocity(0, 0);
			}

			// Area grows linearly with height above the floor and with the aircraft's glide ratio.
			// It is used only to choose how many rays to cast.
			double glideAreaNM2 = (navigationData.Altitude - minimumPreciseAltitude) * 0.000164579f * trip.Aircraft.GlideRatio;

			// Ray count is pi times the area times 2, clamped to 24..180. For example, an area of
			// 10 gives 62 rays.
			GlideProjection[] projections = new GlideProjection[Math.Min(Math.Max((int)((float)Math.PI * glideAreaNM2 * 2), 24), 180)];
			for (int i = 0; i < projections.Length; i++)
			{
				// Bearings run from 0 to 360 inclusive, evenly spaced over projections.Length - 1
				// intervals.
				projections[i] = RunCalculation(navigationData.Position, navigationData.Altitude, (float)i / (projections.Length - 1) * 360, windCache, thresholdFeet);
			}
			return new GlideSafeResults() { ThresholdFeet = thresholdFeet, Projection = projections };
		}

		private void Calculate()
		{
			// Results is set to null here so that listeners stop showing a stale projection.
			if (options.Mode == GlideSafeMode.Off ||
				navigationData.Position == EarthPosition.Unknown || float.IsNaN(navigationData.Altitude))
			{
				Results = null;
				return;
			}
			bool onLand = IsPositionOverLand(navigationData.Position);
			if (options.Mode == GlideSafeMode.WhenOverWater && onLand)
			{
				Results = null;
				return;
			}
			// Over water the margin is dropped, so the glide is projected down to the raw surface
			// elevation.
			int thresholdFeet = onLand ? options.ThresholdFeet : 0;
			Results = CalculateSync(thresholdFeet);
		}

		float GetPreciseElevationFeet(EarthPosition position, int thresholdFeet)
		{
			float elev = dataManager.TerrainElevation.GetPreciseElevationFeet(position);
			if (float.IsNaN(elev)) elev = 0;
			elev += thresholdFeet;
			return elev;
		}

		GlideProjection RunCalculation(EarthPosition initialPosition, float initialAltitude,
			double initialBearing, Velocity[] windCache, int thresholdFeet)
		{
			EarthPosition position = initialPosition;
			float altitude = initialAltitude;

			while (altitude > GetPreciseElevationFeet(position, thresholdFeet))
			{
				// Wind band is the nearest 1000 ft, clamped into the cache. For example, 2600 ft
				// rounds to index 3.
				int iWind = (int)Math.Min(Math.Max(Math.Round(altitude / 1000), 0), windCache.Length - 1);
				Velocity wind = windCache[iWind];
				double tas = trip.Aircraft.GlideAirspeed;
				Velocity track = Velocity.FindTrackAndGroundspeed(wind, initialBearing, tas);

				// Each step moves speed/120 of distance. Height loss uses air distance, while
				// ground progress uses wind-corrected groundspeed and track.
				double tasNM = tas / 60 * .5;
				double gsNM = track.Speed / 60 * .5;

				EarthPosition nextPosition = GreatCircle.CalculatePosition(position, track.Direction, gsNM);

				// Air distance divided by glide ratio, converted from nautical miles to feet. For
				// example, tasNM 0.5 with ratio 10 loses about 304 ft.
				float nextAltitude = altitude - (float)tasNM / (float)trip.Aircraft.GlideRatio * 6076.1157f;

				if (nextAltitude < GetPreciseElevationFeet(nextPosition, thresholdFeet))
				{

					float foundLast = 0;
					float foundNext = 1;
					EarthPosition foundPosition = nextPosition;
					float foundAltitude = nextAltitude;

					// Three halvings narrow the crossing to an eighth of the step. The result is
					// the last fraction tested, which may be just above or just below the floor.
					for (int i = 0; i < 3; i++)
					{
						float testFrac = (foundLast + (foundNext - foundLast) / 2);
						foundPosition = GreatCircle.CalculatePosition(position, track.Direction, gsNM * testFrac);
						foundAltitude = altitude + (nextAltitude - altitude) * testFrac;
						if (foundAltitude > GetPreciseElevationFeet(foundPosition, thresholdFeet))
						{
							foundLast = testFrac;
						}
						else
						{
							foundNext = testFrac;
						}
					}

					position = foundPosition;
					altitude = foundAltitude;

					break;
				}

				position = nextPosition;
				altitude = nextAltitude;
			}

			// The eventual bearing and distance are measured from the start straight to the end
			// point, so wind drift shows as a difference from InitialBearing.
			return new GlideProjection(initialBearing,
				GreatCircle.CalculateHeading(initialPosition, position),
				GreatCircle.CalculateDistance(initialPosition, position));
		}
	}

	public class GlideSafeOptions : BufferedOptions
	{
		GlideSafeMode mode = GlideSafeMode.WhenOverWater;
		int thresholdFeet = 1000;

		public GlideSafeOptions()
		{

		}

		public GlideSafeMode Mode
		{
			get { return mode; }
			set
			{
				if (value != mode)
				{
					mode = value;
					NotifyPropertyChanged();
				}
			}
		}
		public int ThresholdFeet
		{
			get { return thresholdFeet; }
			set
			{
				// Clamped to 0..2000 before comparing. For example, 2500 is stored as 2000 and -5
				// as 0, and only a real change notifies.
				value = Math.Max(value, 0);
				value = Math.Min(value, 2000);
				if (value != thresholdFeet)
				{
					thresholdFeet = value;
					NotifyPropertyChanged();
				}
			}
		}
	}

	class GlideSafeResults
	{
		/// <summary>
		/// Threshold actually used for this projection, which is 0 when the aircraft was over
		/// water.
		/// </summary>
		public int ThresholdFeet;
		public GlideProjection[] Projection;
	}

	struct GlideProjection
	{
		public double InitialBearing;
		public double EventualBearing;
		public double Distance;

		public GlideProjection(double initialBearing, double eventualBearing, double distance)
		{
			InitialBearing = initialBearing;
			EventualBearing = eventualBearing;
			Distance = distance;
		}

		public override string ToString()
		{
			// Formats the end point as a bearing and distance pair by reusing Velocity's text
			// form.
			return new Velocity(EventualBearing, Distance).ToString();
		}
	}
}
