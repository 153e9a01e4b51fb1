using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The aerial photography screen: the chart drawn in its aerial style over satellite imagery,
	/// with airfields, reporting points and airspace on top, user waypoints that can be created,
	/// moved, edited and deleted, and a ruler. When opened in step with the main map, the main map
	/// is moved to the area last shown here when the screen closes.
	/// </summary>
	internal class AirfieldExplorer : DisplayViewGroup
	{
		ApplicationEnvironment environment;
		SphereRegion initialClippingRegion;
		MapView syncMapView;
		UserWaypointFile defaultFolder;
		AviationMapRenderer renderer;
		EarthClippingManager clippingManager;
		ChartRenderer aerialChartRenderer;
		UserWaypoint editingUserWaypoint;

		public AirfieldExplorer(ApplicationEnvironment environment, SphereRegion initialClippingRegion, MapView syncMapView, UserWaypointFile defaultFolder)
		{
			this.environment = environment;
			this.initialClippingRegion = initialClippingRegion;
			this.syncMapView = syncMapView;
			this.defaultFolder = defaultFolder;
			this.aerialChartRenderer = new PelroZoAerialPhotographyChartRenderer();

			Title = LanguageStrings.ButtonAerialPhotography;

			MapView = new NativeMapView(environment.DataManager.MapData, null);
			MapView.Renderer.ShouldCullEntity += OnShouldCullEntity;
			renderer = new AviationMapRenderer(MapView.Renderer, environment.DataManager, environment, environment.Options.MappingOptions, environment.Options.NotamMappingOptions, environment.TerrainTileDiskCache, false);
			renderer.Configure += OnConfigureRenderer;

			clippingManager = new EarthClippingManager(environment.DataManager.MapData);
			MapView.AddOverlay(new AirspaceAerialOverlay(environment.DataManager, clippingManager, environment.Options.MappingOptions));
			MapView.AddOverlay(new AirfieldAerialOverlay(environment.DataManager, clippingManager, environment.Options.MappingOptions));
			MapView.AddOverlay(new WaypointAerialOverlay(environment.DataManager, clippingManager, environment.Options.MappingOptions));
			MapView.AddOverlay(new UserWaypointAerialOverlay(this, environment.DataManager));
			RulerOverlay = new MapRulerOverlay(new PointToPointInspector(), environment.Trip, environment.DataManager, environment.InFlightServices.NavigationData, environment.AtmosphericModelManager);
			MapView.AddOverlay(RulerOverlay);
			MapView.AddOverlay(new DisclaimerAerialOverlay(LanguageStrings.NoticeDisclaimer));

			MapView.Ready += OnMapReady;
			Content = MapView;
		}

		public DataManager DataManager
		{
			get { return environment.DataManager; }
		}

		public NativeMapView MapView { get; private set; }

		public MapRulerOverlay RulerOverlay { get; private set; }

		/// <summary>
		/// A waypoint to show instead of the initial region once the map is ready.
		/// </summary>
		public Waypoint InitialWaypoint { get; set; }

		/// <summary>
		/// The user waypoint being moved, shown in the title while it is.
		/// </summary>
		public UserWaypoint EditingUserWaypoint
		{
			get { return editingUserWaypoint; }
			set
			{
				editingUserWaypoint = value;
				Title = value != null ? value.Name : LanguageStrings.ButtonAerialPhotography;
			}
		}

		void OnMapReady(object sender, EventArgs e)
		{
			if (InitialWaypoint != null)
				MapView.ZoomToEntity(InitialWaypoint, false);
			else
				MapView.ZoomToRegion(initialClippingRegion, false);
		}

		/// <summary>
		/// The chart is drawn in its aerial style, without terrain, over the native map.
		/// </summary>
		void OnConfigureRenderer(object sender, AviationMapRendererConfigureEventArgs e)
		{
			e.ChartRenderer = aerialChartRenderer;
			e.TerrainRenderingEnabled = false;
			e.Flags = AviationMapFlags.NativeMap;
		}

		/// <summary>
		/// Airspace, airfields and reporting points are drawn by the aerial overlays, not by the
		/// chart.
		/// </summary>
		void OnShouldCullEntity(object sender, EntityCullEventArgs e)
		{
			if (e.Entity is AirspaceEntity || e.Entity is Aerodrome || e.Entity is VisualReportingPoint)
				e.ShouldCull = true;
		}

		/// <summary>
		/// Shows the threshold of a runway end with the first stretch of the runway.
		/// </summary>
		public void ZoomToRunwayThreshold(RunwayEnd runwayEnd, bool animated)
		{
			MapView.ZoomToRegion(new SphereRegion(new[] { runwayEnd.ThresholdPosition, GreatCircle.CalculatePosition(runwayEnd.ThresholdPosition, runwayEnd.TrueBearing, 0.25) }), animated);
		}

		/// <summary>
		/// Shows the airfield with its circuits, approach guidance and noise-sensitive areas.
		/// </summary>
		public void ZoomToCircuitsAndApproach(Aerodrome airfield, bool animated)
		{
			ZoomToMappedEntities(airfield, entity => entity is AirfieldTrafficGuidance || entity is AirfieldNoiseSensitiveArea, animated);
		}

		/// <summary>
		/// Shows the airfield's ground features: taxiways, holds, buildings, parking and the like.
		/// </summary>
		public void ZoomToGroundFeatures(Aerodrome airfield, bool animated)
		{
			ZoomToMappedEntities(airfield, entity => !(entity is AirfieldTrafficGuidance) && !(entity is AirfieldNoiseSensitiveArea) && Briefing.AirfieldExplorerZoomToScreen.ShouldDrawMappedEntityOnNativeMap(entity), animated);
		}

		void ZoomToMappedEntities(Aerodrome airfield, Func<Entity, bool> include, bool animated)
		{
			SphereRegion region = new SphereRegion(airfield.Position);
			foreach (Entity entity in airfield.MappedEntities)
			{
				if (!include(entity))
					continue;
				GeometryEntity geometryEntity = entity as GeometryEntity;
				SpotEntity spotEntity = entity as SpotEntity;
				if (geometryEntity != null)
					region = SphereRegion.Union(region, geometryEntity.Geometry.ClippingRegion);
				else if (spotEntity != null)
					region.AddRangePoint(spotEntity.Position);
			}
			MapView.ZoomToRegion(region, animated);
		}

		public void CreateUserWaypoint(EarthPosition position)
		{
			WaypointEditor editor = new WaypointEditor(DataManager.WaypointManager.UserWaypointManager, defaultFolder, string.Empty, position, null);
			UserInterfaceHelpers.LaunchModally(editor, this, true);
		}

		public void EditUserWaypoint(UserWaypoint userWaypoint)
		{
			UserWaypointManager manager = DataManager.WaypointManager.UserWaypointManager;
			WaypointEditor editor = new WaypointEditor(manager, manager.FindFolder(userWaypoint), userWaypoint, null);
			UserInterfaceHelpers.LaunchModally(editor, this, true);
		}

		public void DeleteUserWaypoint(UserWaypoint userWaypoint)
		{
			UserWaypointManager manager = DataManager.WaypointManager.UserWaypointManager;
			UserWaypointFile file = manager.FindFolder(userWaypoint);
			List<UserWaypoint> waypoints = new List<UserWaypoint>(file.Waypoints.Entities);
			waypoints.Remove(userWaypoint);
			try
			{
				manager.SaveChanges(StorageServices.Instance.WaypointsPath, file, waypoints);
			}
			catch (Exception e)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(e.Message);
			}
		}

		public override void OnDisappearing()
		{
			base.OnDisappearing();

			PortableProjection projection = MapView.CreateProjection();
			if (syncMapView != null && projection != null)
				syncMapView.ZoomTo(projection.ClippingRegion, 0);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				renderer.Dispose();
				clippingManager.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
