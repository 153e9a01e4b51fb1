/*
 * Scans every loaded spot elevation and returns the highest one inside a region, keeping the first
 * one found on ties. Returns null when none in the region is above zero feet.
 */
using System;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers;

public class SpotElevation2Manager : PositionEntityManager<SpotElevation>
{
	public SpotElevation2Manager(MapDataManager entityLoader)
		: base(entityLoader)
	{
	}

	public SpotElevation GetHighestSpotElevation(SphereRegion region)
	{
		SpotElevation result = null;
		int high = 0;
		foreach (SpotElevation entity in this)
		{
			if (entity.ElevationFeet > high)
			{
				if (region.Contains(entity.Position))
				{
					high = entity.ElevationFeet;
					result = entity;
				}
			}
		}
		return result;
	}
}
