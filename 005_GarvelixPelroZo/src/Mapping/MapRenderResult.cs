using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// What one render of the map produced: the image (null when the render was cancelled or drew
	/// straight onto its target), what each entity left for hit testing, and the labels.
	/// </summary>
	internal class MapRenderResult
	{
		public MapRenderResult(MapRenderJob job, GdiBitmap layer)
		{
			Job = job;
			Layer = layer;
			EntityRenderResults = new List<EntityRenderResult>();
		}

		public MapRenderJob Job { get; private set; }

		public GdiBitmap Layer { get; set; }

		public List<EntityRenderResult> EntityRenderResults { get; private set; }

		/// <summary>
		/// What the render left for an entity, or null when the entity was not drawn.
		/// </summary>
		public EntityRenderResult FindEntityRenderResult(Entity entity)
		{
			return EntityRenderResults.Find(result => result.Entity == entity);
		}

		public LabelContext Labels { get; set; }

		/// <summary>
		/// False while some of the map (terrain tiles, say) is still to come, so that the map is
		/// rendered again.
		/// </summary>
		public bool IsComplete { get; set; }

		/// <summary>
		/// What the renderers hand back at the end of the render.
		/// </summary>
		public object State { get; set; }

		/// <summary>
		/// How long the render took, in milliseconds.
		/// </summary>
		public int RenderTime { get; set; }
	}
}
