using System;
using Garvelix.Mapping;
using Garvelix.Aviation.Weather.Forecasts;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Event argument which also holds the reason for the Atmospheric Model Changing
	/// </summary>
	class ForecastDataEventArgs : EventArgs
	{
		private ForecastDataChangedReason reason;
		private byte[] data;

		/// <summary>
		/// Constructor for the Forecast Data
		/// </summary>
		public ForecastDataEventArgs(byte[] data, ForecastDataChangedReason reason)
		{
			this.data = data;
			this.reason = reason;
		}

		public byte[] Data
		{
			get { return data; }
		}

		public ForecastDataChangedReason Reason
		{
			get { return reason; }
		}
	}

	/// <summary>
	/// Stores wind information for a particular atmospheric model
	/// Also stores the validity period of the model
	/// </summary>
	class AtmosphericModel
	{
		private DateTime validTime;
		private TimeSpan validDuration;

		/// <summary>
		/// Set up the atmospheric model
		/// </summary>
		/// <param name="validTime">The date and time for which this atmospheric model is valid for</param>
		/// <param name="validDuration">TimeSpan for which the model is valid</param>
		public AtmosphericModel(DateTime validTime, TimeSpan validDuration)
		{
			this.validTime = validTime;
			this.validDuration = validDuration;
		}

		#region Wind Grid Readers

		/// <summary>Wind grid with wind speeds at flight level 100</summary>
		public WindGridReader WindFL100 { get; set; }

		/// <summary>Wind grid with wind speeds at flight level 120</summary>
		public WindGridReader WindFL120 { get; set; }

		/// <summary>Wind grid with wind speeds at flight level 140</summary>
		public WindGridReader WindFL140 { get; set; }

		/// <summary>Wind grid with wind speeds at flight level 160</summary>
		public WindGridReader WindFL160 { get; set; }

		/// <summary>Wind grid with wind speeds at flight level 180</summary>
		public WindGridReader WindFL180 { get; set; }

		/// <summary>Wind grid with wind speeds at flight level 200</summary>
		public WindGridReader WindFL200 { get; set; }

		/// <summary>Wind grid with wind speeds at flight level 220</summary>
		public WindGridReader WindFL220 { get; set; }

		/// <summary>Wind grid with wind speeds at flight level 240</summary>
		public WindGridReader WindFL240 { get; set; }

		/// <summary>Wind grid with wind speeds at 1000 feet</summary>
		public WindGridReader WindAltitude1000 { get; set; }

		/// <summary>Wind grid with wind speeds at 2000 feet</summary>
		public WindGridReader WindAltitude2000 { get; set; }

		/// <summary>Wind grid with wind speeds at 3000 feet</summary>
		public WindGridReader WindAltitude3000 { get; set; }

		/// <summary>Wind grid with wind speeds at 6000 feet</summary>
		public WindGridReader WindAltitude6000 { get; set; }

		/// <summary>Wind grid with wind speeds at 9000 feet</summary>
		public WindGridReader WindAltitude9000 { get; set; }

		/// <summary>Wind grid with wind speeds at 12000 feet</summary>
		public WindGridReader WindAltitude12000 { get; set; }

		/// <summary>Wind grid with wind speeds at 15000 feet</summary>
		public WindGridReader WindAltitude15000 { get; set; }

		/// <summary>Wind grid with wind speeds at the surface</summary>
		public WindGridReader WindSurface { get; set; }

		#endregion Wind Grid Readers

		#region Wind Accessor

		/// <summary>
		/// Gets a wind at a particular position for a particular level
		/// </summary>
		/// <param name="position">Position on earth</param>
		/// <param name="level">Altitude, flight level or surface</param>
		/// <param name="interpolateSpatially">true if you want atmospheric model to interpolate, false otherwise</param>
		/// <param name="outOfBounds">true if out of bounds, false otherwise</param>
		/// <returns>When in bounds, the returned velocity will contain the wind</returns>
		public Velocity GetWind(EarthPosition position, VerticalPosition level, bool interpolateSpatially, out bool outOfBounds)
		{
			// outOfBounds starts as true so that every Invalid return, including a missing grid,
			// also reports out of bounds.
			outOfBounds = true;
			if (level.Type == VerticalPositionType.Altitude)
			{
				int altitude = level.GetAltitude(0);
				// Altitudes at or below 1000 ft, including the surface region and negative values,
				// use the 1000 ft grid without extrapolating.
				if (altitude <= 1000)
				{
					WindGridReader grid = WindAltitude1000;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (altitude > 1000 && altitude < 2000)
				{
					// Between two supported altitudes the wind is blended by height. For example,
					// 1500 ft gives equal weight to the 1000 and 2000 ft grids.
					return InterpolateWindsBetweenLevels(position, 1000, 2000, altitude, WindAltitude1000, WindAltitude2000, interpolateSpatially, out outOfBounds);
				}
				else if (altitude == 2000)
				{
					WindGridReader grid = WindAltitude2000;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (altitude > 2000 && altitude < 3000)
				{
					return InterpolateWindsBetweenLevels(position, 2000, 3000, altitude, WindAltitude2000, WindAltitude3000, interpolateSpatially, out outOfBounds);
				}
				else if (altitude == 3000)
				{
					WindGridReader grid = WindAltitude3000;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (altitude > 3000 && altitude < 6000)
				{
					return InterpolateWindsBetweenLevels(position, 3000, 6000, altitude, WindAltitude3000, WindAltitude6000, interpolateSpatially, out outOfBounds);
				}
				else if (altitude == 6000)
				{
					WindGridReader grid = WindAltitude6000;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (altitude > 6000 && altitude < 9000)
				{
					return InterpolateWindsBetweenLevels(position, 6000, 9000, altitude, WindAltitude6000, WindAltitude9000, interpolateSpatially, out outOfBounds);
				}
				else if (altitude == 9000)
				{
					WindGridReader grid = WindAltitude9000;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (altitude > 9000 && altitude < 12000)
				{
					return InterpolateWindsBetweenLevels(position, 9000, 12000, altitude, WindAltitude9000, WindAltitude12000, interpolateSpatially, out outOfBounds);
				}
				else if (altitude == 12000)
				{
					var grid = WindAltitude12000;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (altitude > 12000 && altitude < 15000)
				{
					return InterpolateWindsBetweenLevels(position, 12000, 15000, altitude, WindAltitude12000, WindAltitude15000, interpolateSpatially, out outOfBounds);
				}
				else if (altitude >= 15000 && altitude <= 18000)
				{
					var grid = WindAltitude15000;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else
				{
					return Velocity.Invalid;
				}
			}
			else if (level.Type == VerticalPositionType.FlightLevel)
			{
				// Flight levels from 80 to 100 use the FL100 grid. Levels below 80 return Invalid,
				// because those are expected as altitudes.
				if (level.Value >= 80 && level.Value <= 100)
				{
					var grid = WindFL100;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (level.Value > 100 && level.Value < 120)
				{
					return InterpolateWindsBetweenLevels(position, 100, 120, level.Value, WindFL100, WindFL120, interpolateSpatially, out outOfBounds);
				}
				else if (level.Value == 120)
				{
					var grid = WindFL120;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (level.Value > 120 && level.Value < 140)
				{
					return InterpolateWindsBetweenLevels(position, 120, 140, level.Value, WindFL120, WindFL140, interpolateSpatially, out outOfBounds);
				}
				else if (level.Value == 140)
				{
					var grid = WindFL140;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (level.Value > 140 && level.Value < 160)
				{
					return InterpolateWindsBetweenLevels(position, 140, 160, level.Value, WindFL140, WindFL160, interpolateSpatially, out outOfBounds);
				}
				else if (level.Value == 160)
				{
					var grid = WindFL160;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (level.Value > 160 && level.Value < 180)
				{
					return InterpolateWindsBetweenLevels(position, 160, 180, level.Value, WindFL160, WindFL180, interpolateSpatially, out outOfBounds);
				}
				else if (level.Value == 180)
				{
					var grid = WindFL180;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (level.Value > 180 && level.Value < 200)
				{
					return InterpolateWindsBetweenLevels(position, 180, 200, level.Value, WindFL180, WindFL200, interpolateSpatially, out outOfBounds);
				}
				else if (level.Value == 200)
				{
					var grid = WindFL200;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (level.Value > 200 && level.Value < 220)
				{
					return InterpolateWindsBetweenLevels(position, 200, 220, level.Value, WindFL200, WindFL220, interpolateSpatially, out outOfBounds);
				}
				else if (level.Value == 220)
				{
					var grid = WindFL220;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else if (level.Value > 220 && level.Value < 240)
				{
					return InterpolateWindsBetweenLevels(position, 220, 240, level.Value, WindFL220, WindFL240, interpolateSpatially, out outOfBounds);
				}
				else if (level.Value >= 240 && level.Value <= 260)
				{
					var grid = WindFL240;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else
				{
					return Velocity.Invalid;
				}
			}
			else if (level.Type == VerticalPositionType.Surface)
			{
				// Only the exact Surface value has a grid; any other surface-type value returns
				// Invalid.
				if (level == VerticalPosition.Surface)
				{
					var grid = WindSurface;
					if (grid == null)
					{
						return Velocity.Invalid;
					}
					else
					{
						return grid.GetWind(position, interpolateSpatially, out outOfBounds);
					}
				}
				else
				{
					return Velocity.Invalid;
				}
			}
			else
			{
				throw new System.NotSupportedException();
			}
		}

		/// <summary>
		/// Interpolates winds between two levels
		/// </summary>
		private Velocity InterpolateWindsBetweenLevels(EarthPosition position, int lowerAltitude, int upperAltitude, int altitude, WindGridReader lowerGrid, WindGridReader upperGrid, bool interpolateSpatially, out bool outOfBounds)
		{
			if (lowerGrid != null && upperGrid != null)
			{
				// This is the fraction of the way from the lower to the upper level. For example,
				// 4500 ft between 3000 and 6000 gives (4500-3000)/(6000-3000) = 0.5.
				double altitudeSlider = ((double)altitude - lowerAltitude) / ((double)upperAltitude - lowerAltitude);
				bool outOfLowerBounds;
				Velocity velLower = lowerGrid.GetWind(position, interpolateSpatially, out outOfLowerBounds);
				bool outOfUpperBounds;
				Velocity velUpper = upperGrid.GetWind(position, interpolateSpatially, out outOfUpperBounds);

				// The result is out of bounds if either grid is out of bounds, so an edge-of-grid
				// value from one level is never reported as fully in range.
				outOfBounds = outOfLowerBounds | outOfUpperBounds;

				return WindGridReader.InterpolateWinds(velLower, velUpper, altitudeSlider);
			}
			else if (lowerGrid != null && altitude <= (lowerAltitude + upperAltitude) / 2)
			{
				return lowerGrid.GetWind(position, interpolateSpatially, out outOfBounds);
			}
			else if (upperGrid != null && altitude >= (lowerAltitude + upperAltitude) / 2)
			{
				return upperGrid.GetWind(position, interpolateSpatially, out outOfBounds);
			}

			outOfBounds = true;
			return Velocity.Invalid;
		}

		#endregion Wind Accessor

		/// <summary>
		/// Gets Valid time for the atmospheric model
		/// </summary>
		public DateTime ValidTime
		{
			get { return validTime; }
		}

		/// <summary>
		/// Gets duration of the wind data
		/// </summary>
		public TimeSpan ValidDuration
		{
			get { return validDuration; }
		}
	}
}
