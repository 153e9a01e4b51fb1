namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Which way a CompactStack lays out its two elements: side by side, or one above the other.
	/// </summary>
	internal enum CompactStackDirection
	{
		Horizontal = 0,
		Vertical = 1,
	}
}
