namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Whether an HTML key and value strip lays its entries side by side or one under another.
	/// </summary>
	enum HtmlKeyValueStripStyle
	{
		Horizontal,
		Vertical,
	}
}
