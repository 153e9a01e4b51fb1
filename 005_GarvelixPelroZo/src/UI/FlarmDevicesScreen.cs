/*
 * Shows switches for supported traffic devices, bound to the third-party device options, and adds
 * a key text field only while the FlarmDevice option is on. While the screen is visible it
 * rebuilds the table on every options change, so flipping that switch immediately shows or hides
 * the key field.
 */
using System;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.UI
{
    class FlarmDevicesScreen
        : SimpleTableViewController
    {
        ApplicationEnvironment environment;


        public FlarmDevicesScreen(ApplicationEnvironment environment)
        {
            this.environment = environment;
            Title = "FLARM Devices";
        }

        protected override TableViewItemSource PopulateCore()
        {
            var categories = new System.Collections.Generic.List<TableViewCategory>();

            ThirdPartyDeviceOptions thirdPartyDeviceOptions = environment.Options.ThirdPartyDeviceOptions;

            var items = new System.Collections.Generic.List<TableViewItem>();
            items.Add(new TableViewBoundSwitchItem("FLARM with Air Connect", thirdPartyDeviceOptions, "FlarmDevice"));
            // The key row depends on the option's value at populate time. OnOptionsChanged
            // repopulates the table to keep it in step.
            if (thirdPartyDeviceOptions.FlarmDevice)
                items.Add(new TableViewBoundTextFieldItem("Air Connect Key", thirdPartyDeviceOptions, "FlarmDeviceAirConnectKey"));
            categories.Add(new TableViewCategory(null, items));

            items = new System.Collections.Generic.List<TableViewItem>();
            items.Add(new TableViewBoundSwitchItem("Air Avionics AT-1", thirdPartyDeviceOptions, "AirAvionicsAT1"));
            items.Add(new TableViewBoundSwitchItem("PowerFLARM Fusion", thirdPartyDeviceOptions, "PowerFlarmFusion"));
            categories.Add(new TableViewCategory(null, items));

            return new TableViewItemSource(categories);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing on appear and unsubscribing on disappear means only a visible screen
            // repopulates, and the options object stops calling a screen that has been closed.
            environment.Options.ThirdPartyDeviceOptions.OptionsChanged += OnOptionsChanged;
        }

        public override void OnDisappearing()
        {
            environment.Options.ThirdPartyDeviceOptions.OptionsChanged -= OnOptionsChanged;
            base.OnDisappearing();
        }

        void OnOptionsChanged(object sender, EventArgs e)
        {
            Populate();
        }
    }
}
