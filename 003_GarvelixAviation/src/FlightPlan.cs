/*
 * Holds one flight plan as a set of checked, upper-cased fields and turns it into and out of
 * stored XML and AFTN message text. Each property setter checks its value, stores it and raises
 * Changed; a private deserializing flag set during Deserialize loosens a few of those checks.
 * IsComplete and IsCompleteAndReady run their checks in a fixed order and report the first one
 * that fails, and the FPL and SPL text builders print nothing but "Invalid Flightplan" until
 * IsComplete passes. The builders wrap their output to 69-character lines, while Parse goes the
 * other way and reads FPL text back into a partly filled plan. Static helpers pull keyword
 * sections such as DEP/ or PBN/ out of the Other text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation
{
    /// <summary>
    /// The four equipment objects are created in the constructor and exposed only through getters,
    /// so callers change them in place. All other state lives in the private fields behind the
    /// setters. Most setters reject bad input with an exception, but NumberOfAircraft clamps its
    /// value instead.
    /// </summary>
    public class FlightPlan
    {
        /// <summary>
        /// True only while Deserialize is filling a new plan, from just before its first setter
        /// call until just after its last. If a setter throws in between, the exception leaves
        /// Deserialize and the half-built plan is never returned, so the flag does not outlive that
        /// call.
        /// </summary>
        private bool deserializing;

        /// <summary>
        /// Each equipment object receives this plan. Because no setter for them exists, these are
        /// the instances that Deserialize fills and the formatters read.
        /// </summary>
        public FlightPlan() 
        {
            emergencyRadio = new EmergencyRadio(this);
            survivalEquipment = new SurvivalEquipment(this);
            lifeJackets = new LifeJackets(this);
            dinghies = new Dinghies(this);
        }

        /// <summary>
        /// Raised after every property setter stores its value, even when the new value equals the
        /// old one. AppendOther writes its field directly and raises nothing.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Protected internal and virtual, so a subclass can react to changes or suppress them.
        /// Plans built inside Deserialize and Parse are new objects that nobody has subscribed to
        /// yet, so the Changed calls made while filling them reach no handler.
        /// </summary>
        protected internal virtual void OnChanged(EventArgs e)
        {
            // With no subscribers the event field is null, and the call is skipped.
            if (Changed != null)
                Changed(this, e);
        }

        #region Properties

        private FlightRules flightRules = FlightRules.Vfr;

        public FlightRules FlightRules
        {
          get { return flightRules; }
          set {
              // Enum.IsDefined rejects integers cast to the enum that match no declared member;
              // for example (FlightRules)99 throws here rather than reaching FormatFlightRules
              // later.
              if (!Enum.IsDefined(typeof(FlightRules), value)) throw new ArgumentException("value");
              flightRules = value;
              OnChanged(EventArgs.Empty);
          }
        }
        
        private FlightType flightType = FlightType.General;

        public FlightType FlightType
        {
          get { return flightType; }
          set {
              if (!Enum.IsDefined(typeof(FlightType), value)) throw new ArgumentException("value");
              flightType = value;
              OnChanged(EventArgs.Empty);
          }
        }

        /// <summary>
        /// Starts empty, a value the setter itself would refuse; IsComplete reports it as missing
        /// until a real value is set.
        /// </summary>
        private string aircraftIdentification = string.Empty;

        public string AircraftIdentification
        {
          get { return aircraftIdentification; }
          // Length must be 1 to 7 and the characters letters or digits, and the value is stored
          // upper-cased; "gabcd" is stored as "GABCD". IsComplete additionally requires at least
          // three characters.
          set {
              if (value == null) throw new ArgumentNullException("value");
              if (value.Length > 7) throw new ArgumentException("Aircraft identification must be seven characters or fewer.");
              if (value.Length == 0) throw new ArgumentException("Aircraft identification must be specified.");
              // char.IsLetterOrDigit also accepts non-ASCII letters such as accented ones; those
              // pass here and are caught later by the character check in IsCompleteAndReady.
              if (ValueContainsNonLetterOrDigits(value)) throw new ArgumentException("Aircraft identification must contain only letters and digits.");
              aircraftIdentification = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        private int numberOfAircraft = 1;

        public int NumberOfAircraft
        {
          get { return numberOfAircraft; }
          set {
              // Out-of-range counts are clamped rather than rejected: 0 or -5 becomes 1 and 150
              // becomes 99. ToString prints the count only when it is above 1, and
              // IsCompleteAndReady then requires TYP/ in Other.
              value = Math.Max(value, 1);
              value = Math.Min(value, 99);
              numberOfAircraft = value;
              OnChanged(EventArgs.Empty);
          }
        }

        private string aircraftType = string.Empty;

        public string AircraftType
        {
          get { return aircraftType; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              // Two to four letters or digits, for example "C172". The value "ZZZZ" is accepted
              // here; IsCompleteAndReady then requires a TYP/ entry in Other.
              if (value.Length > 4 || value.Length < 2) throw new ArgumentException("Aircraft type must be between two and four characters.");
              if (ValueContainsNonLetterOrDigits(value)) throw new ArgumentException("Aircraft type must contain only letters and digits.");
              aircraftType = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        private WakeTurbulenceCategory wakeTurbulenceCategory = WakeTurbulenceCategory.Light;

        public WakeTurbulenceCategory WakeTurbulenceCategory
        {
          get { return wakeTurbulenceCategory; }
          set {
              if (!Enum.IsDefined(typeof(WakeTurbulenceCategory), value)) throw new ArgumentException("value");
              wakeTurbulenceCategory = value;
              OnChanged(EventArgs.Empty);
          }
        }

        /// <summary>
        /// May be left empty by the setter, since only the characters are checked; IsComplete
        /// reports an empty value as missing. IsCompleteAndReady looks for the letters Z, U and R
        /// in it to decide which Other keywords must be present.
        /// </summary>
        private string equipment1 = string.Empty;

        public string Equipment1
        {
          get { return equipment1; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              if (ValueContainsNonLetterOrDigits(value)) throw new ArgumentException("Equipment must contain only letters and digits.");
              equipment1 = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        /// <summary>
        /// Starts as "N" rather than empty, so a new plan passes the Equipment 2 check in
        /// IsComplete without further input.
        /// </summary>
        private string equipment2 = "N";

        public string Equipment2
        {
          get { return equipment2; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              if (ValueContainsNonLetterOrDigits(value)) throw new ArgumentException("Equipment must contain only letters and digits.");
              equipment2 = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        private string departureAerodromeIdentifier = string.Empty;

        public string DepartureAerodromeIdentifier
        {
          get { return departureAerodromeIdentifier; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              // Only the length is checked here, so "EG1X" is accepted; IsComplete later requires
              // four letters through IsValidIcaoIdentifierForFlightplanForm.
              if (value.Length != 4) throw new ArgumentException("Departure aerodrome identifier must be four characters.");
              departureAerodromeIdentifier = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        private string destinationAerodromeIdentifier = string.Empty;

        public string DestinationAerodromeIdentifier
        {
          get { return destinationAerodromeIdentifier; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              if (value.Length != 4) throw new ArgumentException("Destination aerodrome identifier must be four characters.");
              destinationAerodromeIdentifier = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        private string alternateAerodrome1Identifier = string.Empty;

        public string AlternateAerodrome1Identifier
        {
          get { return alternateAerodrome1Identifier; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              // Outside deserialization the value must be empty or four characters; while
              // deserializing any length is stored.
              if (value.Length != 0 && value.Length != 4 && !deserializing) throw new ArgumentException("Alternate aerodrome identifier must be four characters.");
              alternateAerodrome1Identifier = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        private string alternateAerodrome2Identifier = string.Empty;

        public string AlternateAerodrome2Identifier
        {
          get { return alternateAerodrome2Identifier; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              // Unlike the first alternate, this check stays in force while deserializing, so a
              // stored value of another length makes Deserialize throw.
              if (value.Length != 4 && value.Length != 0) throw new ArgumentException("Alternate aerodrome identifier must be four characters if specified.");
              alternateAerodrome2Identifier = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        /// <summary>
        /// Each new plan starts one hour after the moment it was constructed. Deserialize
        /// overwrites this value; Parse leaves it as it is.
        /// </summary>
        private DateTime departureTime = DateTime.SpecifyKind(DateTime.UtcNow.AddHours(1), DateTimeKind.Utc);

        public DateTime DepartureTime
        {
          get { return departureTime; }
          set {
              // Only the DateTime's Kind is checked, so a Local or Unspecified value throws even
              // if its clock reading is meant as UTC. Deserialize passes the result of
              // FromFileTimeUtc, which has Kind Utc.
              if (value.Kind != DateTimeKind.Utc) throw new ArgumentException("Departure time must be specified in UTC.");
              departureTime = value;
              OnChanged(EventArgs.Empty);
          }
        }

        private CruisingSpeedType cruisingSpeedType = CruisingSpeedType.Knots;

        public CruisingSpeedType CruisingSpeedType
        {
          get { return cruisingSpeedType; }
          set {
              if (!Enum.IsDefined(typeof(CruisingSpeedType), value)) throw new ArgumentException("value");
              cruisingSpeedType = value;
              OnChanged(EventArgs.Empty);
          }
        }

        private int cruisingSpeedValue = 0;

        public int CruisingSpeedValue
        {
          get { return cruisingSpeedValue; }
          set {
              // The range 0 to 9999 matches the four-digit "0000" format used in ToString. Zero is
              // accepted here but reported as missing by IsComplete.
              if (value < 0 || value > 9999) throw new IndexOutOfRangeException("Cruising speed " + value.ToString() + " is invalid.");
              cruisingSpeedValue = value;
              OnChanged(EventArgs.Empty);
          }
        }

        private CruisingLevelType cruisingLevelType = CruisingLevelType.Altitude;

        public CruisingLevelType CruisingLevelType
        {
          get { return cruisingLevelType; }
          set {
              if (!Enum.IsDefined(typeof(CruisingLevelType), value)) throw new ArgumentException("value");
              cruisingLevelType = value;
              OnChanged(EventArgs.Empty);
          }
        }

        private int cruisingLevelValue = 0;

        public int CruisingLevelValue
        {
          get { return cruisingLevelValue; }
          set {
              // ToString prints the level with the format "000", so 35 prints as "035" and values
              // of 1000 or more print four digits. IsCompleteAndReady rejects altitudes of 1000 or
              // more as being in the wrong units.
              if (value < 0 || value > 9999) throw new IndexOutOfRangeException("Cruising level is invalid.");
              cruisingLevelValue = value;
              OnChanged(EventArgs.Empty);
          }
        }

        private string route = string.Empty;

        public string Route
        {
          get { return route; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              // Only the CR LF pair is looked for, because ToString uses CR LF as its line
              // separator.
              if (value.IndexOf("\r\n") != -1) throw new ArgumentException("Route cannot contain newlines.");
              route = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        /// <summary>
        /// The zero default is below the setter's normal minimum of one minute, so IsComplete
        /// reports it as missing until a time is set.
        /// </summary>
        private TimeSpan estimatedEnrouteTime = TimeSpan.Zero;

        public TimeSpan EstimatedEnrouteTime
        {
          get { return estimatedEnrouteTime; }
          set {
              // Zero is rejected except while deserializing, so a saved plan with no enroute time
              // set can still be read back. The upper limit of 5999 minutes is 99 hours 59 minutes,
              // the most that fits in HHMM.
              if (value.TotalMinutes < (deserializing ? 0 : 1) || value.TotalMinutes > 5999) throw new ArgumentException("Estimated enroute time of " + value.ToString() + " is invalid.");
              estimatedEnrouteTime = value;
              OnChanged(EventArgs.Empty);
          }
        }

        private string other = string.Empty;

        public string Other
        {
          get { return other; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              if (value.IndexOf("\r\n") != -1) throw new ArgumentException("Other information cannot contain newlines.");
              // The comparison is made against the filtered, upper-cased copy, so input must
              // already be upper case and made only of AFTN characters. "rmk/test" fails because
              // MakeAftnFriendly returns "RMK/TEST", and "RMK/TEST!" fails because the '!' is
              // dropped.
              if (!deserializing && MakeAftnFriendly(value) != value) throw new ArgumentException("Other information cannot contain characters incompatible with the AFTN.");
              other = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        /// <summary>
        /// Builds a copy that keeps letters, digits, space, '/', '+', '.' and ',' and drops
        /// everything else, upper-casing what it keeps; "Dep/Near-Town!" becomes "DEP/NEARTOWN".
        /// Callers can use it to clean text before assigning Other. char.ToUpper without a culture
        /// uses the current culture.
        /// </summary>
        public static string MakeAftnFriendly(string value)
        {
            StringBuilder sb = new StringBuilder();
            for(int i = 0; i < value.Length; i++)
            {
                if (char.IsLetterOrDigit(value, i) || value[i] == ' ' || value[i] == '/' || value[i] == '+' || value[i] == '.' || value[i] == ',')  // Don't forget to update ContainsInvalidAftnCharacters below
                    sb.Append(char.ToUpper(value[i]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns true at the first character outside the same set that MakeAftnFriendly keeps.
        /// Case is not considered, so lowercase letters pass here, unlike the Other setter's
        /// comparison.
        /// </summary>
        private bool ContainsInvalidAftnCharacters(string value)
        {
            for(int i = 0; i < value.Length; i++)
            {
                if (char.IsLetterOrDigit(value, i) || value[i] == ' ' || value[i] == '/' || value[i] == '+' || value[i] == '.' || value[i] == ',')  // Don't forget to update MakeAftnFriendly above
                    continue;
                else
                    return true;
            }
            return false;
        }

        private TimeSpan endurance = TimeSpan.Zero;

        public TimeSpan Endurance
        {
          get { return endurance; }
          set {
              // Zero is accepted here, but IsComplete requires at least one minute. The upper
              // limit of 5999 minutes prints as "9959" through FormatTimeSpan. IsCompleteAndReady
              // also requires Endurance to be at least EstimatedEnrouteTime.
              if (value.TotalMinutes < 0) throw new ArgumentException("Endurance must be at least zero.");
              if (value.TotalMinutes > 5999) throw new ArgumentException("Endurance must be at most 99 hours.");
              endurance = value;
              OnChanged(EventArgs.Empty);
          }
        }

        private int personsOnBoard = 1;

        public int PersonsOnBoard
        {
          get { return personsOnBoard; }
          set {
              // The range 1 to 999 matches the "000" format used after P/ in the supplementary
              // text; 2 prints as "002".
              if (value < 1 || value > 999) throw new ArgumentException("Persons on board is invalid.");
              personsOnBoard = value;
              OnChanged(EventArgs.Empty);
          }
        }

        /// <summary>
        /// Assigned only in the constructor and never replaced, so a reference taken from the
        /// getter stays tied to this plan.
        /// </summary>
        EmergencyRadio emergencyRadio;

        public EmergencyRadio EmergencyRadio
        {
          get { return emergencyRadio; }
        }

        SurvivalEquipment survivalEquipment;

        public SurvivalEquipment SurvivalEquipment
        {
          get { return survivalEquipment; }
        }

        LifeJackets lifeJackets;

        public LifeJackets LifeJackets
        {
          get { return lifeJackets; }
        }

        Dinghies dinghies;

        public Dinghies Dinghies
        {
          get { return dinghies; }
        }

        private string aircraftColourAndMarkings = string.Empty;

        public string AircraftColourAndMarkings
        {
          get { return aircraftColourAndMarkings; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              // Outside deserialization the value may contain only AFTN characters and no '/',
              // even though MakeAftnFriendly would keep a '/'. ToSupplementaryInformationString
              // prints this value after "A/", and IsCompleteAndReady requires it to be non-empty.
              if (value.Length > 60) throw new ArgumentException("Aircraft colour and markings must be 60 characters or fewer.");
              if (value.IndexOf("\r\n") != -1) throw new ArgumentException("Aircraft colour and markings cannot contain newlines.");
              if (!deserializing && ContainsInvalidAftnCharacters(value)) throw new ArgumentException("Invalid characters encountered."); 
              if (!deserializing && value.IndexOf('/') != -1) throw new ArgumentException("Invalid characters encountered.");
              aircraftColourAndMarkings = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        private string remarks = string.Empty;

        public string Remarks
        {
          get { return remarks; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              // Unlike colour and markings, this text gets no AFTN character check in its setter;
              // only the character check in IsCompleteAndReady applies to it.
              if (value.Length > 55) throw new ArgumentException("Remarks must be 55 characters or fewer.");
              if (value.IndexOf("\r\n") != -1) throw new ArgumentException("Remarks cannot contain newlines.");
              remarks = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }

        private string pilotInCommand = string.Empty;

        public string PilotInCommand
        {
          get { return pilotInCommand; }
          set {
              if (value == null) throw new ArgumentNullException("value");
              // Printed after "C/" in the supplementary text; this setter does not restrict its
              // characters.
              if (value.Length > 45) throw new ArgumentException("Pilot in command must be 45 characters or fewer.");
              if (value.IndexOf("\r\n") != -1) throw new ArgumentException("Pilot in command cannot contain newlines.");
              pilotInCommand = value.ToUpper(CultureInfo.InvariantCulture);
              OnChanged(EventArgs.Empty);
          }
        }
        #endregion

        #region Handling of sections of the Other string

        /// <summary>
        /// Joins the new entry to any existing text with one space: with Other "DEP/FIELD",
        /// AppendOther("DEST", "FARM") gives "DEP/FIELD DEST/FARM". The field is written directly,
        /// so the Other setter's checks and upper-casing do not run and Changed is not raised.
        /// </summary>
        public void AppendOther(string key, string value)
        {
            if (other.Length != 0)
                other += " ";
            other += key + "/" + value;
        }

        #endregion

        #region Serialization of flight plans

        /// <summary>
        /// Every field is run through its setter, so each value is checked again. The deserializing
        /// flag relaxes only the first alternate's length, the enroute time's lower limit, Other's
        /// AFTN check and the character checks on colour and markings, so older saved data still
        /// loads. A missing attribute
        /// gives null, which most setters reject with an exception.
        /// </summary>
        public static FlightPlan Deserialize(string xml)
        {
            // IgnoreWhitespace drops whitespace-only nodes between elements. Attribute values,
            // including spaces inside Route or Other, are not affected by it.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            XmlReader reader = XmlReader.Create(new StringReader(xml), settings);
            // ReadToFollowing stops on the first element named exactly "Flightplan", matched
            // case-sensitively, at any depth. GetAttribute then reads that element's attributes.
            if (!reader.ReadToFollowing("Flightplan"))
                throw new ArgumentException("xml");
            FlightPlan result = new FlightPlan();
            // Set before the first setter call so that the relaxed checks apply to every field
            // read below.
            result.deserializing = true;
            result.FlightRules = ParseFlightRules(reader.GetAttribute("FlightRules"));
            result.FlightType = ParseFlightType(reader.GetAttribute("FlightType"));
            result.AircraftIdentification = reader.GetAttribute("AircraftIdentification");
            // A stored count outside 1 to 99 is clamped by the setter rather than rejected.
            result.NumberOfAircraft = int.Parse(reader.GetAttribute("NumberOfAircraft"), CultureInfo.InvariantCulture);
            result.AircraftType = reader.GetAttribute("AircraftType");
            result.WakeTurbulenceCategory = ParseWakeTurbulenceCategory(reader.GetAttribute("WakeTurbulenceCategory"));
            result.Equipment1 = reader.GetAttribute("Equipment1");
            result.Equipment2 = reader.GetAttribute("Equipment2");
            result.DepartureAerodromeIdentifier = reader.GetAttribute("DepartureAerodromeIdentifier");
            result.DestinationAerodromeIdentifier = reader.GetAttribute("DestinationAerodromeIdentifier");
            result.AlternateAerodrome1Identifier = reader.GetAttribute("AlternateAerodrome1Identifier");
            result.AlternateAerodrome2Identifier = reader.GetAttribute("AlternateAerodrome2Identifier");
            // The stored value is a Windows file time, a count of 100-nanosecond ticks since 1601
            // UTC, written as a decimal string. FromFileTimeUtc returns a DateTime with Kind Utc,
            // which the setter requires.
            result.DepartureTime = DateTime.FromFileTimeUtc(long.Parse(reader.GetAttribute("DepartureTime"), NumberStyles.Integer, CultureInfo.InvariantCulture));
            result.CruisingSpeedType = ParseCruisingSpeedType(reader.GetAttribute("CruisingSpeedType"));
            result.CruisingSpeedValue = int.Parse(reader.GetAttribute("CruisingSpeedValue"), CultureInfo.InvariantCulture);
            result.CruisingLevelType = ParseCruisingLevelType(reader.GetAttribute("CruisingLevelType"));
            result.CruisingLevelValue = int.Parse(reader.GetAttribute("CruisingLevelValue"), CultureInfo.InvariantCulture);
            result.Route = reader.GetAttribute("Route");
            // ParseTimeSpan expects at least four characters in HHMM form, as written by
            // FormatTimeSpan.
            result.EstimatedEnrouteTime = ParseTimeSpan(reader.GetAttribute("EstimatedEnrouteTime"));
            result.Other = reader.GetAttribute("Other");
            result.Endurance = ParseTimeSpan(reader.GetAttribute("Endurance"));
            result.PersonsOnBoard = int.Parse(reader.GetAttribute("PersonsOnBoard"));
            // These parsers only switch flags on. Letters missing from the stored string leave the
            // flags as they were on the objects the constructor created.
            ParseEmergencyRadio(result.EmergencyRadio, reader.GetAttribute("EmergencyRadio"));
            ParseSurvivalEquipment(result.SurvivalEquipment, reader.GetAttribute("SurvivalEquipment"));
            ParseLifeJackets(result.LifeJackets, reader.GetAttribute("LifeJackets"));
            ParseDinghies(result.Dinghies, reader.GetAttribute("Dinghies"));
            result.AircraftColourAndMarkings = reader.GetAttribute("AircraftColourAndMarkings");
            result.Remarks = reader.GetAttribute("Remarks");
            result.PilotInCommand = reader.GetAttribute("PilotInCommand");
            // Cleared after the last field so that later assignments made through the setters get
            // the full checks again.
            result.deserializing = false;
            return result;
        }

        /// <summary>
        /// Writes one Flightplan element with a fixed attribute for each field, using the same
        /// letter codes and HHMM form that Deserialize reads back.
        /// </summary>
        public string Serialize()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.Encoding = Encoding.UTF8;
                // The writer is created over a MemoryStream so that the bytes can be read back as
                // a string below; the XML declaration names the UTF-8 encoding set above.
                XmlWriter writer = XmlWriter.Create(ms, settings);
                writer.WriteStartDocument();
                writer.WriteStartElement("Flightplan");
                writer.WriteAttributeString("FlightRules", FormatFlightRules(FlightRules));
                writer.WriteAttributeString("FlightType", FormatFlightType(FlightType));
                writer.WriteAttributeString("AircraftIdentification", AircraftIdentification);
                writer.WriteAttributeString("NumberOfAircraft", NumberOfAircraft.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("AircraftType", AircraftType);
                writer.WriteAttributeString("WakeTurbulenceCategory", FormatWakeTurbulenceCategory(WakeTurbulenceCategory));
                writer.WriteAttributeString("Equipment1", Equipment1);
                writer.WriteAttributeString("Equipment2", Equipment2);
                writer.WriteAttributeString("DepartureAerodromeIdentifier", DepartureAerodromeIdentifier);
                writer.WriteAttributeString("DestinationAerodromeIdentifier", DestinationAerodromeIdentifier);
                writer.WriteAttributeString("AlternateAerodrome1Identifier", AlternateAerodrome1Identifier);
                writer.WriteAttributeString("AlternateAerodrome2Identifier", AlternateAerodrome2Identifier);
                writer.WriteAttributeString("DepartureTime", DepartureTime.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("CruisingSpeedType", FormatCruisingSpeedType(CruisingSpeedType));
                writer.WriteAttributeString("CruisingSpeedValue", CruisingSpeedValue.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("CruisingLevelType", FormatCruisingLevelType(CruisingLevelType));
                writer.WriteAttributeString("CruisingLevelValue", CruisingLevelValue.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Route", Route);
                writer.WriteAttributeString("EstimatedEnrouteTime", FormatTimeSpan(EstimatedEnrouteTime));
                writer.WriteAttributeString("Other", Other);
                writer.WriteAttributeString("Endurance", FormatTimeSpan(Endurance));
                writer.WriteAttributeString("PersonsOnBoard", PersonsOnBoard.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("EmergencyRadio", FormatEmergencyRadio(EmergencyRadio));
                writer.WriteAttributeString("SurvivalEquipment", FormatSurvivalEquipment(SurvivalEquipment));
                writer.WriteAttributeString("LifeJackets", FormatLifeJackets(LifeJackets));
                writer.WriteAttributeString("Dinghies", FormatDinghies(Dinghies));
                writer.WriteAttributeString("AircraftColourAndMarkings", AircraftColourAndMarkings);
                writer.WriteAttributeString("Remarks", Remarks);
                writer.WriteAttributeString("PilotInCommand", PilotInCommand);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                // The writer buffers its output, so it must be flushed before the stream is
                // rewound and read; without the flush the text read back could be incomplete.
                writer.Flush();
                // Rewinding is needed because the write left the position at the end of the
                // stream.
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamReader sr = new StreamReader(ms, Encoding.UTF8))
                    return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Expects at least four '/'-separated parts, number/capacity/cover/colour; fewer parts
        /// make the index lookups throw. "2/10/C/ORANGE" sets Number 2, Capacity 10, Cover true and
        /// Colour "ORANGE". A capacity that is not an integer, such as an empty part, leaves
        /// Capacity unchanged, and a colour containing '/' keeps only its first part.
        /// </summary>
        private static void ParseDinghies(Dinghies d, string value)
        {
            string[] items = value.Split('/');
            d.Number = int.Parse(items[0], CultureInfo.InvariantCulture);
            if (int.TryParse(items[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int capacity))
                d.Capacity = capacity;
            d.Cover = items[2] == "C";
            d.Colour = items[3];
        }

        private static string FormatDinghies(Dinghies d)
        {
            // Produces the four-part form ParseDinghies reads, with an empty third part when there
            // is no cover; two uncovered dinghies for 10 people in orange give "2/10//ORANGE". The
            // number and capacity are not padded here, unlike in ToSupplementaryInformationString.
            return d.Number.ToString(CultureInfo.InvariantCulture) + "/" + d.Capacity.ToString(CultureInfo.InvariantCulture) + "/" + (d.Cover ? "C" : "") + "/" + d.Colour;
        }

        /// <summary>
        /// Each flag is set if its letter appears anywhere in the string. FormatLifeJackets starts
        /// with "J/", so a value it wrote also switches General on; "J/LU" sets General, Light and
        /// Uhf.
        /// </summary>
        private static void ParseLifeJackets(LifeJackets j, string value)
        {
            if (value.IndexOf('J') != -1)
                j.General = true;
            if (value.IndexOf('L') != -1)
                j.Light = true;
            if (value.IndexOf('F') != -1)
                j.Fluorescent = true;
            if (value.IndexOf('U') != -1)
                j.Uhf = true;
            if (value.IndexOf('V') != -1)
                j.Vhf = true;
        }

        /// <summary>
        /// Writes nothing unless AreSpecified holds. Otherwise it writes "J/" followed by the
        /// letters L, F, U and V in that order for the flags that are set; Light and Vhf give
        /// "J/LV". General has no letter of its own and is implied by the "J/" prefix.
        /// </summary>
        private static string FormatLifeJackets(LifeJackets j)
        {
            string result = string.Empty;
            if (j.AreSpecified())
            {
                result += "J/";
                result += (j.Light ? "L" : string.Empty) + (j.Fluorescent ? "F" : string.Empty) + (j.Uhf ? "U" : string.Empty) + (j.Vhf ? "V" : string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Each letter anywhere in the string switches its flag on; "PM" sets Polar and Maritime.
        /// </summary>
        private static void ParseSurvivalEquipment(SurvivalEquipment e, string value)
        {
            if (value.IndexOf('P') != -1)
                e.Polar = true;
            if (value.IndexOf('D') != -1)
                e.Desert = true;
            if (value.IndexOf('M') != -1)
                e.Maritime = true;
            if (value.IndexOf('J') != -1)
                e.Jungle = true;
        }

        /// <summary>
        /// Letters come out in the fixed order P, D, M, J; Maritime and Jungle give "MJ".
        /// </summary>
        private static string FormatSurvivalEquipment(SurvivalEquipment e)
        {
            return (e.Polar ? "P" : string.Empty) + (e.Desert ? "D" : string.Empty) + (e.Maritime ? "M" : string.Empty) + (e.Jungle ? "J" : string.Empty);
        }

        /// <summary>
        /// Each letter anywhere in the string switches its flag on; "VE" sets Vhf and Elba.
        /// </summary>
        private static void ParseEmergencyRadio(EmergencyRadio e, string value)
        {
            if (value.IndexOf('U') != -1)
                e.Uhf = true;
            if (value.IndexOf('V') != -1)
                e.Vhf = true;
            if (value.IndexOf('E') != -1)
                e.Elba = true;
        }

        /// <summary>
        /// Letters come out in the fixed order U, V, E; an empty result means no radio and is left
        /// out of the supplementary text.
        /// </summary>
        private static string FormatEmergencyRadio(EmergencyRadio e)
        {
            return (e.Uhf ? "U" : string.Empty) + (e.Vhf ? "V" : string.Empty) + (e.Elba ? "E" : string.Empty);
        }

        /// <summary>
        /// The first two characters are read as hours and the next two as minutes: "0130" gives 1
        /// hour 30 minutes. The TimeSpan constructor carries extra minutes over, so "0075" gives 1
        /// hour 15 minutes. Strings shorter than four characters make Substring throw.
        /// </summary>
        public static TimeSpan ParseTimeSpan(string value)
        {
            int hours = int.Parse(value.Substring(0, 2), CultureInfo.InvariantCulture);
            int minutes = int.Parse(value.Substring(2, 2), CultureInfo.InvariantCulture);
            return new TimeSpan(hours, minutes, 0);
        }

        /// <summary>
        /// Seconds are truncated and the total is split into hours and minutes: 95 minutes gives
        /// "0135". The setters' 5999-minute cap gives "9959"; the hour part is always at least two
        /// digits.
        /// </summary>
        public static string FormatTimeSpan(TimeSpan time)
        {
            int totalMinutes = (int)(time.TotalMinutes);
            int hours = totalMinutes / 60;
            int minutes = totalMinutes % 60;
            return hours.ToString("00", CultureInfo.InvariantCulture) + minutes.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The inverse of FormatCruisingLevelType, letter for letter. Parse also calls it with the
        /// first level letter found in the speed-and-level group. Any other string, including null
        /// from a missing attribute, throws NotSupportedException.
        /// </summary>
        private static CruisingLevelType ParseCruisingLevelType(string value)
        {
            switch (value)
            {
                case "F":
                    return CruisingLevelType.FlightLevel;
                case "A":
                    return CruisingLevelType.Altitude;
                case "S":
                    return CruisingLevelType.StandardLevel;
                case "M":
                    return CruisingLevelType.Metric;
                case "V":
                    return CruisingLevelType.Vfr;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Must stay the exact inverse of ParseCruisingLevelType. ToString does not call it for Vfr
        /// and prints "VFR" instead.
        /// </summary>
        private static string FormatCruisingLevelType(CruisingLevelType cruisingLevelType)
        {
            switch (cruisingLevelType)
            {
                case CruisingLevelType.FlightLevel:
                    return "F";
                case CruisingLevelType.Altitude:
                    return "A";
                case CruisingLevelType.StandardLevel:
                    return "S";
                case CruisingLevelType.Metric:
                    return "M";
                case CruisingLevelType.Vfr:
                    return "V";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Maps N, M and K back to the speed types; any other string, including null, throws
        /// NotSupportedException.
        /// </summary>
        private static CruisingSpeedType ParseCruisingSpeedType(string value)
        {
            switch (value)
            {
                case "N":
                    return CruisingSpeedType.Knots;
                case "M":
                    return CruisingSpeedType.Mach;
                case "K":
                    return CruisingSpeedType.Kmph;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The letter written here comes before the four-digit speed in ToString: Knots at 100
        /// gives "N0100".
        /// </summary>
        private static string FormatCruisingSpeedType(CruisingSpeedType cruisingSpeedType)
        {
            switch (cruisingSpeedType)
            {
                case CruisingSpeedType.Knots:
                    return "N";
                case CruisingSpeedType.Mach:
                    return "M";
                case CruisingSpeedType.Kmph:
                    return "K";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The inverse of FormatWakeTurbulenceCategory; any other string throws
        /// NotSupportedException.
        /// </summary>
        private static WakeTurbulenceCategory ParseWakeTurbulenceCategory(string value)
        {
            switch (value)
            {
                case "L":
                    return WakeTurbulenceCategory.Light;
                case "M":
                    return WakeTurbulenceCategory.Medium;
                case "H":
                    return WakeTurbulenceCategory.Heavy;
                case "J":
                    return WakeTurbulenceCategory.Jumbo;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The letter follows the aircraft type and a '/' in ToString, as in "C172/L".
        /// </summary>
        private static string FormatWakeTurbulenceCategory(WakeTurbulenceCategory wakeTurbulenceCategory)
        {
            switch (wakeTurbulenceCategory)
            {
                case WakeTurbulenceCategory.Light:
                    return "L";
                case WakeTurbulenceCategory.Medium:
                    return "M";
                case WakeTurbulenceCategory.Heavy:
                    return "H";
                case WakeTurbulenceCategory.Jumbo:
                    return "J";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The inverse of FormatFlightType: Training is stored and printed as "X".
        /// </summary>
        private static FlightType ParseFlightType(string value)
        {
            switch (value)
            {
                case "S":
                    return FlightType.Scheduled;
                case "N":
                    return FlightType.NonScheduled;
                case "G":
                    return FlightType.General;
                case "M":
                    return FlightType.Military;
                case "X":
                    return FlightType.Training;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// This letter is printed directly after the flight rules letter on the FPL header line, as
        /// in "-VG".
        /// </summary>
        private static string FormatFlightType(FlightType flightType)
        {
            switch (flightType)
            {
                case FlightType.Scheduled:
                    return "S";
                case FlightType.NonScheduled:
                    return "N";
                case FlightType.General:
                    return "G";
                case FlightType.Military:
                    return "M";
                case FlightType.Training:
                    return "X";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Maps V, I, Y and Z back to the rule types; any other string throws
        /// NotSupportedException.
        /// </summary>
        private static FlightRules ParseFlightRules(string value)
        {
            switch (value)
            {
                case "V":
                    return FlightRules.Vfr;
                case "I":
                    return FlightRules.Ifr;
                case "Y":
                    return FlightRules.IfrToVfr;
                case "Z":
                    return FlightRules.VfrToIfr;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The letter printed first after the aircraft identification on the FPL header line.
        /// </summary>
        private static string FormatFlightRules(FlightRules flightRules)
        {
            switch (flightRules)
            {
                case FlightRules.Vfr:
                    return "V";
                case FlightRules.Ifr:
                    return "I";
                case FlightRules.IfrToVfr:
                    return "Y";
                case FlightRules.VfrToIfr:
                    return "Z";
                default:
                    throw new NotSupportedException();
            }
        }

        #endregion

        #region Handling of aircraft state

        /// <summary>
        /// For callers that need only the result; the message is discarded.
        /// </summary>
        public bool IsComplete()
        {
            string message;
            return IsComplete(out message);
        }

        /// <summary>
        /// Requires exactly four letters. char.IsLetter also accepts non-ASCII letters, and the
        /// placeholder "ZZZZ" passes.
        /// </summary>
        private static bool IsValidIcaoIdentifierForFlightplanForm(string identifier)
        {
            return identifier.Length == 4 && char.IsLetter(identifier, 0) && char.IsLetter(identifier, 1) && char.IsLetter(identifier, 2) && char.IsLetter(identifier, 3);
        }

        /// <summary>
        /// Checks the fields in a fixed order and reports only the first one that is missing,
        /// setting message to null when all pass. The alternates, persons on board and colour and
        /// markings are not checked here. The text builders refuse to output a plan that fails this
        /// test.
        /// </summary>
        public bool IsComplete(out string message)
        {
            if (AircraftIdentification.Length == 0)
            {
                message = "Aircraft Identification is missing.";
                return false;
            }
            if (AircraftIdentification.Length < 3)
            {
                message = "Aircraft Identification should be at least 3 characters.";
                return false;
            }
            if (AircraftType.Length == 0)
            {
                message = "Aircraft Type is missing.";
                return false;
            }
            if (Equipment1.Length == 0)
            {
                message = "Equipment 1 is missing.";
                return false;
            }
            if (Equipment2.Length == 0)
            {
                message = "Equipment 2 is missing.";
                return false;
            }
            if (!IsValidIcaoIdentifierForFlightplanForm(DepartureAerodromeIdentifier))
            {
                message = "Departure Aerodrome must be a four-letter ICAO identifier.";
                return false;
            }
            // DateTime equality compares ticks only. Since a new plan starts one hour after its
            // creation time, this message appears only if MinValue itself was assigned with Kind
            // Utc.
            if (DepartureTime == DateTime.MinValue)
            {
                message = "Departure Time is missing.";
                return false;
            }
            if (CruisingSpeedValue == 0)
            {
                message = "Cruising Speed is missing.";
                return false;
            }
            // A VFR level carries no number, so zero is accepted for it.
            if (CruisingLevelType != CruisingLevelType.Vfr && CruisingLevelValue == 0)
            {
                message = "Cruising Level is missing.";
                return false;
            }
            if (Route.Length == 0)
            {
                message = "Route is missing.";
                return false;
            }
            if (!IsValidIcaoIdentifierForFlightplanForm(DestinationAerodromeIdentifier))
            {
                message = "Destination Aerodrome must be a four-letter ICAO identifier.";
                return false;
            }
            if (EstimatedEnrouteTime.TotalMinutes < 1)
            {
                message = "Estimated Enroute Time is missing.";
                return false;
            }
            if (Endurance.TotalMinutes < 1)
            {
                message = "Endurance is missing.";
                return false;
            }
            message = null;
            return true;
        }

        /// <summary>
        /// Runs IsComplete first and then the checks below in order, returning the first failure.
        /// The departure-time window is measured against the clock at the time of the call, so a
        /// plan that passes now can fail later.
        /// </summary>
        public bool IsCompleteAndReady(out string message)
        {
            if (!IsComplete(out message))
                return false;
            // Only code points above '~' are tested, which catches accented and other non-ASCII
            // characters. Characters that pass IsLetterOrDigit in the setters are stopped here
            // instead.
            string checkforfunnycharacters = AircraftIdentification + AircraftType + Equipment1 + Equipment2 + DepartureAerodromeIdentifier + Route + DestinationAerodromeIdentifier +
                AlternateAerodrome1Identifier + AlternateAerodrome2Identifier + Remarks + Other + AircraftColourAndMarkings + PilotInCommand;
            for (int i = 0; i < checkforfunnycharacters.Length; i++)
            {
                if (checkforfunnycharacters[i] > '~')
                {
                    message = "The flightplan contains invalid characters. Check there are no accented or extended characters.";
                    return false;
                }
            }
            // Each ZZZZ placeholder must be paired with its keyword in Other. For departure and
            // destination the rule also runs the other way: a keyword without ZZZZ is refused. The
            // keywords are found by plain substring search anywhere in Other.
            if (DepartureAerodromeIdentifier == "ZZZZ" && Other.IndexOf("DEP/") == -1)
            {
                message = "Your departure aerodrome must be specified in the Extra Information box with the DEP/ keyword.";
                return false;
            }
            if (Other.IndexOf("DEP/") != -1 && DepartureAerodromeIdentifier != "ZZZZ")
            {
                message = "You have specified DEP information but your departure aerodrome is not set to ZZZZ.";
                return false;
            }
            if (DestinationAerodromeIdentifier == "ZZZZ" && Other.IndexOf("DEST/") == -1)
            {
                message = "Your destination aerodrome must be specified in the Extra Information box with the DEST/ keyword.";
                return false;
            }
            if (Other.IndexOf("DEST/") != -1 && DestinationAerodromeIdentifier != "ZZZZ")
            {
                message = "You have specified DEST information but your destination aerodrome is not set to ZZZZ.";
                return false;
            }
            // For the alternates the pairing is checked in one direction only: ZZZZ needs ALTN/ or
            // RALT/, but the keywords alone are not refused.
            if (AlternateAerodrome1Identifier == "ZZZZ" && Other.IndexOf("ALTN/") == -1)
            {
                message = "Your alternate aerodrome must be specified in the Extra Information box with the ALTN/ keyword.";
                return false;
            }
            if (AlternateAerodrome2Identifier == "ZZZZ" && Other.IndexOf("RALT/") == -1)
            {
                message = "Your alternate aerodrome must be specified in the Extra Information box with the RALT/ keyword.";
                return false;
            }
            if (NumberOfAircraft > 1 && Other.IndexOf("TYP/") == -1)
            {
                message = "The numbers and types of aircraft in the formation must be specified in the Extra Information box with the TYP/ keyword.";
                return false;
            }
            if (AircraftType == "ZZZZ" && Other.IndexOf("TYP/") == -1)
            {
                message = "Your aircraft type must be specified in the Extra Information box with the TYP/ keyword.";
                return false;
            }
            // A 'Z' in Equipment1 needs at least one of COM/, NAV/ or DAT/. COM/ in turn needs a
            // 'Z' or 'U' in Equipment1, NAV/ needs a 'Z', and an 'R' needs PBN/.
            if (Equipment1.IndexOf('Z') != -1 && Other.IndexOf("COM/") == -1 && Other.IndexOf("NAV/") == -1 && Other.IndexOf("DAT/") == -1)
            {
                message = "The additional equipment you have selected for your aircraft must be detailed in the Extra Information box with one of the COM/, NAV/ or DAT/ keywords. For example, \"NAV/IPAD WITH SKYDEMON\".";
                return false;
            }
            if (Other.IndexOf("COM/") != -1 && Equipment1.IndexOf('Z') == -1 && Equipment1.IndexOf('U') == -1)
            {
                message = "The additional communications equipment you have included in the Extra Information box must be mentioned in the aircraft equipment editor by selecting Additional Equipment.";
                return false;
            }
            if (Other.IndexOf("NAV/") != -1 && Equipment1.IndexOf('Z') == -1)
            {
                message = "The additional navigation equipment you have included in the Extra Information box must be mentioned in the aircraft equipment editor by selecting Additional Equipment.";
                return false;
            }
            if (Equipment1.IndexOf('R') != -1 && Other.IndexOf("PBN/") == -1)
            {
                message = "The performance-based navigation equipment you have selected for your aircraft must be detailed in the Extra Information box with the PBN keyword.";
                return false;
            }
            // The departure must fall between five minutes and five days after the current UTC
            // time. A departure exactly five minutes ahead passes, because only values earlier
            // than that are refused.
            if (DepartureTime < DateTime.UtcNow.AddMinutes(5) || DepartureTime > DateTime.UtcNow.AddDays(5))
            {
                message = "The departure time must be more than 5 minutes ahead but less than 5 days ahead.";
                return false;
            }
            // Altitudes are entered in hundreds of feet, so 3500 ft is 35 and prints as "A035"; a
            // value of 1000 or more is taken as entered in feet.
            if (CruisingLevelType == CruisingLevelType.Altitude && CruisingLevelValue >= 1000)
            {
                message = "You have selected a cruising altitude that appears not to be in the required units (hundreds of feet).";
                return false;
            }
            // ZZZZ is left out of this comparison, so an alternate and a destination that are both
            // ZZZZ are allowed.
            if (AlternateAerodrome1Identifier.Length != 0 && AlternateAerodrome1Identifier != "ZZZZ" && AlternateAerodrome1Identifier == DestinationAerodromeIdentifier)
            {
                message = "You cannot specify the same aerodrome as your alternate and your destination.";
                return false;
            }
            if (AlternateAerodrome2Identifier.Length != 0 && AlternateAerodrome2Identifier != "ZZZZ" && AlternateAerodrome2Identifier == DestinationAerodromeIdentifier)
            {
                message = "You cannot specify the same aerodrome as your alternate and your destination.";
                return false;
            }
            if (AircraftColourAndMarkings.Length == 0)
            {
                message = "Aircraft Colour and Markings is missing.";
                return false;
            }
            // GetItem18Section returns null when PBN/ is absent, and then the format check is
            // skipped. It also returns null when it cannot find a space before the next keyword,
            // which skips the check too.
            string pbn = GetItem18Section(Other, "PBN");
            if (pbn != null && !IsValidPbn(pbn))
            {
                message = "PBN data is not valid or correctly formatted. After PBN/ should only be indicators of navigation equipment.";
                return false;
            }
            // Both values are at least one minute here, because IsComplete has already passed.
            if (Endurance < EstimatedEnrouteTime)
            {
                message = "Your endurance is less than your estimated enroute time.";
                return false;
            }
            message = null;
            return true;
        }

        /// <summary>
        /// The text must be made of two-character codes from the list with no gaps: "B2D2" passes,
        /// while "B2D", "" and "b2" fail. Spaces are not skipped, so text returned by
        /// GetItem18Section with a trailing space, such as "B2D2 ", fails the odd-length test.
        /// </summary>
        public static bool IsValidPbn(string pbn)
        {
            string[] indicators = new string[] { "A1", "B1", "B2", "B3", "B4", "B5", "B6", "C1", "C2", "C3", "C4", "D1", "D2", "D3", "D4", "L1", "O1", "O2", "O3", "O4", "S1", "S2", "T1", "T2" };
            if (pbn.Length == 0 || pbn.Length % 2 == 1)
                return false;
            for (int i = 0; i < pbn.Length; i += 2)
            {
                string ind = pbn.Substring(i, 2);
                if (Array.IndexOf<string>(indicators, ind) == -1)
                    return false;
            }
            return true;
        }

        #endregion

        #region Handling of AFTN messages

        /// <summary>
        /// The new time must be UTC and fall on the same UTC date as DepartureTime, so a delay
        /// cannot move the flight to another day. The result is one line such as
        /// "(DLA-GABCD-EGKB1530-LFAT-DOF/" followed by the six-digit date and ")". It is not passed
        /// through EnsureLineLength.
        /// </summary>
        public string CreateDelayMessage(DateTime newDepartureTime)
        {
            if (newDepartureTime.Kind != DateTimeKind.Utc)
                throw new ArgumentException("newDepartureTime");
            if (newDepartureTime.Date != DepartureTime.Date)
                throw new ArgumentException("newDepartureTime");
            StringBuilder sb = new StringBuilder();
            sb.Append("(DLA-" + AircraftIdentification + "-" + DepartureAerodromeIdentifier + newDepartureTime.ToString("HHmm") + "-" + DestinationAerodromeIdentifier + "-");
            sb.Append("DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Uses the stored departure time for the time in the header.
        /// </summary>
        public string CreateCancelMessage()
        {
            return CreateCancelMessage(DepartureTime);
        }

        /// <summary>
        /// The parameter sets only the HHmm time after the departure aerodrome. DOF always comes
        /// from the stored DepartureTime, and unlike the other message builders this one does not
        /// check the parameter's Kind.
        /// </summary>
        public string CreateCancelMessage(DateTime departureTime)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(CNL-" + AircraftIdentification + "-" + DepartureAerodromeIdentifier + departureTime.ToString("HHmm") + "-" + DestinationAerodromeIdentifier + "-");
            sb.Append("DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the departure message with the actual time after the departure aerodrome and DOF
        /// from the stored DepartureTime. For a ZZZZ departure or destination, the matching text
        /// from Other is added on its own CR LF line.
        /// </summary>
        public string CreateDepartureMessage(DateTime actualDepartureTime)
        {
            if (actualDepartureTime.Kind != DateTimeKind.Utc)
                throw new ArgumentException("actualDepartureTime");
            StringBuilder sb = new StringBuilder();
            sb.Append("(DEP-" + AircraftIdentification + "-" + DepartureAerodromeIdentifier + actualDepartureTime.ToString("HHmm") + "-");
            sb.Append(DestinationAerodromeIdentifier + "-");
            sb.Append("DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
            if (DepartureAerodromeIdentifier == "ZZZZ")
            {
                string dep = GetOtherPart(Other, "DEP");
                // IsCompleteAndReady requires DEP/ in Other for a ZZZZ departure. A plan used here
                // without passing that check can reach this throw.
                if (dep == null)
                    throw new NotSupportedException();
                sb.Append("\r\nDEP/" + dep);
            }
            if (DestinationAerodromeIdentifier == "ZZZZ")
            {
                string dest = GetOtherPart(Other, "DEST");
                if (dest == null)
                    throw new NotSupportedException();
                sb.Append("\r\nDEST/" + dest);
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the text after the first "key/" found anywhere in other, stopping before the
        /// word that holds the next '/'. For "DEP/5123N00012W RMK/TEST" with key "DEP", the text
        /// after the key is cut at the '/' of RMK, giving "5123N00012W RMK", and then at the last
        /// space, giving "5123N00012W". Returns null when the key is absent.
        /// </summary>
        public static string GetOtherPart(string other, string otherKey)
        {
            int pos = other.IndexOf(otherKey + "/");
            if (pos != -1)
            {
                other = other.Substring(pos + otherKey.Length + 1).Trim();
                pos = other.IndexOf('/');
                // With no later keyword the whole remainder is kept: "DEP/FIELD NEAR TOWN" gives
                // "FIELD NEAR TOWN". If no space comes before the next '/', as in "DEP/ABC/DEF",
                // the text up to the slash is returned ("ABC").
                if (pos != -1)
                {
                    other = other.Substring(0, pos).Trim();
                    pos = other.LastIndexOfAny(new char[] { ' ', '\r', '\n' });
                    if (pos != -1)
                        other = other.Substring(0, pos).Trim();
                }
                return other;
            }
            return null;
        }

        /// <summary>
        /// The header repeats the stored departure time after the departure aerodrome. The arrival
        /// time goes after the destination, and DOF is the stored departure date.
        /// </summary>
        public string CreateArrivalMessage(DateTime arrivalTime)
        {
            if (arrivalTime.Kind != DateTimeKind.Utc)
                throw new ArgumentException("arrivalTime");
            StringBuilder sb = new StringBuilder();
            sb.Append("(ARR-" + AircraftIdentification + "-" + DepartureAerodromeIdentifier + DepartureTime.ToString("HHmm") + "-");
            sb.Append(DestinationAerodromeIdentifier + arrivalTime.ToString("HHmm") + "-");
            sb.Append("DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
            sb.Append(")");
            return sb.ToString();
        }

        #endregion

        #region To-string handling

        /// <summary>
        /// The plain FPL text, without the supplementary line; returns "Invalid Flightplan" when
        /// IsComplete fails.
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Prints the header, destination and Other lines of the FPL text, without the flight
        /// rules, aircraft, speed and route lines, and always adds the supplementary line. The
        /// aerodrome line starts the message directly, with no dash in front of it.
        /// </summary>
        public string ToSplString()
        {
            if (!IsComplete())
                return "Invalid Flightplan";
            StringBuilder sb = new StringBuilder();
            sb.Append("(SPL-" + AircraftIdentification + "-" + DepartureAerodromeIdentifier + DepartureTime.ToString("HHmm") + "\r\n");
            sb.Append("-" + DestinationAerodromeIdentifier + FormatTimeSpan(EstimatedEnrouteTime));
            if (AlternateAerodrome1Identifier.Length != 0)
                sb.Append(" " + AlternateAerodrome1Identifier);
            if (AlternateAerodrome2Identifier.Length != 0)
                sb.Append(" " + AlternateAerodrome2Identifier);
            sb.Append("\r\n");
            sb.Append("-" + Other);
            // DOF/ is added from DepartureTime only when Other has none, matched in any case, so a
            // date already given in Other is never repeated.
            if (Other.IndexOf("DOF/", StringComparison.InvariantCultureIgnoreCase) == -1)
                sb.Append(" DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
            sb.Append("\r\n");
            sb.Append(ToSupplementaryInformationString() + ")");
            return EnsureLineLength(sb.ToString());
        }

        /// <summary>
        /// Builds one dash-led line for each item group, joined with CR LF, and wraps the result
        /// with EnsureLineLength. The header might read "(FPL-GABCD-VG" and the aircraft line
        /// "-C172/L-SDFGY/S", or "-2C172/L-..." for a pair. The closing ')' goes on the last line.
        /// </summary>
        public string ToString(bool includeSupplementary)
        {
            if (!IsComplete())
                return "Invalid Flightplan";
            StringBuilder sb = new StringBuilder();
            sb.Append("(FPL-" + AircraftIdentification + "-" + FormatFlightRules(FlightRules) + FormatFlightType(FlightType) + "\r\n");
            sb.Append("-");
            if (NumberOfAircraft > 1)
                sb.Append(NumberOfAircraft.ToString(CultureInfo.InvariantCulture));
            sb.Append(AircraftType + "/" + FormatWakeTurbulenceCategory(WakeTurbulenceCategory) + "-" + Equipment1 + "/" + Equipment2 + "\r\n");
            sb.Append("-" + DepartureAerodromeIdentifier + DepartureTime.ToString("HHmm") + "\r\n");
            // Speed and level form one group with no separator. Knots 100 with altitude 35 gives
            // "N0100A035", and a VFR level gives "N0100VFR". The route follows after a space.
            sb.Append("-" + FormatCruisingSpeedType(CruisingSpeedType) + CruisingSpeedValue.ToString("0000", CultureInfo.InvariantCulture));
            if (CruisingLevelType == CruisingLevelType.Vfr)
                sb.Append("VFR");
            else
                sb.Append(FormatCruisingLevelType(CruisingLevelType) + CruisingLevelValue.ToString("000", CultureInfo.InvariantCulture));
            sb.Append(" " + Route + "\r\n");
            // EstimatedEnrouteTime is written straight after the destination in HHMM: 2 hours
            // gives "LFAT0200", followed by any alternates separated by spaces.
            sb.Append("-" + DestinationAerodromeIdentifier + FormatTimeSpan(EstimatedEnrouteTime));
            if (AlternateAerodrome1Identifier.Length != 0)
                sb.Append(" " + AlternateAerodrome1Identifier);
            if (AlternateAerodrome2Identifier.Length != 0)
                sb.Append(" " + AlternateAerodrome2Identifier);
            sb.Append("\r\n");
            sb.Append("-" + Other);
            if (Other.IndexOf("DOF/", StringComparison.InvariantCultureIgnoreCase) == -1)
                sb.Append(" DOF/" + DepartureTime.ToString("yyMMdd", CultureInfo.InvariantCulture));
            // The supplementary group goes on its own line but stays inside the message's
            // parentheses.
            if (includeSupplementary)
            {
                sb.Append("\r\n");
                sb.Append(ToSupplementaryInformationString());
            }
            sb.Append(")");
            return EnsureLineLength(sb.ToString());
        }

        /// <summary>
        /// Builds the supplementary line from E/ and P/ followed by the optional R/, S/, J/, D/,
        /// A/, N/ and C/ groups. A sample is "-E/0400 P/002 R/VE J/LF D/02 004 C ORANGE A/WHITE".
        /// Optional groups with nothing set are left out.
        /// </summary>
        private string ToSupplementaryInformationString()
        {
            if (!IsComplete())
                return "Invalid Flightplan";
            StringBuilder sb = new StringBuilder();
            sb.Append("-E/" + FormatTimeSpan(Endurance));
            sb.Append(" P/" + PersonsOnBoard.ToString("000", CultureInfo.InvariantCulture));
            if (EmergencyRadio.Vhf || EmergencyRadio.Uhf || EmergencyRadio.Elba)
                sb.Append(" R/" + FormatEmergencyRadio(EmergencyRadio));
            if (SurvivalEquipment.Polar || SurvivalEquipment.Desert || SurvivalEquipment.Maritime || SurvivalEquipment.Jungle)
                sb.Append(" S/" + FormatSurvivalEquipment(SurvivalEquipment));
            if (LifeJackets.AreSpecified())
                sb.Append(" " + FormatLifeJackets(LifeJackets));
            // The dinghy group is printed only when there is at least one dinghy; its count is
            // padded to two digits and a non-zero capacity to three, so 2 dinghies for 4 give
            // "D/02 004". ParseDinghies reads a different, slash-separated form.
            if (Dinghies.Number > 0)
            {
                sb.Append(" D/" + Dinghies.Number.ToString("00", CultureInfo.InvariantCulture));
                if (Dinghies.Capacity != 0)
                    sb.Append(" " + Dinghies.Capacity.ToString("000", CultureInfo.InvariantCulture));
                if (Dinghies.Cover)
                    sb.Append(" C");
                if (Dinghies.Colour.Length != 0)
                    sb.Append(" " + Dinghies.Colour);
            }
            if (AircraftColourAndMarkings.Length != 0)
                sb.Append(" A/" + AircraftColourAndMarkings);
            if (Remarks.Length != 0)
                sb.Append(" N/" + Remarks);
            if (PilotInCommand.Length != 0)
                sb.Append(" C/" + PilotInCommand);
            return sb.ToString();
        }

        /// <summary>
        /// Splits the text on CR LF and breaks every line longer than 69 characters at the last
        /// space at or before index 69, so the first part is at most 69 characters long. The space
        /// at the break is dropped. A line with no space in that range is left longer than 69.
        /// </summary>
        private string EnsureLineLength(string s)
        {
            List<string> lines = new List<string>(s.Split(new string[] { "\r\n" }, StringSplitOptions.None));
            for (int lineIndex = 0; lineIndex < lines.Count; lineIndex++)
            {
                string line = lines[lineIndex];
                while (line.Length > 69)
                {
                    int index = line.LastIndexOf(' ', 69);
                    if (index == -1)
                    {
                        break;
                    }
                    // The head replaces the current line and the tail is inserted after it. The
                    // tail is then checked by the same while loop, so a 150-character line can
                    // become three lines. The for loop's own increment then moves past the last
                    // piece.
                    lines[lineIndex] = line.Substring(0, index);
                    line = line.Substring(index + 1);
                    lines.Insert(lineIndex + 1, line);
                    lineIndex++;
                }
            }
            return string.Join("\r\n", lines.ToArray());
        }

        #endregion

        /// <summary>
        /// Returns true at the first character that is not a letter or digit, so an empty string
        /// gives false.
        /// </summary>
        private bool ValueContainsNonLetterOrDigits(string value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (!char.IsLetterOrDigit(value, i))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the text between "section/" and the last space or line feed before the next '/',
        /// without trimming it. "PBN/B2D2 NAV/GPS" gives "B2D2". With no later '/', the whole
        /// remainder is returned, and null means the section is absent or no separator lies between
        /// it and the next '/'.
        /// </summary>
        public static string GetItem18Section(string item18, string section)
        {
            int index = item18.IndexOf(section + "/");
            if (index == -1)
                return null;
            int endIndex = item18.IndexOf("/", index + section.Length + 1);
            if (endIndex == -1)
                return item18.Substring(index + section.Length + 1);
            endIndex = item18.LastIndexOfAny(new char[] { ' ', '\n' }, endIndex);
            // For "RMK PBN/B2/X", the last space before the second '/' comes before "PBN/", so no
            // value can be cut out and null is returned.
            if (endIndex == -1 || endIndex <= index)
                return null;
            string pbn = item18.Substring(index + section.Length + 1, endIndex - index - section.Length - 1);
            return pbn;
        }

        /// <summary>
        /// For callers that do not need the item 18 text.
        /// </summary>
        public static FlightPlan Parse(string flightplan)
        {
            string supplementary;
            return Parse(flightplan, out supplementary);
        }

        /// <summary>
        /// Reads only the callsign, departure aerodrome, cruising level, route, destination and
        /// enroute time from FPL text. All other fields keep the values a new plan starts with, and
        /// item18 receives everything after the dash of the item 18 line. A text that does not
        /// match the expected layout gives null, but a setter can still throw on a value it
        /// refuses, such as an enroute time of "0000".
        /// </summary>
        public static FlightPlan Parse(string flightplan, out string item18)
        {
            item18 = null;
            flightplan = flightplan.Trim();
            if (flightplan.Length < 10)
                return null;
            // The outer parentheses of a whole message are removed so that the text can start with
            // "FPL-".
            if (flightplan[0] == '(' && flightplan[flightplan.Length - 1] == ')')
                flightplan = flightplan.Substring(1, flightplan.Length - 2).Trim();
            // Line breaks are reduced to '\n' so that later searches only need to look for one
            // character.
            flightplan = flightplan.Replace("\r\n", "\n");
            if (!flightplan.StartsWith("FPL-", StringComparison.InvariantCultureIgnoreCase))
                return null;
            int pos = flightplan.IndexOf('-');
            if (pos == -1)
                return null;
            pos++;
            // The search starts one character after the first dash, so the callsign has at least
            // one character: "FPL-GABCD-VG" gives "GABCD".
            int endpos = flightplan.IndexOf('-', pos + 1);
            if (endpos == -1)
                return null;
            string callsign = flightplan.Substring(pos, endpos - pos);
            // Everything after the callsign up to the end of its line, the rules and flight type,
            // is skipped.
            pos = flightplan.IndexOf('\n', endpos);
            if (pos == -1)
                return null;
            pos++;
            if (flightplan[pos] != '-')
                return null;
            pos++;
            // For "-C172/L-SDFGY/S" this cuts out "C172"; a formation count such as "2C172" stays
            // in front of the type.
            endpos = flightplan.IndexOf('/', pos);
            if (endpos == -1)
                return null;
            string aircraftType = flightplan.Substring(pos, endpos - pos);
            // The next two searches move past the equipment's '/' to the dash that begins the
            // departure line.
            endpos = flightplan.IndexOf('/', endpos + 1);
            if (endpos == -1)
                return null;
            endpos = flightplan.IndexOf('-', endpos);
            if (endpos == -1)
                return null;
            pos = endpos;
            if (flightplan[pos] != '-')
                return null;
            pos++;
            endpos = flightplan.IndexOf('\n', pos);
            // The departure line must be exactly eight characters between its dash and the line
            // end: four for the aerodrome and four for the time, as in "EGKB1430".
            if (endpos - pos != 8)
                return null;
            string departureAerodrome = flightplan.Substring(pos, 4);
            string departureTimeString = flightplan.Substring(pos + 4, 2) + ":" + flightplan.Substring(pos + 6, 2);
            pos = endpos + 1;
            if (flightplan[pos] != '-')
                return null;
            pos++;
            endpos = flightplan.IndexOf(' ', pos);
            if (endpos == -1)
                return null;
            // The speed and level group runs up to the first space, such as "N0100A035". The level
            // starts at the first of the letters F, A, S, M or V: here 'A' at index 5, giving
            // altitude 35. For "N0100VFR" the 'V' gives Vfr and no number is read.
            string cruiseSpeedLevelString = flightplan.Substring(pos, endpos - pos);
            pos = cruiseSpeedLevelString.IndexOfAny(new char[] { 'F', 'A', 'S', 'M', 'V' });
            if (pos == -1)
                return null;
            CruisingLevelType cruisingLevelType = ParseCruisingLevelType(cruiseSpeedLevelString.Substring(pos, 1));
            int cruisingLevelValue = 0;
            if (cruisingLevelType != CruisingLevelType.Vfr && !TryParseInt(cruiseSpeedLevelString.Substring(pos + 1), out cruisingLevelValue))
                return null;
            // Searches from the space after the speed and level for a dash, four capital letters
            // and three or four digits at a word boundary, which is the destination group. The
            // route is the text between that space and this match.
            Match route = Regex.Match(flightplan.Substring(endpos), @"(-)([A-Z]{4})([0-9]{3,4})\b");
            if (route == null || !route.Success)
                return null;
            string routeString = flightplan.Substring(endpos, route.Index).Trim();
            // route.Index is measured from endpos, so adding endpos gives the dash's position in
            // the whole text.
            pos = route.Index + endpos;
            if (flightplan[pos] != '-')
                return null;
            pos++;
            endpos = flightplan.IndexOfAny(new char[] { ' ', '\n' }, pos);
            if (endpos == -1)
                return null;
            // The destination group must be exactly eight characters, so a three-digit match from
            // the pattern above is refused here. For "-LFAT0200 LFBO", "LFAT" and "0200" give 120
            // minutes.
            if (endpos - pos != 8)
                return null;
            string destinationAerodrome = flightplan.Substring(pos, 4);
            string destinationTimeString = flightplan.Substring(pos + 4, 4);
            if (!TryParseInt(destinationTimeString.Substring(0, 2), out int hours) || !TryParseInt(destinationTimeString.Substring(2, 2), out int minutes))
                return null;
            TimeSpan enrouteTimeSpan = TimeSpan.FromMinutes(hours * 60 + minutes);
            // The item 18 line is the one after the destination line; the out text starts after
            // its dash and includes any lines that follow, such as supplementary data.
            pos = flightplan.IndexOf('\n', endpos);
            if (pos == -1)
                return null;
            pos++;
            if (flightplan[pos] != '-')
                return null;
            pos++;
            item18 = flightplan.Substring(pos).Trim();
            // The values go through the normal setters with full checking, so a callsign such as
            // "G.ABC" or a level above 9999 throws here rather than returning null.
            FlightPlan result = new FlightPlan();
            result.AircraftIdentification = callsign;
            result.DepartureAerodromeIdentifier = departureAerodrome;
            result.CruisingLevelType = cruisingLevelType;
            result.CruisingLevelValue = cruisingLevelValue;
            result.Route = routeString;
            result.DestinationAerodromeIdentifier = destinationAerodrome;
            result.EstimatedEnrouteTime = enrouteTimeSpan;
            return result;
        }

        /// <summary>
        /// NumberStyles.Integer allows leading and trailing white space and a leading sign, so "
        /// 35" and "+35" both parse to 35.
        /// </summary>
        public static bool TryParseInt(string text, out int result)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
        }
    }
}
