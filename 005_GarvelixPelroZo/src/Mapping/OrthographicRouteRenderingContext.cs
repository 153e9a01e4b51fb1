using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Holds some state that's relevant to rendering a route on an orthographic screen, as opposed to a projected
	/// one - needed for rendering fixed-size text on a projection.
	/// </summary>
	class OrthographicRouteRenderingContext : IDisposable
	{
		/// <summary>
		/// Two placements of the same entity must be more than 5 mm apart (in scaled units) for the
		/// second to be drawn.
		/// </summary>
		private static float spotEntitySeparationThreshold = ScaledRendering.MM(5F);

		private DrawingContext context;
		private Dictionary<Entity, float> lastSpotEntityPositions;
		private MapFonts fonts;
		private float textScale;
		private float waypointScale;
		private LabelContext labelContext;

		public OrthographicRouteRenderingContext(DrawingContext context, float textScale, float waypointScale)
		{
			this.context = context;
			this.textScale = textScale;
			// The waypoint scale is stored already multiplied by the global rendering scale, so
			// callers must not apply that scale again.
			this.waypointScale = waypointScale * ScaledRendering.Scale;
			lastSpotEntityPositions = new Dictionary<Entity, float>();
			fonts = new MapFonts(textScale);
			labelContext = new LabelContext(FontCache.DefaultFontSize * textScale);
		}

		/// <summary>
		/// Determine whether the waypoint at the given position is too close to another instance of the same waypoint
		/// to be rendered - prevents duplication in multiple-elevation sectors.
		/// </summary>
		public bool AllowSpotEntity(Entity entity, float position)
		{
			var allow = true;
			float lastPosition;
			if (lastSpotEntityPositions.TryGetValue(entity, out lastPosition))
			{
				// Only a position beyond the last one plus the threshold is allowed, so positions
				// are expected to increase; an equal or smaller position is refused.
				allow = position > lastPosition + spotEntitySeparationThreshold;
			}
			// The position is recorded even when refused, so a run of close placements is measured
			// from the latest one, not from the last one drawn.
			lastSpotEntityPositions[entity] = position;
			return allow;
		}

		public DrawingContext Context { get { return context; } }
		public LabelContext LabelContext { get { return labelContext; } }
		public float WaypointScale { get { return waypointScale; } }

		public MapFonts Fonts { get { return fonts; } }

		public void Dispose()
		{
			// Only the fonts are disposed; the drawing context is passed in and left to its owner.
			fonts.Dispose();
		}
	}

	/// <summary>
	/// One of the labels that appear along the route.
	/// </summary>
	struct RouteLabel
	{
		/// <summary>
		/// Distance along the route to place the label.
		/// </summary>
		public double Distance;

		/// <summary>
		/// Altitude of the route at this label.
		/// </summary>
		public float Altitude;

		/// <summary>
		/// The text to display in the label.
		/// </summary>
		public string Text;
	}
}
