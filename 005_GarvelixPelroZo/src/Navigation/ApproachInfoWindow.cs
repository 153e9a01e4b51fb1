/*
 * Shows approach information for one aerodrome: a map fitted to the airfield, with the aircraft
 * overlay and zoom buttons, next to a list of elevation, circuits, runways and frequencies.
 * ApproachInfoWindow owns the MapView and an AirfieldMapController. The controller hooks the map
 * renderer's before, per-entity and after events to paint sea, land and spot entities, then the
 * airfield's runways on top. OnLoad fills the list and lays out the controls; every window resize
 * lays them out again, and every map resize re-fits the projection to the airfield. Dispose
 * releases the map and the controller, and the controller removes its renderer handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Text;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.WebWrappers;

namespace Garvelix.PelroZo.Navigation
{
    class ApproachInfoWindow : ScaledUIControl
    {
        Aerodrome airfield;
        MapView map;
        SkdButtonBase zoomInButton;
        SkdButtonBase zoomOutButton;
        SimpleList list;
        AirfieldMapController mapController;
        TafMetarContainer tafMetarContainer;
        NotamDownloadManager notamDownloadManager;
        DataManager dataManager;
        AircraftOverlay aircraftOverlay;

        public ApproachInfoWindow(DataManager dataManager, Aerodrome airfield, GpsServices gpsServices, NavigationData navigationData,
                                  ApproachServices approachServices, AircraftDisplayOptions aircraftDisplayOptions, TafMetarContainer tafMetarContainer, NotamDownloadManager notamDownloadManager,
                                  TerrainTileDiskCache terrainTileDiskCache, JourneyLogger journeyLogger)
        {
            this.airfield = airfield; this.dataManager = dataManager;
            this.tafMetarContainer = tafMetarContainer;
            this.notamDownloadManager = notamDownloadManager;

            map = new MapView();
            map.BackColor = ChartRenderer.Current.SeaColor;
            map.MapData = dataManager.MapData;
            // Subscribed before the zoom buttons exist, which is why OnMapResize returns while
            // zoomOutButton is still null.
            map.Resize += OnMapResize;
            mapController = new AirfieldMapController(airfield, map.Renderer, dataManager, ChartRenderer.Current.SeaColor, SkyDemonColorTable.ApproachInfoLandFillColor, SkyDemonColorTable.ApproachInfoLandBorderColor, terrainTileDiskCache);
            Controls.Add(map);

            // The DataManager host is cast to ApplicationEnvironment to reach its Trip; a host of
            // any other type makes the cast throw.
            var host = (ApplicationEnvironment)dataManager.Host;
            // A new options object is built, so the caller's instance keeps its own trajectory
            // setting.
            var newAircraftDisplayOptions = new AircraftDisplayOptions
            {
                FillColor = aircraftDisplayOptions.FillColor,
                OutlineColor = aircraftDisplayOptions.OutlineColor,
                SolidFill = aircraftDisplayOptions.SolidFill,
                SymbolSizeMM = aircraftDisplayOptions.SymbolSizeMM,
                TrajectoryDisplay = TrajectoryDisplayType.None // do not show trajectory or track during approach info
            };
            aircraftOverlay = new AircraftOverlay(host.Trip, gpsServices, navigationData, journeyLogger, newAircraftDisplayOptions, true);
            map.AddOverlay(aircraftOverlay);

            list = new SimpleList(); list.Border = false;
            Controls.Add(list);

            string title = airfield.Name;
            // The title becomes the name, plus the ICAO identifier in brackets when the airfield
            // has one, e.g. "Name (ABCD)".
            if (airfield.IcaoEntity != null) title += " (" + airfield.IcaoEntity.Identifier + ")";
            Title = title;

            zoomInButton = SkdColorButton.CreateOrange("+");
            zoomInButton.Font = FontSizing.CreateButtonFont(SdFontSize.Huge, FontStyle.Bold);
            zoomInButton.Activate += OnZoomButtonActivate;
            zoomOutButton = SkdColorButton.CreateOrange("-");
            zoomOutButton.Font = FontSizing.CreateButtonFont(SdFontSize.Huge, FontStyle.Bold);
            zoomOutButton.Activate += OnZoomButtonActivate;
            map.Controls.Add(zoomInButton);
            map.Controls.Add(zoomOutButton);
        }

        protected internal override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            PopulateList();
            LayoutControls();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            LayoutControls();
        }

        void LayoutControls()
        {
            // Returns until both map and list have been created.
            if (map == null || list == null) return;

            Rectangle r = ClientRectangle;
            // In landscape, the list sits on the right and is sized to fit a sample frequency row.
            // For example, a 300 px measurement grows to 360 px; in a 1000 px window that is under
            // the 400 px cap (40%), so the map gets 640 px.
            if (r.Width > r.Height)
            {
                int listWidth;
                using (Font readingFont = FontSizing.CreateReadingFont(SdFontSize.Medium, FontStyle.Regular))
                    using (Graphics g = CreateGraphics())
                        listWidth = IndependentText.MeasureText(g, "APP Yeovil Approach 123.456", readingFont, TextFormattingInformation.LeftCentreTextFormat).Width;
                listWidth = (int)(listWidth * 1.2);
                listWidth = Math.Min(listWidth, (int)(r.Width * 0.4));

                map.Bounds = new Rectangle(r.X, r.Y, r.Width - listWidth, r.Height);
                list.Bounds = new Rectangle(r.Right - listWidth, r.Y, listWidth, r.Height);
            }
            else
            {
                // In portrait, the list takes the bottom 40%. For example, an 800 px high window
                // gives the list 320 px and the map the top 480 px.
                int listHeight = (int)(r.Height * 0.4);
                map.Bounds = new Rectangle(r.X, r.Y, r.Width, r.Height - listHeight);
                list.Bounds = new Rectangle(r.X, r.Bottom - listHeight, r.Width, listHeight);
            }
        }

        private void PopulateList()
        {
            var items = new List<SimpleListItem>();
            items.Add(new HeaderListItem("General"));
            items.Add(new TextListItem("Elevation " + airfield.GetFriendlyElevation()));

            if (airfield.Circuits.Length > 1) items.Add(new TextListItem("Circuits " + airfield.Circuits));

            if (airfield.Runways.Length > 0)
            {
                items.Add(new HeaderListItem("Runways"));
                var rows = new List<TableCell[]>();
                foreach (Runway runway in airfield.Runways)
                    rows.Add(new TableCell[] { new TableCell(runway.Identifier), new TableCell(runway.SurfaceType.ToString()), new TableCell(Convert.ToInt32(runway.Length).ToString(System.Globalization.CultureInfo.CurrentCulture) + "m") });
                GraphicsTable table = new GraphicsTable(rows.ToArray(), 2, 2, TableDividerType.None, Color.Black);
                table.BorderColor = Color.Transparent;
                items.Add(new TableListItem(table, SdFontSize.Medium));
            }

            if (airfield.RadioServices.Length > 0)
            {
                items.Add(new HeaderListItem("Frequencies"));
                var rows = new List<TableCell[]>();
                foreach (RadioStation radioStation in airfield.RadioServices)
                {
                    string callsignAndQualifier = radioStation.Callsign;
                    // A non-empty qualifier goes on a second line inside the callsign cell.
                    if (radioStation.Qualifier.Length > 0) callsignAndQualifier += "\r\n" + radioStation.Qualifier;

                    rows.Add(new TableCell[] { new TableCell(radioStation.Designation), new TableCell(callsignAndQualifier), new TableCell(RadioService.FormatFrequency(radioStation.FrequencyMhz, false)) });
                }
                GraphicsTable table = new GraphicsTable(rows.ToArray(), 2, 2, TableDividerType.None, Color.Black);
                table.BorderColor = Color.Transparent;
                items.Add(new TableListItem(table, SdFontSize.Medium));
            }

            list.SetItems(items);
        }

        /// <summary>
        /// Places zoom-out at the map's bottom-left and zoom-in at its bottom-right, then re-fits
        /// the projection. Any manual zoom is therefore replaced on every map resize.
        /// </summary>
        void OnMapResize(object sender, EventArgs e)
        {
            if (zoomOutButton == null) return;
            Size buttonSize = SkdColorButton.MinimumButtonSize;
            zoomOutButton.Bounds = new Rectangle(map.ClientRectangle.X, map.ClientRectangle.Bottom - buttonSize.Height, buttonSize.Width, buttonSize.Height);
            zoomInButton.Bounds = new Rectangle(map.ClientRectangle.Right - buttonSize.Width, map.ClientRectangle.Bottom - buttonSize.Height, buttonSize.Width, buttonSize.Height);

            MercatorProjection suggestedProjection = mapController.SuggestProjection(new SizeF(map.ClientRectangle.Width, map.ClientRectangle.Height));
            map.Projection.CentrePoint = suggestedProjection.CentrePoint;
            map.Projection.Scale = suggestedProjection.Scale;
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed disposal releases the map and the controller; the controller's Dispose
            // also removes its handlers from the map renderer.
            if (disposing)
            {
                map.Dispose();
                mapController.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sorts aerodromes within the radius nearest first and picks the METAR and the TAF
        /// separately, so they can come from different airfields. For example, if the nearest has
        /// only a METAR and the next has both, the METAR comes from the first and the TAF from the
        /// second. Either output stays null if no cached bulletin is found.
        /// </summary>
        private void FindAppropriateWeatherBulletin(Garvelix.Mapping.EarthPosition position, int radius, out Taf taf, out Metar metar)
        {
            taf = null;
            metar = null;

            var airfields = new List<Aerodrome>(dataManager.WaypointManager.AerodromeManager.FindWithin(position, radius));
            airfields.Sort((s1, s2) => Garvelix.Mapping.GreatCircle.CalculateDistance(s1.Position, position).CompareTo(Garvelix.Mapping.GreatCircle.CalculateDistance(s2.Position, position)));
            foreach (Aerodrome af in airfields)
                if (af.IcaoEntity != null)
                {
                    Metar afMetar = tafMetarContainer.GetCachedMetar(af.IcaoEntity);
                    if (afMetar != null && metar == null) metar = afMetar;
                    Taf afTaf = tafMetarContainer.GetCachedTaf(af.IcaoEntity);
                    if (afTaf != null && taf == null) taf = afTaf;
                }
        }

        protected internal override bool TitleBarBorder { get { return false; } }

        void OnZoomButtonActivate(object sender, EventArgs e)
        {
            // Zoom-in divides the scale by 1.2 and zoom-out multiplies it by 1.2, so one press of
            // each returns to the start: 1.0 becomes 0.833, then 1.0 again.
            if (sender == zoomInButton) map.Projection.Scale /= 1.2;
            else map.Projection.Scale *= 1.2;
        }
    }

    /// <summary>
    /// Draws the airfield map through the renderer's events. BeforeRender clears to sea colour,
    /// RenderEntity fills terrain as land and draws spot entities, and AfterRender draws the
    /// airfield's runways and entities on top, keeping the runway drawing results. Dispose must be
    /// called to remove the handlers from the renderer.
    /// </summary>
    class AirfieldMapController : IDisposable
    {
        Aerodrome airfield;
        MapRenderer renderer;
        Color seaColor, landColor, landOutlineColor;
        CommonRenderer commonRenderer;

        /// <summary>
        /// One render session, built with default mapping options, is shared by every spot-entity
        /// draw.
        /// </summary>
        SkyDemonRenderSession state = new SkyDemonRenderSession(new MappingOptions(), new Garvelix.Aviation.Managers.NotamMappingOptions(), ChartRenderer.Current);
        /// <summary>
        /// Replaced by each OnAfterRender and exposed through Results; it is null until the first
        /// render completes.
        /// </summary>
        List<RunwayDrawingInformation> results;

        public AirfieldMapController(Aerodrome airfield, MapRenderer renderer, DataManager dataManager, Color seaColor, Color landColor, Color landOutlineColor, TerrainTileDiskCache terrainTileDiskCache)
        {
            this.airfield = airfield;
            this.renderer = renderer;
            this.seaColor = seaColor; this.landColor = landColor; this.landOutlineColor = landOutlineColor;

            renderer.BeforeRender += OnBeforeRender;
            renderer.RenderEntity += OnRenderEntity;
            renderer.AfterRender += OnAfterRender;

            commonRenderer = new CommonRenderer(dataManager, null, false, terrainTileDiskCache);
        }

        public void Dispose()
        {
            renderer.BeforeRender -= OnBeforeRender;
            renderer.RenderEntity -= OnRenderEntity;
            renderer.AfterRender -= OnAfterRender;
            commonRenderer.Dispose();
        }

        public List<RunwayDrawingInformation> Results { get { return results; } }

        public MercatorProjection SuggestProjection(SizeF size)
        {
            // Fits the airfield's ground clipping region into the given size at the screen DPI,
            // passing the fixed 0.02 argument.
            return MercatorProjection.CreateProjectionFor(airfield.GroundClippingRegion, 0.02, size, ScaledRendering.DotsPerInch);
        }

        /// <summary>
        /// Runs after the entity pass, so the runways and airfield entities are drawn over the land
        /// and spot entities; the FontCache lives only for this call.
        /// </summary>
        void OnAfterRender(object sender, AfterRenderEventArgs e)
        {
            commonRenderer.OnAfterRender(e);
            using (FontCache fonts = new FontCache(FontCache.DefaultFontSize))
            {
                var renderArguments = new RenderEntityEventArgs(null, new List<Garvelix.Mapping.Entity> { airfield }, 0, e.Projection, e.Context, null, new LabelContext(FontCache.DefaultFontSize), fonts,
                    new List<EntityRenderResult>(), null);
                results = AirfieldDetailRendering.RenderAirfieldRunwaysAndEntities(renderArguments, ChartRenderer.Current, airfield, null, new AirfieldDetailRenderingOptions());
            }
        }

        void OnRenderEntity(object sender, RenderEntityEventArgs e)
        {
            // The airfield itself is skipped here and drawn in OnAfterRender. Terrain geography is
            // drawn as plain land shapes, spot entities go to the common renderer, and any other
            // entity type is not drawn.
            if (e.Entity != airfield)
                if (e.Entity is Garvelix.Aviation.TerrainGeography)
                {
                    var tg = (Garvelix.Aviation.TerrainGeography)e.Entity;
                    // Color.Empty turns off the fill or the outline by passing null for it.
                    SkyDemonBrush fill = (landColor == Color.Empty) ? null : new SkyDemonSolidBrush(landColor);
                    SkyDemonPen outline = (landOutlineColor == Color.Empty) ? null : new SkyDemonPen(landOutlineColor);
                    MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, tg.Geometry, fill, outline);
                }
                else if (e.Entity is Garvelix.Mapping.SpotEntity)
                    commonRenderer.DrawPositionedEntity(e, state, new MappingOptions());
        }

        void OnBeforeRender(object sender, BeforeRenderEventArgs e)
        {
            commonRenderer.OnBeforeRender(e, false, new Garvelix.Aviation.Managers.NotamMappingOptions(), new VfrMappingOptions());
            // The clear follows the common renderer's before-render step, so each frame starts as
            // plain sea colour before land shapes are painted.
            e.Context.Graphics.Clear(seaColor);
        }
    }
}
