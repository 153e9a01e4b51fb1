/*
 * Splits an entity list into consecutive runs of equal map layer and exposes each run as a
 * SubsetCollection view keyed by its layer, for MapDataManager to file into its buckets.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
    /// <summary>
    /// Ensures that the wrapped entities are all in the same (ascending) map layer order.
    /// </summary>
    class MappedEntityWrapper
    {
        List<KeyValuePair<int, IReadOnlyList<Entity>>> entitiesByMapLayer;

        public MappedEntityWrapper(IReadOnlyList<Entity> entities)
        {
            int lastMapLayer = -1;

            bool requiresSorting = false;

            // Every later item is compared with the first item's layer, and a sorted copy is made
            // only if some item has a lower layer than it; for layers [2,3,1], the 1 triggers
            // sorting.
            foreach (Entity item in entities)
            {
                if (lastMapLayer == -1)
                {
                    lastMapLayer = item.MapLayer;
                }
                else
                {
                    // Check if they need to be sorted.
                    if (item.MapLayer != lastMapLayer && item.MapLayer < lastMapLayer)
                    {
                        requiresSorting = true;

                        break;
                    }
                }
            }

            if (requiresSorting)
            {
                List<Entity> sortedList = new List<Entity>(entities);

                // List.Sort is not stable, so items that share a layer may change order; the
                // caller's list itself is left as given.
                sortedList.Sort(delegate(Entity s1, Entity s2)
                {
                    return s1.MapLayer.CompareTo(s2.MapLayer);
                }
                );

                entities = sortedList;
            }

            entitiesByMapLayer = new List<KeyValuePair<int,IReadOnlyList<Entity>>>();

            // A subsetStart of -1 marks that no run has begun yet.
            int currentMapLayer = -1, subsetStart = -1;

            // Closes a run whenever the layer changes, and the last run is added after the loop.
            // Layers [0,0,2,2,2] give (0, start 0, length 2) and (2, start 2, length 3); an empty
            // list gives no groups.
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].MapLayer != currentMapLayer)
                {
                    // This is a new map layer

                    if (subsetStart != -1)
                    {
                        SubsetCollection<Entity> group = new SubsetCollection<Entity>(entities, subsetStart, i - subsetStart);

                        entitiesByMapLayer.Add(new KeyValuePair<int, IReadOnlyList<Entity>>(currentMapLayer, group));
                    }

                    currentMapLayer = entities[i].MapLayer;

                    subsetStart = i;
                }
            }

            // Add the last group
            if (subsetStart != -1)
            {
                SubsetCollection<Entity> group = new SubsetCollection<Entity>(entities, subsetStart, entities.Count - subsetStart);

                entitiesByMapLayer.Add(new KeyValuePair<int, IReadOnlyList<Entity>>(currentMapLayer, group));
            }
        }

        public List<KeyValuePair<int, IReadOnlyList<Entity>>> EntitiesByMapLayer
        {
            get { return this.entitiesByMapLayer; }
        }

    }
}
