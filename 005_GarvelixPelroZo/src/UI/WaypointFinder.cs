/*
 * Searches waypoints and other map entities as the user types, and reports the chosen one through
 * WaypointSelected. Each change to the trimmed search text, and each change to the waypoint store,
 * restarts a 500 ms timer. When it fires, PerformSearch either repopulates at once for empty text
 * or starts a search on AeronauticalEntityFinder. Its ResultsArrived handler stores the results
 * and Populate rebuilds the list view as headed groups. Closing stops the timer, cancels the
 * running search and sets dismissed, so results that arrive late are dropped.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using System.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.UI
{
	internal partial class WaypointFinder : Form
	{
		/// <summary>
		/// This factor and a further 1.8 scale the user-waypoint symbol size into the icon size set
		/// in WaypointFinder_Load.
		/// </summary>
		public const float waypointSizeMultiplier = 1.25f;

		private DataManager dataManager;
		private PostCodeSearch postCodeSearch;
		private bool airfieldsOnly;
		/// <summary>
		/// Starts empty so the SearchText setter's inequality test starts a search only on a real
		/// change.
		/// </summary>
		private string searchText = string.Empty;
		private bool dismissed;
		private AeronauticalEntityFinder aeronauticalEntityFinder;
		private AeronauticalEntityResults aeronauticalResults;
		/// <summary>
		/// Holds the same bitmaps in the same order as ilWaypoints.Images, so a bitmap's IndexOf
		/// here is its image-list index.
		/// </summary>
		private List<Bitmap> images;

		public event EventHandler<WaypointFinderEventArgs> WaypointSelected;

		public WaypointFinder(DataManager dataManager, PostCodeSearch postCodeSearch)
		{
			this.dataManager = dataManager;
			this.postCodeSearch = postCodeSearch;

			InitializeComponent();

			aeronauticalEntityFinder = new AeronauticalEntityFinder(dataManager, postCodeSearch, EarthPosition.Unknown);
			aeronauticalEntityFinder.ResultsArrived += new EventHandler<AeronauticalEntityResultsEventArgs>(OnAeronauticalResultsArrived);

			images = new List<Bitmap>();

			// Removed again in Dispose; otherwise the waypoint manager would keep a reference to
			// this form and keep calling it.
			dataManager.WaypointManager.WaypointsChanged += OnWaypointsChanged;
		}

		protected virtual void OnWaypointSelected(WaypointFinderEventArgs e)
		{
			if (WaypointSelected != null)
				WaypointSelected(this, e);
		}

		private void OnAeronauticalResultsArrived(object sender, AeronauticalEntityResultsEventArgs e)
		{
			// A search that finishes after the dialog began closing must not touch the list.
			if (dismissed)
				return;

			aeronauticalResults = e.Results;

			Populate();
		}

		private void Populate()
		{
			// The items, the image list and the images mirror are cleared together to keep image
			// indices aligned.
			lvwResults.BeginUpdate();
			lvwResults.Items.Clear();
			ilWaypoints.Images.Clear();
			images.Clear();

			// Called directly so the OK button is disabled now that the list is empty.
			lvwResults_SelectedIndexChanged(lvwResults, EventArgs.Empty);

			// Results are shown only for non-empty text. The groups go in this order: waypoint
			// sections, then entity groups, then the coded-location group with its nearby
			// airfields.
			if (SearchText.Length >= 1 && aeronauticalResults != null)
			{
				if (aeronauticalResults.Waypoints.Count != 0)
					PopulateFromWaypoints(aeronauticalResults.Waypoints);

				if (aeronauticalResults.Entities != null && aeronauticalResults.Entities.Count != 0)
					PopulateFromEntities(aeronauticalResults.Entities);

				if (aeronauticalResults.CodedLocationResult != null)
					AddPositionedResult(aeronauticalResults.CodedLocationResult.Header, aeronauticalResults.CodedLocationResult.Waypoint);
			}
			else if (SearchText.Length == 0 && defaultItems != null)
				PopulateFromDefaultItems();

			lvwResults.EndUpdate();

			// The download button appears only when nothing was found, a postcode search exists,
			// the text is a UK postcode and the postcode file is not on disk.
			btnPostcodes.Visible = lvwResults.Items.Count == 0
				&& postCodeSearch != null
				&& PostCodeSearch.IsUKPostcode(SearchText)
				&& !FileSystem.FileExists(postCodeSearch.UKPostcodeFile);

			// A single result is selected at once, which enables OK, so pressing Enter (the
			// AcceptButton) picks it.
			if (lvwResults.Items.Count == 1)
				lvwResults.SelectedIndices.Add(0);

			lblHint.Visible = lvwResults.Items.Count == 0;
			lblHint.Text = (airfieldsOnly)
				? global::Garvelix.PelroZo.Properties.LanguageStrings.HelpAirfieldFinderPrompt
				: global::Garvelix.PelroZo.Properties.LanguageStrings.HelpWaypointFinderPrompt;
		}

		private void PopulateFromEntities(List<Entity> entities)
		{
			// Entities are split into airspace, airway sections and everything else, and each
			// non-empty part gets its own heading.
			List<Entity> airspaceEntities = new List<Entity>();
			List<Entity> routeEntities = new List<Entity>();
			List<Entity> geographyEntities = new List<Entity>();

			foreach (Entity entity in entities)
			{
				if (entity is AirspaceEntity)
					airspaceEntities.Add(entity);
				else if (entity is AirwaySection)
					routeEntities.Add(entity);
				else
					geographyEntities.Add(entity);
			}

			if (airspaceEntities.Count != 0)
				AddEntityGroup(airspaceEntities, global::Garvelix.PelroZo.Properties.LanguageStrings.ButtonMapFeaturesAirspace);
			if (routeEntities.Count != 0)
				AddEntityGroup(routeEntities, global::Garvelix.PelroZo.Properties.LanguageStrings.ButtonRoutes);
			if (geographyEntities.Count != 0)
				AddEntityGroup(geographyEntities, global::Garvelix.PelroZo.Properties.LanguageStrings.ButtonMapFeaturesGeography);
		}

		private void AddEntityGroup(List<Entity> entities, string heading)
		{
			ListViewGroup group = new ListViewGroup(heading);
			lvwResults.Groups.Add(group);

			foreach (Entity entity in entities)
				AddEntityItem(group, entity);
		}

		private void AddPositionedResult(string header, Waypoint waypoint)
		{
			ListViewGroup group = new ListViewGroup(header);
			lvwResults.Groups.Add(group);

			AddWaypointItem(group, waypoint);

			group = new ListViewGroup("Nearby Airfields");
			lvwResults.Groups.Add(group);

			AddNearbyAirfields(group, waypoint.Position);
		}

		private void AddNearbyAirfields(ListViewGroup group, EarthPosition position)
		{
			// The matches are sorted by ascending great-circle distance from the position and at
			// most 10 are listed. For example, 14 matches give the 10 nearest.
			List<Aerodrome> nearestWaypoints = new List<Aerodrome>(
				dataManager.WaypointManager.AerodromeManager.FindWithin(position, 25));

			nearestWaypoints.Sort(
				delegate(Aerodrome s1, Aerodrome s2)
				{
					return GreatCircle.CalculateDistance(position, s1.Position).CompareTo(
						GreatCircle.CalculateDistance(position, s2.Position));
				}
			);

			for (int sortedItem = 0; sortedItem < Math.Min(nearestWaypoints.Count, 10); sortedItem++)
			{
				AddWaypointItem(group, nearestWaypoints[sortedItem]);
			}
		}

		private void PopulateFromWaypoints(List<Waypoint> waypoints)
		{
			List<Waypoint> airfields = new List<Waypoint>();
			List<Waypoint> radioAids = new List<Waypoint>();
			List<Waypoint> userWaypoints = new List<Waypoint>();
			List<Waypoint> reportingPoints = new List<Waypoint>();
			List<Waypoint> terrain = new List<Waypoint>();
			List<Waypoint> others = new List<Waypoint>();

			foreach (Waypoint waypoint in waypoints)
			{
				// In airfield mode anything that is not an Aerodrome is dropped here.
				if (!IsValidResult(waypoint))
					continue;

				Aerodrome airfield = waypoint as Aerodrome;
				RadioAid radio = waypoint as RadioAid;
				UserWaypoint user = waypoint as UserWaypoint;
				ReportingPoint reporting = waypoint as ReportingPoint;
				MountainPass mountain = waypoint as MountainPass;

				// The tests run in this order, so a waypoint matching several types lands in the
				// first matching list.
				if (airfield != null)
					airfields.Add(airfield);
				else if (radio != null)
					radioAids.Add(radio);
				else if (user != null)
					userWaypoints.Add(user);
				else if (reporting != null)
					reportingPoints.Add(reporting);
				else if (mountain != null)
					terrain.Add(mountain);
				else
					others.Add(waypoint);
			}

			airfields.Sort(AeronauticalEntityFinder.SortAirfields);

			AddWaypointSection(global::Garvelix.PelroZo.Properties.LanguageStrings.HeadingAirfields, airfields);
			AddWaypointSection(global::Garvelix.PelroZo.Properties.LanguageStrings.OptionRadioNavigationAids, radioAids);
			AddWaypointSection("User Waypoints", userWaypoints);
			AddWaypointSection("Reporting Points", reportingPoints);
			AddWaypointSection(global::Garvelix.PelroZo.Properties.LanguageStrings.ButtonMapFeaturesGeography, terrain);
			AddWaypointSection(global::Garvelix.PelroZo.Properties.LanguageStrings.HeadingOther, others);
		}

		private void AddWaypointSection(string header, List<Waypoint> waypoints)
		{
			// An empty list adds no group, so no empty heading appears.
			if (waypoints.Count == 0)
				return;

			ListViewGroup group = new ListViewGroup(header);
			lvwResults.Groups.Add(group);

			// Each section is ordered by display name before its items are added.
			waypoints.Sort(
				delegate(Waypoint x, Waypoint y)
				{
					return x.GetNameForDisplay().CompareTo(y.GetNameForDisplay());
				}
			);

			foreach (Waypoint waypoint in waypoints)
				AddWaypointItem(group, waypoint);
		}

		private void AddWaypointItem(ListViewGroup group, Waypoint waypoint)
		{
			// The two strings fill the Name and Location columns.
			ListViewItem item = new ListViewItem(new string[]{
				waypoint.FriendlyNameAndIdentifier,
				Aviation.FormattingOptions.Default.FormatPosition(waypoint.Position)
			});

			item.Group = group;
			item.Tag = waypoint;

			// Bitmap uses reference equality, so a bitmap instance that is returned again shares
			// one image entry. For example, three aerodromes that get the same bitmap all use
			// index 0.
			Bitmap image = ExampleMapImages.GetOrCreateEntityImage(waypoint, ilWaypoints.ImageSize.Width);
			if (image != null)
			{
				int imageIndex = images.IndexOf(image);
				if (imageIndex == -1)
				{
					images.Add(image);
					ilWaypoints.Images.Add(image);
					imageIndex = images.Count - 1;
				}
				item.ImageIndex = imageIndex;
			}

			lvwResults.Items.Add(item);
		}

		private void AddEntityItem(ListViewGroup group, Entity entity)
		{
			// Entities show no position, so the Location column is left blank.
			ListViewItem item = new ListViewItem(new string[]{
				entity.GetNameForDisplay(),
				string.Empty
			});

			item.Group = group;
			item.Tag = entity;

			Bitmap image = ExampleMapImages.GetOrCreateEntityImage(entity, ilWaypoints.ImageSize.Width);
			if (image != null)
			{
				int imageIndex = images.IndexOf(image);
				if (imageIndex == -1)
				{
					images.Add(image);
					ilWaypoints.Images.Add(image);
					imageIndex = images.Count - 1;
				}
				item.ImageIndex = imageIndex;
			}

			lvwResults.Items.Add(item);
		}

		public void AllowGeometries()
		{
			aeronauticalEntityFinder.AllowGeometries = true;
		}

		private void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
		{
			if ((e.KeyCode == Keys.Down || e.KeyCode == Keys.Up) && lvwResults.Items.Count != 0)
			{
				// With no single selection, Up starts from int.MaxValue and is clamped to the last
				// item, and Down starts from -1 and lands on item 0. With 5 items and item 4
				// selected, Down stays on 4.
				int sortedItem = (lvwResults.SelectedIndices.Count == 1) ? lvwResults.SelectedIndices[0] : (e.KeyCode == Keys.Up ? int.MaxValue : -1);
				if (e.KeyCode == Keys.Up)
					sortedItem = Math.Max(Math.Min(sortedItem - 1, lvwResults.Items.Count - 1), 0);
				else
					sortedItem = Math.Min(sortedItem + 1, lvwResults.Items.Count - 1);

				lvwResults.SelectedIndices.Clear();
				lvwResults.SelectedIndices.Add(sortedItem);
				lvwResults.FocusedItem = lvwResults.Items[sortedItem];
				lvwResults.EnsureVisible(sortedItem);
				// Handled stops the TextBox from also acting on the arrow key.
				e.Handled = true;
			}
		}

		private void OnSearchBoxTextChanged(object sender, EventArgs e)
		{
			// Trimming means "EGLL " and "EGLL" count as the same text and do not start a new
			// search.
			SearchText = txtSearch.Text.Trim();
		}

		private void UpdateOKButton()
		{
			// OK is enabled only for exactly one selection, which btnOK_Click relies on.
			btnOK.Enabled = (lvwResults.SelectedItems.Count == 1);
		}

		private string SearchText
		{
			get
			{
				return searchText;
			}
			set
			{
				if (value != searchText)
				{
					searchText = value;
					TriggerSearch();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				dataManager.WaypointManager.WaypointsChanged -= OnWaypointsChanged;
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void OnWaypointsChanged(object sender, EventArgs e)
		{
			TriggerSearch();
		}

		private void TriggerSearch()
		{
			// Turning the timer off and on restarts the countdown, so steady typing postpones the
			// search until a 500 ms pause.
			tmrSearch.Enabled = false;
			tmrSearch.Enabled = true;
		}

		private void tmrSearch_Tick(object sender, EventArgs e)
		{
			// The timer is stopped so that each pause runs only one search.
			tmrSearch.Stop();
			PerformSearch();
		}

		private void PerformSearch()
		{
			// Old results are cleared so that empty text never shows results from an earlier
			// search.
			aeronauticalResults = null;

			if (SearchText.Length == 0)
			{
				Populate();
				return;
			}

			aeronauticalEntityFinder.StartSearch(SearchText);
		}

		private bool IsValidResult(Waypoint waypoint)
		{
			if (!airfieldsOnly)
				return true;

			return waypoint is Aerodrome;
		}

		public void SetSearchText(string text)
		{
			// This goes through the TextChanged handler, so the search runs after the usual timer
			// delay.
			txtSearch.Text = text;
		}

		public void EnableAirfieldMode()
		{
			Text = Properties.LanguageStrings.WindowFindAirfield;
			// The filter takes effect at the next Populate.
			airfieldsOnly = true;
		}

		private void btnPostcodes_Click(object sender, EventArgs e)
		{
			// The downloader writes to UKPostcodeFile, and its Success event closes it through
			// OnDownloadWindowSuccess. The search runs again afterwards whether or not the
			// download succeeded.
			using (ExtraFileDownloader dlg = new ExtraFileDownloader(InternetConnectivity.ServerScheme + "://" + InternetConnectivity.ServerAddress + "/extras/uk.postcodes.zip",
				postCodeSearch.UKPostcodeFile))
			{
				dlg.Success += OnDownloadWindowSuccess;
				dlg.ShowDialog();
			}

			PerformSearch();
		}

		private void OnDownloadWindowSuccess(object sender, EventArgs e)
		{
			((Form)sender).Close();
		}

		private void WaypointFinder_FormClosing(object sender, FormClosingEventArgs e)
		{
			tmrSearch.Stop();
			if (aeronauticalEntityFinder != null)
				aeronauticalEntityFinder.CancelCurrentSearch();

			dismissed = true;
		}

		private void lvwResults_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateOKButton();
		}

		private void lvwResults_ItemActivate(object sender, EventArgs e)
		{
			// Activating an item goes through the same path as clicking OK.
			if (lvwResults.SelectedItems.Count != 1)
				return;

			btnOK.PerformClick();
		}

		private void WaypointFinder_Load(object sender, EventArgs e)
		{
			// Set up the image list.
			int userWaypointSize = (int)Math.Ceiling(SpotEntityRendering.GetUserWaypointSizePixels(new UserWaypoint(string.Empty, string.Empty, EarthPosition.SkyDemon, string.Empty, UserWaypointSymbol.Circle)) * waypointSizeMultiplier * 1.8f);
			ilWaypoints.ImageSize = new System.Drawing.Size(userWaypointSize, userWaypointSize);
			PerformSearch();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// This takes the first selected item, relying on OK being enabled only for one
			// selection.
			ListViewItem item = lvwResults.SelectedItems[0];

			GeometryEntity geometry = item.Tag as GeometryEntity;
			SpotEntity spot = item.Tag as SpotEntity;
			Waypoint waypoint = item.Tag as Waypoint;

			// The tag is tested as Waypoint first, then GeometryEntity, then SpotEntity, and
			// item.Text is the Name column.
			if (waypoint != null)
				OnWaypointSelected(new WaypointFinderEventArgs(item.Text, waypoint, waypoint.Position) { Information = EnableAirfieldInformation && waypoint is Aerodrome });
			else if (geometry != null)
				OnWaypointSelected(new WaypointFinderEventArgs(item.Text, geometry));
			else if (spot != null)
				OnWaypointSelected(new WaypointFinderEventArgs(item.Text, spot));

			// Setting DialogResult closes the modal dialog, unless the caller closes the finder itself.
			if (dismissType != WaypointFinderDismissType.None)
				DialogResult = DialogResult.OK;
		}
	}
}
