/*
 * Links the Direct To page to navigation. Hook subscribes to position and glide-result changes and
 * raises ShouldRefreshBrowser so the host reloads the page. GenerateHtml rebuilds the page and
 * keeps the waypoint array whose indices the row links carry. HandleBrowserCommand maps a directTo
 * index back into that array and sends the aircraft there. Hook must come before GenerateHtml or
 * any command, because Unhook sets the environment to null.
 */
using System;
using System.Globalization;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Briefing;

internal class DirectToHtmlOutputInteraction
	{
		ApplicationEnvironment environment;
		/// <summary>
		/// Set only by GenerateHtml. It stays null until the first page is built, and also when the
		/// position was unknown.
		/// </summary>
		Waypoint[] resultWaypoints;

		public event EventHandler<HtmlRefreshEventArgs> ShouldRefreshBrowser;

		/// <summary>
		/// Raises the should refresh browser event.
		/// </summary>
		protected virtual void OnShouldRefreshBrowser(HtmlRefreshEventArgs e)
		{
			if (ShouldRefreshBrowser != null)
			{
				ShouldRefreshBrowser.Invoke(this, e);
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Garvelix.SkyDemon.Briefing.DirectToHtmlOutputInteraction"/> class.
		/// </summary>
		public DirectToHtmlOutputInteraction()
		{
		}

		/// <summary>
		/// Hook the specified environment.
		/// </summary>
		/// <param name="environment">Environment.</param>
		public void Hook(ApplicationEnvironment environment)
		{
			this.environment = environment;

			// Both sources feed one handler, so any change to position or glide results causes a
			// full page rebuild.
			environment.InFlightServices.NavigationData.GetPositionMonitor(1).ValueChanged += OnDependentItemChanged;
			environment.InFlightServices.GlideSafe.ResultsChanged += OnDependentItemChanged;
		}
		
		/// <summary>
		/// Unhook this instance.
		/// </summary>
		public void Unhook()
		{
			// Removes the same two handlers Hook added, using the same monitor argument, before
			// the environment is cleared.
			environment.InFlightServices.NavigationData.GetPositionMonitor(1).ValueChanged -= OnDependentItemChanged;
			environment.InFlightServices.GlideSafe.ResultsChanged -= OnDependentItemChanged;
			
			environment = null;
		}
			
		private void OnDependentItemChanged (object sender, EventArgs e)
		{
			// Asks for the scroll position to be saved and restored, so a live update does not
			// jump the list back to the top.
			RequestRefresh(true);
		}
	
		private void RequestRefresh(bool shouldSaveScrollPosition)
		{
			OnShouldRefreshBrowser(new HtmlRefreshEventArgs(shouldSaveScrollPosition, true));
		}
			
		public void HandleBrowserCommand(string command, string parameters)
		{
			if (command == "directTo")
			{
				// Get index, and check it's valid
				int index = int.Parse(parameters, CultureInfo.InvariantCulture);
				// Ignores a command when no page has been built or the index is out of range. For
				// example, with 16 rows only indices 0 to 15 are accepted.
				if (resultWaypoints == null || index < 0 || index > resultWaypoints.Length - 1)
					return;

				// Get waypoint and direct to
				Waypoint wpt = resultWaypoints[index] as Waypoint;
				DirectTo(wpt.Position);
			}
		}

		private void DirectTo(EarthPosition position)
		{
			NavigationServices navigation = environment.InFlightServices;

			// Direct To target should always become a "Direct To target" wherever possible.

			if (Garvelix.PelroZo.Navigation.NavigationServices.CanTakeShortcut(navigation.CourseGuard, position))
			{
				// When the course guard allows a shortcut to this position, the current route is
				// shortcut rather than replaced.
				navigation.TakeShortcut(position);
			}
			else
			{
				// Otherwise the position is resolved back to a known waypoint. If none matches, an
				// unnamed user waypoint is made so that RouteDirect always has a target.
				Waypoint wpt = environment.DataManager.WaypointManager.ResolveWaypoint(position);
				if (wpt == null)
				{
					wpt = new UserWaypoint(string.Empty, string.Empty, position);
				}
				navigation.RouteDirect(environment.Trip, wpt);
			}
		}

		public string GenerateHtml()
		{
			// This replaces resultWaypoints, so later directTo indices refer to the page just
			// generated.
			HtmlParts parts = DirectToHtmlOutput.GenerateDetailHtmlOutput(environment, out resultWaypoints);
			parts.NoBorder = true;
			return HtmlOutput.CreateHtmlDocument(parts, false);
		}
	}
