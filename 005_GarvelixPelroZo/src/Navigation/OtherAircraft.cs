/*
 * Holds the value types and per-aircraft state used for traffic tracking: an identifier that pairs
 * an address type with a 24-bit code, which can be printed and parsed as six hex digits; a threat
 * verdict; a record of an aircraft's recent sightings; and a set of fixed thresholds.
 * OtherAircraft is built from its first sighting and accepts later sightings only for the same
 * identifier. It carries whatever threat verdict is assigned to it, starting from NoThreat.
 * Identifiers compare and hash by type and value together, so they work as dictionary keys.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	internal struct AircraftThreatAnalysis
	{
		public AircraftThreatType Type;
        public Velocity ClosingVelocity;
		public double Severity;
        public EarthPosition[] DebugData;

        public AircraftThreatAnalysis(AircraftThreatType type, Velocity closingVelocity, double severity)
        {
            Type = type;
			ClosingVelocity = closingVelocity;
			Severity = severity;
            DebugData = null;
        }

        public static AircraftThreatAnalysis NoThreat = new AircraftThreatAnalysis(AircraftThreatType.NoThreat, Velocity.Invalid, 0.0f);
	}

    internal struct OtherAircraftIdentifier
    {
		/// <summary>
		/// Placeholder identifier of ADS-B type with value 0, so a real ADS-B code of 0 compares
		/// equal to it.
		/// </summary>
		public static readonly OtherAircraftIdentifier GenericBearingless = new OtherAircraftIdentifier(OtherAircraftIdentifierType.AdsBIcao, 0x0);

		public OtherAircraftIdentifier(OtherAircraftIdentifierType type, uint value)
        {
            this.type = type;
            this.value = value;
        }

		/// <summary>
		/// Writes the low 24 bits as six uppercase hex digits, high byte first, and drops any bits
		/// above 24; for example 0x12ABCDEF gives ABCDEF.
		/// </summary>
		public static string FormatHexcode(uint hexcode)
		{
			uint c0 = (hexcode >> 0) & 0xFF;
			uint c1 = (hexcode >> 8) & 0xFF;
			uint c2 = (hexcode >> 16) & 0xFF;

			return c2.ToString("X2") + c1.ToString("X2") + c0.ToString("X2");
		}

		/// <summary>
		/// Inverse of FormatHexcode: the first two-digit pair is the most significant byte, so
		/// ABCDEF gives 0xAB*65536 + 0xCD*256 + 0xEF = 0xABCDEF. A length other than 6 or a pair
		/// that is not hex returns 0, so 0 stands both for a failure and for a real code of 000000.
		/// </summary>
		public static uint ParseHexcode(string hexcode)
		{
			if (hexcode.Length != 6)
				return 0;

			try
			{
				byte address0 = Convert.ToByte("0x" + hexcode.Substring(0, 2), 16);
				byte address1 = Convert.ToByte("0x" + hexcode.Substring(2, 2), 16);
				byte address2 = Convert.ToByte("0x" + hexcode.Substring(4, 2), 16);

				uint numericHexAddress = ((uint)address0) * 256 * 256 + ((uint)address1) * 256 + address2;

				return numericHexAddress;
			}
			catch
			{
				return 0;
			}
		}

		public OtherAircraftIdentifierType Type
        {
            get
            {
                return type;
            }
        }

        public uint Value
        {
            get
            {
                return value;
            }
        }

		public override int GetHashCode()
		{
			// XOR of both hashes, so identifiers that are equal under == always hash equal.
			return type.GetHashCode() ^ value.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is OtherAircraftIdentifier)
				return (OtherAircraftIdentifier)obj == this;
			return base.Equals(obj);
		}

		public static bool operator ==(OtherAircraftIdentifier left, OtherAircraftIdentifier right)
		{
			if (left.Type == right.Type && left.Value == right.Value)
				return true;

			return false;
		}

		public static bool operator !=(OtherAircraftIdentifier left, OtherAircraftIdentifier right)
		{
			return !(left == right);
		}

		public override string ToString()
		{
			return Type.ToString() + ", " + Value.ToString();
		}

        private OtherAircraftIdentifierType type;
        private uint value;
    }

	internal class OtherAircraft
	{
		/// <summary>
		/// Sightings are kept in a ten-slot ring buffer; the first sighting fills slot 0 and fixes
		/// the identifier for the record's lifetime.
		/// </summary>
		public OtherAircraft(OtherAircraftSighting firstSighting)
        {
			uniqueIdentifier = firstSighting.UniqueIdentifier;
			sightings = new OtherAircraftSighting[10];
			sightings[0] = firstSighting;
			lastSightingIndex = 0;
        }

		/// <summary>
		/// Throws on null or on a sighting for another identifier, so one record never mixes
		/// aircraft.
		/// </summary>
		public void ReportSighting(OtherAircraftSighting sighting)
		{
			if (sighting == null)
				throw new ArgumentNullException();

			if (sighting.UniqueIdentifier != uniqueIdentifier)
				throw new InvalidOperationException();

			// Advances the write slot and wraps from 9 back to 0, so the eleventh sighting
			// overwrites the first; LastSighting reads only the newest slot.
			++lastSightingIndex;
			if (lastSightingIndex == sightings.Length)
				lastSightingIndex = 0;
			sightings[lastSightingIndex] = sighting;
		}

		public OtherAircraftSighting LastSighting
		{
			get
			{
				return sightings[lastSightingIndex];
			}
		}

		public OtherAircraftIdentifier UniqueIdentifier
		{
			get
			{
				return uniqueIdentifier;
			}
		}

		public AircraftThreatAnalysis ThreatAnalysis
		{
			get
			{
				return threatAnalysis;
			}
			internal set
			{
				this.threatAnalysis = value;
			}
		}

		private OtherAircraftIdentifier uniqueIdentifier;

		private OtherAircraftSighting[] sightings;

		private int lastSightingIndex;

		private AircraftThreatAnalysis threatAnalysis = AircraftThreatAnalysis.NoThreat;
	}

	/// <summary>
	/// Single shared set of fixed thresholds read by the traffic service; the vertical values are
	/// compared against altitudes in feet.
	/// </summary>
	internal class OtherAircraftThreatOptions
    {
		public static OtherAircraftThreatOptions Instance = new OtherAircraftThreatOptions();

		private OtherAircraftThreatOptions()
        {

        }

		public float AlertVerticalProximity
        {
			get
            {
				return 600;
            }
        }

		public float InterestVerticalProximity
        {
			get
            {
				return 1500;
            }
        }

		public float InterestLateralProximityNm
        {
			get
            {
				return 3;
            }
        }

		public double OutOfRangeExpiry
        {
			get
            {
				return 4;
            }
        }
    }
}
