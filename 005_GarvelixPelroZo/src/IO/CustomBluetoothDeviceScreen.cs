/*
 * Builds the table for adding or editing a custom Bluetooth device definition. The scan-result
 * constructor names the device, derives its "ble|" transport key, and marks it an NMEA source when
 * the sampled bytes look like an NMEA sentence. The edit constructor takes an existing definition
 * and sets no save button, so its changes are made on that definition object directly.
 * PopulateCore rebuilds every section from customDevice, and each click handler changes
 * customDevice and then calls Populate, so the checkmarks follow the current state. Saving needs
 * at least one device role chosen.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.Graphics;
using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.UI;

using Color = System.Drawing.Color;

using LS = Garvelix.PelroZo.Properties.LanguageStrings;

namespace Garvelix.PelroZo.IO
{
	class CustomBluetoothDeviceScreen : SimpleTableViewController
	{
		private CustomDeviceOptions options;
		private CustomDeviceDefinition customDevice;
		private TableViewButton saveButton;

		public CustomBluetoothDeviceScreen(CustomDeviceOptions options, BluetoothPeripheral bluetoothPeripheral, byte[] receivedBytes)
		{
			this.options = options;

			Title = "Add Bluetooth Device";

			// The transport string is the key BluetoothScanningScreen compares against to detect
			// an already configured peripheral.
			this.customDevice = new CustomDeviceDefinition
			{
				Name = bluetoothPeripheral.Name ?? "Unnamed Device",
				Transport = "ble|" + bluetoothPeripheral.GetIdentifier(),
			};
			// Received bytes are optional; null leaves IsNmeaSource at its default.
			if (receivedBytes != null)
			{
				string receivedAscii = GetReceivedAsciiString(receivedBytes);
				if (receivedAscii != null &&
					ContainsNmeaSentence(receivedAscii))
				{
					this.customDevice.IsNmeaSource = true;
				}
			}

			RightButton = new TableViewButton(LS.ButtonSave, OnSaveButtonClicked);
		}

		private bool ContainsNmeaSentence(string s)
		{
			// A sentence is recognised as CR LF, '$', five characters and a comma: in
			// "\r\n$GPRMC,..." the '\r' is at i, '$' at i+2 and the comma at i+8.
			int i = s.IndexOf("\r\n$");
			// Requiring i below Length minus 10 keeps i+8 inside the string and leaves room after
			// the comma.
			if ((i != -1) &&
				(i < (s.Length - 10)) &&
				(s[i+8] == ','))
			{
				return true;
			}
			return false;
		}

		private static string GetReceivedAsciiString(byte[] receivedBytes)
		{
			// Any decoding exception yields null, which the constructor treats as no NMEA data.
			try
			{
				 return Encoding.ASCII.GetString(receivedBytes);
			}
			catch
			{
				return null;
			}
		}

		public CustomBluetoothDeviceScreen(CustomDeviceOptions options, CustomDeviceDefinition customDevice)
		{
			this.options = options;
			this.customDevice = customDevice;

			Title = "Edit Bluetooth Device";
		}

		private void OnSaveButtonClicked(object sender, EventArgs e)
		{
			// The device must act as at least one of radio, autopilot or NMEA source before it is
			// added.
			if (customDevice.RadioType == RadioType.None &&
				customDevice.AutopilotType == AutopilotType.None &&
				!customDevice.IsNmeaSource)
			{
				UserInterfaceServices.Instance.ShowWarningMessage("You must choose what kind of device is connected.");
				return;
			}

			options.AddDevice(customDevice);
			UserInterfaceHelpers.DismissPopovers();
		}

		protected override TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();

			var items = new List<TableViewItem>();
			items.Add(new TableViewBoundTextViewItem(40, customDevice, nameof(CustomDeviceDefinition.Name)));
			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LS.LabelName), items));

			items = new List<TableViewItem>();
			items.Add(new TableViewDetailItem("Radio", "Send frequencies to the radio by tapping them")
			{
				Accessory = customDevice.RadioType == RadioType.None ? TableCellAccessory.None : TableCellAccessory.Checkmark,
			});
			// The handler is attached to the item just added, which is the last in the list.
			items[items.Count - 1].Clicked += OnRadioClicked;
			
			items.Add(new TableViewDetailItem("Autopilot", "Send current waypoint and course to the autopilot")
			{
				Accessory = customDevice.AutopilotType == AutopilotType.None ? TableCellAccessory.None : TableCellAccessory.Checkmark,
			});
			items[items.Count - 1].Clicked += OnAutopilotClicked;

			items.Add(new TableViewDetailItem("NMEA (FLARM or GPS)", "Receive GPS position and traffic information")
			{
				Accessory = customDevice.IsNmeaSource ? TableCellAccessory.Checkmark : TableCellAccessory.None,
			});
			items[items.Count - 1].Clicked += OnNmeaClicked;

			categories.Add(new TableViewCategory("Connected Device Type", items));

			// Radio type and frequency slot choices appear only once the radio role is on.
			if (customDevice.RadioType != RadioType.None)
			{
				items = new List<TableViewItem>();
				AddRadioTypeItem(items, RadioType.GarminGtr225);
				AddRadioTypeItem(items, RadioType.FunkeAtr833);
				AddRadioTypeItem(items, RadioType.TQKrt2);
				AddRadioTypeItem(items, RadioType.Becker);
				categories.Add(new TableViewCategory("Radio Type", items));
			}

			if (customDevice.RadioType != RadioType.None)
			{
				items = new List<TableViewItem>();
				AddRadioFrequencySlotItem(items, RadioFrequencySlot.Standby);
				AddRadioFrequencySlotItem(items, RadioFrequencySlot.Active);
				categories.Add(new TableViewCategory("Radio Frequency Slot", items));
			}

			// Per-message choices appear only for the NMEA autopilot type.
			if (customDevice.AutopilotType == AutopilotType.Nmea)
			{
				items = new List<TableViewItem>();
				AddAutopilotMessageItem(items, AutopilotMessages.All);
				AddAutopilotMessageItem(items, AutopilotMessages.Gprmc);
				AddAutopilotMessageItem(items, AutopilotMessages.Gprmb);
				AddAutopilotMessageItem(items, AutopilotMessages.Gpgga);
				AddAutopilotMessageItem(items, AutopilotMessages.Gpgsa);
				AddAutopilotMessageItem(items, AutopilotMessages.Gpgll);
				AddAutopilotMessageItem(items, AutopilotMessages.Gpbod);
				AddAutopilotMessageItem(items, AutopilotMessages.Gpbwc);
				AddAutopilotMessageItem(items, AutopilotMessages.Gpvtg);
				AddAutopilotMessageItem(items, AutopilotMessages.Gpxte);
				AddAutopilotMessageItem(items, AutopilotMessages.Gpapb);
				AddAutopilotMessageItem(items, AutopilotMessages.GprteGpwpl);
				categories.Add(new TableViewCategory("Autopilot Messages", items));
			}

			// Remove is offered only for a device that the options already contain.
			if (options.ContainsDevice(customDevice))
			{
				items = new List<TableViewItem>();
				items.Add(new TableViewItem("Remove Device") { ForeColor = Color.Red });
				items[items.Count - 1].Clicked += OnRemoveDeviceClicked;
				categories.Add(new TableViewCategory(null, items));
			}

			return new TableViewItemSource(categories);
		}

		private void OnNmeaClicked(object sender, EventArgs e)
		{
			customDevice.IsNmeaSource = !customDevice.IsNmeaSource;
			Populate();
		}

		private void OnAutopilotClicked(object sender, EventArgs e)
		{
			// Turning the role on selects Nmea; turning it off returns to None, which also hides
			// the message section.
			if (customDevice.AutopilotType == AutopilotType.None)
			{
				customDevice.AutopilotType = AutopilotType.Nmea;
			}
			else
			{
				customDevice.AutopilotType = AutopilotType.None;
			}
			
			Populate();
		}

		private void OnRadioClicked(object sender, EventArgs e)
		{
			// Turning the radio on picks GarminGtr225 as the starting type, which the type list
			// can then change.
			if (customDevice.RadioType == RadioType.None)
			{
				customDevice.RadioType = RadioType.GarminGtr225;
			}
			else
			{
				customDevice.RadioType = RadioType.None;
			}

			Populate();
		}

		private void AddAutopilotMessageItem(List<TableViewItem> items, AutopilotMessages message)
		{
			// Enum names are upper-cased for display, so Gprmc shows as "GPRMC"; All and
			// GprteGpwpl get their own labels.
			string name = message.ToString().ToUpperInvariant();
			if (message == AutopilotMessages.All)
			{
				name = "All";
			}
			if (message == AutopilotMessages.GprteGpwpl)
			{
				name = "GPRTE + GPWPL";
			}
			var item = new TableViewItem(name)
			{
				Tag = message,
			};

			if (message == AutopilotMessages.All)
			{
				// All is checked only when the stored value is exactly All.
				item.Accessory = (customDevice.AutopilotMessages == AutopilotMessages.All) ? TableCellAccessory.Checkmark : TableCellAccessory.None;
			}
			else
			{
				// A single message is checked when all of its bits are set in the stored flags.
				item.Accessory = ((customDevice.AutopilotMessages & message) == message) ? TableCellAccessory.Checkmark : TableCellAccessory.None;
			}
			item.Clicked += OnAutopilotMessageClicked;
			items.Add(item);
		}

		private void OnAutopilotMessageClicked(object sender, EventArgs e)
		{
			var message = (AutopilotMessages)((TableViewItem)sender).Tag;
			// Choosing All replaces the flags with All; any other item toggles just its own bits,
			// so clicking GPRMC while it is set clears that bit and leaves the rest.
			if (message == AutopilotMessages.All)
			{
				customDevice.AutopilotMessages = message;
			}
			else
			{
				if ((customDevice.AutopilotMessages & message) == message)
				{
					customDevice.AutopilotMessages &= ~message;
				}
				else
				{
					customDevice.AutopilotMessages |= message;
				}
			}

			Populate();
		}

		private void AddRadioFrequencySlotItem(List<TableViewItem> items, RadioFrequencySlot slot)
		{
			items.Add(new TableViewItem(slot.ToString())
			{
				Tag = slot,
				Accessory = (customDevice.RadioFrequencySlot == slot) ? TableCellAccessory.Checkmark : TableCellAccessory.None,
			});
			items[items.Count - 1].Clicked += OnRadioFrequencySlotClicked;
		}

		private void OnRadioFrequencySlotClicked(object sender, EventArgs e)
		{
			// Only one slot is stored, so picking one replaces the previous choice.
			var slot = (RadioFrequencySlot)((TableViewItem)sender).Tag;
			customDevice.RadioFrequencySlot = slot;

			Populate();
		}

		private void AddRadioTypeItem(List<TableViewItem> items, RadioType radioType)
		{
			items.Add(new TableViewItem(GetRadioTypeText(radioType))
			{
				Tag = radioType,
				Accessory = (customDevice.RadioType == radioType) ? TableCellAccessory.Checkmark : TableCellAccessory.None,
			});
			items[items.Count - 1].Clicked += OnRadioTypeClicked;
		}

		private void OnRadioTypeClicked(object sender, EventArgs e)
		{
			var radioType = (RadioType)((TableViewItem)sender).Tag;
			customDevice.RadioType = radioType;

			Populate();
		}

		/// <summary>
		/// Any type without a case here shows as "Unknown".
		/// </summary>
		private static string GetRadioTypeText(RadioType radioType)
		{
			switch (radioType)
			{
				case RadioType.GarminGtr225:
					return "Garmin GTR225 Compatible";
				case RadioType.FunkeAtr833:
					return "Funke ATR833";
				case RadioType.TQKrt2:
					return "TQ KRT2";
				case RadioType.Becker:
					return "Becker AR620X";
				default:
					return "Unknown";
			}
		}

		private void OnRemoveDeviceClicked(object sender, EventArgs e)
		{
			string message = "Are you sure you wish to remove this device?";
			// The device is removed and the popover dismissed only after the user confirms.
			UserInterfaceServices.Instance.ShowYesNo(message, () =>
			{
				options.RemoveDevice(customDevice);
				UserInterfaceHelpers.DismissPopovers();
			});
		}
	}
}
