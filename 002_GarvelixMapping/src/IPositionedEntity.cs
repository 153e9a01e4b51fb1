namespace Garvelix.Mapping
{
	/// <summary>
	/// Positioned entities have an associated position that can be accessed.
	/// </summary>
	public interface IPositionedEntity
	{
		/// <summary>
		/// Returns the position of this positioned entity
		/// </summary>
		EarthPosition Position { get; }
	}
}
