/*
 * Stores one runway: its length, identifiers and per-end threshold positions, elevations and
 * displacements, with surface, accuracy, width and disused state packed into one flags word. Each
 * end is reached through a RunwayEnd made fresh on every BaseEnd or FarEnd read, and it reads and
 * writes back into this runway. Bearings and outer end positions are worked out from the two
 * thresholds only when both are valid; otherwise they give NaN or EarthPosition.Unknown.
 */
using System;
using Garvelix.Mapping;
using System.Diagnostics;

namespace Garvelix.Aviation
{
	public class Runway
	{
		private uint flags; // bit 0: disused; bits 1-5: surface; bits 6-7: accuracy; bits 8-21: width in tenths of a metre
		private string notes;
		private float length;
		private string baseIdentifier, farIdentifier;
		private EarthPosition baseThresholdPosition;
		private EarthPosition farThresholdPosition;
		private float baseThresholdElevation = float.NaN;
		private float farThresholdElevation = float.NaN;
		private ushort baseThresholdDisplacement;
		private ushort farThresholdDisplacement;

		/// <summary>
		/// Only a NaN length is refused. Chaining to the parameterless constructor first sets both
		/// thresholds to EarthPosition.Unknown.
		/// </summary>
		public Runway(float length, float width, RunwaySurfaceType surfaceType) : this()
		{
			if (float.IsNaN(length))
				throw new ArgumentException("length");

			this.length = length;
			Width = width;
			SurfaceType = surfaceType;
		}

		public Runway()
		{
			baseThresholdPosition = EarthPosition.Unknown;
			farThresholdPosition = EarthPosition.Unknown;
		}

		/// <summary>
		/// The aerodrome whose runways include this one (set when the aerodrome takes its runways);
		/// null until then.
		/// </summary>
		public Aerodrome Airfield { get; internal set; }

		public bool IsPrecise
		{
			get { return EarthPosition.IsValid(BaseThresholdPosition) && EarthPosition.IsValid(FarThresholdPosition); }
		}

		/// <summary>
		/// Uses the bearing between the two thresholds when both are known. Otherwise it uses the
		/// loader's alignment for the base identifier at the airfield position, and NaN when that
		/// also fails.
		/// </summary>
		public float EstimateBaseTrueBearing(EarthPosition airfieldPosition)
		{
			if (IsPrecise)
				return BaseTrueBearing;

			var bearing = Loaders.AerodromeLoader.ConvertRunwayIdentifierToAlignment(BaseIdentifier, airfieldPosition);
			if (!double.IsNaN(bearing))
				return (float)bearing;

			return float.NaN;
		}

		public EarthPosition BaseThresholdPosition
		{
			get { return baseThresholdPosition; }
			set
			{
				// Only while a debugger is attached, a latitude within 0.001 degrees of zero
				// throws; without a debugger any value is stored.
				if (Debugger.IsAttached && Math.Abs(value.LatitudeInDegrees) < 0.001)
					throw new ArgumentException();

				baseThresholdPosition = value;
			}
		}

		public EarthPosition FarThresholdPosition
		{
			get { return farThresholdPosition; }
			set
			{
				if (Debugger.IsAttached && Math.Abs(value.LatitudeInDegrees) < 0.001)
					throw new ArgumentException();

				farThresholdPosition = value;
			}
		}

		public float BaseTrueBearing
		{
			get
			{
				if (IsPrecise)
					return (float)GreatCircle.CalculateHeading(BaseThresholdPosition, FarThresholdPosition);
				return float.NaN;
			}
		}

		public float FarTrueBearing
		{
			get
			{
				if (IsPrecise)
					return (float)GreatCircle.CalculateHeading(FarThresholdPosition, BaseThresholdPosition);
				return float.NaN;
			}
		}

		/// <summary>
		/// The base end lies behind the base threshold by its displacement, on the bearing to the
		/// far threshold minus 180. Tenths of a metre are turned into nautical miles, so 1500 means
		/// 150 m, about 0.081 nm.
		/// </summary>
		public EarthPosition BaseEndPosition
		{
			get
			{
				if (!EarthPosition.IsValid(BaseThresholdPosition) || !EarthPosition.IsValid(FarThresholdPosition))
					return EarthPosition.Unknown;

				if (BaseThresholdDisplacement == 0)
					return BaseThresholdPosition;

				var bearing = GreatCircle.CalculateHeading(BaseThresholdPosition, FarThresholdPosition);
				return GreatCircle.CalculatePosition(BaseThresholdPosition, bearing - 180, BaseThresholdDisplacementMetres / 1852.0);
			}
		}

		/// <summary>
		/// Mirrors BaseEndPosition, stepping back from the far threshold away from the base
		/// threshold.
		/// </summary>
		public EarthPosition FarEndPosition
		{
			get
			{
				if (!EarthPosition.IsValid(BaseThresholdPosition) || !EarthPosition.IsValid(FarThresholdPosition))
					return EarthPosition.Unknown;

				if (FarThresholdDisplacement == 0)
					return FarThresholdPosition;

				var bearing = GreatCircle.CalculateHeading(FarThresholdPosition, BaseThresholdPosition);
				return GreatCircle.CalculatePosition(FarThresholdPosition, bearing - 180, FarThresholdDisplacementMetres / 1852.0);
			}
		}

		public string BaseIdentifier
		{
			get { return baseIdentifier; }
			set { baseIdentifier = value; }
		}

		public string FarIdentifier
		{
			get { return farIdentifier; }
			set { farIdentifier = value; }
		}

		public float BaseThresholdElevation
		{
			get { return baseThresholdElevation; }
			set { baseThresholdElevation = value; }
		}

		public float FarThresholdElevation
		{
			get { return farThresholdElevation; }
			set { farThresholdElevation = value; }
		}

		public ushort BaseThresholdDisplacement
		{
			get { return baseThresholdDisplacement; }
			set { baseThresholdDisplacement = value; }
		}

		/// <summary>
		/// Displacements are stored as whole tenths of a metre in a ushort, so 45.56 m is stored as
		/// 456 and reads back as 45.6 m.
		/// </summary>
		public float BaseThresholdDisplacementMetres
		{
			get { return BaseThresholdDisplacement / 10.0f; }
			set { BaseThresholdDisplacement = (ushort)Math.Round(value * 10); }
		}

		public ushort FarThresholdDisplacement
		{
			get { return farThresholdDisplacement; }
			set { farThresholdDisplacement = value; }
		}

		public float FarThresholdDisplacementMetres
		{
			get { return FarThresholdDisplacement / 10.0f; }
			set { FarThresholdDisplacement = (ushort)Math.Round(value * 10); }
		}

		public RunwayEnd BaseEnd
		{
			get { return new RunwayEnd(this, false); }
		}

		public RunwayEnd FarEnd
		{
			get { return new RunwayEnd(this, true); }
		}

		/// <summary>
		/// Ranks grass as 1, concrete, asphalt and metal as 2, and any other surface as 0.
		/// </summary>
		public int SortOrder
		{
			get
			{
				switch (SurfaceType)
				{
					case RunwaySurfaceType.Grass:
						return 1;
					case RunwaySurfaceType.Concrete:
					case RunwaySurfaceType.Asphalt:
					case RunwaySurfaceType.Metal:
						return 2;
					default:
						return 0;
				}
			}
		}

		public RunwaySurfaceType SurfaceType
		{
			get { return (RunwaySurfaceType)((byte)((flags & 0x3E) >> 1)); }
			set { flags &= ~0x3EU; flags |= ((uint)value << 1); }
		}

		public RunwayAccuracy Accuracy
		{
			get { return (RunwayAccuracy)((byte)((flags & 0xC0) >> 6)); }
			set { flags &= ~0xC0U; flags |= ((uint)value << 6); }
		}

		/// <summary>
		/// Aerodrome sorts its runways longest first by this value and divides it by 1852 to get
		/// nautical miles.
		/// </summary>
		public float Length
		{
			get { return length; }
			set { length = value; }
		}

		public bool HasWidth
		{
			get { return !float.IsNaN(Width); }
		}

		public float Width
		{
			get
			{
				// A zero width field means no width is known, and it reads as NaN.
				if ((flags & 0x3FFF00) == 0)
					return float.NaN;

				var ui = (flags & 0x3FFF00) >> 8;
				var fl = (float)ui / 10.0f;
				return fl;
			}
			set
			{
				// A NaN, zero or negative width clears the field. Widths up to 1600 are stored in
				// tenths; for example, 23 is stored as 230 shifted left 8 bits, which fits the
				// 14-bit field.
				if (float.IsNaN(value) || value <= 0)
				{
					flags &= ~0x3FFF00U;
					return;
				}

				if (value < 0 || value > 1600)
					throw new ArgumentOutOfRangeException();

				int i = (int)Math.Round(value * 10);
				i <<= 8;
				flags &= ~0x3FFF00U;
				flags |= (uint)i;
			}
		}

		public string Notes
		{
			get { return notes; }
			set { notes = value; }
		}

		/// <summary>
		/// Joins both end names, as in "09/27", or gives the base name alone when the far name is
		/// empty.
		/// </summary>
		public string Identifier
		{
			get
			{
				if (FarIdentifier.Length > 0)
					return BaseIdentifier + "/" + FarIdentifier;
				return BaseIdentifier;
			}
		}

		[Obsolete("Use Disused instead")]
		public bool Active
		{
			get { return !Disused; }
			set { Disused = !value; }
		}

		/// <summary>
		/// Bit 0 of flags; Active reads and writes its inverse.
		/// </summary>
		public bool Disused
		{
			get { return (flags & 1) == 1; }
			set { flags &= ~1U; flags |= (uint)(value ? 1 : 0); }
		}
	}
}
