/*
 * Holds instrument reporting points and, after each package load, registers one map entity per
 * distinct position with the MapDataManager. It first removes the set it registered before.
 * Per-entity mapping and unmapping do nothing here.
 */
namespace Garvelix.Aviation.Managers
{
	using System.Collections.Generic;
	using Garvelix.Mapping;
	using Garvelix.Mapping.Managers;

	public class InstrumentReportingPointManager : PositionEntityManager<InstrumentReportingPoint>
	{
		private InstrumentReportingPoint[] mappedEntities;
		private object sync = new object();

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
				{
					MapDataManager.RemoveEntitiesCore(mappedEntities);
				}
				
				// Keyed by position, so a later point at the same position replaces an earlier
				// one: three points, two of which share a position, give two mapped entities.
				Dictionary<EarthPosition, InstrumentReportingPoint> d = new Dictionary<EarthPosition, InstrumentReportingPoint>();
				
				foreach (InstrumentReportingPoint irp in this)
				{
					d[irp.Position] = irp;
				}
				
				mappedEntities = new InstrumentReportingPoint[d.Count];
				d.Values.CopyTo(mappedEntities, 0);
				
				MapDataManager.AddEntitiesCore(mappedEntities);
				
				return true;
			}
		}

		/// <summary>
		/// Returns false without mapping anything, because map registration is done in bulk after a
		/// package load.
		/// </summary>
		protected override bool MapEntities(IReadOnlyList<InstrumentReportingPoint> entities)
		{
			return false;
		}

		protected override bool UnmapEntities(IReadOnlyList<InstrumentReportingPoint> entities)
		{
			return false;
		}

		/// <summary>
		/// Compares positions with the EarthPosition == operator.
		/// </summary>
		public bool Equals(EarthPosition x, EarthPosition y)
		{
			return x == y;
		}

		public int GetHashCode(EarthPosition obj)
		{
			return obj.GetHashCode();
		}
	}
}
