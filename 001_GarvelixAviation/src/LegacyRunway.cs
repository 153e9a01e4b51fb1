/*
 * Builds a runway from flat arguments: the base class takes length, width and surface, then the
 * airfield identifier is recorded and a base end plus an optional far end are created, each linked
 * back to this runway.
 */
namespace Garvelix.Aviation
{
	using Garvelix.Mapping;

	public class LegacyRunway : Runway
	{
		public LegacyRunway(string airportIdentifier, string identifier, int length, int width, RunwaySurfaceType surfaceType, string baseEndIdentifier, double baseEndAlignment, EarthPosition baseEndPosition, double baseEndElevation, string farEndIdentifier, double farEndAlignment, EarthPosition farEndPosition, double farEndElevation) : base(length, width, surfaceType)
		{
			AirfieldIdentifier = airportIdentifier;
			BaseEnd = new RunwayEnd(this, baseEndIdentifier, baseEndPosition, baseEndElevation, baseEndAlignment);
			// An empty far-end identifier leaves FarEnd unset, and the far-end position, elevation
			// and alignment are ignored.
			if (farEndIdentifier.Length > 0)
			{
				FarEnd = new RunwayEnd(this, farEndIdentifier, farEndPosition, farEndElevation, farEndAlignment);
			}
			Notes = string.Empty;
		}

		public string AirfieldIdentifier
		{
			get;
			private set;
		}
	}
}
