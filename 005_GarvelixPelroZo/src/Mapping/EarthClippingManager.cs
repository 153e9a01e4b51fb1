using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Finds the mapped entities that touch a region of the Earth, in map layer order. The last
	/// answer is kept until the region or the mapped entities change, so that an overlay asking
	/// again for the same view does not walk every entity again.
	/// </summary>
	internal class EarthClippingManager : IDisposable
	{
		MapDataManager mapData;
		object sync = new object();
		SphereRegion lastRegion;
		List<Entity> lastEntities;

		public EarthClippingManager(MapDataManager mapData)
		{
			this.mapData = mapData;
			mapData.MappedEntitiesChanged += OnMappedEntitiesChanged;
		}

		void OnMappedEntitiesChanged(object sender, EventArgs e)
		{
			lock (sync)
				lastEntities = null;
		}

		/// <summary>
		/// The entities inside the region; the caller culls them for scale and detail size.
		/// </summary>
		public IEnumerable<Entity> GetEntities(SphereRegion clippingRegion, double scale, float smallestDetailSizePixels, float smallestDetailSizeNm)
		{
			lock (sync)
			{
				if (lastEntities != null && lastRegion == clippingRegion)
					return lastEntities;

				var entities = new List<Entity>();
				foreach (Entity entity in mapData.MappedEntities)
				{
					if (entity.IsInside(clippingRegion))
						entities.Add(entity);
				}

				lastRegion = clippingRegion;
				lastEntities = entities;
				return entities;
			}
		}

		public void Dispose()
		{
			mapData.MappedEntitiesChanged -= OnMappedEntitiesChanged;
			lock (sync)
				lastEntities = null;
		}
	}
}
