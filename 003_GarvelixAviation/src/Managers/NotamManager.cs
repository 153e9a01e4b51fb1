using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using System.Collections;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// Used to get a list of NOTAMs that should be mapped, and tell the map control when the list of NOTAMs has changed.
    /// </summary>
    public class NotamManager
    {
        /// <summary>
        /// Besides the constructor's defaults, this manager keeps two caches keyed by Notam:
        /// implicit representations and clipped geometries. Both are guarded by sync; the briefing
        /// list and hidden set are not.
        /// </summary>
        private MapDataManager mapData;
        private NotamMappingOptions mappingOptions;
        private AirspaceAlterationsManager alterationsManager;
        private List<DiskFirBriefing> firBriefings;
        private IReadOnlyList<AirspaceEntity> mappedEntityList;
        private IReadOnlyList<Notam> filteredNotams;
        private Dictionary<Notam, NotamRepresentation> implicitRepresentations;
        private Dictionary<Notam, AreaGeometry[]> clippedGeometries;
        private object sync;
        private bool suspendEvents;
        private bool loadingSerializedState;
        private Dictionary<NotamIdentifier, HiddenNotamRecord> hiddenNotams;

        /// <summary>
        /// Initializes a new instance of the <see cref="NotamManager"/> class.
        /// </summary>
        /// <param name="mapData">The map data.</param>
        /// <param name="alterationsManager">The alterations manager.</param>
        public NotamManager(MapDataManager mapData, AirspaceAlterationsManager alterationsManager)
        {
            this.mapData = mapData;
            this.alterationsManager = alterationsManager;
            this.firBriefings = new List<DiskFirBriefing>();
            this.filteredNotams = new List<Notam>();
            this.hiddenNotams = new Dictionary<NotamIdentifier, HiddenNotamRecord>();
            this.implicitRepresentations = new Dictionary<Notam, NotamRepresentation>();
            this.clippedGeometries = new Dictionary<Notam, AreaGeometry[]>();
            this.sync = new object();

            this.mappingOptions = new NotamMappingOptions();
            this.mappingOptions.OptionsChanged += OnMappingOptionsChanged;
        }

        /// <summary>
        /// Raises the <see cref="NotamsChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnNotamsChanged(EventArgs e)
        {
            if (NotamsChanged != null)
                NotamsChanged(this, e);
        }

        /// <summary>
        /// Raises the <see cref="NotamHidingChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected virtual void OnNotamHidingChanged(EventArgs e)
        {
            if (NotamHidingChanged != null)
                NotamHidingChanged(this, e);
        }

        #region Hiding

        /// <summary>
        /// Gets a value indicating whether NOTAM has been hidden by the current user.
        /// </summary>
        /// <param name="notam">The notam.</param>
        /// <returns>
        /// 	<c>true</c> if the specified notam is hidden; otherwise, <c>false</c>.
        /// </returns>
        public bool IsNotamHidden(Notam notam)
        {
            // NOTAMs with an empty identifier can never be hidden, because the hidden set is keyed
            // by identifier.
            if (!notam.Identifier.IsEmpty)
            {
                HiddenNotamRecord record;

                // A matching identifier alone is not enough. The effective date must also match,
                // so a reissued NOTAM that reuses an identifier with a new date shows again.
                if (hiddenNotams.TryGetValue(notam.Identifier, out record) &&
                    record.Effective == notam.EffectiveDate)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Hides a NOTAM.
        /// </summary>
        /// <param name="notam">The notam.</param>
        public void HideNotam(Notam notam)
        {
            if (IsNotamHidden(notam))
                return;

            // A hide is recorded only when the NOTAM has an identifier and a parent briefing.
            // Otherwise hiding still rebuilds the map and raises events, but nothing is stored.
            if (!notam.Identifier.IsEmpty)
            {
                DiskFirBriefing parentBriefing = notam.ParentBriefing;

                if (parentBriefing != null)
                {
                    hiddenNotams[notam.Identifier] = new HiddenNotamRecord
                    {
                        Identifier = notam.Identifier,
                        Effective = notam.EffectiveDate,
                        SourceFirBriefing = parentBriefing.Fir
                    };
                }
            }

            // The map is rebuilt only if the NOTAM could have been mapped, either through an
            // airspace override or by passing the mapping filters. Hiding anything else cannot
            // change the published entities.
            if (notam.OverrideRepresentation is NotamAirspaceRepresentation ||
                NotamPassesGeneralMappingFilters(notam))
                BuildMappedNotams();

            // This drives ShowSwipeRightHint, which stays suppressed for 28 days after the last
            // hide.
            mappingOptions.LastNotamHideDate = DateTime.UtcNow;

            OnNotamHidingChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Unhides a NOTAM.
        /// </summary>
        /// <param name="notam">The notam.</param>
        public void UnhideNotam(Notam notam)
        {
            if (!IsNotamHidden(notam))
                return;

            if (!notam.Identifier.IsEmpty && hiddenNotams.ContainsKey(notam.Identifier))
                hiddenNotams.Remove(notam.Identifier);

            if (notam.OverrideRepresentation is NotamAirspaceRepresentation ||
                NotamPassesGeneralMappingFilters(notam))
                BuildMappedNotams();

            OnNotamHidingChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Gets the collection of hidden NOTAMs.
        /// </summary>
        /// <returns>The collection of hidden NOTAMs.</returns>
        public List<KeyValuePair<NotamIdentifier, HiddenNotamRecord>> GetHiddenNotams()
        {
            // A copy is returned so callers cannot change the hidden set directly.
            List<KeyValuePair<NotamIdentifier, HiddenNotamRecord>> hidden = new List<KeyValuePair<NotamIdentifier, HiddenNotamRecord>>(hiddenNotams);
            return hidden;
        }

        /// <summary>
        /// Unhides the all notams.
        /// </summary>
        public void UnhideAllNotams()
        {
            if (hiddenNotams.Count == 0)
                return;

            hiddenNotams.Clear();

            BuildMappedNotams();
            // Resetting to MinValue makes the swipe hint show again right away.
            mappingOptions.LastNotamHideDate = DateTime.MinValue;

            OnNotamHidingChanged(EventArgs.Empty);
        }

        #endregion

        #region Filtering

        /// <summary>
        /// Occurs after mapping options property has changed.
        /// </summary>
        private void OnMappingOptionsChanged(object sender, EventArgs e)
        {
            // Refiltering also rebuilds the mapped entities before listeners are told about the
            // change.
            FilterNotams();
            OnNotamsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Determines whether the [is notam passes size mapping filters] [the specified notam].
        /// </summary>
        /// <param name="notam">The notam.</param>
        /// <returns>
        /// 	<c>true</c> if [is notam passes size mapping filters] [the specified notam]; otherwise, <c>false</c>.
        /// </returns>
        public bool NotamPassesSizeMappingFilters(Notam notam)
        {
            // A NOTAM larger than MaximumRadius still passes if it is a TRA, has a graphical
            // representation, or has the code pair WE/LW. Calling GetOrCreateRepresentation here
            // may build and cache a representation as a side effect.
            bool passesSizeMappingFilters =
				notam.Radius <= mappingOptions.MaximumRadius ||
				IsNotamTra(notam) ||
                (GetOrCreateRepresentation(notam) is NotamGraphicalRepresentation) ||
                (notam.Code1 == "WE" && notam.Code2 == "LW");

            return passesSizeMappingFilters;
        }

        /// <summary>
        /// Determines whether the [is notam passes last minute mapping filters] [the specified notam].
        /// </summary>
        /// <param name="notam">The notam.</param>
        /// <returns>
        /// 	<c>true</c> if [is notam passes last minute mapping filters] [the specified notam]; otherwise, <c>false</c>.
        /// </returns>
        public bool NotamPassesLastMinuteMappingFilters(Notam notam)
        {
            NotamRepresentation rep = GetOrCreateRepresentation(notam);

            switch (notam.Code1)
            {
                case "RD":
                case "AT":
                case "AC":
                case "AE":

                    // For these Code1 values, Code2 TT passes only when an alternate geometry
                    // representation exists.
                    if (notam.Code2 == "TT" && !(rep is NotamAlternateGeometryRepresentation))
                    return false;

                    break;
            }


            // For AT/AC with Code2 CA, the NOTAM is rejected if ItemE contains any of the hours
            // phrases. ItemE must not be null.
            if ((notam.Code1 == "AT" || notam.Code1 == "AC") && notam.Code2 == "CA" &&
                (!(notam.ItemE.IndexOf("HOURS OF ACTIVATION", StringComparison.InvariantCultureIgnoreCase) == -1 &&
                 notam.ItemE.IndexOf("HOURS OF SERVICE", StringComparison.InvariantCultureIgnoreCase) == -1 &&
                 notam.ItemE.IndexOf("HOURS OF ACTIVITY", StringComparison.InvariantCultureIgnoreCase) == -1 &&
                  notam.ItemE.IndexOf("HOURS:", StringComparison.InvariantCultureIgnoreCase) == -1) ||
                   !(notam.ItemE.IndexOf("HOURS OF OPS", StringComparison.InvariantCultureIgnoreCase) == -1)))
                return false;

            return true;
        }

        /// <summary>
        /// Determines whether [is notam passes general filters] [the specified notam].
        /// </summary>
        /// <param name="notam">The notam.</param>
        /// <returns>
        /// 	<c>true</c> if [is notam passes size filters] [the specified notam]; otherwise, <c>false</c>.
        /// </returns>
        public bool NotamPassesGeneralMappingFilters(Notam notam)
        {
            switch (notam.Scope2)
            {
                case NotamScope.Aerodrome:
                case NotamScope.Enroute:
                case NotamScope.Navigation:
                case NotamScope.AerodromeEnroute:
                    break;

                default:
                    return false;
            }

            // A radius of 999 is excluded outright, whatever the other codes are.
            if (notam.Radius == 999)
                return false;

            if (notam.Code2 == "XX")
            {
                switch (notam.Code1)
                {
                    case "AF":
                    case "AE":
                    case "AC":
                    case "RD":
                    case "RP":
                    case "RR":
                        return false;
                }
            }

            if (notam.Code2 == "AH")
                return false;

            // Code1 must be non-empty, or indexing its first character throws.
            if (notam.Code1[0] == 'C')
                return false;

            if (notam.Code1[0] == 'P')
                return false;

            if (notam.Code1[0] == 'S')
                return false;

            if (notam.Code1[0] == 'N')
                return false;

            if (notam.Code1[0] == 'G')
                return false;

            if (notam.Code1 == "AN" && notam.Code2 == "CH")
                return false;

            if (notam.Code1 == "AR" && notam.Code2 == "LC")
                return false;

            if (notam.Code1 == "AA" && notam.Code2 == "CH")
                return false;

            if (notam.Code1 == "AT" && notam.Code2 == "LT")
                return false;

            if (notam. Code1 == "OL")
                return false;

            return true;
        }

        /// <summary>
        /// Determines whether the specified notam is TRA (reservation or restricted) area.
        /// </summary>
        /// <param name="notam">The notam.</param>
        /// <returns>
        /// 	<c>true</c> if the specified notam is TRA; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNotamTra(Notam notam)
        {
            // Only the RT Code2 values CA, AK, AL and AO count as TRA. CH and every other value do
            // not.
            if (notam.Code1 != "RT")
                return false;

            switch (notam.Code2)
            {
                case "CA":
                    return true;

                case "AK":
                case "AL":
                case "AO":
                    return true;

                case "CH":
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is notam passes general filters] [the specified notam].
        /// </summary>
        /// <param name="notam">The notam.</param>
        /// <param name="period">The period.</param>
        /// <returns>
        /// 	<c>true</c> if [is notam passes general filters] [the specified notam]; otherwise, <c>false</c>.
        /// </returns>
        public bool NotamPassesGeneralFilters(Notam notam, SimpleDateTimePeriod period)
        {
            // A NOTAM passes only if one of the enabled flight rules matches its traffic. With
            // both Vfr and Ifr off, nothing passes.
            bool passVfrIfr =
                (mappingOptions.Vfr && (notam.Traffic == NotamTraffic.IfrVfr || notam.Traffic == NotamTraffic.Vfr)) ||
                (mappingOptions.Ifr && (notam.Traffic == NotamTraffic.Ifr || notam.Traffic == NotamTraffic.IfrVfr));
            bool passPeriod = notam.EffectiveDatesIntersectWith(period);
            bool passScope = notam.Scope2 != NotamScope.Unknown && notam.Scope2 != NotamScope.Checklist;
            return passVfrIfr && passPeriod && passScope;
        }

        #endregion

        /// <summary>
        /// Gets all NOTAMs, including ones that have been hidden by the user.
        /// </summary>
        /// <value>All NOTAMS.</value>
        public IEnumerable<Notam> AllNotams
        {
            // This is lazy and reads the live briefing list, so adding or removing a briefing
            // while enumerating throws.
            get
            {
                foreach (DiskFirBriefing firBriefing in firBriefings)
                    foreach (Notam notam in firBriefing.Notams)
                        yield return notam;
            }
        }

        /// <summary>
        /// Gets the filtered notams.
        /// </summary>
        /// <value>The filtered notams.</value>
        public IReadOnlyList<Notam> FilteredNotams { get { return filteredNotams; } }

        private void FilterNotams()
        {
            SimpleDateTimePeriod dateRange = new SimpleDateTimePeriod(mappingOptions.MinDate, mappingOptions.MaxDate);

            List<Notam> newList = new List<Notam>();

            foreach (DiskFirBriefing firBriefing in this.firBriefings)
            {
                foreach (Notam notam in firBriefing.Notams)
                {
                    if (NotamPassesGeneralFilters(notam, dateRange))
                        newList.Add(notam);
                }
            }

            // The list is replaced, never modified, so a reference a caller already holds from
            // FilteredNotams stays unchanged.
            this.filteredNotams = newList;

            BuildMappedNotams();
        }

        private void BuildMappedNotams()
        {
            // The previous entity batch is removed before the new one is added, so the map never
            // shows both.
            if (this.mappedEntityList != null)
                mapData.RemoveEntitiesCore(this.mappedEntityList);

            List<AirspaceEntity> newEntityList = new List<AirspaceEntity>(filteredNotams.Count);
            Dictionary<NotamIdentifier, bool> identifiers = new Dictionary<NotamIdentifier, bool>();

            foreach (Notam notam in filteredNotams)
            {
                if (IsNotamHidden(notam))
                    continue;

                // Only the first mapped NOTAM for each identifier is drawn. Override airspaces do
                // not record their identifier, so later NOTAMs that share it can still add default
                // geometry.
                if (!notam.Identifier.IsEmpty && identifiers.ContainsKey(notam.Identifier))
                {
                    // We've already added a representation belonging to another notam with the
                    // same identifier, make sure we don't add a double representation.
                    continue;
                }

                NotamAirspaceRepresentation places =
                    notam.OverrideRepresentation as NotamAirspaceRepresentation;

                if (places != null)
                {
                    newEntityList.AddRange(places.Airspace);
                }
                else if (NotamPassesGeneralMappingFilters(notam))
                {
                    newEntityList.Add(NotamDefaultAirspace.CreateWithDefaultGeometry(notam));

                    if (!notam.Identifier.IsEmpty)
                        identifiers[notam.Identifier] = true;
                }
            }

            this.mappedEntityList = newEntityList;
            mapData.AddEntitiesWithEvent(mappedEntityList);
        }

        /// <summary>
        /// Checks if a BOM timestamp from a briefing document is still valid.
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <returns>
        /// 	<c>true</c> if [is timestamp still valid] [the specified timestamp]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsTimestampStillValid(DateTime timestamp)
        {
            // For example, a timestamp 23.9 hours old is valid and one 24 hours old is not. The
            // comparison expects timestamp to be in UTC.
            TimeSpan age = (DateTime.UtcNow - timestamp);
            return age.TotalHours < 24;
        }

        /// <summary>
        /// Control whether we should refresh a briefing package.
        /// </summary>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="refreshRateMinutes">The refresh rate minutes.</param>
        /// <returns>
        /// 	<c>true</c> if [is timestamp eligible for refresh] [the specified timestamp]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsTimestampEligibleForRefresh(DateTime timestamp, int refreshRateMinutes)
        {
            TimeSpan age = DateTime.UtcNow - timestamp;
            // A 5-minute margin is added. With refreshRateMinutes 60, a refresh is allowed from an
            // age of 65 minutes.
            return age.TotalMinutes >= refreshRateMinutes + 5;
        }

        /// <summary>
        /// Gets the package for FIR.
        /// </summary>
        /// <param name="fir">The FIR.</param>
        /// <returns>The BOM package for the specified FIR, or null if not downloaded.</returns>
        public DiskFirBriefing GetPackageForFir(IcaoEntity fir)
        {
            foreach (DiskFirBriefing package in firBriefings)
                if (package.Fir == fir)
                    return package;

            return null;
        }

        /// <summary>
        /// Removes the specified briefing report.
        /// </summary>
        /// <param name="package">The package.</param>
        public void Remove(DiskFirBriefing package)
        {
            // Removing a package that is not held is treated as a caller error rather than
            // ignored.
            if (!firBriefings.Contains(package))
                throw new ArgumentOutOfRangeException();

            lock (sync)
            {
                foreach (Notam notam in package.Notams)
                {
                    NotamRepresentation rep;

                    if (implicitRepresentations.TryGetValue(notam, out rep))
                        implicitRepresentations.Remove(notam);

                    // Alteration notifications are sent for both the explicit override and the
                    // cached implicit reference, because either may have altered airspace.
                    NotamReferenceToExistingAirspace reference =
                        notam.OverrideRepresentation as NotamReferenceToExistingAirspace;

                    if (reference != null && reference.Airspaces != null)
                    {
                        foreach (AirspaceEntity airspace in reference.Airspaces)
                            alterationsManager.NotifyNotamAlterationRemoved(airspace, notam);
                    }

                    reference = rep as NotamReferenceToExistingAirspace;

                    if (reference != null && reference.Airspaces != null)
                    {
                        foreach (AirspaceEntity airspace in reference.Airspaces)
                            alterationsManager.NotifyNotamAlterationRemoved(airspace, notam);
                    }
                }
            }

            firBriefings.Remove(package);
            // Refiltering happens after the package is removed from the list, so its NOTAMs leave
            // the map. Their manager link is cleared only afterwards.
            FilterNotams();

            foreach (Notam notam in package.Notams)
                notam.manager = null;

            // Add suppresses this event while it replaces a package, so only one change event is
            // raised.
            if (!suspendEvents)
                OnNotamsChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Adds a NOTAM briefing package for a FIR, replacing an existing one if exists for the same FIR.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns>The old briefing package, if one was replaced. Null otherwise.</returns>
        public DiskFirBriefing Add(DiskFirBriefing package)
        {
            DiskFirBriefing oldPackage = GetPackageForFir(package.Fir);

            if (oldPackage != null)
            {
                // A package that is not newer than the one already held is ignored, and null is
                // returned as though nothing was replaced.
                if (oldPackage.ValidAt >= package.ValidAt)
                    return null;

                suspendEvents = true;
                try
                {
                    Remove(oldPackage);
                }
                finally
                {
                    suspendEvents = false;
                }
            }

            foreach (Notam notam in package.Notams)
                notam.manager = this;

            firBriefings.Add(package);

            // Hides for this FIR are dropped when their identifier and effective date no longer
            // appear in the new briefing, so stale hides do not build up.
            RemoveHiddenNotamsBasedOnNewBriefing(package);

            // During a bulk load, filtering and events are put off until LoadSerializedState
            // finishes.
            if (!loadingSerializedState)
            {
                FilterNotams();
                OnNotamsChanged(EventArgs.Empty);
            }

            return oldPackage;
        }

        private void RemoveHiddenNotamsBasedOnNewBriefing(DiskFirBriefing package)
        {
            List<NotamIdentifier> removalList = new List<NotamIdentifier>();

            foreach (var item in hiddenNotams)
            {
                if (item.Value.SourceFirBriefing != package.Fir)
                    continue;

                bool found = false;

                foreach (Notam notam in package.Notams)
                {
                    if (!notam.Identifier.IsEmpty && notam.Identifier == item.Key && notam.EffectiveDate == item.Value.Effective)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    removalList.Add(item.Key);
            }

            foreach (NotamIdentifier identifier in removalList)
                hiddenNotams.Remove(identifier);
        }

        /// <summary>
        /// Sets the clipped geometries, for a given Notam.
        /// </summary>
        /// <param name="notam">The notam.</param>
        /// <param name="geometries">The geometries.</param>
        public void SetClippedGeometries(Notam notam, AreaGeometry[] geometries)
        {
            lock (sync)
            {
                clippedGeometries[notam] = geometries;
            }
        }

        /// <summary>
        /// Gets the clipped geometries for a given notam.
        /// </summary>
        /// <param name="notam">The notam.</param>
        /// <returns>The clipped geometries for this notam.</returns>
        public AreaGeometry[] GetClippedGeometries(Notam notam)
        {
            lock (sync)
            {
                AreaGeometry[] geometries;

                if (!clippedGeometries.TryGetValue(notam, out geometries))
                    geometries = null;

                return geometries;
            }
        }

        /// <summary>
        /// Called when some aeronautical entity has changed, so that we can reevaluate Notams that link to other aeronautical entities.
        /// </summary>
        internal void NotifyAirspaceChanged()
        {
            lock (sync)
            {
                List<Notam> clippers = new List<Notam>();

                // First, evaluate notams that have clipping - those are clipped to FIRS.
                foreach (NotamRepresentation rep in implicitRepresentations.Values)
                {
                    NotamReferenceToExistingAirspace airspace = rep as NotamReferenceToExistingAirspace;
                    if (airspace != null)
                        airspace.Invalidate();

                    NotamAlternateGeometryRepresentation alternate = rep as NotamAlternateGeometryRepresentation;

                    if (alternate != null && alternate.ClippedToFirs)
                        clippers.Add(rep.Notam);
                }

                // These notams are associated with implicit representations that need to be reevaluated.
                foreach (Notam notam in clippers)
                    implicitRepresentations.Remove(notam);

                // We'll need to redo this too.
                clippedGeometries.Clear();

                // Now handle explicit representations.
                foreach (Notam notam in AllNotams)
                {
                    NotamReferenceToExistingAirspace airspace =
                        notam.OverrideRepresentation as NotamReferenceToExistingAirspace;

                    if (airspace != null)
                        airspace.Invalidate();
                }
            }
        }

        /// <summary>
        /// Sets the NotamRepresentation for a Notam.
        /// </summary>
        /// <param name="notam">The notam.</param>
        /// <param name="representation">The representation.</param>
        public void SetRepresentation(Notam notam, NotamRepresentation representation)
        {
            lock (sync)
            {
                implicitRepresentations[notam] = representation;
            }
        }

        /// <summary>
        /// Gets or creates a representation for a Notam.
        /// </summary>
        /// <param name="notam">The notam.</param>
        /// <returns></returns>
        public NotamRepresentation GetOrCreateRepresentation(Notam notam)
        {
            lock (sync)
            {
                if (notam.OverrideRepresentation != null)
                    return notam.OverrideRepresentation;

                NotamRepresentation rep;

                if (implicitRepresentations.TryGetValue(notam, out rep))
                    return rep;

                // Interpretation failures are swallowed and nothing is cached, so a null result is
                // returned and the NOTAM is parsed again on the next call.
                try
                {
                    int position;
                    string bucket;

                    rep = notam.CreateImplicitGraphicalRepresentation(out position, out bucket);

                    implicitRepresentations[notam] = rep;
                }
                catch
                {
                    // Failed construct - there was problem interpreting the NOTAM.
                }

                return rep;
            }
        }

        /// <summary>
        /// Gets the current mapped airspace entities.
        /// </summary>
        /// <returns>Current mapped entities</returns>
        public IReadOnlyList<AirspaceEntity> GetCurrentMappedEntities()
        {
            // This is null until the first build.
            return mappedEntityList;
        }

        /// <summary>
        /// Gets or sets the mapping options.
        /// </summary>
        /// <value>The mapping options.</value>
        public NotamMappingOptions MappingOptions
        {
            get
            {
                return mappingOptions;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // Handlers are moved from the old options to the new ones. Setting new options
                // does not refilter by itself.
                if (value != mappingOptions)
                {
                    if (mappingOptions != null)
                        mappingOptions.OptionsChanged -= OnMappingOptionsChanged;

                    mappingOptions = value;

                    if (mappingOptions != null)
                        mappingOptions.OptionsChanged += OnMappingOptionsChanged;
                }
            }
        }

        /// <summary>
        /// Occurs when NotamManager's NOTAM collection has changed.
        /// </summary>
        public event EventHandler NotamsChanged;

        /// <summary>
        /// Occurs when NotamManager has started hiding or showing a formerly hidden NOTAM.
        /// </summary>
        public event EventHandler NotamHidingChanged;

        /// <summary>
        /// Loads the serialized state.
        /// </summary>
        /// <param name="state">The state.</param>
        public void LoadSerializedState(SerializedNotamState state)
        {
            // Hides are loaded before the briefings so that Add can prune them against each
            // briefing's NOTAMs.
            hiddenNotams.Clear();

            foreach (KeyValuePair<NotamIdentifier, HiddenNotamRecord> pair in state.HiddenNotam)
                hiddenNotams[pair.Key] = pair.Value;

            loadingSerializedState = true;
            try
            {
                foreach (DiskFirBriefing briefing in state.FirBriefings)
                    Add(briefing);
            }
            finally
            {
                loadingSerializedState = false;
            }

            FilterNotams();
            OnNotamsChanged(EventArgs.Empty);

            if (hiddenNotams.Count > 0)
                OnNotamHidingChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Gets the runway notams, filtered by filter settings used for logbook.
        /// </summary>
        /// <param name="airfield">The airfield.</param>
        /// <param name="runwayDesignator">The runway designator.</param>
        /// <returns></returns>
        public IEnumerable<Notam> GetFilteredRunwayNotams(IcaoEntity airfield, string runwayDesignator)
        {
            foreach (Notam notam in GetFilteredAirfieldNotams(airfield))
            {
                NotamRunwayReferenceRepresentation runwayRepresentation =
                    notam.OverrideRepresentation as NotamRunwayReferenceRepresentation;

                if (runwayRepresentation != null && runwayRepresentation.AppliesTo(runwayDesignator))
                    yield return notam;
            }
        }

        public IEnumerable<Notam> GetFilteredAirfieldNotams(IcaoEntity airfield)
        {
            foreach (Notam notam in FilteredNotams)
            {
                if (notam.AppliesTo(airfield))
                    yield return notam;
            }
        }

        public static readonly int CURRENTVERSION = 3;
    }

    /// <summary>
    /// This is a plain holder for the briefings and hide records passed to LoadSerializedState.
    /// </summary>
    public class SerializedNotamState
    {
        public SerializedNotamState(IEnumerable<DiskFirBriefing> firBriefings, IEnumerable<KeyValuePair<NotamIdentifier, HiddenNotamRecord>> hiddenNotam)
        {
            this.FirBriefings = firBriefings;
            this.HiddenNotam = hiddenNotam;
        }

        public IEnumerable<DiskFirBriefing> FirBriefings { get; private set; }
        public IEnumerable<KeyValuePair<NotamIdentifier, HiddenNotamRecord>> HiddenNotam { get; private set; }
    }
}
