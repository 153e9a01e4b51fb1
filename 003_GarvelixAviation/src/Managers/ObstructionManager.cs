/*
 * Holds obstruction entities and finds the highest one inside a region by scanning every
 * obstruction.
 */
using System;
using System.Linq;
using Garvelix.Mapping.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
    public class ObstructionManager : PositionEntityManager<Obstruction>
    {
        public ObstructionManager(MapDataManager entityLoader)
            : base(entityLoader)
        {
        }

        public Obstruction GetHighestObstruction(SphereRegion region)
        {
            Obstruction highest = null;
            // Starting at 0 means an obstruction at altitude 0 or below is never returned, and
            // null comes back when none qualifies; on a tie the first one found is kept.
            int greatestAltitude = 0;

            foreach (Obstruction obstruction in this)
            {
                if (obstruction.Altitude > greatestAltitude)
                {
                    if (region.Contains(obstruction.Position))
                    {
                        greatestAltitude = obstruction.Altitude;
                        highest = obstruction;
                    }
                }
            }

            return highest;
        }
    }
}
