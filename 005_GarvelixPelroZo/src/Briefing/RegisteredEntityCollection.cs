/*
 * Keeps two registration lists of entities, permanent and temporary, and raises EntitiesAdded only
 * for entities that were in neither list before a change. An entity in both lists counts once in
 * AllRegisteredEntities. BeginChanges and EndChanges can be nested; while any level is open,
 * additions are collected and reported in one event when the outermost EndChanges runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvelix.PelroZo.Briefing
{
	internal class RegisteredEntityCollection<T>
	{
		private List<T> permanentEntities;
		private List<T> temporaryEntities;
		private int changeLevel;
		private List<T> pendingEntitiesAdded;

		public event EventHandler<EntitiesAddedEventArgs<T>> EntitiesAdded;

		public RegisteredEntityCollection()
		{
			permanentEntities = new List<T>();
			temporaryEntities = new List<T>();
			pendingEntitiesAdded = new List<T>();
		}

		public bool HasEntities { get { return permanentEntities.Count != 0 || temporaryEntities.Count != 0; } }

		/// <summary>
		/// Yields straight from the live list rather than a copy, so changing the permanent set
		/// while enumerating makes List&lt;T&gt; throw.
		/// </summary>
		public IEnumerable<T> PermanentEntities
		{
			get
			{
				foreach (T entity in permanentEntities)
					yield return entity;
			}
		}

		public IEnumerable<T> AllRegisteredEntities
		{
			get
			{
				foreach (T entity in permanentEntities)
					yield return entity;
				// Temporary entries that are already permanent are skipped; duplicates within the
				// temporary list are not.
				foreach (T entity in temporaryEntities)
					if (!permanentEntities.Contains(entity))
						yield return entity;
			}
		}

		protected virtual void OnEntitiesAdded(EntitiesAddedEventArgs<T> e)
		{
			if (EntitiesAdded != null)
				EntitiesAdded(this, e);
		}

		public bool IsEntityPermanentlyRegistered(T entity)
		{
			return permanentEntities.Contains(entity);
		}

		public bool IsEntityTemporarilyRegistered(T entity)
		{
			return temporaryEntities.Contains(entity);
		}

		public bool IsEntityRegistered(T entity)
		{
			return IsEntityPermanentlyRegistered(entity) || IsEntityTemporarilyRegistered(entity);
		}

		/// <summary>
		/// The input is enumerated twice, once to find new entities and once to store them, so
		/// "new" means absent from both lists before the replacement. Entities dropped by the
		/// replacement raise no event, and an entity repeated in the input is reported twice.
		/// </summary>
		public void SetPermanentEntities(IEnumerable<T> entities)
		{
			List<T> newEntities = new List<T>();
			foreach (T entity in entities)
			{
				if (!IsEntityRegistered(entity))
					newEntities.Add(entity);
			}
			permanentEntities.Clear();
			permanentEntities.AddRange(entities);
			if (newEntities.Count != 0)
				NotifyEntitiesAdded(newEntities);
		}

		public void SetTemporaryEntities(IEnumerable<T> entities)
		{
			List<T> newEntities = new List<T>();
			foreach (T entity in entities)
			{
				if (!IsEntityRegistered(entity))
					newEntities.Add(entity);
			}
			temporaryEntities.Clear();
			temporaryEntities.AddRange(entities);
			if (newEntities.Count != 0)
				NotifyEntitiesAdded(newEntities);
		}

		/// <summary>
		/// Adds one entity unless it is already permanent, and reports it only if it was not
		/// temporary either.
		/// </summary>
		public void AddEntityPermanently(T entity)
		{
			if (IsEntityPermanentlyRegistered(entity))
				return;
			permanentEntities.Add(entity);
			if (IsEntityTemporarilyRegistered(entity))
				return;
			NotifyEntityAdded(entity);
		}

		public void BeginChanges()
		{
			changeLevel++;
		}

		/// <summary>
		/// Pending additions fire once the count returns to zero, as a single event with everything
		/// collected.
		/// </summary>
		public void EndChanges()
		{
			changeLevel--;
			if (changeLevel == 0 && pendingEntitiesAdded.Count != 0)
			{
				T[] entities = pendingEntitiesAdded.ToArray();
				pendingEntitiesAdded.Clear();
				OnEntitiesAdded(new EntitiesAddedEventArgs<T>(entities));
			}
		}

		private void NotifyEntityAdded(T entity)
		{
			if (changeLevel == 0)
				OnEntitiesAdded(new EntitiesAddedEventArgs<T>(new T[] { entity }));
			else
				pendingEntitiesAdded.Add(entity);
		}

		private void NotifyEntitiesAdded(List<T> entities)
		{
			if (changeLevel == 0)
				OnEntitiesAdded(new EntitiesAddedEventArgs<T>(entities));
			else
				pendingEntitiesAdded.AddRange(entities);
		}
	}

	internal class EntitiesAddedEventArgs<T> : EventArgs
	{
		private IEnumerable<T> entities;

		public EntitiesAddedEventArgs(IEnumerable<T> entities)
		{
			this.entities = entities;
		}

		public IEnumerable<T> Entities { get { return entities; } }
	}
}
