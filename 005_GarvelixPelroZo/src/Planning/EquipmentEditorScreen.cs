/*
 * Shows an aircraft's equipment as on/off switch rows in two groups, each mirroring one of the two
 * AircraftEquipmentList objects passed in; when an aircraft is given, it adds free-text rows for
 * other comms, other nav and PBN equipment. PopulateCore builds the switch rows and keeps them in
 * cnaItems and survItems. Each toggle comes back through EquipmentItemSwitchChanged, which copies
 * every switch state into the lists and raises SelectedEquipmentChanged. On leaving,
 * OnDisappearing sets two entries from the aircraft's text fields.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

using Math = System.Math;

namespace Garvelix.PelroZo.Planning
{
	class EquipmentEditorScreen : SimpleTableViewController
	{
		private AircraftEquipmentList equipmentListCna;
		private AircraftEquipmentList equipmentListSurv;
		/// <summary>
		/// Filled by PopulateCore and read by UpdateEquipment, whose loops treat every entry as an
		/// EquipmentItem.
		/// </summary>
		private List<TableViewItem> cnaItems;
		private List<TableViewItem> survItems;

		private Aircraft aircraft;

		public event EventHandler SelectedEquipmentChanged;

		public EquipmentEditorScreen(AircraftEquipmentList equipmentListCna, AircraftEquipmentList equipmentListSurv, Aircraft aircraft)
		{
			this.equipmentListCna = equipmentListCna;
			this.equipmentListSurv = equipmentListSurv;
			this.aircraft = aircraft;

			Title = LanguageStrings.WindowAircraftEquipmentEditor;
		}

		public override void OnDisappearing()
		{
			if (aircraft != null)
			{
				// The "Z" entry is switched on when either the other-comms or other-nav text is
				// non-empty and off when both are empty, whatever its switch showed.
				bool gnss = aircraft.OtherCommsEquipment.Length > 0 || aircraft.OtherNavEquipment.Length > 0;
				equipmentListCna.SetEquipment(AircraftEquipmentList.FindEquipment(AircraftEquipmentList.CommunicationNavigationApproach, "Z"), gnss);

				// The "R" entry likewise follows whether any PBN text exists. Both go only to the
				// first list, and no SelectedEquipmentChanged is raised for them.
				bool galileo = aircraft.PbnEquipment.Length > 0;
				equipmentListCna.SetEquipment(AircraftEquipmentList.FindEquipment(AircraftEquipmentList.CommunicationNavigationApproach, "R"), galileo);
			}

			base.OnDisappearing();
		}

		protected virtual void OnSelectedEquipmentChanged(EventArgs e)
		{
			if (SelectedEquipmentChanged != null)
			{
				SelectedEquipmentChanged(this, e);
			}
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			// C, N, A

			cnaItems = new List<TableViewItem>();

			PopulateEquipment(cnaItems, AircraftEquipmentList.CommunicationNavigationApproach, equipmentListCna);

			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelCommNavApchEquipment), cnaItems));

			// Surv

			survItems = new List<TableViewItem>();

			PopulateEquipment(survItems, AircraftEquipmentList.Surveillance, equipmentListSurv);

			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelSurveillanceEquipment), survItems));

			if (aircraft != null)
			{
				List<TableViewItem> items;

				// Other communications equipment

				items = new List<TableViewItem>();
				// Bound by property name to the aircraft; the next line ORs in capital-letter
				// input so the item's existing input flags are kept.
				items.Add(new AftnTextViewItem(70f, aircraft, "OtherCommsEquipment"));
				((TableViewBoundTextViewItem)items[items.Count - 1]).InputType = ((TableViewBoundTextViewItem)items[items.Count - 1]).InputType | Android.Text.InputTypes.TextFlagCapCharacters;
				categories.Add(new TableViewCategory("Other Communications Equipment", items));

				// Other navigation equipment

				items = new List<TableViewItem>();
				items.Add(new AftnTextViewItem(70f, aircraft, "OtherNavEquipment"));
				((TableViewBoundTextViewItem)items[items.Count - 1]).InputType = ((TableViewBoundTextViewItem)items[items.Count - 1]).InputType | Android.Text.InputTypes.TextFlagCapCharacters;
				categories.Add(new TableViewCategory("Other Navigation Equipment", items));

				// PBN

				items = new List<TableViewItem>();
				// Bound to this screen's PbnEquipment rather than the aircraft's, so entered text
				// passes through the validation in that setter.
				items.Add(new TableViewBoundTextViewItem(40f, this, "PbnEquipment"));
				((TableViewBoundTextViewItem)items[items.Count - 1]).InputType = ((TableViewBoundTextViewItem)items[items.Count - 1]).InputType | Android.Text.InputTypes.TextFlagCapCharacters;
				categories.Add(new TableViewCategory("Performance-Based Navigation (PBN) Equipment", items));
			}

			return new TableViewItemSource(categories);
		}

		public string PbnEquipment
		{
			get
			{
				return aircraft.PbnEquipment;
			}
			set
			{
				// An empty string clears the value without validation; non-empty text must pass
				// FlightPlan.IsValidPbn, otherwise the setter throws and the aircraft keeps its
				// old value.
				if (value.Length > 0 && !FlightPlan.IsValidPbn(value))
				{
					throw new Exception("Invalid PBN Equpiment.");
				}
				else
				{
					aircraft.PbnEquipment = value;
				}
			}
		}

		private void PopulateEquipment(List<TableViewItem> items, IList<AircraftEquipment> list, AircraftEquipmentList equipmentList)
		{
			foreach (AircraftEquipment equipment in list)
			{
				EquipmentItem equipmentItem = new EquipmentItem(this, equipment, equipmentList.GetEquipment(equipment));
				items.Add(equipmentItem);
			}
		}

		public void EquipmentItemSwitchChanged(EquipmentItem equipmentItem)
		{
			UpdateEquipment();
		}

		private void UpdateEquipment()
		{
			// Every row of both groups is copied, not only the toggled one, so both lists match
			// the screen after any toggle.
			foreach (EquipmentItem item in cnaItems)
			{
				equipmentListCna.SetEquipment(item.Equipment, item.Checked);
			}

			foreach (EquipmentItem item in survItems)
			{
				equipmentListSurv.SetEquipment(item.Equipment, item.Checked);
			}

			OnSelectedEquipmentChanged(EventArgs.Empty);
		}
	}
}
