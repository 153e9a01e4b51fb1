using System;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Values that drawing code of the user interface works with.
	/// </summary>
	internal static class RenderingHelpers
	{
		/// <summary>
		/// Multiplies an angle in degrees to give it in radians.
		/// </summary>
		public const double DegreesToRadiansMultiplier = Math.PI / 180;
	}
}
