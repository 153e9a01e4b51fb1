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
	public class IfrMappingOptions : MappingOptionsBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IfrMappingOptions"/> class
		/// </summary>
		public IfrMappingOptions()
		{
			// IFR preset, which hides ground and visual features and widens the altitude bands.
			RoadSelection = RoadSelection.None;
			ShowRailways = false;
			ShowGeographicalNames = false;
			ShowUrbanAreas = false;
			ShowTrees = false;
			ShowTownWaypoints = false;
			ShowVisualReportingPoints = false;
			ShowOther = false;
			ShowInstrumentReportingPoints = true;
			ShowMef = true;
			ShowPoi = false;
			ShowFis = false;
			HidePlanningFeaturesAbove = 12000;
			HideNavigationFeaturesAbove = 5000;
			HideNavigationFeaturesBelow = 5000;

			EntityLabelling.AirfieldLabelling = AirfieldLabellingType.IdentifierOnly;
		}

		internal override bool AerodromePassesMappingFilter(Aviation.Aerodrome airfield)
		{
			// Airfields without an ICAO entity are never shown in IFR.
			if (airfield.IcaoEntity == null)
			{
				return false;
			}
			return base.AerodromePassesMappingFilter(airfield);
		}

		/// <summary>
		/// Notify the mapping options of the available airfields on route.
		/// </summary>
		/// <param name="takeoffAirfield">The takeoff airfield, or null</param>
		/// <param name="landingAirfield">The landing airfield ,or null</param>
		/// <remarks>
		///  This allows us to decide whether or not to show aerodrome designated points.
		/// </remarks>
		public void NotifyRouteAirfields(Aviation.IcaoEntity takeoffAirfield, Aviation.IcaoEntity landingAirfield)
		{
			// The airfields are only stored here and are not sent as a change notification, so
			// redrawing is up to the caller.
			this.takeoffAirfield = takeoffAirfield;
			this.landingAirfield = landingAirfield;
		}

		internal override bool ShouldCullAerodromeDesignatedPoint(Aviation.VisualReportingPoint vrp)
		{
			// A designated point is only shown if it belongs to the takeoff or landing airfield
			// and is not a turning-point style identifier.
			if (takeoffAirfield != null && vrp.AssociatedEntityRaw == takeoffAirfield.Identifier &&
				!IsTurningPointWaypoint(vrp.Identifier))
			{
				return false;
			}
			if (landingAirfield != null && vrp.AssociatedEntityRaw == landingAirfield.Identifier &&
				!IsTurningPointWaypoint(vrp.Identifier))
			{
				return false;
			}
			return true;
		}

		private bool IsTurningPointWaypoint(string identifier)
		{
			// A five-character identifier counts as a turning point if it has three digits at the
			// end or three digits at the start.
			var turn1 = identifier.Length == 5 && char.IsDigit(identifier, 2) && char.IsDigit(identifier, 3) && char.IsDigit(identifier, 4);
			var turn2 = identifier.Length == 5 && char.IsDigit(identifier, 0) && char.IsDigit(identifier, 1) && char.IsDigit(identifier, 2);
			return turn1 || turn2;
		}

		internal override bool ShouldCullAirspace(Aviation.AirspaceEntity airspace, AirspaceTerrainElevationCache atec)
		{
			// Airspaces
			switch (airspace.Type)
			{
				case Aviation.AirspaceType.ProhibitedArea:
				case Aviation.AirspaceType.RestrictedArea:
				case Aviation.AirspaceType.DangerArea:
					if (!ShowProhibitedRestrictedDanger)
					{
						return true;
					}
					break;
				case Aviation.AirspaceType.Sporting:
				case Aviation.AirspaceType.AreaSixHundred:
				case Aviation.AirspaceType.TemporaryReservedArea:
					// These airspace types are always hidden in IFR.
					return true;
				case Aviation.AirspaceType.ControlZone:
				case Aviation.AirspaceType.TerminalControlArea:
					if (!ShowControlled)
					{
						return true;
					}
					break;
			}
			// Transponder mandatory, radio mandatory and bird zones are always hidden in IFR.
			if (Aviation.AirspaceEntity.IsTransponderMandatoryZone(airspace) ||
				Aviation.AirspaceEntity.IsRadioMandatoryZone(airspace) ||
				Aviation.AirspaceEntity.IsBirdZone(airspace))
			{
				return true;
			}

			if (airspace is Aviation.NotamDefaultAirspace notamDefaultAirspace)
			{
				// NOTAM airspace with traffic type V is hidden in IFR.
				if (notamDefaultAirspace.Notam.Traffic == Aviation.NotamTraffic.Vfr)
				{
					return true;
				}
			}

			return base.ShouldCullAirspace(airspace, atec);
		}

		internal override bool ShouldCullPositionedEntity(Garvelix.Mapping.Entity entity)
		{
			if (entity is Aviation.InstrumentApproachFan || entity is Aviation.MountainPass)
			{
				return true;
			}
			if (entity is Aviation.Obstruction) {
				return true;
			}
			return base.ShouldCullPositionedEntity(entity);
		}

		internal override bool ShouldCullGeography(Aviation.GeographyEntity entity)
		{
			if (entity is Aviation.Sand) {
				return true;
			}
			if (entity is Aviation.River)
			{
				return true;
			}
			return base.ShouldCullGeography(entity);
		}

		internal override bool ShouldCullAirwaySection(Aviation.AirwaySection section)
		{
			if (section.Type == Aviation.AirwayType.NationalClassE ||
				section.Type == Aviation.AirwayType.MatzCrossing ||
				section.Type == Aviation.AirwayType.FlightLevel)
			{
				return true;
			}
			return base.ShouldCullAirwaySection(section);
		}

		/// <summary>
		/// Gets / sets whether controlled airspace is shown
		/// </summary>
		public bool ShowControlled
		{
			get { return showControlled; }
			set
			{
				if (value != showControlled)
				{
					showControlled = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets / sets whether P, R and D aerospace is shown
		/// </summary>
		public bool ShowProhibitedRestrictedDanger
		{
			get { return showProhibitedRestrictedDanger; }
			set
			{
				if (value != showProhibitedRestrictedDanger)
				{
					showProhibitedRestrictedDanger = value;
					NotifyPropertyChanged();
				}
			}
		}

		private Aviation.IcaoEntity takeoffAirfield = null, landingAirfield = null;

		private bool showControlled;
		private bool showProhibitedRestrictedDanger;
	}
}
