/*
 * Saves radio navigation aids as CSV text and loads them back. SaveRadioAids turns each aid into
 * an eight-column row. LoadRadioAids reads the whole stream and has Csv.ParseCsvEx call
 * ConvertLineToRadioAid for each row, passing the output list through the state array. A missing
 * altitude, declination or coverage is written as a null or empty column, and an empty column is
 * read back as int.MinValue or NaN.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders;

public static class RadioAidLoader
{
	public static void SaveRadioAids(StreamWriter writer, IEnumerable<RadioAid> radioAids)
	{
		List<string[]> radioAidLines = new List<string[]>();
		foreach (RadioAid aid in radioAids)
		{
			// Column order matters: the loader takes position from column 4, type from 5,
			// declination from 6 and the optional coverage from 7. Frequency is written with three
			// decimals, e.g. 113.9 becomes "113.900".
			radioAidLines.Add(new string[] 
			                  {
			                  	aid.Location,
			                  	aid.Identifier,
			                  	aid.Frequency.ToString("f3", CultureInfo.InvariantCulture),
			                  	aid.Altitude == int.MinValue ? null : aid.Altitude.ToString(CultureInfo.InvariantCulture),
			                  	aid.Position.ToPlainString(),
			                  	FormatRadioAidType(aid.Type),
			                  	FormatMagneticDeclination(aid.MagneticDeclination),
			                  	double.IsNaN(aid.DocumentedOperationalCoverage) ? null : aid.DocumentedOperationalCoverage.ToString(CultureInfo.InvariantCulture)
			                  }
			                 );
		}
		
		string dataToWrite = Csv.CreateCsv(radioAidLines);
		
		writer.Write(dataToWrite);
	}
	
	/// <summary>
	/// Writes the magnitude followed by a hemisphere letter: -3.456 becomes "3.46W" and 2 becomes
	/// "2.00E"; NaN becomes an empty string.
	/// </summary>
	private static string FormatMagneticDeclination(double magdec)
	{
		if (double.IsNaN(magdec))
			return string.Empty;
		
		string result = Math.Abs(magdec).ToString("f2", CultureInfo.InvariantCulture);
		result += (magdec < 0 ? 'W' : 'E');
		return result;
	}
	
	public static EntityPackage<RadioAid> LoadRadioAids(Stream stream, MagneticDeclination calculator)
	{
		List<RadioAid> reserveTrackEntries = new List<RadioAid>();
		
		string data;
		using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
		{
			data = reader.ReadToEnd();
		}
		
		Csv.ParseCsvEx(data, ConvertLineToRadioAid, new object[] { reserveTrackEntries, calculator });
		
		return new(reserveTrackEntries);
	}
	
	private static void ConvertLineToRadioAid(List<string> columns, object[] state)
	{
		// state is the array built in LoadRadioAids; element 0 is the output list.
		List<RadioAid> reserveTrackEntries = (List<RadioAid>)state[0];
		
		try
		{
			string ident = columns[0];
			string name = columns[1];
			decimal frequency  = decimal.Parse(columns[2], CultureInfo.InvariantCulture);
			int altitude = columns[3].Length == 0 ? int.MinValue : int.Parse(columns[3], CultureInfo.InvariantCulture);
			string coord = columns[4];
			
			string magDec = columns[6];
			// The coverage column is optional; only rows with exactly eight columns supply it.
			string docCoverage = columns.Count == 8 ? columns[7] : string.Empty;

			RadioAidType type = ConvertRadioAidType(columns[5]);

			EarthPosition position = EarthPosition.Parse(coord);

			double magneticDeclination = double.NaN;
			if (magDec.Length != 0)
			{
				// The last character is always dropped as the hemisphere letter, and only 'W'
				// makes the value negative, so "3.46W" parses to -3.46 and "2.00E" to 2.
				int multiplier = magDec[magDec.Length - 1] == 'W' ? -1 : 1;
				
				magDec = magDec.Substring(0, magDec.Length - 1);
				magneticDeclination = double.Parse(magDec, CultureInfo.InvariantCulture) * multiplier;
			}
			
			double operationalCoverage = double.NaN;
			if (docCoverage.Length != 0)
				operationalCoverage = double.Parse(docCoverage, CultureInfo.InvariantCulture);
			
			reserveTrackEntries.Add(new RadioAid(ident, name, position, type, altitude, magneticDeclination, frequency, operationalCoverage));
		}
		catch (Exception ex)
		{
			// A parse failure is rethrown with the first column's value in the message, keeping
			// the original as the inner exception.
			throw new Exception("Error reading radio aid \"" + columns[0] + "\": " + ex.Message, ex);
		}
	}
	
	private static string FormatRadioAidType(RadioAidType type)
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
	
	/// <summary>
	/// Inverse of FormatRadioAidType that also accepts "LOC" for a locator. Unrecognised text
	/// throws, and ConvertLineToRadioAid reports it with the row's first column.
	/// </summary>
	private static RadioAidType ConvertRadioAidType(string type)
	{
		switch (type)
		{
			case "VOR/DME":
				return RadioAidType.VorDme;
			case "VOR":
				return RadioAidType.Vor;
			case "NDB":
				return RadioAidType.Ndb;
			case "L":
			case "LOC":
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
