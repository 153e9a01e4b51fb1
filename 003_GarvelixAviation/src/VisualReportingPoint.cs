/*
 * A visual reporting point whose type and flags are packed into one int: the low byte holds the
 * type and the next byte the flags. The value is either packed at construction or passed in
 * already packed. The type chooses the map layer, culling scale, display name and friendly type.
 * The comma-separated associated entities become Airfield rows through DataManager when they
 * resolve to a known aerodrome.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class VisualReportingPoint : ReportingPoint
	{
		public const int SCALETHRESHOLD = 750000;
		private string associatedEntity;
		/// <summary>
		/// Bits 0-7 hold the ReportingPointType and bits 8-15 the WaypointFlags; Type and Flags
		/// read them back.
		/// </summary>
		private int details;

		public VisualReportingPoint(EarthPosition position, string name, string identifier, ReportingPointType type, WaypointFlags flags, string associatedEntity)
			: base(name, identifier, position)
		{
			this.details = PackData(type, flags);
			this.associatedEntity = associatedEntity;
		}

		internal VisualReportingPoint(EarthPosition position, string name, string identifier, int details, string associatedEntity)
			: base(name, identifier, position)
		{
			this.details = details;
			this.associatedEntity = associatedEntity;
		}
		public override int MapLayer
		{
			get
			{
				// Visual and helicopter reporting points draw on layer 146; all other types keep
				// the inherited layer.
				if (Type == ReportingPointType.VisualReportingPoint || Type == ReportingPointType.HelicopterReportingPoint)
					return 146;
				else
					return base.MapLayer;
			}
		}
		public override string FriendlyNameAndIdentifier
		{
			get
			{
				// When the name and identifier are both set and the raw association starts with
				// "EG", only the name is returned; otherwise the base name-and-identifier format
				// applies.
				bool printIdentifier = Name.Length != 0 && Identifier.Length != 0 && AssociatedEntityRaw != null && AssociatedEntityRaw.StartsWith("EG");

				if (printIdentifier)
					return Name;
				else
					return base.FriendlyNameAndIdentifier;
			}
		}

		private static int PackData(ReportingPointType type, WaypointFlags flags)
		{
			// Mandatory is stored as a visual reporting point with the Mandatory flag, so Type
			// never reads back Mandatory for points built here.
			if (type == ReportingPointType.Mandatory)
			{
				type = ReportingPointType.VisualReportingPoint;
				flags |= WaypointFlags.Mandatory;
			}

			byte b = (byte)flags;

			// Only the low byte of the flags is kept, so type 2 with flags 4 packs to 0x0402.
			return ((byte)type | (b << 8));
		}

		/// <summary>
		/// Accepts only a non-empty string of upper-case letters and digits: "AB12" passes, while
		/// "Ab" and "A B" fail. A null string throws.
		/// </summary>
		public static bool IsStringIdentifier(string s)
		{
			if (s.Length < 1)
				return false;

			for (int i = 0; i < s.Length; i++)
			{
				if (char.IsLetter(s, i))
				{
					if (!char.IsUpper(s, i))
						return false;
					else
						continue;
				}

				if (char.IsDigit(s, i))
					continue;

				return false;
			}

			return true;
		}

		/// <summary>
		/// Uses the whole name if it qualifies, otherwise the part before the first " - ", so "KX -
		/// Old Bridge" gives "KX". If neither qualifies, the result is empty.
		/// </summary>
		public static string GetVrpIdentifier(string name)
		{
			if (IsStringIdentifier(name))
				return name;
			else
			{
				var separator = name.IndexOf(" - ");
				if (separator != -1)
				{
					string str = name.Substring(0, separator);
					if (IsStringIdentifier(str))
						return str;
				}
			}

			return string.Empty;
		} 

		internal int Details
		{
			get { return details; }
		}

		public string[] GetAssociatedEntities()
		{
			// Empty entries are dropped, so "AAA1,,BBB2" gives two elements.
			if (String.IsNullOrEmpty(AssociatedEntityRaw))
				return new string[0];

			return AssociatedEntityRaw.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		}
		public string AssociatedEntityRaw
		{
			get { return associatedEntity; }
		}
		public ReportingPointType Type
		{
			get { return (ReportingPointType)(byte)details; }
		}
		public WaypointFlags Flags
		{
			get
			{
				byte b = (byte)(details >> 8);
				return (WaypointFlags)b;
			}
		}
		/// <summary>
		/// The base culling runs first. After that, helicopter and glider points show up to
		/// 500,000, airways points up to 1,000,000, and all other types up to 750,000.
		/// </summary>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm))
				return true;

			switch (Type)
			{
				case ReportingPointType.HelicopterReportingPoint:
				case ReportingPointType.GliderTurningPoint:
					return scale > 500000;
				case ReportingPointType.AirwaysReportingPoint:
					return scale > 1000000;
			}

			return scale > 750000;
		}
		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);

			// The name gets its own row only when both an identifier and a name are set.
			if (Identifier.Length != 0 && Name.Length != 0)
				information.Add(new KeyValuePair<string, string>("Name", Name));

			var dataManager = serviceProvider as DataManager;

			// Each association becomes an Airfield row when it resolves to a known aerodrome;
			// otherwise it becomes an Association row holding the raw text.
			foreach (string associatedEntityIdent in GetAssociatedEntities())
			{
				Aerodrome aerodrome = null;

				if (dataManager != null && IcaoEntity.IsValidIdentifier(associatedEntityIdent))
					aerodrome = dataManager.WaypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(associatedEntityIdent));

				if (aerodrome != null)
					information.Add(new KeyValuePair<string, string>("Airfield", aerodrome.FriendlyNameAndIdentifier));
				else
					information.Add(new KeyValuePair<string, string>("Association", associatedEntityIdent));
			}

			if ((Flags & WaypointFlags.Mandatory) == WaypointFlags.Mandatory)
				information.Add(new KeyValuePair<string, string>("Mandatory", "Yes"));
		}
		public override string GetNameForDisplay()
		{
			// For example, name "Old Bridge" with no identifier and type VisualReportingPoint
			// gives "Old Bridge VRP".
			string output = this.FriendlyNameAndIdentifier;

			switch (Type)
			{
				case ReportingPointType.VisualReportingPoint:
				case ReportingPointType.DisusedAirfield:
				case ReportingPointType.AerodromeDesignatedPoint:
					return output + " VRP";
			}
			
			return output;
		}

		public override string FriendlyType
		{
			get
			{
				switch (Type)
				{
					case ReportingPointType.VisualReportingPoint:
					case ReportingPointType.DisusedAirfield:
						return "VRP";
					case ReportingPointType.GliderTurningPoint:
						return "Glider Turnpoint";
					case ReportingPointType.HelicopterReportingPoint:
						return "Helicopter Reporting Point";
					default:
						return base.FriendlyType;
				}
			}
		}
	}
}
