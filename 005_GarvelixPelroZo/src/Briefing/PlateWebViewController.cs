using System;
using System.Drawing;
using System.Globalization;
using Android.App;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// A web view screen that lists plates. It opens a plate the page asks for with
	/// launchPlate2(id,georeferenced): a plate not cached in its current version is downloaded
	/// first (an older cached version is opened when the download fails), then it is shown on
	/// the map when georeferenced and asked for so, otherwise in the PDF viewer.
	/// </summary>
	internal class PlateWebViewController : SimpleWebViewController
	{
		private ApplicationEnvironment environment;

		public PlateWebViewController(ApplicationEnvironment environment)
		{
			this.environment = environment;
		}

		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			if (command == "launchPlate2")
			{
				string[] values = parameters.Split(',');
				int plateId = int.Parse(values[0], CultureInfo.InvariantCulture);
				bool georeferenced = values.Length > 1 && bool.Parse(values[1]);
				AirfieldPlate plate = environment.PlanningServices.PlateDownloadManager.FindPlate(plateId);
				// A plate the download manager no longer knows is ignored.
				if (plate != null)
					UserClickedPlate(plate, georeferenced, point);
				return;
			}

			base.OnWebViewCommand(command, parameters, point);
		}

		/// <summary>
		/// True while the screen is shown, between appearing and disappearing; work that ends
		/// after the user has left it leaves the screen alone.
		/// </summary>
		public bool IsHookedOnscreen { get; private set; }

		public override void OnAppearing()
		{
			base.OnAppearing();
			IsHookedOnscreen = true;
		}

		public override void OnDisappeared()
		{
			IsHookedOnscreen = false;
			base.OnDisappeared();
		}

		/// <summary>
		/// Opens a plate the user chose on the page; point is where on the page it was chosen.
		/// </summary>
		public async void UserClickedPlate(AirfieldPlate plate, bool georeferenced, PointF point)
		{
			CachedPlateFile cachedPlate;
			if (environment.PlateFileManager.GetPlateCacheStatus(plate, out cachedPlate) != PlateCacheStatus.CurrentVersionCached)
			{
				PlateDownloadQuery query = new PlateDownloadQuery(plate);
				try
				{
					await query.ExecuteAsync(environment.InternetConnectivity, true);
					environment.PlateFileManager.SavePlateFile(plate, query.TempFile);
				}
				catch (HttpStatusCodeException)
				{
					UserInterfaceServices.Instance.ShowMessage("Your subscription does not include the requested document.");
					return;
				}
				catch (Exception ex)
				{
					if (cachedPlate == null)
					{
						UserInterfaceServices.Instance.ShowMessage("Failed to download the plate: " + ex.Message);
						return;
					}
				}
				environment.PlateFileManager.GetPlateCacheStatus(plate, out cachedPlate);
				// A download that ends after the user has left the screen opens nothing over
				// another one.
				if (cachedPlate == null || !IsHookedOnscreen)
					return;
			}

			if (georeferenced && cachedPlate.HasGeoReferencedPages)
			{
				environment.PlateOverlay.ShowVectorPlateUser(cachedPlate, cachedPlate.GeoReferencedPages[0], false);
				return;
			}

			LaunchPdf(cachedPlate.Filename);
		}

		/// <summary>
		/// Opens a PDF file in the device's PDF viewer, from the current activity.
		/// </summary>
		public static void LaunchPdf(string filePath)
		{
			LaunchPdf(UserInterfaceHelpers.CurrentActivity, filePath);
		}

		public static void LaunchPdf(Activity activity, string filePath)
		{
			PlateListScreen.LaunchPdf(activity, filePath);
		}
	}
}
