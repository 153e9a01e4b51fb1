/*
 * Whether a selector allows picking exactly one item or many.
 */
namespace Garvelix.PelroZo.UI;

internal enum MultiSelectorBehavior
	{
		SelectOne,
		SelectMany
	}
