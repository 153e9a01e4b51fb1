/*
 * Rebuilds the map context menu each time it is about to pop up, from what lies under the stored
 * screen Position. A turningpoint hit in the overlay gives a delete entry first. Entity hits are
 * sorted by type priority and split into waypoint submenus and plain info entries. When no
 * waypoint produced a submenu, one is added for the bare map position. Position must be set before
 * the popup, because every hit test reads it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
	internal class MapContextMenu : MenuItem
	{
		private MapView map;
		private ApplicationEnvironment environment;
		private Point position;

		public MapContextMenu(MapView map, ApplicationEnvironment environment) : base()
		{
			this.map = map;
			this.environment = environment;
		}

		public Point Position
		{
			get { return this.position; }
			set { this.position = value; }
		}

		protected internal override void OnBeforePopup(EventArgs e)
		{
			base.OnBeforePopup(e);

			// Clearing first stops items from an earlier popup from piling up.
			this.SubItems.Clear();

			// Find turningpoint

			Turningpoint turningpoint = null;
			// Only the first turningpoint in the overlay results is used. Without a primary map
			// this lookup is skipped, but the entity hit test below still runs.
			if (this.map.PrimaryMap != null)
			{
			QuickHitTestResults qhtr = this.map.HitTest(this.position, true);
				foreach(object feature in qhtr.OverlayResults)
				if (feature is Turningpoint)
				{
					turningpoint = (Turningpoint)feature;
					break;
				}
			}

			if (turningpoint != null)
			{
					this.SubItems.Add(new DeleteTurningpointMenuItem(this.environment, turningpoint));
				this.SubItems.Add(new UI.MenuSeparator());
			}

			// Find spot entities

			List<Entity> entities = GetInspectionEntitiesAt(this.position);
			// Aerodromes sort first, then radio aids, then reporting points, then all else.
			// List.Sort is not stable, so entities with equal priority may come in any order.
			entities.Sort(CompareEntities);

			List<MenuItem> airMenuItems = new List<MenuItem>();
			List<MenuItem> otherMenuItems = new List<MenuItem>();
			bool addedWaypoint = false;

			// Add SpotEntity items

			foreach (Entity entity in entities)
			{
				if (entity is Waypoint)
				{
					EntityMenuItem m = new EntityMenuItem(
						this.environment,
						entity,
						((SpotEntity)(Waypoint)entity).Position);
					// A waypoint submenu with no sub-items is dropped and does not count as an
					// added waypoint.
					if (m.SubItems.Count != 0)
					{
						airMenuItems.Add(m);
						addedWaypoint = true;
					}
				}
				else if (!(entity is SpotElevation))
				{
					InspectMenuItem m = new InspectMenuItem(this.environment, entity);
					otherMenuItems.Add(m);
				}
			}

			// Add position item
			if (!addedWaypoint)
			{
				// The screen point is converted to world coordinates through the map projection.
				EntityMenuItem m = new EntityMenuItem(this.environment, null, this.map.Projection.LocalToWorld(this.position));
				if (m.SubItems.Count != 0) airMenuItems.Add(m);
			}

			foreach (MenuItem item in airMenuItems) this.SubItems.Add(item);
			// A separator goes between the waypoint submenus and the info entries only when info
			// entries exist.
			if (otherMenuItems.Count != 0) this.SubItems.Add(new MenuSeparator());
			foreach (MenuItem item in otherMenuItems) this.SubItems.Add(item);
		}

		private List<Entity> GetInspectionEntitiesAt(Point fingerPosition)
		{
			List<Entity> entities = new List<Entity>();

			// Find spot entities
			QuickHitTestResults qhtr = map.HitTest(fingerPosition, true);
			foreach(EntityRenderResult err in qhtr.EntityResults)
				entities.Add(err.Entity);

			return entities;
		}

		private static int CompareEntities(Entity e1, Entity e2)
		{
			return GetPriority(e1).CompareTo(GetPriority(e2));
		}

		/// <summary>
		/// Lower numbers sort earlier. For example, an aerodrome (0) comes before a radio aid (1),
		/// and all unlisted types share 5.
		/// </summary>
		private static int GetPriority(Entity entity)
		{
			if (entity is Aerodrome) return 0;
			if (entity is RadioAid) return 1;
			if (entity is ReportingPoint) return 2;
			return 5;
		}
	}

}
