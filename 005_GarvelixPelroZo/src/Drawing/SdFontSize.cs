namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// The sizes of reading text, smallest first; <see cref="FontSizing.GetNormalFontSize"/> gives
	/// each its size on this device. Size3 and XLarge are the third and fifth sizes by number.
	/// </summary>
	internal enum SdFontSize
	{
		ExtraSmall = 1,
		Small = 2,
		Medium = 3,
		Size3 = 3,
		Large = 4,
		ExtraLarge = 5,
		XLarge = 5,
		Huge = 6,
		ExtraHuge = 7,
	}
}
