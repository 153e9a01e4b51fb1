/*
 * Adapts a general map renderer to aviation charts by hooking its render lifecycle events in the
 * constructor and unhooking them in Dispose. Before each render it fixes entity scales and font
 * size, raises Configure so subscribers can choose the chart renderer, terrain and flags, then
 * stores a new PelroZoRenderSession in the event state. The later render, cull and after-render
 * handlers read that session back from the state. Culling is decided by the mapping options,
 * drawing is passed to the owned CommonRenderer, and IFR options are told which aerodromes lie at
 * the route's ends.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using System.Drawing.Imaging;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Copied by reference into each render session in OnBeforeRender. Default is one shared static
	/// instance, so any change to its fields is seen by every holder of it.
	/// </summary>
	class AirfieldDetailRenderingOptions
	{
		public Boolean AerialPhotography;
		public RunwayApproach SelectedApproach;
		public Boolean ShowTrafficGuidance = true;
		public static AirfieldDetailRenderingOptions Default = new AirfieldDetailRenderingOptions();
	}

    /// <summary>
    /// Holds the screen geometry for one runway, with its polygon, threshold and end points in
    /// pixels, and the earth positions of both ends.
    /// </summary>
    class RunwayDrawingInformation
    {
        private bool mappedPrecisely;

        private RunwayDrawingInformation() { }
        public RunwayDrawingInformation(bool mappedPrecisely)
        {
            this.mappedPrecisely = mappedPrecisely;
        }
        /// <summary>
        /// Built through the private constructor, so MappedPrecisely is false and runway stays
        /// null. Callers can test for it by reference.
        /// </summary>
        public readonly static RunwayDrawingInformation Invalid = new RunwayDrawingInformation();

        public Runway runway;
        public float angle;
        public Color fillColor, borderColor, textColor;
        public PointF[] polygon;
        public PointF baseThresholdPoint, farThresholdPoint, baseEndPoint, farEndPoint;
        public EarthPosition basePosition, farPosition;
        public float runwayWidthInPixels;

        /// <summary>
        /// The runway's two ends, whose labels are drawn at the threshold points.
        /// </summary>
        public RunwayEnd baseEnd { get { return runway.BaseEnd; } }
        /// <summary>
        /// Both end accessors read through runway, so they throw NullReferenceException while
        /// runway is unset, as it is on Invalid.
        /// </summary>
        public RunwayEnd farEnd { get { return runway.FarEnd; } }

        public bool MappedPrecisely {
            get {
                return mappedPrecisely;
            }
        }
    }

    class AviationMapRenderer : IDisposable
    {
        MapRenderer renderer;
        DataManager dataManager;
		MappingOptions mappingOptions;
        NotamMappingOptions notamMappingOptions;
        public AirfieldDetailRenderingOptions AirfieldDetailRenderingOptions;
        CommonRenderer commonRenderer;

        /// <summary>
        /// Raised once per render from OnBeforeRender. Handlers may change ChartRenderer,
        /// TerrainRenderingEnabled and Flags before the session is built from them.
        /// </summary>
        public event EventHandler<AviationMapRendererConfigureEventArgs> Configure;

        public AviationMapRenderer(MapRenderer renderer, DataManager dataManager, IDataManagerHost dataManagerHost, MappingOptions mappingOptions, NotamMappingOptions notamMappingOptions, TerrainTileDiskCache terrainTileDiskCache, bool supportsTerrainRendering)
        {
            this.renderer = renderer;
            this.dataManager = dataManager;
            this.mappingOptions = mappingOptions;
            this.notamMappingOptions = notamMappingOptions;
            // Each subscription here is undone in Dispose. Without that, the renderer and options
            // would keep this object reachable and keep calling it.
            renderer.BeforeRender += OnBeforeRender;
            renderer.RenderEntity += OnRenderEntity;
            renderer.AfterRender += OnAfterRender;
            renderer.ShouldCullEntity += OnShouldCullEntity;
            renderer.RenderCompleted += OnRenderCompleted;
            mappingOptions.OptionsChanged += OnMappingOptionsChanged;
            dataManager.ChartsChanged += OnChartsChanged;

            // This renderer creates the CommonRenderer and disposes it in Dispose.
            commonRenderer = new CommonRenderer(dataManager, dataManagerHost, supportsTerrainRendering, terrainTileDiskCache);
        }
        
        protected virtual void OnConfigure(AviationMapRendererConfigureEventArgs e)
        {
            if (Configure != null) {
                Configure(this, e);
            }
        }

        /// <summary>
        /// NaN means no override. When set, this value replaces the base font size outright instead
        /// of scaling it.
        /// </summary>
        public float explicitFontSize = float.NaN;

        public void Dispose()
        {
            renderer.BeforeRender -= OnBeforeRender;
            renderer.RenderEntity -= OnRenderEntity;
            renderer.AfterRender -= OnAfterRender;
            renderer.ShouldCullEntity -= OnShouldCullEntity;
            renderer.RenderCompleted -= OnRenderCompleted;
            mappingOptions.OptionsChanged -= OnMappingOptionsChanged;
            dataManager.ChartsChanged -= OnChartsChanged;
            commonRenderer.Dispose();
        }

        public CommonRenderer CommonRenderer
        {
            get { return commonRenderer; }
        }

        void OnChartsChanged(object sender, EventArgs e)
        {
            RouteRendering.NotifyChartsChanged();
        }

        void OnMappingOptionsChanged(object sender, EventArgs e)
        {
            // this is probably a decent indicator the user has switched between styles, so we'll free
            // the terrain cache and start again if we re-enable it later.
            if (!mappingOptions.CurrentMappingOptions.ShowTerrain && commonRenderer.TerrainTileEngine != null) {
                commonRenderer.TerrainTileEngine.ClearCache();
            }
        }

        void OnRenderCompleted(object sender, EventArgs e)
        {
        }

        void OnShouldCullEntity(object sender, EntityCullEventArgs e)
        {
            // An earlier cull decision is kept. Otherwise an entity that matches several types
            // ends with the answer of the last matching check, except an airway section, which can
            // only turn culling on and then returns.
            if (e.ShouldCull) return;

			if (e.Entity is AirspaceEntity) {
				e.ShouldCull = mappingOptions.ShouldCullAirspace((AirspaceEntity) e.Entity);
			}

            if (e.Entity is GeographyEntity) {
                e.ShouldCull = mappingOptions.ShouldCullGeography((GeographyEntity)e.Entity);
            }

            if (e.Entity is AirwaySection && mappingOptions.ShouldCullAirwaySection((AirwaySection) e.Entity)) {
                e.ShouldCull = true;
                return;
            }
			if (e.Entity is SpotEntity) {
				e.ShouldCull = mappingOptions.ShouldCullPositionedEntity(e.Entity);
			}
        }

        void OnAfterRender(object sender, AfterRenderEventArgs e)
        {
            // e.State holds the session set in OnBeforeRender. The cast throws
            // InvalidCastException if something else was stored there.
            PelroZoRenderSession svrs = (PelroZoRenderSession) e.State;
            // The render counts as complete only when the session reports that terrain was drawn
            // in full.
            e.IsComplete = svrs.FullAndCompleteTerrain;
            commonRenderer.OnAfterRender(e);
        }

        void OnRenderEntity(object sender, RenderEntityEventArgs e)
        {
            PelroZoRenderSession svrs = (PelroZoRenderSession) e.State;
			// Geometry entities are tested before spot entities. An entity of neither type draws
			// nothing here.
			if (e.Entity is GeometryEntity) {
				commonRenderer.DrawTwoDimensionalEntity(e, svrs);
				return;
			}
			if (e.Entity is SpotEntity) {
				commonRenderer.DrawPositionedEntity(e, svrs, mappingOptions);
				return;
			}
        }
        
        void OnBeforeRender(object sender, BeforeRenderEventArgs e)
        {
            if (commonRenderer == null) {
                throw new ArgumentNullException("commonRenderer");
            }
            // Scales must be computed first because TextScale is read just below.
            commonRenderer.EnsureEntityScales(e.Projection, mappingOptions.TextSizeMultiplier, mappingOptions.WaypointSizeMultiplier);
            
            if (!Single.IsNaN(explicitFontSize)) {
                e.BaseFontSize = explicitFontSize;
            } else {
                // For example, a base size of 10 with a TextScale of 1.5 gives 15.
                e.BaseFontSize *= commonRenderer.TextScale;
            }

            AviationMapRendererConfigureEventArgs ae = new AviationMapRendererConfigureEventArgs();
            ae.ChartRenderer = ChartRenderer.Current;
            // Terrain is enabled only for scales from 25000 to 10000000 inclusive. For example, a
            // scale of 500000 qualifies, but 20000 does not.
            ae.TerrainRenderingEnabled = mappingOptions.CurrentMappingOptions.ShowTerrain && e.Projection.Scale <= 10000000 && e.Projection.Scale >= 25000;
            OnConfigure(ae);
            // The session is built after OnConfigure so that the handlers' choices of chart
            // renderer and flags are used.
            PelroZoRenderSession session = new PelroZoRenderSession(mappingOptions, notamMappingOptions, ae.ChartRenderer);
            e.State = session;
            session.AirfieldDetailRenderingOptions = this.AirfieldDetailRenderingOptions;
            session.Flags = ae.Flags;
            
            // Receives the terrain decision, which Configure handlers may have changed.
            commonRenderer.OnBeforeRender(e, ae.TerrainRenderingEnabled, notamMappingOptions, mappingOptions.CurrentMappingOptions);

            BeforeRenderDoIfrStuff();
        }

        /// <summary>
        /// Sends the IFR options the route's aerodromes. With IFR features and a journey that has
        /// legs, it sends the start and finish aerodromes. With IFR and a known local flight
        /// centre, it sends that one aerodrome as both ends. Otherwise it sends two nulls. The host
        /// must be an ApplicationEnvironment, or the cast throws.
        /// </summary>
        void BeforeRenderDoIfrStuff() 
        {
            if (mappingOptions == null) {
                throw new ArgumentNullException("mappingOptions");
            }
            var env = (ApplicationEnvironment) dataManager.Host;
            if (mappingOptions.Features == ChartFeatures.Ifr && env.Trip.SelectedJourney.Legs.Count > 0) {
                // The as-cast gives null when the nearest waypoint is not an aerodrome, and that
                // null is passed on in place of its IcaoEntity.
                Aerodrome startWp = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(env.Trip.SelectedJourney.Start.Position) as Aerodrome;
                Aerodrome endWp = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(env.Trip.SelectedJourney.FinishPosition) as Aerodrome;
                mappingOptions.Ifr.NotifyRouteAirfields(startWp != null ? startWp.IcaoEntity : null, endWp != null ? endWp.IcaoEntity : null);
            } else if (mappingOptions.Features == ChartFeatures.Ifr && env.PlanningServices.LocalFlightCentre != EarthPosition.Unknown) {
                Aerodrome wp = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(env.PlanningServices.LocalFlightCentre) as Aerodrome;
                mappingOptions.Ifr.NotifyRouteAirfields(wp != null ? wp.IcaoEntity : null, wp != null ? wp.IcaoEntity : null);
            } else {
                mappingOptions.Ifr.NotifyRouteAirfields(null, null);
            }
        }
        
        /// <summary>
        /// Stops any terrain operation in progress, and cancels the current render only when the
        /// renderer is asynchronous. A synchronous renderer is left alone.
        /// </summary>
        public void OnUserStartedTouching()
        {
            if (commonRenderer.TerrainTileEngine != null) {
                commonRenderer.TerrainTileEngine.CancelTerrainOperation();
            }
            MapRendererAsynchronous asyncRend = renderer as MapRendererAsynchronous;
            if (asyncRend != null) {
                asyncRend.CancelCurrentRender();
            }
        }
    }

    /// <summary>
    /// ChartRenderer and TerrainRenderingEnabled are set by OnBeforeRender before the event is
    /// raised. Flags stays at its default value unless a handler sets it.
    /// </summary>
    class AviationMapRendererConfigureEventArgs : EventArgs
    {
        public AviationMapRendererConfigureEventArgs() { }

        public ChartRenderer ChartRenderer { get; set; }
        public bool TerrainRenderingEnabled { get; set; }
        public AviationMapFlags Flags { get; set; }
    }
}
