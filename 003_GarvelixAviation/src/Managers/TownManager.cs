using System.Collections.Generic;
using System.Collections;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using System.Collections.Concurrent;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// A manager class for Town entities.
    /// </summary>
    public class TownManager : PositionEntityManager<Town>
    {
        /// <summary>
        /// Keyed by the exact list object handed to MapEntities, so that UnmapEntities can remove
        /// the same filtered list that was mapped. The lookup is assumed to match by reference,
        /// since lists do not override equality.
        /// </summary>
        private ConcurrentDictionary<IReadOnlyList<Town>, IReadOnlyList<Town>> mappedTowns;

        /// <summary>
        /// TownManager constructor function, requires an instance of the EntityLoader for the current application
        /// </summary>
        /// <param name="entityLoader">A valid instance of an MapDataManager subclass, used in the loading of resources to the map</param>
        public TownManager(MapDataManager entityLoader)
            : base(entityLoader)
        {
            mappedTowns = new ConcurrentDictionary<IReadOnlyList<Town>, IReadOnlyList<Town>>();
        }

        /// <summary>
        /// Enumerates towns that will be spoken by the Virtual Radar service functions
        /// </summary>
        /// <returns>An enumeration of the towns which will be spoken</returns>
        public IEnumerable<Town> GetTownsForVirtualRadar()
        {
            // Towns with Importance 5 or lower are spoken. Higher values are less important here.
            int threshold = 5;
            foreach (Town t in this)
                if ((int)t.Importance <= threshold)
                    yield return t;
        }

        /// <summary>
        /// Drops every town with Importance above 5. The input list is returned unchanged, without
        /// copying, when nothing needs dropping.
        /// </summary>
        private static IReadOnlyList<Town> GetTownsToMap(IReadOnlyList<Town> allTowns)
        {
            bool anyAboveThreshold = false;
            foreach (Town t in allTowns)
            {
                if ((int)t.Importance > 5)
                {
                    anyAboveThreshold = true;
                    break;
                }
            }

            IReadOnlyList<Town> townsToMap;
            if (!anyAboveThreshold)
                townsToMap = allTowns;
            else
            {
                List<Town> remainder = new List<Town>(allTowns);
                remainder.RemoveAll(t => (int)t.Importance > 5);
                townsToMap = remainder;
            }
            return townsToMap;
        }

        protected override bool MapEntities(IReadOnlyList<Town> towns)
        {
            IReadOnlyList<Town> townsToMap = GetTownsToMap(towns);
            // Records the filtered list before mapping it, so a later unmap removes exactly what
            // was drawn.
            mappedTowns[towns] = townsToMap;
            return base.MapEntities(townsToMap);
        }

        protected override bool UnmapEntities(IReadOnlyList<Town> towns)
        {
            IReadOnlyList<Town> townsToUnmap;
            // A list that was never mapped through this manager is not unmapped, and the method
            // returns false.
            if (mappedTowns.TryRemove(towns, out townsToUnmap))
                return base.UnmapEntities(townsToUnmap);
            else
                return false;
        }
    }
}
