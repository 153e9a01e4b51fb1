namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// The commands of the buttons that the map view shows over the map: the zoom toolbar's zoom
	/// in and zoom out, and the layers toolbar's map layers.
	/// </summary>
	internal enum MapCommands
	{
		ZoomInFixed,
		ZoomOutFixed,
		Layers,
	}
}
