/*
 * Abstract input to the penetration calculation: a chain of route legs with their total distance,
 * plus the airspace, spot entities and altitude-by-distance profile that subclasses supply.
 * Distances along the route add up across the legs. GetLegFromDistance and GetPosition turn such a
 * distance into a leg and a point on it. Subclasses either pass the legs to the protected
 * constructor, or start empty and assign Legs, which also recomputes TotalDistance.
 */
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvelix.Aviation
{
    public abstract class PenetrationCalculationParameters
    {
        public abstract float GetAltitude(double distance);
        public abstract IEnumerable<AirspaceEntity> InputAirspace { get; }
        public abstract IEnumerable<SpotEntity> InputSpotEntities { get; }

        /// <summary>
        /// Starts with no legs and a TotalDistance of 0, so distance lookups return null or Unknown
        /// until Legs is set.
        /// </summary>
        public PenetrationCalculationParameters()
        {
            this.routes = new CourseBase[0];
            this.CancellationToken = new CancellationToken();
        }

        /// <summary>
        /// Requires at least one leg and checks every leg's start and finish positions. The error
        /// message names the first index that fails.
        /// </summary>
        protected PenetrationCalculationParameters(CourseBase[] routes)
        {
            if (routes == null || routes.Length == 0)
                throw new ArgumentNullException();

            for (int i = 0; i < routes.Length; ++i)
            {
                CourseBase rhumbLine = routes[i];
                if (!EarthPosition.IsValid(rhumbLine.Start) ||
                    !EarthPosition.IsValid(rhumbLine.Finish))
                    throw new ArgumentException("route index " + i + " is invalid");
            }

            this.routes = routes;
            this.CancellationToken = new CancellationToken();

            this.TotalDistance = 0;
            foreach (var leg in routes)
                this.TotalDistance += leg.Distance;
        }

        /// <summary>
        /// Lazily yields obstructions, towns, aerodromes, visual and instrument reporting points,
        /// surveyed spot elevations and radio aids, in that order. The managers are read only as
        /// the caller enumerates, so what is returned is their content at that moment.
        /// </summary>
        protected static IEnumerable<SpotEntity> GetAllSpotEntities(DataManager dataManager)
        {
            foreach (Obstruction obstruction in dataManager.ObstructionManager)
                yield return obstruction;

            foreach (Town town in dataManager.WaypointManager.TownManager.GetTownsForVirtualRadar())
                yield return town;

            foreach (Aerodrome aerodrome in dataManager.WaypointManager.AerodromeManager)
                yield return aerodrome;

            foreach (VisualReportingPoint vrp in dataManager.WaypointManager.VisualReportingPointManager)
                yield return vrp;

            foreach (InstrumentReportingPoint irp in dataManager.WaypointManager.InstrumentReportingPointManager)
                yield return irp;

            foreach (SpotElevation spotElevation in dataManager.SpotElevationManager)
            {
                if (spotElevation.Type == SpotElevationType.Surveyed)
                    yield return spotElevation;
            }

            foreach (RadioAid radioAid in dataManager.WaypointManager.RadioAidManager)
                yield return radioAid;
        }

        public CancellationToken CancellationToken { get; private set; }

        /// <summary>
        /// Unions the clipping regions of all legs, starting from the first leg's region. An empty
        /// array gives a default SphereRegion.
        /// </summary>
        public static SphereRegion CreateJourneyClippingRegion(CourseBase[] routeData)
        {
            if (routeData.Length == 0)
                return new SphereRegion();

            var region = SphereRegion.Empty;
            foreach (var rhumbLine in routeData)
            {
                if (region.IsEmpty)
                    region = rhumbLine.ClippingRegion;
                else
                    region = SphereRegion.Union(region, rhumbLine.ClippingRegion);
            }

            return region;
        }

        /// <summary>
        /// Subclasses can override this to turn terrain elevation expansion off.
        /// </summary>
        public virtual bool ExpandTerrainElevations { get { return true; } }

        public CourseBase[] Routes { get { return this.routes; } }

        /// <summary>
        /// The same legs as Routes, under the name the application uses. Parameters made with the
        /// parameterless constructor set their legs here, and the total distance follows.
        /// </summary>
        public CourseBase[] Legs
        {
            get { return this.routes; }
            protected set
            {
                this.routes = value;
                this.TotalDistance = 0;
                foreach (var leg in value)
                    this.TotalDistance += leg.Distance;
            }
        }

        public double TotalDistance { get; private set; }

        /// <summary>
        /// Converts a route distance to a position using the fraction along its leg. For example,
        /// 25 on legs of 10 and 20 gives 15 / 20 = 0.75 of the second leg. Distances past the end
        /// give EarthPosition.Unknown.
        /// </summary>
        public EarthPosition GetPosition(double miles)
        {
            double distanceAlongLeg;
            var leg = GetLegFromDistance(miles, out distanceAlongLeg);
            if (leg != null)
                return leg.GetPositionAtFraction((double)distanceAlongLeg / leg.Distance);

            return EarthPosition.Unknown;
        }

        /// <summary>
        /// Walks the legs, adding their lengths as it goes. The test is &lt;=, so a distance
        /// exactly on a boundary goes to the earlier leg: 10 on legs of 10 and 20 is the end of the
        /// first leg. Beyond the total, the method returns null with NaN. A negative distance lands
        /// on the first leg with a negative offset.
        /// </summary>
        public CourseBase GetLegFromDistance(double miles, out double distanceAlongLeg)
        {
            double totalDistance = 0;

            foreach (var route in Routes)
            {
                if (miles <= totalDistance + route.Distance)
                {
                    distanceAlongLeg = miles - totalDistance;
                    return route;
                }

                totalDistance += route.Distance;
            }

            distanceAlongLeg = double.NaN;
            return null;
        }

        #region Private Fields

        private CourseBase[] routes;

        #endregion

    }
}
