/*
 * Shows an estimated flight cost as the detail text of a table row and keeps it current while the
 * row is on screen. The row subscribes to the journey's fuel results and to the fuel options when
 * it appears, and unsubscribes when it disappears. Each change recomputes the text through
 * UpdateDetail.
 */
namespace Garvelix.PelroZo.Planning
{
	using System;
	using Garvelix.PelroZo.Properties;
	using Garvelix.PelroZo.UI;
	using Garvelix.Aviation;
	
	
	internal class FuelCostTableItem : TableViewDetailItem
    {
		private Journey journey;
		private FuelOptions fuelOptions;
		
		public FuelCostTableItem(Journey journey, FuelOptions fuelOptions) : base(Garvelix.PelroZo.UI.SettingsScreen.TrimColon(LanguageStrings.LabelFlightCost), string.Empty)
        {
			this.journey = journey;
			this.fuelOptions = fuelOptions;
			Style = TableCellLayout.Value1;
		}

        protected internal override void OnWillAppear()
        {
        	base.OnWillAppear();
            this.UpdateDetail();
			this.journey.WeightBalanceFuel.FuelResultsChanged += this.OnDependentItemChanged;
			this.fuelOptions.OptionsChanged += this.OnDependentItemChanged;
		}
		
		protected override void OnDidDisappear(TableCell oldCell)
        {
			base.OnDidDisappear(oldCell);
			this.journey.WeightBalanceFuel.FuelResultsChanged -= this.OnDependentItemChanged;
			this.fuelOptions.OptionsChanged -= this.OnDependentItemChanged;
		}
		
		void OnDependentItemChanged(object sender, EventArgs e)
        {
			this.UpdateDetail();
		}
		
		/// <summary>
		/// Cost is flight hours times the aircraft's hourly cost, plus priced fuel when that rate
		/// excludes fuel. The total is rounded up to a whole unit and formatted as currency for the
		/// current culture. Example: 1.25 h at 100 gives 125, and 20.2 fuel units at 2 add 40.4, so
		/// 165.4 is shown as 166. Without a trip the text is left unchanged.
		/// </summary>
		void UpdateDetail()
        {
			if(this.journey == null || this.journey.Trip == null)
			    return;
			
			decimal cost = (decimal)(this.journey.TotalTime.TotalHours * this.journey.Trip.Aircraft.HourlyCost);
			if(!this.journey.Trip.Aircraft.HourlyCostIncludesFuel)
            {
				decimal fuelPrice;
				switch(this.journey.Trip.Aircraft.FuelType)
                {
					case FuelType.AvGas100LL:
						fuelPrice = (decimal)this.fuelOptions.AvGasPrice;
						break;
					case FuelType.Mogas:
						fuelPrice = (decimal)this.fuelOptions.MogasPrice;
						break;
					case FuelType.JetA:
						fuelPrice = (decimal)this.fuelOptions.JetAPrice;
						break;
					case FuelType.AvGasUL91:
						fuelPrice = (decimal)this.fuelOptions.UL91Price;
						break;
					// An unrecognised fuel type prices the fuel at zero, so only the hourly part
					// counts.
					default:
						fuelPrice = 0;
						break;
				}
				// Fuel comes from this row's journey; only taxi, cruise and landing fuel are
				// priced.
				FuelCalculationResults results = this.journey.WeightBalanceFuel.FuelResults;
				double fuelAmount = results.TaxiFuel + results.CruiseFuel + results.LandingFuel;
				// Weight-measured fuel is converted to a volume before it is multiplied by the
				// price.
				if(this.journey.Trip.Aircraft.FuelMeasurementType == FuelMeasurementType.Weight)
					fuelAmount = WeightBalanceFuel.GetFuelVolume(fuelAmount, this.journey.Trip.Aircraft.FuelType);
				cost += (decimal)(fuelAmount)*fuelPrice;
			}
			this.Detail = Math.Ceiling(cost).ToString("c");
		}
	}
}
