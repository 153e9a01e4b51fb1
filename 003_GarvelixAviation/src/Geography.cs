using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Describes background geographical vector data to be displayed on the map.
	/// </summary>
	public abstract class GeographyEntity : Mapping.GeometryEntity
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="GeographyEntity"/> class.
		/// </summary>
		/// <param name="geometry">The spherical geometry.</param>
		protected GeographyEntity(Mapping.MultiplePointsGeometry geometry) : base(geometry) { }
	}

	/// <summary>
	/// Describes an area of ground cover to be displayed within the background geography
	/// layer.
	/// </summary>
	public class GroundCover : GeographyEntity
	{
		/// <summary>
		/// The top byte holds the ground cover type and the lower 24 bits are kept as other data.
		/// </summary>
		private uint data;

		/// <summary>
		/// Initialises a new instance of the <see cref="GroundCover"/> class.
		/// </summary>
		/// <param name="geometry">The spherical geometry.</param>
		/// <param name="type">The type of ground cover.</param>
		public GroundCover(Mapping.AreaGeometry geometry, GroundCoverType type) : base(geometry)
		{
			Type = type;
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="GroundCover"/> class.
		/// </summary>
		/// <param name="geometry">The spherical geometry.</param>
		/// <param name="data">The ground cover data.</param>
		public GroundCover(Mapping.AreaGeometry geometry, uint data) : base(geometry)
		{
			// Data is taken as it stands, so Type is whatever the top byte of this value holds.
			this.data = data;
		}

		/// <summary>
		/// Gets the ground cover type.
		/// </summary>
		public GroundCoverType Type
		{
			// Example: data 0x05123456 gives type value 5.
			get { return (GroundCoverType) ((data & 0xff000000) >> 24); }
			// Only the top byte is replaced, so the lower 24 bits survive a type change; a type
			// value above 255 would lose its higher bits in the shift.
			private set { data = (data & 0x00ffffff) | (uint) value << 24; }
		}

		/// <summary>
		/// Gets the ground cover data.
		/// </summary>
		public uint Data
		{
			get { return data; }
		}

		/// <summary>
		/// Formats the ground cover for display.
		/// </summary>
		/// <returns>A formatted string containing the ground cover type and detail level.
		/// </returns>
		public override string ToString()
		{
			return "Ground Cover, " + Type.ToString();
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get
			{
				// Lower layers are drawn first, so water bodies at 10 and 16 are drawn over trees
				// and urban areas.
				switch (Type)
				{
					case GroundCoverType.Mudflats:
						return 0;
					case GroundCoverType.Trees:
					case GroundCoverType.TreesDarker:
					case GroundCoverType.TreesMiddle:
						return 2;
					case GroundCoverType.Sand:
						return 4;
					case GroundCoverType.Urban:
					case GroundCoverType.Industrial:
					case GroundCoverType.MinesDumps:
						return 8;
					case GroundCoverType.InlandWaterBody:
					case GroundCoverType.InlandWaterRiver:
						return 10;
					case GroundCoverType.IslandWaterBody:
						return 16;
					// Types not listed here, Grassland among them, fall onto layer 20.
					default:
						return 20;
				}
			}
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Each type has its own scale band; the base test only runs when the entity lies
			// inside that band.
			switch (Type)
			{
				case GroundCoverType.Mudflats:
				case GroundCoverType.Sand:
					if (scale > 1000000d) return true;
					break;
				case GroundCoverType.InlandWaterBody:
				case GroundCoverType.InlandWaterRiver:
				case GroundCoverType.IslandWaterBody:
					if (scale > 5000000d) return true;
					break;
				case GroundCoverType.Trees:
				case GroundCoverType.TreesDarker:
				case GroundCoverType.Grassland:
				case GroundCoverType.TreesMiddle:
					// Trees and grassland are hidden when zoomed in closer than 1:10,000 as well
					// as when zoomed out past 1:5,000,000.
					if (scale > 5000000 || scale < 10000) return true;
					break;
				case GroundCoverType.Urban:
				case GroundCoverType.Industrial:
				case GroundCoverType.MinesDumps:
					if (scale > 5000000 || scale < 10000) return true;
					break;
				default:
					// Types not listed here are hidden beyond 1:2,000,000.
					if (scale > 2000000) return true;
					break;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}

	/// <summary>
	/// Describes a piece of scenery detail represented as a line with a place name as
	/// text.
	/// </summary>
	public class NameLine : GeographyEntity
	{
		private SceneryLabelType type;
		private string name;
		/// <summary>
		/// Both limits are zero until SetScales is called, and the type-based limits are used while
		/// either one is zero.
		/// </summary>
		private int minScaleInclusive;
		private int maxScaleExclusive;

		/// <summary>
		/// Initialises a new instance of the <see cref="NameLine"/> class.
		/// </summary>
		/// <param name="line">The spherical geometry.</param>
		/// <param name="type">The type.</param>
		/// <param name="name">The name.</param>
		public NameLine(Mapping.PolylineGeometry line, SceneryLabelType type, string name) : base(line)
		{
			this.type = type;
			this.name = name;
		}

		/// <summary>
		/// Sets the scale limits.
		/// </summary>
		/// <param name="minScaleInclusive">The min scale inclusive.</param>
		/// <param name="maxScaleExclusive">The max scale exclusive.</param>
		public void SetScales(int minScaleInclusive, int maxScaleExclusive)
		{
			this.minScaleInclusive = minScaleInclusive;
			this.maxScaleExclusive = maxScaleExclusive;
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get { return 60; }
		}

		/// <summary>
		/// Gets the type of label.
		/// </summary>
		public SceneryLabelType Type
		{
			get { return type; }
		}

		/// <summary>
		/// Gets the name of the line.
		/// </summary>
		public override string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Explicit limits apply only when both are non-zero; setting just one of them leaves
			// the type-based limits in use.
			if (minScaleInclusive != 0 && maxScaleExclusive != 0)
			{
				// The range includes the minimum and excludes the maximum, so with limits 50000
				// and 250000 the label shows at 50000 but not at 250000.
				if (scale < minScaleInclusive || scale >= maxScaleExclusive)
					return true;
				return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
			}
			else
			{
				// Without explicit limits, a label is shown between 1:50,000 and its type limit;
				// with Landscape2 that is 1:50,000 to 1:500,000.
				if (scale > GetScaleLimitForLabelInclusion(type)) return true;
				if (scale < 50000d) return true;
				return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
			}
		}

		/// <summary>
		/// Also used by NamePoint, so changing a limit here changes point labels as well as line
		/// labels.
		/// </summary>
		internal static double GetScaleLimitForLabelInclusion(SceneryLabelType type)
		{
			switch (type)
			{
				case SceneryLabelType.MountainSummit:
					return 250000;
				case SceneryLabelType.Landscape1:
				case SceneryLabelType.Waterscape1:
				case SceneryLabelType.River1:
					return 350000;
				case SceneryLabelType.Landscape2:
				case SceneryLabelType.Waterscape2:
				case SceneryLabelType.River2:
					return 500000;
				case SceneryLabelType.Landscape3:
				case SceneryLabelType.Waterscape3:
				case SceneryLabelType.River3:
					return 750000;
				case SceneryLabelType.Landscape6:
				case SceneryLabelType.Waterscape6:
					return 1500000;
				// Label types not listed here use 1:1,000,000.
				default:
					return 1000000;
			}
		}
	}

	/// <summary>
	/// Describes a section of line power cables to be displayed in the background
	/// geography layer.
	/// </summary>
	public class PowerLineScenery : GeographyEntity
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="PowerLineScenery"/> class.
		/// </summary>
		/// <param name="geometry">The spherical geometry.</param>
		public PowerLineScenery(Mapping.PolylineGeometry geometry) : base(geometry)
		{
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if(scale > 250000d) return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get { return 65; }
		}
	}


	/// <summary>
	/// Describes the location of a geographical boundary between regions within the back
	/// ground geography layer.
	/// </summary>
	public class GeographicalBorder : GeographyEntity
	{
		private string name;

		/// <summary>
		/// Initialises a new instance of the <see cref="GeographicalBorder"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="geometry">The spherical geometry.</param>
		public GeographicalBorder(string name, Mapping.PolylineGeometry geometry)
			: base(geometry)
		{
			this.name = name;
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// The comparison includes the limit, so borders are hidden at exactly 1:2,000,000 too.
			if (scale >= 2000000) return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer { get { return 121; } }

		/// <summary>
		/// Gets the name of the geographical border.
		/// </summary>
		/// <value>The name.</value>
		public override string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The kind of border. The geography files give none, so a loaded border stays a Border.
		/// </summary>
		public GeographicalBorderType Type { get; set; }
	}

	/// <summary>
	/// The kinds of geographical border, which the chart draws with different pens.
	/// </summary>
	public enum GeographicalBorderType
	{
		Border,
		River,
	}

	/// <summary>
	/// Describes a coastline within the geography.
	/// </summary>
	public class Coastline : GeographyEntity
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="Coastline"/> class.
		/// </summary>
		/// <param name="geometry">The spherical geometry.</param>
		public Coastline(Mapping.PolylineGeometry geometry) : base(geometry) { }

		/// <summary>
		/// Converts the <see cref="Coastline"/> into a printable text format.
		/// </summary>
		/// <returns>A string descripting the coastline.</returns>
		public override string ToString()
		{
			return "Coastline";
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer { get { return 18; } }
	}

	/// <summary>
	/// Describes a river within the geography.
	/// </summary>
	public class River : GeographyEntity
	{
		private RiverType type;

		/// <summary>
		/// Initialises a new instance of the <see cref="River"/> class.
		/// </summary>
		/// <param name="size">The size.</param>
		/// <param name="geometry">The spherical geometry.</param>
		public River(RiverType size, Mapping.PolylineGeometry geometry) : base(geometry)
		{
			type = size;
		}

		/// <summary>
		/// Converts the <see cref="River"/> into a printable text format.
		/// </summary>
		/// <returns>A string descripting the river.</returns>
		public override string ToString()
		{
			return "River, " + Type.ToString();
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			switch (type)
			{
				// The limit in each type name sets the largest scale at which that river is still
				// shown.
				case RiverType.LargeLE1M:
					if (scale > 1000000) return true;
					break;
				case RiverType.MediumLE750K:
					if (scale > 750000) return true;
					break;
				// Unknown river types are treated like small rivers and hidden beyond 1:500,000.
				default:
				case RiverType.SmallLE500K:
					if (scale > 500000) return true;
					break;
				case RiverType.TinyLE350K:
					if (scale > 350000) return true;
					break;
				case RiverType.TinyLE250K:
					if (scale > 250000) return true;
					break;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer { get { return 40; } }

		/// <summary>
		/// Gets the type of a river, encoding its size.
		/// </summary>
		/// <value>The type of this <see cref="River"/>.</value>
		public RiverType Type
		{
			get { return type; }
		}
	}

	/// <summary>
	/// Describes a road within the geography.
	/// </summary>
	public class Road : GeographyEntity
	{
		/// <summary>
		/// The top four bits hold the road type, bit 27 the median flag and bit 26 the background
		/// flag.
		/// </summary>
		private uint data;

		/// <summary>
		/// Initialises a new instance of the <see cref="Road"/> class.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="median">The median.</param>
		/// <param name="geometry">The spherical geometry.</param>
		public Road(RoadType type, bool median, Mapping.PolylineGeometry geometry) : base(geometry)
		{
			Type = type;
			Median = median;
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="Road"/> class.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="geometry">The spherical geometry.</param>
		public Road(uint data, Mapping.PolylineGeometry geometry) : base(geometry)
		{
			this.data = data;
		}

		/// <summary>
		/// Gets or sets the data.
		/// </summary>
		/// <value>The data.</value>
		public uint Data
		{
			get { return data; }
			set { data = value; }
		}

		/// <summary>
		/// Gets the <see cref="RoadType"/> for this <see cref="Road"/>.
		/// </summary>
		/// <value>The type.</value>
		public RoadType Type
		{
			get { return (RoadType) ((data & 0xf0000000) >> 28); }
			// The type bits are cleared before the value is added, so the addition acts as an OR;
			// a type value above 15 would lose its higher bits in the shift.
			private set { data = (data & 0x0fffffff) + ((uint) value << 28); }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="Road"/> includes a median strip
		/// or barrier between the lanes.
		/// </summary>
		/// <value><c>true</c> if median; otherwise, <c>false</c>.</value>
		public bool Median
		{
			// Example: data 0x38000000 gives road type 3 with the median flag set.
			get { return 0x8000000 == (data & 0x8000000); }
			set { data = (data & 0xf7ffffff) | (((value ? 1u : 0u) << 27)); }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="Road"/> is drawn as a
		/// background layer compared to other scenery.
		/// </summary>
		/// <value><c>true</c> if background; otherwise, <c>false</c>.</value>
		public bool Background
		{
			get { return 0x4000000 == (data & 0x4000000); }
			set { data = (data & 0xfbffffff) | (((value ? 1u : 0u) << 26)); }
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Road types not listed here are never hidden by scale.
			switch (Type)
			{
				case RoadType.Motorway:
				case RoadType.Trunk:
				case RoadType.Primary:
				case RoadType.Tunnel:
					if (scale > 1000000d) return true;
					break;
				case RoadType.Secondary:
					if (scale > 350000d) return true;
					break;
				case RoadType.SlipRoad:
				case RoadType.Local:
					if (scale > 250000d) return true;
					break;
			}
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get
			{
				// A background road is placed on layer 5 whatever its type, below the other
				// scenery.
				if (Background) return 5;
				else if (Type == RoadType.SlipRoad) return 55;
				else return 56;
			}
		}

		/// <summary>
		/// Converts the <see cref="Road"/> into a printable text format.
		/// </summary>
		/// <returns>A string descripting the road.</returns>
		public override string ToString()
		{
			return "Road, " + Type.ToString() + ", " + Geometry.GetPointsUnfiltered().Length.ToString() + " points";
		}
	}

	/// <summary>
	/// Describes a railway within the geography.
	/// </summary>
	public class Railway : GeographyEntity
	{
		private RailwayFlags flags;

		/// <summary>
		/// Initialises a new instance of the <see cref="Railway"/> class.
		/// </summary>
		/// <param name="flags">The flags.</param>
		/// <param name="geometry">The spherical geometry.</param>
		public Railway(RailwayFlags flags, Mapping.MultiplePointsGeometry geometry)
			: base(geometry)
		{
			this.flags = flags;
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (scale > 1000000) return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get
			{
				if ((Flags & RailwayFlags.Background) == RailwayFlags.Background)
					return 5;
				return 70;
			}
		}

		/// <summary>
		/// Gets the flags.
		/// </summary>
		/// <value>The flags.</value>
		public RailwayFlags Flags
		{
			get { return flags; }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="Railway"/> is background
		/// geography.
		/// </summary>
		/// <value><c>true</c> if background; otherwise, <c>false</c>.</value>
		public bool Background
		{
			get { return (flags & RailwayFlags.Background) == RailwayFlags.Background; }
			// Only the Background bit is changed; the other flags are kept.
			set { flags = (flags & ~RailwayFlags.Background) | (value ? RailwayFlags.Background : 0); }
		}

		/// <summary>
		/// Converts the <see cref="Railway"/> into a printable text format.
		/// </summary>
		/// <returns>A string descripting the railway.</returns>
		public override string ToString()
		{
			return "Railway, " + Geometry.GetPointsUnfiltered().Length.ToString() + " points";
		}
	}

	/// <summary>
	/// Describes an area including urban locations and territories within the geography.
	/// </summary>
	public class BuiltUpGeography : GeographyEntity
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="BuiltUpGeography"/> class.
		/// </summary>
		/// <param name="geometry">The spherical geometry.</param>
		public BuiltUpGeography(Mapping.AreaGeometry geometry) : base(geometry)
		{
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (scale > 1000000d || scale < 50000d)
				return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get { return 3; }
		}
	}

	/// <summary>
	/// Describes a forested wooded area within the geography.
	/// </summary>
	public class TreesGeography : GeographyEntity
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="TreesGeography"/> class.
		/// </summary>
		/// <param name="geometry">The spherical geometry.</param>
		public TreesGeography(Mapping.AreaGeometry geometry)
			: base(geometry)
		{
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get { return 2; }
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Trees are hidden at 1:100,000 and closer, unlike the 1:10,000 limit for tree ground
			// cover.
			if (scale > 1000000d || scale <= 100000d) return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}

	/// <summary>
	/// Describes a sandy area, for example a beach or desert, within the geography.
	/// </summary>
	public class Sand : GeographyEntity
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="Sand"/> class.
		/// </summary>
		/// <param name="geometry">The spherical geometry.</param>
		public Sand(Mapping.AreaGeometry geometry)
			: base(geometry)
		{
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer
		{
			get { return 0; }
		}

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			if (scale > 750000) return true;
			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}

	/// <summary>
	/// Describes a significant geographical area by way of bounding area such as a country.
	/// It makes possible changing the bounding data to read, say, state level bounding.
	/// </summary>
	public class TerrainGeography : GeographyEntity
	{
		/// <summary>
		/// This constant is not read anywhere in this class.
		/// </summary>
		private const int HIGHRESTERRAINTHRESHOLD = 5000000;
		private string name;
		private uint data;

		/// <summary>
		/// Initialises a new instance of the <see cref="TerrainGeography"/> class.
		/// </summary>
		/// <param name="geometry">The spherical geometry.</param>
		/// <param name="type">The type.</param>
		/// <param name="countryCode">The country code.</param>
		/// <param name="name">The name.</param>
		public TerrainGeography(Mapping.AreaGeometry geometry, TerrainGeographyType type, string countryCode, string name)
			: base(geometry)
		{
			Type = type;
			CountryCode = countryCode;
			this.name = name;
		}

		/// <summary>
		/// Gets or sets the data.
		/// </summary>
		/// <value>The data.</value>
		public uint Data
		{
			get { return data; }
			set { data = value; }
		}

		/// <summary>
		/// Gets the type of terrain such as streets or countries.
		/// </summary>
		public TerrainGeographyType Type
		{
			// The top two bits hold the terrain type and bit 29 the island flag.
			get { return (TerrainGeographyType)((data & 0xc0000000) >> 30); }
			// Only the top two bits are replaced; a type value above 3 would lose its higher bits
			// in the shift.
			private set { data = (data & 0x3fffffff) | ((uint)value << 30); }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is an island.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is island; otherwise, <c>false</c>.
		/// </value>
		public bool Island
		{
			get { return 0x20000000 == (data & 0x20000000); }
			set { data = (data & 0xdfffffff) | (((value ? 1u : 0u) << 29)); }
		}

		/// <summary>
		/// Gets the country code of the terrain.
		/// </summary>
		public string CountryCode { get; private set; }

		/// <summary>
		/// Determines whether or not to cull this entity when it is outside the specified
		/// clipping region and has the specified linear scale.
		/// </summary>
		/// <param name="clippingRegion">The clipping region to test against.</param>
		/// <param name="scale">The linear scale to test against.</param>
		/// <param name="smallestDetailSize">The smallest detail size.</param>
		/// <param name="smallestDetailSizeNm">The smallest detail size in nautical miles.
		/// </param>
		/// <returns>
		/// True if this entity should be culled, otherwise false.
		/// </returns>
		public override bool ShouldCull(Mapping.SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// The base test runs first, so the manager is only asked about entities that pass it.
			if (base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm))
				return true;
			// With no manager attached, every level of terrain detail is drawn.
			if (Manager == null)
				return false;
			TerrainGeographyType maxType = Manager.GetHighestDetailTerrainType(CountryCode);
			// Only the most detailed terrain level the manager reports for the country is drawn,
			// so terrain at coarser levels is never shown alongside it.
			return Type != maxType;
		}

		/// <summary>
		/// Gets the name of the terrain.
		/// </summary>
		/// <value>The name.</value>
		public override string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets the information available about this entity.
		/// </summary>
		/// <param name="information">The list of key->value pairs to append self
		/// information to.</param>
		/// <param name="serviceProvider">A service provider that can offer additional
		/// information about the entity.</param>
		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);
		}

		/// <summary>
		/// Gets the recommended map layer for displaying this piece of geography.
		/// </summary>
		public override int MapLayer { get { return Island ? 15 : 1; } }

		/// <summary>
		/// Gets the geography manager for this piece of local scenery. The manager can
		/// offer information about local scenery and end-user preferences.
		/// </summary>
		public Garvelix.Aviation.Managers.GeographyManager Manager { get; internal set; }

		/// <summary>
		/// Converts the <see cref="TerrainGeography"/> into a printable text format.
		/// </summary>
		/// <returns>A string descripting the terrain feature.</returns>
		public override string ToString()
		{
			return "Terrain, " + CountryCode + ", " + Type.ToString() + ", " + Name + ", " + Geometry.GetPointsUnfiltered().Length.ToString() + " points";
		}

		/// <summary>
		/// The first two characters are the country code; a string shorter than two characters
		/// throws.
		/// </summary>
		internal static TerrainGeography FromSerializedString(Mapping.AreaGeometry geometry, string details, out bool hasData)
		{
			hasData = false;
			string countryCode = details.Substring(0, 2);
			// The type is always NationalView here; the serialized string does not store it.
			TerrainGeographyType type = TerrainGeographyType.NationalView;
			string name = string.Empty;
			if (details.Length >= 3)
			{
				// A dash in the third position sets hasData and is dropped from the name; example:
				// "GB-Wales" gives country "GB" and name "Wales".
				hasData = details[2] == '-';
				if (hasData)
					name = details.Substring(3);
				else
					name = details.Substring(2);
			}
			return new TerrainGeography(geometry, type, countryCode, name);
		}

		internal string GetSerializeString(out bool hasData)
		{
			// hasData is cleared only when Data is exactly 0x80000000; any other bit pattern gets
			// the dash.
			hasData = Data != 0x80000000;
			if (hasData)
				return CountryCode + "-" + Name;
			// A name that starts with a dash written without the separator would read back as
			// having data.
			return CountryCode + Name;
		}
	}
}
