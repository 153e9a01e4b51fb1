/*
 * Shows a Google satellite map that lets the user view, create, edit, drag and delete user
 * waypoints, and shows the selected journey as a polyline. The activity forwards each lifecycle
 * call to its MapView and registers itself with GetMapAsync. Marker wiring and the first drawing
 * wait until OnMapReady hands over the GoogleMap. The static environment and initialClippingRegion
 * must be assigned before the activity starts, because OnResume and OnMapReady dereference them.
 * The waypointMarkers dictionary links each drawn marker to its waypoint and is rebuilt whenever
 * the user waypoint manager reports a change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
    [Activity (Label = "Map", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    internal class NativeMapActivity : Activity, IOnMapReadyCallback, GoogleMap.IOnMapLongClickListener
    {
        /// <summary>
        /// Shared application state read through static access; it must be set before the activity
        /// is launched, since OnResume subscribes to its waypoint manager without a null check.
        /// </summary>
        public static ApplicationEnvironment environment;
        /// <summary>
        /// Area the camera jumps to, without animation, once the map is ready.
        /// </summary>
        public static EarthClippingRegion initialClippingRegion;

        private DisplayViewGroup              dvg;
        private ToolBarButton                 buttonFindWaypoint;
        private ToolBarButton                 buttonFindAddress;
        private ToolBarButton                 buttonLayers;
        private ToolBarButton                 buttonViewInMaps;

        private Android.Gms.Maps.MapView      mapView;
        private GoogleMap                     googleMap;
        /// <summary>
        /// Marker for the last Find Waypoint or Find Address result; it is null when there is no
        /// result or when that result turned into a user waypoint.
        /// </summary>
        private Marker                        findResultMarker;
        /// <summary>
        /// Keyed by the marker drawn for each user waypoint, and cleared and refilled by
        /// SyncWaypointAnnotations.
        /// </summary>
        private Dictionary<Marker, UserWaypoint> waypointMarkers;
        /// <summary>
        /// Waypoint whose marker is being dragged; it is set at drag start and read at drag end,
        /// and stays null when the dragged marker is not a user waypoint.
        /// </summary>
        private UserWaypoint                  draggingWaypoint;
        private Polyline                      routePolyline;

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            GoogleMapOptions mapOptions = new GoogleMapOptions()
                .InvokeMapType(GoogleMap.MapTypeSatellite)
                .InvokeZoomControlsEnabled(true)
                .InvokeCompassEnabled(true);

            this.mapView = new Android.Gms.Maps.MapView(this, mapOptions);
            // The MapView does not follow the activity lifecycle on its own, so this method and
            // each override below forward the matching call to it.
            this.mapView.OnCreate(bundle);
            this.mapView.GetMapAsync(this);

            this.waypointMarkers = new Dictionary<Marker, UserWaypoint>();

            // Android accepts window features only before content is set, so this must stay ahead
            // of SetContentView.
            base.RequestWindowFeature(WindowFeatures.NoTitle);
            this.Window.SetSoftInputMode(SoftInput.AdjustResize);

            this.dvg = new DisplayViewGroup(this);

            this.dvg.ToolBar.Title = "Satellite Map";

            this.buttonFindWaypoint = new Garvelix.PelroZo.UI.ToolBarButton("Find Waypoint", this.OnFindWaypointClicked);
            this.dvg.ToolBar.AddButton(this.buttonFindWaypoint);

            // The Find Address button exists only when a geocoder is available, so
            // buttonFindAddress may remain null.
            if (Geocoder.IsPresent) 
            {
                this.buttonFindAddress = new Garvelix.PelroZo.UI.ToolBarButton("Find Address", this.OnFindAddressClicked);
                this.dvg.ToolBar.AddButton(this.buttonFindAddress);
            }
            
            this.buttonViewInMaps = new Garvelix.PelroZo.UI.ToolBarButton("View in Maps", this.OnViewInMapsClicked) { Alignment = ToolBarButtonAlignment.Right };
            this.dvg.ToolBar.AddButton(this.buttonViewInMaps);
            
            this.buttonLayers = new Garvelix.PelroZo.UI.ToolBarButton (PelroZoGraphicResources.LayersIcon, this.OnLayersClicked) { Alignment = ToolBarButtonAlignment.Right };
            this.dvg.ToolBar.AddButton (this.buttonLayers);

            this.dvg.Content = this.mapView;

            TextView footerText = new TextView(this) { Text = "Touch and hold to create a waypoint" };
            footerText.SetTextSize(ComplexUnitType.Dip, 18.0f);
            footerText.SetTextColor(Android.Graphics.Color.White);
            footerText.SetBackgroundColor(Android.Graphics.Color.Black);
            this.dvg.Footer = footerText;

            SetContentView (this.dvg);
        }
        
        protected override void OnResume ()
        {
            base.OnResume ();

            PelroZo.Drawing.ScaledRendering.Initialize(this);

            // These UI helpers are initialised again on every resume with this activity as their
            // context, before any of the button handlers can use them.
            UserInterfaceServices.Instance = new UserInterfaceServices(this);
            Garvelix.PelroZo.PelroZoGraphicResources.Initialize(this);
            UserInterfaceHelpers.Initialize(this);
            // Subscribing here and unsubscribing in OnPause keeps exactly one handler attached
            // while the activity is in the foreground.
            environment.DataManager.WaypointManager.UserWaypointManager.EntitiesChanged += this.OnUserWaypointsChanged;
            this.mapView.OnResume();
        }

        protected override void OnPause ()
        {
            base.OnPause ();

            environment.DataManager.WaypointManager.UserWaypointManager.EntitiesChanged -= this.OnUserWaypointsChanged;
            this.mapView.OnPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy ();
            this.mapView.OnDestroy();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState (outState);
            this.mapView.OnSaveInstanceState (outState);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory ();
            this.mapView.OnLowMemory();
        }

        public void OnMapReady(GoogleMap googleMap)
        {
            this.googleMap = googleMap;

            // The work is posted to the view group's message queue instead of running inline.
            // ZoomToClippingRegion uses a bounds camera update with no view size, and that needs
            // the map view to have been laid out.
            this.dvg.Post(() => 
            {
                googleMap.SetOnMapLongClickListener(this);
                googleMap.InfoWindowClick     += this.OnInfoWindowClick;
                googleMap.MarkerDragStart     += this.OnMarkerDragStart;
                googleMap.MarkerDragEnd       += this.OnMarkerDragEnd;
            
                this.SyncWaypointAnnotations();
                this.SyncRoute();
                this.ZoomToClippingRegion(initialClippingRegion, false);
            });
        }

        private void OnLayersClicked(object sender, EventArgs e)
        {
            if (this.googleMap != null)
            {
                List<TableViewItem> items = new List<TableViewItem>
                {
                    new TableViewItem ("Standard"),
                };

                // Each entry is appended and then set up through the last index, so it shows a
                // checkmark when it matches the current map type and switches to that type when
                // clicked.
                items[items.Count - 1].Accessory = this.googleMap.MapType == GoogleMap.MapTypeNormal ? TableCellAccessory.Checkmark : TableCellAccessory.None;
                items[items.Count - 1].Clicked += (s2, e2) => this.SetMapType(GoogleMap.MapTypeNormal);

                items.Add(new TableViewItem ("Hybrid"));
                items[items.Count - 1].Accessory = this.googleMap.MapType == GoogleMap.MapTypeHybrid ? TableCellAccessory.Checkmark : TableCellAccessory.None;
                items[items.Count - 1].Clicked += (s2, e2) => this.SetMapType(GoogleMap.MapTypeHybrid);

                items.Add(new TableViewItem ("Satellite"));
                items[items.Count - 1].Accessory = this.googleMap.MapType == GoogleMap.MapTypeSatellite ? TableCellAccessory.Checkmark : TableCellAccessory.None;
                items[items.Count - 1].Clicked += (s2, e2) => this.SetMapType(GoogleMap.MapTypeSatellite);

                PredefinedListScreen screen = new PredefinedListScreen(items);
                UserInterfaceHelpers.LaunchInPopup(screen, this.buttonLayers, false);
            }
        }

        private void SetMapType(int mapType)
        {
            // The popup is dismissed before the type changes, so a choice both closes the list and
            // applies.
            UserInterfaceHelpers.DismissPopovers();
            this.googleMap.MapType = mapType;
        }
        
        private void OnFindWaypointClicked(object sender, EventArgs e)
        {
            // The result is shown with ShowFindResult, which uses googleMap, so nothing is offered
            // before the map is ready.
            if (this.googleMap == null)
            {
                return;
            }

            WaypointFinder finder = new WaypointFinder(environment.DataManager, environment.PostCodeSearch, WaypointFinderDismissType.Modal);
            finder.WaypointSelected += this.OnFindWaypointSelected;
            finder.ShowDialog();
        }

        private void OnFindAddressClicked(object sender, EventArgs e)
        {
            if (this.googleMap != null)
            {
                LatLngBounds visibleArea = this.googleMap.Projection.VisibleRegion.LatLngBounds;
                // EarthClippingRegion takes west, north, east, south here, so the visible bounds
                // are reordered from the southwest and northeast corners.
                EarthClippingRegion clippingRegion = new EarthClippingRegion(visibleArea.Southwest.Longitude, visibleArea.Northeast.Latitude, visibleArea.Northeast.Longitude, visibleArea.Southwest.Latitude);
                // The search area is the visible region enlarged by 100 in the clipping region's
                // own units.
                clippingRegion.Inflate(100);

                FindAddressScreen addressFinder = new FindAddressScreen(clippingRegion);
                addressFinder.WaypointSelected += this.OnFindWaypointSelected;
                UserInterfaceHelpers.LaunchModally(addressFinder, this.dvg, true);
            }
        }

        private void OnFindWaypointSelected(object sender, WaypointFinderEventArgs e)
        {
            // The result is shown from the view group's queue, and a null title makes
            // ShowFindResult name the marker after the position.
            this.dvg.Post(() => { this.ShowFindResult(e.Position, null); });
        }

        private void ShowFindResult(EarthPosition position, string title)
        {
            // Only one find result marker is kept, so the previous one is taken off the map first.
            if (this.findResultMarker != null)
            {
                this.findResultMarker.Remove();
            }

            this.ZoomToClippingRegion(new EarthClippingRegion(position, 0.1079913606911447), true);

            // When a user waypoint already sits exactly at the position, its own marker shows it
            // and no extra marker is added.
            if (environment.DataManager.WaypointManager.UserWaypointManager.FindAt(position) == null)
            {
                MarkerOptions markerOptions = new MarkerOptions();
                markerOptions.SetPosition(new LatLng(position.LatitudeInDegrees, position.LongitudeInDegrees));
                markerOptions.SetTitle(title ?? environment.DataManager.WaypointManager.GetPositionName(position));
                this.findResultMarker = this.googleMap.AddMarker(markerOptions);
            }
        }

        private void ZoomToClippingRegion(EarthClippingRegion clippingRegion, bool animate)
        {
            // The builder takes the four corners of the region, each given to LatLng as latitude
            // first, so the bounds span from FurthestSouth to FurthestNorth and from FurthestWest
            // to FurthestEast.
            LatLngBounds.Builder boundsBuilder = new LatLngBounds.Builder();
            boundsBuilder.Include(new LatLng(clippingRegion.FurthestNorth,  clippingRegion.FurthestWest));
            boundsBuilder.Include(new LatLng(clippingRegion.FurthestNorth,  clippingRegion.FurthestEast));
            boundsBuilder.Include(new LatLng(clippingRegion.FurthestSouth,  clippingRegion.FurthestEast));
            boundsBuilder.Include(new LatLng(clippingRegion.FurthestSouth,  clippingRegion.FurthestWest));

            // Padding of zero fits the region to the edges of the map view.
            CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngBounds(boundsBuilder.Build(), 0);

            if (animate)
            {
                this.googleMap.AnimateCamera(cameraUpdate);
            }
            else
            {
                this.googleMap.MoveCamera(cameraUpdate);
            }
        }

        private void OnViewInMapsClicked(object sender, EventArgs e)
        {
            if (this.googleMap == null)
            {
                return;
            }

            LatLng target = this.googleMap.CameraPosition.Target;
            // "f4" gives four decimals, about 11 m of latitude, which is enough for a geo: URI. It
            // uses the invariant culture, so the decimal mark is always a point whatever the
            // device locale.
            string uriString = "geo:" + target.Latitude.ToString("f4", CultureInfo.InvariantCulture) + "," + target.Longitude.ToString("f4", CultureInfo.InvariantCulture);
            Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uriString));

            // StartActivity throws ActivityNotFoundException when no installed app handles geo:
            // URIs, and an error message is shown instead.
            try
            {
                this.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                UserInterfaceServices.Instance.ShowErrorMessage("Unable to launch the coordinates. Check that you have a map viewer installed.");
            }
        }

        private UserWaypoint GetWaypointFromMarker(Marker marker)
        {
            // Only waypoint markers get a snippet, which holds the waypoint position as text. A
            // find result marker has none and yields null.
            string positionString = marker.Snippet;
            if (positionString == null)
            {
                return null;
            }

            EarthPosition markerPosition = EarthPosition.Parse(positionString);
            // The dictionary is scanned rather than looked up by marker. A waypoint matches when
            // its name equals the marker title and its distance from the parsed snippet position
            // is under 1/1000, and the first match is returned.
            foreach (var pair in this.waypointMarkers)
            {
                double distance = GreatCircle.CalculateDistance(markerPosition, pair.Value.Position);
                bool nameMatches = marker.Title == pair.Value.Name;
                if (distance < 1.0/1000 && nameMatches)
                {
                    return pair.Value;
                }
            }

            return null;
        }

        private void SyncRoute()
        {
            // The old line is removed before a new one is drawn, so each call leaves at most one
            // route polyline on the map.
            if (this.routePolyline != null)
            {
                this.routePolyline.Remove();
                this.routePolyline = null;
            }

            // With no legs no line is drawn. Otherwise the turning points returned by GetWaypoints
            // become one polyline in their returned order, 2 mm wide in the route fill colour.
            if (environment.Trip.SelectedJourney.Legs.Count > 0)
            {
                List<Turningpoint> waypoints = new List<Turningpoint>(environment.Trip.SelectedJourney.GetWaypoints());
                LatLng[] latLngs = new LatLng[waypoints.Count];
                for (int i = 0; i < latLngs.Length; i++)
                {
                    latLngs[i] = new LatLng(waypoints[i].Position.LatitudeInDegrees, waypoints[i].Position.LongitudeInDegrees);
                }

                PolylineOptions polylineOptions = new PolylineOptions()
                                                    .Add(latLngs)
                                                    .InvokeWidth(ScaledRendering.MM(2))
                                                    .InvokeColor(PelroZoColorTable.RouteFillColor.ToArgb());

                this.routePolyline = googleMap.AddPolyline(polylineOptions);
            }
        }

        private void SyncWaypointAnnotations()
        {
            // All waypoint markers are removed and recreated on every change rather than patched
            // one at a time.
            foreach (Marker existingMarker in this.waypointMarkers.Keys)
            {
                existingMarker.Remove();
            }

            this.waypointMarkers.Clear();

            EarthPosition findResultPosition = EarthPosition.Unknown;
            if (this.findResultMarker != null)
            {
                findResultPosition = new EarthPosition(this.findResultMarker.Position.Longitude, this.findResultMarker.Position.Latitude);
            }

            foreach (UserWaypoint waypoint in environment.DataManager.WaypointManager.UserWaypointManager)
            {
                MarkerOptions markerOptions = new MarkerOptions();
                markerOptions.SetPosition(new LatLng(waypoint.Position.LatitudeInDegrees, waypoint.Position.LongitudeInDegrees));
                markerOptions.SetTitle(waypoint.Name);
                // The snippet carries the position text that GetWaypointFromMarker parses back to
                // identify the waypoint.
                markerOptions.SetSnippet(waypoint.Position.ToPlainString());
                // Hue 240 is the blue default marker. Waypoint markers are draggable so
                // OnMarkerDragStart and OnMarkerDragEnd can move them.
                markerOptions.SetIcon(global::Android.Gms.Maps.Model.BitmapDescriptorFactory.DefaultMarker(240));
                markerOptions.Draggable(true);
                Marker marker = googleMap.AddMarker(markerOptions);
                this.waypointMarkers[marker] = waypoint;

                // A find result within 0.1 of a user waypoint, for example one just saved from it,
                // is dropped because the waypoint marker now shows that place. Resetting
                // findResultPosition means later waypoints are compared against Unknown, as when
                // no result existed, and the removed marker is not touched again.
                if (GreatCircle.CalculateDistance(findResultPosition, waypoint.Position) < 0.1)
                {
                    this.findResultMarker.Remove();
                    this.findResultMarker = null;
                    findResultPosition = EarthPosition.Unknown;
                }
            }
        }

        private void OnUserWaypointsChanged(object sender, EventArgs e)
        {
            this.SyncWaypointAnnotations();
        }

        private void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            // A tap on a waypoint's info window opens the edit and delete menu. A tap on the find
            // result window opens the editor for a new waypoint, provided the tapped marker lies
            // within 0.01 of the stored find result.
            UserWaypoint waypoint = this.GetWaypointFromMarker(e.Marker);
            if (waypoint != null)
            {
                this.ShowUserWaypointMarkerMenu(e.Marker, waypoint);
            }
            else
            {
                if (this.findResultMarker != null)
                {
                    EarthPosition findResultPosition = new EarthPosition(this.findResultMarker.Position.Longitude, this.findResultMarker.Position.Latitude);
                    if (GreatCircle.CalculateDistance(findResultPosition, new EarthPosition(e.Marker.Position.Longitude, e.Marker.Position.Latitude)) < 0.01)
                    {
                        this.CreateNewWaypoint(findResultPosition);
                    }
                }
            }
        }

        private void ShowUserWaypointMarkerMenu(Marker marker, UserWaypoint waypoint)
        {
            SimpleActionSheet actionSheet = new SimpleActionSheet(null);
            actionSheet.AddButton(Garvelix.PelroZo.Properties.LanguageStrings.ButtonEdit);
            actionSheet.AddButton(Garvelix.PelroZo.Properties.LanguageStrings.ButtonDelete);
            // ButtonIndex follows the order of the AddButton calls above, so 0 is Edit and 1 is
            // Delete.
            actionSheet.ButtonClicked += (object sender, ActionSheetButtonEventArgs e) =>
            {
                if (e.ButtonIndex == 0)
                {
                    this.dvg.Post(() => {
                        // The editor opens on the existing waypoint, in the folder the manager
                        // reports for it.
                        WaypointEditor waypointEditor = new WaypointEditor (environment.DataManager.WaypointManager.UserWaypointManager, environment.DataManager.WaypointManager.UserWaypointManager.FindFolder(waypoint), waypoint, (WaypointsScreen)null);
                        UserInterfaceHelpers.LaunchModally (waypointEditor, this.dvg, true);
                    });
                }
                else if (e.ButtonIndex == 1)
                {
                    // The waypoint is deleted through the manager with no direct marker removal
                    // here.
                    environment.DataManager.WaypointManager.UserWaypointManager.RemoveLooseItemsForegroundThread(new UserWaypoint[] { waypoint });
                }
            };
            
            // The menu is anchored to a 1 by 1 rectangle at the marker's screen position.
            Android.Graphics.Point p = googleMap.Projection.ToScreenLocation(marker.Position);

            actionSheet.Show(this.dvg, this.dvg.ToolBar, new RectangleF(p.X, p.Y, 1, 1));
        }
        
        public void OnMapLongClick(LatLng point)
        {
            // EarthPosition takes longitude first, the reverse of LatLng.
            this.CreateNewWaypoint(new EarthPosition(point.Longitude, point.Latitude));
        }

        private void CreateNewWaypoint(EarthPosition position)
        {
            // The editor gets no folder and an empty name, with the position filled in, so the
            // user completes the new waypoint before it is saved.
            WaypointEditor waypointEditor = new WaypointEditor (environment.DataManager.WaypointManager.UserWaypointManager, null, string.Empty, position, (WaypointsScreen)null);
            UserInterfaceHelpers.LaunchModally (waypointEditor, this.dvg, true);
        }

        private void OnMarkerDragStart(object sender, GoogleMap.MarkerDragStartEventArgs e)
        {
            // Null when the dragged marker is not a user waypoint, in which case the drag end
            // changes nothing.
            this.draggingWaypoint = GetWaypointFromMarker(e.Marker);
        }

        private void OnMarkerDragEnd(object sender, GoogleMap.MarkerDragEndEventArgs e)
        {
            if (this.draggingWaypoint != null)
            {
                // The waypoint is removed, moved to the marker's final position and added back, so
                // the manager records the move as a removal followed by an addition.
                environment.DataManager.WaypointManager.UserWaypointManager.RemoveLooseItemsForegroundThread(new UserWaypoint[] { this.draggingWaypoint });
                this.draggingWaypoint.Position = new EarthPosition(e.Marker.Position.Longitude, e.Marker.Position.Latitude);
                environment.DataManager.WaypointManager.UserWaypointManager.AddLooseItemsForegroundThread(new UserWaypoint[] { this.draggingWaypoint });
            }
        }
    }
}
