using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A special placeholder entity that triggers a 'batch' rendering of all the other
	/// airfields in the view, and their detail graphics.
	/// </summary>
	/// <remarks>
	/// We don't do this for *every* airfield when they start rendering, because the entity
	/// map layer must be sorted by z-order, airfield backgrounds must render underneath
	/// many other things like geometries (if drawn), the range box layer, menu markers, etc.
	/// </remarks>
	public class AirfieldBackgroundEntity : SpotEntity
	{
		/// <summary>
		/// The fixed position does not matter because IsInside always returns true and culling
		/// depends only on scale.
		/// </summary>
		public AirfieldBackgroundEntity() : base(EarthPosition.PelroZo)
		{
		}

		/// <summary>
		/// Get the entity layer to which this entity is assigned.
		/// </summary>
		/// <value>
		/// The entity layer.
		/// </value>
		public override int MapLayer
		{
			get
			{
				// Layer 30 sets where the batch pass runs in the z-ordered entity list, so all
				// airfield backgrounds land below the layers above it.
				return 30;
			}
		}

		/// <summary>
		/// Called by the Map's culling system to determine whether the entity should be rendered.
		/// </summary>
		/// <param name="clippingRegion">A <see cref="SphereRegion"/> that represents the displayed area.</param>
		/// <param name="scale">The scale that the entity will be drawn at.</param>
		/// <param name="smallestDetailSize">The smallest detail that will be seen at this scale in geographical units (degrees arc).</param>
		/// <param name="smallestDetailSizeNm">The smallest detail that will be seen at this scale in nautical miles.</param>
		/// <returns>true if the entity should be culled, false otherwise.</returns>
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Cull at the same scale beyond which airfields don't render their backgrounds,
			// so we do less work overall.
			return scale > 250000;
		}

		/// <summary>
		/// Called when the map test is to return all the entities inside (or intersecting with,
		/// which also returns true) the clip region.
		/// </summary>
		/// <param name="clippingRegion">The clip region in question.</param>
		/// <returns>true if this entity is inside the clip region, false otherwise.</returns>
		public override bool IsInside(SphereRegion clippingRegion)
		{
			// Always inside!
			return true;
		}
	}
}
