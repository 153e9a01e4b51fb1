/*
 * Caches, per airspace, the highest terrain elevation in feet under its clipping region, computing
 * it from the provider's Srtm30 data on first request. When the provider reports a change in
 * terrain data availability, every cached value is dropped and RedrawNeeded is raised so listeners
 * redraw with fresh values.
 */
using System;
using System.Collections.Concurrent;

namespace Garvelix.PelroZo.Mapping
{
	internal class
	AirspaceTerrainElevationCache
	{
		public AirspaceTerrainElevationCache(Aviation.Managers.TerrainElevationProvider terrainElevation)
		{
			this.terrainElevation = terrainElevation;
			terrainElevation.TerrainDataAvailabilityChanged += OnDependentItemChanged;
			cachedValues = new ConcurrentDictionary<Aviation.AirspaceEntity, int>();
		}

		public event EventHandler RedrawNeeded;

		protected virtual void OnRedrawNeeded(EventArgs e)
		{
			if (RedrawNeeded != null)
			{
				RedrawNeeded(this, e);
			}
		}

		/// <summary>
		///  Handle any change coming up from any of the child items 
		/// </summary>
		///
		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			cachedValues.Clear();
			OnRedrawNeeded(e);
		}

		public int GetMaximumTerrainElevationUnderAirspace(Aviation.AirspaceEntity airspace)
		{
			int value;
			if (!cachedValues.TryGetValue(airspace, out value))
			{
				// The int cast truncates toward zero, so an elevation of 1234.9 ft is cached as
				// 1234.
				value = (int)terrainElevation.Srtm30.GetMaximumElevationFeet(((Garvelix.Mapping.MultiplePointsGeometry)airspace.Geometry).ClippingRegion);
				cachedValues[airspace] = value;
			}
			return value;
		}

		private Aviation.Managers.TerrainElevationProvider terrainElevation;
		private ConcurrentDictionary<Aviation.AirspaceEntity, int> cachedValues;
	}
}
