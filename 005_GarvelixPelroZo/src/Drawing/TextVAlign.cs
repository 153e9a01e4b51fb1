namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Vertical placement of text within its rectangle.
	/// </summary>
	internal enum TextVAlign
	{
		Top = 0,
		Middle = 1,
		Bottom = 2,
	}
}
