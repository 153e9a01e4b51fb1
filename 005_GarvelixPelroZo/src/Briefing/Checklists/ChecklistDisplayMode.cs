namespace Garvelix.PelroZo.Checklists
{
	/// <summary>
	/// How a checklist page is rendered: for ticking items off, or with editing controls.
	/// </summary>
	public enum ChecklistDisplayMode
	{
		Viewer,
		Editor,
	}
}
