namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The three kinds of monster hidden on the map.
	/// </summary>
	internal enum MonsterType
	{
		Monster1,
		Monster2,
		Monster3,
	}
}
