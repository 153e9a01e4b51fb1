/*
 * Holds radio aids; Find scans them all and returns a new list of those whose identifier equals
 * the given string exactly, which is empty when none match.
 */
namespace Garvelix.Aviation.Managers
{
	using System.Collections.Generic;
	using Garvelix.Mapping.Managers;

	public class RadioAidManager : PositionEntityManager<RadioAid>
	{
		public RadioAidManager(MapDataManager entityLoader)
			: base(entityLoader)
		{
		}
		
		public IList<RadioAid> Find(string identifier)
		{
			List<RadioAid> radioAids = new List<RadioAid>();

			foreach (RadioAid ra in this)
			{
				if (ra.Identifier == identifier)
				{
					radioAids.Add(ra);
				}
			}

			return radioAids;
		}
	}
}
