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
	/// Table item cell to show distance for active route.
	/// </summary>
	class RouteDistanceTableItem : TableViewDetailItem
	{
		Journey journey;

		/// <summary>
		/// Create a new RouteDistanceTableItem.
		/// </summary>
		/// <param name="journey">The journey to display route distance for.</param>
		public RouteDistanceTableItem(Journey journey) :
				base(SettingsScreen.TrimColon(PelroZo.Properties.LanguageStrings.LabelDistance), string.Empty)
		{
			this.journey = journey;
			this.Style = TableCellLayout.Value1;
		}

		/// <summary>
		/// Called when this item is about to be displayed.
		/// </summary>
		protected internal override void OnWillAppear()
		{
			base.OnWillAppear ();
			this.UpdateDetail();
			// Two sources change the text: the route alters the distance and the formatting
			// options alter the units. Both are needed, and both are removed in OnDidDisappear.
			this.journey.RouteChanged += new EventHandler<RouteChangeEventArgs>(OnDependentItemChanged);
			FormattingOptions.Default.OptionsChanged += new EventHandler(OnDependentItemChanged);
		}

		/// <summary>
		/// Called after this item's cell has been hidden.
		/// </summary>
		/// <param name="oldCell">The cell that was hidden.</param>
		protected override void OnDidDisappear(TableCell oldCell)
		{
			base.OnDidDisappear(oldCell);
			this.journey.RouteChanged -= new EventHandler<RouteChangeEventArgs>(OnDependentItemChanged);
			FormattingOptions.Default.OptionsChanged -= new EventHandler(OnDependentItemChanged);
		}

		/// <summary>
		/// Accepts plain EventArgs so one method can serve both the RouteChanged generic handler
		/// and the OptionsChanged handler.
		/// </summary>
		void OnDependentItemChanged(object sender, EventArgs e) 
		{
			this.UpdateDetail();
		}

		void UpdateDetail() 
		{
			Detail = FormattingOptions.Default.FormatDistance(journey.TotalDistance);
		}
	}
}
