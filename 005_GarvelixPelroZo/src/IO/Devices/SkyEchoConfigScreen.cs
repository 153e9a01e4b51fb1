/*
 * Loads the receiver's settings once when the screen first appears and edits the callsign, hex
 * code, emitter category, ADS-B transmit flag and receiver mode through bound table items. Before
 * the load finishes the table is empty and Save is disabled. PopulateCore decides which sections
 * to show from the current transmit flag, and property setters or click handlers call Populate
 * when a change alters that layout. On save, the edited values are merged back into the same JSON
 * "setup" object that was loaded, so fields this screen does not touch are written back unchanged.
 */
using System;

using Garvelix.Aviation;

using LightJson;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Navigation;
using System.Collections.Generic;
using System.ComponentModel;
using AircraftSymbolType = Garvelix.Aviation.AircraftSymbolType;

namespace Garvelix.PelroZo.IO.Devices
{
	internal class SkyEchoConfigScreen : SimpleTableViewController
	{
		/// <summary>
		/// Undefined is the default field value and stays in place when neither the FLARM nor the
		/// UAT control bit was set on load.
		/// </summary>
		public enum SkyEchoReceiverMode
		{
			Undefined = 0,
			Uat = 1,
			Flarm = 2
		}

		/// <summary>
		/// Numeric values are written to the device's "emitterCategory" field as they stand, and
		/// loaded values are cast back to this enum.
		/// </summary>
		public enum FriendlyEmitterCategory
		{
			[Description("Light Aircraft (ICAO)")]
			LightAircraft = 1,
			[Description("Helicopter, Gyrocopter")]
			Rotorcraft = 7,
			[Description("Glider")]
			Glider = 9,
			[Description("Ultralight, Hang glider, Paraglider")]
			Ultralight = 12
		}

		Trip trip;
		SkyEchoDevice client;

		/// <summary>
		/// Null means the settings have not been loaded yet; OnAppearing and PopulateCore both test
		/// against it.
		/// </summary>
		JsonValue settingsObject = JsonValue.Null;
		string hexCodeString;
		string callsign;
		FriendlyEmitterCategory emitterCategory;
		bool adsbTransmitEnabled;
		SkyEchoReceiverMode receiverMode;
	 
		public SkyEchoConfigScreen(Trip trip, SkyEchoDevice client, DismissType dismissType)
		{
			this.trip = trip;
			this.client = client;
			
			DismissType = dismissType;
			Title = "SkyEcho Configuration";

			RightButton = new TableViewButton(Properties.LanguageStrings.ButtonSave, OnSaveClicked);
			// Enabled only after OnAppearing has loaded settings, since OnSaveClicked reads
			// settingsObject["setup"].
			RightButton.Enabled = false;
		}

		async void OnSaveClicked(object sender, EventArgs e)
		{
			Busy = true;
			
			// Edits the loaded object in place, so any other setup fields are sent back as they
			// were read.
			JsonValue setupObject = settingsObject["setup"];
			// Only bits 0x02, 0x40 and 0x01 are changed and all others are kept. For example, 0x43
			// with transmit off and UAT mode becomes 0x41, then 0x01, then 0x01.
			int control = (int)setupObject["control"].AsNumber;
			if(AdsbTransmitEnabled)
				control |= 0x02;
			else
				control &= ~0x02;

			if(ReceiverMode == SkyEchoReceiverMode.Flarm)
				control |= 0x40;
			else
				control &= ~0x40;
				
			// Undefined mode clears both the FLARM and UAT bits.
			if(ReceiverMode == SkyEchoReceiverMode.Uat)
				control |= 0x01;
			else
				control &= ~0x01;

			setupObject["callsign"] = Callsign;
			setupObject["icaoAddress"] = OtherAircraftIdentifier.ParseHexcode(HexCodeString);
			setupObject["control"] = control;
			setupObject["emitterCategory"] = (int)EmitterCategory;

			try
			{
				await SkyEchoDevice.SaveSettingsToDevice(settingsObject);
				Busy = false;

				// The screen closes only after a successful send; on failure it stays open so the
				// user can retry.
				Close();
			}
			catch(Exception ex)
			{
				Busy = false;
				UserInterfaceServices.Instance.ShowErrorMessage("Failed to send settings to device: " + ex.Message);
			}
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> mainCategories = new List<TableViewCategory>();
			
			// Until settings arrive the screen shows no rows at all.
			if(settingsObject != JsonValue.Null)
			{
				List<TableViewItem> list = new List<TableViewItem>();
			
				list.Add(new TableViewBoundSwitchItem("Transmit ADS-B", this, "AdsbTransmitEnabled"));
				
				// Callsign, hex code and aircraft type are offered only while transmit is on;
				// turning it on or off repopulates through the AdsbTransmitEnabled setter.
				if(AdsbTransmitEnabled)
				{
					list.Add(new TableViewBoundTextFieldItem("Callsign", this, "Callsign") { MakeUppercase = true, ClearsOnFocus = true });
					
					list.Add(new TableViewBoundTextFieldItem("Hex Code", this, "HexCodeString") { MakeUppercase = true, ClearsOnFocus = true });

					list.Add(new TableViewEnumItem2(this, "Aircraft Type", this, "EmitterCategory",
						FriendlyEmitterCategory.LightAircraft, FriendlyEmitterCategory.Rotorcraft, FriendlyEmitterCategory.Ultralight, FriendlyEmitterCategory.Glider));
				}

				mainCategories.Add(new TableViewCategory(null, list));

				if(!AdsbTransmitEnabled)
				{
					list = new List<TableViewItem>();

					string infoText;
					// A zero hex code is treated as "not set" on the planned aircraft.
					if(trip.Aircraft.HexCodeNumber == 0)
						infoText = "If you are flying an aircraft emitting ADS-B, you need to configure SkyDemon to ignore your own aircraft by setting its Hex Code in the aircraft editor.";
					else
						infoText = "SkyDemon is currently configured to ignore Hex Code " + OtherAircraftIdentifier.FormatHexcode(trip.Aircraft.HexCodeNumber) + ".";

					InfoBubbleView infoView = new InfoBubbleView(infoText, Width);
					list.Add(new TableViewControlHostItem(infoView));

					mainCategories.Add(new TableViewCategory(null, list));
				}

				// A placeholder aircraft has no details to copy, so the shortcut row is hidden.
				if(!trip.Aircraft.IsPlaceholder && AdsbTransmitEnabled)
				{
					list = new List<TableViewItem>();
					list.Add(new TableViewDetailItem("Set for Planned Aircraft", trip.Aircraft.FriendlyNameAndRegistration));
					list[list.Count - 1].Clicked += OnSetForCurrentAircraft;
					
					mainCategories.Add(new TableViewCategory(null, list));
				}

				list = new List<TableViewItem>();

				// UAT and FLARM behave as a radio pair: only the selected mode gets a checkmark,
				// and each click repopulates to move it.
				list.Add(new TableViewItem("UAT") { Accessory = ReceiverMode == SkyEchoReceiverMode.Uat ? TableCellAccessory.Checkmark : TableCellAccessory.None } );
				list[list.Count - 1].Clicked += (o, e) => SelectReceiverMode(SkyEchoReceiverMode.Uat);
				
				list.Add(new TableViewItem("FLARM") { Accessory = ReceiverMode == SkyEchoReceiverMode.Flarm ? TableCellAccessory.Checkmark : TableCellAccessory.None } );
				list[list.Count - 1].Clicked += (o, e) => SelectReceiverMode(SkyEchoReceiverMode.Flarm);

				mainCategories.Add(new TableViewCategory("Receiver Mode", list));

				list = new List<TableViewItem>();
				// Counters are read from the connected device when the table is built and change
				// on screen only when the table is repopulated.
				list.Add(new TableViewDetailItem("ADS-B Aircraft Received", client.AdsbTargetsReceived.ToString("n0")) { Style = TableCellLayout.Value1 });
				list.Add(new TableViewDetailItem("FLARM Aircraft Decoded", client.FlarmTargetsDecoded.ToString("n0")) { Style = TableCellLayout.Value1 });
				
				mainCategories.Add(new TableViewCategory("Statistics", list));
			}

			return new TableViewItemSource(mainCategories);
		}

		void SelectReceiverMode(SkyEchoReceiverMode receiverMode)
		{
			ReceiverMode = receiverMode;
			Populate();
		}

		/// <summary>
		/// Copies registration, hex code and airframe type from the planned aircraft, but only if
		/// both registration and hex code are set.
		/// </summary>
		void OnSetForCurrentAircraft(object sender, EventArgs e)
		{
			if(trip.Aircraft.Registration.Length == 0 || trip.Aircraft.HexCodeNumber == 0)
			{
				UserInterfaceServices.Instance.ShowMessage("You need to configure your aircraft registration and hex code to use this feature.");
				return;
			}
			
			Callsign = trip.Aircraft.Registration;
			// Goes through the HexCodeString setter, which throws on a code that parses to zero;
			// the guard above rules out a zero stored code.
			HexCodeString = trip.Aircraft.HexCode;
			EmitterCategory = AirframeTypeToFriendlyEmitterCategory(trip.Aircraft.AirframeType);

			Populate();
		}

		/// <summary>
		/// FastRotor and Microlight map to Rotorcraft, and any type not listed falls back to
		/// LightAircraft.
		/// </summary>
		FriendlyEmitterCategory AirframeTypeToFriendlyEmitterCategory(AircraftSymbolType airframeType)
		{
			switch(airframeType)
			{
				case AircraftSymbolType.Aeroplane:
					return FriendlyEmitterCategory.LightAircraft;
				case AircraftSymbolType.FastRotor:
				case AircraftSymbolType.Microlight:
					return FriendlyEmitterCategory.Rotorcraft;
				case AircraftSymbolType.Glider:
					return FriendlyEmitterCategory.Glider;
				case AircraftSymbolType.FlexWing:
					return FriendlyEmitterCategory.Ultralight;
				default:
					return FriendlyEmitterCategory.LightAircraft;
			}
		}

		public FriendlyEmitterCategory EmitterCategory
		{
			get
			{
				return emitterCategory;
			}
		
			set
			{
				emitterCategory = value;
			}
		}

		public SkyEchoReceiverMode ReceiverMode
		{
			get
			{
				return receiverMode;
			}
		
			set
			{
				receiverMode = value;
			}
		}

		public string Callsign
		{
			get
			{
				return callsign;
			}
		
			set
			{
				// Input is filtered by the device helper, so the stored callsign can differ from
				// what was typed.
				callsign = SkyEchoDevice.StripInvalidCallsignCharacters(value);
			}
		}
		
		public string HexCodeString
		{
			get
			{
				return hexCodeString;
			}
		
			set
			{
				// A value that parses to zero is rejected by throwing and leaves the stored string
				// unchanged.
				uint code = OtherAircraftIdentifier.ParseHexcode(value);
				if(code == 0)
					throw new Exception();

				if(value != hexCodeString)
				{
					hexCodeString = value;
				}
			}
		}

		public bool AdsbTransmitEnabled
		{
			get
			{
				return adsbTransmitEnabled;
			}
		
			set
			{
				// Repopulates only on a real change, because the table layout depends on this
				// flag.
				if(value != adsbTransmitEnabled)
				{
					adsbTransmitEnabled = value;
					Populate();
				}
			}
		}

		public override async void OnAppearing()
		{
			base.OnAppearing();

			// Runs once per screen: later appearances keep the user's unsaved edits instead of
			// reloading them.
			if(settingsObject != JsonValue.Null)
				return;

			Busy = true;

			try
			{
				settingsObject = await SkyEchoDevice.GetSettingsFromDevice();

				JsonValue setupObject = settingsObject["setup"];

				// Backing fields are set directly so the setters' filtering, validation and
				// repopulation are skipped; Populate runs once at the end.
				callsign = setupObject["callsign"].AsString;
				// The all-asterisk value is shown as an empty callsign.
				if(callsign == "********")
					callsign = string.Empty;

				int icaoAddress = (int)setupObject["icaoAddress"].AsNumber;
				hexCodeString = OtherAircraftIdentifier.FormatHexcode((uint)icaoAddress);

				int control = (int)setupObject["control"].AsNumber;
				// Bit 0x02 is transmit; FLARM (0x40) wins over UAT (0x01) if both are set.
				adsbTransmitEnabled = (control & 0x2) == 0x2;

				if((control & 0x40) == 0x40)
					receiverMode = SkyEchoReceiverMode.Flarm;
				else if((control & 0x01) == 0x01)
					receiverMode = SkyEchoReceiverMode.Uat;
				
				emitterCategory = (FriendlyEmitterCategory)(int)setupObject["emitterCategory"].AsNumber;

				Populate();

				Busy = false;
				RightButton.Enabled = true;
			}
			catch(Exception e)
			{
				Busy = false;
				// On a failed load the screen is closed first, and then the error is reported.
				Close();
				
				UserInterfaceServices.Instance.ShowErrorMessage("Failed to get settings from device: " + e.Message);			
			}
		}
	}
}
