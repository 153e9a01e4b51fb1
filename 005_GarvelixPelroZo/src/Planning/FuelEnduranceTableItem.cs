using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Tableview item giving the endurance of the fuel planned for a journey.
	/// </summary>
	class FuelEnduranceTableItem : TableViewDetailItem
	{
		Journey journey;

		/// <summary>
		/// Create a new FuelEnduranceTableItem.
		/// </summary>
		/// <param name="journey">The journey to display fuel endurance for.</param>
		public FuelEnduranceTableItem(Journey journey) : 
			base(SettingsScreen.TrimColon(PelroZo.Properties.LanguageStrings.LabelEndurance), string.Empty) 
		{
			this.journey = journey;
			this.Style = TableCellLayout.Value1;
		}

		/// <summary>
		/// Called when this item is about to be displayed.
		/// </summary>
		protected internal override void OnWillAppear()
		{
			base.OnWillAppear();
			this.UpdateDetail();
			// Subscribed each time the item appears and removed in OnDidDisappear, so a hidden row
			// never gets fuel updates. The two must stay paired or handlers pile up on the
			// journey.
			this.journey.WeightBalanceFuel.FuelResultsChanged += new EventHandler(OnDependentItemChanged);
		}

		/// <summary>
		/// Called after this item's cell has been hidden.
		/// </summary>
		/// <param name="oldCell">The cell that was hidden.</param>
		protected override void OnDidDisappear(TableCell oldCell)
		{
			base.OnDidDisappear(oldCell);
			// Removing a fresh delegate works because delegates to the same method on the same
			// target compare equal.
			this.journey.WeightBalanceFuel.FuelResultsChanged -= new EventHandler(OnDependentItemChanged);
		}

		void OnDependentItemChanged(object sender, EventArgs e) 
		{
			this.UpdateDetail();
		}

		void UpdateDetail() 
		{
			// Endurance depends on cruise profile, total planned fuel and the fuel results, yet
			// only fuel result changes trigger a refresh here.
			TimeSpan d = WeightBalanceFuel.CalculateEndurance(journey.CruiseProfile, journey.WeightBalanceFuel.GetTotalPlannedFuel(), journey.Level, journey.WeightBalanceFuel.FuelResults);
			this.Detail = FormattingOptions.Default.FormatTimeSpan(d);
		}
	}
}
