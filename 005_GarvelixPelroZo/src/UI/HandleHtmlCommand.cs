using System.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Handles an "ios:command(parameters)" link clicked in a web view, at the given point of
	/// the view.
	/// </summary>
	internal delegate void HandleHtmlCommand(string command, string parameters, PointF point);
}
