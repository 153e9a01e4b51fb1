/*
 * Holds one raw airway segment for the loaders: a start position, a settable finish position,
 * minimum and maximum altitudes, and four byte-sized attributes packed into one int. PackData
 * builds that int, and the LeftWidthByte, Flags, Type and Direction getters unpack it, so both
 * sides must keep the same byte order. CleverData exposes the packed value, which the third
 * constructor accepts back. TrueTrack is worked out from start to finish on every read, so
 * FinishPosition has to be set before it is used.
 */
using System;

using Garvelix.Mapping;
using Garvelix.Aviation;

namespace Garvelix.Aviation.Loaders
{
	public class AirwayRawSegment
	{
		/// <summary>
		/// Byte 0 holds the left width, byte 1 the flags, byte 2 the type and byte 3 the direction.
		/// </summary>
		private int cleverData;
		private EarthPosition startPosition;
		private VerticalPosition minimumAltitude;
		private VerticalPosition maximumAltitude;
		private EarthPosition finishPosition;

		/// <summary>
		/// Both altitudes start invalid and the packed attributes start as width 0, None, Unknown
		/// and Unspecified.
		/// </summary>
		public AirwayRawSegment(EarthPosition position)
		{
			if(!EarthPosition.IsValid(position))
				throw new InvalidOperationException();

			startPosition = position;
			minimumAltitude = VerticalPosition.Invalid;
			maximumAltitude = VerticalPosition.Invalid;

			cleverData = PackData(0, AirwaySectionFlags.None, AirwayType.Unknown, AirwayDirection.Unspecified);
		}

		public AirwayRawSegment(string name, EarthPosition startPosition, VerticalPosition minimumAltitude, VerticalPosition maximumAltitude, byte leftWidthByte, 
			AirwaySectionFlags flags, AirwayType type, AirwayDirection direction)
		{
			this.startPosition = startPosition;
			this.minimumAltitude = minimumAltitude;
			this.maximumAltitude = maximumAltitude;

			cleverData = PackData(leftWidthByte, flags, type, direction);
		}

		public AirwayRawSegment(EarthPosition startPosition, VerticalPosition minimumAltitude, VerticalPosition maximumAltitude, int cleverData)
		{
			if(!EarthPosition.IsValid(startPosition))
				throw new InvalidOperationException();

			this.startPosition = startPosition;
			this.minimumAltitude = minimumAltitude;
			this.maximumAltitude = maximumAltitude;

			this.cleverData = cleverData;
		}

		#region Properties

		public static int PackData(byte leftWidthByte, AirwaySectionFlags flags,
			AirwayType type, AirwayDirection direction)
		{
			// For example, width 10 and ReverseLevels, with type and direction casting to 2 and 3,
			// give 10 + 256 + 131072 + 50331648 = 50462986. A direction byte of 128 or more makes
			// the int negative, but the getters' byte casts still read it back correctly.
			return leftWidthByte | ((byte)flags << 8) | ((byte)type << 16) | ((byte)direction << 24);
		}

		internal int CleverData
		{
			get
			{
				return cleverData;
			}
		}

		public EarthPosition FinishPosition
		{
			get
			{
				return finishPosition;
			}
			set
			{
				finishPosition = value;
			}
		}

		public EarthPosition StartPosition
		{
			get
			{
				return startPosition;
			}
			internal set
			{
				startPosition = value;
			}
		}

		public VerticalPosition MinimumAltitude
		{
			get
			{
				return minimumAltitude;
			}
		}

		public VerticalPosition MaximumAltitude
		{
			get
			{
				return maximumAltitude;
			}
		}

		public byte LeftWidthByte
		{
			get
			{
				return (byte)cleverData;
			}
		}

		public AirwaySectionFlags Flags
		{
			get
			{
				return (AirwaySectionFlags)(byte)(cleverData >> 8);
			}
		}

		public double TrueTrack
		{
			get
			{
				// Computed on each read and not cached, so changing either position changes the
				// result.
				return GreatCircle.CalculateHeading(StartPosition, FinishPosition);
			}
		}

		public AirwayType Type
		{
			get
			{
				return (AirwayType)(byte)(cleverData >> 16);
			}
		}

		public AirwayDirection Direction
		{
			get
			{
				return (AirwayDirection)(byte)(cleverData >> 24);
			}
		}

		#endregion
	}
}
