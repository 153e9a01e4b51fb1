namespace Garvelix.Aviation.Loaders
{
	/// <summary>
	/// Enumeration of geography entity types appear in the FileIndex[] boilerplate in the .SKG file header.
	/// </summary>
	internal enum SkgEntityType
	{
		/// <summary>
		/// Values are explicit and must match the FileIndex entries in the .SKG header. Railway2,
		/// Road2 and River2 are separate codes from Railway, Road and River.
		/// </summary>
		Land			= 0x00,
		Lake			= 0x01,
		BuiltUp			= 0x02,
		Railway			= 0x03,
		Railway2		= 0x04,
		Road			= 0x05,
		River			= 0x06,
		Trees			= 0x07,
		Road2			= 0x08,
		River2			= 0x09,
		Sand			= 0x0a,
		SceneryLabel	= 0x0b,
		GroundCover		= 0x0c,
		/// <summary>
		/// The last two entries are the only members written in this wider alignment.
		/// </summary>
		PowerLineScenery		= 0x0d,
		GeographicalBorder		= 0x0e,

		// Members the application uses that had none here.
		Coastline = 15,
		GroundCover2 = 16,
		Road3 = 17,
	}

	/// <summary>
	/// Encodes the validation status of geography data.
	/// </summary>
	public enum SkyDataQuality : byte
	{
		/// <summary>
		/// Geography data files are valid.
		/// </summary>
		Valid,
		/// <summary>
		/// Geography data files are still being developed; feature set and layout may change.
		/// </summary>
		UnderDevelopment,
	}
}
