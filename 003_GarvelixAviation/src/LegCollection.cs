using System.Collections.ObjectModel;
using Garvelix.Aviation;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Hosts a collection of RhumbLineLeg objects that reside in a flight journey.
    /// </summary>
    public class LegCollection : Collection<RhumbLineLeg>
    {
        /// <summary>
        /// The journey associated with this collection.
        /// </summary>
        private Journey journey;

        /// <summary>
        /// Initializes a new LegCollection object.
        /// </summary>
        /// <param name="journey">The journey the collection belongs to.</param>
        internal LegCollection(Journey journey)
        {
            // Every leg added to this collection is tied to this journey. Every change re-chains
            // the legs and raises a geography change on the journey.
            this.journey = journey;
        }

        /// <summary>
        /// Returns the first leg that has the given turningpoint as its endpoint.
        /// Returns null if not found.
        /// </summary>
        /// <param name="turningpoint">The turningpoint to look for.</param>
        /// <returns>The leg that represents the track leading TO the specified turningpoint.</returns>
        public RhumbLineLeg FindLegFromFinishTurningpoint(Turningpoint turningpoint)
        {
            foreach (RhumbLineLeg l in this)
            {
                // This is a linear search in list order. When several legs finish at the same
                // turningpoint, only the first is returned.
                if (l.Finish == turningpoint) return l;
            }
            return null;
        }

        /// <summary>
        /// Whenever the collection changes, the journey needs to update itself.
        /// </summary>
        private void OnCollectionChanged()
        {
            journey.ChainLegsTogether();
            journey.OnGeographyChanged();
        }

        /// <summary> 
        /// Demands that the journey is re-chained after inserting a new item and setting it to the journey.
        /// </summary>
        protected override void InsertItem(int index, RhumbLineLeg item)
        {
            // The leg is inserted before SetJourney and re-chaining, so ChainLegsTogether sees it
            // at its new position.
            base.InsertItem(index, item);
            item.SetJourney(journey);
            OnCollectionChanged();
        }

        /// <summary>
        /// Demands that the journey is re-chained after removing an item and setting its journey to null.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // The leg is fetched before removal, because afterwards the index no longer refers to
            // it.
            RhumbLineLeg l = this[index];
            base.RemoveItem(index);
            // The start and finish turningpoints need to be reset as well,
            // since the turningpoints are orphaned otherwise.
            l.SetJourney(null);
            l.SetStart(null);
            l.Finish = null;
            // Re-chaining happens only after the leg is fully detached, so the remaining legs are
            // linked without it.
            OnCollectionChanged();
        }

        /// <summary>
        /// Demands that the journey is re-chained after replacing an item, detaching the old one.
        /// </summary>
        protected override void SetItem(int index, RhumbLineLeg item)
        {
            RhumbLineLeg old = this[index];
            base.SetItem(index, item);
            if (!ReferenceEquals(old, item))
            {
                old.SetJourney(null);
                old.SetStart(null);
                old.Finish = null;
            }
            item.SetJourney(journey);
            OnCollectionChanged();
        }

        /// <summary>
        /// Clear all legs from the journey.
        /// </summary>
        protected override void ClearItems()
        {
            // Each leg is detached while the list still holds it. Once the list is cleared, the
            // legs can no longer be reached from here.
            foreach (RhumbLineLeg l in this) l.SetJourney(null);
            base.ClearItems();
            OnCollectionChanged();
        }
    }
}
