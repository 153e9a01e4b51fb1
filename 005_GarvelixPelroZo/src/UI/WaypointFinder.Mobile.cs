using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// The members through which the planning shell's Find and Home buttons use the finder.
	/// </summary>
	internal partial class WaypointFinder
	{
		private WaypointFinderDismissType dismissType = WaypointFinderDismissType.Modal;
		private List<TableViewCategory> defaultItems;

		/// <summary>
		/// With WaypointFinderDismissType.None a selection leaves the finder open, and the caller
		/// closes it.
		/// </summary>
		public WaypointFinder(DataManager dataManager, PostCodeSearch postCodeSearch, WaypointFinderDismissType dismissType)
			: this(dataManager, postCodeSearch)
		{
			this.dismissType = dismissType;
		}

		/// <summary>
		/// Raised when the finder is dismissed with Cancel (the Cancel button, Escape or the close box).
		/// </summary>
		public event EventHandler CancelSelected;

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			if (DialogResult == DialogResult.Cancel && CancelSelected != null)
				CancelSelected(this, EventArgs.Empty);
		}

		/// <summary>
		/// Searches from the aircraft's current position, so nearby points are found first.
		/// </summary>
		public void SetNavigationData(Navigation.NavigationData navigationData)
		{
			bool allowGeometries = aeronauticalEntityFinder.AllowGeometries;
			aeronauticalEntityFinder.ResultsArrived -= OnAeronauticalResultsArrived;
			aeronauticalEntityFinder = new AeronauticalEntityFinder(dataManager, postCodeSearch, navigationData.Position);
			aeronauticalEntityFinder.AllowGeometries = allowGeometries;
			aeronauticalEntityFinder.ResultsArrived += OnAeronauticalResultsArrived;
		}

		public DataManager DataManager
		{
			get { return dataManager; }
		}

		/// <summary>
		/// When set, choosing an airfield asks for its information page (WaypointFinderEventArgs.Information).
		/// </summary>
		public bool EnableAirfieldInformation { get; set; }

		/// <summary>
		/// Only airfields are offered; the older EnableAirfieldMode does the same.
		/// </summary>
		public bool AirfieldMode
		{
			get { return airfieldsOnly; }
			set
			{
				if (value)
					EnableAirfieldMode();
				else
					airfieldsOnly = false;
			}
		}

		public string Title
		{
			get { return Text; }
			set { Text = value; }
		}

		/// <summary>
		/// Listed while the search text is empty, for example the recent finds. Only items made by
		/// AddWaypointItem are shown.
		/// </summary>
		public List<TableViewCategory> DefaultItems
		{
			get { return defaultItems; }
			set
			{
				defaultItems = value;
				if (IsHandleCreated)
					Populate();
			}
		}

		/// <summary>
		/// Adds an item for the waypoint, named and placed as in the results list, for DefaultItems.
		/// </summary>
		public void AddWaypointItem(List<TableViewItem> items, Waypoint waypoint)
		{
			items.Add(new TableViewDetailItem(waypoint.FriendlyNameAndIdentifier, Aviation.FormattingOptions.Default.FormatPosition(waypoint.Position)) { Tag = waypoint });
		}

		private void PopulateFromDefaultItems()
		{
			foreach (TableViewCategory category in defaultItems)
			{
				ListViewGroup group = new ListViewGroup(category.Header);
				lvwResults.Groups.Add(group);
				foreach (TableViewItem item in category.Items)
				{
					Waypoint waypoint = item.Tag as Waypoint;
					if (waypoint != null && IsValidResult(waypoint))
						AddWaypointItem(group, waypoint);
				}
			}
		}
	}
}
