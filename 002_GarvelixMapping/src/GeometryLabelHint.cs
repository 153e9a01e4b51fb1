/*
 * Marks a run of points as a starting index plus a count; a zero count, as in the default None
 * value, makes it invalid.
 */
#nullable enable
namespace Garvelix.Mapping {
	public struct GeometryLabelHint {
		public static readonly GeometryLabelHint None = default;

		public ushort StartPoint;
		public ushort PointSpan;

		public GeometryLabelHint(ushort startPoint, ushort pointSpan) {
			StartPoint = startPoint;
			PointSpan = pointSpan;
		}

		public bool IsValid {
			get {
				return PointSpan > 0;
			}
		}
	}
}
