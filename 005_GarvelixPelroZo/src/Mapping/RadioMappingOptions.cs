/*
 * Narrows the VFR options for a radio view: every heliport is hidden whatever its runways, and
 * only FIS radio mandatory zones reach the inherited airspace filters.
 */
namespace Garvelix.PelroZo.Mapping
{
	internal class RadioMappingOptions : VfrMappingOptions
	{
		public RadioMappingOptions()
		{
			ShowOther = false;
			ShowGeographicalNames = false;
			ShowPoi = false;

			ShowTownWaypoints = false;
			ShowRadioAids = true;
			ShowMatz = false;
			ShowVisualReportingPoints = false;
		}

		internal override bool ShouldCullPositionedEntity(Garvelix.Mapping.Entity entity)
		{
			// Will act on airfields
			if (entity is Aviation.Aerodrome airfield)
			{
				if (airfield.TrafficType == Aviation.AirfieldPrimaryTrafficType.Heliport)
				{
					return true;
				}
			}
			return base.ShouldCullPositionedEntity(entity);
		}

		internal override bool ShouldCullAirspace(Aviation.AirspaceEntity airspace, AirspaceTerrainElevationCache atec)
		{
			// Short-circuit order matters: an airspace that is not a RadioMandatoryZone, or whose
			// SubType is not "FIS", is culled before any base check runs.
			return (airspace.Type != Aviation.AirspaceType.RadioMandatoryZone || airspace.SubType != "FIS" || base.ShouldCullAirspace(airspace, atec));
		}
	}
}
