namespace Garvelix.PelroZo.Drawing
{
	/// <summary>
	/// Values are explicit, so stored or serialized alignments keep their meaning.
	/// </summary>
	internal enum SkyDemonLabelAlignment
	{
		/// <summary>
		/// Offsets
		/// </summary>
		Offset = 0,
		/// <summary>
		/// Center
		/// </summary>
		Center = 1,
	}
}
