/*
 * Holds the record of a point entity found near a route: how far along the route it lies, how far
 * off the track, which side it passes on, the passing point and whether it is flagged as a danger.
 * The constructor stores every value as given without checks, and each property only reads it
 * back.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class PassedPositionedEntity
    {
        public PassedPositionedEntity(SpotEntity entity, double distanceAlongRoute, double distanceFromTrack, PassingSide passingSide, EarthPosition passingPoint, bool danger)
        {
            this.entity = entity;
            this.distanceAlongRoute = distanceAlongRoute;
            this.distanceFromTrack = distanceFromTrack;
            this.passingSide = passingSide;
            this.passingPoint = passingPoint;
            this.danger = danger;
        }

        public EarthPosition PassingPoint { get { return this.passingPoint; } }
        public bool Danger { get { return this.danger; } }
        public PassingSide PassingSide { get { return this.passingSide; } }

        public SpotEntity Entity { get { return this.entity; } }

        public double DistanceFromTrack { get { return this.distanceFromTrack; } }

        public double DistanceAlongRoute { get { return this.distanceAlongRoute; } }

        private SpotEntity entity;
        private double distanceAlongRoute;
        private double distanceFromTrack;
        private PassingSide passingSide;
        private bool danger;
        private EarthPosition passingPoint;

    }
}
