/*
 * Carries one selection from a waypoint finder: a feature name, a position, and either a Waypoint
 * or an Entity, depending on which constructor built it.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.UI
{
    internal class WaypointFinderEventArgs : EventArgs
    {
        private string featureName;
        private EarthPosition position;
        private Entity entity;
        private Waypoint waypoint;

        /// <summary>
        /// The position is taken as passed in; Entity stays null.
        /// </summary>
        public WaypointFinderEventArgs(string featureName, Waypoint waypoint, EarthPosition position)
        {
            this.featureName = featureName;
            this.waypoint = waypoint;
            this.position = position;
        }

        /// <summary>
        /// The position is read from the entity's geometry at construction; Waypoint stays null.
        /// </summary>
        public WaypointFinderEventArgs(string featureName, GeometryEntity entity)
        {
            this.featureName = featureName;
            this.entity = entity;
            position = entity.Geometry.GetPosition();
        }

        /// <summary>
        /// The spot entity's own Position is stored; Waypoint stays null.
        /// </summary>
        public WaypointFinderEventArgs(string featureName, SpotEntity entity)
        {
            this.featureName = featureName;
            this.entity = entity;
            position = entity.Position;
        }

        public string FeatureName
        {
            get
            {
                return featureName;
            }
        }

        public Waypoint Waypoint
        {
            get
            {
                return waypoint;
            }
        }

        public EarthPosition Position
        {
            get
            {
                return position;
            }
        }

        public Entity Entity
        {
            get
            {
                return entity;
            }
        }

        /// <summary>
        /// Set when the selection asks for the airfield's information page rather than only its
        /// place on the map.
        /// </summary>
        public bool Information { get; set; }
    }
}
