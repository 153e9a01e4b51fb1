/*
 * Rebuilds the full list of planning warnings and hands it to PlanningWarningService. A rebuild
 * runs whenever route penetration results, warning options, mapping options, or the selected
 * journey's weight, balance and fuel results change. Each rebuild starts from an empty list and
 * runs the add steps in a fixed order, so a given situation yields warnings in the same positions;
 * the service's position-by-position comparison relies on this. Click handlers attached to
 * warnings lead back here to open the flight plan or GAR screens or to run a warning's own action.
 * A guard flag stops a rebuild from starting while another is running.
 */
namespace Garvelix.PelroZo.Planning
{
    using System;
    using System.Collections.Generic;
    using Garvelix.Aviation;
    using Garvelix.Aviation.Managers;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Briefing;
    using Garvelix.PelroZo.Drawing;
    using Garvelix.PelroZo.Mapping;
    using Garvelix.PelroZo.Properties;

    internal class PlanningWarningProvisionService
    {
        private ApplicationEnvironment environment;
        private PlanningPenetrationCalculation penetrationData;
        private PlanningWarningService warningService;
        private PlanningWarningOptions planningWarningOptions;
        private Journey selectedJourney;
        /// <summary>
        /// True while UpdateWarnings runs; change events raised during a rebuild are dropped rather
        /// than starting a nested one.
        /// </summary>
        private bool ignoreChanges;

        public PlanningWarningProvisionService(ApplicationEnvironment environment, PlanningPenetrationCalculation penetrationData, PlanningWarningService warningService, PlanningWarningOptions planningWarningOptions)
        {
            this.environment = environment;
            this.penetrationData = penetrationData;
            this.warningService = warningService;
            this.planningWarningOptions = planningWarningOptions;

            // The constructor runs no rebuild itself, so warnings first appear when one of these
            // sources reports a change.
            penetrationData.ResultsChanged += this.OnDependentItemChanged;
            planningWarningOptions.OptionsChanged += this.OnDependentItemChanged;
            this.environment.Options.MappingOptions.OptionsChanged += this.OnDependentItemChanged;
            this.environment.Trip.SelectedJourneyChanged += this.OnSelectedJourneyChanged;
            this.SelectedJourney = this.environment.Trip.SelectedJourney;
        }

        private void OnSelectedJourneyChanged(object sender, RouteChangeEventArgs e)
        {
            this.SelectedJourney = this.environment.Trip.SelectedJourney;
        }

        private Journey SelectedJourney
        {
            get
            {
                return this.selectedJourney;
            }

            set
            {
                // Assigning the current journey again does nothing, so handlers are never attached
                // twice. Null is accepted and leaves no journey hooked.
                if (value != this.selectedJourney)
                {
                    // The old journey is detached before it is replaced, so it stops triggering
                    // rebuilds once it is no longer selected.
                    if (this.selectedJourney != null)
                    {
                        this.selectedJourney.WeightBalanceFuel.FuelResultsChanged -= this.OnDependentItemChanged;
                        this.selectedJourney.WeightBalanceFuel.ResultsChanged -= this.OnDependentItemChanged;
                    }

                    this.selectedJourney = value;

                    if (this.selectedJourney != null)
                    {
                        this.selectedJourney.WeightBalanceFuel.FuelResultsChanged += this.OnDependentItemChanged;
                        this.selectedJourney.WeightBalanceFuel.ResultsChanged += this.OnDependentItemChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Attached only to AirspacePlanningWarning, whose PerformAction highlights airspace. The
        /// base PerformAction raises Click again, which would lead straight back here.
        /// </summary>
        private void OnWarningClick(object sender, EventArgs e)
        {
            ((PlanningWarning)sender).PerformAction(this.environment);
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            if (this.ignoreChanges)
            {
                return;
            }

            // The flag is reset in finally, so an exception during a rebuild cannot leave it set
            // and block every later update.
            this.ignoreChanges = true;

            try
            {
                this.UpdateWarnings();
            }
            finally
            {
                this.ignoreChanges = false;
            }
        }

        private void UpdateWarnings()
        {
            List<PlanningWarning> warnings = new List<PlanningWarning>();

            // Without penetration results, only the weekend-view notice can be produced.
            if (this.penetrationData.Results != null)
            {
                this.AddFlightplanWarning(warnings);
                this.AddGarWarnings(warnings);
                this.AnalyseMsaWarnings(warnings);
                this.AddAirspaceWarnings(warnings);
                this.AddAirfieldProximityWarnings(warnings);
            }

            // Added after all the others in every case, so it is always last in the list.
            this.AddWeekendViewWarning(warnings);

            // The service swaps in this list only if it differs from the current one.
            this.warningService.SetWarnings(warnings);
        }

        private void AddWeekendViewWarning(List<PlanningWarning> warnings)
        {
            if (this.environment.Options.MappingOptions.WeekendView)
            {
                var warning = new PlanningWarning(LanguageStrings.NoticeWeekendView, SkyDemonColorTable.BlueWarningColors);
                warnings.Add(warning);
            }
        }

        /// <summary>
        /// Decides whether a flight plan is needed. One is needed when the route passes through
        /// FIRs whose 4-letter identifiers start with different 2-letter prefixes, or when it
        /// crosses the Channel Islands CTR in one of two ways. At most one blue notice is added,
        /// and its button opens the flight plan screen.
        /// </summary>
        private void AddFlightplanWarning(List<PlanningWarning> warnings)
        {
            bool requiresFlightplan = false;

            string flightInformationRegion = null;
            PlannedRouteParameters parameters = (PlannedRouteParameters)this.penetrationData.Results.Parameters;

            // Look for airspace penetration caused by a flightplan requirement.
            // + Does the penetration end at, or before, the TotalDistance?
            // + Every occurance of a Type "Fir" entity with the same 2-character prefix constitutes only one Fir of that type for our purposes.
            foreach (PassedGeometryEntity<AirspaceEntity> routePen in this.penetrationData.Results.GeometryEntityResults)
            {
                // Flight through an Fir (designated by a FIR 4-letter identifier)?
                if (routePen.Airspace.Type == AirspaceType.Fir && routePen.Airspace.Identifier.Length == 4
                    && routePen.BeginsDistance < parameters.TotalDistance - parameters.FinishBufferDistance
                    && routePen.EndsDistance >= parameters.StartBufferDistance)
                {
                    // Only the first two characters count, so ABCD and ABXY are one region while
                    // ABCD and CDEF differ. A FIR counts only if it begins before TotalDistance -
                    // FinishBufferDistance and ends at or after StartBufferDistance. With
                    // TotalDistance 100 and both buffers 5, a FIR that begins at 96 is ignored.
                    string fir = routePen.Airspace.Identifier.Substring(0, 2);

                    if (flightInformationRegion == null)
                    {
                        flightInformationRegion = fir;
                    }
                    else if (flightInformationRegion != fir)
                    {
                        // The ICAO prefix is different. This implies flying into a different FIR - requires flight plan.
                        requiresFlightplan = true;
                        // Once two prefixes differ, no later entity can change the answer, so the
                        // loop stops here; this also skips the Channel Islands test for any later
                        // entities.
                        break;
                    }
                }

                // Flight through the Channel Islands Ctr?
                if (routePen.Airspace.Type == AirspaceType.Control && routePen.Airspace.SubType == "CTR" && routePen.Airspace.Name == "Channel Islands"
                    && (routePen.BeginsDistance == 0d && routePen.EndsAfterRouteFinishes == false
                    || routePen.BeginsDistance > parameters.StartBufferDistance && routePen.EndsAfterRouteFinishes))
                {
                    // Because && binds before ||, two cases match. In the first, the CTR begins at
                    // distance 0 and ends before the route finishes. In the second, it begins
                    // after the start buffer and is still in force when the route finishes.
                    requiresFlightplan = true;
                }
            }

            if (requiresFlightplan)
            {
                var warning = new PlanningWarning(LanguageStrings.NoticeFlightplanRequired, SkyDemonColorTable.BlueWarningColors);
                warning.ActionType = WarningActionType.Fix;
                warning.Click += this.OnFlightPlanWarningClick;
                warnings.Add(warning);
            }
        }

        private void OnFlightPlanWarningClick(object sender, EventArgs e)
        {
            this.environment.Interface.ShowFlightPlanUI();
        }

        /// <summary>
        /// Asks Gar for the requirements between the journey's start and finish and adds at most
        /// one notice. The notice is red when the flight is prohibited; otherwise it is blue and
        /// names whichever notice periods are non-zero. Each of these notices' buttons opens GAR
        /// filing.
        /// </summary>
        private void AddGarWarnings(List<PlanningWarning> warnings)
        {
            // A journey without legs gets no GAR notice.
            if (this.environment.Trip.SelectedJourney.Legs.Count == 0)
            {
                return;
            }

            UkGarRequirements requirements = Gar.IsGarRequiredForFlight(this.environment.DataManager, this.environment.Trip.SelectedJourney.Start.Position, this.environment.Trip.SelectedJourney.FinishPosition);

            if (requirements.Prohibited)
            {
                PlanningWarning warning = new PlanningWarning("This flight is not permitted by UK Border Force.", SkyDemonColorTable.RedWarningColors);
                warning.ActionType = WarningActionType.Fix;
                warning.Click += this.OnGarWarningClick;
                warnings.Add(warning);
            }
            else if (requirements.GarHoursNotice != 0 && requirements.PoliceHoursNotice != 0)
            {
                // When both periods are non-zero they go into one combined notice, so the
                // single-period branches below are reached only when the other period is 0.
                PlanningWarning warning = new PlanningWarning(string.Format(LanguageStrings.NoticeGarPoliceRequired, requirements.GarHoursNotice, requirements.PoliceHoursNotice), SkyDemonColorTable.BlueWarningColors);
                warning.ActionType = WarningActionType.Fix;
                warning.Click += this.OnGarWarningClick;
                warnings.Add(warning);
            }
            else if (requirements.GarHoursNotice != 0)
            {
                PlanningWarning warning = new PlanningWarning(string.Format(LanguageStrings.NoticeGarRequired, requirements.GarHoursNotice), SkyDemonColorTable.BlueWarningColors);
                warning.ActionType = WarningActionType.Fix;
                warning.Click += this.OnGarWarningClick;
                warnings.Add(warning);
            }
            else if (requirements.PoliceHoursNotice != 0)
            {
                PlanningWarning warning = new PlanningWarning(string.Format(LanguageStrings.NoticePoliceRequired, requirements.PoliceHoursNotice), SkyDemonColorTable.BlueWarningColors);
                warning.ActionType = WarningActionType.Fix;
                warning.Click += this.OnGarWarningClick;
                warnings.Add(warning);
            }
        }

        private void OnGarWarningClick(object sender, EventArgs e)
        {
            this.environment.Interface.LaunchFileGar();
        }

        private static bool DoesAnotherTripReturnTo(Journey selectedJourney, EarthPosition[] polygon)
        {
            foreach (Journey otherJourney in selectedJourney.Trip.Journeys)
            {
                if (otherJourney != selectedJourney && otherJourney.FinishPosition != EarthPosition.Unknown && GeometryUtilities.PointInPolygon(polygon, otherJourney.FinishPosition))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When the MSA option is on, adds a red MsaWarning for each leg whose altitude is below
        /// its MSA. It then adds a red notice for each turning point at a mountain pass that an
        /// adjoining leg flies below.
        /// </summary>
        private void AnalyseMsaWarnings(List<PlanningWarning> warnings)
        {
            if (!this.planningWarningOptions.WarnAboutMsa)
            {
                return;
            }

            // Entry a is checked against leg a - 1, and the first and last entries are skipped.
            // With 5 entries, a runs from 1 to 3 and checks legs 0 to 2.
            for (int a = 1; a < this.penetrationData.Results.Msa.Length - 1; a++)
            {
                float msa = this.penetrationData.Results.Msa[a];

                int legIndex = a - 1;

                // Skips any entry that has no matching leg in the selected journey.
                if (legIndex < this.environment.Trip.SelectedJourney.Legs.Count)
                {
                    RhumbLineLeg leg = this.environment.Trip.SelectedJourney.Legs[legIndex];

                    // A leg exactly at the MSA gets no warning; only a strictly lower altitude
                    // does.
                    if (leg.EffectiveLevel.GetAltitude(0) < msa)
                    {
                        // The leg is below the MSA.
                        var warning = new MsaWarning(
                            string.Format(
                                LanguageStrings.NoticeRouteLegBelowMSA,
                                this.environment.DataManager.WaypointManager.GetPositionName(leg.Start),
                                this.environment.DataManager.WaypointManager.GetPositionName(leg.Finish),
                                FormattingOptions.Default.FormatVerticalDistance(msa),
                                FormattingOptions.Default.FormatVerticalDistance(leg.EffectiveLevel.GetAltitude(0))),
                            leg);
                        warnings.Add(warning);
                    }
                }
            }

            foreach (Turningpoint tp in this.environment.Trip.SelectedJourney.AllTurningpoints)
            {
                // Only a pass found within 0.1 of the turning point counts; any other kind of
                // nearest entry becomes null through the as cast.
                MountainPass pass = this.environment.DataManager.WaypointManager.MiscWaypointManager.FindNearest(tp.Position, 0.1) as MountainPass;

                // A recommended altitude of 0 or less means the pass is not checked.
                if (pass != null && pass.RecommendedAltitudeFeet > 0)
                {
                    // Only warn about a pass if a leg meeting it is below the recommended altitude.
                    if ((tp.RouteFinishingAt == null || tp.RouteFinishingAt.EffectiveLevel.GetAltitude(0) >= pass.RecommendedAltitudeFeet)
                        && (tp.RouteStartingFrom == null || tp.RouteStartingFrom.EffectiveLevel.GetAltitude(0) >= pass.RecommendedAltitudeFeet))
                    {
                        // A missing leg on either side counts as high enough, so a pass at the
                        // first or last turning point is judged by its one leg alone. For example,
                        // with a pass at 8000, an incoming leg at 9000 and an outgoing leg at
                        // 7000, a warning is added.
                        continue;
                    }

                    string text = string.Format(LanguageStrings.NoticeRouteBelowPassMsa, pass.Name, FormattingOptions.Default.FormatVerticalDistance(pass.RecommendedAltitudeFeet));
                    // This notice has no action and no link to a leg.
                    warnings.Add(new PlanningWarning(text, SkyDemonColorTable.RedWarningColors));
                }
            }
        }

        /// <summary>
        /// Collects airfields that lie close to the route and low enough beneath it into one
        /// AirfieldProximityWarning, leaving out the departure and destination airfields.
        /// </summary>
        private void AddAirfieldProximityWarnings(List<PlanningWarning> warnings)
        {
            PlannedRouteParameters parameters = (PlannedRouteParameters)this.penetrationData.Results.Parameters;

            // Routes with fewer than 3 legs get no proximity notice.
            if (parameters.Legs.Length < 3)
            {
                return;
            }

            // Departure comes from the start of leg 1 and destination from the start of the last
            // leg, not from leg 0 or a leg's finish.
            EarthPosition departurePosition = parameters.Legs[1].Start;
            EarthPosition destinationPosition = parameters.Legs[parameters.Legs.Length - 1].Start;

            if (parameters.HasAlternate)
            {
                // If there's an alternate we should use the procedure track rather than the
                // normal track, because the normal track goes all the way to the alternate.
                destinationPosition = parameters.Legs[parameters.Legs.Length - 2].Start;
            }

            // Keep track of what airfields we've already generated a warning for.
            HashSet<Aerodrome> warnedAirfields = new HashSet<Aerodrome>();

            // Find any nearby airfields, provided we're not too high.
            foreach (PassedPositionedEntity penetratedWaypoint in this.penetrationData.Results.SpotEntityResults)
            {
                // Skips anything that is not an Aerodrome, is already in the set, lies more than 1
                // from the track, lies within 0.1 of either buffer, is a microlight or
                // helicopter-and-microlight site, or sits at the departure or destination. With
                // TotalDistance 100, StartBufferDistance 3 and FinishBufferDistance 4, only
                // distances strictly between 3.1 and 95.9 are kept.
                if (!(penetratedWaypoint.Entity is Aerodrome airfield)
                    || warnedAirfields.Contains(airfield)
                    || penetratedWaypoint.DistanceFromTrack > 1d
                    || penetratedWaypoint.DistanceAlongRoute <= parameters.StartBufferDistance + 0.1
                    || penetratedWaypoint.DistanceAlongRoute >= parameters.TotalDistance - parameters.FinishBufferDistance - 0.1
                    || !PlanningWarningProvisionService.ShouldWarnAboutAirfieldProximity(airfield)
                    || airfield.Position == departurePosition
                    || airfield.Position == destinationPosition)
                {
                    continue;
                }

                // Altitude of the planned profile at the airfield's distance along the route.
                float departureAltitude = parameters.GetAltitude(penetratedWaypoint.DistanceAlongRoute);

                // A NaN elevation skips the airfield. Otherwise the airfield counts when the route
                // is no more than 1500 above it, so an airfield at 300 counts while the route is
                // at or below 1800.
                if (!float.IsNaN(airfield.Elevation) && departureAltitude <= airfield.Elevation + 1500f)
                {
                    warnedAirfields.Add(airfield);
                }
            }

            // One warning covers all the airfields, and none is added when the set is empty.
            if (warnedAirfields.Count > 0)
            {
                warnings.Add(new AirfieldProximityWarning(warnedAirfields));
            }
        }

        /// <summary>
        /// Every traffic type warns except MicrolightSite and HelicopterAndMicrolight.
        /// </summary>
        public static bool ShouldWarnAboutAirfieldProximity(Aerodrome airfield)
        {
            // For the time being; we really only want this for airfields used by full-size aircraft.
            AirfieldPrimaryTrafficType trafficType = airfield.TrafficType;
            if (trafficType == AirfieldPrimaryTrafficType.MicrolightSite || trafficType == AirfieldPrimaryTrafficType.HelicopterAndMicrolight)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds one yellow, clickable warning for each group of similar airspace the route
        /// penetrates. It also adds one red notice if the route penetrates a NOTAM airspace with
        /// code RT that belongs to a penetrated FIR. With IFR chart features nothing is added, not
        /// even that notice.
        /// </summary>
        private void AddAirspaceWarnings(List<PlanningWarning> warnings)
        {
            // Airspace warnings are entirely pointless for serious IFR operation.
            if (this.environment.Options.MappingOptions.Features == ChartFeatures.Ifr)
            {
                return;
            }

            // Sorts a copy, leaving the results untouched. Ordering by BeginsDistance puts the
            // warnings in route order and makes the earliest piece the key of each group.
            List<PassedGeometryEntity<AirspaceEntity>> penetratedAirspaces = new List<PassedGeometryEntity<AirspaceEntity>>(this.penetrationData.Results.GeometryEntityResults);

            penetratedAirspaces.Sort(delegate (PassedGeometryEntity<AirspaceEntity> s1, PassedGeometryEntity<AirspaceEntity> s2)
            {
                return s1.BeginsDistance.CompareTo(s2.BeginsDistance);
            });

            Dictionary<AirspaceEntity, AirspacePlanningWarning> warnedAirspaces = new Dictionary<AirspaceEntity, AirspacePlanningWarning>();
            PlannedRouteParameters parameters = (PlannedRouteParameters)this.penetrationData.Results.Parameters;

            foreach (PassedGeometryEntity<AirspaceEntity> pa in penetratedAirspaces)
            {
                // A piece is kept only if it is penetrated, passes ShouldWarnAboutAirspace, begins
                // no later than TotalDistance - FinishBufferDistance, and is first entered
                // strictly after StartBufferDistance. With StartBufferDistance 2, airspace first
                // entered at 2 is skipped and airspace first entered at 2.1 is kept.
                if (pa.Penetrated && this.ShouldWarnAboutAirspace(pa) &&
                    pa.BeginsDistance <= parameters.TotalDistance - parameters.FinishBufferDistance &&
                    pa.Penetrations[0].EnteredDistance > parameters.StartBufferDistance && pa.EndsDistance >= parameters.StartBufferDistance)
                {
                    // Similarity, not identity, is checked, and a piece is always similar to
                    // itself, so the Add below never meets a key that is already present.
                    AirspaceEntity similarAirspace = this.AlreadyWarnedAboutAirspace(warnedAirspaces, pa.Airspace);

                    if (similarAirspace != null)
                    {
                        // We've already warned about this or a similar airspace; so add this penetration to that existing warning.
                        // N.B. this deals with scenarios where the airspace is defined in multiple overlapping polygons.
                        warnedAirspaces[similarAirspace].PenetratedAirspaces.Add(pa);
                        continue;
                    }

                    AirspacePlanningWarning warning = new AirspacePlanningWarning(pa, parameters.StartBufferDistance);

                    warning.Click += this.OnWarningClick;

                    // CloserLook gives the warning the binoculars button in AddHtml.
                    warning.ActionType = WarningActionType.CloserLook;
                    warnings.Add(warning);
                    warnedAirspaces.Add(pa.Airspace, warning);
                }
            }

            // Add a notice if the route penetrates a RAT.
            bool penetratesRat = false;

            // Scans the unsorted results and stops at the first match, so the notice is added once
            // however many airspaces match.
            foreach (PassedGeometryEntity<AirspaceEntity> p in this.penetrationData.Results.GeometryEntityResults)
            {
                if (p.Airspace is NotamDefaultAirspace airspace)
                {
                    Notam n = airspace.Notam;

                    if (p.Penetrated && n != null && n.Code1 == "RT"
                        && AreaBrief.BelongsToAtLeastOneFir(n, this.penetrationData.PenetratedFirs))
                    {
                        penetratesRat = true;
                        break;
                    }
                }
            }

            if (penetratesRat)
            {
                var warning = new PlanningWarning(LanguageStrings.NoticeFlightPenetratesRAT, SkyDemonColorTable.RedWarningColors);
                warnings.Add(warning);
            }
        }

        /// <summary>
        /// Decides whether an airspace's warning is wanted. The first matching rule wins, tested in
        /// this order: applicability controls, parachute dropzone, winch launching, temporary
        /// reservation, TMZ, RMZ, then type and class. So a TMZ that is also a class A CtrCta
        /// follows WarnAboutTmz, not the always-on class A rule.
        /// </summary>
        private bool ShouldWarnAboutAirspace(PassedGeometryEntity<AirspaceEntity> pa)
        {
            if (!this.environment.Options.MappingOptions.CurrentMappingOptions.AirspacePassesApplicabilityControls(pa.Airspace))
            {
                return false;
            }

            if (pa.Airspace.IsParachuteDropzone())
            {
                return this.planningWarningOptions.WarnAboutParachuteDropzones;
            }
            else if (pa.Airspace.IsWinchLaunching())
            {
                // Can't imagine that winching is anything other than our problem.
                return true;
            }
            else
            {
                switch (pa.Airspace.Type)
                {
                    case AirspaceType.TemporaryReservation:
                        return this.planningWarningOptions.WarnAboutSporting;
                }

                if (AirspaceEntity.IsTransponderMandatoryZone(pa.Airspace))
                {
                    return this.planningWarningOptions.WarnAboutTmz;
                }
                else if (AirspaceEntity.IsRadioMandatoryZone(pa.Airspace))
                {
                    return this.planningWarningOptions.WarnAboutRmz;
                }
                else
                {
                    switch (pa.Airspace.Type)
                    {
                        case AirspaceType.CtrCta:
                            // Class A always warns; B, C and D share one option; E has its own
                            // option; any other class gives no warning.
                            if (pa.Airspace.Classification == AirspaceClassification.A)
                            {
                                return true;
                            }
                            else if (pa.Airspace.Classification == AirspaceClassification.B || pa.Airspace.Classification == AirspaceClassification.C || pa.Airspace.Classification == AirspaceClassification.D)
                            {
                                return this.planningWarningOptions.WarnAboutClassBCD;
                            }
                            else if (pa.Airspace.Classification == AirspaceClassification.E)
                            {
                                return this.planningWarningOptions.WarnAboutClassE;
                            }

                            return false;
                        case AirspaceType.Matz:
                            return this.planningWarningOptions.WarnAboutMatz;
                        case AirspaceType.Atz:
                            return this.planningWarningOptions.WarnAboutAtz;
                        // These three types always warn; every type not listed falls through to
                        // false.
                        case AirspaceType.Military:
                        case AirspaceType.Clearance:
                        case AirspaceType.DangerArea:
                            return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Scans linearly and returns the key of the first similar airspace already warned about,
        /// or null if there is none.
        /// </summary>
        private AirspaceEntity AlreadyWarnedAboutAirspace(Dictionary<AirspaceEntity, AirspacePlanningWarning> warnedAirspace, AirspaceEntity airspace)
        {
            foreach (KeyValuePair<AirspaceEntity, AirspacePlanningWarning> kvp in warnedAirspace)
            {
                if (this.AreAirspacesSimilar(kvp.Key, airspace))
                {
                    return kvp.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Two airspaces are similar when type, subtype, name, classification, identifier and
        /// active state all match. Geometry is not compared, so separate polygons of one airspace
        /// merge into a single warning.
        /// </summary>
        private bool AreAirspacesSimilar(AirspaceEntity a1, AirspaceEntity a2)
        {
            return a1.Type == a2.Type && a1.SubType == a2.SubType && a1.Name == a2.Name && a1.Classification == a2.Classification
                && a1.Identifier == a2.Identifier && a1.Active == a2.Active;
        }
    }
}
