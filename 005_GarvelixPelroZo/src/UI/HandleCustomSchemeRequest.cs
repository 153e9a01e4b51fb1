namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Supplies the resource that a web view asks for under the program's own URL scheme, or
	/// null when there is none.
	/// </summary>
	internal delegate CustomSchemeResourceProvider HandleCustomSchemeRequest(string resource);
}
