/*
 * Holds one piece of airspace: its lateral geometry (kept by the base entity), its vertical
 * limits, its descriptive strings and four enum fields packed into one integer. The type and
 * subtype drive almost every decision: the map layer, the scale culling, the chart label, the
 * display names and the detail rows shown to the user. Radio stations start unset and are filled
 * later, either by PopulateRadioService looking up an aerodrome or by parsing the free-text radio
 * contact. A static table of FIR label positions is parsed into a dictionary on the first lookup
 * that needs it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters;
using System.Globalization;

using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Represents a piece of airspace.
	/// </summary>
	[Serializable]
	public class AirspaceEntity : GeometryEntity
	{
		/// <summary>
		/// Scale above which winch, hang-gliding, paragliding and aerobatics areas are culled in
		/// ShouldCull.
		/// </summary>
		public const int LABELTHRESHOLD = 750000;

		string name;
		VerticalGeometry verticalGeometry;

		// Packed [Applicability][Active][Type][Classification] fields
		uint flags;

		/// <summary>
		/// Null until PopulateRadioService or CreateDefaultRadioStationFromRadioContact assigns it;
		/// RadioStations hides the null behind a shared empty array.
		/// </summary>
		RadioStation[] radioStations;

		/// <summary>
		/// Both vertical limits must be valid, or an ArgumentException is thrown before any field
		/// is set; the bottom and top are checked separately.
		/// </summary>
		public AirspaceEntity(
			AirspaceType type, AirspaceClassification classification, AirspaceActive active,
			AirspaceApplicability applicability, string name, string identifier, string subtype,
			string radioContact, string phoneContact, string notes, AreaGeometry geometry,
			VerticalGeometry verticalGeometry) :
			base(geometry)
		{
			if (verticalGeometry.Bottom == VerticalPosition.Invalid)
				throw new ArgumentException("verticalGeometry");
			if (verticalGeometry.Top == VerticalPosition.Invalid)
				throw new ArgumentException("verticalGeometry");

			this.name = name;
			this.verticalGeometry = verticalGeometry;

			// These four setters write into the packed flags word, so their order does not matter;
			// each masks out only its own byte.
			Type = type;
			Classification = classification;
			Active = active;
			Applicability = applicability;

			Identifier = identifier;
			SubType = subtype;
			RadioContact = radioContact;
			PhoneContact = phoneContact;
			Notes = notes;
			// A new entity always starts with an empty creator note, whatever the source data
			// held.
			CreatorNote = string.Empty;
		}

		public override string Name
		{
			get { return name; }
		}

		public AreaGeometry Geometry
		{
			get { return (AreaGeometry) base.Geometry; }
		}

		public VerticalGeometry VerticalGeometry
		{
			get { return verticalGeometry; }
			set { verticalGeometry = value; }
		}

		public string Identifier { get; set; }
		public string SubType { get; private set; }

		public string RadioContact { get; set; }
		public string PhoneContact { get; set; }

		public string Notes { get; private set; }
		public string CreatorNote { get; set; }
		
		/// <summary>
		/// Classification sits in bits 0-7, Type in bits 8-15, Active in bits 16-23 and
		/// Applicability in bits 24-31; each getter shifts its byte down and casts it back to the
		/// enum.
		/// </summary>
		public AirspaceClassification Classification
		{
			get { return (AirspaceClassification) (byte) flags; }
			private set { flags = (flags & 0xffffff00) | (byte) value; }
		}
		public AirspaceType Type
		{
			get { return (AirspaceType) (byte) (flags >> 8); }
			private set { flags = (flags & 0xffff00ff) | (((uint) (byte) value) << 8); }
		}
		public AirspaceActive Active
		{
			get { return (AirspaceActive) (byte) (flags >> 16); }
			private set { flags = (flags & 0xff00ffff) | (((uint) (byte) value) << 16); }
		}
		public AirspaceApplicability Applicability
		{
			get { return (AirspaceApplicability) (byte) (flags >> 24); }
			// The value passes through ushort and then byte, so only the low 8 bits of
			// Applicability are stored and any higher flag bit reads back as zero.
			private set { flags = (flags & 0x00ffffff) | (((uint) (byte) (ushort) value) << 24); }
		}

		/// <summary>
		/// True only for a Sporting area drawn as a circle whose subtype is one of the four listed
		/// launching strings; a polygon with the same subtype returns false.
		/// </summary>
		public bool IsWinchLaunching()
		{
			if (Type != AirspaceType.Sporting)
				return false;
			if (!(Geometry is CircleGeometry))
				return false;

			switch (SubType)
			{
				case "Glider Launching":
				case "Glider Winch Launching":
				case "Winch Cable":
				case "Winch Launching":
					return true;
			}

			return false;
		}

		public bool IsParachuteDropzone()
		{
			return Type == AirspaceType.Parachuting ||
				(Type == AirspaceType.Sporting && SubType == "Parachute Dropzone");
		}

		public bool IsParaGliding()
		{
			return Type == AirspaceType.Sporting && SubType == "Paragliding";
		}

		public bool IsHangGliding()
		{
			return Type == AirspaceType.Sporting && SubType == "Hang-Gliding";
		}

		/// <summary>
		/// Like winch launching, aerobatics counts only for circular Sporting areas with the exact
		/// subtype.
		/// </summary>
		public bool IsAerobatics()
		{
			if (!(Geometry is CircleGeometry))
				return false;

			return Type == AirspaceType.Sporting && SubType == "Aerobatics";
		}

		/// <summary>
		/// Parses the 'RadioContact' string for standard frequency/station
		/// description, and creates a RadioService service if possible.
		/// </summary>
		/// <remarks>
		/// One scenario in which this method is called is just after parsing
		/// airspace data, which doesn't contain any intrinsic radio service
		/// data (only airfield data does). In which case, we fall back to
		/// a getting a 'default' radio service from the 'RadioContact' string
		/// if possible.
		/// </remarks>
		public void CreateDefaultRadioStationFromRadioContact()
		{
			// Strings of 7 characters or fewer are ignored outright, so radioStations is left as
			// it was.
			if (RadioContact != null && RadioContact.Length > 7)
			{
				string RadioContactString = RadioContact;

				// Text up to and including the first colon is dropped as a label. For example
				// "Info: Example Radio 125.300" becomes "Example Radio 125.300".
				if (RadioContactString.IndexOf(':') != -1)
				{
					RadioContactString =
						RadioContactString.Substring(RadioContactString.IndexOf(':') + 1).Trim();
				}

				// The last seven characters must read ddd.ddd, three digits, a dot and three
				// digits, or nothing is created and radioStations stays unchanged.
				if (RadioContactString.Length >= 7 && RadioContactString[RadioContactString.Length - 4] == '.' &&
					Char.IsDigit(RadioContactString, RadioContactString.Length - 1) &&
					Char.IsDigit(RadioContactString, RadioContactString.Length - 2) &&
					Char.IsDigit(RadioContactString, RadioContactString.Length - 3) &&
					Char.IsDigit(RadioContactString, RadioContactString.Length - 5) &&
					Char.IsDigit(RadioContactString, RadioContactString.Length - 6) &&
					Char.IsDigit(RadioContactString, RadioContactString.Length - 7))
				{
					// Everything before the frequency becomes the callsign, trimmed: "Example
					// Radio 125.300" gives callsign "Example Radio" and frequency 125.300. Exactly
					// seven characters give an empty callsign.
					string callsign =
						RadioContactString.Substring(0,
							RadioContactString.Length - 7).Trim();
					decimal frequency =
						decimal.Parse(RadioContactString.Substring(RadioContactString.Length - 7),
							CultureInfo.InvariantCulture);
					// Replaces any stations already held with this single parsed station; the
					// other fields are left empty or NaN.
					radioStations = new RadioStation[]{
						new RadioStation(string.Empty, callsign, frequency,
							double.NaN, string.Empty)
					};
				}
			}
		}

		/// <summary>
		/// A single shared zero-length array, so callers of RadioStations can loop without a null
		/// check.
		/// </summary>
		static RadioStation[] emptyRadioServiceArray = new RadioStation[0];

		public RadioStation[] RadioStations
		{
			get
			{
				if (radioStations == null)
					return emptyRadioServiceArray;
				return radioStations;
			}
		}

		public bool HasRadioStations
		{
			get { return radioStations != null && radioStations.Length > 0; }
		}

		public override int MapLayer
		{
			get
			{
				// Types are matched first; Other-typed areas whose subtype names an RMZ or TMZ
				// fall through to the helper checks below, and anything else gets the default
				// value.
				switch (Type)
				{
					// Radio
					case AirspaceType.Radio:
						return 120;

					// FIR
					case AirspaceType.Fir:
						return 119;

					// NOTAM
					case AirspaceType.Notam:
						return 111;

					// Danger/Restricted/Prohibited
					case AirspaceType.DangerArea:
					case AirspaceType.ProhibitedArea:
					case AirspaceType.RestrictedArea:
						return 118;

					// Airway/CTR/CTA
					case AirspaceType.Airway:
					case AirspaceType.CtrCta:
						if (Classification == AirspaceClassification.A)
							return 117;
						else if (Classification == AirspaceClassification.B ||
							Classification == AirspaceClassification.C ||
							Classification == AirspaceClassification.D)
							return 115;
						else
							return 114;

					// Sporting
					case AirspaceType.Sporting:
					case AirspaceType.Parachuting:
						return 113;

					// Airfields
					case AirspaceType.Matz:
					case AirspaceType.Atz:
						return 112;

					case AirspaceType.TransponderMandatoryZone:
						return 118;

					case AirspaceType.RadioMandatoryZone:
						return 118;
				}

				if (IsRadioMandatoryZone(this) || IsTransponderMandatoryZone(this))
					return 118;

				// default to Aerodrome MapLayer
				return 112;
			}
		}

		/// <summary>
		/// Other-typed areas count only with one of the two listed subtypes; NatureZone counts
		/// regardless of subtype.
		/// </summary>
		public static bool IsBirdZone(AirspaceEntity airspace)
		{
			if (airspace.Type == AirspaceType.Other)
				return
					airspace.SubType == "Bird Sanctuary" ||
					airspace.SubType == "Protected Area";
			else if (airspace.Type == AirspaceType.NatureZone)
				return true;

			return false;
		}

		public static bool IsTransponderMandatoryZone(AirspaceEntity airspace)
		{
			if (airspace.Type == AirspaceType.Other)
				return
					airspace.SubType == "TMZ" ||
					airspace.SubType == "Transponder Mandatory Zone";
			else if (airspace.Type == AirspaceType.TransponderMandatoryZone)
				return true;

			return false;
		}

		/// <summary>
		/// Besides the Other-with-subtype and RadioMandatoryZone cases, a TransponderMandatoryZone
		/// with subtype "RMZ/TMZ" also counts as an RMZ.
		/// </summary>
		public static bool IsRadioMandatoryZone(AirspaceEntity airspace)
		{
			if (airspace.Type == AirspaceType.Other)
				return
					airspace.SubType == "RMZ" ||
					airspace.SubType == "Radio Mandatory Zone";
			else if (airspace.Type == AirspaceType.RadioMandatoryZone)
				return true;
			else if (airspace.Type == AirspaceType.TransponderMandatoryZone &&
				airspace.SubType == "RMZ/TMZ")
				return true;

			return false;
		}

		/// <summary>
		/// Checks run from the coarsest scale down and return at the first match; only areas that
		/// survive every check reach the base geometric cull.
		/// </summary>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// At 3,000,000 and above, TMZ, RMZ and FIR types are culled at once, before the
			// per-type thresholds further down.
			if (scale >= 3000000)
			{
				switch (Type)
				{
					case AirspaceType.TransponderMandatoryZone:
					case AirspaceType.RadioMandatoryZone:
					case AirspaceType.Fir:
						return true;
				}
			}

			// Every Sporting area is culled from 2,000,000, including the special sporting kinds
			// handled next.
			if (scale >= 2000000)
			{
				switch (Type)
				{
					case AirspaceType.Sporting:
						return true;
				}
			}

			// Cull certain types at different levels
			if (IsWinchLaunching() || IsHangGliding() || IsParaGliding() || IsAerobatics())
			{
				// For example, a circular Sporting area with subtype "Paragliding" at scale
				// 1,000,000 is culled, since that exceeds 750,000.
				if (scale > LABELTHRESHOLD)
					return true;
			}
			else
			{
				// Scale limits for the remaining areas: 5,000,000 for FIR, 3,000,000 for the
				// danger, airway, controlled and radio group, and 2,000,000 for every other type.
				switch (Type)
				{
					case AirspaceType.Fir:
						if (scale > 5000000)
							return true;
						break;

					case AirspaceType.DangerArea:
					case AirspaceType.ProhibitedArea:
					case AirspaceType.RestrictedArea:
					case AirspaceType.Airway:
					case AirspaceType.CtrCta:
					case AirspaceType.Radio:
						if (scale > 3000000)
							return true;
						break;

					default:
						if (scale > 2000000)
							return true;
						break;
				}
			}

			// Areas not culled by scale still go through the base class test with the clipping
			// region and detail sizes.
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		public override string GetNameForDisplay()
		{
			return FriendlyName;
		}

		/// <summary>
		/// Short label for the chart: an identifier where the type uses one, the NOTAM subject for
		/// NOTAM airspace, the friendly name for FIRs, and the friendly type otherwise.
		/// </summary>
		public string GetChartNameLabel()
		{
			switch (Type)
			{
				case AirspaceType.DangerArea:
				case AirspaceType.ProhibitedArea:
				case AirspaceType.RestrictedArea:
					// An identifier longer than three characters that starts with three letters
					// loses its first two characters; for example "ABC12" becomes "C12".
					if (Identifier.Length > 3 &&
						Char.IsLetter(Identifier, 0) &&
						Char.IsLetter(Identifier, 1) &&
						Char.IsLetter(Identifier, 2))
						return Identifier.Substring(2);

					if (Identifier.Length > 0)
						return Identifier;

					return FriendlyType;

				case AirspaceType.Airway:
					if (Identifier.Length > 0)
						return Identifier;
					return FriendlyType;

				case AirspaceType.Notam:
					NotamDefaultAirspace notamAirspace = this as NotamDefaultAirspace;
					if (notamAirspace != null)
						return NotamInterpretation.GetNotamSubject(notamAirspace.Notam);
					break;

				case AirspaceType.Fir:
					return FriendlyName;
			}

			return FriendlyType;
		}

		public static string FormatFriendlyVerticalGeometry(VerticalGeometry geometry)
		{
			return FormatFriendlyVerticalGeometry(geometry, 195);
		}

		public static string FormatFriendlyVerticalGeometry(VerticalGeometry geometry, int vfrLimitsFlightLevel)
		{
			return FormatFriendlyVerticalGeometry(geometry, vfrLimitsFlightLevel, false, false, false);
		}

		public static string FormatFriendlyVerticalGeometry(VerticalGeometry geometry, bool units, bool thousandsSeparator)
		{
			return FormatFriendlyVerticalGeometry(geometry, 195, units, thousandsSeparator, false);
		}

		/// <summary>
		/// The levels are formatted as FormattingOptions.FormatLevel does with units,
		/// thousandsSeparator and friendly.
		/// </summary>
		public static string FormatFriendlyVerticalGeometry(VerticalGeometry geometry, int vfrLimitsFlightLevel, bool units, bool thousandsSeparator, bool friendly)
		{
			// When there is no range on either limit and the bottom equals the top, a single
			// formatted level is returned instead of a bottom-to-top span.
			if (geometry.BottomMax == VerticalPosition.Invalid &&
				geometry.TopMax == VerticalPosition.Invalid &&
				geometry.Bottom.Type == geometry.Top.Type &&
				geometry.Bottom.Value == geometry.Top.Value)
				return FormattingOptions.Default.FormatLevel(geometry.Bottom, units, thousandsSeparator, friendly);

			// Only the top is tested against the VFR limit; a top at or above it turns the result
			// into "bottom+" with no top shown.
			bool aboveVfrLimits = IsAboveVfrLimits(geometry.Top, vfrLimitsFlightLevel);
			// set to non-null by if statement below if required
			string vfrString = null;

			// The bottom is written out when it has a range, sits above zero or the top is above
			// the limit; otherwise it is left null so that the surface prefix is used below.
			if (geometry.BottomMax != VerticalPosition.Invalid ||
				geometry.Bottom.Value > 0 ||
				aboveVfrLimits)
			{
				vfrString = FormattingOptions.Default.FormatLevel(geometry.Bottom, units, thousandsSeparator, friendly);

				if (geometry.BottomMax != VerticalPosition.Invalid)
				{
					// " AMSL" is added when an altitude is paired with a height range, so that the
					// two reference datums can be told apart.
					if (geometry.Bottom.Type == VerticalPositionType.Altitude &&
						geometry.BottomMax.Type == VerticalPositionType.Height)
						vfrString += " AMSL";
					vfrString += " (" + FormattingOptions.Default.FormatLevel(geometry.BottomMax, units, thousandsSeparator, friendly) + ")";
				}
			}

			// Returns the bottom text followed by "+"; since aboveVfrLimits forces vfrString to be
			// set above, this path never sees null.
			if (aboveVfrLimits)
				return vfrString + "+";

			// A zero bottom with no range becomes "SFC" ("Surface" when friendly). For example, 0 to
			// 2500 ft gives "SFC-2500 ft" (level text as FormattingOptions renders it).
			vfrString = (vfrString == null) ? (friendly ? "Surface-" : "SFC-") : vfrString + "-";
			vfrString += FormattingOptions.Default.FormatLevel(geometry.Top, units, thousandsSeparator, friendly);

			if (geometry.TopMax != VerticalPosition.Invalid)
			{
				if (geometry.Top.Type == VerticalPositionType.Altitude &&
					geometry.TopMax.Type == VerticalPositionType.Height)
					vfrString += " AMSL";
				vfrString += " (" + FormattingOptions.Default.FormatLevel(geometry.TopMax, units, thousandsSeparator, friendly) + ")";
			}

			return vfrString;
		}

		/// <summary>
		/// Altitudes are compared in feet against the flight level times 100, so 195 gives 19,500
		/// ft; standard-atmosphere levels are compared to the flight level directly. An Unlimited
		/// level always counts as above.
		/// </summary>
		static bool IsAboveVfrLimits(VerticalPosition level, int vfrLimitsFlightLevel)
		{
			if (level == VerticalPosition.Unlimited)
				return true;
			else if (level.Type == VerticalPositionType.Altitude &&
				level.Value >= vfrLimitsFlightLevel * 100)
				return true;
			else if (level.Type == VerticalPositionType.StandardAtmosphere &&
				level.Value >= vfrLimitsFlightLevel)
				return true;
			return false;
		}

		/// <summary>
		/// Passing 9999 as the limit means only Unlimited tops, altitudes of 999,900 ft or more, or
		/// flight levels of 9999 or more take the "+" form.
		/// </summary>
		public static string FormatVerticalGeometry(VerticalGeometry geometry)
		{
			return FormatFriendlyVerticalGeometry(geometry,
				9999);
		}

		/// <summary>
		/// Adds detail rows after the base class rows, in a fixed order: vertical limits, UK squawk
		/// radio data, location, ident, class, active, applicability, phone and notes.
		/// </summary>
		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);

			if (VerticalGeometry != VerticalGeometry.Empty)
				information.Add(new KeyValuePair<string, string>("Vertical", FormatVerticalGeometry(VerticalGeometry)));

			string squawk;
			RadioService radioStation;

			if (IsUKListeningSquawk(out squawk, out radioStation))
			{
				information.Add(new KeyValuePair<string, string>("Callsign", radioStation.Callsign));
				information.Add(new KeyValuePair<string, string>("Frequency", RadioService.FormatFrequency(radioStation.FrequencyMhz)));
				information.Add(new KeyValuePair<string, string>("Squawk", squawk));
			}

			if (Type == AirspaceType.DangerArea || Type == AirspaceType.RestrictedArea || Type == AirspaceType.ProhibitedArea)
				information.Add(new KeyValuePair<string, string>("Location", Name));

			if (Identifier.Length != 0 && Type != AirspaceType.Radio)
				information.Add(new KeyValuePair<string, string>("Ident", Identifier));

			// The classification row is added only when no service provider is passed in.
			if (serviceProvider == null)
			{
				if (Classification != AirspaceClassification.Unknown)
					information.Add(new KeyValuePair<string, string>("Class",
						Obstruction.GetFriendlyEnum(typeof(AirspaceClassification), Classification)));
			}

			if (Active != AirspaceActive.Unspecified)
				information.Add(new KeyValuePair<string, string>("Active", GetFriendlyActive()));

			if (Applicability != AirspaceApplicability.Unspecified)
			{
				// Each set flag adds its label, with the current culture's list separator placed
				// between labels; for example Gliders and Night Flying give "Gliders,Night Flying"
				// when the separator is a comma.
				string friendlyApplicability = String.Empty;

				if ((Applicability & AirspaceApplicability.Gliders) == AirspaceApplicability.Gliders)
					friendlyApplicability += (friendlyApplicability.Length > 0 ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : String.Empty) + "Gliders";
				if ((Applicability & AirspaceApplicability.Helicopters) == AirspaceApplicability.Helicopters)
					friendlyApplicability += (friendlyApplicability.Length > 0 ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : String.Empty) + "Helicopters";
				if ((Applicability & AirspaceApplicability.Microlights) == AirspaceApplicability.Microlights)
					friendlyApplicability += (friendlyApplicability.Length > 0 ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : String.Empty) + "Microlights";
				if ((Applicability & AirspaceApplicability.NightFlying) == AirspaceApplicability.NightFlying)
					friendlyApplicability += (friendlyApplicability.Length > 0 ? CultureInfo.CurrentCulture.TextInfo.ListSeparator : String.Empty) + "Night Flying";

				information.Add(new KeyValuePair<string, string>("Applies to", friendlyApplicability));
			}

			string header, website;
			// A phone field that holds a web address is left out of the Phone row.
			if (PhoneContact.Length > 0 && !IsPhoneNumberWebsite(PhoneContact, out header, out website))
				information.Add(new KeyValuePair<string, string>("Phone", PhoneContact));

			if (Notes.Length > 0)
			{
				// Notes of exactly 11 characters that start with "Squawk " (any case) become a
				// Squawk row holding the last four characters, so "Squawk 1234" gives "1234".
				if (Notes.Length == 11 && Notes.StartsWith("Squawk ",
					StringComparison.InvariantCultureIgnoreCase))
					information.Add(new KeyValuePair<string, string>("Squawk", Notes.Substring(7)));
				else
					information.Add(new KeyValuePair<string, string>("Notes", Notes));
			}
		}

		public static bool IsPhoneNumberWebsite(string phoneNumber, out string header, out string website)
		{
			header = null;
			website = null;

			if (phoneNumber.StartsWith("http://"))
			{
				website = phoneNumber;

				int headerIndex = website.IndexOf(" (");
				if (headerIndex != -1 && website[website.Length - 1] == ')')
				{
					// The length headerIndex + 2 to Length - 1 drops both the opening " (" and the
					// closing ")".
					header = website.Substring(headerIndex + 2,
						website.Length - headerIndex - 3);
					website = website.Substring(0, headerIndex);
				}
				else
					header = "Website";
				return true;
			}

			return false;
		}

		/// <summary>
		/// Joins each station's friendly text with " or "; with no stations it returns an empty
		/// string.
		/// </summary>
		public string GetFriendlyRadio()
		{
			string s = String.Empty;
			foreach (RadioStation station in RadioStations)
			{
				if (s.Length > 0)
					s += " or ";

				s += station.ToFriendlyString();
			}
			return s;
		}

		internal string GetFriendlyActive()
		{
			switch (Active)
			{
				case AirspaceActive.EveryDay:
					return "Every day";

				case AirspaceActive.WeekDay:
					return "Weekdays";

				case AirspaceActive.ByNotam:
					return "By NOTAM";

				case AirspaceActive.ByAup:
					return "By AUP";

				default:
					return "Unknown";
			}
		}

		/// <summary>
		/// Precedence: winch launching first, then any non-empty subtype, then the TMZ, RMZ and
		/// bird-zone checks, then a name per type. With an empty subtype, those checks can only
		/// match through the Type itself.
		/// </summary>
		public string FriendlyType
		{
			get
			{
				if (IsWinchLaunching())
					return "Winch Launching";

				// A name ending in "(HX)" adds " (HX)" after the subtype text; a Radio area with
				// subtype "FIS" gets a fixed expanded name with no suffix.
				if (SubType.Length > 0)
				{
					string soTypeSuffix = String.Empty;
					if (Name.EndsWith("(HX)"))
						soTypeSuffix += " (HX)";

					if (Type == AirspaceType.Radio && SubType == "FIS")
						return "Flight Information Service";
					else
						return SubType + soTypeSuffix;
				}
				else if (IsTransponderMandatoryZone(this))
					return "TMZ";
				else if (IsRadioMandatoryZone(this))
					return "RMZ";
				else  if (IsBirdZone(this))
					return "Wildlife Sanctuary";

				switch (Type)
				{
					case AirspaceType.CtrCta:
						string ctr = Classification == AirspaceClassification.Unknown ?
							"Controlled Airspace" :
							"Class " + Obstruction.GetFriendlyEnum(typeof(AirspaceClassification), Classification);

						if (Name.EndsWith("(HX)"))
							ctr += " (HX)";

						return ctr;

					case AirspaceType.Airway:
						return "Airway";

					case AirspaceType.DangerArea:
						return "Danger Area";

					case AirspaceType.ProhibitedArea:
						return "Prohibited Area";

					case AirspaceType.RestrictedArea:
						return "Restricted Area";

					case AirspaceType.Matz:
						return "MATZ";

					case AirspaceType.Atz:
						return "ATZ";

					case AirspaceType.Sporting:
						return "Aerial Sports";

					case AirspaceType.Parachuting:
						return "Dropzone";

					case AirspaceType.Notam:
						return "NOTAM";

					case AirspaceType.Fir:
						return "FIR";

					case AirspaceType.Radio:
						return "Radio Service";

					case AirspaceType.TransponderMandatoryZone:
						return "TMZ";

					case AirspaceType.RadioMandatoryZone:
						return "RMZ";

					case AirspaceType.NatureZone:
						return "Wildlife Sanctuary";

					default:
						return Type.ToString();
				}
			}
		}

		/// <summary>
		/// Combines Name, Identifier and FriendlyType in an order that depends on the type; for
		/// example an airway named "X1" gives "Airway X1".
		/// </summary>
		public string FriendlyName
		{
			get
			{
				switch (Type)
				{
					case AirspaceType.Airway:
						return FriendlyType + " " + Name;

					case AirspaceType.DangerArea:
					case AirspaceType.ProhibitedArea:
					case AirspaceType.RestrictedArea:
						if (Identifier.Length > 0)
							return FriendlyType + " " + Identifier;
						return Name + " " + FriendlyType;

					case AirspaceType.Radio:
						if (IsUKListeningSquawk())
							return Name + " FMC";

						if (Identifier.Length > 0)
							return Identifier + " " + FriendlyType;
						return Name + " " + FriendlyType;

					default:
						if (Name == "Unnamed")
						{
							if (Identifier.Length > 0)
								return FriendlyType + " " + Identifier;
							return FriendlyType;
						}
						else
						{
							// A trailing " (HX)" is removed from the name because FriendlyType
							// adds it again for controlled airspace and for subtyped areas, so it
							// appears only once, after the type text.
							string advCtrTitle = Name;
							if (advCtrTitle.EndsWith(" (HX)"))
								advCtrTitle = advCtrTitle.Substring(0, advCtrTitle.Length - 5);

							return advCtrTitle + " " + FriendlyType;
						}
				}
			}
		}

		public static bool IsTraOrTsa(AirspaceEntity airspace)
		{
			return
				airspace.Type == AirspaceType.RestrictedArea &&
				(airspace.SubType == "TRA" || airspace.SubType == "TSA" || airspace.SubType == "TRA/TSA" || airspace.SubType == "CBA");
		}

		public bool IsGermanListeningSquawk()
		{
			string squawk;
			RadioService radioService;
			return IsGermanListeningSquawk(out squawk, out radioService);
		}

		/// <summary>
		/// Matches only when the area counts as a TMZ, has exactly one radio station and carries an
		/// 11-character "Squawk xxxx" note; both outputs are null otherwise.
		/// </summary>
		public bool IsGermanListeningSquawk(out string formattedSquawk, out RadioService radioStation)
		{
			if (IsTransponderMandatoryZone(this) &&
				RadioStations.Length == 1 && Notes.Length == 11 && Notes.StartsWith("Squawk ", StringComparison.InvariantCultureIgnoreCase))
			{
				formattedSquawk = Notes.Substring(7);
				radioStation = RadioStations[0];
				return true;
			}

			formattedSquawk = null;
			radioStation = null;
			return false;
		}

		public bool IsUKListeningSquawk()
		{
			string squawk;
			RadioService radioService;
			return IsUKListeningSquawk(out squawk, out radioService);
		}

		/// <summary>
		/// A Radio area whose identifier is exactly four digits carries a squawk; it returns true
		/// only with exactly one station, but formattedSquawk is still set when the station count
		/// is different.
		/// </summary>
		public bool IsUKListeningSquawk(out string formattedSquawk, out RadioService radioStation)
		{
			if (Type == AirspaceType.Radio && Identifier.Length == 4 &&
				Char.IsDigit(Identifier, 0) && Char.IsDigit(Identifier, 1) &&
				Char.IsDigit(Identifier, 2) && Char.IsDigit(Identifier, 3))
			{
				formattedSquawk = Identifier;
				if (RadioStations.Length == 1)
				{
					radioStation = RadioStations[0];
					return true;
				}

				radioStation = null;
				return false;
			}

			formattedSquawk = null;
			radioStation = null;
			return false;
		}

		/// <summary>
		/// Looks for an airfield and radio service given the radio
		/// contact string for this AirspaceEntity, adding radio
		/// services to 'sharedRadioStationList' if the airfield/radio
		/// service is found.
		/// </summary>
		public RadioServiceLookupResult PopulateRadioService(
			AerodromeManager airfieldManager,
			List<RadioStation> sharedRadioStationList)
		{
			// The shared list is cleared first, so after the call it holds only this lookup's
			// matches, or nothing on failure.
			sharedRadioStationList.Clear();

			IcaoEntity icao;
			string soughtRadioService;
			if (AirspaceManager.IsRadioStationLookup(RadioContact,
				out icao, out soughtRadioService))
			{
				Aerodrome airfield = airfieldManager.FindByIcao(icao);

				if (airfield == null)
					return RadioServiceLookupResult.AirfieldNotFound;

				// With no particular service named, every radio service of the aerodrome is taken;
				// otherwise only those whose Designation matches exactly.
				if (soughtRadioService == null)
				{
					sharedRadioStationList.AddRange(airfield.RadioServices);
				}
				else
				{
					foreach (RadioStation checkRadioService in airfield.RadioServices)
					{
						if (checkRadioService.Designation == soughtRadioService)
							sharedRadioStationList.Add(checkRadioService);
					}
				}

				// On AirfieldNotFound or ServiceNotFound, radioStations keeps whatever it held
				// before.
				if (sharedRadioStationList.Count == 0)
					return RadioServiceLookupResult.ServiceNotFound;

				// ToArray copies the list, so later reuse of the shared list does not change this
				// entity's stations.
				radioStations = sharedRadioStationList.ToArray();

				return RadioServiceLookupResult.Success;
			}
			else
			{
				// The fallback parse leaves radioStations unchanged on failure, so Success here
				// can also reflect stations set before this call.
				CreateDefaultRadioStationFromRadioContact();

				return HasRadioStations ?
					RadioServiceLookupResult.Success :
					RadioServiceLookupResult.IncorrectFormat;
			}
		}

		public enum RadioServiceLookupResult
		{
			AirfieldNotFound,
			ServiceNotFound,
			IncorrectFormat,
			Success
		}

		/// <summary>
		/// Built lazily by GetFirLabelPosition and null until the first lookup with a valid
		/// identifier.
		/// </summary>
		static Dictionary<IcaoEntity, EarthPosition> firLabelPositions;

		public static EarthPosition GetFirLabelPosition(string identifier)
		{
			if (!IcaoEntity.IsValidIdentifier(identifier))
				return EarthPosition.Unknown;

			IcaoEntity icao = IcaoEntity.GetIcaoEntity(identifier);

			// Each line is split at its first comma into an identifier and position text for
			// EarthPosition.Parse; a later line with the same identifier overwrites an earlier
			// one.
			if (firLabelPositions == null)
			{
				firLabelPositions = new Dictionary<IcaoEntity, EarthPosition>();
				foreach (string line in firLabelPositionData.Split(
					new char[] { '\r', '\n' },
					StringSplitOptions.RemoveEmptyEntries))
				{
					int commaIndex = line.IndexOf(',');
					IcaoEntity lineIcao = IcaoEntity.GetIcaoEntity(line.Substring(0, commaIndex));
					EarthPosition position = EarthPosition.Parse(line.Substring(commaIndex + 1));
					firLabelPositions[lineIcao] = position;
				}
			}

			EarthPosition foundPosition;
			if (firLabelPositions.TryGetValue(icao, out foundPosition))
				return foundPosition;

			return EarthPosition.Unknown;
		}

		/// <summary>
		/// One entry per line as identifier, comma, position; blank lines and line-break characters
		/// are dropped by the split above.
		/// </summary>
		static string firLabelPositionData = @"BIRK,N632538.80 W0122130.50
EGPX,N563310.75 E0003342.30
EISN,N524246.30 W0122507.15
EGTT,N540228.30 E0013505.75
EGGX,N560230 W0134905
LFMM,N420621.95 E0062736.40
LECM,N393131.60 W0051258.45
GMMM,N333303.00 W0105113.65
LSAS,N471730.25 E0081219.95
EDMM,N483455.05 E0112608.15
EKDK,N560428.20 E0064203.10
EPWW,N505538.60 E0204328.25
ENOR,N601943.50 E0023741.45
ESAA,N583546.55 E0185620.25
EFIN,N605323.85 E0250929.95
EETT,N591609.10 E0261317.85
EVRR,N565933.80 E0221609.55
EYVL,N543939.20 E0241030.90
UMMV,N522808.75 E0282430.35
UKLV,N510745.35 E0254424.45
UKDV,N492748.20 E0365605.90
UKFV,N433529.70 E0333239.90
LRBB,N465433.65 E0251418.85
LHCC,N473928.30 E0194204.80
LZBB,N490723.50 E0185508.00
LKAA,N502725.70 E0144557.45
LOVV,N480606.80 E0142529.65
LQSB,N443926.05 E0180434.55
LBSR,N431615.80 E0242233.15
LGGG,N360807.85 E0243058.75
LCCC,N334204.25 E0322852.00
LTAA,N415015.40 E0374414.90
UGGG,N415256.80 E0414459.85
LYBA,N433200.35 E0201434.85
LWSS,N412503.80 E0214451.70
LDZO,N443509.00 E0143956.35
HKNA,S032206.80 E0420038.80
FZZA,S000937.80 E0233047.50
FNAN,S111210.90 E0105225.85
FLFI,S134016.90 E0255626.70
FVHF,S204846.20 E0301627.25
FBGR,S211329.45 E0234137.50
FYWF,S231602.30 E0121753.80
FAJA,S273857.90 E0243812.10
FACA,S352015.20 E0232710.80";

		/// <summary>
		/// Copies the type, the packed fields and the strings onto new geometry. The creator note
		/// starts empty and radio stations are not carried over.
		/// </summary>
		public static AirspaceEntity NewGeometry(AirspaceEntity baseAirspace,
			AreaGeometry geometry,
			VerticalGeometry verticalGeometry)
		{
			return new AirspaceEntity(baseAirspace.Type, baseAirspace.Classification, baseAirspace.Active, baseAirspace.Applicability,
				baseAirspace.Name, baseAirspace.Identifier, baseAirspace.SubType,
				baseAirspace.RadioContact, baseAirspace.PhoneContact, baseAirspace.Notes, geometry,
				verticalGeometry);
		}
	}
}
