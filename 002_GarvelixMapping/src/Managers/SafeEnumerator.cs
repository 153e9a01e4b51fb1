using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
    /// <summary>
    /// Locks the specified object and wraps the specified IEnumerable in an object that safely unlocks the specified object when disposed.
    /// </summary>
    public class SafeEnumerator<T> : IEnumerator<T>
    {
        private IEnumerator<T> inner = null;

        private object sync = null;

        /// <summary>
        /// The monitor is entered here, not in MoveNext. Creating this enumerator without disposing
        /// it leaves the lock held. Dispose must run on the same thread, because Monitor.Exit
        /// requires the owning thread.
        /// </summary>
        public SafeEnumerator(IEnumerable<T> inner, object sync)
               
        {
            this.sync = sync;

            System.Threading.Monitor.Enter(sync);

            this.inner = inner.GetEnumerator();
        }

        /// <summary>
        /// Disposing twice calls Exit twice, and the second call throws if the thread no longer
        /// owns the lock.
        /// </summary>
        public void Dispose()
        {
            System.Threading.Monitor.Exit(this.sync);
        }

        public bool MoveNext()
        {
            return inner.MoveNext();
        }

        public void Reset()
        {
            inner.Reset();
        }

        public T Current
        {
            get { return inner.Current; }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return this.Current; }
        }
    }
}
