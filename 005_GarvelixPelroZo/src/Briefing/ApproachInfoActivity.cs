/*
 * Builds the airfield briefing screen: a toolbar over an ApproachInfoScreen that shows either a
 * drawn runway map or a Google Maps satellite view, beside the airfield's admin details. The
 * static environment and airfield fields carry the launch arguments, and both must be set before
 * the activity starts. OnResume asks the shared services to fetch METAR/TAF, NOTAM, plate and fuel
 * data around the airfield. The toolbar handlers later read those caches and show the results in
 * popups. Camera moves on the satellite view go through ProcessCameraUpdate, which switches the
 * screen to satellite mode first when needed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Android.App;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;

using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// The activity handles rotation and size changes itself, so it is not recreated; the views and
    /// map survive and ApproachInfoScreen simply measures again with the new size.
    /// </summary>
    [Activity(ConfigurationChanges = (ConfigChanges)(ConfigChanges.ScreenSize | ConfigChanges.Orientation))]
    class ApproachInfoActivity : Activity, IOnMapReadyCallback
    {
        /// <summary>
        /// Launch argument shared by every instance; OnCreate and OnResume dereference it without a
        /// check.
        /// </summary>
        public static ApplicationEnvironment environment = null;
        /// <summary>
        /// The airfield being briefed, read throughout; OnCreate throws at airfield.Name if it is
        /// still null.
        /// </summary>
        public static Garvelix.Aviation.Aerodrome airfield = null;

        DisplayViewGroup dvg = null;
        ApproachInfoScreen screen = null;
        ToolBarButton buttonRunways = null;
        ToolBarButton buttonSatellite = null;
        ToolBarButton buttonPlates = null;
        ToolBarButton buttonNotam = null;
        ToolBarButton buttonTaf = null;
        ToolBarButton buttonMetar = null;
        /// <summary>
        /// Stays null if the Google Maps view could not be created; every use is guarded against
        /// that.
        /// </summary>
        Android.Gms.Maps.MapView gmsMapView = null;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The satellite map starts in satellite imagery with zoom controls and a compass.
            var options = new Android.Gms.Maps.GoogleMapOptions().InvokeMapType(Android.Gms.Maps.GoogleMap.MapTypeSatellite).InvokeZoomControlsEnabled(true).InvokeCompassEnabled(true);
            try
            {
                // A failure here, such as missing Play services, is swallowed: the field is left
                // null, GetMapAsync never runs and the Satellite button stays disabled.
                gmsMapView = new Android.Gms.Maps.MapView(this as Android.Content.Context, options);
                // A Google Maps MapView must be given each activity lifecycle call; OnCreate here
                // and the overrides below forward them.
                gmsMapView.OnCreate(bundle);
                gmsMapView.GetMapAsync(this);
            }
            catch (Exception e)
            {
                gmsMapView = null;
            }
            // The window feature has to be requested before SetContentView, which happens at the
            // end of this method.
            RequestWindowFeature(WindowFeatures.NoTitle);
            // The soft keyboard never resizes or pans this layout.
            Window.SetSoftInputMode(SoftInput.AdjustNothing);

            dvg = new DisplayViewGroup(this);

            // The title is the name, followed by the ICAO identifier in parentheses when there is
            // one, e.g. "Name (XXXX)".
            string title = airfield.Name;
            if (airfield.IcaoEntity != null)
            {
                title += " (" + airfield.IcaoEntity.Identifier + ")";
            }
            dvg.ToolBar.Title = title;

            // The Google map view, possibly null, is handed to the screen, which owns its
            // placement and visibility.
            screen = new ApproachInfoScreen(this, environment, airfield, gmsMapView);
            dvg.Content = screen;

            buttonRunways = new ToolBarButton(this, "Runways", OnRunwaysClicked) { Alignment = ToolBarButtonAlignment.Left, Importance = 10 };
            dvg.ToolBar.AddView(buttonRunways);
            // Starts disabled; OnMapReady enables it once the Google map can accept camera moves.
            buttonSatellite = new ToolBarButton(this, "Satellite", OnSatelliteClicked) { Alignment = ToolBarButtonAlignment.Left, Importance = 9, Enabled = false };
            dvg.ToolBar.AddView(buttonSatellite);
            buttonPlates = new ToolBarButton(this, Properties.LanguageStrings.WindowPlates, OnPlatesClicked) { Alignment = ToolBarButtonAlignment.Left, Importance = 8 };
            dvg.ToolBar.AddView(buttonPlates);
            buttonNotam = new ToolBarButton(this, "NOTAM", OnNotamClicked) { Alignment = ToolBarButtonAlignment.Right, Importance = 5 };
            dvg.ToolBar.AddView(buttonNotam);
            buttonTaf = new ToolBarButton(this, "TAF", OnTafClicked) { Alignment = ToolBarButtonAlignment.Right, Importance = 7 };
            dvg.ToolBar.AddView(buttonTaf);
            buttonMetar = new ToolBarButton(this, "METAR", OnMetarClicked) { Alignment = ToolBarButtonAlignment.Right, Importance = 7 };
            dvg.ToolBar.AddView(buttonMetar);

            this.SetContentView(dvg);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // These helpers are re-bound to this activity on every resume, so popups and messages
            // are shown on it rather than on a previous activity.
            Drawing.ScaledRendering.Initialize(this);
            UserInterfaceServices.Instance = new UserInterfaceServices(this);
            UserInterfaceHelpers.Initialize(this);

            // Entities are added inside a bulk-change bracket, so the weather service gets them as
            // one batch rather than one at a time.
            environment.TafMetarService.BeginBulkChanges();
            // Every aerodrome within 20 of the airfield that has an ICAO entity is registered, so
            // the METAR/TAF fallbacks below have nearby reports to fall back on.
            foreach (Aerodrome surrounding in environment.DataManager.WaypointManager.AerodromeManager.FindWithin(airfield.Position, 20))
            {
                if (surrounding.IcaoEntity != null)
                {
                    environment.TafMetarService.AddEntity(surrounding.IcaoEntity);
                }
            }
            environment.TafMetarService.EndBulkChanges();
            
            // NOTAMs are requested for the flight information region containing the airfield; if
            // none is found, no NOTAM region is added.
            IcaoEntity fir = environment.DataManager.AirspaceManager.GetFirFromPoint(airfield.Position);
            if (fir != null)
            {
                environment.NotamDownloadManager.AddFlightInformationRegion(fir);
            }

            // Queues plate and fuel price downloads for this airfield, which OnPlatesClicked and
            // the admin panel later read.
            environment.PlanningServices.PlateDownloadManager.AddEntity(airfield);
            environment.FuelDownloader.TriggerIndividualDownload(airfield);

            if (gmsMapView != null)
            {
                gmsMapView.OnResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            
            if (gmsMapView != null)
            {
                gmsMapView.OnPause();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (gmsMapView != null)
            {
                gmsMapView.OnDestroy();
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if (gmsMapView != null)
            {
                gmsMapView.OnSaveInstanceState(outState);
            }
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            
            if (gmsMapView != null)
            {
                gmsMapView.OnLowMemory();
            }
        }

        /// <summary>
        /// Only enables the Satellite button; camera work reads gmsMapView.Map directly when the
        /// user asks for it.
        /// </summary>
        public void OnMapReady(GoogleMap googleMap)
        {
            buttonSatellite.Enabled = true;
        }

        void OnPlatesClicked(object sender, EventArgs e)
        {
            // Uses only what the plate download manager already holds; a null result and a result
            // with no entries are treated the same.
            var plates = environment.PlanningServices.PlateDownloadManager.FindPlates(airfield);
            var filteredPlates = new List<AirfieldPlate>();
            if (plates != null && plates.Results.Count > 0)
            {
                foreach (var plate in plates.Results)
                {
                    // Each plate is kept only if the user's filter options pass it for the current
                    // device login.
                    if (environment.Options.PlateFilteringOptions.DocumentPassesFiltering(plate, environment.Licensing.DeviceLogin))
                    {
                        filteredPlates.Add(plate);
                    }
                }
            }
            // An empty list, from no plates or from all of them filtered out, shows a "no results"
            // message instead of the popup.
            if (filteredPlates.Count == 0)
            {
                UserInterfaceServices.Instance.ShowMessage(LanguageStrings.LabelNoResults);
                return;
            }

            var screen = new CachedPlateListScreen(this, environment, filteredPlates, DisplayPlate);
            UserInterfaceHelpers.LaunchInPopup(screen, buttonPlates, true);
        }

        void DisplayPlate(CachedPlateFile cachedPlate, GeoReferencingInformation georef)
        {
            // The plate popup is closed before the PDF viewer opens the cached file.
            UserInterfaceHelpers.DismissPopovers();
            string eroute = cachedPlate.Filename;
            AirfieldScreen.LaunchPdf(this, eroute);
        }

        void OnMetarClicked(object sender, EventArgs e)
        {
            // The airfield's own cached METAR is tried first; without an ICAO entity it goes
            // straight to the nearby search.
            Metar weather = airfield.IcaoEntity != null ? environment.TafMetarService.GetCachedMetar(airfield.IcaoEntity) : null;
            if (weather == null)
            {
                var surroundings = new List<Aerodrome>(environment.DataManager.WaypointManager.AerodromeManager.FindWithin(airfield.Position, 20));
                // Neighbours are sorted by great-circle distance from the airfield, nearest first,
                // so the first cached report found is the closest one.
                surroundings.Sort((s1, s2) => { return GreatCircle.CalculateDistance(s1.Position, airfield.Position).CompareTo(GreatCircle.CalculateDistance(s2.Position, airfield.Position)); });

                foreach (var other in surroundings)
                {
                    if (other.IcaoEntity != null)
                    {
                        weather = environment.TafMetarService.GetCachedMetar(other.IcaoEntity);
                        if (weather != null)
                        {
                            break;
                        }
                    }
                }
            }
            if (weather != null)
            {
                UserInterfaceHelpers.LaunchInPopup(new WeatherBulletinScreen(weather, environment.PlanningServices, environment.Options.WeatherWarningOptions), buttonMetar, false);
            }
            else
            {
                // When neither the airfield nor any neighbour within 20 has a cached METAR, the
                // message names the missing report type.
                UserInterfaceServices.Instance.ShowMessage(string.Format(LanguageStrings.NoticeNoDataForAirfield, "METAR"));
            }
        }

        void OnTafClicked(object sender, EventArgs e)
        {
            // Same lookup as OnMetarClicked, but for TAFs: own airfield first, then the nearest
            // neighbour with a cached TAF.
            Taf weather = airfield.IcaoEntity != null ? environment.TafMetarService.GetCachedTaf(airfield.IcaoEntity) : null;
            if (weather == null)
            {
                var surroundings = new List<Aerodrome>(environment.DataManager.WaypointManager.AerodromeManager.FindWithin(airfield.Position, 20));
                surroundings.Sort((s1, s2) => { return GreatCircle.CalculateDistance(s1.Position, airfield.Position).CompareTo(GreatCircle.CalculateDistance(s2.Position, airfield.Position)); });

                foreach (var other in surroundings)
                {
                    if (other.IcaoEntity != null)
                    {
                        weather = environment.TafMetarService.GetCachedTaf(other.IcaoEntity);
                        if (weather != null)
                        {
                            break;
                        }
                    }
                }
            }
            if (weather != null)
            {
                UserInterfaceHelpers.LaunchInPopup(new WeatherBulletinScreen(weather, environment.PlanningServices, environment.Options.WeatherWarningOptions), buttonTaf, false);
            }
            else
            {
                UserInterfaceServices.Instance.ShowMessage(string.Format(LanguageStrings.NoticeNoDataForAirfield, "TAF"));
            }
        }

        void OnNotamClicked(object sender, EventArgs e)
        {
            var notams = new List<Notam>();
            // Only NOTAMs that pass the manager's current filter are considered, narrowed to those
            // that apply to this airfield's ICAO entity.
            foreach (var notam in environment.DataManager.NotamManager.FilteredNotams)
            {
                if (notam.AppliesTo(airfield.IcaoEntity))
                {
                    notams.Add(notam);
                }
            }
            if (notams.Count == 0)
            {
                UserInterfaceServices.Instance.ShowMessage(Properties.LanguageStrings.LabelNoResults);
                return;
            }

            // The NOTAMs are stacked in a vertical layout inside a white scroll view, so any
            // number of them fits in the popup.
            var scroll = new Android.Widget.ScrollView(this);
            scroll.SetBackgroundColor(Android.Graphics.Color.White);
            var inner = new Android.Widget.LinearLayout(this) { Orientation = Android.Widget.Orientation.Vertical };
            scroll.AddView(inner);
            foreach (var notam in notams)
            {
                var view = new NotamView(notam, NotamSwipeMode.None, false);
                inner.AddView(view);
            }

            UserInterfaceHelpers.LaunchInPopup(new DisplayViewGroup(this) { Title = "NOTAM", Content = scroll }, buttonNotam, true);
        }

        void OnRunwaysClicked(object sender, EventArgs e)
        {
            // The setter swaps the visible child; it does nothing if the runway map is already
            // showing.
            screen.DisplayMode = ApproachInfoDisplayMode.Runways;
        }

        void OnSatelliteClicked(object sender, EventArgs e)
        {
            // The list always holds the aerial view item, so more than one item means at least one
            // runway qualified for a runway view.
            var items = GetAirfieldMapViews();
            if (items.Count > 1)
            {
                var screen = new Navigation.PredefinedListScreen(this.screen, items);
                UserInterfaceHelpers.LaunchInPopup(screen, buttonSatellite, false);
            }
            else
            {
                // With only the aerial view there is nothing to choose, so the map zooms straight
                // to the airfield on the screen's message queue.
                this.screen.Post(() =>
                {
                    ZoomToAirfield();
                });
            }
        }

        /// <summary>
        /// Does nothing without a Google map view.
        /// </summary>
        void ProcessCameraUpdate(Android.Gms.Maps.CameraUpdate cameraUpdate)
        {
            if (gmsMapView != null)
            {
                // When the satellite view is hidden, it is made visible and a layout is requested.
                // The move is then posted to run after that layout, when the map has a size to fit
                // bounds against. When satellite mode is already showing, the camera animates
                // instead.
                if (screen.DisplayMode != ApproachInfoDisplayMode.Satellite)
                {
                    screen.DisplayMode = ApproachInfoDisplayMode.Satellite;

                    var runnable = new Action(() =>
                    {
                        gmsMapView.Map.MoveCamera(cameraUpdate);
                    });
                    this.screen.Post(runnable);
                }
                else
                {
                    gmsMapView.Map.AnimateCamera(cameraUpdate);
                }
            }
        }

        /// <summary>
        /// Fits the camera to the four corners of the airfield's clipping region, with no padding.
        /// </summary>
        void ZoomToAirfield()
        {
            var builder = new Android.Gms.Maps.Model.LatLngBounds.Builder();
            builder.Include(new Android.Gms.Maps.Model.LatLng(airfield.AreaClippingRegion.FurthestNorth, airfield.AreaClippingRegion.FurthestWest));
            builder.Include(new Android.Gms.Maps.Model.LatLng(airfield.AreaClippingRegion.FurthestNorth, airfield.AreaClippingRegion.FurthestEast));
            builder.Include(new Android.Gms.Maps.Model.LatLng(airfield.AreaClippingRegion.FurthestSouth, airfield.AreaClippingRegion.FurthestEast));
            builder.Include(new Android.Gms.Maps.Model.LatLng(airfield.AreaClippingRegion.FurthestSouth, airfield.AreaClippingRegion.FurthestWest));

            var cameraUpdate = Android.Gms.Maps.CameraUpdateFactory.NewLatLngBounds(builder.Build(), 0);
            ProcessCameraUpdate(cameraUpdate);
        }

        void ZoomToRunway(Garvelix.Aviation.RunwayEnd runway)
        {
            // Centres on the runway threshold with the bearing set to the runway's true bearing.
            // Zoom 17 and tilt 67.5 give a close, tilted view along the runway.
            var position = new Android.Gms.Maps.Model.LatLng((double)runway.ThresholdPosition.LatitudeInDegrees, (double)runway.ThresholdPosition.LongitudeInDegrees);

            var cameraPosition = new Android.Gms.Maps.Model.CameraPosition.Builder()
                .Target(position)
                .Bearing((float)runway.GetTrueBearing())
                .Zoom(17.0f)
                .Tilt(67.5f)
                .Build();

            var cameraUpdate = Android.Gms.Maps.CameraUpdateFactory.NewCameraPosition(cameraPosition);
            ProcessCameraUpdate(cameraUpdate);
        }

        /// <summary>
        /// Items are tagged either with the aerodrome or with a runway end, and the tag type picks
        /// the zoom.
        /// </summary>
        void OnZoomItemClicked(object sender, EventArgs e)
        {
            UserInterfaceHelpers.DismissPopovers();

            TableViewItem item = (TableViewItem)sender;
            var airfield = item.Tag as Aerodrome;
            if (airfield != null)
            {
                ZoomToAirfield();
            }
            var runway = item.Tag as Garvelix.Aviation.RunwayEnd;
            if (runway != null)
            {
                ZoomToRunway(runway);
            }
        }

        /// <summary>
        /// Builds the picker list: "Aerial View" first, then one "Runway &lt;identifier&gt;" item
        /// for each runway end whose runway is precise. Each item shares OnZoomItemClicked.
        /// </summary>
        List<TableViewItem> GetAirfieldMapViews()
        {
            var items = new List<TableViewItem>();
            items.Add(new TableViewItem("Aerial View") { Tag = airfield });
            items[items.Count - 1].Clicked += OnZoomItemClicked;
            foreach (var runway in airfield.RunwayEnds)
            {
                if (runway.Runway.IsPrecise)
                {
                    items.Add(new TableViewItem("Runway " + runway.Identifier) { Tag = runway });
                    items[items.Count - 1].Clicked += OnZoomItemClicked;
                }
            }
            return items;
        }
    }
}
