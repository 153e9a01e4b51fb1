/*
 * Keeps two lists for one record, NOTAMs and AUP airspace changes, with helpers that add an item
 * only if it is missing and remove it only if it is present, comparing items by equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvelix.Aviation.Managers
{
    class AirspaceAlterationsRecord
    {
        public List<Notam> notams;
        public List<AupAirspaceChange> aupChanges;

        public AirspaceAlterationsRecord()
        {
            this.notams = new List<Notam>();
            this.aupChanges = new List<AupAirspaceChange>();
        }

        /// <summary>
        /// Adds only when Contains finds no equal item, so repeated calls leave one entry, though
        /// the public list can still be edited directly.
        /// </summary>
        public void EnsureHasAupChange(AupAirspaceChange aupChange)
        {
            if (!aupChanges.Contains(aupChange))
            {
                aupChanges.Add(aupChange);
            }
        }

        /// <summary>
        /// Removes the first equal entry and does nothing when there is none.
        /// </summary>
        public void RemoveAupChange(AupAirspaceChange aupChange)
        {
            int index = aupChanges.IndexOf(aupChange);
            if (index != -1)
            {
                aupChanges.RemoveAt(index);
            }
        }

        public void EnsureHasNotam(Notam notam)
        {
            if (!notams.Contains(notam))
            {
                notams.Add(notam);
            }
        }

        public void RemoveNotam(Notam notam)
        {
            int index = notams.IndexOf(notam);
            if (index != -1)
            {
                notams.RemoveAt(index);
            }
        }
    }
}
