/*
 * Shows a settings list for choosing one of three offline mode settings. The constructor picks a
 * header message based on whether Android reports a connected active network. PopulateCore builds
 * a single category of three rows, puts a checkmark on the row that matches the current setting,
 * and wires each row's click to SetOfflineMode. SetOfflineMode closes popovers and writes the
 * chosen value into the shared environment options.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo.Properties;
using Android.Net;

namespace Garvelix.PelroZo.UI
{
    class InternetUsageScreen : SimpleTableViewController
    {
        ApplicationEnvironment environment;

        /// <summary>
        /// Constructor
        /// </summary>
        public InternetUsageScreen(ApplicationEnvironment environment)
        {
            this.environment = environment;
            this.Title = LanguageStrings.ButtonInternetUsage;

            // Reachability is checked only once, during construction, so the header does not
            // change if connectivity changes while the screen is open.
            if (!IsNetworkReachable())
            {
                this.HeaderView = new InfoBubbleView("Your device reports that no internet connection is currently available.");
            }
            else
            {
                this.HeaderView = new InfoBubbleView(LanguageStrings.HelpInternetUsage);
            }
        }

        protected override TableViewItemSource PopulateCore()
        {
            var categories = new List<TableViewCategory>();

            var items = new List<TableViewItem>();

            items.Add(new TableViewItem(LanguageStrings.ButtonOfflineMode));
            // The accessory shows the setting as it was when the rows were built. A click only
            // stores the new setting and does not touch these accessories.
            items[items.Count - 1].Accessory = (environment.Options.CommunicationOptions.OfflineModeSetting == OfflineModeSetting.Offline) ? TableCellAccessory.Checkmark : TableCellAccessory.None;
            items[items.Count - 1].Clicked += (sender, e) =>
            {
                SetOfflineMode(OfflineModeSetting.Offline);
            };

            items.Add(new TableViewItem(LanguageStrings.ButtonLiveDataWhenPlanning));
            items[items.Count - 1].Accessory = (environment.Options.CommunicationOptions.OfflineModeSetting == OfflineModeSetting.OnlinePlanning) ? TableCellAccessory.Checkmark : TableCellAccessory.None;
            items[items.Count - 1].Clicked += (sender, e) =>
            {
                SetOfflineMode(OfflineModeSetting.OnlinePlanning);
            };

            items.Add(new TableViewItem(LanguageStrings.ButtonLiveDataWhenPlanningAndFlying));
            items[items.Count - 1].Accessory = (environment.Options.CommunicationOptions.OfflineModeSetting == OfflineModeSetting.OnlineEverywhere) ? TableCellAccessory.Checkmark : TableCellAccessory.None;
            items[items.Count - 1].Clicked += (sender, e) =>
            {
                SetOfflineMode(OfflineModeSetting.OnlineEverywhere);
            };

            // All three rows go into one category, which is created with a null title.
            categories.Add(new TableViewCategory(null, items));

            return new TableViewItemSource(categories);
        }

        void SetOfflineMode(OfflineModeSetting mode)
        {
            UserInterfaceHelpers.DismissPopovers();
            // Setting the mode writes straight into the shared options object, so other readers of
            // CommunicationOptions see the new mode.
            environment.Options.CommunicationOptions.OfflineModeSetting = mode;
        }

        bool IsNetworkReachable()
        {
            var connectivityManager = (ConnectivityManager)this.Context.GetSystemService(Context.ConnectivityService);
            // ActiveNetworkInfo is null when there is no default network, so it is tested first.
            // Otherwise reading IsConnected would throw.
            return (connectivityManager.ActiveNetworkInfo != null && connectivityManager.ActiveNetworkInfo.IsConnected);
        }
    }
}
