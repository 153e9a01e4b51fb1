/*
 * Records one controlled airspace layer: its class, its integer bottom and top altitudes, and the
 * vertical positions they came from.
 */
using Garvelix.Mapping;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Mapping
{
	internal class WhatsHereControlledAirspaceLayer
	{	
		public AirspaceClassification Class;
		public int BottomAltitude;
		public int TopAltitude;
		public VerticalPosition OriginalBottomLevel;
		public VerticalPosition OriginalTopLevel;
	}
}
