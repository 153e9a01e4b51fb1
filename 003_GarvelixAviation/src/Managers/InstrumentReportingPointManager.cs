/*
 * After each package load, rebuilds the set of instrument reporting points given to MapDataManager
 * so that it holds one point per position. Under a lock, the array added last time is removed, the
 * current entities are deduplicated by position, and the new array is added.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers;

public class InstrumentReportingPointManager : PositionEntityManager<InstrumentReportingPoint>
{
	private InstrumentReportingPoint[] mappedEntities;

	private object sync = new();

	public InstrumentReportingPointManager(MapDataManager entityLoader)
		: base(entityLoader)
	{
	}

	public override bool PerformPostPackageLoadTasksForegroundThread()
	{
		base.PerformPostPackageLoadTasksForegroundThread();
		lock (sync)
		{
			if (mappedEntities != null)
				MapDataManager.RemoveEntitiesCore(((IReadOnlyList<InstrumentReportingPoint>)mappedEntities));

			var entities = new Dictionary<EarthPosition, InstrumentReportingPoint>();
			// A later entity at a position already seen replaces the earlier one.
			foreach (InstrumentReportingPoint entity in this)
				entities[entity.Position] = entity;
			mappedEntities = new InstrumentReportingPoint[entities.Count];
			entities.Values.CopyTo(mappedEntities, 0);
			MapDataManager.AddEntitiesCore((IReadOnlyList<InstrumentReportingPoint>)mappedEntities);
			return true;
		}
	}

	/// <summary>
	/// Both overrides map nothing and return false.
	/// </summary>
	protected override bool MapEntities(IReadOnlyList<InstrumentReportingPoint> entities)
	{
		return false;
	}

	protected override bool UnmapEntities(IReadOnlyList<InstrumentReportingPoint> entities)
	{
		return false;
	}

	public bool Equals(EarthPosition x, EarthPosition y)
	{
		return x == y;
	}

	public int GetHashCode(EarthPosition obj)
	{
		return obj.GetHashCode();
	}
}
