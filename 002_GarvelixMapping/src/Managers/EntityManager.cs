/*
 * Keeps a lock-guarded collection of entities made of loose items plus whole packages, and mirrors
 * additions and removals into a MapDataManager when one was given. Each add or remove path changes
 * the lists under the sync lock, then calls MapEntities or UnmapEntities, then the EntitiesAdded
 * or EntitiesRemoved hook, then raises events outside the lock. Background package changes only
 * set dirty, and a later PerformPostPackageLoadTasksForegroundThread call raises the deferred
 * EntitiesChanged. Enumeration goes through SafeEnumerator, which holds the same lock until
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections;


namespace Garvelix.Mapping.Managers
{
    public class EntityManager<T> : IEnumerable<T> where T : Entity
    {
        private MapDataManager mapData = null;

        /// <summary>
        /// Guards looseItems, packages and dirty, and is also the lock held by enumerators, so adds
        /// and removes on other threads wait while a foreach is running.
        /// </summary>
        private object sync = null;

        private List<T> looseItems = null;

        private List<EntityPackage<T>> packages = null;

        /// <summary>
        /// Set by background package changes and by loose removals; read and cleared by
        /// PerformPostPackageLoadTasksForegroundThread, which then raises EntitiesChanged.
        /// </summary>
        private bool dirty = false;

        public event EventHandler EntitiesChanged;

        public EntityManager(MapDataManager mapData)
        {
            this.mapData = mapData;

            looseItems = new List<T>();

            packages = new List<EntityPackage<T>>();

            this.sync = new object();
        }

        protected MapDataManager MapDataManager 
        {
            get { return this.mapData; }
        }

        public int Count
        {
            get
            {
                lock (sync)
                {
                    int count = looseItems.Count;

                    foreach (EntityPackage<T> package in packages)
                    {
                        count += package.Entities.Count;
                    }

                    return count;
                }
            }
        }

        /// <summary>
        /// Returns a snapshot copy with loose items first, then packages in the order they were
        /// added, which callers can walk without holding the lock.
        /// </summary>
        public T[] ToArray()
        {
            lock (sync)
            {
                List<T> allItems = new List<T>(looseItems);

                foreach (EntityPackage<T> package in packages)
                {
                    allItems.AddRange(package.Entities);
                }

                return allItems.ToArray();
            }
        }

        /// <summary>
        /// Swaps dirty to false under the lock and raises EntitiesChanged outside it; two
        /// background changes before one call give a single event.
        /// </summary>
        public virtual bool PerformPostPackageLoadTasksForegroundThread()
        {
            bool performedOperation = false;

            lock (sync)
            {
                performedOperation = dirty;
                
                dirty= false;
            }

            if (performedOperation)
            {
                OnEntitiesChanged(EventArgs.Empty);
            }

            return false;
        }

        protected virtual void OnEntitiesChanged(EventArgs e)
        {
            EventHandler handler = EntitiesChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// With backgroundLoading true, only dirty is set and no event is raised here. With false,
        /// EntitiesChanged is raised at once, and MappedEntitiesChanged follows only when
        /// MapEntities reports that a MapDataManager took the entities.
        /// </summary>
        public void AddPackage(EntityPackage<T> package, bool backgroundLoading)
        {
            lock (sync)
            {
                packages.Add(package);

                if (backgroundLoading)
                {
                    dirty = true;
                }
            }

            bool entitiesAdded = MapEntities(package.Entities);

            EntitiesAdded(package.Entities);            

            if (backgroundLoading == false)
            {
                this.OnEntitiesChanged(EventArgs.Empty);

                if (entitiesAdded)
                {
                    this.MapDataManager.RaiseMappedEntitiesChanged();
                }
            }
        }

        public void RemovePackage(EntityPackage<T> package, bool backgroundLoading)
        {
            lock (sync)
            {
                packages.Remove(package);

                if (backgroundLoading)
                {
                    dirty = true;
                }
            }

            bool entitiesRemoved = UnmapEntities(package.Entities);

            EntitiesRemoved(package.Entities);

            if (backgroundLoading == false)
            {
                this.OnEntitiesChanged(EventArgs.Empty);

                if (entitiesRemoved)
                {
                    this.MapDataManager.RaiseMappedEntitiesChanged();
                }
            }
        }

        /// <summary>
        /// As an iterator, it takes the lock when enumeration starts, not when the method is
        /// called, and holds it until the walk finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<EntityPackage<T>> GetPackages()
        {
            lock (sync)
            {
                foreach (EntityPackage<T> package in packages)
                {
                    yield return package;
                }
            }
        }

        public void AddLooseItemsForegroundThread(IReadOnlyList<T> entities)
        {
            lock (sync)
            {
                looseItems.AddRange(entities);
            }

            this.MapEntities(entities);

            EntitiesAdded(entities);

            OnEntitiesChanged(EventArgs.Empty);

            if (mapData != null)
            {
                mapData.RaiseMappedEntitiesChanged();
            }
        }

        protected virtual void EntitiesAdded(IReadOnlyList<T> entities)
        {

        }

        /// <summary>
        /// Returns whether a MapDataManager received the entities; AddPackage uses the result to
        /// decide whether to raise MappedEntitiesChanged. Overrides can change or skip the mapping.
        /// </summary>
        protected virtual bool MapEntities(IReadOnlyList<T> entities)
        {
            if (this.MapDataManager != null)
            {
                this.MapDataManager.AddEntitiesCore(entities);

                return true;
            }
            else
            {
                return false;
            }

        }

        public void RemoveLooseItemsForegroundThread(T[] entities)
        {
            if (entities.Length == 0)
            {
                return;
            }

            lock (sync)
            {
                // If the array matches a contiguous run in the list, a single RemoveRange is used
                // instead of one linear search per item. Every item of the run is compared. For
                // example, if looseItems is [a,b,c,d] and the array is [b,c], then
                // firstIndex is 1, lastIndex is 2 and 2 == 1+1, so the range is removed.
                int firstIndex = looseItems.IndexOf(entities[0]);
                int lastIndex = looseItems.IndexOf(entities[entities.Length - 1]);

                bool isRange = firstIndex != -1 && lastIndex != -1 && lastIndex == firstIndex + (entities.Length - 1);

                // With looseItems [a,b,c,d] and the array [b,x], lastIndex is -1, so isRange is
                // already false, this loop is skipped, and each item gets its own search below.
                for (int i = 1; isRange && i < entities.Length - 1; i++)
                {
                    isRange = EqualityComparer<T>.Default.Equals(looseItems[firstIndex + i], entities[i]);
                }

                // Check if the entities can be removed as a range
                if (isRange)
                {
                    looseItems.RemoveRange(firstIndex, entities.Length);
                }
                else
                {
                    foreach (T entity in entities)
                    {
                        looseItems.Remove(entity);
                    }
                }

                dirty = true;
            }

            UnmapEntities(entities);

            this.EntitiesRemoved(entities);

            this.OnEntitiesChanged(EventArgs.Empty);

            if (mapData != null)
            {
                mapData.RaiseMappedEntitiesChanged();
            }
        }

        protected virtual void EntitiesRemoved(IReadOnlyList<T> entities)
        {

        }

        protected virtual bool UnmapEntities(IReadOnlyList<T> entities)
        {
            if (this.MapDataManager != null)
            {
                this.MapDataManager.RemoveEntitiesCore(entities);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Yields lazily without taking a lock itself; both public enumerators wrap it in
        /// SafeEnumerator, which holds sync for the whole walk.
        /// </summary>
        private IEnumerable<T> GetAllItems()
        {
            foreach (T sprite in this.looseItems)
            {
                yield return sprite;
            }

            foreach (EntityPackage<T> package in this.packages)
            {
                foreach (T sprite in package.Entities)
                {
                    yield return sprite;
                }
            }
        }

        /// <summary>
        /// The lock is taken in SafeEnumerator's constructor and released in Dispose, which foreach
        /// calls. Because Monitor is reentrant, Count or ToArray still work inside the loop on the
        /// same thread.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return new SafeEnumerator<T>(GetAllItems(), sync);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new SafeEnumerator<T>(GetAllItems(), sync);
        }

    }
}
