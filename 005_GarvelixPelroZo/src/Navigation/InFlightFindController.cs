using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// In-flight find: the waypoint finder, measured from the present position, and then the
	/// tools for the chosen waypoint (track it, view it, airfield information).
	/// </summary>
	internal class InFlightFindController
	{
		private ApplicationEnvironment environment;
		private PlanningScreen mainScreen;
		private WaypointFinder waypointFinder;

		public InFlightFindController(ApplicationEnvironment environment)
		{
			this.environment = environment;
		}

		public void Go(PlanningScreen mainScreen)
		{
			this.mainScreen = mainScreen;

			waypointFinder = new WaypointFinder(environment.DataManager, environment.PostCodeSearch, WaypointFinderDismissType.Modal);
			waypointFinder.SetNavigationData(environment.InFlightServices.NavigationData);
			waypointFinder.WaypointSelected += OnWaypointSelected;
			waypointFinder.ShowDialog();
		}

		private void OnWaypointSelected(object sender, WaypointFinderEventArgs e)
		{
			waypointFinder.WaypointSelected -= OnWaypointSelected;

			// The tools need a waypoint: the one chosen, the one at the chosen place, or a user
			// waypoint there.
			Waypoint waypoint = e.Waypoint ?? environment.DataManager.WaypointManager.ResolveOrFindCloseWaypoint(e.Position);
			if (waypoint == null)
				waypoint = new UserWaypoint(e.FeatureName ?? string.Empty, string.Empty, e.Position);

			environment.Options.SearchHistoryOptions.AddRecentSearch(e.Position, e.FeatureName);

			WaypointToolsScreen tools = new WaypointToolsScreen(environment, mainScreen, WaypointToolsScreenContext.InFlightFind, waypoint, null, DismissType.PopFromStack);
			// Pushed on the UI thread; the finder closes itself once the pick is handled.
			environment.EnqueueOperation(() => UserInterfaceHelpers.PushOnStack(tools));
		}
	}
}
