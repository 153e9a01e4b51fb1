using System.Collections.Generic;
using Garvelix.Mapping.Managers;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
    public class RadioAidManager : PositionEntityManager<RadioAid>
    {
        public RadioAidManager(MapDataManager entityLoader)
            : base(entityLoader)
        {
        }

        public IList<RadioAid> Find(string identifier)
        {
            // All aids with the identifier are returned, because identifiers are not unique. An
            // empty list means no match.
            List<RadioAid> list = new List<RadioAid>();

            foreach (RadioAid aid in this)
            {
                // Matching is exact and case-sensitive.
                if (aid.Identifier == identifier)
                    list.Add(aid);
            }

            return list;
        }
    }
}
