/*
 * Holds a named airfield pavement as a multi-point geometry with its runway surface type, with all
 * three set once at construction.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    public class AirfieldPavementEntity : GeometryEntity
    {
        string name;
        RunwaySurfaceType surfaceType;

        /// <summary>
        /// The geometry goes to the base class, and the name is kept unchecked.
        /// </summary>
        public AirfieldPavementEntity(string name, MultiplePointsGeometry geometry, RunwaySurfaceType surfaceType): base(geometry)
        {
            this.name = name;
            this.surfaceType = surfaceType;
        }

        public override string Name
        {
            get { return name; }
        }

        public RunwaySurfaceType SurfaceType
        {
            get { return surfaceType; }
        }
   }
}
