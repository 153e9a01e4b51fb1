/*
 * Records one stretch where a route goes inside an entity: the position and route distance where
 * it entered, the altitude band at that point and, once known, the distance where it left.
 * Everything except the exit distance is fixed at construction.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class PassedEntityPenetration
    {
        public PassedEntityPenetration(EarthPosition enteredPosition, double enteredDistance, double penetrationPointLowerAltitude, double penetrationPointUpperAltitude)
        {
            this.enteredPosition = enteredPosition;
            this.enteredDistance = enteredDistance;
            this.penetrationPointLowerAltitude = penetrationPointLowerAltitude;
            this.penetrationPointUpperAltitude = penetrationPointUpperAltitude;
        }

        /// <summary>
        /// Called from within the assembly when the route leaves the entity. Until then
        /// ExitedDistance reads 0, the default for a double.
        /// </summary>
        internal void Finish(double exitedDistance)
        {
            this.exitedDistance = exitedDistance;
        }

        public EarthPosition EnteredPosition { get { return this.enteredPosition; } }

        public double EnteredDistance { get { return this.enteredDistance; } }

        public double ExitedDistance { get { return this.exitedDistance; } }

        /// <summary>
        /// Both altitude bounds are returned exactly as passed to the constructor, with no check on
        /// their order.
        /// </summary>
        public double PenetrationPointLowerAltitude { get { return this.penetrationPointLowerAltitude; } }

        public double PenetrationPointUpperAltitude { get { return this.penetrationPointUpperAltitude; } }

        private double enteredDistance;
        private double exitedDistance;
        private double penetrationPointLowerAltitude;
        private double penetrationPointUpperAltitude;
        private EarthPosition enteredPosition;
    }
}
