using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.OS;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Scraping;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Builds the attachments of a share or e-mail intent: each file is written to the attachments
	/// folder of the cache and handed on as a file URI.
	/// </summary>
	internal static class EmailUtilities
	{
		/// <summary>
		/// Writes the contents to a temporary file of that name and adds its URI to the attachments.
		/// The MIME type is that of the intent's stream, which the receiving app reads from the file.
		/// </summary>
		public static void AttachTemporaryFile(List<IParcelable> attachments, string filename, string mimeType, byte[] contents)
		{
			string folder = Path.Combine(StorageServices.Instance.CachePath, "Attachments");
			Directory.CreateDirectory(folder);
			string name = FileSystem.GetValidFilename(filename);
			File.WriteAllBytes(Path.Combine(folder, name), contents);
			attachments.Add(Android.Net.Uri.FromFile(new Java.IO.File(folder, name)));
		}

		/// <summary>
		/// The route in the program's own format, named as it would be saved.
		/// </summary>
		public static void AttachNativeRouteToEmail(ApplicationEnvironment environment, List<IParcelable> attachments)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				bool includeAircraft = !environment.AircraftManager.Contains(environment.Trip.Aircraft);
				FlightplanFile.Save(stream, environment.DataManager, environment.Trip, includeAircraft);
				AttachTemporaryFile(attachments, GetRouteFiletitle(environment) + DocumentManagement.EXTENSION, "application/skydemonflightplan", stream.ToArray());
			}
		}

		public static void AttachGpxRouteToEmail(ApplicationEnvironment environment, List<IParcelable> attachments)
		{
			AttachExport(environment, attachments, new GpxFileImportExport(), ".gpx", GpxFileImportExport.MimeType);
		}

		public static void AttachKmlRouteToEmail(ApplicationEnvironment environment, List<IParcelable> attachments)
		{
			AttachExport(environment, attachments, new KmlFileImportExport(), ".kml", KmlFileImportExport.MimeType);
		}

		public static void AttachFplRouteToEmail(ApplicationEnvironment environment, List<IParcelable> attachments)
		{
			AttachExport(environment, attachments, new GarminFplFileImportExport(), ".fpl", "application/xml");
		}

		public static void AttachGfpRouteToEmail(ApplicationEnvironment environment, List<IParcelable> attachments)
		{
			AttachExport(environment, attachments, new GfpFileExport(), ".gfp", "text/plain");
		}

		/// <summary>
		/// The pilot log as a web page; evaluation licences get the trial watermark, as in print.
		/// </summary>
		public static void AttachHtmlPlogToEmail(ApplicationEnvironment environment, List<IParcelable> attachments)
		{
			HtmlParts body = PilotLogHtmlOutput.GeneratePilotLog(PilotLog.Create(environment.InFlightServices), null, float.NaN, canSendFrequencyToRadio: false);
			string html = HtmlOutput.CreateHtmlDocument(body, IsEvaluation(environment));
			AttachTemporaryFile(attachments, GetRouteFiletitle(environment) + " PLOG.html", "text/html", Encoding.UTF8.GetBytes(html));
		}

		public static void AttachCsvPlogToEmail(ApplicationEnvironment environment, List<IParcelable> attachments)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				PilotLog.Create(environment.InFlightServices).ExportToCsv(stream);
				AttachTemporaryFile(attachments, GetRouteFiletitle(environment) + " PLOG.csv", "text/csv", stream.ToArray());
			}
		}

		/// <summary>
		/// The weather and NOTAM briefings of the route as web pages.
		/// </summary>
		public static void AttachBriefingsToEmail(ApplicationEnvironment environment, List<IParcelable> attachments)
		{
			Journey journey = environment.Trip.SelectedJourney;
			HtmlParts weather = WeatherHtmlOutput.GenerateHtmlOutput(environment.PlanningServices, journey, environment.BulletinDownloadManager,
				environment.SigmetContainer, environment.TafMetarContainer, environment.Options.WeatherWarningOptions, false);
			AttachTemporaryFile(attachments, GetRouteFiletitle(environment) + " Weather.html", "text/html",
				Encoding.UTF8.GetBytes(HtmlOutput.CreateHtmlDocument(weather, IsEvaluation(environment))));

			HtmlParts notams = NotamHtmlOutput.GenerateHtmlOutput(environment.PlanningServices, environment.DataManager.NotamManager.MappingOptions,
				environment.Options.NotamBriefingOptions, environment.DataManager, environment.NotamDownloadManager, journey, environment.PlanningServices.PenetrationCalculation);
			AttachTemporaryFile(attachments, GetRouteFiletitle(environment) + " NOTAMs.html", "text/html",
				Encoding.UTF8.GetBytes(HtmlOutput.CreateHtmlDocument(notams, IsEvaluation(environment))));
		}

		private static void AttachExport(ApplicationEnvironment environment, List<IParcelable> attachments, FileImportExportBase exporter, string extension, string mimeType)
		{
			string filename = GetRouteFiletitle(environment) + extension;
			string appName = ApplicationEnvironment.ProductName + " v" + typeof(EmailUtilities).Assembly.GetName().Version.ToString();
			using (MemoryStream stream = new MemoryStream())
			{
				exporter.ExportTo(filename, stream, environment.Trip.SelectedJourney, environment.DataManager, appName);
				AttachTemporaryFile(attachments, filename, mimeType, stream.ToArray());
			}
		}

		private static string GetRouteFiletitle(ApplicationEnvironment environment)
		{
			return Path.GetFileNameWithoutExtension(environment.DocumentManagement.GetDefaultFilenameForSaving());
		}

		private static bool IsEvaluation(ApplicationEnvironment environment)
		{
			return environment.Licensing.DeviceLogin != null && environment.Licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation;
		}
	}
}
