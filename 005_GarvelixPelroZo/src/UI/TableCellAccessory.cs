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
		Checkmark,
		/// <summary>A ticked box, for a setting that is on.</summary>
		Checkbox,
		/// <summary>A dot marking the item that is in use now.</summary>
		CurrentPosition
	}
