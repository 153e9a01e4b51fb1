using System;
using System.Collections.Concurrent;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	///  Encapsulates the mapping options contained by the base title layer
	/// </summary>
	/// <remarks>
	/// These options are not included in the track since they are determined by the relevance of the various
	/// map objects to either VFR or IFR operations. At present no persistence of options is provided for either.
	/// This options object inherits most of its operation from <see cref="Garvelix.Aviation.Managers.BufferedOptions"/>,
	/// so must be disposed of appropriately to prevent memory leakage.
	/// </remarks>
	public class MappingOptionsBase : Aviation.Managers.BufferedOptions
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="MappingOptionsBase"/> class
		/// </summary>
		protected MappingOptionsBase()
		{
			entityLabelling = new EntityLabellingOptions();
			entityLabelling.OptionsChanged += OnDependentItemChanged;

			// The default planning ceiling depends on the likely country, with higher values for
			// some country codes. Other codes fall back to 4000 ft.
			switch (Options.GetLikelyCountryCode())
			{
				case "CH":
				case "AT":
				case "DE":
					hidePlanningFeaturesAbove = 6000;
					break;
				case "IT":
					hidePlanningFeaturesAbove = 5000;
					break;
				default:
					hidePlanningFeaturesAbove = 4000;
					break;
			}
		}

		/// <summary>
		///  Handle any change coming up from any of the child items 
		/// </summary>
		///
		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			// Changes to the labelling options are raised as a change of these options, so
			// listeners only have to subscribe here.
			NotifyPropertyChanged();
		}

		/// <summary>
		/// Returns true to hide the airspace. Its type is checked first, then its altitude band,
		/// then night and glider applicability. While hideFeaturesAbove and hideFeaturesBelow are
		/// still NaN, every comparison against them is false, so no altitude hide takes place.
		/// </summary>
		internal virtual bool ShouldCullAirspace(Aviation.AirspaceEntity airspace, AirspaceTerrainElevationCache atec)
		{
			// Top-level airspace hides
			if (airspace.Type == Aviation.AirspaceType.NotifiedAirspace && !ShowNotam)
			{
				return true;
			}
			if (airspace.Type == Aviation.AirspaceType.DeclaredAirspace && !ShowOther)
			{
				return true;
			}

			// Altitude hides
			if (airspace.VerticalGeometry.Bottom.GetAltitude(0) > hideFeaturesAbove)
			{
				return true;
			}
			// A lower bound of zero turns off the lower check altogether.
			if (hideFeaturesBelow != 0)
			{
				// For tops that are mixed MSL and flight level, or that have a maximum, the top
				// depends on the terrain under the airspace. Without a cache the top cannot be
				// worked out, so the airspace is not hidden on altitude.
				if (airspace.VerticalGeometry.Top.Type == Garvelix.Mapping.VerticalPositionType.MixedMslFeetAndFlightLevel ||
					airspace.VerticalGeometry.TopMax != Garvelix.Mapping.VerticalPosition.Invalid)
				{
					if (atec != null)
					{
						int highestUnderAirspace = atec.GetMaximumTerrainElevationUnderAirspace(airspace);
						if (airspace.VerticalGeometry.GetTopAltitude(highestUnderAirspace) < hideFeaturesBelow)
						{
							return true;
						}
					}
				}
				else
				{
					if (airspace.VerticalGeometry.Top.GetAltitude(0) < hideFeaturesBelow)
					{
						return true;
					}
				}
			}

			// Applicability hides
			if (!AirspacePassesApplicabilityControls(airspace)) {
				return true;
			}

			return false;
		}


		/// <summary>
		/// Determines whether the specified airspace passes the applicabiltiy controls
		/// </summary>
		/// <param name="airspace"></param>
		/// <returns>true if the airspace should be drawn, false if the user has asked for it to be suppressed</returns>
		public bool AirspacePassesApplicabilityControls(Aviation.AirspaceEntity airspace)
		{
			// Night airspace stays visible if either the user switch or the automatic switch is
			// on.
			if (airspace.Applicability != Aviation.AirspaceApplicability.Unspecified)
			{
				if ((airspace.Applicability & Aviation.AirspaceApplicability.NightFlying) == Aviation.AirspaceApplicability.NightFlying &&
					!ShowNightAirspace && !ShowNightAirspaceAutomatic)
				{
					return false;
				}
				if ((airspace.Applicability & Aviation.AirspaceApplicability.Gliders) == Aviation.AirspaceApplicability.Gliders &&
					!ShowGliderLayers)
				{
					return false;
				}
			}

			return true;

		}

		/// <summary>
		/// Returns true to hide the entity. The checks are independent, so the first match decides
		/// the result.
		/// </summary>
		internal virtual bool ShouldCullPositionedEntity(Garvelix.Mapping.Entity entity)
		{
			// Place whole entity Types hides
			if (entity is Aviation.Town && !showTownWaypoints)
			{
				return true;
			}

			// Will act on airfields
			if (entity is Aviation.Aerodrome airfield)
			{
				if (!AerodromePassesMappingFilter(airfield))
				{
					return true;
				}
			}

			if (entity is Aviation.RadioAid && !showRadioAids)
			{
				return true;
			}

			if (entity is Aviation.InstrumentReportingPoint && !showInstrumentReportingPoints)
			{
				return true;
			}

			if (entity is Aviation.VisualReportingPoint vrp)
			{
				switch (vrp.Type)
				{
					case Aviation.ReportingPointType.Decoy:
					case Aviation.ReportingPointType.VisualReportingPoint: // visual reporting point
						if (!showVisualReportingPoints)
						{
							return true;
						}
						break;
					case Aviation.ReportingPointType.Instrument: // instrument reporting point
						if (!showInstrumentReportingPoints)
						{
							return true;
						}
						break;
					case Aviation.ReportingPointType.AerodromeDesignatedPoint: // aerodrome designated point
						// Designated points are decided entirely by the override. The base class
						// always hides them.
						return ShouldCullAerodromeDesignatedPoint(vrp);
					case Aviation.ReportingPointType.HelicopterReportingPoint: // helicopter reporting 
						if (!ShowHelicopterRoutes)
						{
							return true;
						}
						break;
					case Aviation.ReportingPointType.GliderTurningPoint:
						if (!ShowGliderLayers)
						{
							return true;
						}
						break;
					// Reporting point types not listed here are always hidden.
					default:
						return true;
				}
			}

			if (entity is Aviation.Obstruction obstruction && obstruction.AltitudeFeet < hideFeaturesBelow)
			{
				return true;
			}

			// Road tunnel entrances follow the road selection, while rail tunnel entrances follow
			// the railway switch further down.
			if (entity is Aviation.TunnelEntrance && RoadSelection == RoadSelection.None &&
				((Aviation.TunnelEntrance)entity).Type == Aviation.TunnelEntranceType.Road)
			{
				return true;
			}

			if (entity is Aviation.RoadLabel roadLabel)
			{
				if (!showRoadNames || RoadSelection == RoadSelection.None)
				{
					return true;
				}
				if (RoadSelection == RoadSelection.MajorOnly && roadLabel.Type != Aviation.RoadType.Motorway && roadLabel.Type != Aviation.RoadType.Trunk)
				{
					return true;
				}
			}

			if (entity is Aviation.TunnelEntrance && !showRailways && ((Aviation.TunnelEntrance)entity).Type == Aviation.TunnelEntranceType.Railway)
			{
				return true;
			}

			if (entity is Aviation.NamePoint && !showGeographicalNames)
			{
				return true;
			}

			if (entity is Aviation.MountainPass && !showTerrain)
			{
				return true;
			}

			if (entity is Aviation.PointOfInterest && !showPoi)
			{
				return true;
			}

			if (entity is Aviation.Managers.MaximumElevationFigureEntity && !showMef)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns true to hide a geography entity. Both the GroundCover subtypes and the dedicated
		/// entity classes are checked for urban areas and trees.
		/// </summary>
		internal virtual bool ShouldCullGeography(Aviation.GeographyEntity entity)
		{
			// Deal with roads
			if (entity is Aviation.Road road)
			{
				if (RoadSelection == RoadSelection.None)
				{
					return true;
				}
				if (RoadSelection == RoadSelection.MajorOnly && road.Type != Aviation.RoadType.Motorway && road.Type != Aviation.RoadType.Trunk)
				{
					return true;
				}
			}

			// Built up areas
			var groundCover = entity as Aviation.GroundCover;
			if (entity is Aviation.Railway && !showRailways)
			{
				return true;
			}
			if (!showUrbanAreas)
			{
				if (entity is Aviation.BuiltUpGeography || 
					entity is Aviation.GroundCover gc && gc.Type == Aviation.GroundCoverType.Urban)
				{
					return true;
				}
			}
			if (!showUrbanAreas && groundCover != null)
			{
				switch (groundCover.Type)
				{
					case Aviation.GroundCoverType.Urban:
					case Aviation.GroundCoverType.UrbanArea:
					case Aviation.GroundCoverType.UrbanAreaWalled:
						return true;
				}
			}
			if (!showTrees && entity is Aviation.TreesGeography)
			{
				return true;
			}
			if (!showTrees && groundCover != null)
			{
				switch (groundCover.Type)
				{
					case Aviation.GroundCoverType.Trees:
					case Aviation.GroundCoverType.TreeRows:
					case Aviation.GroundCoverType.WoodlandOpen:
					case Aviation.GroundCoverType.Orchard:
					case Aviation.GroundCoverType.Scrub:
						return true;
				}
			}
			if (entity is Aviation.NameLine && !showGeographicalNames)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// An airfield counts as significant if any runway has a length of at least 200. An empty
		/// runway list gives false.
		/// </summary>
		private static bool HasSignificantRunways(Aviation.Aerodrome airfield)
		{
			if (airfield.Runways.Length == 0)
			{
				return false;
			}
			foreach (var r in airfield.Runways)
			{
				if (r.Length >= 200)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Heliport filters only apply to helicopter-primary sites without a significant runway. A
		/// site with at least one runway of 200 or more is always kept here.
		/// </summary>
		internal virtual bool AerodromePassesMappingFilter(Aviation.Aerodrome airfield)
		{
			// Heliports
			if (airfield.TrafficType == Aviation.AirfieldPrimaryTrafficType.Heliport
					&& !HasSignificantRunways(airfield))
			{
				if (airfield.FacilityType == Aviation.AirfieldFacilityType.PrivateHeliport && !ShowPrivateHeliports)
				{
					return false;
				}
				if (airfield.FacilityType == Aviation.AirfieldFacilityType.Hospital && !ShowHospitalHeliports)
				{
					return false;
				}
				if (airfield.FacilityType == Aviation.AirfieldFacilityType.MilitaryHeliport && !ShowMilitaryHeliports)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// MATZ crossing and flight-level sections skip the altitude and route checks in this
		/// class. The IFR override hides them before this point is reached.
		/// </summary>
		internal virtual bool ShouldCullAirwaySection(Aviation.AirwaySection section)
		{
			// Always show MATZ crossings (nominal feet + FL360)
			if (section.Type == Aviation.AirwayType.MatzCrossing || 
				section.Type == Aviation.AirwayType.FlightLevel)
			{
				return false;
			}

			// Altitude hides
			if (section.MinimumLevel.GetAltitude(0) > HideFeaturesAbove)
			{
				return true;
			}
			if (section.MaximumLevel.GetAltitude(0) < HideFeaturesBelow)
			{
				return true;
			}

			// Airway route hides
			if (section.Type == Aviation.AirwayType.HeliRoute && !ShowHelicopterRoutes)
			{
				return true;
			}

			return false;
		}

		internal virtual bool ShouldCullAerodromeDesignatedPoint(Aviation.VisualReportingPoint vrp)
		{
			return true;
		}

		/// <summary>
		/// Gets the maximum altitude, in feet
		/// </summary>
		/// <remarks>
		/// In essence, everything (airspace, roads, obstructions, etc) above this altitude
		/// is culled from the map
		/// </remarks>
		public float HideFeaturesAbove { get { return hideFeaturesAbove; } }

		/// <summary>
		/// Gets the minimum altitude, in feet
		/// </summary>
		public float HideFeaturesBelow { get { return hideFeaturesBelow; } }

		/// <summary>
		/// Sets this option to an explicit altitude range (primarily used for testing, some internal things)
		/// </summary>
		public void SetExplicitVerticalClipping(float hideFeaturesBelow, float hideFeaturesAbove)
		{
			this.hideFeaturesBelow = hideFeaturesBelow;
			this.hideFeaturesAbove = hideFeaturesAbove;
		}

		/// <summary>
		/// Sets this option (in a somewhat convoluted manner) to the specified altitude
		/// </summary>
		public void SetVerticalClippingForPlanning(int maximumPlannedAltitude)
		{
			// Recording the altitude and switching to planning mode lets the planning setters
			// recompute it later.
			this.maximumPlannedAltitude = maximumPlannedAltitude;
			flying = false;

			// Airspace always rises to the next 500' from target alt + 1000' (approx. a manageble amount over estimate)
			float above = Math.Max((int)Math.Round(((Math.Ceiling(maximumPlannedAltitude / 500d) * 500d) + 1000d)),  HidePlanningFeaturesAbove);
			float below = HidePlanningFeaturesBelow;

			// A notification is only raised when the band actually changes.
			if (above != hideFeaturesAbove || below != hideFeaturesBelow)
			{
				hideFeaturesAbove = above;
				hideFeaturesBelow = below;
				base.NotifyPropertyChanged(); // Because the property setter does not call through
			}
		}

		/// <summary>
		/// Sets this option (in a somewhat convoluted manner) to the specified altitude
		/// </summary>
		public void SetVerticalClippingForNavigation(float navigationAltitude)
		{
			this.navigationAltitude = navigationAltitude;
			flying = true;
			
			// A NaN altitude records navigation mode but leaves the current band unchanged.
			if (!float.IsNaN(navigationAltitude))
			{
				// The ceiling is the altitude rounded up to a 500 ft step plus the above-margin,
				// with a minimum of 4000. The floor is the altitude rounded down to a 500 ft step
				// minus the below-margin, with a minimum of 0. For example, 3200 with defaults
				// 1000 and 5000 gives a ceiling of 4500 and a floor of 0.
				float above = Math.Max((int)Math.Round(((Math.Ceiling(navigationAltitude / 500d) * 500d) + HideNavigationFeaturesAbove)), 4000);
				float below = Math.Max((int)Math.Round(((Math.Floor(navigationAltitude / 500d) * 500d) - HideNavigationFeaturesBelow)), 0);

				if (above != hideFeaturesAbove || below != hideFeaturesBelow)
				{
					hideFeaturesAbove = above;
					hideFeaturesBelow = below;
					base.NotifyPropertyChanged(); // Because the property setter does not call through
				}
			}
		}

		private bool flying;
		private int hidePlanningFeaturesAbove = 4000;
		private int hideNavigationFeaturesAbove = 1000;
		private int hideNavigationFeaturesBelow = 5000;
		private float navigationAltitude = float.NaN;

		/// <summary>
		/// Gets / sets the number of feet above planned maximum to hide in navigation mode
		/// </summary>
		public int HideNavigationFeaturesAbove {
			get
			{
				return hideNavigationFeaturesAbove;
			}
			set
			{
				// The value is clamped to the range 500 to 60000 ft. A change only reapplies the
				// band while in navigation mode.
				value = Math.Max(value, 500);
				value = Math.Min(value, 60000);
				if (value != hideNavigationFeaturesAbove) {
					hideNavigationFeaturesAbove = value;
					if (flying) {
						SetVerticalClippingForNavigation(navigationAltitude);
					}
				}
			}
		}

		/// <summary>
		/// Gets / sets the number of feet below planned minimum to hide in navigation mode
		/// </summary>
		public int HideNavigationFeaturesBelow
		{
			get
			{
				return hideNavigationFeaturesBelow;
			}
			set
			{
				value = Math.Max(value, 500);
				value = Math.Min(value, 60000);
				if (value != hideNavigationFeaturesBelow)
				{
					hideNavigationFeaturesBelow = value;
					if (flying) {
						SetVerticalClippingForNavigation(navigationAltitude);
					}
				}
			}
		}

		/// <summary>
		/// Gets / sets the number of feet above planned landing site above which planning features are hidden
		/// </summary>
		public int HidePlanningFeaturesAbove
		{
			get
			{
				return hidePlanningFeaturesAbove;
			}
			set
			{
				// The value is clamped to the range 500 to 60000 ft. The lower planning bound is
				// pulled down so it never exceeds the upper one.
				value = Math.Max(value, 500);
				value = Math.Min(value, 60000);
				if (value != hidePlanningFeaturesAbove) {
					hidePlanningFeaturesAbove = value;
					hidePlanningFeaturesBelow = Math.Min(hidePlanningFeaturesBelow, hidePlanningFeaturesAbove);
					if (!flying)
					{
						SetVerticalClippingForPlanning(maximumPlannedAltitude);
					}
				}
			}
		}

		/// <summary>
		/// Gets / sets the number of feet below planned landing site below which planning features are hidden
		/// </summary>
		public int HidePlanningFeaturesBelow
		{
			get
			{
				return hidePlanningFeaturesBelow;
			}
			set
			{
				// The value is clamped to the range 0 to 10000 ft. The upper planning bound is
				// pushed up so it never drops below the lower one.
				value = Math.Max(value, 0);
				value = Math.Min(value, 10000);
				if (value != hidePlanningFeaturesBelow)
				{
					hidePlanningFeaturesBelow = value;
					hidePlanningFeaturesAbove = Math.Max(hidePlanningFeaturesAbove, hidePlanningFeaturesBelow);
					if (!flying)
					{
						SetVerticalClippingForPlanning(maximumPlannedAltitude);
					}
				}
			}
		}

		/// <summary>
		/// Gets the descriptive description of the altitude settings
		/// </summary>
		public string FriendlyDeclutteringDescription
		{
			get {
				// The lower bound is only mentioned when it is positive. A NaN lower bound also
				// falls through to the above-only text.
				if (HideFeaturesBelow > 0) {
					return string.Format( Garvelix.PelroZo.Properties.LanguageStrings.NoticeAirspaceHidingAboveAndBelow,
						Aviation.FormattingOptions.Default.FormatVerticalDistance((double)HideFeaturesAbove),
						Aviation.FormattingOptions.Default.FormatVerticalDistance((double)HideFeaturesBelow));
				}
				return string.Format(Garvelix.PelroZo.Properties.LanguageStrings.NoticeAirspaceHidingAbove,
					Aviation.FormattingOptions.Default.FormatVerticalDistance((double)HideFeaturesAbove));
			}
		}

		/// <summary>
		/// Gets / sets whether NOTAMs are shown
		/// </summary>
		public bool ShowNotam
		{
			get { return showNotam; }
			set
			{
				if (value != showNotam)
				{
					showNotam = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether terrain features are shown
		/// </summary>
		public bool ShowTerrain
		{
			get { return showTerrain; }
			set
			{
				if (value != showTerrain)
				{
					showTerrain = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether roads are shown
		/// </summary>
		public RoadSelection RoadSelection
		{
			get { return showRoads; }
			set
			{
				if (value != showRoads)
				{
					showRoads = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether railways are shown
		/// </summary>
		public bool ShowRailways
		{
			get { return showRailways; }
			set
			{
				if (value != showRailways)
				{
					showRailways = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether lakes, place names, etc are shown.
		/// Affects <see cref="Garvelix.Aviation.NamePoint"/> and <see cref="Garvelix.Aviation.NameLine"/>
		/// </summary>
		public bool ShowGeographicalNames
		{
			get { return showGeographicalNames; }
			set
			{
				if (value != showGeographicalNames)
				{
					showGeographicalNames = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether road names are shown
		/// </summary>
		public bool ShowRoadNames
		{
			get { return showRoadNames; }
			set
			{
				if (value != showRoadNames)
				{
					showRoadNames = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether points of interest (web links) are shown
		/// </summary>
		public bool ShowPoi
		{
			get { return showPoi; }
			set
			{
				if (value != showPoi)
				{
					showPoi = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether maximum elevation figures (MEF) are shown
		/// </summary>
		public bool ShowMef
		{
			get { return showMef; }
			set
			{
				if (value != showMef)
				{
					showMef = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether urban areas, power stations, etc are shown
		/// </summary>
		public bool ShowUrbanAreas
		{
			get { return showUrbanAreas; }
			set
			{
				if (value != showUrbanAreas)
				{
					showUrbanAreas = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether trees are shown
		/// </summary>
		public bool ShowTrees
		{
			get { return showTrees; }
			set
			{
				if (value != showTrees)
				{
					showTrees = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Whether any of the helicopter options are enabled
		/// </summary>
		public bool HelicopterThingsEnabled
		{
			// Military heliports are not counted here.
			get { return ShowPrivateHeliports || ShowHospitalHeliports || ShowHelicopterRoutes; }
		}

		/// <summary>
		/// Gets / sets whether private heliports / airfields should be shown
		/// </summary>
		public bool ShowPrivateHeliports
		{
			get { return showPrivateHeliports; }
			set
			{
				if (value != showPrivateHeliports)
				{
					showPrivateHeliports = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether hospital heliports / airfields should be shown
		/// </summary>
		public bool ShowHospitalHeliports
		{
			get { return showHospitalHeliports; }
			set
			{
				if (value != showHospitalHeliports)
				{
					showHospitalHeliports = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether military heliports / airfields should be shown
		/// </summary>
		public bool ShowMilitaryHeliports
		{
			get { return showMilitaryHeliports; }
			set
			{
				if (value != showMilitaryHeliports)
				{
					showMilitaryHeliports = value;
					NotifyPropertyChanged();
				}
			}
		}

		internal bool ShowNightAirspaceAutomatic
		{
			get { return showNightAirspaceAutomatic; }
			set
			{
				if (value != showNightAirspaceAutomatic)
				{
					showNightAirspaceAutomatic = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether night-applicable airspace is shown
		/// </summary>
		public bool ShowNightAirspace
		{
			get { return showNightAirspace; }
			set
			{
				if (value != showNightAirspace)
				{
					showNightAirspace = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether glider layers are shown
		/// </summary>
		public bool ShowGliderLayers
		{
			get { return showGliderLayers; }
			set
			{
				if (value != showGliderLayers)
				{
					showGliderLayers = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether helicopter routes are shown
		/// </summary>
		public bool ShowHelicopterRoutes
		{
			get { return showHelicopterLayers; }
			set
			{
				if (value != showHelicopterLayers)
				{
					showHelicopterLayers = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether miscellaneous airspaces / stuff is shown
		/// </summary>
		public bool ShowOther
		{
			get { return showOther; }
			set
			{
				if (value != showOther)
				{
					showOther = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether FIS definitions are shown
		/// </summary>
		public bool ShowFis
		{
			get { return showFis; }
			set
			{
				if (value != showFis)
				{
					showFis = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether the FIR definitions are shown
		/// </summary>
		public bool ShowFir
		{
			get { return showFir; }
			set
			{
				if (value != showFir)
				{
					showFir = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether instrument reporting points are shown
		/// </summary>
		public bool ShowInstrumentReportingPoints
		{
			get { return showInstrumentReportingPoints; }
			set
			{
				if (value != showInstrumentReportingPoints)
				{
					showInstrumentReportingPoints = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether visual reporting points are shown
		/// </summary>
		public bool ShowVisualReportingPoints
		{
			get { return showVisualReportingPoints; }
			set
			{
				if (value != showVisualReportingPoints)
				{
					showVisualReportingPoints = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether radio aid symbols are shown on the map
		/// </summary>
		public bool ShowRadioAids
		{
			get { return showRadioAids; }
			set
			{
				if (value != showRadioAids)
				{
					showRadioAids = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether towns / waypoints are shown
		/// </summary>
		public bool ShowTownWaypoints
		{
			get { return showTownWaypoints; }
			set
			{
				if (value != showTownWaypoints)
				{
					showTownWaypoints = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Sets / gets the opacity of buit up areas, roads, etc
		/// </summary>
		public float SurfaceFeaturesOpacity
		{
			// The opacity is always 1, and the setter ignores the value it is given.
			get { return 1f; }
			set { /* No-op */ }
		}

		/// <summary>
		/// Gets the entity labelling flags
		/// </summary>
		public EntityLabellingOptions EntityLabelling
		{
			get
			{
				return entityLabelling;
			}
		}

		private bool showNotam = true;
		private bool showFir = true;
		private bool showFis = true;
		private bool showOther = true;
		private bool showInstrumentReportingPoints;
		private bool showTownWaypoints = true;
		private bool showRadioAids = true;
		private bool showVisualReportingPoints = true;
		private bool showTerrain = true;
		private bool showRailways;
		private bool showRoadNames = true;
		private bool showGeographicalNames = true;
		private bool showUrbanAreas = true;
		private bool showTrees = true;
		private bool showMef;
		private bool showPoi = true;
		private bool showPrivateHeliports;
		private bool showHospitalHeliports;
		private bool showMilitaryHeliports;
		private RoadSelection showRoads = RoadSelection.None;
		/// <summary>
		/// These stay NaN until one of the vertical clipping setters runs.
		/// </summary>
		private float hideFeaturesAbove = float.NaN;
		private float hideFeaturesBelow = float.NaN;
		private int hidePlanningFeaturesBelow;
		private int maximumPlannedAltitude;
		private bool showNightAirspace;
		private bool showNightAirspaceAutomatic;
		private bool showGliderLayers;
		private bool showHelicopterLayers;
		private EntityLabellingOptions entityLabelling;
	}
}
