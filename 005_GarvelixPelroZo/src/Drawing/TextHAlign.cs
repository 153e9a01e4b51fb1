namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Horizontal placement of text within its rectangle.
	/// </summary>
	internal enum TextHAlign
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}
}
