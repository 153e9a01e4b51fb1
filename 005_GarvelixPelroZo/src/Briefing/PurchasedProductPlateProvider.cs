using System;
using System.Collections.Generic;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Lists the plates of a purchased plate product, each with its aerodrome where it has one;
	/// aerodrome plates must pass the user's plate filtering.
	/// </summary>
	internal class PurchasedProductPlateProvider : PlateProviderBase
	{
		private PlateProduct product;

		public PurchasedProductPlateProvider(ApplicationEnvironment environment, PlateProduct product)
			: base(environment)
		{
			this.product = product;

			this.Title = product.Name;
			this.EmptyText = "No plates were found.";
		}

		public Guid ProductCode
		{
			get { return product.ProductCode; }
		}

		public override List<PlateResult> GetPlates()
		{
			List<PlateResult> plateList = new List<PlateResult>();

			foreach (AirfieldPlate plate in Environment.PlanningServices.PlateDownloadManager.GetPlatesWithProductCode(product.ProductCode))
			{
				Aerodrome airfield = plate.Icao == null ? null : Environment.DataManager.WaypointManager.AerodromeManager.FindByIcao(plate.Icao);
				if (airfield == null)
				{
					plateList.Add(new PlateResult(plate));
				}
				else if (Environment.Options.PlateFilteringOptions.DocumentPassesFiltering(plate, Environment.Licensing.DeviceLogin))
				{
					plateList.Add(new PlateResult(plate, airfield));
				}
			}

			return plateList;
		}
	}
}
