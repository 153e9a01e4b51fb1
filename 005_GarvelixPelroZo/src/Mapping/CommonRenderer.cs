/*
 * Draws the background, terrain and every map entity for a render session and sets how often a
 * part-finished map may be shown as a preview. A host calls OnBeforeRender, then
 * EnsureEntityScales, then DrawTwoDimensionalEntity or DrawPositionedEntity for each entity in
 * order, and then OnAfterRender. The session object passed in e.State carries per-render state
 * between these calls: terrain completeness, spot-elevation progress, airspace blocks and the
 * world terrain cells drawn. OnBeforeRender stores the options and sets the terrain shortcut that
 * the per-entity calls read later. Entity calls each dispatch on the entity's type to a static
 * rendering helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using SkyDemonGraphicResources = Garvelix.PelroZo.PelroZoGraphicResources;

namespace Garvelix.PelroZo.Mapping
{
    /// <summary>
    /// Owns the terrain tile engine and terrain renderer, disposing them together, and keeps the
    /// scales and timing used across one render.
    /// </summary>
    internal class CommonRenderer : IDisposable
    {
        /// <summary>
        /// Milliseconds between previews, compared against Environment.TickCount.
        /// </summary>
        const int PREVIEWTHRESHOLD = 500;

        DataManager dataManager;
        IDataManagerHost dataManagerHost;
        /// <summary>
        /// Caches clipped terrain polygons so RenderTerrain can skip shapes that fall wholly off
        /// the viewport.
        /// </summary>
        TerrainClippingCache terrainClippingCache;
        /// <summary>
        /// When false, tileEngine and terrainRendering stay null, so later code checks one of them
        /// before use.
        /// </summary>
        bool supportsTerrainRendering;

        private TerrainTileEngine tileEngine;
        private TerrainRendering terrainRendering;

        public bool UseWhiteInsteadOfSeaColor;
        public bool UseWhiteInsteadOfLandColor;

        /// <summary>
        /// Both option fields are only set in OnBeforeRender, so entity drawing must follow that
        /// call to see the current options.
        /// </summary>
        private NotamMappingOptions notamMappingOptions;
        private MappingOptionsBase currentMappingOptions;

        /// <summary>
        /// TickCount value after which AllowPreviewIfNecessary may allow another preview; each
        /// allowed preview pushes it forward by PREVIEWTHRESHOLD.
        /// </summary>
        private int nextPreviewTime = 0;

        /// <summary>
        /// Set in RenderBackground and read for every terrain entity in DrawTwoDimensionalEntity.
        /// </summary>
        private TerrainSessionOptimization terrainOptimization;

        /// <summary>
        /// Handed to the maximum elevation figure renderer as the area it may draw in.
        /// </summary>
        public Rectangle MapUsableArea;

        /// <summary>
        /// IgnoreAllTerrain means the whole viewport was filled with terrain in one pass, so
        /// separate terrain polygons are not drawn again.
        /// </summary>
        private enum TerrainSessionOptimization
        {
            NoOptimization,
            IgnoreAllTerrain,
        }

        /// <summary>
        /// With a host, tiles load asynchronously through it; without one, the synchronous engine
        /// is used. The clipping cache is built either way.
        /// </summary>
        public CommonRenderer(DataManager dataManager, IDataManagerHost dataManagerHost, bool supportsTerrainRendering,
            TerrainTileDiskCache terrainTileDiskCache)
        {
            this.dataManager = dataManager;
            this.dataManagerHost = dataManagerHost;
            this.supportsTerrainRendering = supportsTerrainRendering;

            if (supportsTerrainRendering)
            {
                if (dataManagerHost != null)
                {
                    tileEngine = TerrainTileEngine.CreateAsynchronous(dataManager, terrainTileDiskCache, dataManagerHost);
                }
                else
                {
                    tileEngine = TerrainTileEngine.CreateSynchronous(dataManager, terrainTileDiskCache);
                }

                terrainRendering = new TerrainRendering(tileEngine);
            }

            terrainClippingCache = new TerrainClippingCache();
        }

        public void Dispose()
        {
            if (tileEngine != null)
            {
                tileEngine.Dispose();
            }
            if (terrainRendering != null)
            {
                terrainRendering.Dispose();
            }
        }

        public TerrainTileEngine TerrainTileEngine
        {
            get
            {
                return tileEngine;
            }
        }

        public TerrainRendering TerrainRendering
        {
            get
            {
                return terrainRendering;
            }
        }

        /// <summary>
        /// Relies on supportsTerrainRendering meaning both terrain objects were created in the
        /// constructor.
        /// </summary>
        public void DidReceiveMemoryWarning()
        {
            if (supportsTerrainRendering)
            {
                terrainRendering.ClearCachesAsap();
                tileEngine.ClearCache();
            }
        }

        /// <summary>
        /// Stores the options for later entity calls, prepares terrain and routes, starts the
        /// preview timer and draws the background, in that order. Casting e.State assumes the host
        /// passes the session object as the render state.
        /// </summary>
        public void OnBeforeRender(BeforeRenderEventArgs e, bool terrainRenderingEnabledForSession,
            NotamMappingOptions notamMappingOptions, MappingOptionsBase currentMappingOptions)
        {
            var sdSession = (SkyDemonRenderSession)e.State;

            this.notamMappingOptions = notamMappingOptions;
            this.currentMappingOptions = currentMappingOptions;

            // The reason RenderAhead is not allowed on Mercator is because Mercator has a very small RoughPixelsPerNauticalMile,
            // so we tend to think that we want the whole world at a high level of detail - which is only valid
            // for projections where we're roughly zoomed into a point.

            if (tileEngine != null)
            {
                // Only Mercator views that are not render-ahead jobs tell the tile engine which
                // tiles to load, matching the same test in OnAfterRender.
                if (e.Projection is MercatorProjection && (e.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead)
                {
                    tileEngine.OnBeforeRender((MercatorProjection)e.Projection);
                }

                terrainRendering.OnBeforeRender(e, terrainRenderingEnabledForSession, sdSession.ChartRenderer);
            }

            RouteRendering.PrepareForRenderSession(e, dataManager);

            // Starts the preview timer so no preview is offered in the first 500 ms of the render.
            nextPreviewTime = Environment.TickCount + PREVIEWTHRESHOLD;

            RenderBackground(e);
        }

        /// <summary>
        /// Tells the terrain objects whether the job was cancelled, then returns the world terrain
        /// cells drawn this session as the job's result state.
        /// </summary>
        public void OnAfterRender(AfterRenderEventArgs e)
        {
            var sdSession = (SkyDemonRenderSession)e.State;

            if (tileEngine != null)
            {
                terrainRendering.OnAfterRender(e.Job.CancellationTokenSource2.IsCancellationRequested);

                if (e.Projection is MercatorProjection && (e.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead)
                {
                    tileEngine.OnAfterRender(e.Job.CancellationTokenSource2.IsCancellationRequested, sdSession.ChartRenderer);
                }
            }

            if (sdSession != null)
            {
                e.ResultState = sdSession.RenderedWorldTerrains;
            }
        }

        /// <summary>
        /// Fills the map background: a native map is left untouched; a zoomed-in view lying
        /// entirely over landlocked terrain gets terrain drawn in one rectangle; anything else is
        /// cleared to the sea colour.
        /// </summary>
        void RenderBackground(BeforeRenderEventArgs e)
        {
            var sdSession = (SkyDemonRenderSession)e.State;

            if ((sdSession.Flags & AviationMapFlags.NativeMap) == AviationMapFlags.NativeMap)
                return;

            // Reset for each session so a shortcut from an earlier render does not carry over.
            terrainOptimization = TerrainSessionOptimization.NoOptimization;

            // The shortcut applies only below scale 2,000,000 and only when every terrain tile
            // under the clipping region is landlocked, so no sea or coast can show through.
            if (terrainRendering != null && e.Projection.Scale < 2000000 && ViewportIsEntirelyInsideTerrain(e.Projection.ClippingRegion))
                terrainOptimization = TerrainSessionOptimization.IgnoreAllTerrain;

            var seaColor = UseWhiteInsteadOfSeaColor ? ColorUtility.White : sdSession.ChartRenderer.SeaColor;
            var landColor = UseWhiteInsteadOfLandColor ? ColorUtility.White : sdSession.ChartRenderer.GetTerrainRendering(e.Projection.Scale).LandFillColor;

            if (terrainOptimization == TerrainSessionOptimization.IgnoreAllTerrain)
            {
                // Any status other than ValidAndComplete, such as tiles still loading, marks the
                // session's terrain as incomplete.
                var info = terrainRendering.RenderTerrainInsideRectangle(e.Context, e.Projection.GetClientBoundsInPlatformCoordinates(),
                    landColor, e.Job.CancellationTokenSource2.Token);

                if (info != TerrainLayerStatus.ValidAndComplete)
                {
                    sdSession.FullAndCompleteTerrain = false;
                }

                // With the background already drawn, a preview may be shown at once unless this is
                // a render-ahead job, and the timer restarts.
                e.AllowPreview = (e.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead;
                nextPreviewTime = Environment.TickCount + PREVIEWTHRESHOLD;
            }
            else if (e.Context.Graphics != null)
            {
                e.Context.Graphics.Clear(seaColor);
            }
            else
            {
                e.Context.Canvas.DrawColor(new Android.Graphics.Color(seaColor.ToArgb()));
            }
        }

        /// <summary>
        /// True only when each tile address in the region is landlocked; a region yielding no
        /// addresses also gives true.
        /// </summary>
        private bool ViewportIsEntirelyInsideTerrain(SphereRegion viewportRegion)
        {
            foreach (int address in Srtm3Dem.GetTileAddressesFromRegion(viewportRegion))
            {
                if (!TerrainUtilities.IsLandlockedBlock(address))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Yields the first unbroken run of entities of type T: entities before the first match are
        /// skipped, and the first non-match after it ends the enumeration. For example, with items
        /// Road, T, T, Road, T only the two middle items are yielded.
        /// </summary>
        IEnumerable<T> EnumerateEntities<T>(IEnumerable<Entity> entities) where T : Entity
        {
            bool found = false;

            foreach (var entity in entities)
            {
                var t = entity as T;

                if (t != null)
                {
                    found = true;
                    yield return t;
                }
                else
                {
                    if (found)
                    {
                        break;
                    }
                }
            }
        }

        public float TextScale
        {
            get
            {
                return textScale;
            }
        }

        /// <summary>
        /// Interpolates a size factor from the map scale and multiplies it by the caller's
        /// multiplier and a further 1.1. Up to 100,000 the factor is 1.33, falling to 1.0 at
        /// 350,000 and staying 1.0 until 500,000. From there it falls to 0.80 at 2,000,000. At
        /// scale 225,000 the factor is 1.165, so with multiplier 1 the result is about 1.28.
        /// </summary>
        public static float GetWaypointScale(PortableProjection projection, float waypointSizeMultiplier)
        {
            float waypointScale;

            if (projection.Scale < 500_000)
            {
                waypointScale = GetPercentage((float)projection.Scale, 100000, 350000, 1.33f, 1.0f);
            }
            else
            {
                waypointScale = GetPercentage((float)projection.Scale, 500000, 2000000, 1f, 0.80f);
            }

            waypointScale *= waypointSizeMultiplier;
            waypointScale *= 1.1f;
            return waypointScale;
        }

        /// <summary>
        /// Same scale bands as GetWaypointScale but the large-scale end falls only to 0.85 and no
        /// extra 1.1 factor is applied. At scale 1,250,000 the factor is 1.0 minus 0.15 times 0.5,
        /// which is 0.925.
        /// </summary>
        public static float GetTextScale(PortableProjection projection, float textSizeMultiplier)
        {
            float textScale;

            if (projection.Scale < 500_000)
            {
                textScale = GetPercentage((float)projection.Scale, 100_000, 350_000, 1.33f, 1.0f);
            }
            else
            {
                textScale = GetPercentage((float)projection.Scale, 500_000, 2_000_000, 1.0f, 0.85f);
            }

            textScale *= textSizeMultiplier;
            return textScale;
        }

        /// <summary>
        /// Linear interpolation clamped at both ends; throws ArgumentException when minimum exceeds
        /// maximum. For value 225,000 between 100,000 and 350,000, progress is 0.5 and the result
        /// lies halfway between the two end values. Equal minimum and maximum never reach the
        /// division, because any value then meets one of the early returns.
        /// </summary>
        public static float GetPercentage(float value, float minimum, float maximum, float valueAtMinimum, float valueAtMaximum)
        {
            if (minimum > maximum)
                throw new ArgumentException();

            if (value <= minimum)
                return valueAtMinimum;

            if (value >= maximum)
                return valueAtMaximum;

            float progress = (value - minimum) / (maximum - minimum);
            progress = Math.Max(Math.Min(progress, 1.0f), 0.0f);

            return valueAtMinimum + (valueAtMaximum - valueAtMinimum) * progress;
        }

        /// <summary>
        /// Both default to 1 until EnsureEntityScales runs; the draw methods pass waypointScale to
        /// the helpers.
        /// </summary>
        float waypointScale = 1f;
        float textScale = 1f;

        /// <summary>
        /// Call once per render, before entities are drawn, so symbol and text sizes match the
        /// current projection scale.
        /// </summary>
        public void EnsureEntityScales(PortableProjection projection, float textSizeMultiplier, float waypointSizeMultiplier)
        {
            waypointScale = GetWaypointScale(projection, waypointSizeMultiplier);
            textScale = GetTextScale(projection, textSizeMultiplier);
        }

        /// <summary>
        /// Draws one area or line entity by type. Terrain is skipped when the background shortcut
        /// already covered it, and NOTAM and airspace drawing may be followed by the aggregated
        /// airspace blocks.
        /// </summary>
        public void DrawTwoDimensionalEntity(RenderEntityEventArgs e, SkyDemonRenderSession state)
        {
            var entity = (GeometryEntity)e.Entity;
            var geometry = entity.Geometry;

            if (entity is TerrainGeography)
            {
                if (terrainOptimization != TerrainSessionOptimization.IgnoreAllTerrain)
                {
                    RenderTerrain(e, (TerrainGeography)entity, state);

                    // Schedule a preview.

                    if (e.EntityIndex < e.RenderList.Count - 1 && !(e.RenderList[e.EntityIndex + 1] is TerrainGeography))
                    {
                        e.AllowPreview = (e.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead;
                        nextPreviewTime = Environment.TickCount + PREVIEWTHRESHOLD;
                    }
                }
            }
            else if (entity is NotamDefaultAirspace)
            {
                NotamRendering.RenderNotam(e, (NotamDefaultAirspace)entity, state, waypointScale, notamMappingOptions, dataManager);
                RenderAggregateAirspaceIfNecessary(e, state.ChartRenderer, state.AirspaceBlocks, state.MappingOptions.WeekendView);
            }
            else if (entity is AirspaceEntity)
            {
                AirspaceRendering.RenderAirspace(e, (AirspaceEntity)entity, (AreaGeometry)geometry, state, waypointScale, (AirspaceFillRule)(-1), dataManager);
                RenderAggregateAirspaceIfNecessary(e, state.ChartRenderer, state.AirspaceBlocks, state.MappingOptions.WeekendView);
            }
            else if (entity is AirwaySection)
            {
                // Integer division by 100, so a HideFeaturesAbove of 6500 gives 65.
                int showAirwaysAbove = (int)currentMappingOptions.HideFeaturesAbove / 100;
                RouteRendering.RenderRouteSection(e, (AirwaySection)entity, dataManager, state.SkipAirwaySectionParts, waypointScale, showAirwaysAbove, state.ChartRenderer);
            }
            else if (entity is Railway)
            {
                GeographyRendering.RenderRailway(e, (Railway)entity, state.MappingOptions.CurrentMappingOptions.SurfaceFeaturesOpacity, state.ChartRenderer);
            }
            else if (entity is PowerLineScenery)
            {
                GeographyRendering.RenderPowerLineScenery(e, (PowerLineScenery)entity, state.ChartRenderer);
            }
            else if (entity is Road)
            {
                GeographyRendering.RenderRoad(e, (Road)entity, state.MappingOptions.CurrentMappingOptions.SurfaceFeaturesOpacity, state.ChartRenderer);
            }
            else if (entity is River)
            {
                GeographyRendering.RenderRiver(e, (River)entity, state.MappingOptions.CurrentMappingOptions.SurfaceFeaturesOpacity, state.ChartRenderer);
            }
            else if (entity is BuiltUpGeography)
            {
                GeographyRendering.RenderBuiltUp(e, (BuiltUpGeography)entity, state.MappingOptions.CurrentMappingOptions.SurfaceFeaturesOpacity, state.ChartRenderer);
            }
            else if (entity is NameLine)
            {
                GeographyRendering.RenderNameLine(e, (NameLine)entity, state.ChartRenderer);
            }
            else if (entity is GroundCover)
            {
                var cover = entity as GroundCover;

                if (cover != null)
                {
                    // With dynamic terrain loaded, these ground cover types are left out; the
                    // early return also skips the preview check at the end.
                    if (tileEngine != null && tileEngine.DynamicTerrain != null)
                    {
                        switch (cover.Type)
                        {
                            case GroundCoverType.WaterFeature:
                            case GroundCoverType.UnknownCompiledGeography:
                            case GroundCoverType.InlandWaterFeature:
                            case GroundCoverType.KeyFeature:
                            case GroundCoverType.Building:
                            case GroundCoverType.Barrage:
                            case GroundCoverType.IrrigationFeature:
                            case GroundCoverType.InlandWaterRiver:
                                return;
                        }
                    }
                }

                GeographyRendering.RenderGroundCover(e, cover, state.MappingOptions.CurrentMappingOptions.SurfaceFeaturesOpacity, state.ChartRenderer);
            }
            else if (entity is GeographicalBorder)
            {
                GeographyRendering.RenderGeographicalBorder(e, (GeographicalBorder)entity, state.ChartRenderer);
            }
            else if (entity is Coastline)
            {
                GeographyRendering.RenderCoastline(e, (Coastline)entity, state.ChartRenderer);
            }
            else if (entity is WildlifeArea)
            {
                GeographyRendering.RenderWildlifeArea(e, (WildlifeArea)entity, state.ChartRenderer);
            }

            // Runs after every entity that reaches this point, so previews come roughly every 500
            // ms during long renders.
            AllowPreviewIfNecessary(e);
        }

        /// <summary>
        /// Render-ahead jobs never get previews from here; otherwise a preview is allowed once the
        /// timer has passed and the timer is restarted.
        /// </summary>
        private void AllowPreviewIfNecessary(RenderEntityEventArgs e)
        {
            // Allow background previewing every 0.5sec to make the UI flow.

            if ((Environment.TickCount > nextPreviewTime) && ((e.Job.Flags & MapRenderJobFlags.RenderAhead) != MapRenderJobFlags.RenderAhead))
            {
                e.AllowPreview = true;
                nextPreviewTime = Environment.TickCount + PREVIEWTHRESHOLD;
            }
        }

        /// <summary>
        /// Draws the merged airspace blocks once, after the last entity in a run of airspace, which
        /// is when the next entity is not an AirspaceEntity or this entity is last in the list.
        /// Nothing is drawn when the session has no blocks.
        /// </summary>
        void RenderAggregateAirspaceIfNecessary(RenderEntityEventArgs e, ChartRenderer renderer, List<AirspaceAggregation> airspaceBlocks, bool weekendView)
        {
            if ((e.EntityIndex < e.RenderList.Count - 1 && !(e.RenderList[e.EntityIndex + 1] is AirspaceEntity))
                || e.EntityIndex == e.RenderList.Count - 1)
            {
                if (airspaceBlocks != null && airspaceBlocks.Count > 0)
                {
                    AirspaceRendering.RenderAllAggregateAirspace(e, renderer, airspaceBlocks, weekendView);
                }
            }
        }

        /// <summary>
        /// Draws one terrain polygon on Mercator projections only. World cells are recorded on the
        /// session even when later steps return early.
        /// </summary>
        void RenderTerrain(RenderEntityEventArgs e, TerrainGeography terrain, SkyDemonRenderSession state)
        {
            if (!(e.Projection is MercatorProjection))
            {
                return;
            }

            if (terrain.Type == TerrainGeographyType.WorldCell)
            {
                state.RenderedWorldTerrains.Add(terrain);
            }

            AreaGeometry geometry;

            if (((GeometryEntity)terrain).Geometry is PolygonGeometry)
            {
                // A null result means the clipped polygon has nothing left on screen, so drawing
                // stops.
                geometry = terrainClippingCache.GetClippedPositions((PolygonGeometry)((GeometryEntity)terrain).Geometry, e.Projection, e.RenderingEnvironment);

                if (geometry == null)
                {
                    return;
                }
            }
            else
            {
                geometry = (AreaGeometry)((GeometryEntity)terrain).Geometry;
            }

            if (terrainRendering == null)
            {
                return;
            }

            var path = MapDrawingUtilities.ConfigurePath(e.RenderingEnvironment, e.Projection, geometry);
            // WorldCutout entities are flagged so the terrain renderer treats their polygon as a
            // cutout; an incomplete result clears the session's terrain completeness flag.
            var info = terrainRendering.RenderTerrainInsidePolygon(e.Context, path, terrain.CountryCode, e.Projection.Scale,
                terrain.Type == TerrainGeographyType.WorldCutout, e.Job.CancellationTokenSource2.Token);

            if (info != TerrainLayerStatus.ValidAndComplete)
            {
                ((SkyDemonRenderSession)e.State).FullAndCompleteTerrain = false;
            }
        }

        /// <summary>
        /// Returns surface wind for an aerodrome, or null when not looked up: only on screen, only
        /// when the host is an application environment, and only at scale 50,000 or closer. A METAR
        /// observed under three hours ago is preferred; otherwise the atmospheric model's surface
        /// wind is rounded to whole values, so direction 247.6 becomes 248. An invalid model result
        /// leaves null.
        /// </summary>
        public static WindInformation GetWindForAirfield(RenderEntityEventArgs e, IDataManagerHost dataManagerHost, Aerodrome airfield)
        {
            WindInformation wind = null;
            var appEnv = dataManagerHost as ApplicationEnvironment;

            // We only check up where it can be shown.
            if (e.Printing == false && appEnv != null && e.Projection.Scale <= 50000)
            {
                var cachedMETAR = airfield.IcaoEntity != null ? appEnv.TafMetarContainer.GetCachedMetar(airfield.IcaoEntity) : null;

                // Only accept one that's less than three hours old.

                if (cachedMETAR != null && (DateTime.UtcNow - cachedMETAR.Observed).TotalHours < 3)
                {
                    wind = cachedMETAR.Decode.Wind;
                }
                else
                {
                    var model = appEnv.AtmosphericModelManager.GetWind(DateTime.UtcNow, airfield.Position, VerticalPosition.Surface);

                    if (model != Velocity.Invalid)
                        wind = new WindInformation((int)Math.Round(model.Direction), (int)Math.Round(model.Speed));
                }
            }

            return wind;
        }

        /// <summary>
        /// Draws one point entity by type, using waypointScale for symbol size, then gives the
        /// preview timer a chance.
        /// </summary>
        public void DrawPositionedEntity(RenderEntityEventArgs e, SkyDemonRenderSession state, MappingOptions mappingOptions)
        {
            var entity = (SpotEntity)e.Entity;

            // On rotated maps, entities other than aerodromes and maximum elevation figures are
            // dropped when their position lies outside the client bounds widened by 10 mm on every
            // side.
            if (e.Projection.Rotation != 0.0f)
            {
                if (!(entity is MaximumElevationFigureEntity) && !(entity is Aerodrome))
                {
                    var clientBounds = e.Projection.GetClientBoundsInPlatformCoordinates();
                    clientBounds.Inflate(ScaledRendering.MM(10), ScaledRendering.MM(10)); // This allows some margin for symbols and text that reach onscreen.
                    if (!clientBounds.Contains(e.Projection.WorldToLocalPlatform(entity.Position)))
                        return;
                }
            }

            if (entity is Aerodrome)
            {
                var airfield = (Aerodrome)entity;

                WindInformation wind = GetWindForAirfield(e, dataManagerHost, airfield);

                AirfieldSymbolRendering.RenderAerodromeOnMap(e, airfield, state.ChartRenderer, entity.Position, state.EntityLabellingOptions,
                    wind, state.AirfieldDetailRenderingOptions != null ? state.AirfieldDetailRenderingOptions : AirfieldDetailRenderingOptions.Default, waypointScale);
            }
            else if (entity is Town)
            {
                SpotEntityRendering.RenderTownOnMap(e, (Town)entity, entity.Position, waypointScale, state.ChartRenderer);
            }
            else if (entity is Obstruction)
            {
                ObstructionRendering.RenderObstructionOnMap(e, (Obstruction)entity, state.EntityLabellingOptions, state.ChartRenderer);
            }
            else if (entity is RadioAid)
            {
                RadioAidRendering.RenderRadioAid(e, (RadioAid)entity, entity.Position, waypointScale, state.ChartRenderer);
            }
            else if (entity is UserWaypoint)
            {
                SpotEntityRendering.RenderUserWaypointOnMap(e, (UserWaypoint)entity, entity.Position, waypointScale, state.ChartRenderer);
            }
            else if (entity is VisualReportingPoint)
            {
                SpotEntityRendering.RenderReportingPointOnMap(e, (VisualReportingPoint)entity, entity.Position, waypointScale, state.ChartRenderer);
            }
            else if (entity is SpotElevation)
            {
                // The first spot elevation seen draws all spot elevations at once, and the session
                // flag stops the others from drawing them again.
                if (!state.SpotElevationsDone)
                {
                    SpotEntityRendering.RenderSpotElevations(e, waypointScale, state.ChartRenderer);
                    state.SpotElevationsDone = true;
                }
            }
            else if (entity is TunnelEntrance)
            {
                GeographyRendering.RenderTunnelEntrance(e, (TunnelEntrance)entity, state.ChartRenderer);
            }
            else if (entity is MountainPass)
            {
                SpotEntityRendering.RenderMountainPass(e, (MountainPass)entity, waypointScale, state.ChartRenderer);
            }
            else if (entity is RoadLabel)
            {
                GeographyRendering.RenderRoadLabel(e, (RoadLabel)entity, state.EntityLabellingOptions, mappingOptions.CurrentMappingOptions.SurfaceFeaturesOpacity, state.ChartRenderer);
            }
            else if (entity is NamePoint)
            {
                GeographyRendering.RenderNamePoint(e, (NamePoint)entity, state.ChartRenderer);
            }
            else if (entity is InstrumentApproachFan)
            {
                RadioAidRendering.RenderInstrumentApproachFan(e, (InstrumentApproachFan)entity, state.ChartRenderer);
            }
            else if (entity is MaximumElevationFigureEntity)
            {
                GeographyRendering.RenderMaximumElevationFigures(e, dataManager.MefService, MapUsableArea);
            }
            else if (entity is AirfieldBackgroundEntity)
            {
                AirfieldSymbolRendering.RenderAirfieldBackgrounds(e, state.ChartRenderer, dataManagerHost, state.AirfieldDetailRenderingOptions != null ? state.AirfieldDetailRenderingOptions : AirfieldDetailRenderingOptions.Default);
            }
            else if (entity is PointOfInterest)
            {
                PointOfInterestRendering.RenderPointOfInterest(e, (PointOfInterest)entity, state.ChartRenderer);
            }
            else if (entity is Monster)
            {
                RenderMonster(e, (Monster)entity);
            }

            AllowPreviewIfNecessary(e);
        }

        /// <summary>
        /// Draws a monster image sized to its nautical-mile extent and registers its rectangle for
        /// hit testing.
        /// </summary>
        void RenderMonster(RenderEntityEventArgs e, Monster entity)
        {
            var renderingSize = (float)e.Projection.RoughPixelsPerNauticalMile * entity.SizeNm;
            var pixelPosition = e.Projection.WorldToLocalPlatform(entity.Position);

            Image image;

            if (entity.Type == MonsterType.Monster1)
                image = SkyDemonGraphicResources.Monster1;
            else if (entity.Type == MonsterType.Monster2)
                image = SkyDemonGraphicResources.Monster2;
            else if (entity.Type == MonsterType.Monster3)
                image = SkyDemonGraphicResources.Monster3;
            else
                return;

            if (image == null)
                return;

            // Images under 3 mm or over 40 mm on screen are not drawn.
            if (renderingSize > ScaledRendering.MM(40) || renderingSize < ScaledRendering.MM(3))
                return;

            var opacity = 255;

            // Between 30 mm and 40 mm the image fades out linearly: at 35 mm progress is 0.5,
            // giving opacity 128 after rounding.
            if (renderingSize > ScaledRendering.MM(30))
            {
                var progress = (renderingSize - ScaledRendering.MM(30)) / ScaledRendering.MM(10);
                progress = 1 - progress;
                opacity = (int)Math.Round(progress * 255);
            }

            // Height keeps the image's aspect ratio, and the rectangle is centred on the entity's
            // position.
            var renderHeight = renderingSize * ((float)image.Height / (float)image.Width);
            var regionToRenderOn = new RectangleF(pixelPosition.X - renderingSize / 2, pixelPosition.Y - renderHeight / 2, renderingSize, renderHeight);
            // The interpolation mode is set for smooth scaling and restored afterwards so later
            // drawing on the same Graphics is not affected.
            var originalMode = e.Context.Graphics.InterpolationMode;
            e.Context.Graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            e.Context.DrawImage(image, regionToRenderOn, opacity);
            e.Context.Graphics.InterpolationMode = originalMode;

            var hitTest = EntityRenderResult.CreateHitTestRectangle(entity, regionToRenderOn);
            e.AddResult(hitTest);
        }
    }

    /// <summary>
    /// Lets rendering skip drawing at positions covered by an overlaid aerodrome document.
    /// </summary>
    internal class OverlayRenderSession
    {
        public AirfieldDocumentType OverlaidDocumentType;
        public MultiplePointsGeometry OverlaidDocumentGeometry;

        /// <summary>
        /// True only when an overlay geometry is set and its clipping region contains the position.
        /// </summary>
        public bool ShouldSuppressDrawingAtPosition(EarthPosition position)
        {
            if (OverlaidDocumentGeometry != null)
            {
                return OverlaidDocumentGeometry.ClippingRegion.Contains(position);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Per-render state shared by all entity calls of one render job through e.State.
    /// </summary>
    internal class SkyDemonRenderSession
    {
        public MappingOptions MappingOptions;
        public NotamMappingOptions NotamMappingOptions;
        public List<AirspaceAggregation> AirspaceBlocks;
        public List<LinearSegment> SkipAirwaySectionParts;
        public ChartRenderer ChartRenderer;
        public ChartFeatures ChartFeatures;
        public EntityLabellingOptions EntityLabellingOptions;

        /// <summary>
        /// Starts true and is cleared whenever a terrain draw reports anything other than
        /// ValidAndComplete.
        /// </summary>
        public bool FullAndCompleteTerrain = true;

        /// <summary>
        /// Set after the first spot elevation draws them all, so each render draws them once.
        /// </summary>
        public bool SpotElevationsDone;

        public bool AirfieldBackgroundsDone;
        public AirfieldDetailRenderingOptions AirfieldDetailRenderingOptions;

        public UniqueEdgeRenderer FirRenderState;
        public UniqueEdgeRenderer FisRenderState;

        /// <summary>
        /// World terrain cells drawn this render, returned as the job's result state by
        /// OnAfterRender.
        /// </summary>
        public List<TerrainGeography> RenderedWorldTerrains;

        public List<AirspaceEntity> OnscreenFirs;

        private ClipperLib.Clipper clipper;

        public SkyDemonRenderSession(MappingOptions mappingOptions, NotamMappingOptions notamMappingOptions, ChartRenderer chartRenderer)
        {
            this.MappingOptions = mappingOptions;
            this.NotamMappingOptions = notamMappingOptions;
            this.AirspaceBlocks = new List<AirspaceAggregation>();
            this.SkipAirwaySectionParts = new List<LinearSegment>();
            this.ChartRenderer = chartRenderer;
            this.ChartFeatures = mappingOptions.Features;
            this.EntityLabellingOptions = mappingOptions.CurrentMappingOptions.EntityLabelling;
            this.FirRenderState = new UniqueEdgeRenderer();
            this.FisRenderState = new UniqueEdgeRenderer();
            this.RenderedWorldTerrains = new List<TerrainGeography>();
            this.OnscreenFirs = new List<AirspaceEntity>();
        }

        /// <summary>
        /// The clipper is created on first access and reused for the rest of the session.
        /// </summary>
        public ClipperLib.Clipper Clipper
        {
            get
            {
                if (clipper == null)
                {
                    clipper = new ClipperLib.Clipper(0);
                }

                return clipper;
            }
        }
        public AviationMapFlags Flags { get; set; }
    }
}
