/*
 * Adds spatial queries over the managed spot entities: everything within a radius, an exact
 * position match, and the nearest entity. Each query walks the whole collection through the locked
 * enumerator. SphereRegion's IsInside serves as a quick filter, and the great-circle distance
 * makes the final decision.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
    public class PositionEntityManager<T> : EntityManager<T> where T : SpotEntity
    {
        public PositionEntityManager(MapDataManager mapData)
            : base(mapData)
        {

        }

        public IEnumerable<T> FindWithin(EarthPosition centerPoint, double radius)
        {
            return this.FindWithin(centerPoint, radius, null);
        }

        /// <summary>
        /// The radius check is inclusive, so with radius 10 an entity at distance 10 is returned.
        /// Results are copied into a list, so the caller reads them without holding the lock.
        /// </summary>
        public IEnumerable<T> FindWithin(EarthPosition centerPoint, double radius, IsSuitableDelegate suitable)
        {
            List<T> entities = new List<T>();            

            SphereRegion region = new SphereRegion(centerPoint, radius);

            foreach (T entity in this)
            {
                if (entity.IsInside(region))
                {
                    if (suitable == null || suitable(entity))
                    {
                        double distance = GreatCircle.CalculateDistance(centerPoint, entity.Position);

                        if (distance <= radius)
                        {
                            entities.Add(entity);
                        }
                    }
                }
            }

            return entities;
        }

        /// <summary>
        /// Returns the first entity whose Position compares equal with ==, or null if none does.
        /// </summary>
        public T FindAt(EarthPosition position)
        {
            foreach (T entity in this)
            {
                if (entity.Position == position)
                {
                    return entity;
                }
            }

            return null;
        }

        public T FindNearest(EarthPosition position)
        {
            return this.FindNearest(position, Double.NaN);
        }

        public T FindNearest(EarthPosition position, double maximumRadius)
        {
            return this.FindNearest(position, maximumRadius, null);
        }

        /// <summary>
        /// NaN means no limit: the region is empty and every suitable entity competes. Otherwise
        /// the limit is exclusive, so with radius 10 an entity at distance 10 is skipped. On a tie,
        /// the first entity found wins, and null is returned if none qualifies.
        /// </summary>
        public T FindNearest(EarthPosition position, double maximumRadius, IsSuitableDelegate suitable)
        {
            double smallestDistance = Double.MaxValue;

            T nearest = null;

            SphereRegion region = Double.IsNaN(maximumRadius) ? SphereRegion.Empty : new SphereRegion(position, maximumRadius);

            foreach (T entity in this)
            {
                if (suitable == null || suitable(entity))
                {
                    if (region.IsEmpty || entity.IsInside(region))
                    {
                        double distance = GreatCircle.CalculateDistance(position, entity.Position);

                        if (Double.IsNaN(maximumRadius) || distance < maximumRadius)
                        {
                            if (distance < smallestDistance)
                            {
                                smallestDistance = distance;

                                nearest = entity;
                            }
                        }
                    }
                }
            }

            return nearest;
        }

        public delegate bool IsSuitableDelegate(T candidate);
    }
}
