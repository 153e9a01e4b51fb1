using System;
using System.Linq;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Climb performance varies linearly between sea level and the aircraft's service ceiling. The
	/// constructor requires every rate to be positive, but the setters allow fuel burn down to
	/// zero.
	/// </summary>
	public class FlightPerformanceClimbProfile : FlightPerformanceProfile
	{
		private double indicatedAirspeed;
		private double fpmSeaLevel;
		private double fpmServiceCeiling;
		private double fuelBurnSeaLevel;
		private double fuelBurnServiceCeiling;

		/// <summary>Initializes a new instance of the FlightPerformanceClimbProfile class.</summary>
		public FlightPerformanceClimbProfile(string text, double indicatedAirspeed, double fpmSeaLevel, 
		                                     double fpmServiceCeiling, double fuelBurnSeaLevel, double fuelBurnServiceCeiling)
			:base(text)
		{
			if(indicatedAirspeed <= 0)
				throw new ArgumentException("indicatedAirspeed");
			if(fpmSeaLevel <= 0)
				throw new ArgumentException("fpmSeaLevel");			
			if(fpmServiceCeiling <= 0)
				throw new ArgumentException("fpmServiceCeiling");		
			if(fuelBurnSeaLevel <= 0)
				throw new ArgumentException("fuelBurnSeaLevel");			
			if(fuelBurnServiceCeiling <= 0)
				throw new ArgumentException("fuelBurnServiceCeiling");		
			this.indicatedAirspeed = indicatedAirspeed;
			this.fpmSeaLevel = fpmSeaLevel;
			this.fpmServiceCeiling = fpmServiceCeiling;
			this.fuelBurnSeaLevel = fuelBurnSeaLevel;
			this.fuelBurnServiceCeiling = fuelBurnServiceCeiling;
		}

		/// <summary>See base class.</summary>
		public override FlightPerformanceProfileType Type
		{
			get { return FlightPerformanceProfileType.Climb; }
		}
		
		/// <summary>Gets or sets the indicated airspeed during the climb.</summary>
		public double IndicatedAirspeed
		{
			get { return indicatedAirspeed; }
			set 
			{ 
				// The airspeed is clamped to 10..2000 rather than rejected, so out-of-range input
				// is silently corrected. For example, 5 becomes 10.
				value = Math.Max(value, 10);
				value = Math.Min(value, 2000);
				// Change notification fires only when the clamped value differs from the stored
				// one.
				if(value != indicatedAirspeed) 
				{ 
					indicatedAirspeed = value; 
					NotifyPropertyChanged();
				}						
			}
		}

		/// <summary>See base class.</summary>
		public override double GetIndicatedAirspeed(double altitude)
		{
			return IndicatedAirspeed;
		}

		/// <summary>Gets or sets the climb rate in feet per minute at sea level.</summary>
		public double FpmSeaLevel
		{
			get { return fpmSeaLevel; }
			set 
			{ 
				value = Math.Max(value, 100);
				if(value != fpmSeaLevel) 
				{ 
					fpmSeaLevel = value; 
					NotifyPropertyChanged();
				}					
			}
		}

		/// <summary>Gets or sets the climb rate in feet per minute at the aircraft's service ceiling.</summary>
		public double FpmServiceCeiling
		{
			get { return fpmServiceCeiling; }
			set 
			{ 
				value = Math.Max(value, 10);
				if(value != fpmServiceCeiling) 
				{ 
					fpmServiceCeiling = value; 
					NotifyPropertyChanged();
				}				
			}
		}

		/// <summary>Gets or sets the amount of fuel used (in pounds) per minute for the flight at sea level.</summary>
		public double FuelBurnSeaLevel
		{
			get { return fuelBurnSeaLevel; }
			set 
			{ 
				value = Math.Max(value, 0);
				if(value != fuelBurnSeaLevel) 
				{ 
					fuelBurnSeaLevel = value; 
					NotifyPropertyChanged();
				}				
			}
		}

		/// <summary>Gets or sets the amount of fuel used (in pounds) per minute for the flight at the aircraft's service ceiling.</summary>
		public double FuelBurnServiceCeiling
		{
			get { return fuelBurnServiceCeiling; }
			set 
			{ 
				value = Math.Max(value, 0);
				if(value != fuelBurnServiceCeiling) 
				{ 
					fuelBurnServiceCeiling = value; 
					NotifyPropertyChanged();
				}				
			}
		}

		/// <summary>See base class.</summary>
		public override double GetTrueAirspeed(double altitude)
		{
			return Altimetry.CalibratedAirspeedToTrueAirspeed(IndicatedAirspeed, altitude);
		}
		
		/// <summary>Gets the amount of fuel used while climbing to the specified altitude.</summary>
		public double GetClimbFuel(double altitude)
		{
			// Without an aircraft there is no ceiling to interpolate against, so the sea-level
			// figure is used at every altitude.
			if(Aircraft == null)
				return FuelBurnSeaLevel;
			
			var ceiling = Aircraft.ServiceCeiling;
			// Altitudes above the ceiling are capped, so the result never goes beyond the ceiling
			// figure. Altitudes below zero are not capped and extrapolate the line.
			if(altitude > ceiling)
				altitude = ceiling;
			// This is linear interpolation. With a burn of 10 at sea level, 6 at a 20000 ft
			// ceiling and a target altitude of 5000, the result is 10 + (-4 * 0.25) = 9.
			return FuelBurnSeaLevel + ((FuelBurnServiceCeiling - FuelBurnSeaLevel) * (altitude / ceiling));
		}

		/// <summary>Gets the speed in feet per minute while climbing to the specified altitude.</summary>
		public double GetClimbFpm(double altitude)
		{
			if(Aircraft == null)
				return FpmSeaLevel;
			
			var ceiling = Aircraft.ServiceCeiling;
			if(altitude > ceiling)
				altitude = ceiling;
			// Same interpolation as for fuel. For example, 700 fpm at sea level and 100 fpm at a
			// 10000 ft ceiling give 400 fpm at 5000 ft.
			return FpmSeaLevel + ((FpmServiceCeiling - FpmSeaLevel) * (altitude / ceiling));
		}
	}
}
