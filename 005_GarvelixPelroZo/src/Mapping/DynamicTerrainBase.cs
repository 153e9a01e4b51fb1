using System;
using System.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Colours terrain tiles by elevation in place of the chart's relief. Tiles are cached under
	/// CacheToken, so a shader gives a different token whenever its colours change, and raises
	/// TilesNeedRedrawing so that the tiles on show are drawn again.
	/// </summary>
	internal abstract class DynamicTerrainBase
	{
		public event EventHandler TilesNeedRedrawing;

		public abstract int CacheToken { get; }

		public abstract Color GetTerrainColor(float terrainElevation);

		protected virtual void OnTilesNeedRedrawing(EventArgs e)
		{
			if (TilesNeedRedrawing != null)
				TilesNeedRedrawing(this, e);
		}
	}
}
