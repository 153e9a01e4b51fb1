namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// How a map view makes its map images: on the render thread while the view goes on drawing
	/// the older images, or at once on the UI thread for a view that is set once and not moved.
	/// </summary>
	internal enum MapRenderingStrategy
	{
		Asynchronous,
		Synchronous,
	}
}
