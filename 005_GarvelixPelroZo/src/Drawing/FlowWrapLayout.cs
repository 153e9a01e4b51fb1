namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// How a FlowWrap places the items of a line: from the left (the default), stretched across
	/// the width, centred, or from the left with the last item of the last line at the right.
	/// </summary>
	internal enum FlowWrapLayout
	{
		Left = 0,
		Stretched = 1,
		Center = 2,
		LeftWithFlip = 3,
	}
}
