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

        /// <summary>
        /// Finds the RNav station (DME or TACAN) nearest the position, and the magnetic bearing and
        /// distance of the position from it. With no such station, radioAid is null and the bearing
        /// and distance are NaN.
        /// </summary>
        public void GetRNavRadioAid(EarthPosition position, out RadioAid radioAid, out double heading, out double distance)
        {
            double closest = double.MaxValue;
            radioAid = null;
            foreach (RadioAid ra in this)
            {
                if (ra.Type == RadioAidType.Dme || ra.Type == RadioAidType.Tacan)
                {
                    double distanceToStation = GreatCircle.CalculateDistance(position, ra.Position);
                    if (distanceToStation < closest)
                    {
                        closest = distanceToStation;
                        radioAid = ra;
                    }
                }
            }

            heading = double.NaN;
            distance = double.NaN;
            if (radioAid != null)
            {
                heading = BearingUtilities.Normalize(GreatCircle.CalculateHeading(radioAid.Position, position) - radioAid.MagneticDeclination);
                distance = GreatCircle.CalculateDistance(radioAid.Position, position);
            }
        }
    }
}
