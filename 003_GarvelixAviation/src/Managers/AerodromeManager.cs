/*
 * Keeps an index of aerodromes by ICAO code in step with the positioned-entity collection held by
 * the base manager. The add and remove hooks let the base class update first. They then adjust the
 * dictionary under sync, and FindByIcao reads it under the same lock.
 */
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using System.Collections.Generic;

namespace Garvelix.Aviation.Managers
{
	public class AerodromeManager : PositionEntityManager<Aerodrome>
	{
		/// <summary>
		/// Aerodromes whose IcaoEntity is null are left out of this index. When two aerodromes
		/// share a code, the one added last is kept.
		/// </summary>
		Dictionary<IcaoEntity, Aerodrome> aerodromesByIcao;

		public AerodromeManager(MapDataManager entityLoader)
			: base(entityLoader)
		{
			aerodromesByIcao = new Dictionary<IcaoEntity, Aerodrome>();
		}

		object sync = new object();
		protected override void EntitiesAdded(IReadOnlyList<Aerodrome> entities)
		{
			base.EntitiesAdded(entities);
			lock (sync)
			{
				foreach (Aerodrome aerodrome in entities)
				{
					if (aerodrome.IcaoEntity != null)
						aerodromesByIcao[aerodrome.IcaoEntity] = aerodrome;
				}
			}
		}

		protected override void EntitiesRemoved(IReadOnlyList<Aerodrome> entities)
		{
			base.EntitiesRemoved(entities);
			lock (sync)
			{
				foreach (Aerodrome aerodrome in entities)
				{
					if (aerodrome.IcaoEntity != null && aerodromesByIcao.ContainsKey(aerodrome.IcaoEntity))
						aerodromesByIcao.Remove(aerodrome.IcaoEntity);
				}
			}
		}

		/// <summary>
		/// A null code throws ArgumentNullException from the dictionary rather than returning null.
		/// </summary>
		public Aerodrome FindByIcao(IcaoEntity icao)
		{
			lock (sync)
			{
				Aerodrome result;
				if (aerodromesByIcao.TryGetValue(icao, out result))
					return result;
				return null;
			}
		}
	}
}
