namespace Garvelix.Aviation.Managers
{
	/// <summary>
	/// The alternate action to be taken when rendering a graphical notam.
	/// </summary>
	public enum GraphicalNotamAlternateAction
	{
		/// <summary>
		/// No alternate action, continue to use the normal render style.
		/// </summary>
		ShowNormal = 0, 

		/// <summary>
		/// Render the graphic notam using an outline only.
		/// </summary>
		ShowOutlineOnly = 1
	}
}
