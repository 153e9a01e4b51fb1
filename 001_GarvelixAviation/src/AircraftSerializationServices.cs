/*
 * Writes an aircraft to XML and reads it back, and keeps the loading points attached to their
 * aircraft. SerializeAircraft puts one element with the scalar settings as attributes, then
 * ClimbProfile, DescentProfile, CruiseProfiles and LoadingPoints children. DeserializeAircraft
 * reads the same layout from the reader's current element, falls back from some older attribute
 * names and element shapes, and wraps its updates in BeginBulkChanges/EndBulkChanges. Numbers are
 * written and parsed with the invariant culture, so files use '.' as the decimal separator
 * whatever the machine locale. The collection class sets each point's Aircraft back-reference and
 * tells the owner about weight-and-balance changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public static class AircraftSerializationServices
	{
		/// <summary>
		/// Returns the Capacity of the first FuelLoadingPoint in list order, or 1.0 when there is
		/// none. The result is written as MaxFuel. On reading, MaxFuel is used only as the capacity
		/// of a plain LoadingPoint named "Fuel".
		/// </summary>
		private static double GetLegacyMaxFuel(Aircraft aircraft)
		{
			foreach (LoadingPointBase lp in aircraft.LoadingPoints)
			{
				FuelLoadingPoint fp = lp as FuelLoadingPoint;
				if (fp != null)
					return fp.Capacity;
			}
			return 1.0;
		}
	
		/// <summary>
		/// Writes one complete element named nodeName, so the writer must be at a point where an
		/// element is allowed. All attributes are written before the first child element starts,
		/// because XmlWriter cannot add attributes once a child is open.
		/// </summary>
		public static void SerializeAircraft(Aircraft aircraft, XmlWriter writer, string nodeName)
		{
			writer.WriteStartElement(nodeName);

			writer.WriteAttributeString("AirframeType", aircraft.AirframeType.ToString());
			// The value is cast to float and written with "f0", so it is rounded to whole metres:
			// 612.6 becomes "613".
			writer.WriteAttributeString("MinimumRunwayLengthMetres", ((float)aircraft.MinimumRunwayLengthMetres).ToString("f0", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Name", aircraft.Name);
			writer.WriteAttributeString("Registration", aircraft.Registration);
			writer.WriteAttributeString("HexCode", aircraft.HexCode);
			writer.WriteAttributeString("FuelType", aircraft.FuelType.ToString());
			writer.WriteAttributeString("AlternateFuelType", aircraft.AlternateFuelType.ToString());
			writer.WriteAttributeString("FuelMeasurementType", aircraft.FuelMeasurementType.ToString());
			writer.WriteAttributeString("FuelMeasurementVolumeType", aircraft.FuelMeasurementVolumeType.ToString());
			writer.WriteAttributeString("FuelMeasurementMassType", aircraft.FuelMeasurementMassType.ToString());
			// Fuel and weight figures use six decimals, and arms and the contingency multiplier
			// use two. A lever arm of 2.3456 is stored as "2.35", so precision beyond two places
			// is lost when reloaded.
			writer.WriteAttributeString("TaxiFuel", aircraft.TaxiFuel.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("LandingFuel", aircraft.LandingFuel.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("MaxFuel", GetLegacyMaxFuel(aircraft).ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("WeightBalanceType", aircraft.WeightBalanceType.ToString());
			writer.WriteAttributeString("EmptyWeight", aircraft.EmptyWeight.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("MaximumWeight", aircraft.MaximumWeight.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("EmptyArmLon", aircraft.EmptyArmLon.ToString("f2", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("EmptyArmLat", aircraft.EmptyArmLat.ToString("f2", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("Type", aircraft.Type);
			writer.WriteAttributeString("ColourMarkings", aircraft.ColourMarkings);
			writer.WriteAttributeString("ServiceCeiling", aircraft.ServiceCeiling.ToString(CultureInfo.InvariantCulture));
			
			// Equipment1 holds the CNA list and Equipment2 the surveillance list.
			// DeserializeAircraft maps the same attribute names back to the same lists.
			writer.WriteAttributeString("Equipment1", aircraft.EquipmentListCna.ToString());
			writer.WriteAttributeString("Equipment2", aircraft.EquipmentListSurv.ToString());
			
			writer.WriteAttributeString("OtherCommsEquipment", aircraft.OtherCommsEquipment);
			writer.WriteAttributeString("OtherNavEquipment", aircraft.OtherNavEquipment);
			writer.WriteAttributeString("PbnEquipment", aircraft.PbnEquipment);
			
			writer.WriteAttributeString("FuelContingency", aircraft.FuelContingencyMultiplier.ToString("f2", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("HoldingMinutes", aircraft.HoldingMinutes.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("HourlyCost", aircraft.HourlyCost.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("HourlyCostIncludesFuel", aircraft.HourlyCostIncludesFuel.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("GlideAirspeed", aircraft.GlideAirspeed.ToString("f2", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("GlideRatio", aircraft.GlideRatio.ToString("f2", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("DefaultLevel", aircraft.DefaultLevel.ToPlainString());
			writer.WriteAttributeString("EnvelopeType", aircraft.EnvelopeType.ToString());

			// The envelope is flattened into one comma list that alternates key (two decimals) and
			// value (six decimals). Pairs (1.5, 900) and (2.0, 1100) give
			// "1.50,900.000000,2.00,1100.000000". An empty envelope writes an empty string, which
			// the reader skips.
			string cogEnvelope = string.Empty;
			foreach (KeyValuePair<double, double> pair in aircraft.WeightCogEnvelope)
			{
				if (cogEnvelope.Length > 0)
					cogEnvelope += ",";
				cogEnvelope += pair.Key.ToString("f2", CultureInfo.InvariantCulture)+ "," + pair.Value.ToString("f6", CultureInfo.InvariantCulture);
			}
			writer.WriteAttributeString("Envelope", cogEnvelope);

			writer.WriteStartElement("ClimbProfile");
			writer.WriteAttributeString("FpmSL", aircraft.ClimbProfile.FpmSeaLevel.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FpmSC", aircraft.ClimbProfile.FpmServiceCeiling.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("IndicatedAirspeed", aircraft.ClimbProfile.IndicatedAirspeed.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FuelBurnSL", aircraft.ClimbProfile.FuelBurnSeaLevel.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FuelBurnSC", aircraft.ClimbProfile.FuelBurnServiceCeiling.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			writer.WriteStartElement("DescentProfile");
			writer.WriteAttributeString("Fpm", aircraft.DescentProfile.Fpm.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("IndicatedAirspeed", aircraft.DescentProfile.IndicatedAirspeed.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteAttributeString("FuelBurn", aircraft.DescentProfile.FuelBurn.ToString("f6", CultureInfo.InvariantCulture));
			writer.WriteEndElement();

			writer.WriteStartElement("CruiseProfiles");
			// The first entry's airspeed is written under both IndicatedAirspeed and Airspeed,
			// together with its FuelBurn. The reader needs these profile-level attributes to build
			// a provisional profile before it reaches the Entry children.
			foreach (CruiseProfile profile in aircraft.GetCruiseProfiles())
			{
				writer.WriteStartElement("CruiseProfile");
				writer.WriteAttributeString("Name", profile.Text);
				writer.WriteAttributeString("AirspeedType", profile.AirspeedType.ToString());
				writer.WriteAttributeString("FuelBurn", profile.FirstEntry.FuelBurn.ToString("f6", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("IndicatedAirspeed", profile.FirstEntry.Airspeed.ToString("f6", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("Airspeed", profile.FirstEntry.Airspeed.ToString("f6", CultureInfo.InvariantCulture));
				foreach (CruiseProfileEntry entry in profile.Entries)
				{
					writer.WriteStartElement("Entry");
					writer.WriteAttributeString("Level", entry.Level.ToPlainString());
					writer.WriteAttributeString("Airspeed", entry.Airspeed.ToString("f6", CultureInfo.InvariantCulture));
					writer.WriteAttributeString("FuelBurn", entry.FuelBurn.ToString("f6", CultureInfo.InvariantCulture));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteStartElement("LoadingPoints");
			foreach (LoadingPointBase p in aircraft.LoadingPoints)
			{
				FuelLoadingPoint fp = p as FuelLoadingPoint;
				// The element name is chosen from the runtime type. Only fuel points get a
				// Capacity attribute, and the reader uses the element name to decide which class
				// to build.
				writer.WriteStartElement(fp != null ? "FuelLoadingPoint" : "LoadingPoint");
				
				writer.WriteAttributeString("Name", p.Name);
				writer.WriteAttributeString("LeverArm", p.LeverArmLon.ToString("f2", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("LeverArmLat", p.LeverArmLat.ToString("f2", CultureInfo.InvariantCulture));
				writer.WriteAttributeString("DefaultValue", p.DefaultValue.ToString("f2", CultureInfo.InvariantCulture));

				if (fp != null)
				{
					writer.WriteAttributeString("Capacity", fp.Capacity.ToString("f2", CultureInfo.InvariantCulture));
				}
				
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteEndElement();
		}
	
		/// <summary>
		/// Creates a basic aircraft named from the Name attribute, then fills it in with the
		/// overload below. The reader must be positioned on the aircraft element.
		/// </summary>
		public static Aircraft DeserializeAircraft(XmlReader reader)
		{
			Aircraft ac = Aircraft.CreateBasic(reader.GetAttribute("Name"));
			DeserializeAircraft(ac, reader);
			return ac;
		}
		/// <summary>
		/// Attributes that are absent mostly leave the aircraft's current value unchanged.
		/// FuelType, TaxiFuel, EmptyWeight and the pair EmptyArmLon/CoG are parsed without a null
		/// check, so a missing one makes the parse throw. Enum attributes go through Enum.Parse
		/// with ignoreCase true, which throws on an unknown name.
		/// </summary>
		public static void DeserializeAircraft(Aircraft aircraft, XmlReader reader)
		{
			if (reader.NodeType != XmlNodeType.Element)
				throw new ArgumentException("File corrupt.");

			// The element's own name is remembered. The child loop stops at the first end tag with
			// this name.
			string endNodeName = reader.Name;

			// Paired with EndBulkChanges at the end of the method. If any parse throws in between,
			// that call is not reached.
			aircraft.BeginBulkChanges();
			if (reader.GetAttribute("AirframeType") != null)
				aircraft.AirframeType = (AircraftSymbolType)Enum.Parse(typeof(AircraftSymbolType), reader.GetAttribute("AirframeType"), true);
			if (reader.GetAttribute("MinimumRunwayLengthMetres") != null)
				aircraft.MinimumRunwayLengthMetres = float.Parse(reader.GetAttribute("MinimumRunwayLengthMetres"), CultureInfo.InvariantCulture);
			aircraft.Name = reader.GetAttribute("Name");
			aircraft.Registration = reader.GetAttribute("Registration");
			if (reader.GetAttribute("HexCode") != null)
				aircraft.HexCode = reader.GetAttribute("HexCode");
			aircraft.FuelType = (FuelType)Enum.Parse(typeof(FuelType), reader.GetAttribute("FuelType"), true);
			if (reader.GetAttribute("AlternateFuelType") != null)
				aircraft.AlternateFuelType = (FuelType)Enum.Parse(typeof(FuelType), reader.GetAttribute("AlternateFuelType"), true);
			if (reader.GetAttribute("FuelMeasurementType") != null)
				aircraft.FuelMeasurementType = (FuelMeasurementType)Enum.Parse(typeof(FuelMeasurementType), reader.GetAttribute("FuelMeasurementType"), true);
			if (reader.GetAttribute("FuelMeasurementVolumeType") != null)
				aircraft.FuelMeasurementVolumeType = (LiquidVolumeType)Enum.Parse(typeof(LiquidVolumeType), reader.GetAttribute("FuelMeasurementVolumeType"), true);
			if (reader.GetAttribute("FuelMeasurementMassType") != null)
				aircraft.FuelMeasurementMassType = (MassType)Enum.Parse(typeof(MassType), reader.GetAttribute("FuelMeasurementMassType"), true);
			// Unlike the other optional attributes, a missing WeightBalanceType does not keep the
			// old value; it resets to Standard.
			if (reader.GetAttribute("WeightBalanceType") != null)
				aircraft.WeightBalanceType = (WeightBalanceType)Enum.Parse(typeof(WeightBalanceType), reader.GetAttribute("WeightBalanceType"), true);
			else
				aircraft.WeightBalanceType = WeightBalanceType.Standard;
			aircraft.TaxiFuel = double.Parse(reader.GetAttribute("TaxiFuel"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("LandingFuel") != null)
				aircraft.LandingFuel = double.Parse(reader.GetAttribute("LandingFuel"), CultureInfo.InvariantCulture);
			// NaN marks "no MaxFuel attribute". Later it decides whether a legacy "Fuel" loading
			// point gets this capacity or 200.
			double legacyMaxFuel = double.NaN;
			if (reader.GetAttribute("MaxFuel") != null)
				legacyMaxFuel = double.Parse(reader.GetAttribute("MaxFuel"), CultureInfo.InvariantCulture);
			aircraft.EmptyWeight = double.Parse(reader.GetAttribute("EmptyWeight"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("MaximumWeight") != null)
				aircraft.MaximumWeight = double.Parse(reader.GetAttribute("MaximumWeight"), CultureInfo.InvariantCulture);
			// When EmptyArmLon is absent, the CoG attribute is used instead, and one of the two
			// must be present.
			if (reader.GetAttribute("EmptyArmLon") != null)
				aircraft.EmptyArmLon = double.Parse(reader.GetAttribute("EmptyArmLon"), CultureInfo.InvariantCulture);
			else
				aircraft.EmptyArmLon = double.Parse(reader.GetAttribute("CoG"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("EmptyArmLat") != null)
				aircraft.EmptyArmLat = double.Parse(reader.GetAttribute("EmptyArmLat"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("Type") != null)
				aircraft.Type = reader.GetAttribute("Type");
			if (reader.GetAttribute("ColourMarkings") != null)
				aircraft.ColourMarkings = reader.GetAttribute("ColourMarkings");
			if (reader.GetAttribute("ServiceCeiling") != null)
				aircraft.ServiceCeiling = Int32.Parse(reader.GetAttribute("ServiceCeiling"), CultureInfo.InvariantCulture);

			// These calls fill the aircraft's existing list objects rather than assigning new
			// ones.
			if (reader.GetAttribute("Equipment1") != null)
				AircraftEquipmentList.Parse(aircraft.EquipmentListCna, reader.GetAttribute("Equipment1"), AircraftEquipmentList.CommunicationNavigationApproach);
			if (reader.GetAttribute("Equipment2") != null)
				AircraftEquipmentList.Parse(aircraft.EquipmentListSurv, reader.GetAttribute("Equipment2"), AircraftEquipmentList.Surveillance);
			
			// OtherEquipment is read first, so OtherCommsEquipment overrides it when both appear.
			if (reader.GetAttribute("OtherEquipment") != null)
				aircraft.OtherCommsEquipment = reader.GetAttribute("OtherEquipment");
			if (reader.GetAttribute("OtherCommsEquipment") != null)
				aircraft.OtherCommsEquipment = reader.GetAttribute("OtherCommsEquipment");
			if (reader.GetAttribute("OtherNavEquipment") != null)
				aircraft.OtherNavEquipment = reader.GetAttribute("OtherNavEquipment");
			if (reader.GetAttribute("PbnEquipment") != null)
				aircraft.PbnEquipment = reader.GetAttribute("PbnEquipment");
			
			if (reader.GetAttribute("FuelContingency") != null)
				aircraft.FuelContingencyMultiplier = double.Parse(reader.GetAttribute("FuelContingency"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("HoldingMinutes") != null)
				aircraft.HoldingMinutes = Int32.Parse(reader.GetAttribute("HoldingMinutes"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("HourlyCost") != null)
				aircraft.HourlyCost = double.Parse(reader.GetAttribute("HourlyCost"), CultureInfo.InvariantCulture);
			if (reader.GetAttribute("HourlyCostIncludesFuel") != null)
				aircraft.HourlyCostIncludesFuel = Boolean.Parse(reader.GetAttribute("HourlyCostIncludesFuel"));
			// GlideRatio is read only inside this branch, and is then required: GlideAirspeed
			// without GlideRatio throws.
			if (reader.GetAttribute("GlideAirspeed") != null)
			{
				aircraft.GlideAirspeed = double.Parse(reader.GetAttribute("GlideAirspeed"), CultureInfo.InvariantCulture);
				aircraft.GlideRatio = double.Parse(reader.GetAttribute("GlideRatio"), CultureInfo.InvariantCulture);
			}
			if (reader.GetAttribute("DefaultLevel") != null)
			{
				// Any parse failure for DefaultLevel is swallowed, and the aircraft keeps its
				// previous level.
				try
				{
					aircraft.DefaultLevel = VerticalPosition.Parse(reader.GetAttribute("DefaultLevel"));
				}
				catch {}
			}
			CGEnvelopeType cgEnvelopeType;
			// Enum.TryParse without an ignoreCase argument is case-sensitive. An unrecognised
			// EnvelopeType leaves the current value instead of throwing as the other enums do.
			if (reader.GetAttribute("EnvelopeType") != null && Enum.TryParse<CGEnvelopeType>(reader.GetAttribute("EnvelopeType"), out cgEnvelopeType))
			{
				aircraft.EnvelopeType = cgEnvelopeType;
			}
			
			// Support legacy cruise fuel
			if (reader.GetAttribute("CruiseFuel") != null)
			{
				// An old single CruiseFuel value becomes a one-entry "Default Power"
				// indicated-airspeed profile at Altitude(1000). The speed comes from DefaultSpeed,
				// or is 100 when absent. After adding it, the code removes whichever profile
				// GetCruiseProfiles lists first at that moment.
				double fuel = double.Parse(reader.GetAttribute("CruiseFuel"), CultureInfo.InvariantCulture);
				double defaultSpeed = reader.GetAttribute("DefaultSpeed") != null ? double.Parse(reader.GetAttribute("DefaultSpeed"), CultureInfo.InvariantCulture) : double.NaN;
				if (Double.IsNaN(defaultSpeed))
					defaultSpeed = 100.0;

				aircraft.AddPerformanceProfile(new CruiseProfile("Default Power", AirspeedType.Indicated, new CruiseProfileEntry[] { new CruiseProfileEntry(VerticalPosition.Altitude(1000), defaultSpeed, fuel) }));
				
				// Remove the first existing profile
				aircraft.RemovePerformanceProfile(new List<CruiseProfile>(aircraft.GetCruiseProfiles())[0]);
			}

			if (!String.IsNullOrEmpty(reader.GetAttribute("Envelope")))
			{
				try
				{
					// Even indexes become keys and odd indexes become values. "1.50,900,2.00,1100"
					// gives (1.50, 900) and (2.00, 1100). An odd count runs past the array end on
					// the last pair. The envelope is replaced only if every number parses.
					// Otherwise the failure is rethrown with the raw attribute text as the message
					// and the original error as the inner exception.
					string[] nums = reader.GetAttribute("Envelope").Split(',');
					List<KeyValuePair<double, double>> newEnv = new List<KeyValuePair<double, double>>();
					for (int i = 0; i < nums.Length; i += 2)
					{
						double empty = double.Parse(nums[i + 1], CultureInfo.InvariantCulture);
						double airspeed = double.Parse(nums[i], CultureInfo.InvariantCulture);
						newEnv.Add(new KeyValuePair<double, double>(airspeed, empty));
					}
					aircraft.WeightCogEnvelope = newEnv;
				}
				catch (Exception ex)
				{
					throw new Exception(reader.GetAttribute("Envelope"), ex);
				}
			}
			
			// Each child element is handled by name. Unknown elements and text are read past
			// without effect.
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.EndElement && reader.Name == endNodeName)
					break;

				if (reader.NodeType == XmlNodeType.Element && reader.Name == "ClimbProfile")
				{
					double fpmSeaLevel = double.Parse(reader.GetAttribute("FpmSL"), CultureInfo.InvariantCulture);
					double fpmServiceCeiling = double.Parse(reader.GetAttribute("FpmSC"), CultureInfo.InvariantCulture);
					double indicatedAirspeed = double.Parse(reader.GetAttribute("IndicatedAirspeed"), CultureInfo.InvariantCulture);
					double fuelBurnSeaLevel = double.Parse(reader.GetAttribute("FuelBurnSL"), CultureInfo.InvariantCulture);
					// Climb fuel burns are clamped to at least 0.1, so a stored 0 loads as 0.1.
					// The descent branch applies the same floor to its fuel burn.
					fuelBurnSeaLevel = Math.Max(fuelBurnSeaLevel, 0.1);
					double fuelBurnServiceCeiling = double.Parse(reader.GetAttribute("FuelBurnSC"), CultureInfo.InvariantCulture);
					fuelBurnServiceCeiling = Math.Max(fuelBurnServiceCeiling, 0.1);

					aircraft.ClimbProfile = new FlightPerformanceClimbProfile(String.Empty, indicatedAirspeed, fpmSeaLevel, fpmServiceCeiling, fuelBurnSeaLevel, fuelBurnServiceCeiling);
				}
				else if (reader.NodeType == XmlNodeType.Element && reader.Name == "DescentProfile")
				{
					double fpm = double.Parse(reader.GetAttribute("Fpm"), CultureInfo.InvariantCulture);
					double indicatedAirspeed = double.Parse(reader.GetAttribute("IndicatedAirspeed"), CultureInfo.InvariantCulture);
					double fuelBurn = double.Parse(reader.GetAttribute("FuelBurn"), CultureInfo.InvariantCulture);
					fuelBurn = Math.Max(fuelBurn, 0.1);

					aircraft.DescentProfile = new FlightPerformanceDescentProfile(string.Empty, indicatedAirspeed, fuelBurn, fpm);
				}
				else if (reader.NodeType == XmlNodeType.Element && reader.Name == "CruiseProfiles" && !reader.IsEmptyElement)
				{
					// Snapshots the profiles present before reading. Once all new profiles have
					// been added, the old ones are removed, so the file's profiles replace them. A
					// non-empty CruiseProfiles element with no CruiseProfile children still
					// removes them all. A self-closing <CruiseProfiles/> skips this branch and
					// keeps them.
					List<CruiseProfile> oldProfiles = new List<CruiseProfile>(aircraft.GetCruiseProfiles());
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "CruiseProfiles")
							break;

						if (reader.NodeType == XmlNodeType.Element && reader.Name == "CruiseProfile")
						{
							// Builds and adds a provisional single-entry profile at Altitude(1000)
							// from the profile-level attributes. When AirspeedType is absent,
							// IndicatedAirspeed is used and the type is Indicated. FuelBurn is
							// required in both cases.
							string name = reader.GetAttribute("Name");
							AirspeedType airspeedType = AirspeedType.Indicated;
							double fuel = double.Parse(reader.GetAttribute("FuelBurn"), CultureInfo.InvariantCulture);
							CruiseProfile currentProfile;
							if (reader.GetAttribute("AirspeedType") == null)
							{
								double airspeed = double.Parse(reader.GetAttribute("IndicatedAirspeed"), CultureInfo.InvariantCulture);
								currentProfile = new CruiseProfile(name, AirspeedType.Indicated, new CruiseProfileEntry[] { new CruiseProfileEntry(VerticalPosition.Altitude(1000), airspeed, fuel) });
								aircraft.AddPerformanceProfile(currentProfile);
							}
							else
							{
								double airspeed = double.Parse(reader.GetAttribute("Airspeed"), CultureInfo.InvariantCulture);
								airspeedType = (AirspeedType)Enum.Parse(typeof(AirspeedType), reader.GetAttribute("AirspeedType"), true);
								currentProfile = new CruiseProfile(name, airspeedType, new CruiseProfileEntry[] { new CruiseProfileEntry(VerticalPosition.Altitude(1000), airspeed, fuel) });
								aircraft.AddPerformanceProfile(currentProfile);
							}
							
							// When the profile has Entry children, they are collected in order.
							// The full profile is added and the provisional one is removed. A
							// self-closing CruiseProfile keeps only the provisional entry.
							if (!reader.IsEmptyElement)
							{
								List<CruiseProfileEntry> entries = new List<CruiseProfileEntry>();
								while (reader.Read())
								{
									if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "CruiseProfile")
										break;

									if (reader.NodeType == XmlNodeType.Element && reader.Name == "Entry")
									{
										VerticalPosition level = VerticalPosition.Parse(reader.GetAttribute("Level"));
										double airspeed = double.Parse(reader.GetAttribute("Airspeed"), CultureInfo.InvariantCulture);
										fuel = double.Parse(reader.GetAttribute("FuelBurn"), CultureInfo.InvariantCulture);
										entries.Add(new CruiseProfileEntry(level, airspeed, fuel));
									}
								}
								aircraft.AddPerformanceProfile(new CruiseProfile(name, airspeedType, entries.ToArray()));
								aircraft.RemovePerformanceProfile(currentProfile);
							}
						}
					}

					foreach (CruiseProfile oldProfile in oldProfiles)
						aircraft.RemovePerformanceProfile(oldProfile);
				}
				else if (reader.NodeType == XmlNodeType.Element && reader.Name == "LoadingPoints" && !reader.IsEmptyElement)
				{
					// Clearing detaches every existing point through ClearItems before the file's
					// points are added. Points are then built one of three ways: a
					// FuelLoadingPoint with its stored Capacity, a legacy fuel point, or a
					// WeightLoadingPoint.
					aircraft.LoadingPoints.Clear();
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "LoadingPoints")
							break;

						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.Name == "LoadingPoint" || reader.Name == "FuelLoadingPoint")
							{
								string name = reader.GetAttribute("Name");
								double armLon = double.Parse(reader.GetAttribute("LeverArm"), CultureInfo.InvariantCulture);
								// LeverArmLat and DefaultValue default to 0 when absent; LeverArm
								// is required.
								double armLat = reader.GetAttribute("LeverArmLat") != null ? double.Parse(reader.GetAttribute("LeverArmLat"), CultureInfo.InvariantCulture) : 0;

								double val = reader.GetAttribute("DefaultValue") != null ? double.Parse(reader.GetAttribute("DefaultValue"), CultureInfo.InvariantCulture) : 0;

								if (reader.Name == "FuelLoadingPoint")
								{
									double cap = double.Parse(reader.GetAttribute("Capacity"), CultureInfo.InvariantCulture);
									
									aircraft.LoadingPoints.Add(new FuelLoadingPoint(name, armLon, armLat, val, cap));
								}
								else if (name == "Fuel")
								{
									// A plain LoadingPoint named exactly "Fuel" (case-sensitive)
									// is turned into a FuelLoadingPoint. Its default value is set
									// to 100, ignoring DefaultValue. Its capacity is the MaxFuel
									// attribute, or 200 when MaxFuel was absent.
									double capacity = double.IsNaN(legacyMaxFuel) ? 200 : legacyMaxFuel;
									
									aircraft.LoadingPoints.Add(new FuelLoadingPoint(name, armLon, armLat, 100, capacity));
								}
								else
								{
									aircraft.LoadingPoints.Add(new WeightLoadingPoint(name, armLon, armLat, val));
								}
							}
						}
					}
				}
			}
			// Closes the bulk-change block opened before the attributes were read.
			aircraft.EndBulkChanges();
		}
	}
	
	/// <summary>
	/// Keeps each point's Aircraft property pointing at the owning aircraft while it is in the
	/// list, and clears it on removal. Each insert, remove and clear calls the owner's
	/// NotifyWeightBalanceChanged.
	/// </summary>
	public class AircraftLoadingPointCollection : System.Collections.ObjectModel.Collection<LoadingPointBase>
	{
		Aircraft owner;
		internal AircraftLoadingPointCollection(Aircraft owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Returns the first point whose name matches ignoring case under the invariant culture, or
		/// null when none matches.
		/// </summary>
		public LoadingPointBase Find(string name)
		{
			foreach (LoadingPointBase p in this)
			{
				if (StringComparer.InvariantCultureIgnoreCase.Compare(name, p.Name) == 0)
					return p;
			}
			return null;
		}

		void OnCollectionChanged()
		{
			this.owner.NotifyWeightBalanceChanged();
		}

		/// <summary>
		/// Items are detached before base.ClearItems, because afterwards they can no longer be
		/// enumerated. A single notification follows the whole clear.
		/// </summary>
		protected override void ClearItems()
		{
			foreach (LoadingPointBase item in this)
				item.Aircraft = null;
			base.ClearItems();
			OnCollectionChanged();
		}

		protected override void InsertItem(int index, LoadingPointBase item)
		{
			// The item is inserted before its owner is set and before the notification is sent, so
			// the owner sees the list already containing it.
			base.InsertItem(index, item);
			item.Aircraft = owner;
			OnCollectionChanged();
		}

		protected override void RemoveItem(int index)
		{
			// The item is taken before removal, because afterwards the index refers to a different
			// element or to none.
			LoadingPointBase existingItem = this[index];
			base.RemoveItem(index);
			existingItem.Aircraft = null;
			OnCollectionChanged();
		}
	}
}
