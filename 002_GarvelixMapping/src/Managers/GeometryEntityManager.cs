/*
 * Keeps a list of entities under a private lock and mirrors every added or removed batch into an
 * optional MapDataManager. Afterwards it raises EntitiesChanged and then calls a virtual hook.
 * Single-entity Add and Remove wrap the entity in a one-element array, so they share the batch
 * paths. RemoveRange first tries to cut out a contiguous run in one call and otherwise removes
 * items one by one. Enumeration is handed to SafeEnumerator together with the same lock object.
 * The packaged subclass feeds a package's Entities into these batch methods.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Mapping.Managers
{
	public class GeometryEntityManager<T> : IEnumerable<T>, System.Collections.IEnumerable where T : Entity
	{
		MapDataManager dataManager;
				
		/// <summary>
		/// Guards items during changes; the same object is passed to each SafeEnumerator created
		/// below.
		/// </summary>
		object sync;
		List<T> items;
		
		public GeometryEntityManager(MapDataManager dataManager)
		{
			this.dataManager = dataManager;
			this.items = new List<T>();
			this.sync = new object();
		}
		
		public event EventHandler EntitiesChanged;
		protected virtual void OnEntitiesChanged(EventArgs e)
		{
			if(EntitiesChanged != null)
				EntitiesChanged(this, e);
		}

		public void Add(T entity)
		{
			this.AddRange(new T[] { entity });
		}

		public void AddRange(IEnumerable<T> entities)
		{
			lock (this.sync)
			{
				this.items.AddRange(entities);
			}

			// Mapping, the event and the hook all run after the lock is released, in this order:
			// data manager, then listeners, then the subclass hook.
			MapEntities(entities);
			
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

			// Only an actual T[] is passed straight through; any other sequence, such as a
			// List<T>, is copied into a new array and logged as "slow".
			T[] a = entities as T[];
			if (a != null)
				dataManager.AddEntities(a);
			else
			{
				Console.WriteLine("slow: " + this.GetType().Name);
				dataManager.AddEntities(new List<T>(entities).ToArray());
			}
		}

		public void Remove(T entity)
		{
			this.RemoveRange(new T[] { entity });
		}

		public void RemoveRange(IEnumerable<T> entities)
		{
			lock (this.sync)
			{
				List<T> list = entities as List<T>;
				T[] array = entities as T[];

				bool success = false;
				if (list != null && list.Count > 0)
				{
					int index = this.items.IndexOf(list[0]);
					int last = this.items.IndexOf(list[list.Count - 1]);

					// The fast path needs the first and last entities found exactly Count-1
					// positions apart, with MatchesRun confirming every element between them. For
					// example, with items [a,b,c,d] and batch [b,c], index is 1 and last is 2 =
					// 1+2-1, so RemoveRange(1,2) runs.
					if (index != -1 && last != -1 && last == index + list.Count - 1 && MatchesRun(index, list))
					{
						this.items.RemoveRange(index, list.Count);

						// Fast
						success = true;
					}
				}
				else if (array != null && array.Length > 0)
				{
					int index = this.items.IndexOf(array[0]);
					int last = this.items.IndexOf(array[array.Length - 1]);

					if (index != -1 && last != -1 && last == index + array.Length - 1 && MatchesRun(index, array))
					{
						this.items.RemoveRange(index, array.Length);

						// Fast
						success = true;
					}
				}

				// Each List.Remove drops only the first equal occurrence, and entities that are
				// not present are skipped without error.
				if (!success)
				{
					// Slow
					foreach (T entity in entities)
					{
						this.items.Remove(entity);
					}
				}
			}

			// The whole batch is unmapped, including entities that were not in the list.
			UnmapEntities(entities);
			
			this.OnEntitiesChanged(System.EventArgs.Empty);

			this.EntitiesRemoved(entities);
		}
		
		/// <summary>
		/// The caller has already found the last entity, so index + batch.Count stays within items;
		/// comparison uses T's default equality.
		/// </summary>
		private bool MatchesRun(int index, IList<T> batch)
		{
			for (int i = 0; i < batch.Count; i++)
				if (!EqualityComparer<T>.Default.Equals(this.items[index + i], batch[i]))
					return false;
			return true;
		}

		protected virtual void EntitiesRemoved(IEnumerable<T> entities)
		{
		}
		
		protected virtual void UnmapEntities(IEnumerable<T> entities)
		{
			if (dataManager == null)
				return;

			T[] a = entities as T[];
			if (a != null)
				dataManager.RemoveEntities(a);
			else
			{
				Console.WriteLine("slow: " + this.GetType().Name);
				dataManager.RemoveEntities(new List<T>(entities).ToArray());
			}
		}

		#region IEnumerable<T> Members

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return new SafeEnumerator<T>(this.items, this.sync);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new SafeEnumerator<T>(this.items, this.sync);
		}

		#endregion
	}

	public class PackagedGeometryEntityManager<T> : GeometryEntityManager<T> where T : GeometryEntity
	{
		List<EntityPackage<T>> packages;

		public PackagedGeometryEntityManager(MapDataManager dataManager)
			: base(dataManager)
		{
			this.packages = new List<EntityPackage<T>>();
		}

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
