/*
 * Lays out the airfield briefing: a map area plus an admin information panel. The panel sits to
 * the right when the width is at least 120 mm and below the map otherwise. The map area holds two
 * children in the same rectangle, the in-house MapView drawing nearby terrain and aviation
 * entities and the optional Google Maps view. DisplayMode decides which one is visible. The
 * in-house map's renderer calls the three render handlers in turn for each pass. OnMeasure stores
 * mapSize, which OnLayout then uses to place the children.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Android.Content;
using Android.Gms.Maps;
using Android.Graphics;
using Android.Views;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing
{
    /// <summary>
    /// Selects which map child ApproachInfoScreen shows.
    /// </summary>
    enum ApproachInfoDisplayMode
    {
        Runways,
        Satellite
    }

    class ApproachInfoScreen : ViewGroup
    {
        ApplicationEnvironment environment = null;
        Aerodrome airfield = null;
        Garvelix.PelroZo.Mapping.MapView mapView = null;
        Android.Gms.Maps.MapView gmsMapView = null;
        CommonRenderer commonRenderer = null;
        /// <summary>
        /// Whichever map child is currently visible; it starts as the in-house map.
        /// </summary>
        View mainView = null;
        Planning.AdminInformationScreen adminInfoScreen = null;
        ApproachInfoDisplayMode displayMode = ApproachInfoDisplayMode.Runways;
        AircraftOverlay aircraftOverlay = null;
        /// <summary>
        /// Set in OnMeasure and read in OnLayout: the map's width when side by side, its height
        /// when stacked.
        /// </summary>
        int mapSize;

        public ApproachInfoScreen(Context context, ApplicationEnvironment environment, Aerodrome airfield, Android.Gms.Maps.MapView gmsMapView) : base(context)
        {
            this.environment = environment;
            this.airfield = airfield;
            this.gmsMapView = gmsMapView;
            CreateUI();
        }

        /// <summary>
        /// Changing the mode hides the old main view, shows the other map and requests a new
        /// layout; setting the current value does nothing.
        /// </summary>
        public ApproachInfoDisplayMode DisplayMode
        {
            get { return displayMode; }
            set
            {
                if (value != displayMode)
                {
                    displayMode = value;
                    mainView.Visibility = ViewStates.Invisible;
                    switch (displayMode)
                    {
                        case ApproachInfoDisplayMode.Runways:
                            mainView = mapView;
                            break;
                        case ApproachInfoDisplayMode.Satellite:
                            mainView = gmsMapView;
                            break;
                    }
                    mainView.Visibility = ViewStates.Visible;
                    RequestLayout();
                }
            }
        }

        #region Event Handlers

        void OnBeforeRender(object sender, BeforeRenderEventArgs e)
        {
            // Unscaled fonts go only half as far from 1 as the text scale: a scale of 1.5 gives
            // 1.25, and 0.8 gives 0.9.
            e.ScaledFonts = new MapFonts(commonRenderer.TextScale);
            e.UnscaledFonts = new MapFonts(1.0f + ((commonRenderer.TextScale - 1.0f) / 2.0f));

            // The render session OnRenderEntity reads back; it is new for each render, so what a
            // pass collects starts empty every pass.
            e.State = new SkyDemonRenderSession(environment.Options.MappingOptions, environment.Options.NotamMappingOptions, ChartRenderer.Current);

            commonRenderer.OnBeforeRender(e, false, environment.Options.NotamMappingOptions, environment.Options.MappingOptions.CurrentMappingOptions);
        }

        void OnAfterRender(object sender, AfterRenderEventArgs e)
        {
            commonRenderer.OnAfterRender(e);
        }

        void OnRenderEntity(object sender, RenderEntityEventArgs e)
        {
            // The cast relies on OnBeforeRender having set State for this pass.
            var state = (SkyDemonRenderSession)e.State;

            var terrain = e.Entity as TerrainGeography;
            if (terrain != null)
            {
                // Terrain is filled and outlined in the approach-info land colours.
                var fillBrush = new PelroZoSolidBrush(PelroZoColorTable.ApproachInfoLandFillColor);
                var borderPen = new PelroZoPen(PelroZoColorTable.ApproachInfoLandBorderColor);
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, terrain.Geometry, fillBrush, borderPen);
            }

            // Only these five entity types are drawn as positioned symbols; other entities are not
            // drawn.
            if (e.Entity is RadioAid || e.Entity is Obstruction || e.Entity is VisualReportingPoint || e.Entity is InstrumentReportingPoint || e.Entity is Aerodrome)
            {
                commonRenderer.DrawPositionedEntity(e, state, environment.Options.MappingOptions);
            }
        }

        #endregion

        #region UI Stuff

        void CreateUI()
        {
            if (gmsMapView != null)
            {
                this.AddView(gmsMapView);
            }

            // The map renders synchronously and its zoom and layers toolbars are hidden; the sea
            // colour fills the background wherever no land is drawn.
            mapView = new Garvelix.PelroZo.Mapping.MapView(Context) { RenderingStrategy = MapRenderingStrategy.Synchronous };
            mapView.ZoomToolbar.Visibility = ViewStates.Gone;
            mapView.LayersToolbar.Visibility = ViewStates.Gone;
            mapView.SetBackgroundColor(ChartRenderer.Current.SeaColor.ToAndroidColor());
            mapView.MapData = environment.DataManager.MapData;

            // The aircraft symbol copies the user's display options but turns off the trajectory.
            var aircraftOptions = new AircraftDisplayOptions();
            aircraftOptions.FillColor = environment.Options.AircraftDisplayOptions.FillColor;
            aircraftOptions.OutlineColor = environment.Options.AircraftDisplayOptions.OutlineColor;
            aircraftOptions.SymbolType = environment.Options.AircraftDisplayOptions.SymbolType;
            aircraftOptions.SolidFill = environment.Options.AircraftDisplayOptions.SolidFill;
            aircraftOptions.SymbolSizeInches = environment.Options.AircraftDisplayOptions.SymbolSizeInches;
            aircraftOptions.TrajectoryDisplay = TrajectoryDisplayType.None;
            aircraftOverlay = new AircraftOverlay(environment.Trip, environment.InFlightServices.GpsServices, environment.InFlightServices.NavigationData, environment.InFlightServices.JourneyLogger, aircraftOptions, true);
            mapView.AddOverlay(aircraftOverlay);

            commonRenderer = new CommonRenderer(environment.DataManager, environment, false, environment.TerrainTileDiskCache);

            this.AddView(mapView);
            mainView = mapView;

            adminInfoScreen = new Planning.AdminInformationScreen(Context, airfield, environment.FuelPriceManager);
            // The panel is a plain child here, so its appearing callbacks are called directly
            // before it is shown.
            adminInfoScreen.OnAppearing();
            adminInfoScreen.OnAppeared();
            // The panel shows approach information while a GPS device is open, otherwise admin
            // information.
            adminInfoScreen.InformationType = environment.InFlightServices.GpsServices.IsDeviceOpen ? AirfieldInformationType.Approach : AirfieldInformationType.Admin;
            this.AddView(adminInfoScreen);

            mapView.Resized += OnMapViewResized;
            mapView.Renderer.BeforeRender += OnBeforeRender;
            mapView.Renderer.AfterRender += OnAfterRender;
            mapView.Renderer.RenderEntity += OnRenderEntity;

            // Fuel price updates repopulate the admin panel.
            environment.FuelPriceManager.PricesChanged += OnTableItemChanged;
        }

        /// <summary>
        /// Undoes each subscription made in CreateUI, then removes the children and disposes the
        /// map.
        /// </summary>
        void DestroyUI()
        {
            mapView.Resized -= OnMapViewResized;
            mapView.Renderer.BeforeRender -= OnBeforeRender;
            mapView.Renderer.AfterRender -= OnAfterRender;
            mapView.Renderer.RenderEntity -= OnRenderEntity;

            environment.FuelPriceManager.PricesChanged -= OnTableItemChanged;

            RemoveAllViews();
            mapView.Dispose();
        }

        void OnTableItemChanged(object sender, EventArgs e)
        {
            adminInfoScreen.Populate();
        }

        void OnMapViewResized(object sender, EventArgs e)
        {
            SetAppropriateMapProjection();
        }

        void SetAppropriateMapProjection()
        {
            // Fits a Mercator projection to the airfield's clipping region at the current map size
            // and DPI. The scale is then capped at 10000, and only the scale and centre are copied
            // onto the live projection.
            var projection = MercatorProjection.CreateProjectionFor(airfield.AreaClippingRegion, 0.04, mapView.Bounds.Size, ScaledRendering.DotsPerInch);
            projection.Scale = Math.Min(projection.Scale, 10000);
            mapView.Projection.Scale = projection.Scale;
            mapView.Projection.CentrePoint = projection.CentrePoint;
        }

        static bool ShouldLayoutSideBySide(int availableWidth, int availableHeight)
        {
            // Only the width decides: below 120 mm the panel goes under the map.
            if (availableWidth < ScaledRendering.MM(120))
                return false;
            return true;
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            int width = MeasureSpec.GetSize(widthMeasureSpec);
            int height = MeasureSpec.GetSize(heightMeasureSpec);

            if (ShouldLayoutSideBySide(width, height))
            {
                // Side by side the panel gets a third of the width, up to 50 mm. For example, with
                // width 1000 px and 50 mm at 300 px, the panel gets min(330, 300) = 300 and
                // mapSize is 700.
                int infoRight = Math.Min((int)(width * 0.33), (int)ScaledRendering.MM(50));
                mapSize = width - infoRight;
                MeasureChild(mainView, MeasureSpec.MakeMeasureSpec(mapSize-1, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
                // The hidden Google view is measured too, so it already has a size when
                // DisplayMode makes it visible.
                if (gmsMapView != mainView && gmsMapView != null)
                {
                    MeasureChild(gmsMapView, MeasureSpec.MakeMeasureSpec(mapSize-1, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
                }
                MeasureChild(adminInfoScreen, MeasureSpec.MakeMeasureSpec(infoRight, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.AtMost));
            }
            else
            {
                // Stacked, the map takes 67% of the height; for a height of 1000 px, mapSize is
                // 670 and the panel gets 330.
                mapSize = (int)((float)height * 0.67f);
                MeasureChild(mainView, MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(mapSize-1, MeasureSpecMode.AtMost));
                if (gmsMapView != mainView && gmsMapView != null)
                {
                    MeasureChild(gmsMapView, MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(mapSize-1, MeasureSpecMode.AtMost));
                }
                int infoBottom = (int)(height - mapSize);
                MeasureChild(adminInfoScreen, MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost), MeasureSpec.MakeMeasureSpec(infoBottom, MeasureSpecMode.AtMost));
            }
            SetMeasuredDimension(width, height);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Layout uses the size measured in OnMeasure through mapSize; the map gets mapSize - 1
            // pixels and the panel gets the rest.
            var available = new Rectangle(0, 0, r - l, b - t);

            if (ShouldLayoutSideBySide(available.Width, available.Height))
            {
                mainView.Layout(new Rectangle(available.X, available.Y, mapSize-1, available.Height));
                if (gmsMapView != mainView && gmsMapView != null)
                {
                    gmsMapView.Layout(new Rectangle(available.X, available.Y, mapSize-1, available.Height));
                }
                int infoWidth = (int)(available.Width - mapSize);
                // The panel is placed against the right edge, leaving a one-pixel gap after the
                // map.
                adminInfoScreen.Layout(new Rectangle(available.Right - infoWidth, available.Y, infoWidth, available.Height));
            }
            else
            {
                mainView.Layout(new Rectangle(available.X, available.Y, available.Width, mapSize -1));
                if (gmsMapView != mainView && gmsMapView != null)
                {
                    gmsMapView.Layout(new Rectangle(available.X, available.Y, available.Width, mapSize-1));
                }
                int infoHeight = (int)(available.Height - mapSize);
                // The panel is placed against the bottom edge, under the map.
                adminInfoScreen.Layout(new Rectangle(available.X, available.Bottom - infoHeight, available.Width, infoHeight));
            }
        }

        #endregion
    }
}
