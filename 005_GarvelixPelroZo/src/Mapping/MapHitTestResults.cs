using System.Collections.Generic;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// What a tap on the map hit: the entities, nearest or smallest first, and the items of the
	/// overlays.
	/// </summary>
	internal class MapHitTestResults
	{
		public MapHitTestResults()
		{
			EntityResults = new List<EntityRenderResult>();
			OverlayResults = new List<object>();
		}

		public List<EntityRenderResult> EntityResults { get; private set; }

		public List<object> OverlayResults { get; private set; }
	}
}
