/*
 * How a button reacts to presses: simply, with a long press, or by repeating.
 */
namespace Garvelix.PelroZo.UI;

internal enum ButtonActivationStyle
	{
		Simple,
		SimpleWithLongPress,
		RepeatActivate
	}
