/*
 * Base for points of interest on an airfield. It adds an entity type, fixed at construction, to
 * SpotEntity and places such entities on map layer 110 unless a subclass overrides MapLayer.
 */
using Garvelix.Mapping;
using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// A point of interest on an airport.
	/// </summary>
	public class AirfieldSpotEntity : SpotEntity
	{
        private AirfieldSpotEntityType type;

        public AirfieldSpotEntity(EarthPosition position, AirfieldSpotEntityType type) : base(position)
        {
            this.type = type;
        }

        public AirfieldSpotEntityType Type
        {
            get
            {
                return type;
            }
        }

        public override int MapLayer
        {
            get
            {
                return 110;
            }
        }
    }
}
