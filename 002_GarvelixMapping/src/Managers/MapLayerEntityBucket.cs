/*
 * Stores the per-layer entity groups that MapDataManager fills. Also provides SubsetCollection, a
 * read-only window of a given start and length over another list, which MappedEntityWrapper uses
 * to form those groups without copying. A bucket keeps group references and flattens them in
 * insertion order when enumerated. It has no lock of its own.
 */
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
    /// <summary>
    /// Holds the items for a specified map layer.
    /// </summary>
    internal class MapLayerEntityBucket
    {
        List<IReadOnlyList<Entity>> packages;

        public MapLayerEntityBucket()
        {
            packages = new List<IReadOnlyList<Entity>>();
        }

        public void Add(IReadOnlyList<Entity> package)
        {
            packages.Add(package);
        }

        public void Remove(IReadOnlyList<Entity> package)
        {
            // Removes the first matching group reference; a group that is not present is ignored.
            packages.Remove(package);
        }

        public IEnumerable<Entity> MappedEntities
        {
            get
            {
                foreach (IReadOnlyList<Entity> package in packages)
                {
                    foreach (Entity entity in package)
                    {
                        yield return entity;
                    }
                }
            }
        }
        
    }

    internal class SubsetCollection<T> : IReadOnlyList<T>
    {
        /// <summary>
        /// Held by reference, so the view reflects later changes to the base list.
        /// </summary>
        private IReadOnlyList<T> baseList = null;

        private int start = 0;

        private int length = 0;

        public SubsetCollection(IReadOnlyList<T> baseList, int start, int length)
        {
            this.baseList = baseList;

            this.start = start;

            this.length = length;
        }

        public T this[int index]
        {
            get
            {
                // Index 0 maps to baseList[start]; for start 4 and length 3, indices 0 to 2 read
                // base items 4 to 6.
                return baseList[start + index];
            }
        }

        public int Count
        {
            get { return length; }
        }


        public IEnumerator<T> GetEnumerator()
        {
            return new SubsetEnumerator<T>(this);
        }

        
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new SubsetEnumerator<T>(this);
        }



        private class SubsetEnumerator<J> : IEnumerator<J>
        {
            private SubsetCollection<J> collection = null;

            private int current = -1;

            public SubsetEnumerator(SubsetCollection<J> collection)
            {
                this.collection = collection;
            }

            public J Current
            {
                get { return this.collection[this.current]; }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return this.collection[this.current]; }
            }

            public void Dispose()
            {
                
            }

            /// <summary>
            /// current starts at -1, so the first call moves to index 0. For length 3, calls one to
            /// three return true and the fourth reaches 3 and returns false.
            /// </summary>
            public bool MoveNext()
            {
                current++;

                return (current < collection.length);
            }

            public void Reset()
            {
                current = -1;
            }

            
        }

    }
}
