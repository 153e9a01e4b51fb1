/*
 * Shows the plate list as HTML in a web view, with a search box stacked above it by
 * WebViewSearchBarLayout. Populate asks the subclass for HtmlParts, switches off the border, and
 * loads the document it builds. Commands sent from the page delete plates, open user documents or
 * delete them, and anything else goes to the base controller. Search typing is debounced by a 300
 * ms timer that is created in OnAppearing and disposed in OnDisappeared, so the timer only exists
 * while the screen is shown. The two small table item classes only add constructors.
 */
using System;

using System.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Drawing;
using Garvelix.Aviation;
using Android.Views;
using Android.Widget;



namespace Garvelix.PelroZo.Briefing {
	internal abstract class PlateListScreenBase2 : PlateWebViewController {

		private ApplicationEnvironment environment;

		private EditText searchBar;
		private bool ignoreDownloadedPlatesChanged;
		private IndependentTimer searchRefreshTimer;
		

		protected PlateListScreenBase2(ApplicationEnvironment environment) : base(environment) {
			this.environment = environment;


			var inflater = (LayoutInflater)Context.GetSystemService(Android.Content.Context.LayoutInflaterService);

			searchBar = new EditText(Context);
			searchBar.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagNoSuggestions;
			searchBar.SetTextColor(Android.Graphics.Color.Black);
			searchBar.Hint = "Search";

			// Seems a bit odd that this needs to be here, but is the only way to reliably get the search layout to update on load
			Content = null;
			Content = new WebViewSearchBarLayout(searchBar, WebView);

			ToolBar.BackgroundColor = Garvelix.PelroZo.UI.SlidingViewDelegate.CreateOrange(string.Empty, string.Empty).Color3;
		}


		protected override void OnWebViewCommand(string command, string parameters, PointF point) {
			switch (command) {
			case "deletePlate":
				// A non-numeric parameter makes int.Parse throw here; the invariant culture keeps
				// the digits from being parsed by the device locale.
				int plateId = int.Parse(parameters, System.Globalization.CultureInfo.InvariantCulture);
				Garvelix.Aviation.AirfieldPlate plate = environment.PlanningServices.PlateDownloadManager.FindPlate(plateId);
				// An id that the download manager does not know is ignored without any message.
				if (plate == null)
					return;

				environment.PlateFileManager.DeletePlateFile(plate);
				return;

			case "showUserDocument":
				// The page sends the document path relative to the documents folder, and it is
				// joined to that folder before being opened.
				string filePath = System.IO.Path.Combine(StorageServices.Instance.DocumentsPath, parameters);
				LaunchPdf(filePath);

				return;

			case "deleteUserDocument":
				filePath = System.IO.Path.Combine(StorageServices.Instance.DocumentsPath, parameters);
				DeleteUserDocumentFile(filePath);
				// Populate runs even when the delete failed and an error was shown, so the page
				// always reflects what is on disk.
				Populate();

				return;
			}


			// Any command not handled above falls through to the base controller.
			base.OnWebViewCommand(command, parameters, point);
		}
		


		/// <summary>
		/// A failure to delete is shown to the user as an error message instead of being thrown
		/// back into the web view command handler.
		/// </summary>
		private void DeleteUserDocumentFile(string path) {
			try {
				Garvelix.Aviation.FileSystem.DeleteFile(path);

			} catch (Exception ex) {
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
			}
		}


		protected abstract HtmlParts GenerateHtml();


		private void Populate() {
			HtmlParts parts = GenerateHtml();
			// The border is switched off after the subclass builds its parts, so this setting
			// overrides whatever the subclass chose.
			parts.NoBorder = true;

			string html = HtmlOutput.CreateHtmlDocument(parts, false);
			LoadHtmlString(html, true, true);
		}

		protected void NotifyBulkDownloadStarting(PlateDownloadAllScreen screen) {
			ignoreDownloadedPlatesChanged = true;
			screen.Disappeared += (o, e) => {
				ignoreDownloadedPlatesChanged = false;
				this.Populate();
			};
		}

		

		public override void OnAppearing() {
			base.OnAppearing();
			this.environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged += OnPlateAvailabilityChanged;
			this.environment.PlateFileManager.DownloadedPlatesChanged += OnDownloadedPlatesChanged;

			searchBar.TextChanged += OnSearchTextChanged;
			// A new timer is created on each appearance because OnDisappeared disposes the
			// previous one; OnSearchTextChanged depends on it, and the text handler is only
			// attached while the timer exists.
			searchRefreshTimer = new IndependentTimer(TimeSpan.FromMilliseconds(300));
			searchRefreshTimer.Tick += OnSearchRefreshTimerTick;
			// Loads the page once on appearing, because no event has fired yet.
			Populate();
		}

		

		public override void OnDisappeared() {
			base.OnDisappeared();
			this.environment.PlanningServices.PlateDownloadManager.PlateAvailabilityChanged -= OnPlateAvailabilityChanged;
			this.environment.PlateFileManager.DownloadedPlatesChanged -= OnDownloadedPlatesChanged;

			searchBar.TextChanged -= OnSearchTextChanged;
			searchRefreshTimer.Tick -= OnSearchRefreshTimerTick;
			searchRefreshTimer.Dispose();
		}

		private void OnSearchRefreshTimerTick(object sender, EventArgs e) {
			// Stopping first makes each tick fire once, so there is one Populate per pause in
			// typing.
			searchRefreshTimer.Stop();
			Populate();
		}


		public string SearchText {
			get { return searchBar != null && searchBar.Text != null ? searchBar.Text.Trim() : string.Empty; }
			set { if (searchBar != null) searchBar.Text = value; }
		}


		/// <summary>
		/// Restarting on every change debounces the search: typing "abc" quickly restarts the 300
		/// ms wait three times, then one Populate runs 300 ms after the last key.
		/// </summary>
		private void OnSearchTextChanged(object sender, EventArgs e) {
			searchRefreshTimer.Stop();
			searchRefreshTimer.Start();
		}

		private void OnPlateAvailabilityChanged(object sender, EventArgs e) {
			OnPlateAvailabilityChanged();
		}

		protected virtual void OnPlateAvailabilityChanged() {
			this.Populate();
		}
		
		private void OnDownloadedPlatesChanged(object sender, EventArgs e) {
			if (!ignoreDownloadedPlatesChanged)
				this.Populate();
		}
		
		
		/// <summary>
		/// Matches a case-insensitive substring of the file name; empty search text matches every
		/// file.
		/// </summary>
		protected bool FileMatchesSearchCriteria(string file) {
			string searchText = this.SearchText;
			if (searchText.Length == 0)
				return true;

			return (file.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1);
		}
		/// <summary>
		/// Names match on a substring, while the ICAO and local identifiers match only when they
		/// equal the whole search text, ignoring case.
		/// </summary>
		protected bool PlateMatchesSearchCriteria(Aerodrome airfield, AirfieldPlate plate) {
			string searchText = this.SearchText;
			if (searchText.Length == 0)
				return true;

			if (airfield != null) {
				if (airfield.Name.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1)
					return true;

				if (airfield.IcaoEntity != null && StringComparer.InvariantCultureIgnoreCase.Compare(airfield.IcaoEntity.Identifier, searchText) == 0)
					return true;

				if (airfield.LocalIdentifier.Length > 0 && StringComparer.InvariantCultureIgnoreCase.Compare(airfield.LocalIdentifier, searchText) == 0)
					return true;
			}

			if (plate != null && plate.Name.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) != -1)
				return true;

			return false;
		}

	}







	/// <summary>
	/// Stacks two children: the top view keeps its measured height, and the content view fills the
	/// space left below it.
	/// </summary>
	internal class WebViewSearchBarLayout : ViewGroup
	{
		View topView;
		View contentView;

		public WebViewSearchBarLayout(Android.Views.View topView, Android.Views.View contentView) : base(UserInterfaceHelpers.CurrentActivity) {
			this.topView = topView;
			this.contentView = contentView;

			this.AddView(topView);
			this.AddView(contentView);

			this.SetBackgroundColor(Android.Graphics.Color.Argb(255, 241, 241, 241));
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			base.OnMeasure(widthMeasureSpec, heightMeasureSpec);

			int width = MeasureSpec.GetSize(widthMeasureSpec);
			int height = MeasureSpec.GetSize(heightMeasureSpec);

			// The top view is measured with the parent's own specs, so its measured height decides
			// how much room is left for the content.
			this.MeasureChild(topView, widthMeasureSpec, heightMeasureSpec);
			unchecked {
				// The content may use at most the remaining height: with a height of 800 and a top
				// view of 100, the content gets AtMost 700.
				this.MeasureChild(contentView, MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.AtMost),
				                  MeasureSpec.MakeMeasureSpec(height - topView.MeasuredHeight, MeasureSpecMode.AtMost));
			}

			// The layout always takes the full size from the specs, whatever its children
			// measured.
			this.SetMeasuredDimension(width, height);
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			// The bounds are local to this view, so their origin is (0, 0) whatever the left and
			// top offsets are.
			Rectangle bounds = new Rectangle(0, 0, right - left, bottom - top);

			topView.Layout(new Rectangle(bounds.X, bounds.Y, bounds.Width, topView.MeasuredHeight));

			// Moving the top edge down and shrinking the height by the same amount places the
			// content directly under the top view, with the bottom edge unchanged.
			bounds.Y += topView.MeasuredHeight;
			bounds.Height -= topView.MeasuredHeight;

			this.contentView.Layout(bounds);
		}

	}



	internal class LongTableViewItem : Garvelix.PelroZo.UI.TableViewItem
	{
		public LongTableViewItem(string text) : base(text) { }


		protected internal override void OnWillAppear() {
			base.OnWillAppear();
		}
	}


	internal class SmallTableViewItem : Garvelix.PelroZo.UI.TableViewItem
	{
		public SmallTableViewItem(string text) : base(text) { }
		/// <summary>
		/// The detail text is set after the base constructor has stored the main text.
		/// </summary>
		public SmallTableViewItem(string text, string detail) : base(text) {
			this.Detail = detail;
		}


		protected internal override void OnWillAppear() {
			base.OnWillAppear();
		}
	}







}
