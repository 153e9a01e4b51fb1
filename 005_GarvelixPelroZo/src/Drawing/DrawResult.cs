namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Outcome of drawing a page or a layer: Complete when it is all drawn,
	/// MorePages when a printed document continues on another page, Aborted when the drawing was stopped.
	/// </summary>
	internal enum DrawResult
	{
		Complete = 0,
		MorePages = 2,
		Aborted = 3,
	}
}
