/*
 * Records a geometry entity, such as airspace, that lies along a route: where its extent starts
 * along the route, where it ends, whether it reaches past the route's end, and the penetrations
 * inside it. The start is fixed and checked at construction. The end values and Penetrations are
 * filled in afterwards through public setters and the public field.
 */
using Garvelix.Mapping;
using System;

namespace Garvelix.Aviation
{
    public class PassedGeometryEntity<T> where T : GeometryEntity
    {
        /// <summary>
        /// Accepts EarthPosition.Unknown as a start position; any other position must be valid. The
        /// entity must not be null and the distance must not be NaN.
        /// </summary>
        public PassedGeometryEntity(T airspace, double beginsDistance, EarthPosition beginsPosition)
        {
            if (beginsPosition != EarthPosition.Unknown && !EarthPosition.IsValid(beginsPosition))
                throw new ArgumentException("beginsPosition");
            if (airspace == null)
                throw new ArgumentNullException("airspace");
            if (double.IsNaN(beginsDistance))
                throw new ArgumentException("beginsDistance");

            this.airspace = airspace;
            this.beginsDistance = beginsDistance;
            this.beginsPosition = beginsPosition;
        }

        public override string ToString()
        {
            return this.airspace.ToString();
        }

        /// <summary>
        /// True only when Penetrations has been set and holds at least one entry. A null array and
        /// an empty array both count as not penetrated.
        /// </summary>
        public bool Penetrated
        {
            get { return Penetrations != null && Penetrations.Length > 0; }
        }

        public T Airspace { get { return this.airspace; } }

        public double BeginsDistance { get { return this.beginsDistance; } }

        public EarthPosition BeginsPosition { get { return this.beginsPosition; } }

        public double EndsDistance { get { return this.endsDistance; } set { this.endsDistance = value; } }

        public bool EndsAfterRouteFinishes { get { return endsAfterRouteFinishes; } set { this.endsAfterRouteFinishes = value; } }

        /// <summary>
        /// A public field with no checks; it stays null until something assigns it.
        /// </summary>
        public PassedEntityPenetration[] Penetrations;

        #region Fields

        private T airspace;

        private EarthPosition beginsPosition;
        private double beginsDistance;

        private double endsDistance;
        private bool endsAfterRouteFinishes;

        #endregion

    }
}
