/*
 * Serves as the common base for flat airfield details: each subclass passes its geometry, a detail
 * type and a base layer, and the reported map layer is that base plus 50. Two factories build the
 * perimeter and signal square kinds.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public abstract class AirfieldDetail2D : GeometryEntity
	{
		private AirfieldDetail2DType type;
		private int mapLayer;

		protected AirfieldDetail2D(MultiplePointsGeometry geometry, AirfieldDetail2DType type, int mapLayer)
			: base(geometry)
		{
			this.type = type;
			this.mapLayer = mapLayer;
		}

		public AirfieldDetail2DType Type
		{
			get { return this.type; }
		}

		public override int MapLayer
		{
			// For example, a base layer of 10 is reported as 60.
			get { return mapLayer + 50; }
		}

		public static AirfieldDetail2D CreateMainPerimeter(MultiplePointsGeometry geometry)
		{
			return new AirfieldMainPerimeter(geometry);
		}

		public static AirfieldDetail2D CreateSignalSquare(MultiplePointsGeometry geometry)
		{
			return new AirfieldSignalSquare(geometry);
		}
	}
}
