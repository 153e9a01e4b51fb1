namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Hatch patterns of a <see cref="SkyDemonHatchBrush"/>, each one of the GDI+ hatch styles.
	/// </summary>
	internal enum SkyDemonHatchStyle
	{
		LightDownwardDiagonal = 0,
		LightUpwardDiagonal = 1,
		DiagonalCross = 2,
		Dots = 3,
		SmallGrid = 4,
	}
}
