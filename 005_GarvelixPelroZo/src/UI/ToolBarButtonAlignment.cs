/*
 * Horizontal placement of a toolbar button.
 */
namespace Garvelix.PelroZo.UI;

internal enum ToolBarButtonAlignment
	{
		Left,
		Center,
		Right
	}
