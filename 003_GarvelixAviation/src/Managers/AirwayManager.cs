/*
 * Collects loaded airway packages, passes the sections that belong on the map to the map data
 * manager, and reports changes through AirwaysChanged. AddPackage and RemovePackage update the
 * package list and the per-package section map under the sync lock. Foreground calls raise events
 * straight away, while background calls only set a dirty flag that
 * PerformPostPackageLoadTasksForegroundThread later turns into one event. Enumeration yields every
 * airway of every package through an enumerator built with the same lock object.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers;

public class AirwayManager : IEnumerable<Airway>
{
    public event EventHandler AirwaysChanged;

    private MapDataManager mapData;
    private AirspaceManager airspaceManager;
    private List<ExtraDataPackage<Airway>> airwayPackages;
    private bool dirty;
    private object sync = new object();

    private Dictionary<ExtraDataPackage<Airway>, EntityPackage<AirspaceEntity>> mappedAirspace;
    /// <summary>
    /// Holds the exact array given to the map data manager for each package, so RemovePackage
    /// removes the same sections.
    /// </summary>
    private Dictionary<ExtraDataPackage<Airway>, AirwaySection[]> mappedSections;

    public AirwayManager(MapDataManager mapData, AirspaceManager airspaceManager)
    {
        this.mapData = mapData;
        this.airspaceManager = airspaceManager;
        airwayPackages = new List<ExtraDataPackage<Airway>>();
        mappedAirspace = new Dictionary<ExtraDataPackage<Airway>, EntityPackage<AirspaceEntity>>();
        mappedSections = new Dictionary<ExtraDataPackage<Airway>, AirwaySection[]>();
    }

    protected virtual void OnAirwaysChanged(EventArgs e)
    {
        AirwaysChanged?.Invoke(this, e);
    }

    public IEnumerable<Airway> FindAirways(string designator)
    {
        foreach (Airway airway in this)
        {
            // Skips airways whose first section type is 1 to 5, so only types 0 and 6 or above can
            // match; every airway needs at least one section here.
            if ((byte)airway.Sections[0].Type >= 1 && !((byte)airway.Sections[0].Type > 5))
                continue;
            
            if (airway.Identifier == designator)
                yield return airway;
        }
    }

    private static void GetAirwayMappingOutput(ExtraDataPackage<Airway> airwayPackage, out AirwaySection[] sectionsToMap)
    {
        List<AirwaySection> list = new List<AirwaySection>(airwayPackage.EntityCount * 2);
        foreach (Airway entity in airwayPackage.Entities)
        {
            IReadOnlyList<AirwaySection> sections = entity.Sections;
            foreach (AirwaySection airwaySection in sections)
            {
                // Only section types 6 and above are mapped, and a package with none gives an
                // empty array.
                if ((byte)airwaySection.Type >= 6)
                {
                    list.Add(airwaySection);
                }
            }
        }
        sectionsToMap = list.ToArray();
    }

    public virtual bool PerformPostPackageLoadTasksForegroundThread()
    {
        bool flag = false;
        lock (sync)
        {
            // Reads and clears the flag in one locked step, so any number of background changes
            // since the last call give one event; the return value is false either way.
            flag = dirty;
            dirty = false;
        }

        if (flag)
            OnAirwaysChanged(EventArgs.Empty);
        return false;
    }
    
    public void AddPackage(ExtraDataPackage<Airway> airwayPackage, bool backgroundLoading)
    {
        lock (sync)
        {
            airwayPackages.Add(airwayPackage);

            if (backgroundLoading)
                dirty = true;

            AirwaySection[] sectionsToMap;
            GetAirwayMappingOutput(airwayPackage, out sectionsToMap);
            mappedSections[airwayPackage] = sectionsToMap;
            mapData.AddEntitiesCore(sectionsToMap);
        }
        // Events are raised only after the lock is released and the map data already holds the
        // change.
        if (!backgroundLoading)
        {
            OnAirwaysChanged(EventArgs.Empty);
            mapData.RaiseMappedEntitiesChanged();
        }
    }

    public void RemovePackage(ExtraDataPackage<Airway> airwayPackage, bool backgroundLoading)
    {
        lock (sync)
        {
            airwayPackages.Remove(airwayPackage);

            if (backgroundLoading)
                dirty = true;

            // An airspace package mapped for this airway package is removed through the airspace
            // manager with the same background flag.
            if (mappedAirspace.TryGetValue(airwayPackage, out var package))
            {
                airspaceManager.RemovePackage(package, backgroundLoading);
                mappedAirspace.Remove(airwayPackage);
            }

            // Throws KeyNotFoundException for a package that was never added, after it has already
            // been removed from the list.
            AirwaySection[] entities = mappedSections[airwayPackage];
            mapData.RemoveEntitiesCore(entities);
            mappedSections.Remove(airwayPackage);
        }
        if (!backgroundLoading)
        {
            OnAirwaysChanged(EventArgs.Empty);
            mapData.RaiseMappedEntitiesChanged();
        }
    }

    private IEnumerable<Airway> GetAllItems()
    {
        foreach (ExtraDataPackage<Airway> airwayPackage in this.airwayPackages)
        {
            foreach (Airway airway in airwayPackage.Entities)
            {
                yield return airway;
            }
        }
    }

    public IEnumerator<Airway> GetEnumerator()
    {
        return new SafeEnumerator<Airway>(GetAllItems(), sync);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new SafeEnumerator<Airway>(GetAllItems(), sync);
    }
}
