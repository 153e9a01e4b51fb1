/*
 * Shows the Direct To list as a modal web view. When the screen appears it creates and hooks a
 * DirectToHtmlOutputInteraction, loads its HTML and reloads whenever the interaction asks; when it
 * disappears it unhooks and drops that object. Tapping a row passes the command to the interaction
 * and then closes the modal. The Find button opens a waypoint finder, and its selection either
 * takes a shortcut or routes direct in the same way before closing the modal.
 */
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing;

internal class DirectToScreen : SimpleWebViewController
	{
		ApplicationEnvironment environment;
		DirectToHtmlOutputInteraction html;

		public DirectToScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;

			Title = LanguageStrings.WindowDirectTo;
			// Limits the modal to 90 mm, converted through ScaledRendering.
			MaximumModalWidth = (int)Garvelix.PelroZo.Drawing.ScaledRendering.MM(90);
			
			RightButton = new TableViewButton(LanguageStrings.ButtonFind, OnFindButtonClick);
		}

		private void OnFindButtonClick(object sender, System.EventArgs e)
		{
			Garvelix.PelroZo.UI.WaypointFinder finder = new Garvelix.PelroZo.UI.WaypointFinder(environment.DataManager, environment.PostCodeSearch, WaypointFinderDismissType.Modal);
			finder.SetNavigationData(environment.InFlightServices.NavigationData);
			finder.Title = LanguageStrings.WindowDirectTo;
			finder.WaypointSelected += OnWaypointSelected;
			finder.ShowDialog();
		}

		private void OnWaypointSelected(object sender, Garvelix.PelroZo.UI.WaypointFinderEventArgs e)
		{
			var navigation = environment.InFlightServices;
			var position = e.Position;

			if (Garvelix.PelroZo.Navigation.NavigationServices.CanTakeShortcut(navigation.CourseGuard, position))
			{
				navigation.TakeShortcut(position);
			}
			else
			{
				// The finder's own waypoint is used directly, while the list rows resolve theirs
				// from a position.
				navigation.RouteDirect(environment.Trip, e.Waypoint);
			}
			
			UserInterfaceHelpers.CloseModal();
		}

		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			// Commands that arrive while the screen is not showing, when html is null, are
			// ignored.
			if (html == null)
				return;

			html.HandleBrowserCommand(command, parameters);
			
			// The modal closes after every directTo command, including one ignored because its
			// index was invalid.
			if (command == "directTo")
			{
				// Dismiss the modal once a waypoint has been chosen
				UserInterfaceHelpers.CloseModal();
			}
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			
			html = new DirectToHtmlOutputInteraction();
			html.Hook(environment);
			// The first load neither saves nor restores the scroll position, since there is
			// nothing to keep yet.
			html.ShouldRefreshBrowser += OnShouldRefreshBrowser;

			RefreshBrowser(false, false);
		}

		public override void OnDisappeared()
		{
			// Terminate html interaction if we have one
			if (html != null)
			{
				// Detached before Unhook so that no refresh reaches this screen after it has gone.
				html.ShouldRefreshBrowser -= OnShouldRefreshBrowser;
				html.Unhook();
				html = null;
			}
			
			base.OnDisappeared();
		}

		void OnShouldRefreshBrowser(object sender, HtmlRefreshEventArgs e)
		{
			RefreshBrowser(e.ShouldSaveScrollPosition, e.ShouldRestoreScrollPosition);
		}

		void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			if (html == null)
				return;

			LoadHtmlString(html.GenerateHtml(), shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}
	}
