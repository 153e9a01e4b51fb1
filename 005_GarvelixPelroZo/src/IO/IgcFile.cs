/*
 * Writes a saved flight log as IGC text: a fixed block of header lines, then one B record per
 * snapshot. Each B record holds the time of day, the position, a validity letter, pressure and GPS
 * altitudes, and a fixed extension value.
 */
namespace Garvelix.PelroZo.IO
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Text;
	using Garvelix.Mapping;
	using Garvelix.PelroZo.Analysis;

	internal static class IgcFile
	{
		public static void ExportFlightLog(SavedFlightLog flightLog, Stream stream, string creator)
		{
			// We wrap in a using clause to make sure the underlying Stream is flushed and closed.
			using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
			{
				writer.WriteLine("AXXXSkyDemon");
				// The date comes from the log start. B records carry only the time of day, taken
				// from the same start time plus each snapshot's elapsed milliseconds.
				writer.WriteLine("HFDTE" + flightLog.LogStartTime.ToString("ddMMyy", CultureInfo.InvariantCulture));
				writer.WriteLine("HFFXA035");
				writer.WriteLine("HFPLTPILOT:" + (string.IsNullOrEmpty(flightLog.PilotName) ? "Unknown" : flightLog.PilotName));
				writer.WriteLine("HFCM2CREW2:");
				writer.WriteLine("HFGTYGLIDERTYPE:Unknown");
				writer.WriteLine("HFGIDGLIDERID:" + (string.IsNullOrEmpty(flightLog.AircraftRegistration) ? "Unknown" : flightLog.AircraftRegistration));
				writer.WriteLine("HFDTM100GPSDATUM:WGS-1984");
				writer.WriteLine("HFRFWFIRMWAREVERSION:" + ApplicationEnvironment.ProductVersion);
				writer.WriteLine("HFRHWHARDWAREVERSION:0");
				writer.WriteLine("HFFTYFRTYPE:" + ApplicationEnvironment.ProductName);
				writer.WriteLine("HFGPSRECEIVER:Unspecified");
				writer.WriteLine("HFPRSPRESSALTSENSOR:Not Recorded");
				writer.WriteLine("I013638FXA");
				foreach (var snapshot in flightLog.Snapshots)
				{
					writer.Write("B");
					writer.Write(flightLog.LogStartTime.AddMilliseconds(snapshot.ElapsedTime).ToString("HHmmss", CultureInfo.InvariantCulture));
					writer.Write(FormatPosition(snapshot.Position));
					// V when the snapshot has no altitude, A otherwise.
					writer.Write(float.IsNaN(snapshot.Altitude) ? "V" : "A");

					writer.Write("00000");	// Pressure altitude not recorded
					// Feet are converted to metres and rounded. Positive values pad to five
					// digits, and negative values take a minus sign and four digits, so 1000 ft
					// gives "00305" and -10 ft gives "-0003".
					writer.Write(float.IsNaN(snapshot.Altitude) ? "00000" : (snapshot.Altitude * 0.3048).ToString("00000;-0000", CultureInfo.InvariantCulture));

					// The same digits that end the HFFXA header line.
					writer.Write("035");
					writer.WriteLine();
				}
			}
		}

		/// <summary>
		/// Drops the decimal points from the degrees-and-minutes text, splits it at the first
		/// space, and moves each half's leading character to its end. For example, "N5130.123
		/// W00045.678" would become "5130123N00045678W".
		/// </summary>
		private static string FormatPosition(EarthPosition position)
		{
			string rawPosition = position.ToStringDm(CultureInfo.InvariantCulture, 3);
			rawPosition = rawPosition.Replace(".", string.Empty);
			var latitude = rawPosition.Substring(0, rawPosition.IndexOf(' '));
			latitude = latitude.Substring(1) + latitude[0];
			var longitude = rawPosition.Substring(rawPosition.IndexOf(' ') + 1);
			longitude = longitude.Substring(1) + longitude[0];
			return latitude + longitude;
		}
	}
}
