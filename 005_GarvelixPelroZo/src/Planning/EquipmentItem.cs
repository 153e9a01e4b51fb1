/*
 * A switch row labelled with one AircraftEquipment's name, starting in the given state; each
 * toggle calls the owning EquipmentEditorScreen, which then reads Checked from every row.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	class EquipmentItem : TableViewSwitchItem
	{
		private EquipmentEditorScreen screen;
		private AircraftEquipment equipment;

		public EquipmentItem(EquipmentEditorScreen screen, AircraftEquipment equipment, bool on)
			: base(equipment.Name)
		{
			this.screen = screen;
			this.equipment = equipment;
			Checked = on;
		}

		public AircraftEquipment Equipment
		{
			get
			{
				return equipment;
			}
		}

		protected override void OnSwitchValueChanged()
		{
			screen.EquipmentItemSwitchChanged(this);
		}

		protected internal override void OnWillAppear()
		{
			base.OnWillAppear();
		}
	}
}
