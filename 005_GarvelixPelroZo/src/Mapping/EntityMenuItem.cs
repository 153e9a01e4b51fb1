/*
 * Builds a submenu for one map entity, or for a bare map position when the entity is null, with
 * entries for route editing, alternate selection, information and direct routing. The constructor
 * chooses which sub-items exist from the entity's type and the current trip and navigation state.
 * It keeps each sub-item in its own field and wires all of them to one handler, which dispatches
 * by comparing the sender with those fields. The actions then edit the selected journey of the
 * shared trip or open an information display.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	internal class EntityMenuItem : MenuItem
	{
		private ApplicationEnvironment environment;
		private Entity entity;
		private EarthPosition position;

		private MenuItem appendToRouteItem;
		private MenuItem insertInRouteItem;
		private MenuItem setAsAlternateItem;
		private MenuItem routeHereNowItem;
		private MenuItem inspectItem;

		public EntityMenuItem(
			ApplicationEnvironment environment, Entity entity, EarthPosition position)
		{
			this.environment = environment;
			this.entity = entity;
			this.position = position;

			// A null entity is expected here: the caption falls back to the formatted position.
			this.Text =
				entity != null ?
				this.entity.ToString(EntityInformationFormattingType.Short) :
				Aviation.FormattingOptions.Default.FormatPosition(position);

			Waypoint waypoint = this.entity as Waypoint;

			// Route extensions

			if ((this.entity is Waypoint ||
				this.entity == null))
			{
				this.appendToRouteItem = new MenuItem();
				if (this.environment.Trip.SelectedJourney.Start.Position == EarthPosition.Unknown)
				{
					this.appendToRouteItem.Text = "Start Route Here";
				}
				else
				{
					this.appendToRouteItem.Text = "Append to Route";
				}

				this.appendToRouteItem.Activate += this.OnMenuItemClick;
				this.SubItems.Add(this.appendToRouteItem);
			}

			if (waypoint != null ||
				this.entity == null)
			{
				// Insertion is offered only when a leg is found for this position, with zero as
				// the last argument. The caption names that leg's finish, which is the point the
				// new turningpoint will go before.
				RhumbLineLeg leg = Navigation.CourseGuard.GetNavigatingLeg(
					environment.Trip.SelectedJourney.Legs, this.position, 0f);
				if (leg != null)
				{
					string name = this.environment.DataManager.WaypointManager.GetPositionName(leg.Finish.Position);
					string text = "Insert Before " + name;
					this.insertInRouteItem = new MenuItem();
					this.insertInRouteItem.Text = text;
					this.insertInRouteItem.Activate += this.OnMenuItemClick;
					this.SubItems.Add(this.insertInRouteItem);
				}
			}

			if (this.entity is Aerodrome)
			{
				this.setAsAlternateItem = new MenuItem();
				this.setAsAlternateItem.Text = "Set as Alternate";
				this.setAsAlternateItem.Activate += this.OnMenuItemClick;
				this.SubItems.Add(this.setAsAlternateItem);
			}

			// An information item appears only when the long form has more than one line, that is,
			// it contains a CRLF. A one-line text has nothing beyond its header. Instrument
			// reporting points never get this item.
			if (this.entity != null && this.entity.ToString(EntityInformationFormattingType.Long).IndexOf("\r\n") != -1)
			{
				if (!(this.entity is InstrumentReportingPoint))
				{
					this.inspectItem = new MenuItem();
					this.inspectItem.Text = "Information";
					if (this.entity is Aerodrome)
					{
						this.inspectItem.Text = "Approach Info";
					}
					this.inspectItem.Activate += this.OnMenuItemClick;
					this.SubItems.Add(this.inspectItem);
				}
			}

			// The separator goes in only when some item comes before Route Direct.
			if (this.SubItems.Count != 0)
			{
				this.SubItems.Add(new MenuSeparator());
			}

			this.routeHereNowItem = new MenuItem();
			this.routeHereNowItem.Text = "Route Direct";
			this.routeHereNowItem.Activate += this.OnMenuItemClick;
			// Route Direct is always added but is disabled while the aircraft's position is
			// unknown. RouteHereNow checks again when clicked, so an enabled state that has gone
			// stale still does nothing.
			this.routeHereNowItem.Enabled = environment.InFlightServices.NavigationData.Position != EarthPosition.Unknown;
			this.SubItems.Add(this.routeHereNowItem);
		}

		/// <summary>
		/// Sub-items that were never created stay null, so a real sender can't match them and falls
		/// through to no action.
		/// </summary>
		private void OnMenuItemClick(object sender, EventArgs e)
		{
			if (sender == this.appendToRouteItem)
			{
				AppendToRoute();
			}
			else if (sender == this.setAsAlternateItem)
			{
				SetAsAlternate();
			}
			else if (sender == this.routeHereNowItem)
			{
				RouteHereNow();
			}
			else if (sender == this.insertInRouteItem)
			{
				InsertInRoute();
			}
			else if (sender == this.inspectItem)
			{
				Inspect();
			}
		}

		/// <summary>
		/// Aerodromes open a modal approach window built from the environment's services, which is
		/// disposed when the dialog closes. Any other entity has its long text split at the first
		/// CRLF and shown as a dismissable message on the flight display that parents the map.
		/// </summary>
		private void Inspect()
		{
			if(this.entity is Aerodrome)
			{
				using (Navigation.ApproachInfoWindow approach = new Garvelix.PelroZo.Navigation.ApproachInfoWindow(
                    environment.DataManager,
                    (Aerodrome)this.entity,
					environment.InFlightServices.GpsServices,
					environment.InFlightServices.NavigationData,
					environment.InFlightServices.ExtendedCentrelinePlotter,
					environment.Options.AircraftDisplayOptions,
					environment.TafMetarContainer,
                    environment.NotamDownloadManager,
					environment.TerrainTileDiskCache,
					environment.InFlightServices.JourneyLogger))
				{
					approach.ShowDialog(environment.Interface);
				}
			}
			else
			{
				string header;
				string message;
				InspectMenuItem.StripEntityInformation(
					this.entity.ToString(EntityInformationFormattingType.Long, environment.DataManager),
					out header, out message);
				((Navigation.FlightDisplay)this.environment.Interface.Map.Parent).ShowDismissableMessage(
				header, message);
			}
		}

		private void InsertInRoute()
		{
			// The leg is looked up again at click time. If none is found now, nothing is inserted.
			RhumbLineLeg leg = Navigation.CourseGuard.GetNavigatingLeg(environment.Trip.SelectedJourney.Legs, this.position, 0f);
			if (leg != null)
			{
				int index = environment.Trip.SelectedJourney.Legs.IndexOf(leg);
				// Inserting at the found leg's index puts the new leg before it. For example, with
				// legs A, B, C and B found at index 1, the new leg takes index 1 and B moves to 2.
				environment.Trip.SelectedJourney.Legs.Insert(
					index, new RhumbLineLeg(new Turningpoint(this.position, ResolvedWaypointType.None), leg));
			}
		}

		private void RouteHereNow()
		{
			if (environment.InFlightServices.NavigationData.Position == EarthPosition.Unknown) return;

			Waypoint waypoint = environment.DataManager.WaypointManager.ResolveWaypoint(this.position);
			// A position that no waypoint resolves to becomes a user waypoint with empty strings,
			// so direct routing still works for any map point.
			if (waypoint == null) waypoint = new UserWaypoint(String.Empty, String.Empty, this.position);

			environment.InFlightServices.RouteDirect(environment.Trip, waypoint);
		}

		private void SetAsAlternate()
		{
			// The item is only created for aerodromes, and the cast to Waypoint relies on that.
			// The alternate is set to a leg holding a single turningpoint.
			environment.Trip.SelectedJourney.Alternate = new RhumbLineLeg(
				new Turningpoint((Waypoint)this.entity));
		}

		private void AppendToRoute()
		{
			// This passes the clicked position, not the entity.
			environment.Trip.SelectedJourney.AddTurningpoint(this.position);
		}
	}
}
