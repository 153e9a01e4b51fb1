namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// When an overlay is drawn on the map.
	/// </summary>
	internal enum MapOverlayVisibility
	{
		NotVisible,
		Visible,
		VisibleWhenNoTouch,
	}
}
