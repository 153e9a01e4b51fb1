/*
 * A named spot height whose elevation in feet and whose type are packed into one 32-bit value,
 * built either from those parts or taken already packed. Spot heights sit on map layer 60 and are
 * culled at scales above 750,000.
 */
using System;

using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	[Serializable]
	public class SpotElevation : SpotEntity
	{
		/// <summary>
		/// Bits 16-31 hold the elevation in feet, bits 8-15 the type, and bits 0-7 stay zero when
		/// built by PackData.
		/// </summary>
		private uint cleverData;
		string name;

		public SpotElevation(EarthPosition position, string name, ushort elevationFeet, SpotElevationType type)
			: base(position)
		{
			this.name = name;
			PackData(elevationFeet, type);
		}

		public SpotElevation(EarthPosition position, string name, uint cleverData)
			: base(position)
		{
			this.name = name;
			this.cleverData = cleverData;
		}

		public override string Name
		{
			get { return name; }
		}

		private void PackData(ushort elevationFeet, SpotElevationType type)
		{
			// For example, 1200 ft and type 3 pack to 0x04B00300.
			cleverData = ((uint)elevationFeet << 16) | ((uint)(byte)type << 8);
		}

		public ushort ElevationFeet
		{
			get { return (ushort)(cleverData >> 16); }
		}

		public SpotElevationType Type
		{
			get { return (SpotElevationType)(byte)(cleverData >> 8); }
		}

		public uint CleverData
		{
			get { return cleverData; }
		}

		public override int MapLayer
		{
			get { return 60; }
		}

		public override string GetNameForDisplay()
		{
			// Only a null name gives the "Elevation" label; an empty name still takes this branch.
			if (Name != null)
				return Name + ", " + FormattingOptions.Default.FormatVerticalDistance(ElevationFeet);
			else
				return "Elevation " + FormattingOptions.Default.FormatVerticalDistance(ElevationFeet);
		}
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (scale > 750000)
				return true;

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}
}
