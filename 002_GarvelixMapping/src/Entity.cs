using System;
using System.Collections.Generic;
using System.Text;

namespace Garvelix.Mapping
{
    /// <summary>
    /// Anything that is placed on the map: it has a name, a map layer, a region test and a list of
    /// information lines that describe it.
    /// </summary>
    public abstract class Entity : IDescriptiveEntity
    {
        public virtual string Name
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The layer the entity is drawn in; higher layers are drawn over lower ones.
        /// </summary>
        public virtual int MapLayer
        {
            get { return 0; }
        }

        public virtual string GetNameForDisplay()
        {
            return Name;
        }

        /// <summary>
        /// Returns true when the entity is too small or too minor to draw at this scale; the
        /// region test is made separately through IsInside.
        /// </summary>
        public virtual bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
        {
            return false;
        }

        /// <summary>
        /// Returns true if the entity touches the specified region.
        /// </summary>
        public abstract bool IsInside(SphereRegion clippingRegion);

        /// <summary>
        /// Adds the lines that describe this entity; derived classes add theirs after the base's.
        /// </summary>
        protected virtual void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
        {
        }

        public List<KeyValuePair<string, string>> GetInformation(object serviceProvider)
        {
            List<KeyValuePair<string, string>> information = new List<KeyValuePair<string, string>>();
            GetInformation(information, serviceProvider);
            return information;
        }

        public string ToString(EntityInformationFormattingType formatting)
        {
            return ToString(formatting, null);
        }

        public string ToString(EntityInformationFormattingType formatting, object serviceProvider)
        {
            return GetDescription(GetNameForDisplay(), GetInformation(serviceProvider), formatting);
        }

        /// <summary>
        /// SingleLine gives the name with the values on one line, MultipleLine the name over one
        /// "key: value" line each; any other formatting gives the name alone.
        /// </summary>
        public static string GetDescription(string name, List<KeyValuePair<string, string>> information, EntityInformationFormattingType formatting)
        {
            if ((formatting != EntityInformationFormattingType.SingleLine && formatting != EntityInformationFormattingType.MultipleLine) ||
                information == null || information.Count == 0)
                return name;

            StringBuilder builder = new StringBuilder(name);
            if (formatting == EntityInformationFormattingType.SingleLine)
            {
                List<string> values = new List<string>();
                foreach (KeyValuePair<string, string> pair in information)
                {
                    if (!string.IsNullOrEmpty(pair.Value))
                        values.Add(pair.Value);
                }
                if (values.Count != 0)
                    builder.Append(" (").Append(string.Join(", ", values.ToArray())).Append(")");
            }
            else
            {
                foreach (KeyValuePair<string, string> pair in information)
                {
                    builder.Append("\r\n").Append(pair.Key).Append(": ").Append(pair.Value);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// The geometry of a geometry entity, a PositionGeometry for a spot entity, else null.
        /// </summary>
        public static Geometry GetGeometry(Entity entity)
        {
            GeometryEntity geometryEntity = entity as GeometryEntity;
            if (geometryEntity != null)
                return geometryEntity.Geometry;
            SpotEntity spotEntity = entity as SpotEntity;
            if (spotEntity != null)
                return new PositionGeometry(spotEntity.Position);
            return null;
        }

        public override string ToString()
        {
            return GetNameForDisplay();
        }
    }

    /// <summary>
    /// An entity at one position.
    /// </summary>
    public abstract class SpotEntity : Entity, IPositionedEntity
    {
        EarthPosition position;

        protected SpotEntity(EarthPosition position)
        {
            this.position = position;
        }

        /// <summary>
        /// The position; set when the user moves the entity, e.g. drags a user waypoint.
        /// </summary>
        public EarthPosition Position
        {
            get { return position; }
            set { position = value; }
        }

        public override bool IsInside(SphereRegion clippingRegion)
        {
            return clippingRegion.Contains(position);
        }

        /// <summary>
        /// The same test against the box form of region the spot entity managers search with.
        /// </summary>
        public bool IsInside(EarthClippingRegion clippingRegion)
        {
            return clippingRegion.Contains(position);
        }
    }

    /// <summary>
    /// An entity with a shape of points: a line or an area.
    /// </summary>
    public abstract class GeometryEntity : Entity
    {
        MultiplePointsGeometry geometry;

        protected GeometryEntity(MultiplePointsGeometry geometry)
        {
            if (geometry == null)
                throw new ArgumentNullException("geometry");
            this.geometry = geometry;
        }

        public MultiplePointsGeometry Geometry
        {
            get { return geometry; }
        }

        public override bool IsInside(SphereRegion clippingRegion)
        {
            return geometry.IsInside(clippingRegion);
        }
    }

    /// <summary>
    /// An entity along a line.
    /// </summary>
    public abstract class LinearEntity : GeometryEntity
    {
        protected LinearEntity(PolylineGeometry geometry)
            : base(geometry)
        {
        }

        public new PolylineGeometry Geometry
        {
            get { return (PolylineGeometry)base.Geometry; }
        }
    }

    /// <summary>
    /// A set of entities loaded together from one file.
    /// </summary>
    public abstract class EntityPackageBase
    {
        /// <summary>
        /// The file the package came from.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// True for a package of the user's own data.
        /// </summary>
        public bool User { get; set; }

        public abstract int EntityCount { get; }
    }

    public class EntityPackage<T> : EntityPackageBase where T : Entity
    {
        IReadOnlyList<T> entities;

        /// <summary>
        /// Keeps the list given (an array or a List) itself, so the package is known by it.
        /// </summary>
        public EntityPackage(IReadOnlyList<T> entities)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");
            this.entities = entities;
        }

        public IReadOnlyList<T> Entities
        {
            get { return entities; }
        }

        public override int EntityCount
        {
            get { return entities.Count; }
        }
    }

    /// <summary>
    /// A package of loaded items that are not map entities themselves.
    /// </summary>
    public class ExtraDataPackage<T> : EntityPackageBase
    {
        IReadOnlyList<T> entities;

        public ExtraDataPackage(IReadOnlyList<T> entities)
        {
            if (entities == null)
                throw new ArgumentNullException("entities");
            this.entities = entities;
        }

        public IReadOnlyList<T> Entities
        {
            get { return entities; }
        }

        public override int EntityCount
        {
            get { return entities.Count; }
        }
    }
}
