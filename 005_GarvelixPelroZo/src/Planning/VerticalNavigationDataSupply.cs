/*
 * Answers a flight model's questions about wind, ground elevation and magnetic declination. It
 * forwards them to the atmospheric model and to the data manager's waypoint, terrain and
 * declination services.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Planning
{
	internal class VerticalNavigationDataSupply : IFlightModelDataSupply
	{
		AtmosphericModelManager atmosphericModel;
		DataManager dataManager;

		public VerticalNavigationDataSupply(DataManager dataManager, AtmosphericModelManager atmosphericModel)
		{
			this.dataManager = dataManager;
			this.atmosphericModel = atmosphericModel;
		}

		/// <summary>
		/// A leg's override wind takes precedence and is reported as in bounds. Otherwise the
		/// atmospheric model supplies both the wind and outOfBounds. An invalid position throws.
		/// </summary>
		public Velocity GetWind(DateTime time, EarthPosition position, VerticalPosition level, RhumbLineLeg leg, out bool outOfBounds)
		{
			if (EarthPosition.IsValid(position) == false)
				throw new InvalidOperationException();

			if (leg.OverrideWind != Velocity.Invalid)
			{
				outOfBounds = false;
				return leg.OverrideWind;
			}
			else
			{
				return atmosphericModel.GetWind(time, position, level, false, out outOfBounds);
			}
		}

		/// <summary>
		/// The elevation comes from the first of these that applies: an aerodrome resolved at
		/// exactly this position, the nearest aerodrome within 1.0, or the simplified maximum
		/// terrain elevation. Each aerodrome is used only if it has an elevation.
		/// </summary>
		public double GetTakeoffOrLandingElevation(EarthPosition position)
		{
			Aerodrome aerodrome = dataManager.WaypointManager.ResolveWaypoint(position) as Aerodrome;
			if (aerodrome != null && aerodrome.HasElevation)
				return aerodrome.Elevation;

			aerodrome = dataManager.WaypointManager.AerodromeManager.FindNearest(position, 1.0);
			if (aerodrome != null && aerodrome.HasElevation)
				return aerodrome.Elevation;

			return TerrainElevationProvider.SimplifyElevation(dataManager.TerrainElevation.GetMaximumElevationFeet(position));
		}

		/// <summary>
		/// Uses the same lookup as take-off and landing elevation.
		/// </summary>
		public double GetAltitude(EarthPosition position)
		{
			return GetTakeoffOrLandingElevation(position);
		}

		public double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning)
		{
			return dataManager.MagneticDeclination.CalculateDeclination(date, latitude, longitude, altitude, out warning);
		}
	}
}
