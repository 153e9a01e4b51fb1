using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Scraping;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// The commands of the planning shell that several screens share: moving and zooming the map,
	/// starting navigation (from a device, location services or the simulator), filing a flight
	/// plan or GAR, and the account and help texts.
	/// </summary>
	internal static class PlanningShellFunctions
	{
		/// <summary>
		/// The custom data files that DataManager.GetCustomDataFiles picks up.
		/// </summary>
		private static readonly string[] CustomDataSuffixes =
		{
			".airfields.csv", ".airfields.frequencies.csv", ".airfields.runways.csv", ".obstructions.csv", ".radioaids.csv",
			".irps.csv", ".vrps.csv", ".airspace", ".binaryairspace", ".airways", ".airfields.xml"
		};

		#region Map

		/// <summary>
		/// Zooms to the scale; the follower keeps the aircraft in view while it is following.
		/// </summary>
		public static void SetMapScale(MapView mapView, MapFollower follower, double scale)
		{
			if (follower != null)
			{
				follower.UserRequestedZoom(scale);
			}
			else
			{
				MercatorProjection projection = mapView.Projection.Clone();
				projection.Scale = scale;
				mapView.AnimateTo(projection, 300);
			}
		}

		/// <summary>
		/// Zooms in to the next of the fixed scales; nothing happens at the closest one.
		/// </summary>
		public static void ZoomInFixed(MapView mapView, MapFollower follower)
		{
			float scale = MapScaleUtilities.GetNextZoomInScale((float)mapView.Projection.Scale);
			if (!float.IsNaN(scale))
			{
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedFixedZoomControls);
				SetMapScale(mapView, follower, scale);
			}
		}

		/// <summary>
		/// Zooms out to the next of the fixed scales; nothing happens at the widest one.
		/// </summary>
		public static void ZoomOutFixed(MapView mapView, MapFollower follower)
		{
			float scale = MapScaleUtilities.GetNextZoomOutScale((float)mapView.Projection.Scale);
			if (!float.IsNaN(scale))
			{
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedFixedZoomControls);
				SetMapScale(mapView, follower, scale);
			}
		}

		/// <summary>
		/// Moves the map to the home airfield at the preferred planning scale.
		/// </summary>
		public static void Home(MapView mapView, PlanningOptions planningOptions)
		{
			if (planningOptions.HomeAirfieldPosition == EarthPosition.Unknown)
			{
				return;
			}

			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.PressedHome);
			MercatorProjection projection = mapView.Projection.Clone();
			projection.CentrePoint = planningOptions.HomeAirfieldPosition;
			projection.Scale = planningOptions.PreferredMapScale;
			mapView.AnimateTo(projection, 800);
		}

		/// <summary>
		/// Highlights the waypoint at the position, or the position itself when none is there.
		/// </summary>
		public static void HighlightWaypointAtPosition(MapHighlightingService highlightingService, WaypointManager waypointManager, EarthPosition position)
		{
			Waypoint waypoint = waypointManager.ResolveWaypoint(position);
			highlightingService.RequestHighlight(waypoint != null ? (object)waypoint : position, new PositionGeometry(position));
		}

		/// <summary>
		/// Gets the weather for one airfield: registers it so its TAF and METAR are requested, asks
		/// for the rainfall tiles around it while rainfall is downloaded, and highlights it on the
		/// map. A null airfield, or one without an ICAO entity, has no weather to get.
		/// </summary>
		public static void GetWeather(Aerodrome airfield, TafMetarService tafMetarService, RainfallDownloader rainfallDownloader, MapHighlightingService highlightingService, ConnectivityQueue connectivity)
		{
			if (airfield == null || airfield.IcaoEntity == null)
				return;
			if (connectivity.Offline)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeOfflineMode);
				return;
			}

			tafMetarService.AddEntity(airfield.IcaoEntity);
			if (rainfallDownloader.Active)
				rainfallDownloader.SetTemporaryTiles(RainfallDataManager.GetTilePositionsFromPosition(airfield.Position));
			highlightingService.RequestHighlight(new HighlightRequestedEventArgs(airfield, new PositionGeometry(airfield.Position)) { ZoomAndScrollMap = true });
		}

		/// <summary>
		/// The rendered terrain tiles in the cache, with their total size in bytes.
		/// </summary>
		public class FilesToDelete
		{
			public List<string> Files = new List<string>();
			public long TotalSize;
		}

		public static FilesToDelete PrepareTerrainCacheDeletion(TerrainTileDiskCache cache)
		{
			FilesToDelete result = new FilesToDelete();
			if (Directory.Exists(cache.CacheDirectory))
			{
				foreach (string file in Directory.GetFiles(cache.CacheDirectory, "*", SearchOption.AllDirectories))
				{
					try
					{
						result.TotalSize += new FileInfo(file).Length;
						result.Files.Add(file);
					}
					catch (IOException)
					{
					}
				}
			}

			return result;
		}

		#endregion

		#region Navigation

		/// <summary>
		/// Opens the GPS source. Without a current subscription (an evaluation licence, or one that
		/// has expired) navigation runs as a trial: 30 minutes, then a 10 minute wait.
		/// </summary>
		public static void LaunchGpsCore(NavigationServices inFlightServices, DeviceLogin deviceLogin, IGpsProvider gpsProvider)
		{
			GpsTrialOptions trialOptions = null;
			if (deviceLogin.LicenseType == SkyDemonLicenseType.Evaluation
				|| deviceLogin.SubscriptionLicense == null
				|| deviceLogin.SubscriptionLicense.ValidTo <= DateTime.UtcNow)
			{
				trialOptions = inFlightServices.Options.GpsTrialOptions;
				int minutesToWait;
				if (!trialOptions.CanStartNavigation(out minutesToWait))
				{
					gpsProvider.Close();
					UserInterfaceServices.Instance.ShowMessage(string.Format(LanguageStrings.NoticeEvaluationNavigationStopped, GpsTrialOptions.TRIALMINUTES, minutesToWait));
					return;
				}
			}

			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.WentFlying);
			inFlightServices.GpsServices.Open(gpsProvider, trialOptions);
		}

		/// <summary>
		/// Navigates with the device's own location services.
		/// </summary>
		public static void LaunchNavigationModeWithWindowsLocationServices(ApplicationEnvironment environment)
		{
			GpsProvider provider;
			try
			{
				provider = new GpsProvider();
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				return;
			}

			LaunchGpsCore(environment.InFlightServices, environment.Licensing.DeviceLogin, provider);
		}

		/// <summary>
		/// Flies the simulator along the route, or from the map centre when there is none.
		/// </summary>
		public static void LaunchSimulator(ApplicationEnvironment environment)
		{
			if (environment.InFlightServices.GpsServices.IsDeviceOpen)
			{
				return;
			}

			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.RanSimulator);
			environment.InFlightServices.GpsServices.Open(NavigationServices.CreateSimulator(environment), null);
		}

		#endregion

		#region Filing

		/// <summary>
		/// Submits a UK GAR for the selected journey, at its takeoff time or the default flight time.
		/// </summary>
		public static void LaunchFileGar(ApplicationEnvironment environment, PlanningScreen mainScreen)
		{
			Journey journey = environment.Trip.SelectedJourney;
			if (journey.Legs.Count == 0)
			{
				return;
			}

			DateTime takeoffTime = journey.TakeoffTime != DateTime.MinValue ? journey.TakeoffTime : FlightPlanExporter.GetDefaultFlightTime();
			GarScreen screen = new GarScreen(environment.DataManager, journey, environment.InternetConnectivity, environment.Options, takeoffTime);
			UserInterfaceHelpers.LaunchModally(screen, mainScreen, true);
		}

		/// <summary>
		/// Prepares the ICAO flight plan of the selected journey once its penetration results exist.
		/// </summary>
		public static void LaunchFileFlightplan(ApplicationEnvironment environment, PlanningScreen mainScreen)
		{
			if (environment.Trip.SelectedJourney.Legs.Count == 0 || environment.PlanningServices.PenetrationCalculation.Results == null)
			{
				return;
			}

			UserInterfaceHelpers.LaunchModally(new FlightPlanPrepScreen(environment), mainScreen, true);
		}

		#endregion

		#region Account, help and data

		public static string GetLoginDescription(DeviceLogin deviceLogin)
		{
			if (deviceLogin == null)
			{
				return LanguageStrings.HelpLogin;
			}

			string description = deviceLogin.FriendlyLicenseState;
			if (deviceLogin.SubscriptionLicense != null)
			{
				description += ApplicationEnvironment.NewLine + deviceLogin.SubscriptionLicense.ProductName + ": " + deviceLogin.SubscriptionLicense.ValidTo.ToLongDateString();
			}

			return description;
		}

		public static void ShowAboutScreen(ApplicationEnvironment environment, DeviceLogin deviceLogin)
		{
			UserInterfaceServices.Instance.ShowMessage(ApplicationEnvironment.ProductName + " version " + ApplicationEnvironment.ProductVersion
				+ ApplicationEnvironment.NewLine + GetLoginDescription(deviceLogin));
		}

		public static string GetVersionHistoryUrl()
		{
			return "https://www.flight-planner.example/help/versionhistory?embedded=true&version=" + ApplicationEnvironment.ProductVersion;
		}

		/// <summary>
		/// Counts the use of a translation of the user interface, by the language it shows in.
		/// </summary>
		public static void RecordTranslatedResourceUsage()
		{
			CultureInfo culture = LanguageStrings.Culture ?? CultureInfo.CurrentUICulture;
			switch (culture.TwoLetterISOLanguageName)
			{
				case "fr": ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedFrenchTranslation); break;
				case "de": ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedGermanTranslation); break;
				case "it": ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedItalianTranslation); break;
				case "sv": ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedSwedishTranslation); break;
				case "hu": ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedHungarianTranslation); break;
				case "es": ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedSpanishTranslation); break;
				case "pl": ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UsedPolishTranslation); break;
			}
		}

		/// <summary>
		/// Downloads the user's custom data files (airfields, airspace, navaids, reporting points,
		/// obstructions) from cloud storage into the custom data folder and reloads them.
		/// </summary>
		public static async void OpenCustomDataFromCloud(ApplicationEnvironment environment)
		{
			if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
			{
				UserInterfaceServices.Instance.ShowWarningMessage(LanguageStrings.NoticeNoInternetConnection);
				return;
			}

			CloudStorageFile[] downloaded;
			try
			{
				CloudStorageFile[] files = await new CloudStorageListFilesJob(CloudStorageRoot.User, string.Empty, "*", false).ExecuteAsync(environment.InternetConnectivity);
				List<string> names = new List<string>();
				foreach (CloudStorageFile file in files)
				{
					foreach (string suffix in CustomDataSuffixes)
					{
						if (file.Name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
						{
							names.Add(file.Name);
							break;
						}
					}
				}

				if (names.Count == 0)
				{
					UserInterfaceServices.Instance.ShowMessage("There are no custom data files in your cloud storage.");
					return;
				}

				downloaded = await new CloudStorageGetFilesJob(CloudStorageRoot.User, names.ToArray()).ExecuteAsync(environment.InternetConnectivity);
				Directory.CreateDirectory(StorageServices.Instance.CustomDataPath);
				foreach (CloudStorageFile file in downloaded)
				{
					FileSystem.WriteFileContents(Path.Combine(StorageServices.Instance.CustomDataPath, Path.GetFileName(file.Name)), file.Contents);
				}
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				return;
			}

			environment.DataManager.NotifyCustomDataChanged();
			UserInterfaceServices.Instance.ShowMessage(downloaded.Length + " custom data files have been loaded from your cloud storage.");
		}

		#endregion
	}
}
