namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Style of a unified SkyDemon font.
	/// </summary>
	public enum SkyDemonFontStyle
	{
        /// <summary>
        /// Each value needs an entry in the MapFonts lookup or GetFont will throw for it.
        /// </summary>
        Medium = 0,
		MediumBold = 1,
		MediumItalic = 2,
		Small = 3,
		SmallItalic = 4,
        Large = 5,
	}
}
