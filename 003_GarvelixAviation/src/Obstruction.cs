using System;
using System.Collections.Generic;
using System.ComponentModel;

using Garvelix.Mapping;
using System.Reflection;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Type, group flag, lit state and height are packed into one uint to keep many obstructions
	/// small in memory.
	/// </summary>
	public class Obstruction : SpotEntity
	{
		public const int SCALETHRESHOLD = 750000;
		private uint data1;
		private int altitude;
		private string name;
		Obstruction connectedTo;
		Obstruction connectedFrom;

		public Obstruction(string name, EarthPosition position, ObstructionType type, int count, ObstructionLit lit, int altitudeFeet, ushort heightFeet)
			: base(position)
		{
			this.name = name;
			Type = type;
			Count = count;
			Lit = lit;
			altitude = altitudeFeet;
			Height = heightFeet;
		}

		/// <summary>
		/// Height of the obstruction in feet, or 65535 for not specified.
		/// </summary>
		public ushort Height
		{
			// Bits 8 to 23 hold the height; 65535 there means unknown, see HasHeight.
			get { return (ushort)((data1 >> 8) & 0xffff); }
			private set { data1 = (data1 & 0xff0000ff) | ((uint)value << 8); }
		}

		public ObstructionType Type
		{
			get { return (ObstructionType)(data1 & 0x1f); }
			// Bits 0 to 4 hold the type, so type values above 31 would spill into the group and
			// lit bits.
			private set { data1 = (data1 & 0xffffffe0) | (byte)value; }
		}

		public bool Group
		{
			get { return (data1 & 0x20) == 0x20; }
			private set { data1 = (data1 & 0xffffffdf) | (value ? (uint)0x20 : 0); }
		}

		public int Count
		{
			// Only single or group is stored, so any count above one reads back as 2.
			get { return Group ? 2 : 1; }
			set { Group = value > 1; }
		}
		public ObstructionLit Lit
		{
			// Bits 6 and 7 hold the lit state, allowing four values.
			get { return (ObstructionLit)((byte)(data1 >> 6) & 0x03); }
			private set { data1 = (data1 & 0xffffff3f) | ((uint)(byte)value << 6); }
		}

		public override string Name
		{
			get { return name; }
		}

		public override int MapLayer
		{
			get { return 80; }
		}

		public override string GetNameForDisplay()
		{
			if (Name.Length != 0)
				return FriendlyType + " \"" + Name + "\"";
			else
				return FriendlyType;
		}
		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);
			information.Add(new KeyValuePair<string, string>("Altitude", FormattingOptions.Default.FormatVerticalDistance(Altitude)));
			information.Add(new KeyValuePair<string, string>("Height", HasHeight ? FormattingOptions.Default.FormatVerticalDistance(Height) : "Unknown"));

			if (Group)
				information.Add(new KeyValuePair<string, string>("Group", "Yes"));
		}

		public string FriendlyType
		{
			get
			{
				if (Type == ObstructionType.Unknown)
					return "Obstruction";
				else
					return GetFriendlyEnum(typeof(ObstructionType), Type);
			}
		}
		public static string GetFriendlyEnum(Type enumType, Object value)
		{
			// Looks up the enum field by its name so a DescriptionAttribute on it can supply the
			// display text; unnamed values fall back to ToString.
			FieldInfo fi = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);

			if (fi == null)
				return value.ToString();

			foreach (Attribute attribute in fi.GetCustomAttributes(true))
			{
				DescriptionAttribute descriptionAttribute = attribute as DescriptionAttribute;
				if (descriptionAttribute != null)
					return descriptionAttribute.Description;
			}

			return value.ToString();
		}
		/// <summary>
		/// Shorter obstructions disappear sooner as the map zooms out, e.g. a 250 ft mast is hidden
		/// above 1:250,000; every obstruction is hidden above 1:750,000.
		/// </summary>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (HasHeight)
			{
				if (Height < 200 && scale > 100000)
					return true;

				if (Height < 300 && scale > 250000)
					return true;

				if (Height < 500 && scale > 500000)
					return true;
			}

			if (scale > 750000)
				return true;

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public Obstruction ConnectedTo
		{
			get { return connectedTo; }
			set
			{
				connectedTo = value;
				if (value != null)
					value.connectedFrom = this;
			}
		}

		/// <summary>The link to the obstruction this one is connected to, or null.</summary>
		public ObstructionLink NextLink
		{
			get { return connectedTo != null ? new ObstructionLink(this, connectedTo) : null; }
		}

		/// <summary>The link from the obstruction connected to this one, or null.</summary>
		public ObstructionLink PreviousLink
		{
			get { return connectedFrom != null ? new ObstructionLink(connectedFrom, this) : null; }
		}

		/// <summary>
		/// The greatest height above ground of the links at this obstruction, in feet. The
		/// obstruction data carries no such height, so it is 0 (not known).
		/// </summary>
		public int MaxHeightAboveGround
		{
			get { return 0; }
		}
		public int Altitude
		{
			get { return altitude; }
		}
		public bool HasHeight
		{
			get { return Height != 65535; }
		}

		/// <summary>
		/// The altitude and height in feet, under the names the application uses.
		/// </summary>
		public int AltitudeFeet
		{
			get { return Altitude; }
		}
		public ushort HeightFeet
		{
			get { return Height; }
		}

		/// <summary>
		/// True when the obstruction is connected to another one (a cable or line between them).
		/// </summary>
		public bool IsConnected
		{
			get { return connectedTo != null; }
		}

		/// <summary>
		/// The height that decides at which scales the obstruction is shown (see ShouldCull): its
		/// height in feet, or 0 when that is not known.
		/// </summary>
		public int GetHeightForClipping()
		{
			return HasHeight ? Height : 0;
		}
	}
}
