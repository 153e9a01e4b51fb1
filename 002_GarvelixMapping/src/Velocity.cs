namespace Garvelix.Mapping
{
	using System;
	using System.Globalization;

	/// <summary>
	/// Direction is in degrees and Speed has no fixed unit. Both NaN means Invalid.
	/// </summary>
	public struct Velocity
	{
		private const double ToRad = Math.PI / 180d;
		private const double ToDeg = 180d / Math.PI;

		public static readonly Velocity Empty = new Velocity();
		public static readonly Velocity Invalid = new Velocity(double.NaN, double.NaN);

		public double Direction;
		public double Speed;

		public Velocity(double direction, double speed)
		{
			Direction = direction;
			Speed = speed;
		}

		#region Algorithms
		/// <summary>
		/// This subtracts v2 from v1, and the final Atan2 uses negated components, so the result
		/// direction points opposite to the difference vector. This follows the wind convention of
		/// "from" directions.
		/// </summary>
		public static Velocity Add(Velocity v1, Velocity v2)
		{
			// Split into X and Y axis;
			double x1 = v1.Speed * Math.Cos(v1.Direction * ToRad);
			double y1 = v1.Speed * Math.Sin(v1.Direction * ToRad);

			double x2 = v2.Speed * Math.Cos(v2.Direction * ToRad);
			double y2 = v2.Speed * Math.Sin(v2.Direction * ToRad);

			// add
			double x3 = x1 - x2;
			double y3 = y1 - y2;

			// get static values back in the result
			double dir = Math.Atan2(-y3, -x3) * ToDeg;
			double speed = Math.Sqrt(Math.Pow(x3, 2) + Math.Pow(y3, 2));

			return new Velocity(dir, speed);
		}

		/// <summary>
		/// Finds the TAS, using wind data.
		/// </summary>
		/// <param name="wind">The wind data, used to adjust for wind.</param>
		/// <param name="track">The track being flown.</param>
		/// <param name="groundspeed">The groundspeed achieved when flying on track.</param>
		public static double FindAirspeed(Velocity wind, double track, double groundspeed)
		{
			double WS = wind.Speed;
			double WD = wind.Direction * ToRad;
			double TK = track * ToRad;

			// Law of cosines, treating the wind direction as "from". A 100 kt groundspeed with a
			// 20 kt tailwind gives 80 kt airspeed.
			double TAS = Math.Sqrt(Math.Pow(groundspeed, 2) + Math.Pow(WS, 2) + 2 * groundspeed * WS * Math.Cos(TK - WD));
			return TAS;
		}

		/// <summary>
		/// Finds the GS and TK, using wind data.
		/// </summary>
		/// <param name="wind">The wind data, used to adjust for wind.</param>
		/// <param name="heading">The heading of the aircraft.</param>
		/// <param name="tas">The true air speed of the aircraft.</param>
		public static Velocity FindTrackAndGroundspeed(Velocity wind, double heading, double tas)
		{
			double WS = wind.Speed;
			double WD = wind.Direction * ToRad;
			double HE = heading * ToRad;

			double groundspeed = Math.Sqrt(Math.Pow(WS, 2) + Math.Pow(tas, 2) - 2 * WS * tas * Math.Cos(HE - WD));
			double xWind = Math.Atan2(WS * Math.Sin(HE - WD), tas - WS * Math.Cos(HE - WD));

			// This remainder keeps the sign, so a negative track in radians stays negative.
			double track = ((HE + xWind) % (2 * Math.PI));

			track *= ToDeg;
			return new Velocity(track, groundspeed);
		}

		/// <summary>
		/// Finds the HDG and GS, using wind data.
		/// </summary>
		/// <param name="wind">The wind data, used to adjust for wind.</param>
		/// <param name="track">The track the aircraft is following.</param>
		/// <param name="tas">The true air speed of the aircraft.</param>
		public static Velocity FindHeadingAndGroundspeed(Velocity wind, double track, double tas)
		{
			double WS = wind.Speed;
			double WD = wind.Direction * ToRad;
			double TR = track * ToRad;

			// The crosswind ratio must be below 1 in magnitude. At 1 or more the aircraft cannot
			// hold the track, and Invalid is returned.
			double xWind = (WS) / tas * Math.Sin(WD - TR);
			if (Math.Abs(xWind) >= 1)
				return Invalid;

			double heading = TR + Math.Asin(xWind);
			// A floored modulo is used so the heading always lands in [0, 2π).
			heading = mod(heading, 2 * Math.PI);
			double groundspeed = tas * Math.Sqrt(1 - Math.Pow(xWind, 2)) - WS * Math.Cos(WD - TR);

			heading *= ToDeg;
			return new Velocity(heading, groundspeed);
		}

		/// <summary>
		/// Unlike %, the result takes the sign of x, e.g. mod(-1, 360) = 359.
		/// </summary>
		private static double mod(double y, double x)
		{
			return y - Math.Floor(y / x) * x;
		}

		/// <summary>
		/// Applied a wind info to this velocity.
		/// </summary>
		public Velocity AdjustForWind(Velocity wind)
		{
			double jx = wind.Direction - this.Direction;
			if (jx > 180)
				jx -= 360;

			jx *= ToRad;

			// Produces NaN when wind.Speed·sin exceeds Speed. A zero Speed divides by zero.
			double wca = Math.Asin(wind.Speed * Math.Sin(jx) / Speed);
			wca *= ToDeg;

			double resultDirection = (Direction + wca) % 360;
			if (resultDirection < 0)
				resultDirection += 360;

			double resultSpeed = Speed - (Math.Cos(jx) * wind.Speed);

			return new Velocity(resultDirection, resultSpeed);
		}
		#endregion

		#region Parsing
		/// <summary>
		/// Creates a new Velocity from a velocity group.
		/// </summary>
		/// <param name="velocityGroup">Velocity group such as "160/25".</param>
		public static Velocity Parse(string velocityGroup)
		{
			if (velocityGroup == null)
				throw new ArgumentNullException("velocityGroup");

			// Splits at the first slash. Both parts use invariant culture and throw
			// FormatException on bad numbers.
			int slash = velocityGroup.IndexOf("/");
			if (slash == -1)
				throw new ArgumentException("No forward slash was found in the velocity group.", "velocityGroup");

			double direction = double.Parse(velocityGroup.Substring(0, slash), CultureInfo.InvariantCulture);
			double speed = double.Parse(velocityGroup.Substring(slash + 1), CultureInfo.InvariantCulture);

			return new Velocity(direction, speed);

		}
		#endregion

		#region Baseline
		public override int GetHashCode()
		{
			// Uses XOR, so swapped direction and speed values hash the same.
			return Direction.GetHashCode() ^ Speed.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is Velocity)
				return (Velocity)obj == this;
			return base.Equals(obj);
		}

		public static bool operator ==(Velocity left, Velocity right)
		{
			// NaN never equals itself, so Invalid is matched explicitly here.
			if (double.IsNaN(left.Direction) && double.IsNaN(left.Speed))
				return double.IsNaN(right.Direction) && double.IsNaN(right.Speed);

			return left.Direction == right.Direction && left.Speed == right.Speed;
		}

		public static bool operator !=(Velocity left, Velocity right)
		{
			return !(left == right);
		}
		#endregion

		public override string ToString()
		{
			return string.Format("{0:000}/{1:00}", BearingUtilities.Normalize(Direction), Speed);
		}
	}
}
