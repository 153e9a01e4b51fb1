/*
 * Models a radio navigation aid with its type, frequency, altitude and magnetic declination, and
 * supplies its culling rules, display name and information rows. A declination passed as NaN is
 * filled on first read by EnsureMagneticDeclination, using the static calculator that
 * SetMagneticDeclinationCalculator installs for all instances. Until a calculator is set, the
 * value stays NaN and the source stays Unknown. The radial adjustments and the UserWaypoint
 * projection read this lazily filled value.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	public class RadioAid : WaypointWithIdentifier
	{
		static MagneticDeclination magneticDeclinationCalculator;
		string location;
		RadioAidType type;
		/// <summary>
		/// NaN means the value was not supplied; EnsureMagneticDeclination replaces it on demand.
		/// </summary>
		double magneticDeclination;
		double documentedOperationalCoverage;
		decimal frequency;
		int altitude;
		MagneticDeclinationSource magneticDeclinationSource = MagneticDeclinationSource.Unknown;

		public RadioAid(string location, string identifier, EarthPosition position, RadioAidType type, int altitude, double magneticDeclination, decimal frequency, double documentedOperationalCoverage)
			: base(GetName(location, type), identifier, position)
		{
			this.location = location;
			this.type = type;
			this.altitude = altitude;
			this.magneticDeclination = magneticDeclination;
			this.frequency = frequency;
			this.documentedOperationalCoverage = documentedOperationalCoverage;

			if (!double.IsNaN(magneticDeclination))
			{
				magneticDeclinationSource = MagneticDeclinationSource.Specified;
			}
		}

		/// <summary>
		/// Only VOR-family aids are shifted: a radial of 90 with a declination of -2 becomes 88,
		/// and other types return the radial unchanged. If the declination is still NaN, the result
		/// is NaN. UnadjustRadialForMagneticDeclination applies the opposite shift.
		/// </summary>
		public double AdjustRadialForMagneticDeclination(double radial)
		{
			if (IsVor)
				radial += MagneticDeclination;

			return radial;
		}

		public double UnadjustRadialForMagneticDeclination(double radial)
		{
			if (IsVor)
				radial -= MagneticDeclination;

			return radial;
		}

		/// <summary>
		/// Only VOR, VOR/DME and VORTAC aids use the location as their waypoint name; every other
		/// type gets an empty name.
		/// </summary>
		private static string GetName(string location, RadioAidType type)
		{
			switch (type)
			{
				case RadioAidType.Vor:
				case RadioAidType.VorDme:
				case RadioAidType.VorTac:
					return location;
			}

			return string.Empty;
		}

		internal static void SetMagneticDeclinationCalculator(MagneticDeclination magneticDeclinationCalculator)
		{
			RadioAid.magneticDeclinationCalculator = magneticDeclinationCalculator;
		}
		public override int MapLayer
		{
			get { return 145; }
		}
		/// <summary>
		/// ILS aids are culled at every scale. Otherwise, once the base check passes, VOR-family
		/// aids show up to a scale of 1,500,000 and other types up to 1,000,000.
		/// </summary>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (Type == RadioAidType.Ils)
				return true;

			if (base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm))
				return true;

			if (Type == RadioAidType.Vor || Type == RadioAidType.VorDme || Type == RadioAidType.VorTac)
				return scale > 1500000;
			else
				return scale > 1000000;
		}
		public override string GetNameForDisplay()
		{
			// For example, identifier "ABC", location "Xtown" and type Vor give "ABC (Xtown) VOR".
			if (IsVor && Location.Length != 0)
				return Identifier + " (" + Location + ") " + FriendlyType;
			else
				return Identifier + " " + FriendlyType;
		}
		public bool IsVor
		{
			get { return Type == RadioAidType.Vor || Type == RadioAidType.VorDme || Type == RadioAidType.VorTac; }
		}
		public bool IsDme
		{
			get { return Type == RadioAidType.Dme || Type == RadioAidType.VorDme || Type == RadioAidType.VorTac; }
		}
		public override string FriendlyType
		{
			get
			{
				switch (Type)
				{
					case RadioAidType.Vor:
						return "VOR";
					case RadioAidType.VorDme:
						return "VOR/DME";
					case RadioAidType.Ndb:
						return "NDB";
					case RadioAidType.Dme:
						return "DME";
					case RadioAidType.Locator:
						return "Locator";
					case RadioAidType.Tacan:
						return "TACAN";
					case RadioAidType.VorTac:
						return "VOR/TAC";
					default:
						return Type.ToString();
				}
			}
		}

		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);

			if (Identifier.Length != 0)
				information.Add(new KeyValuePair<string, string>("Morse", MorseCode.GetMorseForRadioAidIdentifier(Identifier)));

			var dataManager = serviceProvider as DataManager;

			Aerodrome aerodrome = null;

			// The location is looked up as an aerodrome only when a DataManager was passed and the
			// location is a valid ICAO identifier; otherwise the raw location text is shown.
			if (dataManager != null && IcaoEntity.IsValidIdentifier(location))
				aerodrome = dataManager.WaypointManager.AerodromeManager.FindByIcao(IcaoEntity.GetIcaoEntity(location));

			if (aerodrome != null)
				information.Add(new KeyValuePair<string, string>("Location", aerodrome.Name + " (" + aerodrome.IcaoEntity.Identifier + ")"));
			else
				information.Add(new KeyValuePair<string, string>("Location", location));

			// Shown with three decimals, so 114.35 appears as 114.350; group separators follow the
			// current culture.
			information.Add(new KeyValuePair<string, string>("Frequency", frequency.ToString("n3")));
		}
		public double MagneticDeclination
		{
			get
			{
				EnsureMagneticDeclination();
				return magneticDeclination; 
			}
		}
		public MagneticDeclinationSource MagneticDeclinationSource
		{
			get
			{
				EnsureMagneticDeclination();
				return magneticDeclinationSource; 
			}
		}
		private void EnsureMagneticDeclination()
		{
			if (double.IsNaN(magneticDeclination) && magneticDeclinationCalculator != null)
			{
				MagneticDeclinationWarning warning;
				// Uses the current date and clamps a negative altitude to 0, and the warning is
				// ignored. Because the stored value is then no longer NaN, the calculation runs
				// only once.
				magneticDeclination = magneticDeclinationCalculator.CalculateDeclination(DateTime.Now, (float)Position.LatitudeInDegrees, (float)Position.LongitudeInDegrees, Math.Max(Altitude, 0), out warning);
				magneticDeclinationSource = MagneticDeclinationSource.Calculated;
			}
		}
		public double DocumentedOperationalCoverage
		{
			get { return documentedOperationalCoverage; }
		}
		public int Altitude
		{
			get { return altitude; }
		}
		public string Location
		{
			get { return location; }
		}
		public decimal Frequency
		{
			get { return frequency; }
		}
		public RadioAidType Type
		{
			get { return type; }
		}

	}
}
