/*
 * Files mapped entities into 160 per-layer buckets, so MappedEntities yields them layer by layer
 * from layer 0 upward. AddEntitiesCore splits a list into per-layer groups through
 * MappedEntityWrapper, adds each group to its bucket and stores the wrapper keyed by that list.
 * RemoveEntitiesCore looks the wrapper up to pull the same groups back out. The WithEvent variants
 * also raise MappedEntitiesChanged, while the Core ones leave that to the caller, as EntityManager
 * does.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
    public class MapDataManager
    {
        MapLayerEntityBucket[] mappedEntityBuckets;

        /// <summary>
        /// Keyed by the list passed to AddEntitiesCore, so RemoveEntitiesCore must be given that
        /// list, or one equal to it, to find its groups.
        /// </summary>
        Dictionary<IReadOnlyList<Entity>, MappedEntityWrapper> entityWrappers;

        private object sync = null;

        public event EventHandler MappedEntitiesChanged;

        public MapDataManager()
        {
            mappedEntityBuckets = new MapLayerEntityBucket[160];

            for (int i = 0; i < mappedEntityBuckets.Length; i++)
            {
                mappedEntityBuckets[i] = new MapLayerEntityBucket();
            }

            this.entityWrappers = new Dictionary<IReadOnlyList<Entity>, MappedEntityWrapper>();

            this.sync = new object();
        }

        /// <summary>
        /// The name the older entity managers use for AddEntitiesWithEvent.
        /// </summary>
        public void AddEntities(IReadOnlyList<Entity> entities)
        {
            this.AddEntitiesWithEvent(entities);
        }

        /// <summary>
        /// The name the older entity managers use for RemoveEntitiesWithEvent.
        /// </summary>
        public void RemoveEntities(IReadOnlyList<Entity> entities)
        {
            this.RemoveEntitiesWithEvent(entities);
        }

        public void AddEntitiesWithEvent(IReadOnlyList<Entity> entities)
        {
            this.AddEntitiesCore(entities);

            OnMappedEntitiesChanged(EventArgs.Empty);
        }

        public void AddEntitiesCore(IReadOnlyList<Entity> entities)
        {
            MappedEntityWrapper wrapper = new MappedEntityWrapper(entities);

            lock (sync)
            {
                foreach (KeyValuePair<int, IReadOnlyList<Entity>> pair in wrapper.EntitiesByMapLayer)
                {
                    // pair.Key indexes the 160-entry array, so a map layer outside 0 to 159 makes
                    // this indexing throw.
                    mappedEntityBuckets[pair.Key].Add(pair.Value);
                }

                this.entityWrappers[entities] = wrapper;

            }
        }

        public bool ContainsEntityPackage(IReadOnlyList<Entity> entities)
        {
            return this.entityWrappers.ContainsKey(entities);
        }

        public void RemoveEntitiesWithEvent(IReadOnlyList<Entity> entities)
        {
            this.RemoveEntitiesCore(entities);

            OnMappedEntitiesChanged(EventArgs.Empty);
        }

        public void RemoveEntitiesCore(IReadOnlyList<Entity> entities)
        {
            lock (sync)
            {
                MappedEntityWrapper wrapper;

                // A list that was never added throws here, before any bucket or the dictionary has
                // been changed.
                if (this.entityWrappers.TryGetValue(entities, out wrapper) == false)
                {
                    throw new InvalidOperationException("The specified entities have not been added.");
                }

                foreach (KeyValuePair<int, IReadOnlyList<Entity>> pair in wrapper.EntitiesByMapLayer)
                {
                    mappedEntityBuckets[pair.Key].Remove(pair.Value);
                }

                this.entityWrappers.Remove(entities);
            }
        }

        public IEnumerable<Entity> MappedEntities
        {
            get
            {
                // The lock is taken when enumeration begins and held until it ends or is disposed,
                // so adds and removes on other threads wait for the whole walk.
                lock (sync)
                {
                    for (int i = 0; i < mappedEntityBuckets.Length; i++)
                    {
                        foreach (Entity entity in mappedEntityBuckets[i].MappedEntities)
                        {
                            yield return entity;
                        }
                    }
                }
            }
        }

        protected virtual void OnMappedEntitiesChanged(EventArgs e)
        {
            EventHandler handler = this.MappedEntitiesChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Lets managers that used the Core methods raise the event once, after their own
        /// bookkeeping.
        /// </summary>
        public void RaiseMappedEntitiesChanged()
        {
            this.OnMappedEntitiesChanged(EventArgs.Empty);
        }
    }

    

    
}
