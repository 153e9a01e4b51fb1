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
	/// Table view item giving the minimum fuel required.
	/// </summary>
	class FuelRequiredTableItem : TableViewDetailItem
	{
		Journey journey;

		/// <summary>
		/// Create a new fuel required item TableViewItem.
		/// </summary>
		/// <param name="journey">The journey to display fuel required for.</param>
		public FuelRequiredTableItem(Journey journey) : 
			base(SettingsScreen.TrimColon(PelroZo.Properties.LanguageStrings.LabelRequired), string.Empty)
		{
			this.journey = journey;
			this.Style = TableCellLayout.Value1;
			this.Accessory = TableCellAccessory.RightArrow;
		}

		/// <summary>
		/// Called when this item is about to be displayed.
		/// </summary>
		protected internal override void OnWillAppear()
		{
			base.OnWillAppear ();
			this.UpdateDetail();
			this.journey.WeightBalanceFuel.FuelResultsChanged += new EventHandler(OnDependentItemChanged);
		}

		/// <summary>
		/// Called after this item's cell has been hidden.
		/// </summary>
		/// <param name="oldCell">The cell that was hidden.</param>
		protected override void OnDidDisappear(TableCell oldCell)
		{
			base.OnDidDisappear(oldCell);
			this.journey.WeightBalanceFuel.FuelResultsChanged -= new EventHandler(OnDependentItemChanged);
		}

		/// <summary>
		/// Fires on FuelResultsChanged, so the shown minimum follows each fuel recalculation while
		/// the row is visible.
		/// </summary>
		void OnDependentItemChanged(object sender, EventArgs e) 
		{
			this.UpdateDetail();
		}

		void UpdateDetail() 
		{
			// Formatted in the aircraft's own fuel units, not through FormattingOptions, so it
			// goes through Trip.Aircraft each time.
			this.Detail = journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.MinimumFuel);
		}
	}
}
