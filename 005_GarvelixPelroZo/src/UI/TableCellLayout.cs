/*
 * Text layout choices available for a table cell.
 */
namespace Garvelix.PelroZo.UI;

internal enum TableCellLayout
	{
		Default,
		Subtitle,
		Value1,
		Value2
	}
