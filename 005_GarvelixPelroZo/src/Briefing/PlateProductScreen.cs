using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// A view that shows the plates of one purchased plate product, grouped by airfield. The user
	/// can filter it using the search.
	/// </summary>
	class PlateProductScreen : PlateListScreenBase2
	{
		private ApplicationEnvironment environment;
		private Guid productCode;

		/// <summary>
		/// The product is one of the login's current plate products, which names it.
		/// </summary>
		public PlateProductScreen(ApplicationEnvironment environment, Guid productCode) : base(environment)
		{
			this.environment = environment;
			this.productCode = productCode;
			this.Title = environment.Licensing.DeviceLogin.CurrentPlateProducts.First(p => p.ProductGuid == productCode).ProductName;
		}

		/// <summary>
		/// async void: the search runs after the base has appeared, and any failure is swallowed so
		/// the screen stays usable.
		/// </summary>
		public async override void OnAppearing()
		{
			base.OnAppearing();

			if (!environment.ConnectivityQueue.Offline)
			{
				try
				{
					await environment.PlanningServices.PlateDownloadManager.PerformSearchByProduct(productCode);
				}
				catch { }
			}
		}

		protected override HtmlParts GenerateHtml()
		{
			StringBuilder contents = new StringBuilder();

			// Plates of an airfield are grouped under it, airfields by name; plates of no known
			// airfield come first.
			List<AirfieldPlate> otherPlates = new List<AirfieldPlate>();
			SortedDictionary<string, List<AirfieldPlate>> airfieldPlates = new SortedDictionary<string, List<AirfieldPlate>>();
			foreach (AirfieldPlate plate in environment.PlanningServices.PlateDownloadManager.GetPlatesWithProductCode(productCode))
			{
				Aerodrome airfield = plate.Icao == null ? null : environment.DataManager.WaypointManager.AerodromeManager.FindByIcao(plate.Icao);
				if (!PlateMatchesSearchCriteria(airfield, plate))
					continue;
				if (airfield == null)
				{
					otherPlates.Add(plate);
					continue;
				}
				if (!environment.Options.PlateFilteringOptions.DocumentPassesFiltering(plate, environment.Licensing.DeviceLogin))
					continue;

				List<AirfieldPlate> plates;
				if (!airfieldPlates.TryGetValue(airfield.FriendlyNameAndIdentifier, out plates))
					airfieldPlates[airfield.FriendlyNameAndIdentifier] = plates = new List<AirfieldPlate>();
				plates.Add(plate);
			}

			if (otherPlates.Count != 0)
				PlateHtmlOutput.AddDocuments2(contents, PlateDownloadManager.SortAirfieldPlates(otherPlates), "Miscellaneous", environment.PlateFileManager, environment.Licensing.DeviceLogin, false, false, true);
			foreach (KeyValuePair<string, List<AirfieldPlate>> pair in airfieldPlates)
				PlateHtmlOutput.AddDocuments2(contents, PlateDownloadManager.SortAirfieldPlates(pair.Value), pair.Key, environment.PlateFileManager, environment.Licensing.DeviceLogin, false, false, true);

			if (contents.Length == 0)
				return HtmlParts.GenerateEmpty("No plates were found.");

			HtmlParts htmlParts = new HtmlParts("PelroZo Plates List", PlateHtmlOutput.PlatesCss2 + PlateHtmlOutput.DeleteJavascript, contents.ToString());
			htmlParts.EmbeddedStylesheets = new string[] { "general.css", "buttons.css" };
			return htmlParts;
		}
	}
}
