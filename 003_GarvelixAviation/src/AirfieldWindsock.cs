/*
 * A windsock spot on an airfield whose map label shows the wind it was last given.
 * LastDisplayedWind is set from outside. While it is null, GetNameForDisplay returns an empty
 * string; otherwise it returns the wind's ToString(true) text.
 */
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// A windsock on an airfield.
    /// </summary>
    public class AirfieldWindsock : AirfieldSpotEntity
    {
        private WindInformation lastDisplayedWind;

        public AirfieldWindsock(EarthPosition position) : base(position, AirfieldSpotEntityType.Windsock)
        {
        }

        public override string GetNameForDisplay()
        {
            return lastDisplayedWind != null ? lastDisplayedWind.ToString(true) : string.Empty;
        }

        public WindInformation LastDisplayedWind
        {
            get
            {
                return lastDisplayedWind;
            }
            set
            {
                lastDisplayedWind = value;
            }
        }
    }
}
