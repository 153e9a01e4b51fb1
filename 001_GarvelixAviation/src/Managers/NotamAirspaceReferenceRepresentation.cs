namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Represents a NOTAM as a graphical element on a map.
	/// </summary>
	public class NotamAirspaceReferenceRepresentation : NotamGraphicalRepresentation
	{
		#region Private variables

		/// <summary>
		/// Stays null until the referenced shapes are looked up and assigned through Airspace.
		/// </summary>
		AirspaceEntity[] airspace = null;
		bool resolved;
		AirspaceType airspaceType;
		string airspaceSubtype;
		string[] airspaceIdentifiers = null;

		#endregion

		/// <summary>
		/// Initialises a new instance of the <see cref="NotamAirspaceReferenceRepresentation"/> class.
		/// </summary>
		/// <param name="notam">The <see cref="Notam"/>.</param>
		public NotamAirspaceReferenceRepresentation(Notam notam) : base(notam, GraphicalNotamOriginalAction.HideOriginal)
		{
			// This constructor leaves the identifiers null.
			airspaceType = GetAirspaceTypeFromNotam(notam, out airspaceSubtype);
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="NotamAirspaceReferenceRepresentation"/> class.
		/// </summary>
		/// <param name="notam">The <see cref="Notam"/>.</param>
		/// <param name="airspaceIdentifiers">The identifiers of the airspace entities that are temporarily activated by this NOTAM.</param>
		public NotamAirspaceReferenceRepresentation(Notam notam, string[] airspaceIdentifiers) : base(notam, GraphicalNotamOriginalAction.HideOriginal)
		{
			// A reference notice must name at least one airspace, so a null or empty array is
			// rejected before any field is set.
			if (airspaceIdentifiers == null || airspaceIdentifiers.Length < 1)
			{
				throw new System.ArgumentException();
			}

			airspaceType = GetAirspaceTypeFromNotam(notam, out airspaceSubtype);
			// The caller's array is kept as given, so later changes to it show through
			// AirspaceIdentifiers.
			this.airspaceIdentifiers = airspaceIdentifiers;
		}

		/// <summary>
		/// Maps the notice's Code1 to an airspace kind; only "AC" sets a subtype ("CTR"), every
		/// other code leaves it null, and unrecognised codes give Unknown rather than failing.
		/// </summary>
		public static AirspaceType GetAirspaceTypeFromNotam(Notam notam, out string subtype)
		{
			subtype = null;

			switch (notam.Code1)
			{
				case "RD":
					return AirspaceType.DangerArea;
				case "RP":
					return AirspaceType.ProhibitedArea;
				case "RR":
					return AirspaceType.RestrictedArea;
				case "AC":
					subtype = "CTR";
					return AirspaceType.CtrCta;
				default:
					return AirspaceType.Unknown;
			}
		}

		public AirspaceType AirspaceType
		{
			get { return airspaceType; }
		}

		public string AirspaceSubtype
		{
			get { return airspaceSubtype; }
		}

		public string[] AirspaceIdentifiers
		{
			get { return airspaceIdentifiers; }
		}

		public AirspaceEntity[] Airspace
		{
			get { return airspace; }
			set { airspace = value; }
		}

		public bool Resolved
		{
			get { return resolved; }
			set { resolved = value; }
		}

		public override string Description
		{
			get { return "Airspace Reference"; }
		}
	}
}
