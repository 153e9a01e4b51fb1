/*
 * An airfield spot entity carrying a free text string that is fixed at construction and exposed
 * read-only through Text, with no parsing applied. The static helper builds one typed as a
 * helicopter landing area.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// An airfield spot entity that has text.
    /// </summary>
    public class AirfieldNamedSpotEntity : AirfieldSpotEntity, IAirfieldDetailText
    {
        private string text;

        public AirfieldNamedSpotEntity(EarthPosition position, AirfieldSpotEntityType type, string text)
            : base(position, type)
        {
            this.text = text;
        }

        public string Text
        {
            get
            {
                return text;
            }
        }

        public static AirfieldNamedSpotEntity CreateHelicopterLandingArea(EarthPosition position, string text)
        {
            return new AirfieldNamedSpotEntity(position, AirfieldSpotEntityType.HelicopterLandingArea, text);
        }
    }
}
