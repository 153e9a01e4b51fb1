using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Draws a small example picture, such as a map symbol, into the bounds given.
	/// </summary>
	internal delegate void DrawPreviewDelegate(DrawingContext context, Rectangle bounds);
}
