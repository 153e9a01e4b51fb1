/*
 * Records which flight-plan equipment designators an aircraft carries, and converts them to and
 * from designator strings. The static constructor builds two catalogues once from flat
 * designator/name pairs: one for communication/navigation/approach equipment and one for
 * surveillance equipment. An instance maps catalogue items to presence flags. Parse or
 * SetEquipment fills the map, ToString reads it back, and GetSurvText and GetCnaText adjust that
 * output. AircraftEquipment does not override equality, so dictionary lookups match by reference
 * and the keys must be the catalogue objects themselves.
 */
using System.Collections.Generic;
using System.Text;
using System;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Lists the equipment aboard a given aircraft.
    /// </summary>
    public class AircraftEquipmentList
    {
        /// <summary>
        /// Maps catalogue items to whether they are aboard. An item with no entry counts as absent,
        /// the same as one mapped to false.
        /// </summary>
        private Dictionary<AircraftEquipment, bool> equipmentDictionary;

        public AircraftEquipmentList()
        {
            this.equipmentDictionary = new Dictionary<AircraftEquipment, bool>();
        }

        /// <summary>
        /// Replaces the list's contents from a designator string. The dictionary is cleared first,
        /// then each candidate whose designator occurs anywhere in the string is marked present, so
        /// "DGL" against the navigation catalogue marks D, G and L regardless of their order. Items
        /// that are not found get no entry rather than a false one.
        /// </summary>
        public static void Parse(AircraftEquipmentList list, string equipmentString, IList<AircraftEquipment> potentialEquipment)
        {
            list.equipmentDictionary.Clear();

            foreach (AircraftEquipment equipment in potentialEquipment)
            {
                int index = equipmentString.IndexOf(equipment.Designator);
                if (index == -1)
                    continue;

                list.equipmentDictionary[equipment] = true;
            }
        }

		public override string ToString()
		{
			// Only designators flagged true are emitted, and they are concatenated without
			// separators.
			return ConcatenateEquipment(equipmentDictionary);
		}

        private string ConcatenateEquipment(Dictionary<AircraftEquipment, bool> equipment)
        {
            StringBuilder builder = new StringBuilder();
            // Output order follows the dictionary's enumeration, not the catalogue order.
            foreach (KeyValuePair<AircraftEquipment, bool> pair in equipment)
            {
                if (pair.Value)
                    builder.Append(pair.Key.Designator);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Shared catalogues, built once by the static constructor and returned directly by the
        /// properties below.
        /// </summary>
        private static List<AircraftEquipment> communicationNavigationApproach;
        private static List<AircraftEquipment> surveillance;

        // https://www.icao.int/APAC/Documents/edocs/cns/FPL2012_EN_v7.pdf
        static AircraftEquipmentList()
        {
            communicationNavigationApproach = new List<AircraftEquipment>();
            // The array alternates designator and description, and AddEquipment pairs them up.
            AddEquipment(communicationNavigationApproach, new string[]
            {
                "A", "GBAS Ldg System",
                "B", "LPV (APV with SBAS)",
                "C", "LORAN C",
                "D", "DME",
                "E1", "FMC WPR ACARS",
                "E2", "D-FIS ACARS",
                "E3", "PDC ACARS",
                "F", "ADF",
                "G", "GNSS",
                "H", "HF RTF",
                "I", "Inertial Navigation",
                "J1", "CPDLC ATN VDL Mode 2",
                "J2", "CPDLC FANS 1/A HFDL",
                "J3", "CPDLC FANS 1/A VDL Mode A",
                "J4", "CPDLC FANS 1/A VDL Mode 2",
                "J5", "CPDLC FANS 1/A SATCOM (INMARSAT)",
                "J6", "CPDLC FANS 1/A SATCOM (MTRSAT)",
                "J7", "CPDLC FANS 1/A SATCOM (Iridium)",
                "K", "MLS",
                "L", "ILS",
                "M1", "ATC RTF SATCOM (INMARSAT)",
                "M2", "ATC RTF (MTSAT)",
                "M3", "ATC RTF (Iridium)",
                "O", "VOR",
                "R", "PBN Approved",
                "T", "TACAN",
                "U", "UHF RTF",
                "V", "VHF RTF",
                "W", "RVSM Approved",
                "X", "MNPS Approved",
                "Y", "VHF with with 8.33 kHz Spacing",
                "Z", "Additional Equipment (not in this list)"
            });

            surveillance = new List<AircraftEquipment>();
            AddEquipment(surveillance, new string[]
            {
                "A", "Mode A",
                "C", "Mode A/C",
                "E", "Mode S (ident, alt, ADS-B)",
                "H", "Mode S (ident, alt, enhanced surveillance capability)",
                "I", "Mode S (ident)",
                "L", "Mode S (ident, alt, ADS-B, enhanced surveillance capability)",
                "P", "Mode S (alt)",
                "S", "Mode S (ident, alt)",
                "X", "Mode S",
                "B1", "ADS-B with dedicated 1090 MHz ADS-B \"out\" capability",
                "B2", "ADS-B with dedicated 1090 MHz ADS-B \"out\" and \"in\" capability",
                "U1", "ADS-B \"out\" capability using UAT",
                "U2", "ADS-B \"out\" and \"in\" capability using UAT",
                "V1", "ADS-B \"out\" capability using VDL Mode 4",
                "V2", "ADS-B \"out\" and \"in\" capability using VDL Mode 4",
                "D1", "ADS-C with FANS 1/A capabilities",
                "G1", "ADS-C with ATN capabilities"
            });
        }

        private static void AddEquipment(List<AircraftEquipment> target, string[] designatorsAndNames)
        {
            // Steps two at a time and stops when an entry has no partner, so a trailing odd entry
            // is dropped; a five-element array yields two items.
            for (int i = 0; i + 1 < designatorsAndNames.Length; i += 2)
                target.Add(new AircraftEquipment(designatorsAndNames[i], designatorsAndNames[i + 1]));
        }

        /// <summary>
        /// An empty list yields "N" instead of an empty string; otherwise the designators are
        /// returned unchanged.
        /// </summary>
        public static string GetSurvText(AircraftEquipmentList list)
        {
            string surveillance = list.ToString();
            if (surveillance.Length == 0)
                surveillance = "N";

            return surveillance;
        }

        public static string GetCnaText(AircraftEquipmentList list)
        {
            string navigation = list.ToString();
            // When L, O and V are all present, every L, O and V is removed and an S is prepended,
            // so "DLOVG" becomes "SDG". If any of the three is missing, the string is returned as
            // is.
            if (navigation.IndexOf('L') != -1 &&
               navigation.IndexOf('O') != -1 &&
               navigation.IndexOf('V') != -1)
            {
                navigation = "S" + navigation.Replace("L", string.Empty).Replace("O", string.Empty).Replace("V", string.Empty);
            }

            return navigation;
        }

        /// <summary>
        /// Builds the L, O and V set, which GetCnaText renders as "S".
        /// </summary>
        public static AircraftEquipmentList CreateStandardCna()
        {
            AircraftEquipmentList list = new AircraftEquipmentList();
            // FindEquipment returns null for an unknown designator, so these designators must stay
            // in the catalogue.
            list.SetEquipment(FindEquipment(CommunicationNavigationApproach, "L"), true);
            list.SetEquipment(FindEquipment(CommunicationNavigationApproach, "O"), true);
            list.SetEquipment(FindEquipment(CommunicationNavigationApproach, "V"), true);
            return list;
        }

        /// <summary>
        /// Marks only S, the Mode S (ident, alt) entry of the surveillance catalogue.
        /// </summary>
        public static AircraftEquipmentList CreateStandardSurv()
        {
            AircraftEquipmentList list = new AircraftEquipmentList();
            list.SetEquipment(FindEquipment(Surveillance, "S"), true);
            return list;
        }

        /// <summary>
        /// Returns the shared static list itself, so changes made through it affect every later
        /// FindEquipment and Parse call that uses it.
        /// </summary>
        public static IList<AircraftEquipment> CommunicationNavigationApproach
        {
            get
            {
                return communicationNavigationApproach;
            }
        }

        public static IList<AircraftEquipment> Surveillance
        {
            get
            {
                return surveillance;
            }
        }

		/// <summary>
		/// Storing false keeps an entry, but ToString and GetEquipment treat it as absent.
		/// </summary>
		public void SetEquipment(AircraftEquipment equipment, bool present)
		{
			equipmentDictionary[equipment] = present;
		}

        public bool GetEquipment(AircraftEquipment equipment)
        {
			bool present;
			// Missing keys report false, matching how Parse leaves absent items without an entry.
			if (equipmentDictionary.TryGetValue(equipment, out present))
				return present;
			else
				return false;
        }

        /// <summary>
        /// Linear search by exact designator; the first match wins, and null is returned when
        /// nothing matches.
        /// </summary>
        public static AircraftEquipment FindEquipment(IList<AircraftEquipment> potentialEquipment, string designator)
        {
            foreach (AircraftEquipment equipment in potentialEquipment)
            {
                if (equipment.Designator == designator)
                    return equipment;
            }

            return null;
        }
    }

    /// <summary>
    /// An equipment item aboard an aircraft.
    /// </summary>
    public class AircraftEquipment
    {
        private string designator;
        private string name;

        /// <summary>
        /// Internal, so instances are created only within this assembly, such as the catalogue
        /// entries.
        /// </summary>
        internal AircraftEquipment(string designator, string name)
        {
            this.designator = designator;
            this.name = name;
        }

        public string Designator
        {
            get
            {
                return designator;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Returns the description rather than the designator.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
	}
}
