/*
 * Plain holder for a penetration calculation's parameters and results. The constructor sets
 * nothing, so every property is null until the producer assigns it.
 */
using Garvelix.Aviation;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    public class PenetrationCalculationResults
    {
        public PenetrationCalculationResults()
        {
        }

        public PenetrationCalculationParameters Parameters { get; set; }

        public IList<PassedGeometryEntity<AirspaceEntity>> GeometryEntityResults { get; set; }

        public IList<PassedPositionedEntity> SpotEntityResults { get; set; }

        public float[] Msa { get; set; }

        public EnrouteElevationEntry[][] EnrouteElevations { get; set; }

    }
}
