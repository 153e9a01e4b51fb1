/*
 * Builds a binary sync stream that starts with an int32 marker and continues with sections. Each
 * section is an int32 tag, an int32 byte length and then that many bytes. CreateSyncData picks
 * sections from its arguments and writes them in a fixed order: routes (1), weather (7), user
 * waypoints (4) and aircraft (5). Each section writer builds its payload in a memory stream, so
 * the length is known before the payload bytes are written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garvelix.Aviation.Managers;
using System.Xml;
using Garvelix.Aviation.Weather;
using Garvelix.Aviation;
using System.IO;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.IO
{
	static class SyncUtilities
	{
		static Dictionary<string, DateTime> fileModifiedDates;
		static SyncUtilities()
		{
			// Keys compare without regard to letter case.
			fileModifiedDates = new Dictionary<string, DateTime>(StringComparer.InvariantCultureIgnoreCase);
		}

		// Create a sync data file
		public static void CreateSyncData(Stream syncDataStream, SyncDataOptions options, string routePath, NotamManager notamManager, BulletinDownloadManager bulletinDownloadManager, TafMetarContainer tafMetarContainer, UserWaypointManager userWaypointManager, AircraftManager aircraftManager, AtmosphericModelManager atmosphericModel)
		{
			BinaryWriter syncWriter = new BinaryWriter(syncDataStream, Encoding.UTF8);

			// Write the file marker
			syncWriter.Write(0x7e19247a);

			// Routes need both a folder and the option switched on, while each other section
			// depends only on its argument being non-null.
			if (routePath != null && options.SyncRoutes)
				WriteRouteSyncData(syncWriter, routePath);

			if (tafMetarContainer is object)
				WriteWeatherSyncData(syncWriter, bulletinDownloadManager, tafMetarContainer);

			if (userWaypointManager is object)
				WriteUserWaypointSyncData(syncWriter, userWaypointManager);

			if (aircraftManager != null)
				WriteAircraftLibrarySyncData(syncWriter, aircraftManager);

            // Flushing rather than disposing the writer pushes out buffered bytes and leaves the
            // caller's stream open.
            syncWriter.Flush();
		}

		private static void WriteAtmosphericModelSyncData(BinaryWriter writer, byte[] data)
		{
			writer.Write(0x00000006);
			writer.Write(data.Length);
			writer.Write(data);
		}

		private static void WriteAircraftLibrarySyncData(BinaryWriter syncWriter, AircraftManager aircraftManager)
		{
			syncWriter.Write(0x00000005);
			byte[] acData;
			using (MemoryStream aircraftStream = new MemoryStream())
			{
				// The XML writer is disposed before ToArray runs, so everything it wrote is
				// already in the memory stream.
				using (XmlWriter xmlWriter = XmlWriter.Create(aircraftStream, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
				{
					xmlWriter.WriteStartDocument();
					xmlWriter.WriteStartElement("AircraftLibrary");
					foreach (Aircraft ac in aircraftManager.ValidAircraft)
						AircraftSerializationServices.SerializeAircraft(ac, xmlWriter, "Aircraft");
					xmlWriter.WriteEndElement();
					xmlWriter.WriteEndDocument();
					xmlWriter.Flush();
				}
				acData = aircraftStream.ToArray();
			}
			syncWriter.Write(acData.Length);
			syncWriter.Write(acData);
		}

		private static void WriteUserWaypointSyncData(BinaryWriter syncWriter, UserWaypointManager userWaypointManager)
		{
			syncWriter.Write(0x00000004);
			byte[] wptBuffer;
			using (MemoryStream wptStream = new MemoryStream())
			{
				UserWaypointManager.ExportToGpx(userWaypointManager, wptStream, "SkyDemon Sync");
				wptBuffer = wptStream.ToArray();
			}
			syncWriter.Write(wptBuffer.Length);
			syncWriter.Write(wptBuffer);
		}
		private static void WriteWeatherSyncData(BinaryWriter syncWriter, BulletinDownloadManager bulletinDownloadManager, TafMetarContainer tafMetarContainer)
		{
			syncWriter.Write(0x00000007);
			TafMetarPackage pack = new TafMetarPackage();
			// An airfield with no cached METAR or TAF adds nothing of that kind to the package.
			foreach (var entry in bulletinDownloadManager.GetPermanentAirfields())
			{
				var metar = tafMetarContainer.GetCachedMetar(entry);
				if (metar is object)
					pack.Metar.Add(metar);

				var taf = tafMetarContainer.GetCachedTaf(entry);
				if (taf is object)
					pack.Taf.Add(taf);
			}
			var buffer = pack.SerializeToBytes();
			syncWriter.Write(buffer.Length);
			syncWriter.Write(buffer);
		}

		private static void WriteRouteSyncData(BinaryWriter syncWriter, string routePath)
		{
			syncWriter.Write(0x00000001);
			byte[] routeData;
			using (MemoryStream routeStream = new MemoryStream())
			{
				BinaryWriter writer = new BinaryWriter(routeStream, Encoding.UTF8);
				// The payload is a bare run of file records with no count in front, so a reader
				// must read records until the payload length is used up.
				WriteFiles(writer, Directory.GetFiles(routePath, "*.flightplan"));
				routeData = routeStream.ToArray();
			}
			syncWriter.Write(routeData.Length);
			syncWriter.Write(routeData);
		}

		/// <summary>
		/// Each record is the file name as a length-prefixed UTF-8 string, the last write time as
		/// an int64 file time, an int32 length and the file bytes. For a 10-byte file named
		/// a.flightplan that is 13 + 8 + 4 + 10 = 35 bytes.
		/// </summary>
		public static void WriteFiles(BinaryWriter writer, string[] files)
		{
			foreach (string file in files)
			{
				byte[] buffer;
				try
				{
					using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
					{
						buffer = new byte[fileStream.Length];
						fileStream.Read(buffer, 0, buffer.Length);
					}
				}
				catch { continue; }
				writer.Write(Path.GetFileName(file));
				writer.Write(File.GetLastWriteTimeUtc(file).ToFileTimeUtc());
				writer.Write(buffer.Length);
				writer.Write(buffer);
			}
		}
	}
}
