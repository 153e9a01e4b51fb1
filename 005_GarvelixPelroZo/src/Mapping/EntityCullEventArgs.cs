using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Asks the handlers whether an entity that is on the map should be left out of this render.
	/// One instance is reset for each entity of a render.
	/// </summary>
	internal class EntityCullEventArgs : EventArgs
	{
		public EntityCullEventArgs(Entity entity, PortableProjection projection)
		{
			Projection = projection;
			Reset(entity);
		}

		public Entity Entity { get; private set; }

		public PortableProjection Projection { get; private set; }

		public bool ShouldCull { get; set; }

		public void Reset(Entity entity)
		{
			Entity = entity;
			ShouldCull = false;
		}
	}
}
