using System;
using System.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Tests a point, in the coordinates the entity was rendered in, against an entity's
	/// rendering. Returns true on a hit, with a distance by which hits are ordered.
	/// </summary>
	internal delegate bool EntityHitTestFunction(PointF point, object data, PortableProjection projection, out double distance);

	/// <summary>
	/// What a render left behind for one entity, so that a tap on the map can find it. The map
	/// tries, in this order, HitTestFunction, HitTest, HitTestPolygon and HitTestBounds; the
	/// first one set is used.
	/// </summary>
	internal class EntityRenderResult
	{
		EntityRenderResult(Entity entity)
		{
			Entity = entity;
		}

		public Entity Entity { get; private set; }

		/// <summary>
		/// The rectangle the entity was drawn in, or RectangleF.Empty.
		/// </summary>
		public RectangleF HitTestBounds { get; private set; }

		/// <summary>
		/// The outline the entity was drawn with, in rendered coordinates.
		/// </summary>
		public PointF[] HitTestPolygon { get; private set; }

		public EntityHitTestFunction HitTestFunction { get; private set; }

		public object HitTestData { get; private set; }

		/// <summary>
		/// Returns the distance of a hit, or NaN when the entity is not hit.
		/// </summary>
		public Func<EntityHitTestEventArgs, double> HitTest { get; private set; }

		public static EntityRenderResult CreateHitTestRectangle(Entity entity, RectangleF bounds)
		{
			return new EntityRenderResult(entity) { HitTestBounds = bounds };
		}

		public static EntityRenderResult CreateHitTestPolygon(Entity entity, PointF[] polygon)
		{
			return new EntityRenderResult(entity) { HitTestPolygon = polygon };
		}

		/// <summary>
		/// A tap hits an area when its position is inside it; smaller areas come first.
		/// </summary>
		public static EntityRenderResult CreateHitTestAreaGeometry(Entity entity, AreaGeometry geometry)
		{
			var result = new EntityRenderResult(entity);
			result.HitTest = e => geometry.ContainsPosition(e.Position) ? (double)geometry.LargestDimensionNm : double.NaN;
			return result;
		}

		/// <summary>
		/// A tap hits a line when it is within half the touch size of the line as projected.
		/// </summary>
		public static EntityRenderResult CreateHitTestPolylineGeometry(Entity entity, PolylineGeometry geometry)
		{
			var result = new EntityRenderResult(entity);
			result.HitTestData = geometry;
			result.HitTestFunction = HitTestPolyline;
			return result;
		}

		static bool HitTestPolyline(PointF point, object data, PortableProjection projection, out double distance)
		{
			EarthPosition[] positions = ((PolylineGeometry)data).GetPoints();
			PointF[] line = new PointF[positions.Length];
			for (int i = 0; i < positions.Length; i++)
				line[i] = projection.WorldToLocalPlatform(positions[i]);

			distance = PolygonUtilities.DistanceToPolyline(point, line);
			return distance <= ScaledRendering.HitTestSize / 2f;
		}
	}
}
