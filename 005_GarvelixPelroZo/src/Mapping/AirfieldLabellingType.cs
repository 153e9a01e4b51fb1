namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// What an airfield's label on the map shows.
	/// </summary>
	public enum AirfieldLabellingType
	{
		NameOnly,
		IdentifierOnly,
		IdentifierAndName,
	}
}
