using System;

namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// Managing and configuration options for <see cref="UserWaypointManager"/> objects.
	/// </summary>
	public interface IUserWaypointVisibilityOptions
	{
		/// <summary>
		/// Returns whether the given file's waypoints are to be placed on the map.
		/// </summary>
		bool ShouldMapUserWaypointFile(UserWaypointFile file);

		/// <summary>
		/// Raised when the options change, so listeners can re-run ShouldMapUserWaypointFile over
		/// their files.
		/// </summary>
		event EventHandler OptionsChanged;
	}
}
