/*
 * Limits mapping to towns whose Importance, read as a byte, is 5 or less. MapEntities builds a
 * filtered copy and stores it in mappedTowns under the incoming list, so UnmapEntities can give
 * the base class the same filtered list it mapped. GetTownsForVirtualRadar applies the same cutoff
 * to each town the manager enumerates.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
	public class TownManager : PositionEntityManager<Town>
	{
		private ConcurrentDictionary<IReadOnlyList<Town>, IReadOnlyList<Town>> mappedTowns;

		public TownManager(MapDataManager entityLoader)
            : base(entityLoader)
		{
			mappedTowns = new ConcurrentDictionary<IReadOnlyList<Town>, IReadOnlyList<Town>>();
		}

		public IEnumerable<Town> GetTownsForVirtualRadar()
		{
            int threshold = 5;
            foreach (Town town in this)
            {
                if ((byte)town.Importance <= threshold)
                    yield return town;
            }
		}

		private static IReadOnlyList<Town> GetTownsToMap(IReadOnlyList<Town> allTowns)
		{
			List<Town> result = new List<Town>(allTowns);
			result.RemoveAll(new Predicate<Town>((t) => { return (byte)t.Importance > 5; }));
			return result;
		}

		protected override bool MapEntities(IReadOnlyList<Town> towns)
		{
			var towns2 = GetTownsToMap(towns);
			mappedTowns[towns] = towns2;
			return base.MapEntities(towns2);
		}

		protected override bool UnmapEntities(IReadOnlyList<Town> towns)
		{
			IReadOnlyList<Town> value;
			mappedTowns.TryRemove(towns, out value);
			return base.UnmapEntities(value);
		}
	}
}
