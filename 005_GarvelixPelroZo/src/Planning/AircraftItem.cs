/*
 * A table row that shows an aircraft's name and registration and carries a checkmark when that
 * aircraft is the trip's aircraft. While visible, the row follows the aircraft's PropertiesChanged
 * event to refresh its text, and it passes taps to the management screen along with its cell.
 */
using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Generic user interface element for an aircraft.
	/// </summary>
	internal class AircraftItem : TableViewDetailItem
	{
		Aircraft aircraft;
		AircraftManagementScreen screen;
		
		public AircraftItem(Aircraft aircraft, Trip trip, AircraftManagementScreen screen) : base (aircraft.Name, aircraft.Registration)
		{
			this.aircraft = aircraft;
			this.screen = screen;
		
			// The object casts force a reference comparison and bypass any == operator Aircraft
			// may define.
			Accessory = ((object) trip.Aircraft == (object) aircraft ? TableCellAccessory.Checkmark : TableCellAccessory.None);
			AllowDelete = true;
			
			Clicked += OnClicked;
		}
		
		protected internal override void OnWillAppear ()
		{
			base.OnWillAppear ();
			// Refreshing before subscribing picks up changes made while the row was not visible.
			Update ();
			aircraft.PropertiesChanged += OnDependentItemChanged;
		}

		protected override void OnDidDisappear (TableCell oldCell)
		{
			base.OnDidDisappear (oldCell);
			// This unsubscribe pairs with the subscribe in OnWillAppear, so hidden rows stop
			// reacting to aircraft changes.
			aircraft.PropertiesChanged -= OnDependentItemChanged;
		}

		public Aircraft Aircraft
		{
			get { return aircraft; }
		}
		
		void OnDependentItemChanged (object sender, EventArgs e)
		{
			Update ();
		}

		void Update ()
		{
			Text = aircraft.Name;
			Detail = aircraft.Registration;
		}

		void OnClicked (object sender, EventArgs e)
		{
			screen.NotifyAircraftClicked (aircraft, Cell);
		}
	}
}
