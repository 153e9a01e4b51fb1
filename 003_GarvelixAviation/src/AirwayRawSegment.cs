/*
 * Holds one raw airway segment: a start position, a finish position that only its setter assigns,
 * a minimum and maximum altitude, and one int that packs both widths, the type and the direction.
 * PackData builds that int and the LeftWidth, RightWidth, Type and Direction getters unpack it, so
 * both sides must keep the same layout: bits 0-7 left width, 8-15 right width, 16-23 type and
 * 24-31 direction.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class AirwayRawSegment
	{
		/// <summary>
		/// Can be read back through CleverData and passed unchanged to the four-argument
		/// constructor.
		/// </summary>
		private int cleverData;
		private EarthPosition startPosition;
		private VerticalPosition minimumAltitude;
		private VerticalPosition maximumAltitude;
		private EarthPosition finishPosition;

		/// <summary>
		/// Builds a segment known only by its start. The altitudes are Invalid, both widths are NaN
		/// (stored as 255), the type is Unknown and the direction is Unidirectional. Throws
		/// InvalidOperationException when the position fails EarthPosition.IsValid.
		/// </summary>
		public AirwayRawSegment(EarthPosition position)
		{
			if (!EarthPosition.IsValid(position))
				throw new InvalidOperationException();

			this.startPosition = position;
			this.minimumAltitude = VerticalPosition.Invalid;
			this.maximumAltitude = VerticalPosition.Invalid;
			this.cleverData = PackData(float.NaN, float.NaN, AirwayType.Unknown, AirwayDirection.Unidirectional);
		}

		public AirwayRawSegment(string name, EarthPosition startPosition, VerticalPosition minimumAltitude, VerticalPosition maximumAltitude,
			float leftWidth, float rightWidth, AirwayType type, AirwayDirection direction)
		{
			this.startPosition = startPosition;
			this.minimumAltitude = minimumAltitude;
			this.maximumAltitude = maximumAltitude;
			this.cleverData = PackData(leftWidth, rightWidth, type, direction);
		}

		public AirwayRawSegment(EarthPosition startPosition, VerticalPosition minimumAltitude, VerticalPosition maximumAltitude, int cleverData)
		{
			if (!EarthPosition.IsValid(startPosition))
				throw new InvalidOperationException();

			this.startPosition = startPosition;
			this.minimumAltitude = minimumAltitude;
			this.maximumAltitude = maximumAltitude;
			this.cleverData = cleverData;
		}

		public static int PackData(float leftWidth, float rightWidth, AirwayType type, AirwayDirection direction)
		{
			// Each width is stored in tenths in one byte and truncated, so 4.56 becomes 45 and
			// reads back as 4.5. The value 255 marks a NaN width, so 25.5 reads back as NaN.
			byte left = float.IsNaN(leftWidth) ? (byte)255 : (byte)(leftWidth * 10);
			byte right = float.IsNaN(rightWidth) ? (byte)255 : (byte)(rightWidth * 10);

			return left | (right << 8) | ((byte)type << 16) | ((byte)direction << 24);
		}

		#region Properties

		internal int CleverData
		{
			get { return this.cleverData; }
		}

		public EarthPosition FinishPosition
		{
			get { return finishPosition; }
			set { finishPosition = value; }
		}

		public EarthPosition StartPosition
		{
			get { return startPosition; }
			internal set { startPosition = value; }
		}

		public VerticalPosition MinimumAltitude
		{
			get { return minimumAltitude; }
		}

		public VerticalPosition MaximumAltitude
		{
			get { return maximumAltitude; }
		}

		public float LeftWidth
		{
			get
			{
				byte version = (byte)this.cleverData;

				// A byte of 255 gives NaN; any other byte b gives b / 10, so 45 gives 4.5.
				return version == 255 ? float.NaN : version / 10.0f;
			}
		}

		public float RightWidth
		{
			get
			{
				byte version = (byte)(this.cleverData >> 8);

				return version == 255 ? float.NaN : version / 10.0f;
			}
		}

		public double TrueTrack
		{
			// No constructor sets FinishPosition, so assign it through its setter before reading
			// this.
			get { return GreatCircle.CalculateHeading(this.StartPosition, this.FinishPosition); }
		}

		public AirwayType Type
		{
			get { return (AirwayType)(byte)(cleverData >> 16); }
		}

		public AirwayDirection Direction
		{
			get { return (AirwayDirection)(byte)(cleverData >> 24); }
		}

		#endregion
	}
}
