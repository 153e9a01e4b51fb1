using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Raised before a map render draws its entities: handlers set up the session (State), may
	/// change the base font size and the area labels are kept to, and may allow a preview.
	/// </summary>
	internal class BeforeRenderEventArgs : EventArgs
	{
		public BeforeRenderEventArgs(MapRenderJob job, MapRenderingEnvironment renderingEnvironment, IEnumerable<Entity> entities, DrawingContext context, float baseFontSize)
		{
			Job = job;
			RenderingEnvironment = renderingEnvironment;
			Entities = entities;
			Context = context;
			BaseFontSize = baseFontSize;
		}

		public MapRenderJob Job { get; private set; }
		public PortableProjection Projection { get { return Job.Projection; } }
		public MapRenderingEnvironment RenderingEnvironment { get; private set; }
		public IEnumerable<Entity> Entities { get; private set; }
		public DrawingContext Context { get; private set; }
		public CancellationToken CancellationToken { get { return Job.CancellationTokenSource2.Token; } }

		/// <summary>
		/// Size the render's fonts are made from; handlers may scale it.
		/// </summary>
		public float BaseFontSize { get; set; }

		/// <summary>
		/// Area that labels are kept within.
		/// </summary>
		public Rectangle LabelClip { get; set; }

		/// <summary>
		/// Whatever a handler keeps for the session; it is handed on to every later event of it.
		/// </summary>
		public object State { get; set; }

		public bool AllowPreview { get; set; }

		public MapFonts ScaledFonts { get; set; }
		public MapFonts UnscaledFonts { get; set; }
	}

	/// <summary>
	/// Raised for each entity of a map render. Handlers draw RenderList[EntityIndex] and may draw
	/// the ones after it too, moving EntityIndex on past them; hit-test results go to Results.
	/// </summary>
	internal class RenderEntityEventArgs : EventArgs
	{
		public RenderEntityEventArgs(MapRenderJob job, List<Entity> renderList, int entityIndex, PortableProjection projection, DrawingContext context,
			MapRenderingEnvironment renderingEnvironment, LabelContext labelContext, FontCache fonts, List<EntityRenderResult> results, object state)
		{
			Job = job;
			RenderList = renderList;
			Projection = projection;
			Context = context;
			RenderingEnvironment = renderingEnvironment;
			LabelContext = labelContext;
			Fonts = fonts;
			Results = results;
			State = state;
			Reset(entityIndex);
		}

		/// <summary>
		/// Arguments for drawing entities outside a map render: no job, no session state, results
		/// kept here.
		/// </summary>
		public RenderEntityEventArgs(List<Entity> renderList, int entityIndex, PortableProjection projection, DrawingContext context,
			MapRenderingEnvironment renderingEnvironment, LabelContext labelContext, FontCache fonts)
			: this(null, renderList, entityIndex, projection, context, renderingEnvironment, labelContext, fonts, new List<EntityRenderResult>(), null)
		{
		}

		public MapRenderJob Job { get; private set; }
		public List<Entity> RenderList { get; private set; }
		public int EntityIndex { get; set; }
		public Entity Entity { get { return RenderList[EntityIndex]; } }
		public PortableProjection Projection { get; private set; }
		public DrawingContext Context { get; private set; }
		public MapRenderingEnvironment RenderingEnvironment { get; private set; }
		public LabelContext LabelContext { get; private set; }
		public FontCache Fonts { get; private set; }
		public List<EntityRenderResult> Results { get; private set; }
		public object State { get; private set; }
		public bool AllowPreview { get; set; }

		/// <summary>
		/// Whether the render is for printing.
		/// </summary>
		public bool Printing
		{
			get { return Job != null && (Job.Flags & MapRenderJobFlags.Printing) != 0; }
		}

		public void AddResult(EntityRenderResult result)
		{
			Results.Add(result);
		}

		/// <summary>
		/// Points the arguments at another entity of the list, for reuse through a render.
		/// </summary>
		public void Reset(int entityIndex)
		{
			EntityIndex = entityIndex;
			AllowPreview = false;
		}
	}

	/// <summary>
	/// Raised when a map render has finished (or been cancelled); handlers say whether what was
	/// drawn is complete and what state the result carries.
	/// </summary>
	internal class AfterRenderEventArgs : EventArgs
	{
		public AfterRenderEventArgs(MapRenderJob job, DrawingContext context, bool cancelled, object state)
		{
			Job = job;
			Context = context;
			Cancelled = cancelled;
			State = state;
			IsComplete = true;
		}

		public MapRenderJob Job { get; private set; }
		public PortableProjection Projection { get { return Job.Projection; } }
		public DrawingContext Context { get; private set; }
		public bool Cancelled { get; private set; }
		public object State { get; private set; }
		public bool IsComplete { get; set; }
		public object ResultState { get; set; }
	}

	/// <summary>
	/// What an overlay draws on the map with: the surface, the projection, scratch objects, fonts
	/// and the session state of the render beneath.
	/// </summary>
	internal class OverlayRenderEventArgs : EventArgs
	{
		public OverlayRenderEventArgs(DrawingContext context, PortableProjection projection, MapRenderingEnvironment renderingEnvironment, FontCache fontCache, bool printing, object state)
		{
			Context = context;
			Projection = projection;
			RenderingEnvironment = renderingEnvironment;
			FontCache = fontCache;
			Printing = printing;
			State = state;
			EntityRenderResults = new List<EntityRenderResult>();
		}

		public DrawingContext Context { get; private set; }
		public PortableProjection Projection { get; private set; }
		public MapRenderingEnvironment RenderingEnvironment { get; private set; }
		public FontCache FontCache { get; private set; }
		public bool Printing { get; private set; }
		public object State { get; private set; }
		public LabelContext LabelContext { get; set; }
		public List<EntityRenderResult> EntityRenderResults { get; set; }
	}
}
