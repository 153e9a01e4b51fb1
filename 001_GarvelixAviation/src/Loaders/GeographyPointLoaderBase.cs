namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Enumeration of known point-type features used in the GeographyType column.
	/// Extracted from global_pnt.prd.
	/// </summary>
	internal enum PointGeographyType
	{
		/// <summary>
		/// Values are explicit and must match the GeographyType column as stored, not declaration
		/// order. Value 1 has no member, so a row with it matches none of these.
		/// </summary>
		RailwayTunnelEntrance	= 0,
		SceneryLabel			= 2,
		InstrumentFan			= 3,
		MountainPass			= 4,
		RoadTunnelEntrance		= 5,
		RoadLabel2				= 6,
		PointOfInterest			= 7,
	}

	/// <summary>
	/// Enumeration of known shape-type features used in the FeatureType column.
	/// Extracted from global_shp.prd.
	/// </summary>
	internal enum ShapeGeographyType
	{
		/// <summary>
		/// Values must match the FeatureType column as stored. They are unrelated to
		/// PointGeographyType even where names coincide, so SceneryLabel is 0 here but 2 there.
		/// </summary>
		SceneryLabel			= 0,
		GroundCover				= 1,
		River					= 2,
		Road					= 3,
		Railway					= 4,
		BuiltUp					= 5,
		Sand					= 6,
		Land					= 7,
		PowerLineScenery		= 8,
		GeographicalBorder		= 9,

		// Members the application uses that had none here.
		Coastline = 10,
		GroundCover2 = 11,
		NewLand = 12,
		Road3 = 13,
	}
}
