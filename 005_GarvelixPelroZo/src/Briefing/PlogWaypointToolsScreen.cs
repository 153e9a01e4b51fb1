using System;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;

using Lang = Garvelix.PelroZo.Properties.LanguageStrings;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Shows an action sheet allowing the user to insert an item into the route before this one, or to remove this item from the route.
	/// </summary>
	internal class PlogWaypointToolsScreen : UI.SimpleTableViewController
	{
		private PlogViewer parent;
		private DataManager dataManager;
		private NavigationServices navigationServices;
		private Turningpoint turningpoint;
		private Waypoint waypoint;
		private WaypointFinder waypointFinder;

		/// <summary>
		/// Initializes a new instance of the PlogWaypointToolsScreen class.
		/// </summary>
		/// <param name="parent">The parent viewer.</param>
		/// <param name="dataManager">The data manager.</param>
		/// <param name="navigationServices">The navigation services.</param>
		/// <param name="turningpoint">The turningpoint to manipulate.</param>
		/// <param name="waypoint">The waypoint to to manipulate (or null if the user is not over a waypoint).</param>
		public PlogWaypointToolsScreen(PlogViewer parent, DataManager dataManager, NavigationServices navigationServices, Turningpoint turningpoint, Waypoint waypoint)
		{
			this.parent = parent;
			this.dataManager = dataManager;
			this.navigationServices = navigationServices;
			this.turningpoint = turningpoint;
			this.waypoint = waypoint;
			this.Title = dataManager.WaypointManager.GetPositionName(turningpoint);
		}

		/// <summary>
		/// When overridden in a derived class, populates the current items or categories.
		/// </summary>
		protected override UI.TableViewItemSource PopulateCore()
		{
			List<UI.TableViewCategory> categories = new List<UI.TableViewCategory>();
			List<UI.TableViewItem> items = new List<UI.TableViewItem>();

			items.Add(new UI.TableViewItem("Remove from Route"));
			// Remove from Route is always offered first.
			items[items.Count - 1].Clicked += OnRemoveWaypointClicked;

			// Shortcut appears only with a known current position and when the course guard allows
			// a shortcut to this point.
			if (navigationServices.NavigationData.Position != EarthPosition.Unknown && NavigationServices.CanTakeShortcut(navigationServices.CourseGuard, turningpoint.Position))
			{
				items.Add(new UI.TableViewItem(Lang.ButtonTakeShortcut));
				items[items.Count - 1].Clicked += OnTakeShortcut;
			}

			categories.Add(new UI.TableViewCategory(null, items));

			// Inserting before the finish of the alternate is not offered.
			if (turningpoint.Journey.Alternate == null || turningpoint != turningpoint.Journey.Alternate.Finish)
			{
				items = new List<UI.TableViewItem>();
				items.Add(new UI.TableViewItem("Insert Waypoint Before"));
				items[items.Count - 1].Clicked += OnInsertInRouteClicked;

				categories.Add(new UI.TableViewCategory(null, items));
			}

			if (waypoint != null)
			{
				items = new List<UI.TableViewItem>();
				Garvelix.PelroZo.EntityInformationScreen.PopulateItemsWithInformation(items, waypoint, dataManager);

				// The information section is added only if it has items.
				if (items.Count > 0)
				{
					categories.Add(new UI.TableViewCategory(null, items));
				}
			}

			return new UI.TableViewItemSource(categories);
		}
	
		private void OnTakeShortcut(Object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			navigationServices.TakeShortcut(this.turningpoint.Position);
		}

		private void OnInsertInRouteClicked(Object sender, EventArgs e)
		{
			// The finder is shown modally, so popovers close at once unless the split view allows
			// floating.
			if (UI.SplitView.AllowFloating)
			{
				UserInterfaceHelpers.DismissPopovers();
			}
			else
			{
				UserInterfaceHelpers.DismissPopoversImmediate();
			}

			waypointFinder = new UI.WaypointFinder(this.dataManager, null, UI.WaypointFinderDismissType.Modal);
			waypointFinder.WaypointSelected += OnWaypointSelected;

			// The handler is attached before the finder opens, since the dialog returns only
			// once the selection has come through the event.
			waypointFinder.ShowDialog();
		}

		private void OnWaypointSelected(Object sender, UI.WaypointFinderEventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			// The new leg runs from the chosen position to this turningpoint and goes in at the
			// index of the leg that finished here, so it comes before that leg.
			int index = this.turningpoint.Journey.Legs.IndexOf(turningpoint.RouteFinishingAt);
			RhumbLineLeg leg = new RhumbLineLeg(new Turningpoint(e.Position), this.turningpoint.RouteFinishingAt);
			this.turningpoint.Journey.Legs.Insert(index, leg);
		}

		private void OnRemoveWaypointClicked(Object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			// The turningpoint may already have left a journey; then no deletion is done.
			if (this.turningpoint != null && this.turningpoint.Journey != null)
			{
				this.turningpoint.Journey.DeleteTurningpoint(this.turningpoint, true);
			}
		}
	}
}
