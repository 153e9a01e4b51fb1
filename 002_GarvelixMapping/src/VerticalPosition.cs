/*
 * Packs a vertical level into one 32-bit word, with the kind in the low byte and a signed value in
 * the upper 24 bits, so equality and hashing both work on that single word. Factory methods and
 * Parse build values, and ToShort and FromShort squeeze them into 16 bits, keeping the top two
 * codes for Invalid and Unlimited. GetAltitude turns a level into feet using a QNH that all
 * instances share. ToPlainString and ToString test the named constants before the general formats.
 */
namespace Garvelix.Mapping
{
	using System;
	using System.Globalization;

	/// <summary>
	/// Represents a point relative to some vertical level known to humans (and aircraft).
	/// </summary>
	public struct VerticalPosition
	{
		/// <summary>
		/// One value shared by all instances; it starts at standard pressure and changes only
		/// through Qnh.
		/// </summary>
		static float qnh = 1013.25f;

		/// <summary>
		/// Returns a new VerticalPosition instance with the specified series of parameters.
		/// </summary>
		/// <param name="type">The type of this vertical position.</param>
		/// <param name="value">The value of this vertical position.</param>
		public VerticalPosition(VerticalPositionType type, int value)
		{
			// data must be assigned before the Value and Type setters, which read it, can run on
			// this struct.
			data = 0;
			Type = type;
			Value = value;
		}

		/// <summary>
		/// Returns an altitude of the specified number of feet, as <see cref="Altitude"/> does.
		/// </summary>
		public VerticalPosition(int altitudeFeet)
			: this(VerticalPositionType.Altitude, altitudeFeet)
		{
		}

		/// <summary>
		/// Bits 0 to 7 hold the type, bits 8 to 31 the value.
		/// </summary>
		uint data;

		/// <summary>
		/// Gets or sets the value of this vertical position.
		/// </summary>
		public int Value
		{
			get
			{
				// Cast to int first so the shift is arithmetic and negatives keep their sign; the
				// range is -8388608 to 8388607.
				return (int)data >> 8;
			}
			set
			{
				// The shift drops the value's top 8 bits while the type byte is kept.
				data = (uint)(value << 8) | (data & 0x000000FF);
			}
		}

		/// <summary>
		/// Gets or sets the type of this vertical position.
		/// </summary>
		public VerticalPositionType Type
		{
			get
			{
				return (VerticalPositionType)(byte)(data & 0x000000FF);
			}
			set
			{
				// Only the low 8 bits of the type are stored.
				data = (data & 0xFFFFFF00) | (byte)value;
			}
		}

		#region Factory methods
		public static VerticalPosition FlightLevel(int flightLevel)
		{
			return new VerticalPosition(VerticalPositionType.FlightLevel, flightLevel);
		}

		public static VerticalPosition Altitude(int altitudeFeet)
		{
			return new VerticalPosition(VerticalPositionType.Altitude, altitudeFeet);
		}

		public static VerticalPosition Height(int heightFeet)
		{
			return new VerticalPosition(VerticalPositionType.Height, heightFeet);
		}
		#endregion

		public ushort ToShort()
		{
			// Invalid and Unlimited are tested first because they take the top two codes, and
			// Unlimited's value would not fit the altitude encoding.
			if (this == VerticalPosition.Invalid)
				return ushort.MaxValue;
			if (this == VerticalPosition.Unlimited)
				return ushort.MaxValue - 1;

			if (Type == VerticalPositionType.FlightLevel)
			{
				// Flight levels 0 to 999 take codes 64000 to 64999; anything else throws.
				if (Value > 999 || Value < 0)
					throw new InvalidOperationException();
				return (ushort)(64000 + Value);
			}

			// Heights and altitudes go in 5 ft steps offset by 1000 ft, with altitudes 32000
			// higher: 5000 ft gives 6000 / 5 = 1200, plus 32000 = 33200. Integer division drops
			// remainders, so 5003 ft gives 33200 as well.
			ushort v = (ushort)((this.Value + 1000) / 5);
			if (this.Type == VerticalPositionType.Altitude)
				v += 32000;

			return v;
		}

		public static VerticalPosition FromShort(ushort s)
		{
			if (s == ushort.MaxValue)
				return VerticalPosition.Invalid;
			if (s == ushort.MaxValue - 1)
				return VerticalPosition.Unlimited;

			// Reverses ToShort by range: 33200 minus 32000 is 1200, and 1200 * 5 - 1000 is 5000
			// ft.
			if (s >= 64000)
				return FlightLevel(s - 64000);

			VerticalPositionType Type = VerticalPositionType.Height;
			if (s >= 32000)
			{
				Type = VerticalPositionType.Altitude;
				s -= 32000;
			}

			int Value = (s * 5) - 1000;

			return new VerticalPosition(Type, Value);
		}

		#region Baseline
		public override int GetHashCode()
		{
			// The whole packed word, matching what == compares.
			return data.GetHashCode();
		}

		/// <summary>
		/// Gets or sets QNH in millibars.
		/// </summary>
		public static float Qnh
		{
			get { return qnh; }
			set
			{
				// NaN fails every comparison, so it needs its own check.
				if (value < 900 || value > 1100 || float.IsNaN(value))
					throw new ArgumentOutOfRangeException("value");
				qnh = value;
			}
		}

		public int GetAltitude(int height)
		{
			// if QNH = std, no diff
			switch (Type)
			{
				case VerticalPositionType.FlightLevel:
					// for each milibar, an increase or decrese of 28 feet is applied.
					float milibarDiff;
					try
					{
						// 28 ft per millibar away from 1013.25: FL50 with a QNH of 1023.25 gives
						// 5000 + 280 = 5280 ft.
						milibarDiff = (qnh - 1013.25f) * 28;
					}
					catch (OverflowException e)
					{
						throw new OverflowException("OverflowException while calculating the pressure difference for QNH " + Qnh.ToString(), e);
					}
					try
					{
						return (int)Math.Round((double)(Value * 100 + milibarDiff));
					}
					catch (OverflowException e)
					{
						throw new OverflowException("OverflowException while getting altitude for value " + Value.ToString() + " with height " + height.ToString(), e);
					}
				case VerticalPositionType.Altitude:
					return Value;
				case VerticalPositionType.Height:
					// A height is above the surface, so the caller's surface height in feet is
					// added.
					return Value + height;
			}
			// Reached only for types outside the three cases.
			return Value;
		}
		#endregion

		#region Stringification
		public string ToPlainString()
		{
			if (this == Invalid)
				return string.Empty;

			// Named constants come before the type branches, so Altitude 0 prints MSL and Height 0
			// prints SFC instead of numbers.
			if (this == SeaLevel)
				return "MSL";

			if (this == Surface)
				return "SFC";

			if (this == Unlimited)
				return "UNL";

			if (Type == VerticalPositionType.Altitude)
				return Value.ToString(CultureInfo.InvariantCulture);

			if (Type == VerticalPositionType.FlightLevel)
			{
				if (Value == 0)
					return "SFC";
				// At least two digits: FL5 prints FL05.
				return "FL" + Value.ToString("00");
			}

			return Value.ToString(CultureInfo.InvariantCulture) + " AGL";
		}
		#endregion

		#region Baseline
		public override string ToString()
		{
			// Same as comparing with Invalid, whose word holds only the type byte.
			if (data == (byte)VerticalPositionType.Invalid)
				return "Invalid";
			if (this == Unlimited)
				return "Unlimited";

			switch (Type)
			{
				case VerticalPositionType.FlightLevel:
					if (Value == 0)
						return "Sea Level";
					return "FL" + Value.ToString();
				// Types not listed format as altitudes.
				default:
				case VerticalPositionType.Altitude:
					if (Value == 0)
						return "Sea Level";
					return Value.ToString(CultureInfo.InvariantCulture) + " ft";
				case VerticalPositionType.Height:
					if (Value == 0)
						return "Surface";
					return Value.ToString(CultureInfo.InvariantCulture) + " ft agl";
			}
		}

		/// <summary>
		/// Can parse a string in one of the formats:
		/// - FLL
		/// - 5000 asfc
		/// - 3120.45 ft agl
		/// - 120 M MSL
		/// Unrecognized number formats and units returnes VerticalPosition.Invalid.
		/// </summary>
		/// <param name="data">The data to parse</param>
		/// <returns>The parsed data, or <see cref="VerticalPosition.Invalid"/>.</returns>
		public static VerticalPosition Parse(string data)
		{
			if (string.IsNullOrEmpty(data))
				return VerticalPosition.Invalid;

			// The keywords must match exactly, including case.
			if (data == "MSL")
				return VerticalPosition.SeaLevel;

			if (data == "SFC" || data == "GND")
				return VerticalPosition.Surface;

			if (data == "UNL")
				return VerticalPosition.Unlimited;

			if (data.StartsWith("FL"))
			{
				int flightLevel;
				// The rest after FL must be an integer: FL085 gives 85.
				if (int.TryParse(data.Substring(2), out flightLevel))
					return new VerticalPosition(VerticalPositionType.FlightLevel, flightLevel);
				else
					return VerticalPosition.Invalid;
			}

			/* numeric cases */ {
				VerticalPositionType type = VerticalPositionType.Altitude;

				// ASFC is tested before SFC and AMSL before MSL because each longer suffix ends
				// with the shorter one; a stripped suffix is trimmed away from the number.
				if (data.EndsWith("ASFC", StringComparison.InvariantCultureIgnoreCase))
				{
					type = VerticalPositionType.Height;
					data = data.Substring(0, data.Length - 4).Trim();
				}
				else if (data.EndsWith("AGL", StringComparison.InvariantCultureIgnoreCase) ||
					data.EndsWith("SFC", StringComparison.InvariantCultureIgnoreCase) ||
					data.EndsWith("GND", StringComparison.InvariantCultureIgnoreCase))
				{
					type = VerticalPositionType.Height;
					data = data.Substring(0, data.Length - 3).Trim();
				}
				else if (data.EndsWith("AMSL", StringComparison.InvariantCultureIgnoreCase))
				{
					data = data.Substring(0, data.Length - 4).Trim();
				}
				else if (data.EndsWith("MSL", StringComparison.InvariantCultureIgnoreCase))
				{
					data = data.Substring(0, data.Length - 3).Trim();
				}

				int index = data.IndexOf(' ');

				if (index == -1)
				{
					// Starts at 1 so a leading minus sign stays with the number; the first
					// non-digit marks where a unit written without a space begins.
					for (int i = 1 /* min index of space */; i < data.Length; i++)
					{
						if (!char.IsDigit(data, i))
						{
							index = i;
                            break;
						}
					}
				}

				if (index == -1)
				{
					int altitude;
					// No unit: a plain integer such as 5000 is taken as feet.
					if (int.TryParse(data, out altitude))
						return new VerticalPosition(type, altitude);
					else
						return VerticalPosition.Invalid;
				}

				int altitude2;
				if (!int.TryParse(data.Substring(0, index), out altitude2))
					return VerticalPosition.Invalid;

				// 1500FT AGL becomes a height of 1500 ft, the unit being compared in upper case.
				string unit = data.Substring(index).Trim().ToUpperInvariant();
				if (unit == "FT")
					return new VerticalPosition(type, altitude2);
				else if (unit == "M")
				{
					// Metres to feet, rounded: 120 M gives 393.7, so 394 ft.
					altitude2 = (int)Math.Round(altitude2 * 3.2808399);
					return new VerticalPosition(type, altitude2);
				}
				else
					return VerticalPosition.Invalid;
			}
		}

		public static readonly VerticalPosition SeaLevel = new VerticalPosition(VerticalPositionType.Altitude, 0);
		/// <summary>
		/// The largest value the 24-bit field can hold.
		/// </summary>
		public static readonly VerticalPosition Unlimited = new VerticalPosition(VerticalPositionType.Altitude, 8388607);
		public static readonly VerticalPosition Surface = new VerticalPosition(VerticalPositionType.Height, 0);

		/// <summary>
		/// Built with data set directly, so its value bits are zero and only the type byte marks
		/// it.
		/// </summary>
		public static readonly VerticalPosition Invalid = new VerticalPosition() { data = (uint)VerticalPositionType.Invalid };

		public override bool Equals(object obj)
		{
			if (obj is VerticalPosition)
				return (VerticalPosition)obj == this;
			return base.Equals(obj);
		}

		public static bool operator ==(VerticalPosition left, VerticalPosition right)
		{
			// Compares the packed words, so both type and value must match.
			return left.data == right.data;
		}

		public static bool operator !=(VerticalPosition left, VerticalPosition right)
		{
			return !(left == right);
		}
		#endregion
	}
}
