/*
 * Shows the trip's current aircraft as the detail text of a table row with a right arrow. The text
 * is refreshed when the row appears and on each aircraft change while it is visible; the
 * subscription is removed when the cell disappears.
 */
using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	internal class RouteAircraftTableItem : TableViewDetailItem
	{
		private Trip trip;
		public RouteAircraftTableItem(Trip trip)
			: base(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelAircraft), string.Empty)
		{
			this.trip = trip;
			Accessory = TableCellAccessory.RightArrow;
			Style = TableCellLayout.Value1;
		}

		protected internal override void OnWillAppear()
		{
			base.OnWillAppear();
			UpdateDetail();
			trip.AircraftChanged += OnAircraftChanged;
		}

		protected override void OnDidDisappear(TableCell oldCell)
		{
			base.OnDidDisappear(oldCell);
			trip.AircraftChanged -= OnAircraftChanged;
		}

		private void UpdateDetail()
		{
			Detail = trip.Aircraft.ToString();
		}

		private void OnAircraftChanged(object sender, EventArgs e)
		{
			UpdateDetail();
		}
	}
}
