namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A line between groups of items in a menu; it is never chosen.
	/// </summary>
	internal class MenuSeparator : MenuItem
	{
		public MenuSeparator()
		{
			this.Enabled = false;
		}
	}
}
