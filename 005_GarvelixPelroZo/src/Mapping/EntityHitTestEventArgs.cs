using System;
using System.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// A tap on the map, as passed to an entity's hit test: the projection the entity was rendered
	/// with, the tapped position on the Earth and the tapped point in rendered coordinates.
	/// </summary>
	internal class EntityHitTestEventArgs : EventArgs
	{
		public EntityHitTestEventArgs(PortableProjection projection, EarthPosition position, PointF point)
		{
			Projection = projection;
			Position = position;
			Point = point;
		}

		public PortableProjection Projection { get; private set; }

		public EarthPosition Position { get; private set; }

		public PointF Point { get; private set; }
	}
}
