using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Garvelix.Aviation
{
    /// <summary>
	/// An Aircraft contains a flight performance profile, consisting of a number
	/// of aircraft profiles, as well as a main line (climb, cruise, descent). Use this
	/// class when doing flight navigation calculations, in order to obtain such useful
	/// information as fuel used and distance climbed/descended, based on aircraft
	/// performance, as well as compensating for acceleration and deceleration during
	/// climb and descent profiles.
	/// </summary>
	public class Aircraft
    {
		/// <summary>
		/// Gets or sets the CGEnvelopeType used when displaying moment envelopes.
		/// </summary>
		public CGEnvelopeType EnvelopeType { get; set; } = CGEnvelopeType.DatumDistance;

		#region Private Fields and properties

		/// <summary>
		/// The default aircraft shared between this and every other instance
		/// which doesn't have its own.
		/// </summary>
		private static Aircraft _default;

		/// <summary>
		/// Prevents recurrent PropertyChanged events.
		/// </summary>
		private int bulkChangeCount;

		private AircraftSymbolType airframeType = AircraftSymbolType.Aeroplane;
		private int serviceCeiling;
		/// <summary>
		/// Derived from hexCode by the HexCode setter; 0 while hexCode is empty or is not 6 valid
		/// hex digits.
		/// </summary>
		private uint hexCodeNumber;
		private float minimumRunwayLengthMetres = 0;
		private string name = string.Empty;
		private string registration = string.Empty;
		private string hexCode = string.Empty;
		private FuelType fuelType = FuelType.AvGas100LL;
		private FuelType alternateFuelType = FuelType.None;
		private FuelMeasurementType fuelMeasurementType = FuelMeasurementType.Volume;
		private LiquidVolumeType fuelMeasurementVolumeType = LiquidVolumeType.Litres;
		private MassType fuelMeasurementMassType = MassType.Kilograms;
		private double taxiFuel;
		private double landingFuel;
		private int holdingMinutes;
		private int finalReserveMinutes;
		private Mapping.VerticalPosition defaultLevel = Mapping.VerticalPosition.Altitude(3000);
		private WeightBalanceType weightBalanceType = WeightBalanceType.Simple;
		private double fuelContingencyMultiplier;
		private double hourlyCost;
		private bool hourlyCostIncludesFuel;
		private bool ballisticRecoverySystem;
		private string type = string.Empty;
		private string colourMarkings = string.Empty;
		private string pbnEquipment = string.Empty;
		private string otherCommsEquipment = string.Empty;
		private string otherNavEquipment = string.Empty;
		private double emptyWeight;
		private double maximumWeight;
		private double emptyArmLon;
		private double emptyArmLat;
		private double minimumArmLat, maximumArmLat;
		private AircraftLoadingPointCollection loadingPoints;
		private List<KeyValuePair<double, double>> weightCogEnvelope;
		private FlightPerformanceClimbProfile climbProfile;
		private FlightPerformanceDescentProfile descentProfile;
		private List<CruiseProfile> performanceProfiles;
		private double glideAirspeed;
		private double glideRatio;
		private AircraftEquipmentList equipmentListCna;
		private AircraftEquipmentList equipmentListSurv;
		#endregion //Private Fields and properties

		/// <summary>
		/// Runs once, before the type is first used, so Default already holds an instance when
		/// first read.
		/// </summary>
		static Aircraft()
		{
			// Set up the default aircraft shared by every instance.
			_default = CreateBasic("Simple Powered Aircraft");
		}

		private Aircraft(string name)
		{
			// The property setter rejects a null name. No handler can be attached yet, so any
			// event it raises reaches nobody.
			Name = name;
			loadingPoints = new AircraftLoadingPointCollection(this);
			weightCogEnvelope = new List<KeyValuePair<double, double>>();
			equipmentListCna = new AircraftEquipmentList();
			equipmentListSurv = new AircraftEquipmentList();
			// Created before AddPerformanceProfile below, which checks and adds to this list.
			performanceProfiles = new List<CruiseProfile>();
			// These go through the setters and are clamped, but every value here is already in
			// range: 0.05 within 0.05..0.25, 45 and 0 within 0..60, 8 and 5 above 0.1, and 14300
			// within 5000..60000.
			FuelContingencyMultiplier = 0.05;
			HoldingMinutes = 45;
			FinalReserveMinutes = 0;
			TaxiFuel = 8;
			LandingFuel = 5;
			ServiceCeiling = 14300;

			// Add some bare minimum parameters (i.e. not an IFR airplane)
			emptyWeight = 669.5023;
			// These fields, like emptyWeight above, are written directly. That skips the setters'
			// clamping, the Simple weight-and-balance coupling and the change events.
			maximumWeight = 1054.6022;
			glideRatio = 12.0;
			glideAirspeed = 76;
			climbProfile = new FlightPerformanceClimbProfile("Default", 79, 660, 100, 40, 40);
			// This first cruise profile becomes the one GetDefaultCruiseProfile returns.
			// RemovePerformanceProfile refuses to drop the list below one entry, so that call has
			// something to return.
			AddPerformanceProfile(new CruiseProfile("2400 RPM", AirspeedType.Indicated, new CruiseProfileEntry[]
			{
				new CruiseProfileEntry(Mapping.VerticalPosition.Altitude(1000), 108, 35),
			}));
			descentProfile = new FlightPerformanceDescentProfile("Default", 95, 20, -1000);
		}

		/// <summary>
		/// Creates a basic, newly initialized Aircraft.
		/// </summary>
		public static Aircraft CreateBasic(string name)
		{
			return new Aircraft(name);
		}


		/// <summary>
		/// Creates a PA-28/Cherokee aircraft with its loading points and
		/// weight and balance envelope.
		/// </summary>
		public static Aircraft CreatePA28(string name)
		{
			Aircraft aircraft = CreateStandard(name);
			// Overrides the constructor's 45 holding minutes and 0 final reserve minutes.
			aircraft.HoldingMinutes = 0;
			aircraft.FinalReserveMinutes = 30;
			aircraft.WeightBalanceType = WeightBalanceType.Simple;

			// Fuel + 3 people + bags load points
			aircraft.LoadingPoints.Add(new FuelLoadingPoint("Fuel", 95, 0, 120, 182));
			aircraft.LoadingPoints.Add(new WeightLoadingPoint("Pilot", 80, 0, 0));
			aircraft.LoadingPoints.Add(new WeightLoadingPoint("Front Passenger", 80, 0, 0));
			aircraft.LoadingPoints.Add(new WeightLoadingPoint("Rear Passenger 1", 118.1, 0, 0));
			aircraft.LoadingPoints.Add(new WeightLoadingPoint("Rear Passenger 2", 118.1, 0, 0));
			aircraft.LoadingPoints.Add(new WeightLoadingPoint("Baggage", 142.8, 0, 0));

			// Weight and CoG envelope points
			aircraft.WeightCogEnvelope = new List<KeyValuePair<double, double>>()
			{
				new KeyValuePair<double, double>(83, 544.3108),
				new KeyValuePair<double, double>(83, 884.5051),
				new KeyValuePair<double, double>(87, 1054.6022),
				new KeyValuePair<double, double>(93, 1054.6022),
				new KeyValuePair<double, double>(93, 544.3108),
			};
			// Set on the field, so no event is raised. The envelope above goes through its setter
			// and is checked for NaN and infinity; its highest Value, 1054.6022, equals the
			// maximum weight set by the constructor.
			aircraft.emptyArmLon = 87.42;
			return aircraft;
		}


		/// <summary>
		/// Creates a newly initialized standard aircraft.
		/// </summary>
		public static Aircraft CreateStandard(string name)
		{
			Aircraft aircraft = new Aircraft(name);
			// Replaces the empty lists the constructor created with the standard CNA and SURV
			// sets.
			aircraft.equipmentListCna = AircraftEquipmentList.CreateStandardCna();
			aircraft.equipmentListSurv = AircraftEquipmentList.CreateStandardSurv();
			return aircraft;
		}


		/// <summary>
		/// Serializes the aircraft as indented UTF-8 XML into a byte array.
		/// </summary>
		public byte[] Serialize()
		{
			using (var ms = new MemoryStream())
			{
				// Encoding.UTF8 makes the writer put a UTF-8 byte order mark at the start of the
				// bytes.
				var settings = new XmlWriterSettings
				{
					Indent = true,
					Encoding = Encoding.UTF8,
				};
				using (XmlWriter writer = XmlWriter.Create(ms, settings))
				{
					AircraftSerializationServices.SerializeAircraft(this, writer, "Aircraft");
				}
				// The writer is disposed before ToArray so its buffered output is flushed into the
				// stream. Reading inside the inner using could return truncated XML.
				return ms.ToArray();
			}
		}


		/// <summary>
		/// Gets a value indicating whether this instance is a placeholder aircraft
		/// object.
		/// </summary>
		/// <value>
		/// 	<c>true</c> (indicating the aircraft is a placeholder) if
		/// the Shared/Static <see cref="Default"/> is the same as this instance;
		///  otherwise, <c>false</c>.
		/// </value>
		public bool IsPlaceholder
		{
			get
			{
				// This tests reference identity, not value equality. An identical copy is not a
				// placeholder, and assigning a new Default changes which instance reports true.
				return object.ReferenceEquals(this, _default);
			}
		}


		/// <summary>
		/// Gets or sets the default aircraft used throughout the library by map objects
		/// and map layers. The property is shared by every instance in the library.
		/// </summary>
		public static Aircraft Default
		{
			get
			{
				return _default;
			}
			set
			{
				_default = value;
			}
		}


		/// <summary>
		/// Gets or sets the default aircraft airspeed. All aircraft and profiles which
		/// use this airspeed will reflect this value.
		/// </summary>
		/// <value>The default airleg aircraft airspeed.</value>
		public static double DefaultAircraftAirspeed
		{
			get
			{
				// Throws NotSupportedException if Default has no cruise profiles.
				return Default.GetDefaultCruiseProfile().FirstEntry.Airspeed;
			}
			set
			{
				double newAirspeed = (double)value;
				// NaN is ignored and leaves all three speeds unchanged.
				if (!double.IsNaN(newAirspeed))
				{
					// Climb, first cruise entry and descent all take the same speed. The bulk
					// bracket makes EndBulkChanges raise one PropertiesChanged for the whole
					// update, provided Default was not already in bulk mode.
					Default.BeginBulkChanges();
					Default.ClimbProfile.IndicatedAirspeed = newAirspeed;
					Default.GetDefaultCruiseProfile().FirstEntry.Airspeed = newAirspeed;
					Default.DescentProfile.IndicatedAirspeed = newAirspeed;
					Default.EndBulkChanges();
				}
			}
		}

		/// <summary>
		/// Gets the friendly name and registration.
		/// </summary>
		/// <value>The friendly name and registration.</value>
		public string FriendlyNameAndRegistration
		{
			get
			{
				string returner = Name;
				if (Registration.Length > 0) returner += " (" + Registration + ")";
				return returner;
			}
		}


		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents this instance.</returns>
		public override string ToString()
		{
			return FriendlyNameAndRegistration;
		}

		/// <summary>
		/// Finds the library aircraft with this name and registration (case ignored): name and
		/// registration together first, then registration alone, then name alone; null if none.
		/// A blank registration never counts as a match.
		/// </summary>
		public static Aircraft Find(IEnumerable<Aircraft> aircraftLibrary, string name, string registration)
		{
			Aircraft found = null;
			Aircraft foundReg = null;
			Aircraft foundNameReg = null;
			bool hasRegistration = !string.IsNullOrEmpty(registration);

			foreach (Aircraft known in aircraftLibrary)
			{
				bool nameMatch = System.StringComparer.InvariantCultureIgnoreCase.Compare(name ?? string.Empty, known.Name) == 0;
				bool regMatch = hasRegistration && System.StringComparer.InvariantCultureIgnoreCase.Compare(registration, known.Registration) == 0;
				if (nameMatch && regMatch) foundNameReg = known;
				else if (nameMatch) found = known;
				else if (regMatch) foundReg = known;
			}
			return foundNameReg ?? foundReg ?? found;
		}

		/// <summary>
		/// Tries to find the aircraft from the library which is the closest match to the
		/// stored aircraft, and checks whether the aircraft known by this application
		/// has the same properties as the stored one.
		/// </summary>
		/// <param name="aircraftLibrary">An enumerable of aircraft.</param>
		/// <param name="storedAircraft">The stored aircraft.</param>
		/// <param name="propertyMismatch">if set to <c>true</c> [property mismatch].</param>
		/// <returns>The matching aircraft, or null if none matches by name or registration.</returns>
		public static Aircraft Find(IEnumerable<Aircraft> aircraftLibrary, Aircraft storedAircraft, out bool propertyMismatch)
		{
			// propertyMismatch is always false when null is returned.
			propertyMismatch = false;
			Aircraft found = null;
			Aircraft foundReg = null;
			Aircraft foundNameReg = null;
			Aircraft returner = null;

			// Go through the aircraft known by the program, and see if one of them looks like the stored aircraft.
			foreach (Aircraft known in aircraftLibrary)
			{
				// Both comparisons ignore case and culture; only equality (zero) is used, not the
				// ordering.
				int canonicalNameScore = System.StringComparer.InvariantCultureIgnoreCase.Compare(
					storedAircraft.Name, known.Name);
				int canonicalRegScore = System.StringComparer.InvariantCultureIgnoreCase.Compare(
					storedAircraft.Registration, known.Registration);
				// Every library entry is tested, and a later match overwrites an earlier one in
				// the same tier, so with duplicates the last matching aircraft wins. A blank
				// stored registration never counts as a registration match, so such aircraft can
				// only be found by name.
				if (canonicalNameScore == 0 && canonicalRegScore == 0 && storedAircraft.Registration.Length > 0) foundNameReg = known;
				else if (canonicalNameScore == 0) found = known;
				else if (canonicalRegScore == 0 && storedAircraft.Registration.Length > 0) foundReg = known;
			}
			// Priority is name and registration together, then registration alone, then name
			// alone. For example, if one library aircraft has the right name and another the right
			// registration, the registration match is returned.
			if (foundNameReg != null) returner = foundNameReg;
			else if (foundReg != null) returner = foundReg;
			else returner = found;

			// Found not even a registration or name match
			if (returner == null)
				return null;

			// Found an aircraft by name or registration, check that all properties
			// are the same.
			propertyMismatch = propertyMismatch || returner.AirframeType != storedAircraft.AirframeType;
			// Each line short-circuits once a mismatch is set, so later comparisons are skipped.
			// Strings use ordinal, case-sensitive equality, but every string compared here is
			// stored upper-cased by its setter. Climb, descent and cruise profiles and the
			// equipment lists take no part in this check.
			propertyMismatch = propertyMismatch || returner.AlternateFuelType != storedAircraft.AlternateFuelType;
			propertyMismatch = propertyMismatch || returner.ColourMarkings != storedAircraft.ColourMarkings;
			propertyMismatch = propertyMismatch || returner.DefaultLevel != storedAircraft.DefaultLevel;
			propertyMismatch = propertyMismatch || returner.EmptyArmLat != storedAircraft.EmptyArmLat;
			propertyMismatch = propertyMismatch || returner.EmptyArmLon != storedAircraft.EmptyArmLon;
			// Weights must differ by a whole unit or more to count. For example, 669.5023 against
			// 669.9 is still a match.
			propertyMismatch = propertyMismatch || Math.Abs(returner.EmptyWeight - storedAircraft.EmptyWeight) >= 1.0; // Ignore rounding error
			propertyMismatch = propertyMismatch || returner.EnvelopeType != storedAircraft.EnvelopeType;
			propertyMismatch = propertyMismatch || returner.FuelContingencyMultiplier != storedAircraft.FuelContingencyMultiplier;
			propertyMismatch = propertyMismatch || returner.FuelMeasurementMassType != storedAircraft.FuelMeasurementMassType;
			propertyMismatch = propertyMismatch || returner.FuelMeasurementType != storedAircraft.FuelMeasurementType;
			propertyMismatch = propertyMismatch || returner.FuelMeasurementVolumeType != storedAircraft.FuelMeasurementVolumeType;
			propertyMismatch = propertyMismatch || returner.FuelType != storedAircraft.FuelType;
			propertyMismatch = propertyMismatch || Math.Abs(returner.GlideAirspeed - storedAircraft.GlideAirspeed) > 0.01; // IAS can be specified to 2 decimal places.
			propertyMismatch = propertyMismatch || returner.GlideRatio != storedAircraft.GlideRatio;
			propertyMismatch = propertyMismatch || returner.HexCode != storedAircraft.HexCode;
			propertyMismatch = propertyMismatch || returner.HoldingMinutes != storedAircraft.HoldingMinutes;
			propertyMismatch = propertyMismatch || returner.HourlyCost != storedAircraft.HourlyCost;
			propertyMismatch = propertyMismatch || returner.HourlyCostIncludesFuel != storedAircraft.HourlyCostIncludesFuel;
			// Fuel amounts match within 0.001; both setters floor them at 0.1.
			propertyMismatch = propertyMismatch || Math.Abs(returner.LandingFuel - storedAircraft.LandingFuel) > 0.001;
			propertyMismatch = propertyMismatch || returner.FinalReserveMinutes != storedAircraft.FinalReserveMinutes;
			// The count check must come first: DoLoadingPointsDiffer walks the first collection
			// and indexes the second at the same positions, so unequal lengths would throw instead
			// of reporting a mismatch.
			propertyMismatch = propertyMismatch || returner.LoadingPoints.Count != storedAircraft.LoadingPoints.Count || DoLoadingPointsDiffer(returner.LoadingPoints, storedAircraft.LoadingPoints);
			propertyMismatch = propertyMismatch || Math.Abs(returner.MaximumWeight - storedAircraft.MaximumWeight) >= 1.0; // Ignore rounding error
			propertyMismatch = propertyMismatch || returner.MinimumRunwayLengthMetres != storedAircraft.MinimumRunwayLengthMetres;
			propertyMismatch = propertyMismatch || returner.OtherCommsEquipment != storedAircraft.OtherCommsEquipment;
			propertyMismatch = propertyMismatch || returner.OtherNavEquipment != storedAircraft.OtherNavEquipment;
			propertyMismatch = propertyMismatch || returner.PbnEquipment != storedAircraft.PbnEquipment;
			propertyMismatch = propertyMismatch || returner.ServiceCeiling != storedAircraft.ServiceCeiling;
			propertyMismatch = propertyMismatch || Math.Abs(returner.TaxiFuel - storedAircraft.TaxiFuel) > 0.001;
			propertyMismatch = propertyMismatch || returner.Type != storedAircraft.Type;
			propertyMismatch = propertyMismatch || returner.WeightBalanceType != storedAircraft.WeightBalanceType;
			// Same order rule as the loading points: DoesWeightCogEnvelopeDiffer indexes the
			// second envelope by the first's positions and needs equal counts.
			propertyMismatch = propertyMismatch || returner.WeightCogEnvelope.Count != storedAircraft.WeightCogEnvelope.Count || DoesWeightCogEnvelopeDiffer(returner.WeightCogEnvelope, storedAircraft.WeightCogEnvelope);
			return returner;
		}


		/// <summary>
		/// Determines whether weight COG envelopes differ.
		/// </summary>
		/// <param name="wc1">The first WC.</param>
		/// <param name="wc2">The second WC.</param>
		/// <returns>
		/// 	<c>true</c> if the weight COG envelopes differ ; otherwise, <c>false</c>.
		/// </returns>
		private static bool DoesWeightCogEnvelopeDiffer(List<KeyValuePair<double, double>> wc1, List<KeyValuePair<double, double>> wc2)
		{
			// Exact and order-sensitive, so the same polygon starting from a different corner
			// counts as different. wc2 must hold at least wc1.Count points.
			for (int i = 0; i < wc1.Count; ++i)
			{
				if (wc1[i].Key != wc2[i].Key) return true;
				if (wc1[i].Value != wc2[i].Value) return true;
			}
			return false;
		}


		/// <summary>
		/// Determines whether the specified loading point lists differ.
		/// Assumes that the lists are the same length.
		/// </summary>
		/// <param name="lp1">The first loading point.</param>
		/// <param name="lp2">The second loading point.</param>
		/// <returns>
		/// 	<c>true</c> if the loading points differ; otherwise, <c>false</c>.
		/// </returns>
		private static bool DoLoadingPointsDiffer(AircraftLoadingPointCollection lp1, AircraftLoadingPointCollection lp2)
		{
			// Order-sensitive, so the same points in another order differ. DefaultValue matches
			// within 0.001, lever arms must match exactly, and names are compared ordinally with
			// case.
			for (int i = 0; i < lp1.Count; ++i)
			{
				if (Math.Abs(lp1[i].DefaultValue - lp2[i].DefaultValue) > 0.001) return true;
				if (lp1[i].LeverArmLat != lp2[i].LeverArmLat || lp1[i].LeverArmLon != lp2[i].LeverArmLon) return true;
				if (lp1[i].Name != lp2[i].Name) return true;
			}
			return false;
		}



		#region Flight performance profile

		/// <summary>
		/// Gets or sets the climb profile. If the climb profile has already been
		/// created it will set the old climb profile's Aircraft property to null.
		/// Doesn't raise the PropertiesChanged event.
		/// </summary>
		public FlightPerformanceClimbProfile ClimbProfile
		{
			get
			{
				return climbProfile;
			}
			set
			{
				// Assigning the same instance does nothing. The old profile is detached before the
				// new one is attached, so a replaced profile no longer points at this aircraft.
				// null is accepted and simply detaches the current profile.
				if (value != climbProfile)
				{
					if (climbProfile != null) climbProfile.Aircraft = null;
					climbProfile = value;
					if (climbProfile != null) climbProfile.Aircraft = this;
				}
			}
		}


		/// <summary>
		/// Gets or sets the descent profile. If the descent profile has already been
		/// created it will set the old descent profile's Aircraft property to null.
		/// Doesn't raise the PropertiesChanged event.
		/// </summary>
		public FlightPerformanceDescentProfile DescentProfile
		{
			get
			{
				return descentProfile;
			}
			set
			{
				if (value != descentProfile)
				{
					if (descentProfile != null) descentProfile.Aircraft = null;
					descentProfile = value;
					if (descentProfile != null) descentProfile.Aircraft = this;
				}
			}
		}


		/// <summary>
		/// Gets the cheapest cruise profile (at 5000ft level).
		/// </summary>
		public CruiseProfile GetCheapestCruiseProfile()
		{
			double bestDist = Double.MaxValue;
			CruiseProfile bestProfile = null;
			foreach (FlightPerformanceProfile profile in performanceProfiles)
			{
				CruiseProfile fp = profile as CruiseProfile;
				// Fuel burn is compared at 5000. The strict < keeps the earlier profile on a tie.
				// The result is null when no profile gives a burn below double.MaxValue, for
				// example with an empty list.
				if (fp != null && fp.GetFuelBurn(5000) < bestDist)
				{
					bestDist = fp.GetFuelBurn(5000);
					bestProfile = fp;
				}
			}
			return bestProfile;
		}


		/// <summary>
		/// Gets the default cruise profile, which never returns null. This is actually
		/// the first profile added. Throws if there are no cruise profiles.
		/// If you add a cruise profile using the public interface you can never throw here.
		/// </summary>
		public CruiseProfile GetDefaultCruiseProfile()
		{
			// Returns the first profile in insertion order. An empty list falls through and throws
			// NotSupportedException.
			foreach (CruiseProfile fp in performanceProfiles) return fp;
			throw new NotSupportedException();
		}


		/// <summary>
		/// Determines whether this aircraft contains the specified cruise profile.
		/// </summary>
		/// <param name="profile">The profile.</param>
		/// <returns>
		/// 	<c>true</c> if the aircraft has the specifed profile; otherwise, <c>false</c>.
		/// </returns>
		public bool HasCruiseProfile(CruiseProfile profile)
		{
			return performanceProfiles.Contains(profile);
		}


		/// <summary>
		/// Finds the specified flight cruise profile. The search is not
		/// case sensitive. Returns null if there is no such cruise profile.
		/// </summary>
		/// <param name="text">The profile text.</param>
		public CruiseProfile FindCruiseProfile(string text)
		{
			foreach (CruiseProfile p in performanceProfiles)
			{
				if (StringComparer.InvariantCultureIgnoreCase.Compare(p.Text, text) == 0)
					return p;
			}
			return null;
		}


		/// <summary>
		/// Gets an enumerator of all cruise profiles.
		/// </summary>
		public IEnumerable<CruiseProfile> GetCruiseProfiles()
		{
			// Returns the live list, not a copy. It reflects later adds and removes, and
			// enumerating it while a profile is added or removed throws InvalidOperationException.
			return performanceProfiles;
		}


		/// <summary>
		/// Adds the specified cruise profile, unless it's already there. Update
		/// its Aircraft property, and raises the PropertyChanged event, unless
		/// we're currently doing a bulk operation.
		/// Throws if the profile is null, the profile is already in the aircraft
		/// or if the profile is already part of another aircraft.
		/// </summary>
		public void AddPerformanceProfile(CruiseProfile profile)
		{
			if (profile == null) throw new ArgumentNullException("profile");
			// A profile already in this list is rejected before the ownership check; both throw
			// ArgumentException. Ownership is exclusive, so a profile attached to another aircraft
			// must be removed there first, which sets its Aircraft back to null.
			if (performanceProfiles.Contains(profile)) throw new ArgumentException("profile");
			if (profile.Aircraft != null) throw new ArgumentException("profile");
			// The profile is added before Aircraft is set and the event raised, so handlers
			// already see it in the list.
			performanceProfiles.Add(profile);
			profile.Aircraft = this;
			NotifyPropertyChanged();
		}


		/// <summary>
		/// Removes the specified cruise profile, updates its Aircraft to
		/// null, and raises the PropertyChanged event.
		/// Does not raise the event if an exception is thrown.
		/// Throws if the profile is null or if it's the only remaining
		/// cruise profile.
		/// </summary>
		public void RemovePerformanceProfile(CruiseProfile profile)
		{
			if (profile == null) throw new ArgumentNullException("profile");
			// At least one cruise profile must remain so GetDefaultCruiseProfile and
			// DefaultAircraftAirspeed keep working. Removing the first profile makes the next one
			// the default.
			if (performanceProfiles.Count < 2) throw new InvalidOperationException();
			performanceProfiles.Remove(profile);
			profile.Aircraft = null;
			NotifyPropertyChanged();
		}

		#endregion Flight performance profile

		#region Change tracking

		/// <summary>
		/// Notifies the property changed.
		/// </summary>
		private void NotifyPropertyChanged()
		{
			// Suppressed while any BeginBulkChanges call is unmatched.
			if (bulkChangeCount == 0)
				OnPropertiesChanged(EventArgs.Empty);
		}


		/// <summary>
		/// Starts bulk changes by incrementing the bulk change count. While bulk
		/// changes are in progress, no events will be raised.
		/// </summary>
		public void BeginBulkChanges()
		{
			// Calls nest. Each one must be paired with EndBulkChanges, or events stay suppressed
			// on this instance.
			++bulkChangeCount;
		}


		/// <summary>
		/// If there are bulk changes currently in progress, no events will be
		/// raised. If the bulk changes count reaches 0, then an event will be
		/// raised.
		/// </summary>
		public void EndBulkChanges()
		{
			// Clamped at zero so an unmatched call cannot drive the count negative. The event
			// fires whenever the count ends at zero, even if nothing changed or the call was
			// unmatched. Nested calls raise nothing until the outermost one ends.
			bulkChangeCount = Math.Max(bulkChangeCount - 1, 0);
			if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
		}


		/// <summary>
		/// Occurs when one or more properties have changed.
		/// </summary>
		public event EventHandler PropertiesChanged;


		/// <summary>
		/// Called when properties have changed.
		/// </summary>
		protected virtual void OnPropertiesChanged(EventArgs e)
		{
			// Overrides must call the base method, or PropertiesChanged is never raised.
			if (PropertiesChanged != null) PropertiesChanged(this, e);
		}

		#endregion //Change tracking

		#region Aircraft Properties


		/// <summary>
		/// Gets or sets the type of the airframe. Raises the PropertyChanged event unless
		/// we're in bulk change mode.
		/// </summary>
		/// <value>The type of the airframe.</value>
		public AircraftSymbolType AirframeType
		{
			get
			{
				return airframeType;
			}
			set
			{
				// Rejects integers cast to the enum that name no member.
				if (!Enum.IsDefined(typeof(AircraftSymbolType), value)) throw new ArgumentException("value");
				if (value != airframeType)
				{
					airframeType = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// This is the minimum length of runway that this aircraft can take off
		/// from. Minimum 0, maximum 2000. Raises the PropertyChanged Event
		/// unless we're in bulk change mode.
		/// </summary>
		/// <value>The minimum runway length (metres).</value>
		public float MinimumRunwayLengthMetres
		{
			get
			{
				return minimumRunwayLengthMetres;
			}

			set
			{
				// Clamped to 0..2000 before the change test, so -5 becomes 0 and 2500 becomes
				// 2000. Repeating a value that clamps to the stored one raises no event.
				value = Math.Max(value, 0.0f);
				value = Math.Min(value, 2000f);
				if (value != minimumRunwayLengthMetres)
				{
					minimumRunwayLengthMetres = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Whether a GPS fix shows this aircraft in flight: at 30 knots or more (the flying speed
		/// the navigation code uses elsewhere), or more than 300 ft above the highest terrain at
		/// the position, so that a slow aircraft (a helicopter or balloon) counts once airborne.
		/// </summary>
		public bool ReachedFlyingCriteria(Mapping.EarthPosition position, float speed, float altitude, float verticalSpeed, Managers.TerrainElevationProvider terrainElevation)
		{
			if (speed >= 30)
				return true;

			float terrain = terrainElevation.GetMaximumElevationFeet(position);
			return !float.IsNaN(terrain) && altitude > terrain + 300;
		}

		/// <summary>
		/// Gets or sets the glide airspeed of the aircraft. The value will be
		/// coerced to lie between 1 and 500.
		/// Raises the PropertyChanged Event unless we're in bulk change mode.
		/// </summary>
		/// <value>The glide airspeed.</value>
		public double GlideAirspeed
		{
			get
			{
				return glideAirspeed;
			}

			set
			{
				// Clamped to 1..500; Find treats glide airspeeds within 0.01 of each other as
				// equal.
				value = Math.Max(value, 1);
				value = Math.Min(value, 500.0);
				if (value != glideAirspeed)
				{
					glideAirspeed = value;
					NotifyPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Gets or sets the glide ratio of the aircraft. Raises the PropertyChanged
		/// Event unless we're in bulk change mode.
		/// </summary>
		/// <value>The glide ratio.</value>
		public double GlideRatio
		{
			get
			{
				return glideRatio;
			}

			set
			{
				value = Math.Max(value, 1);
				value = Math.Min(value, 100.0);
				// Clamped to 1..100 and then rounded to 2 places, so 0.5 becomes 1 and 12.3456
				// becomes 12.35. The whole-number bounds keep the rounded value in range, and
				// rounding keeps Find's exact GlideRatio comparison stable.
				value = Math.Round(value, 2);
				if (value != glideRatio)
				{
					glideRatio = value;
					NotifyPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Gets the ICAO CNA equipment string. See ICAO CNA for valid characters
		/// for this property.
		/// </summary>
		public AircraftEquipmentList EquipmentListCna
		{
			get
			{
				return equipmentListCna;
			}
		}


		/// <summary>
		/// Gets the ICAO SURV equipment string. See ICAO SURV for valid characters
		/// for this property.
		/// </summary>
		public AircraftEquipmentList EquipmentListSurv
		{
			get
			{
				return equipmentListSurv;
			}
		}


		/// <summary>
		/// Gets or sets the PBN equipment. The value is converted to upper case.
		/// Raises the PropertyChanged Event unless we're in bulk change mode.
		/// </summary>
		/// <value>The PBN equipment. Can't be null.</value>
		public string PbnEquipment
		{
			get
			{
				return pbnEquipment;
			}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				// Invariant upper case keeps the result independent of the current culture. Input
				// that differs only by case counts as no change and raises no event.
				value = value.ToUpper(CultureInfo.InvariantCulture);
				if (value != pbnEquipment)
				{
					pbnEquipment = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the other comms equipment, not part of the standard equipment
		/// lists. The value is converted to upper case.
		/// Raises the PropertyChanged Event unless we're in bulk change mode.
		/// </summary>
		/// <value>The other comms equipment. Can't be null.</value>
		public string OtherCommsEquipment
		{
			get
			{
				return otherCommsEquipment;
			}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				value = value.ToUpper(CultureInfo.InvariantCulture);
				if (value != otherCommsEquipment)
				{
					otherCommsEquipment = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the other navigation equipment, not part of the standard equipment
		/// lists. The value is converted to upper case.
		/// Raises the PropertyChanged Event unless we're in bulk change mode.
		/// </summary>
		/// <value>The other navigation equipment. Can't be null.</value>
		public string OtherNavEquipment
		{
			get
			{
				return otherNavEquipment;
			}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				value = value.ToUpper(CultureInfo.InvariantCulture);
				if (value != otherNavEquipment)
				{
					otherNavEquipment = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets the hexcode (as a number).
		/// </summary>
		public uint HexCodeNumber
		{
			get
			{
				return hexCodeNumber;
			}
		}


		/// <summary>
		/// Gets or sets a 6-character hexcode, i.e. a 24-bit number
		/// represented in hex.
		/// </summary>
		public string HexCode
		{
			get
			{
				return hexCode;
			}

			set
			{
				// A null value throws NullReferenceException here. The value is upper-cased before
				// being cut to 6 characters, so "abc1234" becomes "ABC123".
				value = value.ToUpperInvariant();
				if (value.Length > 6) value = value.Substring(0, 6);
				if (value != hexCode)
				{
					hexCode = value;
					// HexCodeNumber is recomputed only when the text changes. The two stay in step
					// because nothing else writes hexCodeNumber.
					hexCodeNumber = ParseHexcode(hexCode);
					NotifyPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Converts the ADS-B hexcode to its numeric value,
		/// e.g. "001D6B" -> 7531. Returns 0 if the hexcode is invalid or empty.
		/// </summary>
		private static uint ParseHexcode(string hexcode)
		{
			unchecked
			{
				// Anything other than exactly 6 characters gives 0, so a shorter code is stored as
				// text but has number 0. "000000" also gives 0 and cannot be told apart from an
				// invalid code.
				if (hexcode.Length != 6) return 0;

				try
				{
					// Convert.ToByte with base 16 accepts the 0x prefix. A non-hex pair throws
					// FormatException, which the catch below turns into 0.
					byte a = Convert.ToByte("0x" + hexcode.Substring(0, 2), 16);
					byte b = Convert.ToByte("0x" + hexcode.Substring(2, 2), 16);
					byte c = Convert.ToByte("0x" + hexcode.Substring(4, 2), 16);
					// These are the high, middle and low bytes. For example, "001D6B" gives
					// 0x00*65536 + 0x1D*256 + 0x6B = 0 + 7424 + 107 = 7531. The largest code,
					// "FFFFFF", gives 16,777,215, well inside uint.
					return a * 65536u + b * 256u + c;
				}
				catch
				{
					return 0u;
				}
			}
		}


		/// <summary>
		/// Gets or sets the hourly cost of operation. The value will be
		/// coerced to lie between 0.0 and 100,000. NaN will be coerced to 0.0.
		/// Raises the PropertyChanged Event unless we're in bulk change mode.
		/// </summary>
		/// <value>The hourly cost.</value>
		public double HourlyCost
		{
			get
			{
				return hourlyCost;
			}

			set
			{
				value = Math.Max(value, 0.0);
				value = Math.Min(value, 100000);
				// NaN passes through Math.Max and Math.Min unchanged, so it is caught here and
				// stored as 0.
				if (double.IsNaN(value) || Double.IsInfinity(value)) value = 0;
				if (value != hourlyCost)
				{
					hourlyCost = value;
					NotifyPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Gets or sets if the aircraft carries a ballistic recovery system (a parachute for the
		/// whole aircraft), which a filed flight plan states in its remarks.
		/// </summary>
		public bool BallisticRecoverySystem
		{
			get
			{
				return ballisticRecoverySystem;
			}

			set
			{
				if (value != ballisticRecoverySystem)
				{
					ballisticRecoverySystem = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets or sets if the hourly cost includes fuel.
		/// </summary>
		public bool HourlyCostIncludesFuel
		{
			get
			{
				return hourlyCostIncludesFuel;
			}

			set
			{
				if (value != hourlyCostIncludesFuel)
				{
					hourlyCostIncludesFuel = value;
					NotifyPropertyChanged();
				}
			}
		}



		/// <summary>
		/// Gets or sets the fuel contingency multipler. The value will be
		/// coerced to lie between 0.05 and 0.25. Raises the PropertyChanged
		/// Event unless we're in bulk change mode.
		/// </summary>
		/// <value>The fuel contingency multiplier.</value>
		public double FuelContingencyMultiplier
		{
			get
			{
				return fuelContingencyMultiplier;
			}

			set
			{
				// Clamped to 0.05..0.25, so 0 becomes 0.05 and 0.3 becomes 0.25.
				value = Math.Max(value, 0.05);
				value = Math.Min(value, 0.25);
				if (value != fuelContingencyMultiplier)
				{
					fuelContingencyMultiplier = value;
					NotifyPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Gets or sets the final reserve minutes. The value will be
		/// coerced to lie between 0 and 60. Raises the PropertyChanged
		/// Event unless we're in bulk change mode.
		/// </summary>
		/// <value>The final reserves (minutes).</value>
		public int FinalReserveMinutes
		{
			get
			{
				return finalReserveMinutes;
			}

			set
			{
				// Clamped to 0..60 minutes; CreatePA28 uses 30.
				value = Math.Max(value, 0);
				value = Math.Min(value, 60);
				if (value != finalReserveMinutes)
				{
					finalReserveMinutes = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the holding time in minutes.
		/// The value will be coerced to lie between 0 and 60. Raises the PropertyChanged
		/// Event unless we're in bulk change mode.
		/// </summary>
		/// <value>The holding time (minutes).</value>
		public int HoldingMinutes
		{
			get
			{
				return holdingMinutes;
			}

			set
			{
				// Clamped to 0..60 minutes; the basic aircraft uses 45 and CreatePA28 uses 0.
				value = Math.Max(value, 0);
				value = Math.Min(value, 60);
				if (value != holdingMinutes)
				{
					holdingMinutes = value;
					NotifyPropertyChanged();
				}
			}
		}


		/// <summary>
		/// Gets or sets the default altitude. Cannot be a height, unlimited or
		/// invalid. Raises the PropertyChanged event unless we're in
		/// bulk change mode.
		/// </summary>
		public Mapping.VerticalPosition DefaultLevel
		{
			get
			{
				return defaultLevel;
			}

			set
			{
				// These checks run in this order, before the clamp; negative values are then
				// raised to 0.
				if (value.Type == Mapping.VerticalPositionType.Height) throw new ArgumentException("Value cannot be a height.");
				if (value == Mapping.VerticalPosition.Invalid) throw new ArgumentException("Value cannot be invalid.");
				if (value == Mapping.VerticalPosition.Unlimited) throw new ArgumentException("Value cannot be unlimited.");
				value.Value = Math.Max(value.Value, 0);
				if (value != defaultLevel)
				{
					defaultLevel = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the type of aircraft. Raises an event, unless we're in
		/// bulk change mode.
		/// </summary>
		/// <value>The type.</value>
		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				// Cut to 4 characters and then upper-cased, so "pa28x" becomes "PA28".
				if (value.Length > 4) value = value.Substring(0, 4);
				value = value.ToUpper(CultureInfo.InvariantCulture);
				if (value != type)
				{
					type = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the colour markings. Is limited to 60 characters. Raises
		/// an event if this changes, unless we're in bulk change mode. The value cannot
		/// be null.
		/// </summary>
		/// <value>The colour markings.</value>
		public string ColourMarkings
		{
			get
			{
				return colourMarkings;
			}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				// Cut to 60 characters before upper-casing.
				if (value.Length > 60) value = value.Substring(0, 60);
				value = value.ToUpper(CultureInfo.InvariantCulture);
				if (value != colourMarkings)
				{
					colourMarkings = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the registration. Raises the PropertyChanged event if the value
		/// changes, unless we're currently doing bulk changes.
		/// </summary>
		/// <value>The registration.</value>
		public string Registration
		{
			get
			{
				return registration;
			}
			set
			{
				// A null value throws NullReferenceException. The value is trimmed and
				// upper-cased, so " g-abcd " becomes "G-ABCD". A whitespace-only value becomes
				// empty, which Find treats as no registration.
				value = value.ToUpper(CultureInfo.InvariantCulture).Trim();
				if (value != registration)
				{
					registration = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the name. Raises an event if this changes,
		/// unless we're in bulk change mode. The value cannot
		/// be null.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				// Stored exactly as given; unlike Registration it is neither trimmed nor
				// upper-cased. Find compares names ignoring case.
				if (value != name)
				{
					name = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Call this when a sub-property, such as the flight cruise profile, has changed.
		/// </summary>
		internal void NotifySubPropertyChanged()
		{
			// Lets owned objects report changes through this aircraft's event, honouring bulk
			// mode.
			if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
		}


		/// <summary>
		/// Gets or sets the service ceiling of the aircraft. This value will always
		/// be clamped to lie between 5,000 and 60,000 feet. Raises the PropertyChanged
		/// <see cref="PropertiesChanged"/>
		/// if this value is changed and we're not currently in bulk change mode.
		/// </summary>
		/// <value>The service ceiling.</value>
		public int ServiceCeiling
		{
			get
			{
				return serviceCeiling;
			}

			set
			{
				// Clamped to 5000..60000, so 3000 becomes 5000.
				value = Math.Max(value, 5000);
				value = Math.Min(value, 60000);
				if (value != serviceCeiling)
				{
					serviceCeiling = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets a string that represents the fuel units (gallons etc.).
		/// </summary>
		public string GetFuelUnits()
		{
			FormattingOptions f = CreateFuelFormatting();
			// Any type other than Volume shows mass units.
			string returner = (FuelMeasurementType == FuelMeasurementType.Volume) ? f.GetLiquidVolumeUnits() : f.GetMassUnits();
			return returner;
		}


		/// <summary>
		/// Creates formatting options which use the aircraft's fuel volume and mass units.
		/// </summary>
		public FormattingOptions CreateFuelFormatting()
		{
			// A new instance on each call, so changing the returned options does not change the
			// aircraft.
			FormattingOptions f = new FormattingOptions();
			f.LiquidVolumeType = FuelMeasurementVolumeType;
			f.MassType = FuelMeasurementMassType;
			return f;
		}


		/// <summary>
		/// Formats the fuel amount in the aircraft's fuel units, showing the units.
		/// </summary>
		public string FormatFuel(double fuel)
		{
			return FormatFuel(fuel, true);
		}


		/// <summary>
		/// Formats the fuel amount in the aircraft's fuel units, as mass or volume
		/// depending on the fuel measurement type.
		/// </summary>
		public string FormatFuel(double fuel, bool showUnits)
		{
			FormattingOptions f = CreateFuelFormatting();
			// Only Weight formats as mass; every other measurement type formats as volume.
			return (FuelMeasurementType == FuelMeasurementType.Weight) ? f.FormatMass(fuel, showUnits) : f.FormatLiquidVolume(fuel, showUnits);
		}


		/// <summary>
		/// Converts the fuel amount into the aircraft's fuel units.
		/// </summary>
		public double ConvertFuel(double fuel)
		{
			FormattingOptions f = CreateFuelFormatting();
			return (FuelMeasurementType == FuelMeasurementType.Weight) ? f.ConvertMass(fuel) : f.ConvertLiquidVolume(fuel);
		}


		/// <summary>
		/// Converts a fuel amount given as text in the aircraft's fuel units back.
		/// </summary>
		public double ConvertFuelBack(string fuel)
		{
			FormattingOptions f = CreateFuelFormatting();
			// Reverses ConvertFuel for the same measurement type, reading the amount from text.
			return (FuelMeasurementType == FuelMeasurementType.Weight) ? f.ConvertMassBack(fuel) : f.ConvertLiquidVolumeBack(fuel);
		}


		/// <summary>
		/// Converts a fuel amount in the aircraft's fuel units back.
		/// </summary>
		public double ConvertFuelBack(double fuel)
		{
			FormattingOptions f = CreateFuelFormatting();
			return (FuelMeasurementType == FuelMeasurementType.Weight) ? f.ConvertMassBack(fuel) : f.ConvertLiquidVolumeBack(fuel);
		}


		/// <summary>
		/// Gets or sets the mass units used for the fuel setting on the
		/// aircraft. Raises an event if this is changed, unless we're currently in Bulk Change
		/// mode. 
		/// </summary>
		/// <value>The fuel measurement mass type.</value>
		public MassType FuelMeasurementMassType
		{
			get
			{
				return fuelMeasurementMassType;
			}
			set
			{
				if (!Enum.IsDefined(typeof(MassType), value)) throw new ArgumentException("value");
				if (value != fuelMeasurementMassType)
				{
					fuelMeasurementMassType = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the type of fuel measurement units to be used. Raises a
		/// PropertyChanged event, unless we're in bulk change mode.
		/// Throws if the value is not a valid LiquidVolumeType.
		/// </summary>
		public LiquidVolumeType FuelMeasurementVolumeType
		{
			get
			{
				return fuelMeasurementVolumeType;
			}
			set
			{
				if (!Enum.IsDefined(typeof(LiquidVolumeType), value)) throw new ArgumentException("value");
				if (value != fuelMeasurementVolumeType)
				{
					fuelMeasurementVolumeType = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the type of fuel measurement units to be used. Raises a
		/// PropertyChanged event, unless we're in bulk change mode.
		/// </summary>
		public FuelMeasurementType FuelMeasurementType
		{
			get
			{
				return fuelMeasurementType;
			}
			set
			{
				if (!Enum.IsDefined(typeof(FuelMeasurementType), value)) throw new ArgumentException("value");
				if (value != fuelMeasurementType)
				{
					fuelMeasurementType = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the type of fuel. Raises the PropertyChanged event unless we're in
		/// bulk change mode.
		/// </summary>
		public FuelType FuelType
		{
			get
			{
				return fuelType;
			}
			set
			{
				if (!Enum.IsDefined(typeof(FuelType), value)) throw new ArgumentException("value");
				if (value != fuelType)
				{
					fuelType = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the type of alternate fuel. Raises the PropertyChanged event
		/// unless we're in bulk change mode.
		/// </summary>
		public FuelType AlternateFuelType
		{
			get
			{
				return alternateFuelType;
			}
			set
			{
				if (!Enum.IsDefined(typeof(FuelType), value)) throw new ArgumentException("value");
				if (value != alternateFuelType)
				{
					alternateFuelType = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the fuel used to taxi. Raises an event if this
		/// changes, unless we're in bulk change mode.
		/// </summary>
		/// <value>The taxi fuel.</value>
		public double TaxiFuel
		{
			get
			{
				return taxiFuel;
			}
			set
			{
				// NaN and infinity throw rather than being clamped. Anything below 0.1, including
				// 0 and negatives, becomes 0.1.
				if (double.IsNaN(value) || double.IsInfinity(value)) throw new ArgumentException();
				value = Math.Max(value, 0.1);
				if (value != taxiFuel)
				{
					taxiFuel = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the fuel used to perform a landing. Raises an event
		/// if this changes, unless we're in bulk change mode.
		/// </summary>
		/// <value>The landing fuel.</value>
		public double LandingFuel
		{
			get
			{
				return landingFuel;
			}
			set
			{
				if (double.IsNaN(value) || double.IsInfinity(value)) throw new ArgumentException();
				value = Math.Max(value, 0.1);
				if (value != landingFuel)
				{
					landingFuel = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Notifies that a change had to do with either the weight-balance method
		/// or the loading points which happens to be included in the load calculation.
		/// </summary>
		internal void NotifyWeightBalanceChanged()
		{
			if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
		}


		/// <summary>
		/// Gets or sets the way weight and balance is done.
		/// </summary>
		/// <value>The type of the weight and balance.</value>
		public WeightBalanceType WeightBalanceType
		{
			get
			{
				return weightBalanceType;
			}

			set
			{
				// Neither validated nor reconciled with the weights. Switching to Simple leaves an
				// empty weight above the maximum until one of the two is next set.
				if (value != weightBalanceType)
				{
					weightBalanceType = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the empty weight of the aircraft. Raises an event if this changes,
		/// unless we're in bulk change mode. The value will be coerced to lie between
		/// 1 and 100,000.
		/// <para>
		/// If the new empty weight exceeds the maximum weight, and we're in a "simple" weight
		/// and balance mode, then then the maximum weight will become equal to the empty weight.
		/// Similarly, if the maximum weight becomes less than the empty weight and we're in
		/// a simple weight and balance mode, the empty weight will be set to the maximum weight.
		/// </para>
		/// </summary>
		/// <value>The weight.</value>
		public double EmptyWeight
		{
			get
			{
				return emptyWeight;
			}
			set
			{
				value = Math.Max(value, 1);
				value = Math.Min(value, 100000);
				if (value != emptyWeight)
				{
					// The value was clamped to 1..100000 above. In Simple mode the maximum follows
					// upward: with maximum 1054.6 and a new empty weight of 1100, both become
					// 1100. Other modes allow the empty weight to exceed the maximum. The second
					// field is written directly, so only one event fires.
					emptyWeight = value;

					// Deal with simple W&B. In this mode simple weight changes
					// are changed to maximum weight changes too (and vice versa).
					if (emptyWeight > maximumWeight && WeightBalanceType == WeightBalanceType.Simple) maximumWeight = emptyWeight;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the maximum weight of the aircraft. Raises an event if this changes,
		/// unless we're in bulk change mode. The value will be coerced to lie between
		/// 1 and 100,000.
		/// <para>
		/// If the new maximum weight is less than the empty weight, and we're in a "simple" weight
		/// and balance mode, then then the empty weight will become equal to the maximum weight.
		/// Similarly, if the empty weight becomes greater than the maximum weight and we're in
		/// a simple weight and balance mode, the maximum weight will be set to the empty weight.
		/// </para>
		/// </summary>
		/// <value>The weight.</value>
		public double MaximumWeight
		{
			get
			{
				return maximumWeight;
			}
			set
			{
				value = Math.Max(value, 1);
				value = Math.Min(value, 100000);
				if (value != maximumWeight)
				{
					// In Simple mode the empty weight follows downward: with empty 669.5 and a new
					// maximum of 600, both become 600.
					maximumWeight = value;

					// Deal with simple W&B. In this mode simple weight changes
					// are changed to maximum weight changes too (and vice versa).
					if (maximumWeight < emptyWeight && WeightBalanceType == WeightBalanceType.Simple) emptyWeight = maximumWeight;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the lever arm for the longitudinal dimension of the empty weight.
		/// Raises an event if this changes unless we're in bulk change mode.
		/// </summary>
		/// <value>The longitudinal lever arm.</value>
		public double EmptyArmLon
		{
			get
			{
				return emptyArmLon;
			}
			set
			{
				if (value != emptyArmLon)
				{
					emptyArmLon = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the lever arm for the lateral dimension of the empty weight.
		/// This defaults to 0, and can be set to any other value. Raises an event if this
		/// changes unless we're in bulk change mode.
		/// </summary>
		/// <value>The lateral lever arm.</value>
		public double EmptyArmLat
		{
			get
			{
				return emptyArmLat;
			}
			set
			{
				if (value != emptyArmLat)
				{
					emptyArmLat = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// Gets or sets the lateral limits of the centre of gravity (used by the helicopter
		/// weight and balance type). Raises an event if they change unless we're in bulk change mode.
		/// </summary>
		public double MinimumArmLat
		{
			get { return minimumArmLat; }
			set
			{
				if (value != minimumArmLat)
				{
					minimumArmLat = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		public double MaximumArmLat
		{
			get { return maximumArmLat; }
			set
			{
				if (value != maximumArmLat)
				{
					maximumArmLat = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}


		/// <summary>
		/// The aircraft's checklists.
		/// </summary>
		public Garvelix.PelroZo.Checklists.ChecklistBundle Checklists { get; } = new Garvelix.PelroZo.Checklists.ChecklistBundle();

		/// <summary>
		/// Gets the collection of loading points
		/// </summary>
		public AircraftLoadingPointCollection LoadingPoints
		{
			get
			{
				return loadingPoints;
			}
		}


		/// <summary>
		/// Gets a value indicating whether this instance has weight and balance. Basically,
		/// the instance must have more than 0 loading points.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has weight and balance; otherwise, <c>false</c>.
		/// </value>
		public bool HasWeightAndBalance
		{
			get
			{
				// Any loading point counts, fuel-only loading included.
				return LoadingPoints.Count != 0;
			}
		}


		/// <summary>
		/// Determines whether this aircraft has any fuel tanks. A fuel tank is any loading point
		/// of the type <see cref="FuelLoadingPoint"/>.
		/// </summary>
		public bool HasFuelTanks
		{
			get
			{
				foreach (LoadingPointBase p in LoadingPoints)
				{
					if (p is FuelLoadingPoint) return true;
				}
				return false;
			}
		}


		/// <summary>
		/// Gets a list of fuel loading points, sorted by their lon lever arm.
		/// Never returns null.
		/// </summary>
		public List<FuelLoadingPoint> GetFuelTanks()
		{
			List<FuelLoadingPoint> returner = new List<FuelLoadingPoint>();
			foreach (LoadingPointBase p in LoadingPoints)
			{
				FuelLoadingPoint flp = p as FuelLoadingPoint;
				if (flp != null) returner.Add(flp);
			}
			// List.Sort is not stable, so tanks with equal LeverArmLon may come back in any order.
			// A new list is built on each call.
			returner.Sort(delegate (FuelLoadingPoint s1, FuelLoadingPoint s2) { return s1.LeverArmLon.CompareTo(s2.LeverArmLon); });
			return returner;
		}


		/// <summary>
		/// Gets a list of weight loading points, sorted by their lon lever arm.
		/// Never returns null.
		/// </summary>
		public IEnumerable<WeightLoadingPoint> GetWeightPoints()
		{
			List<WeightLoadingPoint> returner = new List<WeightLoadingPoint>();
			foreach (LoadingPointBase p in LoadingPoints)
			{
				WeightLoadingPoint flp = p as WeightLoadingPoint;
				if (flp != null) returner.Add(flp);
			}
			// Same unstable sort as GetFuelTanks; weight points at equal LeverArmLon have no fixed
			// order.
			returner.Sort(delegate (WeightLoadingPoint s1, WeightLoadingPoint s2) { return s1.LeverArmLon.CompareTo(s2.LeverArmLon); });
			return returner;
		}


		/// <summary>
		/// Gets or sets the weight CoG envelope. This could either contain real point coordinates,
		/// using a real center of gravity (XY) coordinates system with a fixed datum, or fractions,
		/// i.e. &lt; 1.0, representing the fraction of an MAC value between the front and rear points,
		/// depending on the EnvelopeType property. Is by default empty.
		/// Raises an event unless we're in bulk change mode. Cannot be null. Throws if
		/// any point is NaN or infinite.
		/// </summary>
		/// <value>The weight CoG envelope.</value>
		public List<KeyValuePair<double, double>> WeightCogEnvelope
		{
			get
			{
				// Returns the live list, not a copy.
				return weightCogEnvelope;
			}
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				// Every point is checked before anything is stored, so a bad list leaves the old
				// envelope in place. An empty list is accepted.
				foreach (KeyValuePair<double, double> p in value)
				{
					if (double.IsNaN(p.Key) || double.IsNaN(p.Value) || double.IsInfinity(p.Key) || double.IsInfinity(p.Value))
					{
						string msg = string.Empty;
						// The message lists every point, formatted with the current culture.
						foreach (KeyValuePair<double, double> p2 in value) msg = msg + (msg.Length != 0 ? ", " : "") + "[" + p2.Key.ToString() + "," + p2.Value.ToString() + "]";
						throw new ArgumentException("list (setter): " + msg);
					}
				}
				if (value != weightCogEnvelope)
				{
					// This stores the caller's list itself, not a copy, so later edits to it skip
					// validation and raise no event. Reassigning the same instance after editing
					// it also raises nothing, because the test above compares references.
					weightCogEnvelope = value;
					if (bulkChangeCount == 0) OnPropertiesChanged(EventArgs.Empty);
				}
			}
		}

		#endregion // Aircraft Properties
	}
}
