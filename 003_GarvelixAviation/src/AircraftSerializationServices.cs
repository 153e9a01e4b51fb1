/*
 * Writes an Aircraft to XML as one element and reads it back. The element's attributes hold the
 * scalar settings, and its child elements hold the climb, descent and cruise profiles, the loading
 * points and the checklists. SerializeAircraft writes the current layout, plus a derived MaxFuel
 * attribute and a repeated profile airspeed that older readers expect. DeserializeAircraft accepts
 * both current and older layouts, filling defaults or converting legacy attributes where needed.
 * Numbers are written and parsed with the invariant culture, so a file reads the same under any
 * locale. Reading needs the XmlReader on the aircraft element, and all property changes fall
 * between BeginBulkChanges and EndBulkChanges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Garvelix.Mapping;
using Garvelix.PelroZo.Checklists;

namespace Garvelix.Aviation;

#pragma warning disable 1591

/// <summary>
/// Provides documented implementation details for serializing the <see cref="Aircraft"/> type, which are not publicly exposed by that type. 
/// Any changes to these documented XML formats must be supported!
/// </summary>
/// <example>
/// <para>
/// As an example, assume that an aircraft profile is saved by a client using the implementation described here, and is written back to the user document folder as aircraft_01.xml.
/// If a new version of the client is released that produces a different document format, the client must be able to deserialize aircraft_01.xml written by an old version of the client without issue.
/// </para>
/// </example>
public static class AircraftSerializationServices {

	/// <summary>
	/// Derives the value written as MaxFuel: the capacity of the first FuelLoadingPoint in
	/// collection order. For points [Pilot, tank with capacity 150, tank with capacity 120] it
	/// returns 150.
	/// </summary>
	private static double GetLegacyMaxFuel(Aircraft aircraft) {
		foreach (LoadingPointBase lp in aircraft.LoadingPoints) {
			// Only the type decides the match; a weight point is skipped even if its name suggests
			// fuel.
			if (lp is FuelLoadingPoint fuelLp)
				return fuelLp.Capacity;
		}
		// Reached when the aircraft has no fuel point. Returning 1 rather than nothing means a
		// MaxFuel attribute is present in every file this class writes.
		return 1d;
	}

	/// <summary>
	/// Serializes an <see cref="Aircraft"/>. 
	/// </summary>
	/// <param name="aircraft"></param>
	/// <param name="writer"></param>
	/// <param name="nodeName"></param>
	public static void SerializeAircraft(Aircraft aircraft, XmlWriter writer, string nodeName) {
		// The caller picks the element name. DeserializeAircraft records whatever name it finds
		// and stops at the matching end tag, so any name reads back.
		writer.WriteStartElement(nodeName);
		writer.WriteAttributeString("AirframeType", aircraft.AirframeType.ToString());
		// f0 rounds to a whole number, so 799.6 metres is written as "800" and a fractional runway
		// length does not survive a save and load.
		writer.WriteAttributeString("MinimumRunwayLengthMetres", aircraft.MinimumRunwayLengthMetres.ToString("f0", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("Name", aircraft.Name);
		writer.WriteAttributeString("Registration", aircraft.Registration);
		writer.WriteAttributeString("HexCode", aircraft.HexCode);
		writer.WriteAttributeString("FuelType", aircraft.FuelType.ToString());
		writer.WriteAttributeString("AlternateFuelType", aircraft.AlternateFuelType.ToString());
		writer.WriteAttributeString("FuelMeasurementType", aircraft.FuelMeasurementType.ToString());
		writer.WriteAttributeString("FuelMeasurementVolumeType", aircraft.FuelMeasurementVolumeType.ToString());
		writer.WriteAttributeString("FuelMeasurementMassType", aircraft.FuelMeasurementMassType.ToString());
		// Fuel and weight quantities use f6 (six decimals), while lever arms, glide values and the
		// contingency multiplier use f2; a value such as 1.234 written with f2 loads back as 1.23.
		writer.WriteAttributeString("TaxiFuel", aircraft.TaxiFuel.ToString("f6", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("LandingFuel", aircraft.LandingFuel.ToString("f6", CultureInfo.InvariantCulture));
		// Integer fields use plain invariant ToString and are parsed back with int.Parse.
		writer.WriteAttributeString("FinalReserveMinutes", aircraft.FinalReserveMinutes.ToString(CultureInfo.InvariantCulture));
		// MaxFuel is not a property of the aircraft. The reader uses it only to size a plain
		// loading point named Fuel found in an older file.
		writer.WriteAttributeString("MaxFuel", GetLegacyMaxFuel(aircraft).ToString("f6", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("WeightBalanceType", aircraft.WeightBalanceType.ToString());
		writer.WriteAttributeString("EmptyWeight", aircraft.EmptyWeight.ToString("f6", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("MaximumWeight", aircraft.MaximumWeight.ToString("f6", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("EmptyArmLon", aircraft.EmptyArmLon.ToString("f2", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("EmptyArmLat", aircraft.EmptyArmLat.ToString("f2", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("MinimumArmLat", aircraft.MinimumArmLat.ToString("f2", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("MaximumArmLat", aircraft.MaximumArmLat.ToString("f2", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("Type", aircraft.Type);
		writer.WriteAttributeString("ColourMarkings", aircraft.ColourMarkings);
		writer.WriteAttributeString("ServiceCeiling", aircraft.ServiceCeiling.ToString(CultureInfo.InvariantCulture));

		// The equipment lists are written through their own ToString and read back by
		// AircraftEquipmentList.Parse, so the two formats must stay in step.
		writer.WriteAttributeString("Equipment1", aircraft.EquipmentListCna.ToString());
		writer.WriteAttributeString("Equipment2", aircraft.EquipmentListSurv.ToString());
		writer.WriteAttributeString("OtherCommsEquipment", aircraft.OtherCommsEquipment);
		writer.WriteAttributeString("OtherNavEquipment", aircraft.OtherNavEquipment);
		writer.WriteAttributeString("PbnEquipment", aircraft.PbnEquipment);
		writer.WriteAttributeString("FuelContingency", aircraft.FuelContingencyMultiplier.ToString("f2", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("HoldingMinutes", aircraft.HoldingMinutes.ToString(CultureInfo.InvariantCulture));
		writer.WriteAttributeString("HourlyCost", aircraft.HourlyCost.ToString(CultureInfo.InvariantCulture));
		writer.WriteAttributeString("HourlyCostIncludesFuel", aircraft.HourlyCostIncludesFuel.ToString(CultureInfo.InvariantCulture));
		writer.WriteAttributeString("BallisticRecoverySystem", aircraft.BallisticRecoverySystem.ToString(CultureInfo.InvariantCulture));
		writer.WriteAttributeString("GlideAirspeed", aircraft.GlideAirspeed.ToString("f2", CultureInfo.InvariantCulture));
		writer.WriteAttributeString("GlideRatio", aircraft.GlideRatio.ToString("f2", CultureInfo.InvariantCulture));
		// Levels use ToPlainString here and in cruise entries, and the reader turns them back with
		// VerticalPosition.Parse.
		writer.WriteAttributeString("DefaultLevel", aircraft.DefaultLevel.ToPlainString());
		writer.WriteAttributeString("EnvelopeType", aircraft.EnvelopeType.ToString());

		// Builds a flat comma list with two numbers per envelope point, key then value. Points
		// (10, 900) and (12.5, 1100) become "10.00,900.000000,12.50,1100.000000". An empty
		// envelope writes an empty string, which the reader skips.
		string envelope = string.Empty;
		foreach (KeyValuePair<double, double> data in aircraft.WeightCogEnvelope) {
			if (envelope.Length != 0)
				envelope += ",";
			envelope += data.Key.ToString("f2", CultureInfo.InvariantCulture) + "," + data.Value.ToString("f6", CultureInfo.InvariantCulture);
		}
		writer.WriteAttributeString("Envelope", envelope);

		// The braces only group the writes; each child element is closed by its own
		// WriteEndElement inside the block.
		writer.WriteStartElement("ClimbProfile"); {
			writer.WriteAttributeString("FpmSL", aircraft.ClimbProfile.FpmSeaLevel.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FpmSC", aircraft.ClimbProfile.FpmServiceCeiling.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("IndicatedAirspeed", aircraft.ClimbProfile.IndicatedAirspeed.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FuelBurnSL", aircraft.ClimbProfile.FuelBurnSeaLevel.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FuelBurnSC", aircraft.ClimbProfile.FuelBurnServiceCeiling.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}

		writer.WriteStartElement("DescentProfile"); {
			writer.WriteAttributeString("Fpm", aircraft.DescentProfile.Fpm.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("IndicatedAirspeed", aircraft.DescentProfile.IndicatedAirspeed.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FuelBurn", aircraft.DescentProfile.FuelBurn.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}

		writer.WriteStartElement("CruiseProfiles"); {
			foreach (CruiseProfile profile in aircraft.GetCruiseProfiles()) {
				writer.WriteStartElement("CruiseProfile");
				writer.WriteAttributeString("Name", profile.Text);
				writer.WriteAttributeString("AirspeedType", profile.AirspeedType.ToString());
				// The first entry's fuel burn and airspeed are repeated on the profile element, so
				// a reader that ignores Entry children still gets a one-point profile. The
				// airspeed goes out twice, as IndicatedAirspeed and as Airspeed, and AirspeedType
				// tells the reader which kind Airspeed holds.
				writer.WriteAttributeString("FuelBurn", profile.FirstEntry.FuelBurn.ToString("f6", CultureInfo.InvariantCulture));
				// For backward compatibility
				writer.WriteAttributeString("IndicatedAirspeed", profile.FirstEntry.Airspeed.ToString("f6", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("Airspeed", profile.FirstEntry.Airspeed.ToString("f6", CultureInfo.InvariantCulture));

				// Entries are written in the order the profile enumerates them, and the reader
				// rebuilds the profile from them in that same order.
				foreach (CruiseProfileEntry entry in profile.Entries) {
					writer.WriteStartElement("Entry");
					writer.WriteAttributeString("Level", entry.Level.ToPlainString());
					writer.WriteAttributeString("Airspeed", entry.Airspeed.ToString("f6", CultureInfo.InvariantCulture));
					writer.WriteAttributeString("FuelBurn", entry.FuelBurn.ToString("f6", CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		// The element name records the kind of point: FuelLoadingPoint elements also carry
		// Capacity and Unusable, and the reader picks the constructor from the name.
		writer.WriteStartElement("LoadingPoints"); {
			foreach (LoadingPointBase lp in aircraft.LoadingPoints) {
				FuelLoadingPoint fuelLp = lp as FuelLoadingPoint;
				writer.WriteStartElement(fuelLp != null ? "FuelLoadingPoint" : "LoadingPoint");
				writer.WriteAttributeString("Name", lp.Name);
				writer.WriteAttributeString("LeverArm", lp.LeverArmLon.ToString("f2", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("LeverArmLat", lp.LeverArmLat.ToString("f2", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("DefaultValue", lp.DefaultValue.ToString("f2", CultureInfo.InvariantCulture));
				if (fuelLp != null)
					writer.WriteAttributeString("Capacity", fuelLp.Capacity.ToString("f2", CultureInfo.InvariantCulture));
				if (fuelLp != null)
					writer.WriteAttributeString("Unusable", fuelLp.Unusable.ToString("f2", CultureInfo.InvariantCulture));
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		// Checklists nest as Checklist, then Section, then CheckItem. The reader attaches each
		// Section to the last Checklist seen and each CheckItem to the last Section, so it relies
		// on this document order.
		writer.WriteStartElement("Checklists"); {
			foreach (Checklist checklist in aircraft.Checklists) {
				writer.WriteStartElement("Checklist");
				writer.WriteAttributeString("Name", checklist.Name);
				writer.WriteAttributeString("FlightPhase", checklist.FlightPhase.ToString());
				foreach (ChecklistSection section in checklist.Sections) {
					writer.WriteStartElement("Section");
					writer.WriteAttributeString("Name", section.Name);
					// Header and footer are left out when null. GetAttribute then returns null on
					// reading, so a null text loads back as null rather than as an empty string.
					if (section.HeaderText != null)
						writer.WriteAttributeString("HeaderText", section.HeaderText);
					if (section.FooterText != null)
						writer.WriteAttributeString("FooterText", section.FooterText);
					writer.WriteAttributeString("AutoReset", section.AutoReset.ToString(CultureInfo.InvariantCulture));
					// Check items are the only kind of item a section holds.
					foreach (ChecklistCheckItem item in section.Items) {
						writer.WriteStartElement("CheckItem");
						writer.WriteAttributeString("Challenge", item.Challenge);
						writer.WriteAttributeString("Response", item.Response);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
		// Closes the element opened with nodeName, after every child element above.
		writer.WriteEndElement();
	}

	/// <summary>
	/// Deserializes an <see cref="Aircraft"/>. 
	/// </summary>
	/// <param name="reader"></param>
	public static Aircraft DeserializeAircraft(XmlReader reader) {
		// Only Name is read before the aircraft exists. The overload below applies every
		// attribute, Name included, and reads the children.
		Aircraft aircraft = Aircraft.CreateBasic(reader.GetAttribute("Name"));
		DeserializeAircraft(aircraft, reader);
		return aircraft;
	}

	/// <summary>
	/// Deserializes an <see cref="Aircraft"/>. 
	/// </summary>
	/// <param name="aircraft"></param>
	/// <param name="reader"></param>
	public static void DeserializeAircraft(Aircraft aircraft, XmlReader reader) {
		// The reader must sit on the aircraft element itself, because all scalar settings are read
		// from its attributes before the reader moves on.
		if (reader.NodeType != XmlNodeType.Element)
			throw new ArgumentException("File corrupt.");
		// Kept so the child loop below can stop at this element's end tag, whatever name the
		// caller used.
		string rootNode = reader.Name;

		// Opens the bulk-change bracket that EndBulkChanges closes after the last child element
		// has been read.
		aircraft.BeginBulkChanges();

		// With default for backwards compatibility:
		if (reader.GetAttribute("AirframeType") is not null)
			aircraft.AirframeType = (AircraftSymbolType)Enum.Parse(typeof(AircraftSymbolType), reader.GetAttribute("AirframeType")!, true);

		// With default for backwards compatibility:
		if (reader.GetAttribute("MinimumRunwayLengthMetres") is not null)
			aircraft.MinimumRunwayLengthMetres = float.Parse(reader.GetAttribute("MinimumRunwayLengthMetres")!, CultureInfo.InvariantCulture);

		// Name and Registration are read without a presence check and assigned as returned.
		aircraft.Name = reader.GetAttribute("Name")!;
		aircraft.Registration = reader.GetAttribute("Registration")!;

		if (reader.GetAttribute("HexCode") is not null)
			aircraft.HexCode = reader.GetAttribute("HexCode")!;

		// FuelType, TaxiFuel and EmptyWeight are required: when one is absent, GetAttribute yields
		// null and the parse call throws. Enum names here and below are matched without regard to
		// case.
		aircraft.FuelType = (FuelType)Enum.Parse(typeof(FuelType), reader.GetAttribute("FuelType")!, true);

		// With default for backwards compatibility:
		if (reader.GetAttribute("AlternateFuelType") is not null)
			aircraft.AlternateFuelType = (FuelType)Enum.Parse(typeof(FuelType), reader.GetAttribute("AlternateFuelType")!, true);

		// With default for backwards compatibility:
		if (reader.GetAttribute("FuelMeasurementType") is not null)
			aircraft.FuelMeasurementType = (FuelMeasurementType)Enum.Parse(typeof(FuelMeasurementType), reader.GetAttribute("FuelMeasurementType")!, true);

		// With default for backwards compatibility:
		if (reader.GetAttribute("FuelMeasurementVolumeType") is not null)
			aircraft.FuelMeasurementVolumeType = (LiquidVolumeType)Enum.Parse(typeof(LiquidVolumeType), reader.GetAttribute("FuelMeasurementVolumeType")!, true);

		// With default for backwards compatibility:
		if (reader.GetAttribute("FuelMeasurementMassType") is not null)
			aircraft.FuelMeasurementMassType = (MassType)Enum.Parse(typeof(MassType), reader.GetAttribute("FuelMeasurementMassType")!, true);

		// A missing WeightBalanceType resets the aircraft to Standard. Most other optional
		// attributes keep the aircraft's current value when missing.
		if (reader.GetAttribute("WeightBalanceType") is not null)
			aircraft.WeightBalanceType = (WeightBalanceType)Enum.Parse(typeof(WeightBalanceType), reader.GetAttribute("WeightBalanceType")!, true);
		else
			aircraft.WeightBalanceType = WeightBalanceType.Standard;

		aircraft.TaxiFuel = double.Parse(reader.GetAttribute("TaxiFuel")!, CultureInfo.InvariantCulture);

		// With default for backwards compatibility:
		if (reader.GetAttribute("LandingFuel") is not null)
			aircraft.LandingFuel = double.Parse(reader.GetAttribute("LandingFuel")!, CultureInfo.InvariantCulture);

		// With default for backwards compatibility:
		if (reader.GetAttribute("FinalReserveMinutes") is not null)
			aircraft.FinalReserveMinutes = int.Parse(reader.GetAttribute("FinalReserveMinutes")!, CultureInfo.InvariantCulture);

		// NaN marks MaxFuel as absent. It is used only when a plain LoadingPoint named Fuel
		// appears below, where NaN selects a capacity of 200.
		double legacyMaxFuel = double.NaN;
		if (reader.GetAttribute("MaxFuel") is not null)
			legacyMaxFuel = double.Parse(reader.GetAttribute("MaxFuel")!, CultureInfo.InvariantCulture);

		aircraft.EmptyWeight = double.Parse(reader.GetAttribute("EmptyWeight")!, CultureInfo.InvariantCulture);
		if (reader.GetAttribute("MaximumWeight") is not null)
			aircraft.MaximumWeight = double.Parse(reader.GetAttribute("MaximumWeight")!, CultureInfo.InvariantCulture);

		// Older files carry the empty longitudinal arm under CoG instead. If both attributes are
		// missing, the parse throws.
		if (reader.GetAttribute("EmptyArmLon") is not null)
			aircraft.EmptyArmLon = double.Parse(reader.GetAttribute("EmptyArmLon")!, CultureInfo.InvariantCulture);
		else
			aircraft.EmptyArmLon = double.Parse(reader.GetAttribute("CoG")!, CultureInfo.InvariantCulture); // Legacy file support

		// With default for backwards compatibility:
		if (reader.GetAttribute("EmptyArmLat") is not null)
			aircraft.EmptyArmLat = double.Parse(reader.GetAttribute("EmptyArmLat")!, CultureInfo.InvariantCulture);
		// Lateral limits are optional and keep the aircraft's current values when absent.
		if (reader.GetAttribute("MinimumArmLat") is not null)
			aircraft.MinimumArmLat = double.Parse(reader.GetAttribute("MinimumArmLat")!, CultureInfo.InvariantCulture);
		if (reader.GetAttribute("MaximumArmLat") is not null)
			aircraft.MaximumArmLat = double.Parse(reader.GetAttribute("MaximumArmLat")!, CultureInfo.InvariantCulture);

		// With default for backwards compatibility:
		if (reader.GetAttribute("Type") is not null)
			aircraft.Type = reader.GetAttribute("Type")!;

		// With default for backwards compatibility:
		if (reader.GetAttribute("ColourMarkings") is not null)
			aircraft.ColourMarkings = reader.GetAttribute("ColourMarkings")!;

		// With default for backwards compatibility:
		if (reader.GetAttribute("ServiceCeiling") is not null)
			aircraft.ServiceCeiling = int.Parse(reader.GetAttribute("ServiceCeiling")!, CultureInfo.InvariantCulture);

		// Parses into the aircraft's existing equipment lists and passes the category each list
		// belongs to.
		if (reader.GetAttribute("Equipment1") is not null)
			AircraftEquipmentList.Parse(aircraft.EquipmentListCna, reader.GetAttribute("Equipment1")!, AircraftEquipmentList.CommunicationNavigationApproach);
		if (reader.GetAttribute("Equipment2") is not null)
			AircraftEquipmentList.Parse(aircraft.EquipmentListSurv, reader.GetAttribute("Equipment2")!, AircraftEquipmentList.Surveillance);
		// OtherEquipment is an older name for the comms field. When a file has both,
		// OtherCommsEquipment is read second and wins.
		if (reader.GetAttribute("OtherEquipment") is not null)
			aircraft.OtherCommsEquipment = reader.GetAttribute("OtherEquipment")!;
		if (reader.GetAttribute("OtherCommsEquipment") is not null)
			aircraft.OtherCommsEquipment = reader.GetAttribute("OtherCommsEquipment")!;
		if (reader.GetAttribute("OtherNavEquipment") is not null)
			aircraft.OtherNavEquipment = reader.GetAttribute("OtherNavEquipment")!;
		if (reader.GetAttribute("PbnEquipment") is not null)
			aircraft.PbnEquipment = reader.GetAttribute("PbnEquipment")!;

		// With default for backwards compatibility:
		if (reader.GetAttribute("FuelContingency") is not null)
			aircraft.FuelContingencyMultiplier = double.Parse(reader.GetAttribute("FuelContingency")!, CultureInfo.InvariantCulture);
		// With default for backwards compatibility:
		if (reader.GetAttribute("HoldingMinutes") is not null)
			aircraft.HoldingMinutes = int.Parse(reader.GetAttribute("HoldingMinutes")!, CultureInfo.InvariantCulture);
		// With default for backwards compatibility:
		if (reader.GetAttribute("HourlyCost") is not null)
			aircraft.HourlyCost = double.Parse(reader.GetAttribute("HourlyCost")!, CultureInfo.InvariantCulture);
		// With default for backwards compatibility:
		if (reader.GetAttribute("HourlyCostIncludesFuel") is not null)
			aircraft.HourlyCostIncludesFuel = bool.Parse(reader.GetAttribute("HourlyCostIncludesFuel")!);
		// With default for backwards compatibility:
		if (reader.GetAttribute("BallisticRecoverySystem") is not null)
			aircraft.BallisticRecoverySystem = bool.Parse(reader.GetAttribute("BallisticRecoverySystem")!);

		// With default for backwards compatibility:
		if (reader.GetAttribute("GlideAirspeed") is not null) {
			// GlideAirspeed and GlideRatio go together: once GlideAirspeed is present, GlideRatio
			// is parsed with no check of its own.
			aircraft.GlideAirspeed = double.Parse(reader.GetAttribute("GlideAirspeed")!, CultureInfo.InvariantCulture);
			aircraft.GlideRatio = double.Parse(reader.GetAttribute("GlideRatio")!, CultureInfo.InvariantCulture);
		}

		// With default for backwards compatibility:
		if (reader.GetAttribute("DefaultLevel") is not null) {
			// Any failure to parse the level is ignored, and the aircraft keeps its current
			// DefaultLevel.
			try {
				aircraft.DefaultLevel = VerticalPosition.Parse(reader.GetAttribute("DefaultLevel")!);
			}
			catch { }
		}

		// With fallback for backwards compatibility:
		if (reader.GetAttribute("EnvelopeType") is { } envelopeTypeText
			&& Enum.TryParse(envelopeTypeText, out CGEnvelopeType envelopeType))
			aircraft.EnvelopeType = envelopeType;

		// Compatibility for Aircraft legacy versions (before the cruise profile entries).
		// 
		// Before, a single fuel burn was stored, so the legacy CruiseFuel attributes are used to create a CruiseProfile instance.

		if (reader.GetAttribute("CruiseFuel") is not null) {
			// Files with a single CruiseFuel value get one converted profile built from it.
			double cruiseFuel = double.Parse(reader.GetAttribute("CruiseFuel")!, CultureInfo.InvariantCulture);

			// Note: this old attribute is the cruise "IAS" as it always has been, as opposed to being filled by TAS when the Cruise* attributes are missing.
			double cruiseIas = reader.GetAttribute("DefaultSpeed") is not null ? double.Parse(reader.GetAttribute("DefaultSpeed")!, CultureInfo.InvariantCulture) : double.NaN;
			// A missing DefaultSpeed, or one that parses to NaN, falls back to an indicated cruise
			// speed of 100.
			if (double.IsNaN(cruiseIas))
				cruiseIas = 100d;

			// The converted profile has one entry at VerticalPosition.Altitude(1000), with the
			// speed as indicated airspeed.
			aircraft.AddPerformanceProfile(new CruiseProfile("Default Power", AirspeedType.Indicated, new CruiseProfileEntry[] { new CruiseProfileEntry(VerticalPosition.Altitude(1000), cruiseIas, cruiseFuel) }));
			// The list is copied after the addition, so this removes whichever profile
			// GetCruiseProfiles yields first at that point.
			aircraft.RemovePerformanceProfile(new List<CruiseProfile>(aircraft.GetCruiseProfiles())[0]);
		}

		// With default for backwards compatibility:
		if (!string.IsNullOrEmpty(reader.GetAttribute("Envelope"))) {
			// Any parse failure inside is rethrown with the raw attribute text as the message and
			// the original exception as inner.
			try {
				string[] pairs = reader.GetAttribute("Envelope")!.Split(',');
				List<KeyValuePair<double, double>> envelope = new List<KeyValuePair<double, double>>();
				// Steps two values at a time: the first of each pair becomes the key and the
				// second the value, as the writer laid them out. "10.00,900.000000" gives key 10
				// and value 900. With an odd count, pairs[i + 1] runs past the array, and the
				// catch below rethrows that failure.
				for (int i = 0; i < pairs.Length; i += 2) {
					double weight = double.Parse(pairs[i + 1], CultureInfo.InvariantCulture);
					double cog = double.Parse(pairs[i], CultureInfo.InvariantCulture);
					envelope.Add(new KeyValuePair<double, double>(cog, weight));
				}
				// Assigned only after every pair has parsed.
				aircraft.WeightCogEnvelope = envelope;
			}
			catch (Exception ex) {
				throw new Exception(reader.GetAttribute("Envelope"), ex);
			}
		}

		// Walks the nodes after the root's attributes. Each list branch below reads on to its own
		// end tag, so this loop resumes after the whole list.
		while (reader.Read()) {

			// Matching on the root's recorded name ends reading at the aircraft's own end tag.
			if (reader.NodeType == XmlNodeType.EndElement && reader.Name == rootNode) {
				break;
			}

			if (reader.NodeType == XmlNodeType.Element && reader.Name == "ClimbProfile") {
				double fpmSl = double.Parse(reader.GetAttribute("FpmSL")!, CultureInfo.InvariantCulture);
				double fpmSc = double.Parse(reader.GetAttribute("FpmSC")!, CultureInfo.InvariantCulture);
				double ias = double.Parse(reader.GetAttribute("IndicatedAirspeed")!, CultureInfo.InvariantCulture);
				double fuelBurnSl = double.Parse(reader.GetAttribute("FuelBurnSL")!, CultureInfo.InvariantCulture);
				// A zero or negative fuel burn is raised to 0.1: a stored 0 loads as 0.1, while
				// positive values pass through unchanged.
				fuelBurnSl = Math.Max(fuelBurnSl, 0.1); // Fix for case of null climb/descent fuel burn which previously went undetected.
				double fuelBurnSc = double.Parse(reader.GetAttribute("FuelBurnSC")!, CultureInfo.InvariantCulture);
				fuelBurnSc = Math.Max(fuelBurnSc, 0.1);
				// The constructor takes the airspeed before the climb rates, which is not the
				// attribute order; the descent constructor below takes fuel burn before fpm.
				aircraft.ClimbProfile = new FlightPerformanceClimbProfile(string.Empty, ias, fpmSl, fpmSc, fuelBurnSl, fuelBurnSc);
			}

			else if (reader.NodeType == XmlNodeType.Element && reader.Name == "DescentProfile") {
				double fpm = double.Parse(reader.GetAttribute("Fpm")!, CultureInfo.InvariantCulture);
				double ias = double.Parse(reader.GetAttribute("IndicatedAirspeed")!, CultureInfo.InvariantCulture);
				double fuelBurn = double.Parse(reader.GetAttribute("FuelBurn")!, CultureInfo.InvariantCulture);
				fuelBurn = Math.Max(fuelBurn, 0.1); // Fix for case of null climb/descent fuel burn which previously went undetected.
				aircraft.DescentProfile = new FlightPerformanceDescentProfile(string.Empty, ias, fuelBurn, fpm);
			}

			else if (reader.NodeType == XmlNodeType.Element && reader.Name == "CruiseProfiles" && !reader.IsEmptyElement) {

				// Snapshot of the profiles present before reading. They are removed only after the
				// file's profiles have been added, so the file's set replaces them.
				List<CruiseProfile> loadedProfiles = new List<CruiseProfile>(aircraft.GetCruiseProfiles());

				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "CruiseProfiles") {
						break;
					}

					if (reader.NodeType == XmlNodeType.Element && reader.Name == "CruiseProfile") {
						string name = reader.GetAttribute("Name")!;

						// New version serializes the airspeeds in a series of entries.
						// Legacy version stores single speed attributes (IndicatedAirspeed or Airspeed), so in this case these are translated into new profile objects.
						AirspeedType asType = AirspeedType.Indicated;
						// FuelBurn is required on every CruiseProfile element; it feeds the
						// one-entry profile built first.
						double fuelBurn = double.Parse(reader.GetAttribute("FuelBurn")!, CultureInfo.InvariantCulture);
						CruiseProfile loadedProfile;

						// A missing AirspeedType marks an older file whose speed is in
						// IndicatedAirspeed. In that case asType stays Indicated, and it is also
						// used for any Entry children.
						if (reader.GetAttribute("AirspeedType") == null) {
							// Before the AirspeedType attribute was introduced the only airspeed written was indicated.
							// After this attribute was introduced, the Airspeed attribute could be TAS or IAS, so a new attribute was required to retain the airspeed kind.
							double airspeed = double.Parse(reader.GetAttribute("IndicatedAirspeed")!, CultureInfo.InvariantCulture);
							loadedProfile = new CruiseProfile(name, AirspeedType.Indicated, new CruiseProfileEntry[] { new CruiseProfileEntry(VerticalPosition.Altitude(1000), airspeed, fuelBurn) });
							aircraft.AddPerformanceProfile(loadedProfile);
						}
						else {
							double airspeed = double.Parse(reader.GetAttribute("Airspeed")!, CultureInfo.InvariantCulture);
							asType = (AirspeedType)Enum.Parse(typeof(AirspeedType), reader.GetAttribute("AirspeedType")!, true);
							// Newer files give the kind explicitly and the speed under Airspeed.
							// Either way a one-entry profile at Altitude(1000) is added first.
							loadedProfile = new CruiseProfile(name, asType, new CruiseProfileEntry[] { new CruiseProfileEntry(VerticalPosition.Altitude(1000), airspeed, fuelBurn) });
							aircraft.AddPerformanceProfile(loadedProfile);
						}

						// When the element has Entry children, a full profile is built from them
						// and replaces the one-entry profile just added. An empty element keeps
						// the one-entry profile.
						if (!reader.IsEmptyElement) {
							List<CruiseProfileEntry> entries = new List<CruiseProfileEntry>();
							while (reader.Read()) {
								if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "CruiseProfile") {
									break;
								}
								if (reader.NodeType == XmlNodeType.Element && reader.Name == "Entry") {
									VerticalPosition level = VerticalPosition.Parse(reader.GetAttribute("Level")!);
									double airspeed = double.Parse(reader.GetAttribute("Airspeed")!, CultureInfo.InvariantCulture);
									// Reuses fuelBurn; the profile-level value has already gone
									// into the one-entry profile.
									fuelBurn = double.Parse(reader.GetAttribute("FuelBurn")!, CultureInfo.InvariantCulture);
									entries.Add(new CruiseProfileEntry(level, airspeed, fuelBurn));
								}
							}
							// The full profile is added before the one-entry profile is removed,
							// and both share the same name.
							aircraft.AddPerformanceProfile(new CruiseProfile(name, asType, entries.ToArray()));

							// Remove the loaded profile, which missed some entries in the collection.
							aircraft.RemovePerformanceProfile(loadedProfile);
						}
					}
				}

				// For an aircraft that starts with one default profile and a file holding Economy
				// and Fast, the aircraft holds default, Economy and Fast here, and ends with
				// Economy and Fast. With no CruiseProfile children, the earlier profiles are still
				// removed.
				foreach (CruiseProfile p in loadedProfiles)
					aircraft.RemovePerformanceProfile(p);
			}

			else if (reader.NodeType == XmlNodeType.Element && reader.Name == "LoadingPoints" && !reader.IsEmptyElement) {
				// Clear runs the collection's ClearItems, which detaches each old point. Each Add
				// below runs InsertItem, which attaches the new point to this aircraft and
				// notifies it.
				aircraft.LoadingPoints.Clear();
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LoadingPoints") {
						break;
					}
					if (reader.NodeType == XmlNodeType.Element && (reader.Name == "LoadingPoint" || reader.Name == "FuelLoadingPoint")) {
						string name = reader.GetAttribute("Name")!;
						double leverArmLon = double.Parse(reader.GetAttribute("LeverArm")!, CultureInfo.InvariantCulture);
						// LeverArm is required, while a missing LeverArmLat or DefaultValue
						// becomes 0.
						double leverArmLat = reader.GetAttribute("LeverArmLat") is not null ? double.Parse(reader.GetAttribute("LeverArmLat")!, CultureInfo.InvariantCulture) : 0; // with default, because previously unsupported lateral dimension
						double defaultValue = reader.GetAttribute("DefaultValue") is not null ? double.Parse(reader.GetAttribute("DefaultValue")!, CultureInfo.InvariantCulture) : 0; // with default, because previously unsupported default value
						// GetAttribute does not move the reader, so Name still names this element.
						// A plain LoadingPoint named exactly Fuel (case-sensitive) becomes a
						// FuelLoadingPoint with default value 100 and capacity MaxFuel, or 200
						// without MaxFuel, and its DefaultValue attribute is not used.
						if (reader.Name == "FuelLoadingPoint") {
							double capacity = double.Parse(reader.GetAttribute("Capacity")!, CultureInfo.InvariantCulture);
							// A missing Unusable becomes 0.
							double unusable = reader.GetAttribute("Unusable") is not null ? double.Parse(reader.GetAttribute("Unusable")!, CultureInfo.InvariantCulture) : 0;
							aircraft.LoadingPoints.Add(new FuelLoadingPoint(name, leverArmLon, leverArmLat, defaultValue, capacity, unusable));
						}
						else {
							// default when deserializing old files
							if (name == "Fuel")
								aircraft.LoadingPoints.Add(new FuelLoadingPoint(name, leverArmLon, leverArmLat, 100, double.IsNaN(legacyMaxFuel) ? 200 : legacyMaxFuel)); // default
							else
								aircraft.LoadingPoints.Add(new WeightLoadingPoint(name, leverArmLon, leverArmLat, defaultValue));
						}
					}
				}
			}

			else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Checklists") {
				// The checklists are replaced even by an empty element: the file holds none.
				aircraft.Checklists.Clear();
				// An empty element leaves the checklists cleared, and the outer loop moves to the
				// next node.
				if (reader.IsEmptyElement)
					continue;
				// Hold the most recent Checklist and Section, which later Section and CheckItem
				// elements attach to.
				Checklist checklist = null;
				ChecklistSection section = null;
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Checklists") {
						break;
					}
					if (reader.NodeType == XmlNodeType.Element && reader.Name == "Checklist") {
						// Name and FlightPhase are required, and the phase is matched without
						// regard to case.
						checklist = new Checklist(reader.GetAttribute("Name")!, (ChecklistFlightPhase)Enum.Parse(typeof(ChecklistFlightPhase), reader.GetAttribute("FlightPhase")!, true));
						aircraft.Checklists.AddChecklist(checklist);
					}
					else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Section") {
						section = new ChecklistSection(reader.GetAttribute("Name")!);
						section.HeaderText = reader.GetAttribute("HeaderText");
						section.FooterText = reader.GetAttribute("FooterText");
						// AutoReset is required; bool.Parse reads the "True" or "False" text the
						// writer produces.
						section.AutoReset = bool.Parse(reader.GetAttribute("AutoReset")!);
						checklist.AddSection(section);
					}
					else if (reader.NodeType == XmlNodeType.Element && reader.Name == "CheckItem") {
						// Challenge and Response are passed as read, with no presence check.
						section.AddItem(new ChecklistCheckItem(reader.GetAttribute("Challenge")!, reader.GetAttribute("Response")!));
					}
				}
			}
		}

		// Closes the bracket opened before any attribute was applied.
		aircraft.EndBulkChanges();
	}

}
