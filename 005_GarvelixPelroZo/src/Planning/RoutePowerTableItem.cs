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
	/// Row showing the journey's cruise profile as text. It is refreshed on route changes while
	/// visible.
	/// </summary>
	class RoutePowerTableItem : TableViewDetailItem
	{
		Journey journey;
		
		/// <summary>
		/// Create a new route power table item.
		/// </summary>
		/// <param name="journey">The journey to display power for.</param>
		public RoutePowerTableItem(Journey journey) : 
			base (SettingsScreen.TrimColon(PelroZo.Properties.LanguageStrings.LabelPwrSpeed), journey.CruiseProfile.ToString())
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
			base.OnWillAppear();
			this.UpdateDetail();
			this.journey.RouteChanged += new EventHandler<RouteChangeEventArgs>(OnRouteChanged);
		}

		/// <summary>
		/// Called after this item's cell has been hidden.
		/// </summary>
		/// <param name="oldCell">The cell that was hidden.</param>
		protected override void OnDidDisappear(TableCell oldCell)
		{
			base.OnDidDisappear(oldCell);
			this.journey.RouteChanged -= new EventHandler<RouteChangeEventArgs>(OnRouteChanged);
		}
		
		void UpdateDetail() 
		{
			this.Detail = this.journey.CruiseProfile.ToString();
		}
		
		/// <summary>
		/// Route changes can change the cruise profile text, so the detail is rebuilt from the
		/// journey each time.
		/// </summary>
		void OnRouteChanged(object sender, EventArgs e) 
		{
			this.UpdateDetail();
		}
	}
}
