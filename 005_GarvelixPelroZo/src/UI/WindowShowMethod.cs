namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// How a view is shown in a window of its own: as a modal window, or floating after its
	/// launcher's Yes button was clicked. A view's desired window size depends on it.
	/// </summary>
	internal enum WindowShowMethod
	{
		Modal,
		YesButtonClicked
	}
}
