/*
 * Shows the NOTAM briefing as HTML in a web view, either for all NOTAMs or, when an aerodrome is
 * passed, for that aerodrome alone. The HTML source exists only while the screen is visible:
 * OnAppearing creates and hooks it and loads its HTML, and OnDisappeared unhooks it, drops it and
 * records the close time. That close time decides whether the next load restores the scroll
 * position. Links clicked in the page come back through OnWebViewCommand: "showDetails" opens a
 * popup and every other command goes to the HTML source. The Show on Map button and the mapping
 * options are kept in step through the options' change event.
 */
using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    class NotamBriefingScreen : SimpleWebViewController
    {
        private readonly ApplicationEnvironment environment;
        /// <summary>
        /// Null means the general briefing with a toolbar; otherwise it is passed to the HTML
        /// source, which builds the briefing for it.
        /// </summary>
        private readonly Aerodrome airfield;
        /// <summary>
        /// Non-null only between OnAppearing and OnDisappeared, so every handler that uses it
        /// checks for null first.
        /// </summary>
        private NotamHtmlOutputInteraction html;
        /// <summary>
        /// Stays DateTime.MinValue until the first disappearance, so the first appearance never
        /// restores scroll.
        /// </summary>
        private DateTime lastClosed;
        private readonly ToolBarButton buttonFiltering;
        private readonly ToolBarButton buttonShowOnMap;

        public NotamBriefingScreen(ApplicationEnvironment environment) : this(environment, null)
        {
        }

        public NotamBriefingScreen(ApplicationEnvironment environment, Aerodrome airfield)
        {
            this.environment = environment;
            this.airfield = airfield;
            Title = "NOTAM";

            buttonFiltering = new ToolBarButton(Properties.LanguageStrings.ButtonFiltering, null);
            buttonFiltering.Click += OnFilteringButtonActivate;

            buttonShowOnMap = new ToolBarButton("Show on Map", null) { Alignment = ToolBarButtonAlignment.Right };
            // Set from the option at construction; afterwards only OnMappingOptionsChanged updates
            // it, and only while the screen is visible.
            buttonShowOnMap.Checked = environment.Options.MappingOptions.CurrentMappingOptions.ShowNotam;
            buttonShowOnMap.Image = ExampleMapImages.GetOrCreateEntityImage(ExampleMapImages.ExampleNotamAirspace, 16);
            buttonShowOnMap.Click += OnShowOnMapActivate;

            // Both buttons are always built, but only the general briefing shows them; a
            // single-aerodrome briefing has an empty toolbar.
            if (airfield == null)
            {
                ToolBar.AddButton(buttonFiltering);
                ToolBar.AddButton(buttonShowOnMap);
            }
        }

        protected override void OnWebViewCommand(string command, string parameters, System.Drawing.PointF point)
        {
            if (command == "showDetails")
            {
                // The click can arrive after OnDisappeared has cleared html, so this branch
                // guards against that the way the else branch does.
                Notam found = html != null ? html.FindNotamFromParameters(parameters) : null;
                if (found != null)
                {
                    // The NOTAM is wrapped in an airspace with default geometry for the
                    // information screen, and the popup is anchored to a 1×1 rectangle at the
                    // click point.
                    UserInterfaceHelpers.LaunchInPopup(
                        new EntityInformationScreen(NotamDefaultAirspace.CreateWithDefaultGeometry(found), environment, EntityInformationContext.NotamBriefing),
                        WebView, new System.Drawing.RectangleF(point, new System.Drawing.SizeF(1, 1)), true);
                }
            }
            else
            {
                // Commands that arrive after the screen has closed are dropped.
                if (html != null)
                {
                    html.HandleBrowserCommand(command, parameters);
                }
            }
        }

        private void OnFilteringButtonActivate(object sender, EventArgs e)
        {
            LaunchFilteringScreen();
        }

        public Planning.PlanningServices PlanningServices
        {
            get { return environment.PlanningServices; }
        }

        public NotamBriefingOptions NotamBriefingOptions
        {
            get { return environment.Options.NotamBriefingOptions; }
        }

        /// <summary>
        /// Shows again every NOTAM the user has hidden.
        /// </summary>
        public void UnhideAll()
        {
            environment.DataManager.NotamManager.UnhideAllNotams();
        }

        /// <summary>
        /// Returns one hidden NOTAM to the briefing and the map.
        /// </summary>
        public void RequestNotamUnhide(Notam notam)
        {
            environment.DataManager.NotamManager.UnhideNotam(notam);
        }

        /// <summary>
        /// Shows the NOTAM's area on the map.
        /// </summary>
        public void NotifyNotamRequiresHighlight(Notam notam)
        {
            MapHighlightingUtilities.HighlightNotam(environment.HighlightingService, notam, environment.DataManager, true);
        }

        /// <summary>
        /// Opens the NOTAM filtering screen on the options the briefing uses.
        /// </summary>
        public void LaunchFilteringScreen()
        {
            bool allowManualDates = Garvelix.Aviation.Managers.NotamMappingOptions.ShouldAllowManualDates(environment.Trip.SelectedJourney);
            UserInterfaceHelpers.LaunchModally(new NotamFilteringScreen(environment.Options.NotamBriefingOptions, environment.Options.NotamMappingOptions, allowManualDates, environment.DataManager, environment.NotamDownloadManager, environment.PlanningServices.PenetrationCalculation), this, true);
        }

        /// <summary>
        /// Removes the NOTAM views of a list.
        /// </summary>
        public static void ClearTable(Android.Widget.LinearLayout layout)
        {
            layout.RemoveAllViews();
        }

        private void OnShowOnMapActivate(object sender, EventArgs e)
        {
            // Only the option is flipped here; the button's Checked state is set in
            // OnMappingOptionsChanged.
            environment.Options.MappingOptions.CurrentMappingOptions.ShowNotam = !environment.Options.MappingOptions.CurrentMappingOptions.ShowNotam;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the removal in OnDisappeared, so a visible screen holds exactly one
            // subscription.
            environment.Options.MappingOptions.OptionsChanged += OnMappingOptionsChanged;

            // Skips the rebuild if OnAppearing runs again without an OnDisappeared in between.
            if (html == null)
            {
                html = new NotamHtmlOutputInteraction(airfield);
                html.Hook(environment);
                html.ShouldRefreshBrowser += ShouldRefreshBrowser;

                // restore the scroll position if the screen was closed only recently
                bool justReloaded = (DateTime.UtcNow < lastClosed.AddMinutes(1));
                // Example: closed at 10:00:30 UTC and reopened at 10:01:10, that is before
                // 10:01:30, so scroll is restored; reopened at 10:01:40, it is not.
                RefreshBrowser(false, justReloaded);
            }
        }

        public override void OnDisappeared()
        {
            if (html != null)
            {
                html.Unhook();
                // Unhooks and unsubscribes before dropping the reference, so the old source no
                // longer calls back into this screen.
                html.ShouldRefreshBrowser -= ShouldRefreshBrowser;
                html = null;
            }
            // Read by the next OnAppearing to decide on scroll restoration.
            lastClosed = DateTime.UtcNow;
            environment.Options.MappingOptions.OptionsChanged -= OnMappingOptionsChanged;
            base.OnDisappeared();
        }

        private void OnMappingOptionsChanged(object sender, EventArgs e)
        {
            buttonShowOnMap.Checked = environment.Options.MappingOptions.CurrentMappingOptions.ShowNotam;
        }

        private void ShouldRefreshBrowser(object sender, HtmlRefreshEventArgs e)
        {
            RefreshBrowser(e.ShouldSaveScrollPosition, e.ShouldRestoreScrollPosition);
        }

        private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
        {
            // Needs html to be non-null; it is called only right after creation and from html's
            // own refresh event.
            LoadHtmlString(html.GenerateHtml(), shouldSaveScrollPosition, shouldRestoreScrollPosition);
        }
    }
}
