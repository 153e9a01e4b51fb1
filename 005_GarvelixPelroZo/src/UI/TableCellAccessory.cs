using Garvelix.PelroZo.Drawing;

using Android.Widget;
namespace Garvelix.PelroZo.UI;

/// <summary>
/// Indicator drawn at the right edge of a table cell.
/// </summary>
internal enum TableCellAccessory
	{
		None,
		RightArrow,
		Checkmark
	}
