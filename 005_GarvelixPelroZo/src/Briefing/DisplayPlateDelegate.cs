using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Shows a cached plate: on the map at the georeferenced page given, or as a document when
	/// that is null.
	/// </summary>
	internal delegate void DisplayPlateDelegate(CachedPlateFile cachedPlate, GeoReferencingInformation georef);
}
