/*
 * Builds two settings screens that list external device sources as switches bound by property name
 * to the third-party device options, plus user-defined Bluetooth devices. The main screen shows a
 * fixed Location Services row, a short popular list, a link to the full list and the saved
 * Bluetooth devices with an add entry. The full-list screen groups the devices by kind. The static
 * factories on ConnectivityScreen are shared by both screens, so each device row looks the same in
 * either place. Each screen listens for OptionsChanged only while visible and rebuilds its whole
 * table on every change, so conditional rows such as the Air Connect key reflect the current
 * options.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO.Devices.Transport;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.UI
{
    /// <summary>
    /// Top-level connectivity menu: a help bubble header, then categories built fresh by
    /// PopulateCore each time the table is populated.
    /// </summary>
    internal class ConnectivityScreen : SimpleTableViewController
    {

        private ApplicationEnvironment environment;

        /// <summary>
        /// The help text is a format string whose placeholder is filled with the Go Flying button
        /// caption, so the hint names the button the user actually sees.
        /// </summary>
        public ConnectivityScreen(ApplicationEnvironment environment)
        {
            this.environment = environment;
            Title = LanguageStrings.MenuConnectivityOptions;

            var help = string.Format(LanguageStrings.HelpThirdPartyDevices, LanguageStrings.ButtonGoFlying);
            HeaderView = new InfoBubbleView(help);
        }

        /// <summary>
        /// Unlike the other factories, this row also gets a second detail line with the FLARM
        /// licence status, so it needs the licensing service.
        /// </summary>
        public static TableViewItem CreateSkyEcho2(ThirdPartyDeviceOptions options, LicensingService licensingService)
        {
            // The property is passed as a name string, so nameof keeps the binding valid if the
            // options property is renamed.
            var result = new WrappingBoundSwitchItem("SkyEcho 2", options, nameof(options.SkyEcho2))
            {
                Detail = "Provides GPS and Traffic",
                Style = TableCellLayout.Subtitle
            };

            AddFlarmDecodingInformation(result, licensingService);

            return result;
        }

        public static TableViewItem CreatePilotAware(ThirdPartyDeviceOptions options)
        {
            return new WrappingBoundSwitchItem("PilotAware", options, nameof(options.PilotAware))
            {
                Detail = "Provides GPS and Traffic",
                Style = TableCellLayout.Subtitle
            };
        }

        public static TableViewItem CreateFlybox(ThirdPartyDeviceOptions options)
        {
            return new WrappingBoundSwitchItem("Flybox", options, nameof(options.Flybox))
            {
                Detail = "Provides GPS and Barometric Altitude, Accepts Autopilot Control",
                Style = TableCellLayout.Subtitle
            };
        }

        public static TableViewItem CreateLevil(ThirdPartyDeviceOptions options)
        {
            return new WrappingBoundSwitchItem("Levil Devices", options, nameof(options.Levil))
            {
                Detail = "Provides GPS and Traffic, Accepts Autopilot Control",
                Style = TableCellLayout.Subtitle
            };
        }

        /// <summary>
        /// Appends rather than returns because it adds one or two rows: the switch, and the key
        /// field only while FlarmDevice is true when the list is built.
        /// </summary>
        public static void AddFlarmAirConnect(List<TableViewItem> items, ThirdPartyDeviceOptions options)
        {
            var airConnectItem = new WrappingBoundSwitchItem("FLARM with Air Connect", options, nameof(options.FlarmDevice))
            {
                Detail = "Provides GPS and Traffic",
                Style = TableCellLayout.Subtitle
            };

            items.Add(airConnectItem);

            // If Air Connect is selected, show a text box to enter the key
            if (options.FlarmDevice)
            {
                // This field exists only in tables built while the switch is on, so toggling it
                // has a visible effect only after a repopulate.
                items.Add(new TableViewBoundTextFieldItem("Air Connect Key", options, nameof(options.FlarmDeviceAirConnectKey)));
            }
        }

        public static TableViewItem CreateAT1(ThirdPartyDeviceOptions options)
        {
            return new WrappingBoundSwitchItem("Air Avionics AT-1", options, nameof(options.AirAvionicsAT1))
            {
                Detail = "Provides GPS and Traffic",
                Style = TableCellLayout.Subtitle
            };
        }

        public static TableViewItem CreatePowerflarmFusion(ThirdPartyDeviceOptions options)
        {
            return new WrappingBoundSwitchItem("PowerFLARM Fusion/Flex", options, nameof(options.PowerFlarmFusion))
            {
                Detail = "Provides GPS and Traffic",
                Style = TableCellLayout.Subtitle
            };
        }

        public static TableViewItem CreateGalsavexSkyview(ThirdPartyDeviceOptions options)
        {
            return new WrappingBoundSwitchItem("Galsavex SkyView", options, nameof(options.GalsavexSkyView))
            {
                Detail = "Provides GPS, Accepts Planned Route",
                Style = TableCellLayout.Subtitle
            };
        }

        public static TableViewItem CreateAvidyneIfd(ThirdPartyDeviceOptions options)
        {
            return new WrappingBoundSwitchItem("Avidyne IFD", options, nameof(options.AvidyneIfd))
            {
                Detail = "Provides GPS, Accepts Planned Route",
                Style = TableCellLayout.Subtitle
            };
        }

        /// <summary>
        /// The generic Flight Simulator label is bound to the XPlane option.
        /// </summary>
        public static TableViewItem CreateFlightSimulator(ThirdPartyDeviceOptions options)
        {
            return new WrappingBoundSwitchItem("Flight Simulator", options, nameof(options.XPlane))
            {
                Detail = "Compatible with X-Plane",
                Style = TableCellLayout.Subtitle
            };
        }

        /// <summary>
        /// Binding target for the Location Services row: it always reads true and ignores writes,
        /// so that switch always shows as on.
        /// </summary>
        public bool DummyTrue { get { return true; } set { } }

        /// <summary>
        /// Category order sets the on-screen order: Location Services, Most Popular, the All
        /// Devices link, then Bluetooth.
        /// </summary>
        protected override TableViewItemSource PopulateCore()
        {
            var categories = new List<TableViewCategory>();

            List<TableViewItem> items;

            var options = environment.Options.ThirdPartyDeviceOptions;

            // Add Location Services (the user can't change this, but it is sort of relevant.)
            items = new List<TableViewItem>();
            // The switch is bound to this screen's DummyTrue rather than to an option and is
            // disabled, because location access is not a user setting here.
            items.Add(new WrappingBoundSwitchItem("Location Services", this, nameof(DummyTrue))
            {
                Detail = "Provides GPS, includes Bluetooth GPS",
                Style = TableCellLayout.Subtitle,
                IsEnabled = false
            });
            // A null title gives an unheaded group, used both here and for the All Devices link.
            categories.Add(new TableViewCategory(null, items));

            // Add frequently used devices
            items = new List<TableViewItem>();

            items.Add(CreateSkyEcho2(options, environment.Licensing));
            items.Add(CreatePilotAware(options));
            items.Add(CreateFlightSimulator(options));

            categories.Add(new TableViewCategory("Most Popular", items));

            // Add All Devices
            items = new List<TableViewItem>();
            items.Add(new TableViewItem("All Devices")
            {
                Accessory = TableCellAccessory.RightArrow
            });
            // The handler is attached through the last list index because the item was created
            // inline in the Add call.
            items[items.Count - 1].Clicked += OnAllDevicesClicked;
            categories.Add(new TableViewCategory(null, items));

            // Add Bluetooth stuff
            items = new List<TableViewItem>();

            // Add bluetooth devices
            var customDeviceOptions = environment.Options.CustomDeviceOptions;
            // Only devices whose Transport string starts with the prefix "ble|" are listed here;
            // devices with any other transport prefix are left out of this screen.
            foreach (var device in customDeviceOptions.Devices)
            {
                if (device.Transport.StartsWith("ble|"))
                {
                    items.Add(new TableViewItem(device.Name)
                    {
                        Accessory = TableCellAccessory.RightArrow,
                        Tag = device
                    });
                    // The device definition rides in Tag so the shared click handler can tell
                    // which row was tapped.
                    items[items.Count - 1].Clicked += OnBluetoothDeviceClicked;
                }
            }

            // Add a "New..." item
            items.Add(new TableViewItem("Add Bluetooth Device")
            {
                Accessory = TableCellAccessory.RightArrow
            });
            items[items.Count - 1].Clicked += OnAddBluetoothClicked;

            categories.Add(new TableViewCategory("Bluetooth", items));

            return new TableViewItemSource(categories);
        }

        private void OnAllDevicesClicked(object sender, EventArgs e)
        {
            UserInterfaceHelpers.PushOnStack(new AllDevicesScreen(environment));
        }

        /// <summary>
        /// The casts rely on the sender being one of the Bluetooth rows whose Tag holds a
        /// CustomDeviceDefinition, as set in PopulateCore.
        /// </summary>
        private void OnBluetoothDeviceClicked(object sender, EventArgs e)
        {
            var device = (CustomDeviceDefinition) ((TableViewItem)sender).Tag;
            UserInterfaceHelpers.PushOnStack(new IO.CustomBluetoothDeviceScreen(environment.Options.CustomDeviceOptions, device));
        }

        /// <summary>
        /// Navigates to the scanning screen only if the Bluetooth permission test passes; otherwise
        /// the tap does nothing visible here.
        /// </summary>
        private void OnAddBluetoothClicked(object sender, EventArgs e)
        {
            // Go find ones to pair to
            if (!BluetoothConnectivity.TestBluetoothPermission(UserInterfaceHelpers.CurrentActivity, 99))
            {
                return;
            }
            UserInterfaceHelpers.PushOnStack(new IO.BluetoothScanningScreen(environment.Options.CustomDeviceOptions));
        }

        /// <summary>
        /// Appends one line to the row's detail: the expiry date of a valid licence found under a
        /// fixed identifier, or a not-enabled message.
        /// </summary>
        private static void AddFlarmDecodingInformation(TableViewItem item, LicensingService licensingService)
        {

            // The null-conditional makes a missing DeviceLogin behave like having no licence,
            // giving the not-enabled text instead of an exception.
            var license = licensingService.DeviceLogin?.FindValidLicense(new Guid("{9E218763-4329-4F5E-9E97-80C307269937}"));

            string flarmEnabled;
            if (license != null)
            {
                flarmEnabled = "FLARM reception enabled until " + FormattingOptions.Default.FormatDate(license.ValidTo, false);
            }
            else
            {
                flarmEnabled = "FLARM reception not enabled";
            }

            // Appending after a newline keeps the original capability text as the first line,
            // which is why the subtitle layout is used for this row.
            item.Detail += Environment.NewLine + flarmEnabled;

        }

        /// <summary>
        /// Subscribing on each appearance and unsubscribing on each disappearance keeps exactly one
        /// handler attached while the screen is shown.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            environment.Options.ThirdPartyDeviceOptions.OptionsChanged += OnOptionsChanged;
        }

        public override void OnDisappearing()
        {
            // Detaching before the base call stops option changes made on other screens from
            // rebuilding this one while it is hidden.
            environment.Options.ThirdPartyDeviceOptions.OptionsChanged -= OnOptionsChanged;

            base.OnDisappearing();
        }

        /// <summary>
        /// Rebuilds the whole table rather than patching rows, so rows that appear depending on
        /// options, like the Air Connect key, are added or removed.
        /// </summary>
        private void OnOptionsChanged(object sender, EventArgs e)
        {
            Populate();
        }

    }

    /// <summary>
    /// Adds nothing beyond the base bound switch; every device row in this file is created through
    /// this type.
    /// </summary>
    internal class WrappingBoundSwitchItem : TableViewBoundSwitchItem
    {

        public WrappingBoundSwitchItem(
            string text,
            object classInstance,
            string propertyName)
                : base(text, classInstance, propertyName)
        {
        }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();

        }

    }

    /// <summary>
    /// Full device list reached from the All Devices row, grouped into portable devices, avionics,
    /// simulators and advanced options.
    /// </summary>
    internal class AllDevicesScreen : SimpleTableViewController
    {

        private ApplicationEnvironment environment;

        public AllDevicesScreen(ApplicationEnvironment environment)
        {
            this.environment = environment;
            Title = "All Devices";
        }

        protected override TableViewItemSource PopulateCore()
        {
            var categories = new List<TableViewCategory>();

            List<TableViewItem> items;

            var options = environment.Options.ThirdPartyDeviceOptions;

            // Portable devices

            items = new List<TableViewItem>();
            items.Add(ConnectivityScreen.CreateAT1(options));
            // May add two rows, so the key field sits directly under the FLARM Air Connect switch.
            ConnectivityScreen.AddFlarmAirConnect(items, options);
            items.Add(ConnectivityScreen.CreateLevil(options));
            items.Add(ConnectivityScreen.CreatePilotAware(options));
            items.Add(ConnectivityScreen.CreatePowerflarmFusion(options));
            items.Add(ConnectivityScreen.CreateSkyEcho2(options, environment.Licensing));

            categories.Add(new TableViewCategory("Portable Devices", items));

            // Avionics devices

            items = new List<TableViewItem>();
            items.Add(ConnectivityScreen.CreateAvidyneIfd(options));
            items.Add(ConnectivityScreen.CreateGalsavexSkyview(options));
            items.Add(ConnectivityScreen.CreateFlybox(options));

            categories.Add(new TableViewCategory("Avionics", items));

            // Simulators
            items = new List<TableViewItem>();
            items.Add(ConnectivityScreen.CreateFlightSimulator(options));

            categories.Add(new TableViewCategory("Simulators", items));

            // Advanced options
            items = new List<TableViewItem>();
            // The only row built inline here, with no detail text or subtitle style, unlike the
            // factory-made device rows.
            items.Add(new WrappingBoundSwitchItem("GDL90 Compatible Device", options, nameof(options.Gdl90Device)));

            categories.Add(new TableViewCategory("Advanced", items));

            return new TableViewItemSource(categories);
        }

        /// <summary>
        /// Same subscribe/unsubscribe pairing as the main screen, so changes made here rebuild this
        /// list, including the Air Connect key row.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();

            environment.Options.ThirdPartyDeviceOptions.OptionsChanged += OnOptionsChanged;
        }

        public override void OnDisappearing()
        {
            environment.Options.ThirdPartyDeviceOptions.OptionsChanged -= OnOptionsChanged;

            base.OnDisappearing();
        }

        private void OnOptionsChanged(object sender, EventArgs e)
        {
            Populate();
        }
    }

}
