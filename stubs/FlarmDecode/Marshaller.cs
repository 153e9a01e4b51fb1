// A plain stand-in for FlarmDecode, the licensed decoder of encrypted FLARM radio messages, which can't be
// had: it decodes nothing (unmarshall always answers null, which the callers treat as a message they could
// not decode), and its decoding expiry is already past, so the callers' expiry warning stays in force.
using System;

namespace FlarmDecode
{
	public static class Marshaller
	{
		/// <summary>
		/// The date from which this decoder no longer decodes; this stand-in never could.
		/// </summary>
		public static readonly DateTime FlarmDecodingExpiry = DateTime.MinValue;

		/// <summary>
		/// Would decode one message received at the given GPS time (seconds since 1970) near the
		/// given own position. Always null: nothing is decoded.
		/// </summary>
		public static AircraftInformation unmarshall(byte[] message, uint time, Wgs84Point ownPosition)
		{
			return null;
		}
	}

	/// <summary>
	/// A position in degrees times 1e7 and an altitude in metres.
	/// </summary>
	public class Wgs84Point
	{
		public Wgs84Point(int latitude, int longitude, int altitude)
		{
			Latitude = latitude;
			Longitude = longitude;
			Altitude = altitude;
		}

		public int Latitude { get; }

		public int Longitude { get; }

		public int Altitude { get; }
	}

	public enum AircraftType
	{
		AT_GLIDER = 1,
		AT_HELICOPTER = 3,
		AT_JET = 9,
		AT_BALLOON = 11
	}

	public class RadioIdentifier
	{
		public enum RadioIdentifierType
		{
			ID_TYPE_RANDOM = 0,
			ID_TYPE_ICAO = 1,
			ID_TYPE_FLARM = 2,
			ID_TYPE_FLARM_RANDOM = 3
		}

		public RadioIdentifierType Type { get; }

		public uint Identifier { get; }
	}

	/// <summary>
	/// Speed and climb rate in cm/s, track in degrees.
	/// </summary>
	public class AircraftInformation
	{
		public RadioIdentifier RadioIdentifier { get; }

		public AircraftType Type { get; }

		public Wgs84Point PositionIn2Seconds { get; }

		public int Speed { get; }

		public int ClimbRate { get; }

		public int Track { get; }
	}
}
