/*
 * Packs one recorded fix into a compact struct: elapsed milliseconds, position, altitude in feet,
 * and speed and track held in small integers that use sentinel values for "unknown".
 */
namespace Garvelix.PelroZo.Analysis
{
	using System;

	using Garvelix.Mapping;

	internal struct NewFlightLogSnapshot
	{
		public uint ElapsedTime;
		public EarthPosition Position;
		public float Altitude; // feet
		public ushort SpeedInternal;
		public byte TrackInternal;

		public float TrackDegrees
		{
			get
			{
				// Track is kept in 2-degree steps, and 255 means unknown. Setting -10 wraps to
				// 350, is stored as 175 and reads back as 350; setting 45 is stored as 22 and
				// reads back as 44.
				if (this.TrackInternal == 255)
				{
					return float.NaN;
				}
				else
				{
					return this.TrackInternal * 2;
				}
			}
			set
			{
				if (float.IsNaN(value))
				{
					this.TrackInternal = 255;
				}
				else
				{
					int roundedValue = (int)Math.Round(value % 360);
					if (roundedValue < 0)
					{
						roundedValue += 360;
					}
					this.TrackInternal = (byte)(roundedValue / 2);
				}
			}
		}
		public float SpeedKnots
		{
			get
			{
				// 65535 means unknown. Setting truncates, so 120.9 knots reads back as 120.
				if (this.SpeedInternal == 65535)
				{
					return float.NaN;
				}
				else
				{
					return this.SpeedInternal;
				}
			}
			set
			{
				this.SpeedInternal = float.IsNaN(value) ? (ushort)65535 : (ushort)(int)value;
			}
		}

		public override string ToString()
		{
			return "Position " + this.Position.ToString() + ", Altitude " + this.Altitude.ToString("n0") +
				", Speed " + this.SpeedKnots.ToString("n0") + " at " + TimeSpan.FromMilliseconds(this.ElapsedTime).ToString();
		}
	}
}
