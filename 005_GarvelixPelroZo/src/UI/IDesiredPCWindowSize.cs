using System.Drawing;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// A view that states the size of the window it would like to be shown in. Size.Empty
	/// leaves the size to the window.
	/// </summary>
	internal interface IDesiredPCWindowSize
	{
		Size GetDesiredFloatingSize(WindowShowMethod showMethod);
	}
}
