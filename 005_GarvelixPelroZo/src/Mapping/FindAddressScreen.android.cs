/*
 * Searches for street addresses as the user types and offers the matches as selectable positions.
 * Typing into the header EditText sets SearchText, which restarts a 500 ms timer. When it fires,
 * the trimmed text is geocoded on a background thread within the region's bounding box, and the
 * results come back through Post. They are turned into description and position rows, and tapping
 * one closes the modal and raises WaypointSelected. Each search owns a fresh Geocoder held in the
 * geocoder field. Results from any Geocoder other than the current one are dropped, which is how
 * newer input supersedes older searches.
 */
namespace Garvelix.PelroZo.Mapping
{
    using System;
    using Android.Content;
    using Android.Locations;
    using Android.OS;
    using Android.Text;
    using Android.Views;
    using Android.Widget;
    using Garvelix.Aviation;
    using Garvelix.Mapping;
    using Garvelix.PelroZo.Properties;
    using Garvelix.PelroZo.UI;

    using TextView = Android.Widget.TextView;

    internal class FindAddressScreen : SimpleTableViewController
    {
        /// <summary>
        /// Starts empty so the setter can compare the first typed text against it.
        /// </summary>
        private string searchText = String.Empty;
        private IndependentTimer searchTimer;
        private EditText searchBar;
        private SearchAddressResult[] results;
        private string resultError;
        private EarthClippingRegion region;
        /// <summary>
        /// Identifies the search whose results are still wanted, and is null when no search is
        /// pending.
        /// </summary>
        private Geocoder geocoder;

        public event EventHandler<WaypointFinderEventArgs> WaypointSelected;

        public FindAddressScreen(EarthClippingRegion region)
            : base(UserInterfaceHelpers.CurrentActivity)
        {
            this.region = region;
            this.Title = "Find Address";
            this.EmptyText = "Type a street address or postcode into the box above to search." +
                ApplicationEnvironment.NewLine + ApplicationEnvironment.NewLine +
                "Results near the current location of the map will be prioritised.";

            // Debounce: each text change restarts this countdown, so a search starts only 500 ms
            // after the last keystroke.
            this.searchTimer = new IndependentTimer(TimeSpan.FromMilliseconds(500));
            this.searchTimer.Tick += this.OnSearchTimerTick;

            LayoutInflater inflater = (LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService);
            this.searchBar = (EditText)inflater.Inflate(Resource.Layout.searchtextview, null);
            this.searchBar.InputType = InputTypes.ClassText | InputTypes.TextFlagNoSuggestions;
            this.searchBar.SetTextColor(Android.Graphics.Color.Black);
            // The search box sits as the header above the result list.
            this.HeaderView = this.searchBar;
            this.searchBar.TextChanged += this.OnTextChanged;
        }

        protected virtual void OnWaypointSelected(WaypointFinderEventArgs e)
        {
            if (this.WaypointSelected != null)
            {
                WaypointSelected(this, e);
            }
        }

        private void CancelCurrentSearch()
        {
            if (this.geocoder != null)
            {
                // Cancelling only forgets the geocoder. A running thread still finishes, but its
                // result fails the identity check in ProcessSearchResults.
                this.geocoder = null;
            }
        }

        private void StartSearch(string searchText)
        {
            CancelCurrentSearch();

            this.geocoder = new Geocoder(this.Context);
            // A local copy is captured so the thread and its posted callback keep the geocoder of
            // this search even after the field changes.
            Geocoder searchGeocoder = this.geocoder;

            var thread = new System.Threading.Thread(delegate()
            {
                try
                {
                    // Asks for at most 100 matches inside the box from (south, west) to (north,
                    // east), which Android uses to favour results in the current map region.
                    var results = searchGeocoder.GetFromLocationName(searchText, 100,
                        region.FurthestSouth, region.FurthestWest,
                        region.FurthestNorth, region.FurthestEast);

                    // Results are handed back through Post instead of being processed on the
                    // worker thread.
                    this.Post(delegate()
                    {
                        this.ProcessSearchResults(searchGeocoder, results);
                    });
                }
                catch
                {
                    // Any exception in the lookup is passed on as null results, which become the
                    // "Error" row.
                    this.Post(delegate()
                    {
                        this.ProcessSearchResults(searchGeocoder, null);
                    });
                }
            });

            // A background thread does not keep the process alive if the screen is abandoned
            // mid-search.
            thread.IsBackground = true;
            thread.Start();
        }

        private void ProcessSearchResults(Geocoder geocoder, System.Collections.Generic.IList<Android.Locations.Address> geocoderResults)
        {
            // Results from a superseded or cancelled search are ignored.
            if (geocoder != this.geocoder)
            {
                return;
            }

            this.resultError = null;
            this.results = null;
            // Clearing the field marks that no search is pending any more.
            this.geocoder = null;

            if (geocoderResults == null)
            {
                this.resultError = "Error";
                this.Populate();
                return;
            }

            var results = new System.Collections.Generic.List<SearchAddressResult>();
            foreach (var address in geocoderResults)
            {
                // Addresses lacking either coordinate cannot be placed and are dropped.
                if (address.HasLongitude && address.HasLatitude)
                {
                    // The description joins the non-null parts with ", ". For example, FeatureName
                    // "10", Thoroughfare "High Street", a null SubLocality and Locality "Town"
                    // give "10, High Street, Town".
                    string description = String.Empty;

                    description += (description.Length != 0 && address.FeatureName != null
                       ? ", " : "") + (address.FeatureName != null ? address.FeatureName : "");

                    description += (description.Length != 0 && address.Thoroughfare != null
                        ? ", " : "") + (address.Thoroughfare != null ? address.Thoroughfare : "");

                    description += (description.Length != 0 && address.SubLocality != null
                        ? ", " : "") + (address.SubLocality != null ? address.SubLocality : "");

                    description += (description.Length != 0 && address.Locality != null
                        ? ", " : "") + (address.Locality != null ? address.Locality : "");

                    // EarthPosition takes longitude first.
                    var position = new EarthPosition(address.Longitude, address.Latitude);
                    results.Add(new SearchAddressResult() { Description = description, Position = position });
                }
            }

            // No usable addresses gives an empty array, and PopulateCore then adds no section.
            this.results = results.ToArray();
            this.Populate();
        }

        protected override TableViewItemSource PopulateCore()
        {
            var categories = new System.Collections.Generic.List<TableViewCategory>();
            System.Collections.Generic.List<TableViewItem> items;

            // An error row takes precedence over results. With neither set, the list is empty.
            if (this.resultError != null)
            {
                items = new System.Collections.Generic.List<TableViewItem>();
                items.Add(new TableViewItem(this.resultError));
                categories.Add(new TableViewCategory(null, items));
            }
            else if (this.results != null)
            {
                items = new System.Collections.Generic.List<TableViewItem>();
                foreach (var result in this.results)
                {
                    // Each row shows the description with the formatted position as its detail
                    // text.
                    var item = new TableViewDetailItem(result.Description,
                        FormattingOptions.Default.FormatPosition(result.Position));

                    item.Tag = result;
                    item.Clicked += this.OnResultClicked;
                    items.Add(item);
                }

                if (items.Count != 0)
                {
                    categories.Add(new TableViewCategory(null, items));
                }
            }

            return new TableViewItemSource(categories);
        }

        private void OnResultClicked(object sender, EventArgs e)
        {
            SearchAddressResult ssr = (SearchAddressResult)((TableViewItem)sender).Tag;
            // The modal is closed before the event is raised. The event carries no second argument
            // and has Information set to false.
            UserInterfaceHelpers.CloseModal();
            this.OnWaypointSelected(new WaypointFinderEventArgs(ssr.Description, null, ssr.Position) { Information = false });
        }

        public override void OnAppeared()
        {
            base.OnAppeared();

            // Focusing is posted to the main looper so it runs after the appearance handling has
            // finished, not inside it.
            var handler = new Handler(this.Context.MainLooper);
            handler.Post(delegate()
            {
                this.searchBar.RequestFocus();
            });
        }

        private void OnSearchTimerTick(object sender, EventArgs e)
        {
            // The timer is one-shot per edit and switches itself off on the first tick.
            this.searchTimer.IsEnabled = false;
            CancelCurrentSearch();

            // Text that trims to nothing clears both the error and the results instead of
            // searching.
            string searchText = this.SearchText.Trim();
            if (searchText.Length != 0)
            {
                this.StartSearch(searchText);
            }
            else
            {
                this.resultError = null;
                this.results = null;
                this.Populate();
            }
        }

        private void TriggerSearch()
        {
            // Switching the timer off and then on is how the 500 ms countdown restarts.
            this.searchTimer.IsEnabled = false;
            this.searchTimer.IsEnabled = true;
        }

        public string SearchText
        {
            get { return this.searchText; }
            set
            {
                // Text that has not changed does not restart the timer.
                if (value != this.searchText)
                {
                    this.searchText = value;
                    TriggerSearch();
                }
            }
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            this.SearchText = this.searchBar.Text;
        }

        private class SearchAddressResult
        {
            public string Description;
            public EarthPosition Position;
        }
    }
}
