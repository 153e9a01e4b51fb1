/*
 * Saves radio navigation aids as CSV rows and loads them back. SaveRadioAids turns each aid into
 * eight text columns with the help of the two Format helpers. LoadRadioAids reads the whole stream
 * as UTF-8 and lets Csv.ParseCsvEx call ConvertLineToRadioAid for each row; that method parses the
 * columns back and appends the result to the list passed in the state array. Missing altitude,
 * declination and coverage round-trip as empty columns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using Garvelix.Aviation.Icao;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation.Loaders
{
	public static class RadioAidLoader
	{
        public static void SaveRadioAids(StreamWriter writer, IEnumerable<RadioAid> radioAids)
        {
            // Column order: location, identifier, frequency with three decimals (112.3 becomes
            // 112.300), altitude, position, type, declination, coverage. An Int32.MinValue
            // altitude and a NaN coverage mean missing and are passed as null.
            var records = new List<String[]>();
            foreach (RadioAid e in radioAids)
                records.Add(new[] { e.Location, e.Identifier, e.Frequency.ToString("f3", CultureInfo.InvariantCulture),
                    e.Altitude == Int32.MinValue ? null : e.Altitude.ToString(CultureInfo.InvariantCulture), e.Position.ToPlainString(),
                    FormatRadioAidType(e.Type), FormatMagneticDeclination(e.MagneticDeclination)
                    , Double.IsNaN(e.DocumentedOperationalCoverage) ? null : e.DocumentedOperationalCoverage.ToString(CultureInfo.InvariantCulture) });

            var csv = Csv.CreateCsv(records);
            writer.Write(csv);
        }

        /// <summary>
        /// Encodes the sign as a suffix letter, so -2.5 becomes 2.50W and 1.2 becomes 1.20E. NaN
        /// becomes empty text, which the loader reads back as NaN.
        /// </summary>
        private static string FormatMagneticDeclination(Double magdec)
        {
            if (Double.IsNaN(magdec))
                return String.Empty;

            var text = Math.Abs(magdec).ToString("f2", CultureInfo.InvariantCulture);
			text += (magdec < 0) ? "W" : "E";

            return text;
        }

        public static Mapping.EntityPackage<RadioAid> LoadRadioAids(Stream stream, MagneticDeclination calculator)
        {
            var records = new List<RadioAid>();

            string datafile;

            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                datafile = reader.ReadToEnd();

            Csv.ParseCsvEx(datafile, ConvertLineToRadioAid, new object[] { records, calculator });

            return new Mapping.EntityPackage<RadioAid>(records);
        }

		private static void ConvertLineToRadioAid(List<String> columns, Object[] state)
		{
			// state[0] is the records list set up by LoadRadioAids; rows are appended in file
			// order.
			List<RadioAid> records = (List<RadioAid>)state[0];

            try
            {
                String location = columns[0];
                String identifier = columns[1];
                decimal frequency = Decimal.Parse(columns[2], CultureInfo.InvariantCulture);
                // Empty altitude maps to Int32.MinValue, the same missing marker that
                // SaveRadioAids writes as null.
                int altitude = columns[3].Length == 0 ? Int32.MinValue : Int32.Parse(columns[3], CultureInfo.InvariantCulture);
                String position = columns[4];
                String magdecstr = columns[6];

                // A row of exactly eight columns supplies coverage. Any other column count leaves
                // coverage empty, which gives NaN.
                String doccovstr = columns.Count == 8 ? columns[7] : String.Empty;

                var radioAidType = ConvertRadioAidType(columns[5]);

                Mapping.EarthPosition earthPosition = Mapping.EarthPosition.Parse(position);

                double magdec = Double.NaN;
                if (magdecstr.Length != 0)
                {
                    // The last character is the hemisphere letter. W negates the value and any
                    // other letter counts as east, so "3.50W" parses to -3.5.
                    var dec = magdecstr[magdecstr.Length - 1] == 'W' ? -1 : 1;
                    magdecstr = magdecstr.Substring(0, magdecstr.Length - 1);
                    magdec = Double.Parse(magdecstr, CultureInfo.InvariantCulture) * dec;
                }

                var doccov = Double.NaN;
                if (doccovstr.Length != 0)
                    doccov = Double.Parse(doccovstr, CultureInfo.InvariantCulture);

                records.Add(new RadioAid(location, identifier, earthPosition, radioAidType,
                    altitude, magdec, frequency, doccov));
            }
            catch (Exception e)
            {
                throw new Exception("Error reading radio aid \"" + columns[0] + "\": " + e.Message, e);
            }
        }

		/// <summary>
		/// Writes L for locators, and the reader also accepts LOC. A type outside this list throws
		/// NotSupportedException, which stops the save.
		/// </summary>
		private static string FormatRadioAidType(Garvelix.Aviation.RadioAidType type)
		{
			switch (type)
			{
                case RadioAidType.VorDme:
                return "VOR/DME";
                case RadioAidType.Vor:
                    return "VOR";
				case RadioAidType.Ndb:
					return "NDB";
                case RadioAidType.Locator:
                    return "L";
				case RadioAidType.Dme:
					return "DME";
				case RadioAidType.Tacan:
					return "TACAN";
                case RadioAidType.VorTac:
                    return "VOR/TAC";
                case RadioAidType.Ils:
                    return "ILS";
				default:
					throw new NotSupportedException();
			}
		}

        private static RadioAidType ConvertRadioAidType(String type)
        {
			switch(type)
			{
				case "VOR/DME":
					return RadioAidType.VorDme;
				case "VOR":
					return RadioAidType.Vor;
				case "NDB":
					return RadioAidType.Ndb;
                case "LOC":
                case "L":
					return RadioAidType.Locator;
				case "DME":
					return RadioAidType.Dme;
				case "TACAN":
					return RadioAidType.Tacan;
                case "VOR/TAC":
					return RadioAidType.VorTac;
                case "ILS":
                    return RadioAidType.Ils;
				default:
					throw new NotSupportedException();
			}
        }
    }
}
