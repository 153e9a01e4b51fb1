using System;

namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Constants shared by the drawing code.
	/// </summary>
	internal static class Common
	{
		/// <summary>
		/// Multiplies an angle in degrees to give it in radians.
		/// </summary>
		public const double DegreesToRadians = Math.PI / 180;
	}
}
