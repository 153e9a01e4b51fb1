/*
 * Builds a settings table of wireless GPS and traffic sources, plus one simulator, as switches
 * bound by property name to the third-party device options. The first row opens
 * FlarmDevicesScreen. When the option bound as "SkyEcho2" is on at populate time, a licence status
 * bubble is placed right after its switch.
 */
using System.Collections.Generic;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.UI
{
    class CommunicationOptionsScreen
        : SimpleTableViewController
    {
        ApplicationEnvironment environment;


        public CommunicationOptionsScreen(ApplicationEnvironment environment)
        {
            this.environment = environment;
            Title = LanguageStrings.MenuConnectivityOptions;

            // The label of the go-flying button is inserted into the help text's placeholder.
            string text = string.Format(LanguageStrings.HelpThirdPartyDevices,
                LanguageStrings.ButtonGoFlying);
            HeaderView = new InfoBubbleView(text);
        }

        /// <summary>
        /// For the in-flight settings menu; the screen is made, as every table screen, on the
        /// current activity, which is the context given.
        /// </summary>
        public CommunicationOptionsScreen(Android.Content.Context context, ApplicationEnvironment environment)
            : this(environment)
        {
        }

        /// <summary>
        /// Builds two categories, and the list order is the order shown on screen. Each bound
        /// switch names the option property it reads and writes.
        /// </summary>
        protected override TableViewItemSource PopulateCore()
        {
            var categories = new System.Collections.Generic.List<TableViewCategory>();

            ThirdPartyDeviceOptions thirdPartyDeviceOptions = environment.Options.ThirdPartyDeviceOptions;

            var items = new System.Collections.Generic.List<TableViewItem>();
            items.Add(new TableViewItem("FLARM Devices") { Accessory = TableCellAccessory.RightArrow });
            // The click handler is attached to the row that was just added, the last item in the
            // list.
            items[items.Count - 1].Clicked += OnFlarmDevicesClicked;
            items.Add(new TableViewBoundSwitchItem("uAvionix SkyEcho 2", thirdPartyDeviceOptions, "SkyEcho2"));
            if (thirdPartyDeviceOptions.SkyEcho2)
                AddFlarmDecodingInformation(items);
            items.Add(new TableViewBoundSwitchItem("GDL90 Compatible Device", thirdPartyDeviceOptions, "Gdl90Device"));
            // Subtitle style lets the detail line appear under the switch title.
            items[items.Count - 1].Style = TableCellLayout.Subtitle;
            items[items.Count - 1].Detail = "iLevil, SkyEcho 1";
            items.Add(new TableViewBoundSwitchItem("PilotAware", thirdPartyDeviceOptions, "PilotAware"));
            items.Add(new TableViewBoundSwitchItem("Galsavex SkyView", thirdPartyDeviceOptions, "GalsavexSkyView"));
            items.Add(new TableViewBoundSwitchItem("Avidyne IFD", thirdPartyDeviceOptions, "AvidyneIfd"));
            categories.Add(new TableViewCategory(LanguageStrings.HeadingWifiGpsTrafficSources, items));

            items = new System.Collections.Generic.List<TableViewItem>();
            items.Add(new TableViewBoundSwitchItem("X-Plane", thirdPartyDeviceOptions, "XPlane"));
            categories.Add(new TableViewCategory("Simulators", items));

            return new TableViewItemSource(categories);
        }

        void OnFlarmDevicesClicked(object sender, System.EventArgs e)
        {
            UserInterfaceHelpers.PushOnStack(new FlarmDevicesScreen(environment));
        }

        /// <summary>
        /// Looks up a valid licence by its fixed GUID. When there is no device login, the
        /// null-conditional gives null and the "not enabled" text is shown. Otherwise the licence's
        /// ValidTo date is formatted into the message.
        /// </summary>
        private void AddFlarmDecodingInformation(List<TableViewItem> items)
        {
            var flarmDecodingLicense = environment.Licensing.DeviceLogin?.FindValidLicense(new System.Guid("{9E218763-4329-4F5E-9E97-80C307269937}"));
            string s;
            if (flarmDecodingLicense != null)
                s = "FLARM reception enabled until " + Aviation.FormattingOptions.Default.FormatDate(flarmDecodingLicense.ValidTo, false) + ".";
            else
                s = "FLARM reception not enabled.";

            // The bubble is sized to the screen's current Width.
            var arg = new InfoBubbleView(s, Width);
            items.Add(new TableViewControlHostItem(arg));
        }
    }
}
