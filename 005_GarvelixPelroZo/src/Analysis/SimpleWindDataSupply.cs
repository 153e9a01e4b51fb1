using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
	/// <summary>
	/// Supplies the flight model of a route stored in a flight log, without the atmospheric model:
	/// the wind is the one set on each leg, or calm, and is never out of bounds.
	/// </summary>
	internal class SimpleWindDataSupply : IFlightModelDataSupply
	{
		DataManager dataManager;

		public SimpleWindDataSupply(DataManager dataManager)
		{
			this.dataManager = dataManager;
		}

		public Velocity GetWind(DateTime time, EarthPosition position, VerticalPosition level, RhumbLineLeg leg, out bool outOfBounds)
		{
			outOfBounds = false;
			return leg.OverrideWind != Velocity.Invalid ? leg.OverrideWind : Velocity.Empty;
		}

		public double GetAltitude(EarthPosition position)
		{
			return GetTakeoffOrLandingElevation(position);
		}

		/// <summary>
		/// The elevation of the aerodrome at (or within 1.0 of) the position, else the terrain's.
		/// </summary>
		public double GetTakeoffOrLandingElevation(EarthPosition position)
		{
			Aerodrome aerodrome = dataManager.WaypointManager.ResolveWaypoint(position) as Aerodrome ?? dataManager.WaypointManager.AerodromeManager.FindNearest(position, 1.0);
			if (aerodrome != null && aerodrome.HasElevation)
				return aerodrome.Elevation;

			return TerrainElevationProvider.SimplifyElevation(dataManager.TerrainElevation.GetMaximumElevationFeet(position));
		}

		public double CalculateMagneticDeclination(DateTime date, float latitude, float longitude, float altitude, out MagneticDeclinationWarning warning)
		{
			return dataManager.MagneticDeclination.CalculateDeclination(date, latitude, longitude, altitude, out warning);
		}
	}
}
