using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Specifies performance at a certain power/flight level setting.
	/// </summary>
	public class PowerSettingPerformance
	{
		private FlightPerformanceCruiseProfile cruiseProfile;
		private VerticalPosition level;
		private double airspeed;
		private double fuelBurn;

		/// <summary>
		/// Creates a new power setting performance.
		/// </summary>
		/// <param name="level">The FL this performance applies for.</param>
		/// <param name="airspeed">The airspeed, specified in knots.</param>
		/// <param name="fuelBurn">The fuel flow.</param>
		public PowerSettingPerformance(VerticalPosition level, double airspeed, double fuelBurn)
		{
			// Only an undefined level is rejected; the Level setter enforces the same rule so a
			// stored level is never undefined.
			if (level.Type == VerticalPositionType.Invalid)
				throw new ArgumentException();

			// Airspeed is clamped to 10..2000 knots rather than rejected, e.g. 5 becomes 10 and
			// 2500 becomes 2000; the Airspeed setter applies the same range.
			airspeed = Math.Max(airspeed, 10);
			airspeed = Math.Min(airspeed, 2000);
			
			this.level = level;
			this.airspeed = airspeed;
			this.fuelBurn = fuelBurn;
		}
		/// <summary>
		/// Gets the FlightPerformanceCruiseProfile that this power setting is part of.
		/// </summary>
		public FlightPerformanceCruiseProfile CruiseProfile
		{
			get { return cruiseProfile; }
			internal set { cruiseProfile = value; }
		}
		
		/// <summary>
		/// Edits are reported through the owning profile, so a performance with no profile set
		/// changes silently.
		/// </summary>
		private void NotifyPropertyChanged()
		{
			if (cruiseProfile != null)
				cruiseProfile.NotifyPropertyChanged();
		}
		
		/// <summary>
		/// Gets or sets the flight level this performance applies for.
		/// </summary>
		public VerticalPosition Level
		{
			get { return level; }
			set
			{
				if (value.Type == VerticalPositionType.Invalid)
					throw new ArgumentException();
				
				// Notifies only on a real change, so assigning the same level raises nothing.
				if (value != level)
				{
					level = value;
					NotifyPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Gets or sets the airspeed of the aircraft at the flight level this performance applies for.
		/// </summary>
		public double Airspeed
		{
			get { return airspeed; }
			set
			{
				value = Math.Max(value, 10);
				value = Math.Min(value, 2000);
				
				if (value != airspeed)
				{
					airspeed = value;
					NotifyPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Gets or sets the fuel burn.
		/// </summary>
		public double FuelBurn
		{
			get { return fuelBurn; }
			set
			{
				// Negative fuel flow is raised to zero; there is no upper bound.
				value = Math.Max(value, 0);
				if (value != fuelBurn)
				{
					fuelBurn = value;
					NotifyPropertyChanged();
				}
			}
		}
	}
	/// <summary>
	/// Models the cruise performance of an aircraft.
	/// </summary>
	public class FlightPerformanceCruiseProfile : FlightPerformanceProfile
	{
		private AirspeedType airspeedType;
		private PowerSettingPerformance defaultPerformance;
		
		/// <summary>
		/// Creates a new FlightPerformanceCruiseProfile.
		/// </summary>
		/// <param name="text">A descriptive text.</param>
		/// <param name="airspeed">The airspeed, specified in knots.</param>
		/// <param name="airspeedType">Specifies whether the airspeed given is TAS or IAS.</param>
		/// <param name="fuelBurn">The fuel flow.</param>
		public FlightPerformanceCruiseProfile(string text, double airspeed, AirspeedType airspeedType, double fuelBurn)
			: base(text)
		{
			this.airspeedType = airspeedType;
			// The default performance is built with VerticalPosition.Invalid, which passes the
			// constructor only because its type is not Undefined; its CruiseProfile is left unset,
			// so edits through the obsolete Airspeed and FuelBurn members raise no notification.
			this.defaultPerformance = new PowerSettingPerformance(VerticalPosition.Invalid, airspeed, fuelBurn);
		}
		/// <summary>
		/// The type of performance profile.
		/// </summary>
		public override FlightPerformanceProfileType Type
		{
			get { return FlightPerformanceProfileType.Cruise; }
		}
		/// <summary>
		/// Gets or sets a value specifying the type of airspeed of the cruise profile.
		/// </summary>
		public AirspeedType AirspeedType
		{
			get { return airspeedType; }
			set
			{
				if (value != airspeedType)
				{
					airspeedType = value;
					NotifyPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Gets or sets the airspeed of the aircraft.
		/// </summary>
		[Obsolete]
		public double Airspeed
		{
			get { return defaultPerformance.Airspeed; }
			set { defaultPerformance.Airspeed = value; }
		}
		/// <summary>
		/// Gets or sets the fuel burn (fuel flow).
		/// </summary>
		[Obsolete]
		public double FuelBurn
		{
			get { return defaultPerformance.FuelBurn; }
			set { defaultPerformance.FuelBurn = value; }
		}
		/// <summary>
		/// Returns the indicated airspeed (IAS).
		/// </summary>
		/// <param name="altitude">The geopotential altitude.</param>
		public override double GetIndicatedAirspeed(double altitude)
		{
			PowerSettingPerformance performance1, performance2;
			float interpolation;
			FindPerformanceForAltitude(altitude, out performance1, out performance2, out interpolation);

			// Linear blend between the two bracketing performances: with 100 and 120 knots and
			// interpolation 0.25 this gives 105. With the default pair both ends are equal, so the
			// result is that one airspeed.
			double otherIAS = performance1.Airspeed + (performance2.Airspeed - performance1.Airspeed) * interpolation;
			// The stored speed is returned as is when it is already calibrated; otherwise it is
			// treated as true airspeed and converted for the altitude.
			if (AirspeedType == AirspeedType.Calibrated)
				return otherIAS;
			else
				return Altimetry.TrueAirspeedToCalibratedAirspeed(otherIAS, altitude);
		}
		/// <summary>
		/// Returns the true airspeed (TAS).
		/// </summary>
		/// <param name="altitude">The geopotential altitude.</param>
		public override double GetTrueAirspeed(double altitude)
		{
			PowerSettingPerformance performance1, performance2;
			float interpolation;
			FindPerformanceForAltitude(altitude, out performance1, out performance2, out interpolation);

			double otherIAS = performance1.Airspeed + (performance2.Airspeed - performance1.Airspeed) * interpolation;
			// Mirror of the IAS case: conversion happens only when the stored speed is calibrated.
			if (AirspeedType == AirspeedType.True)
				return otherIAS;
			else
				return Altimetry.CalibratedAirspeedToTrueAirspeed(otherIAS, altitude);
		}
		/// <summary>
		/// Always yields the default performance for both ends with zero interpolation, so speeds
		/// do not vary with altitude beyond the IAS/TAS conversion.
		/// </summary>
		private void FindPerformanceForAltitude(double altitude, out PowerSettingPerformance performance1, out PowerSettingPerformance performance2, out float interpolation)
		{
			interpolation = 0;
			performance1 = defaultPerformance;
			performance2 = defaultPerformance;
		}
		/// <summary>
		/// Returns the cruise fuel burn at the specified altitude.
		/// </summary>
		/// <param name="altitude">The geopotential altitude.</param>
		public double GetCruiseFuel(double altitude)
		{
			return defaultPerformance.FuelBurn;
		}
		/// <summary>
		/// A friendly string containing the airspeed type (IAS/TAS).
		/// </summary>
		public string FriendlyAirspeedType
		{
			// Any type other than Calibrated is shown as TAS.
			get { return AirspeedType == AirspeedType.Calibrated ? "IAS" : "TAS"; }
		}
		/// <summary>
		/// Overrides <see cref="ToString"/>.
		/// </summary>
		public override string ToString()
		{
			return Text + ", " + FormattingOptions.Default.FormatSpeed(Airspeed) + " " + FriendlyAirspeedType;
		}
	}
}
