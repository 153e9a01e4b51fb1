namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Dash pattern of a <see cref="PelroZoPen"/>. The numbered styles give the dash and the gap in
	/// pen widths, e.g. Dash3_3 is 3 on and 3 off, Dash82 is 8 on and 2 off.
	/// </summary>
	internal enum PelroZoDashStyle
	{
		Solid = 0,
		Dash = 1,
		Dot = 2,
		DashDot = 3,
		CloseDots = 4,
		Dots = 5,
		DotSpace = 6,
		DashSpace = 7,
		Dash3_3 = 8,
		Dash82 = 9,
		Dash12_10 = 10,
	}
}
