namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// What an airfield's label on the map shows.
	/// </summary>
	internal enum AirfieldLabellingType
	{
		NameOnly,
		IdentifierOnly,
		IdentifierAndName,
	}
}
