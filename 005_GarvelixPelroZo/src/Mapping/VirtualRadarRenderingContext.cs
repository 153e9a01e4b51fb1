/*
 * Carries per-render state for virtual radar drawing: the drawing context, scale factors, a label
 * context sized from the text scale, and the last horizontal position recorded per entity, which
 * thins out spot entities drawn too close together.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    internal class VirtualRadarRenderingContext : IDisposable
    {
		private DrawingContext context;
		private Dictionary<Entity, float> lastSpotEntityPositions;
		private float textScale;
		private float waypointScale;
		private LabelContext labelContext;

		public VirtualRadarRenderingContext(DrawingContext context, float textScale, float waypointScale)
		{
            this.context = context;
            this.textScale = textScale;
            this.waypointScale = waypointScale;

			this.lastSpotEntityPositions = new Dictionary<Entity, float>();
			// The label font size is the default font size multiplied by textScale, so a textScale
			// of 2 doubles it.
			this.labelContext = new LabelContext(FontCache.DefaultFontSize * this.textScale);
		}

		// Records the position for this entity; returns true if it is significantly beyond the last recorded position (or none was recorded)
		public bool AllowSpotEntity(Entity entity, float position)
		{
            // Every call records the position, even one that is rejected. With threshold T and a
            // last record of 100, a position of exactly 100 + T is rejected because the test is
            // strict, anything above it is allowed, and any position below 100 is also rejected.
            bool allow = true;
			float d;
			if (this.lastSpotEntityPositions.TryGetValue(entity, out d))
				allow = position > d + spotEntitySeparationThreshold;
			this.lastSpotEntityPositions[entity] = position;
			return allow;
		}

		public DrawingContext Context
		{
			get { return this.context; }
		}

		public LabelContext LabelContext
		{
			get { return this.labelContext; }
		}

		public float WaypointScale
		{
			get { return this.waypointScale; }
		}

		/// <summary>
		/// Shared by all instances and computed once from ScaledRendering.MM(5).
		/// </summary>
		private static float spotEntitySeparationThreshold = ScaledRendering.MM(5);

		public void Dispose()
		{
		}
    }
}
