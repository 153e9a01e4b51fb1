/*
 * Builds the main in-flight popover menu from the application environment and the planning screen.
 * Some rows appear only in certain cases: on screen size, on whether traffic has been received,
 * and on the GPS device that is connected. PopulateCore assembles the sections and hands device
 * rows to AddDeviceSpecificItems. Each click handler then dismisses popovers, pushes a screen, or
 * acts on the trip, the waypoints or the primary GPS device. A static counter names dropped
 * waypoints per flight log, and is shared by every instance of this menu.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using Android.Util;
using Android.Views;

using Garvelix.PelroZo.IO.Devices;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
    internal class NavigationMenu : SimpleTableViewController
    {
        public NavigationMenu(ApplicationEnvironment environment, PlanningScreen mainScreen)
        {
            this.environment = environment;
            this.mainScreen = mainScreen;
            Title = "SkyDemon";
        }

        ApplicationEnvironment environment;
        PlanningScreen mainScreen;
        Planning.RouteMenu routeMenu;

        /// <summary>
        /// Sections in order: tools, then navigation features, then connected devices (only if any
        /// apply), then setup and stop. Conditions are evaluated once, when the menu is built.
        /// </summary>
        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();

            List<TableViewItem> items = new List<TableViewItem>();

            items.Add(new TableViewItem(LanguageStrings.ButtonPilotLog));
            items[items.Count-1].Clicked += delegate { ShowPilotLog(); };

            // Traffic appears here only when traffic has been received and there is no permanent
            // traffic instrument, which NavigationShell allows only on phones.
            if (environment.InFlightServices.OtherAircraftService.TrafficReceived && !NavigationShell.HasPermanentTrafficDisplay)
            {
                items.Add(new TableViewItem("Traffic"));
                items[items.Count-1].Clicked += delegate { ShowTraffic(); };
            }
            
            items.Add(new TableViewItem(LanguageStrings.WindowScratchpad));
            items[items.Count-1].Clicked += delegate { ShowScratchpad(); };

            // Find is offered here only when the position instrument is too narrow at the current
            // screen width to show its own Find control.
            if (!Garvelix.PelroZo.Navigation.Instruments.PositionInstrument.ShouldDisplayFind(mainScreen.Width))
            {
                items.Add(new TableViewItem(LanguageStrings.ButtonFind));
                items[items.Count-1].Clicked += new EventHandler(OnFindWaypointClicked);                
            }
            
            items.Add(new TableViewItem(LanguageStrings.ButtonCreateWaypointHere));
            items[items.Count-1].Clicked += new EventHandler(OnCreateUserWaypointClicked);

            categories.Add(new TableViewCategory(null, items));

            items = new List<TableViewItem>();
            items.Add(new TableViewItem("Logging") { Accessory = TableCellAccessory.RightArrow });
            items[items.Count-1].Clicked += new EventHandler(OnLoggingClicked);

            items.Add(new TableViewItem(LanguageStrings.WindowDirectTo));
            items[items.Count-1].Clicked += delegate { ShowDirectTo(); };
            
            items.Add(new TableViewItem(LanguageStrings.HeadingRoute) { Accessory = TableCellAccessory.RightArrow });
            items[items.Count-1].Clicked += delegate { ShowRouteMenu(); };

            items.Add(new TableViewItem(LanguageStrings.HeadingWeather) { Accessory  = TableCellAccessory.RightArrow });
            items[items.Count-1].Clicked += new EventHandler(OnWeatherClicked);

            categories.Add(new TableViewCategory(null, items));

            // A primary device can exist while closed. AddDeviceSpecificItems then treats gps as
            // null, but it still lists active custom devices.
            if (environment.InFlightServices.GpsServices.PrimaryDevice != null)
            {
                AddDeviceSpecificItems(categories);
            }

            items = new List<TableViewItem>();

            items.Add(new TableViewItem(LanguageStrings.ButtonSetup) { Accessory = TableCellAccessory.RightArrow });
            items[items.Count-1].Clicked += delegate { ShowSettingsMenu(); };

            items.Add(new TableViewItem(LanguageStrings.MenuStopNavigating) { Image = PelroZoGraphicResources.ExitImage });
            items[items.Count-1].Clicked += new EventHandler(OnStopNavigating);

            categories.Add(new TableViewCategory(null, items));

            return new TableViewItemSource(categories);
        }


        /// <summary>
        /// Adds a "Connected Devices" section holding send-route, configuration, autopilot and
        /// simulator rows chosen by the type of the open primary device. It also adds one row per
        /// active custom device. No section is added when nothing applies.
        /// </summary>
        private void AddDeviceSpecificItems(List<TableViewCategory> categories)
        {
            List<TableViewItem> items = new List<TableViewItem>();

            // gps is null unless the device is open, so every type test below fails for a closed
            // device.
            IGpsProvider gps = environment.InFlightServices.GpsServices.IsDeviceOpen ? environment.InFlightServices.GpsServices.PrimaryDevice : null;


            // Sending a route needs at least one leg. SendRouteToDevice checks this again on
            // click, because the trip can change after the menu is built.
            if (environment.Trip.SelectedJourney.Legs.Count > 0)
            {
                if (gps is IO.SkyView.SkyViewGps || gps is IO.Avidyne.AvidyneGpsSource)
                {
                    string deviceName = gps is IO.SkyView.SkyViewGps ? "SkyView" : "IFD";
                    string label = string.Format(LanguageStrings.ButtonSendRouteToDevice, deviceName);
                    items.Add(new TableViewItem(label));
                    items[items.Count - 1].Clicked += new EventHandler(delegate { SendRouteToDevice(); });
                }
            }

            if (gps is SkyEchoDevice)
            {
                items.Add(new TableViewItem("SkyEcho Configuration") { Accessory = TableCellAccessory.RightArrow });
                items[items.Count-1].Clicked += new EventHandler(delegate { ShowSkyEchoConfig(); });
            }

            if (gps is LevilDevice)
            {
                items.Add(
                    new TableViewBoundSwitchItem("Send Autopilot Data", gps, "SendAutopilotMessages") { Style = TableCellLayout.Subtitle, Detail = "Levil Device" });
            }

            if (gps is FlyboxDevice)
            {
                items.Add(
                    new TableViewBoundSwitchItem("Send Autopilot Data", gps, "SendAutopilotMessages") { Style = TableCellLayout.Subtitle, Detail = "Flybox Device" });
            }

            // Each custom device's Detail is "Connected" in green, or, when disconnected, in red
            // with the last connection error. The transport's status text is used when there is no
            // error.
            foreach (var activeDevice in environment.InFlightServices.DeviceManager.ActiveCustomDevices)
            {
                try
                {
                    var deviceDefinition = activeDevice.Definition;

                    TableViewItem item;

                    if (activeDevice.Autopilot != null)
                    {
                        item = new TableViewBoundSwitchItem(deviceDefinition.Name, activeDevice.Autopilot, "SendAutopilotData");
                    }
                    else
                    {
                        item = new TableViewItem(deviceDefinition.Name);
                    }

                    item.Style = TableCellLayout.Subtitle;
                    item.Detail = "Connected";
                    item.DetailColor = activeDevice.Transport.IsConnected ? Color.Green : Color.Red;

                    if (!activeDevice.Transport.IsConnected)
                    {
                        item.Detail = activeDevice.Transport.LastConnectionError ?? activeDevice.Transport.FriendlyConnectionStatus;
                    }

                    items.Add(item);
                }
                catch (Exception ex)
                {
                    // Any failure is rethrown with the device name attached, so a bad entry can be
                    // found from the exception.
                    throw new Exception("Exception when populating active device entry, device: " + (activeDevice != null ? activeDevice.Definition.Name : "null"), ex);
                }
            }

            if (gps is GpsSimulator)
            {
                items.Add(new TableViewItem("Simulator Control") { Accessory = TableCellAccessory.RightArrow });
                items[items.Count-1].Clicked += new EventHandler(delegate { ShowSimulatorControl(); });
            }

            // An empty section would show a bare "Connected Devices" heading, so it is skipped.
            if (items.Count > 0)
            {
                categories.Add(new TableViewCategory("Connected Devices", items));
            }
        }


        void ShowSimulatorControl()
        {
            // The cast assumes the primary device is still the simulator that made this row
            // appear. If it is not, an InvalidCastException is thrown.
            GpsSimulator sim = (GpsSimulator)environment.InFlightServices.GpsServices.PrimaryDevice;

            var simControl = new OtherAircraftControlMenu(sim, sim.Aircraft);


            PushViewController(simControl);
        }

        void ShowSkyEchoConfig()
        {
            SkyEchoDevice skyEcho = (SkyEchoDevice)environment.InFlightServices.GpsServices.PrimaryDevice;
            UserInterfaceHelpers.PushOnStack(new Garvelix.PelroZo.IO.Devices.SkyEchoConfigScreen(environment.Trip, skyEcho, DismissType.DismissPopovers));
        }

        /// <summary>
        /// Popovers close first, whatever happens next. Then the send is dropped quietly if the
        /// journey has no legs or the device is closed. It tries the first device type before the
        /// second; the second needs a non-null DeviceAddress. Any other device does nothing.
        /// </summary>
        private void SendRouteToDevice()
        {
            UserInterfaceHelpers.DismissPopovers();

            if (environment.Trip.SelectedJourney.Legs.Count == 0 || !environment.InFlightServices.GpsServices.IsDeviceOpen)
            {
                return;
            }

            var skyview = environment.InFlightServices.GpsServices.PrimaryDevice as Garvelix.PelroZo.IO.SkyView.SkyViewGps;
            var ifd = environment.InFlightServices.GpsServices.PrimaryDevice as Garvelix.PelroZo.IO.Avidyne.AvidyneGpsSource;

            if (skyview != null)
            {
                SendToSkyView(skyview);
                return;
            }

            if (ifd != null && ifd.DeviceAddress != null)
            {
                SendToIfd(ifd);
            }
        }

        /// <summary>
        /// The route is written into an in-memory stream, and the resulting byte array goes to the
        /// device in one SendRoute call.
        /// </summary>
        void SendToIfd(IO.Avidyne.AvidyneGpsSource ifdDevice)
        {
            byte[] fileData;

            using (MemoryStream ms = new MemoryStream())
            {
                IO.Avidyne.AvidyneRouteFile.WriteRouteFile(environment.Trip.SelectedJourney, environment.DataManager, ms);
                fileData = ms.ToArray();
            }

            ifdDevice.SendRoute(fileData);        
        }

        private void SendToSkyView(Garvelix.PelroZo.IO.SkyView.SkyViewGps skyviewDevice)
        {
            skyviewDevice.TransferFlightplan(environment.Trip.SelectedJourney, environment.DataManager);
        }

        /// <summary>
        /// Both fields are static, so numbering carries across menu instances and restarts at 1
        /// only when the journey logger's current log changes.
        /// </summary>
        static int createWaypointSeed = 0;
        static Analysis.RecordingFlightLog currentFlight;

        /// <summary>
        /// Drops a user waypoint at the current position into a no-sync "dropped waypoints" folder.
        /// The folder is created on first use. It then opens the add/edit flow for the new
        /// waypoint.
        /// </summary>
        void OnCreateUserWaypointClicked(object sender, EventArgs e)
        {
            UserInterfaceHelpers.DismissPopovers();

            // With no position fix there is nothing to place, so the click does nothing.
            if (environment.InFlightServices.NavigationData.Position == Garvelix.Mapping.EarthPosition.Unknown)
            {
                return;
            }

            Garvelix.Aviation.Managers.UserWaypointManager uwpManager = environment.DataManager.WaypointManager.UserWaypointManager;

            Garvelix.Aviation.Managers.UserWaypointFile uwpFile = uwpManager.FindFolder(IO.CloudStorageSync.AddNoSyncPrefix(Aviation.Managers.UserWaypointManager.DroppedWaypointsFileTitle));

            if (uwpFile == null)
            {
                try
                {
                    uwpFile = uwpManager.AddNewFolder(StorageServices.Instance.WaypointsPath, IO.CloudStorageSync.AddNoSyncPrefix(Aviation.Managers.UserWaypointManager.DroppedWaypointsFileTitle));
                }
                catch (Exception ex)
                {
                    // If the folder cannot be created, the error message is shown and no waypoint
                    // is made.
                    UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                    return;
                }
            }

            if (uwpFile.Waypoints == null)
            {
                return;
            }

            if (currentFlight != environment.InFlightServices.JourneyLogger.CurrentLog)
            {
                currentFlight = environment.InFlightServices.JourneyLogger.CurrentLog;
                createWaypointSeed = 0;
            }

            // The counter is incremented before use, so the first waypoint in a log is "Waypoint
            // 01". The "00" format only pads to two digits, so the 100th is "Waypoint 100".
            createWaypointSeed++;

            Garvelix.Aviation.UserWaypoint uwp = new Garvelix.Aviation.UserWaypoint("Waypoint " + createWaypointSeed.ToString("00"), string.Empty, 
                environment.InFlightServices.NavigationData.Position, string.Empty, Garvelix.Aviation.UserWaypointSymbol.White2Arrows);

            UserWaypointShell.AddOrEditWaypoint(uwpManager, null, uwpFile, uwp);
        }

        void OnWeatherClicked(object sender, EventArgs e)
        {
            UserInterfaceHelpers.PushOnStack(new Garvelix.PelroZo.Briefing.WeatherToolsScreen(environment));
        }

        void OnFindWaypointClicked(object sender, EventArgs e)
        {
            UserInterfaceHelpers.DismissPopovers();
            mainScreen.LaunchFeature(MajorFeature.FindInFlight);
        }

        void OnLoggingClicked(object sender, EventArgs e)
        {
            UserInterfaceHelpers.PushOnStack(new LoggingScreen(environment));
        }

        void ShowSettingsMenu()
        {
            UserInterfaceHelpers.PushOnStack(new Garvelix.PelroZo.UI.SettingsScreen(environment, mainScreen));
        }

        void ShowScratchpad()
        {
            // When floating is not allowed, popovers are dismissed immediately before the
            // scratchpad is shown. Otherwise the normal dismissal is used. ShowTraffic and
            // ShowPilotLog follow the same pattern.
            if (!Garvelix.PelroZo.UI.SplitView.AllowFloating)
            {
                UserInterfaceHelpers.DismissPopoversImmediate();
            }
            else
            {
                UserInterfaceHelpers.DismissPopovers();
            }
            mainScreen.ShowScratchPad();
        }

        void ShowRouteMenu()
        {
            routeMenu = new Planning.RouteMenu(environment, mainScreen);
            
            UserInterfaceHelpers.PushOnStack(routeMenu);
        }

        void ShowTraffic()
        {
            if (!Garvelix.PelroZo.UI.SplitView.AllowFloating)
            {
                UserInterfaceHelpers.DismissPopoversImmediate();
            }
            else
            {
                UserInterfaceHelpers.DismissPopovers();
            }
            FullscreenTrafficRadar fullscreenTraffic = new FullscreenTrafficRadar(environment);
            
            mainScreen.PushScreen(fullscreenTraffic);
        }

        void ShowPilotLog()
        {
            if (!Garvelix.PelroZo.UI.SplitView.AllowFloating)
            {
                UserInterfaceHelpers.DismissPopoversImmediate();
            }
            else
            {
                UserInterfaceHelpers.DismissPopovers();
            }
            mainScreen.ShowPilotLog();
        }

        void ShowDirectTo()
        {
            UserInterfaceHelpers.DismissPopovers();
            UserInterfaceHelpers.LaunchModally(new Garvelix.PelroZo.Briefing.DirectToScreen(environment), mainScreen, true);
        }

        /// <summary>
        /// The primary GPS device is closed before the popovers are dismissed.
        /// </summary>
        void OnStopNavigating(object sender, EventArgs e)
        {
            environment.InFlightServices.GpsServices.CloseDevice();
            UserInterfaceHelpers.DismissPopovers();
        }
    }
}
