/*
 * Holds spot entities in a list and mirrors adds and removes into a required MapDataManager, in
 * the same order as the geometry manager: list, data manager, EntitiesChanged, hook. The lock is
 * public here. In RemoveRange only the list mutation is locked, while the IndexOf and MatchesRun
 * search runs outside the lock. Enumeration returns the list's own enumerator. The spatial queries
 * scan every item, first cutting a bounding region from four great-circle points and then applying
 * an exact distance test.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
	public class SpotEntityManager<T> : IEnumerable<T> where T : SpotEntity
	{
		MapDataManager dataManager;
				
		List<T> items;
		
		public SpotEntityManager(MapDataManager dataManager)
		{
			// Null is rejected here, so dataManager is set for the object's whole lifetime.
			if (dataManager == null)
				throw new ArgumentNullException("dataManager");
			
			this.dataManager = dataManager;
			this.items = new List<T>();
		}
		
		protected MapDataManager MapDataManager { get { return this.dataManager; } }
		
		public int Count { get { return this.items.Count; }}

		public T[] ToArray() { return this.items.ToArray(); }
		
		/// <summary>
		/// Returns the backing list itself, so edits made through it skip the lock, the data
		/// manager and EntitiesChanged.
		/// </summary>
		public IList<T> Items { get { return this.items; } }
	
		public bool Contains(T item) { return this.items.Contains(item); }
	
		public event EventHandler EntitiesChanged;
		protected virtual void OnEntitiesChanged(EventArgs e)
		{
			if(EntitiesChanged != null)
				EntitiesChanged(this, e);
		}
		
		/// <summary>
		/// Public, so callers can hold it around their own reads of Items.
		/// </summary>
		public object SyncLock = new object();
		
		public void Add(T entity)
		{
			this.AddRange(new T[] { entity });
		}
		
		public void AddRange(IEnumerable<T> entities)
		{
			lock (this.SyncLock)
			{
				this.items.AddRange(entities);
			}

			this.MapEntities(entities);
			
			this.OnEntitiesChanged(System.EventArgs.Empty);
			
			this.EntitiesAdded(entities);
		}
		
		protected virtual void EntitiesAdded(IEnumerable<T> entities)
		{
		}

		protected virtual void MapEntities(IEnumerable<T> entities)
		{
			if (dataManager == null)
				return;

			T[] a = entities as T[];
			if (a != null)
				dataManager.AddEntities(a);
			else
				dataManager.AddEntities(new List<T>(entities).ToArray());
		}

		/// <summary>
		/// The snapshot array matches items in order, so with no duplicates the fast path removes
		/// everything as RemoveRange(0, Count). When the list is empty, nothing is removed, but the
		/// data manager is still called with an empty array and EntitiesChanged is still raised.
		/// </summary>
		public void Clear()
		{
			T[] a = this.items.ToArray();
			this.RemoveRange(a);
		}
		
		public void Remove(T entity)
		{
			this.RemoveRange(new T[] { entity });
		}
		
		public void RemoveRange(IEnumerable<T> entities)
		{
			List<T> list = entities as List<T>;
			T[] array = entities as T[];

			bool success = false;
			if (list != null && list.Count > 0)
			{
				int index = this.items.IndexOf(list[0]);
				int last = this.items.IndexOf(list[list.Count - 1]);
				
				// The search runs before the lock is taken; the lock covers only the removal
				// itself.
				if (index != -1 && last != -1 && last == index + list.Count - 1 && this.MatchesRun(index, list))
				{
					lock (this.SyncLock)
					{
						this.items.RemoveRange(index, list.Count);
					}

					// Fast
					success = true;
				}
			}
			else if (array != null && array.Length > 0)
			{
				int index = this.items.IndexOf(array[0]);
				int last = this.items.IndexOf(array[array.Length - 1]);
				
				if (index != -1 && last != -1 && last == index + array.Length - 1 && this.MatchesRun(index, array))
				{
					lock (this.SyncLock)
					{
						this.items.RemoveRange(index, array.Length);
					}
					
					// Fast
					success = true;
				}
			}
				
			if (!success)
			{
				// Slow
				lock (this.SyncLock)
				{
					foreach (T entity in entities)
					{
						this.items.Remove(entity);
					}
				}

			}
			
			this.UnmapEntities(entities);

			this.OnEntitiesChanged(System.EventArgs.Empty);
			
			this.EntitiesRemoved(entities);
		}
		
		protected virtual void EntitiesRemoved(IEnumerable<T> entities)
		{
		}

		private bool MatchesRun(int index, IList<T> batch)
		{
			for (int i = 0; i < batch.Count; i++)
			{
				if (!EqualityComparer<T>.Default.Equals(this.items[index + i], batch[i]))
					return false;
			}
			return true;
		}

		protected virtual void UnmapEntities(IEnumerable<T> entities)
		{
			if (dataManager == null)
				return;

			T[] a = entities as T[];
			if (a != null)
				dataManager.RemoveEntities(a);
			else
				dataManager.RemoveEntities(new List<T>(entities).ToArray());
		}
		
		public IEnumerable<T> FindWithin(EarthPosition centerPoint, double radius)
		{
			List<T> foundList = new List<T>();

			// Arguments are, in order, the longitudes at bearings 270 and 90 and the latitudes at
			// bearings 0 and 180, each taken radius away from centerPoint.
			EarthClippingRegion region
				= new EarthClippingRegion(
					GreatCircle.CalculatePosition(centerPoint, 270, radius).LongitudeInDegrees,
					GreatCircle.CalculatePosition(centerPoint, 0, radius).LatitudeInDegrees,
					GreatCircle.CalculatePosition(centerPoint, 90, radius).LongitudeInDegrees,
					GreatCircle.CalculatePosition(centerPoint, 180, radius).LatitudeInDegrees);
		
			foreach (T entity in this.items)
			{
				// The constructor rejects null, so this prefilter runs for every entity.
				if (this.MapDataManager != null)
				{
					if (!entity.IsInside(region))
						continue;
				}

				// The bound is inclusive: an entity exactly radius away is returned.
				if (GreatCircle.CalculateDistance(centerPoint, entity.Position) <= radius)
					foundList.Add(entity);
			}
			
			return foundList;
		}

		public T FindAt(EarthPosition position)
		{
			foreach (T entity in this.items)
			{
				// Returns the first match in list order, or null if nothing matches.
				if (entity.Position == position)
					return entity;
			}
		
			return null;
		}

		public T FindNearest(EarthPosition position)
		{
			// NaN stands for "no limit": no region is built, the distance cap is skipped, and
			// every item is compared.
			return this.FindNearest(position, double.NaN);
		}
		
		public T FindNearest(EarthPosition position, double maximumRadius)
		{
			double nearestDist = double.MaxValue;
			T nearestEntity = null;
		
			EarthClippingRegion region
				= double.IsNaN(maximumRadius) 
				? null 
				: new EarthClippingRegion(
					GreatCircle.CalculatePosition(position, 270, maximumRadius).LongitudeInDegrees,
					GreatCircle.CalculatePosition(position, 0, maximumRadius).LatitudeInDegrees,
					GreatCircle.CalculatePosition(position, 90, maximumRadius).LongitudeInDegrees,
					GreatCircle.CalculatePosition(position, 180, maximumRadius).LatitudeInDegrees);
		
			foreach (T entity in this.items)
			{
				if (region != null && !entity.IsInside(region))
					continue;
			
				double dist = GreatCircle.CalculateDistance(position, entity.Position);
				// The distance is checked only when a radius was given, and an entity exactly at
				// maximumRadius still qualifies.
				if (region != null && dist > maximumRadius)
					continue;
				
				// Strict less-than keeps the earliest item on a tie; with no items, or none within
				// the radius, the result is null.
				if (dist < nearestDist)
				{
					nearestDist = dist;
					nearestEntity = entity;
				}
			}
			
			return nearestEntity;
		}

		#region IEnumerable<T> Members

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			// No lock is taken here; List<T>'s enumerator throws InvalidOperationException if the
			// list changes during enumeration.
			return this.items.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		#endregion
	}

	public class PackagedSpotEntityManager<T> : SpotEntityManager<T> where T : SpotEntity
	{
		List<EntityPackage<T>> packages;

		public PackagedSpotEntityManager(MapDataManager dataManager)
			: base(dataManager)
		{
			this.packages = new List<EntityPackage<T>>();
		}

		/// <summary>
		/// Any package.Entities that is not a T[] is copied by MapEntities before it reaches the
		/// data manager.
		/// </summary>
		public void Add(EntityPackage<T> package)
		{
			this.AddRange(package.Entities);
		}
		
		public void Remove(EntityPackage<T> package)
		{
			this.RemoveRange(package.Entities);
		}
	}
}
