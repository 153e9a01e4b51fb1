/*
 * Collects first-run preferences in a grouped table: helicopter and instrument switches, a
 * highest-altitude stepper, a roads-and-railways switch and a pair of map-orientation rows. The
 * switch and stepper items are given this screen and a property name, and those properties keep
 * the values in plain fields. The orientation rows instead use click handlers that store the
 * chosen mode and rebuild the table so the checkmark moves. The hosting view reads the properties
 * back when the user continues.
 */
using System.Collections.Generic;

using Android.Graphics;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo.Setup
{
	internal class FirstTimeSetupScreen : SimpleTableViewController
	{
		private ApplicationEnvironment environment;
		/// <summary>
		/// Starts at 3000, the stepper's minimum, so the first value shown is a value the stepper
		/// can hold.
		/// </summary>
		private int highestAltitude = 3000;
		private bool showRoadsRailways;
		private bool helicopter;
		private bool instrument;
		private MapFollowMode mapFollowMode;

		public FirstTimeSetupScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;

			this.SetBackgroundColor(Color.Transparent);
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			// Helicopter support.
			//
			List<TableViewItem> items = new List<TableViewItem>();
			// Each bound item names a property of this screen as a string, so renaming Helicopter,
			// Instrument, ShowRoadsRailways or HighestAltitude also needs these strings changed.
			items.Add(new TableViewBoundSwitchItem("I fly Helicopters", this, "Helicopter"));
			items.Add(new TableViewBoundSwitchItem("I use Instrument Approaches", this, "Instrument"));
			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			// Runs from 3000 to 20000 in steps of 1000; with FormatString "{0:n0} ft amsl", 5000
			// shows as "5,000 ft amsl".
			items.Add(new TableViewBoundStepperItem(string.Empty, 3000, 20000, 1000, this, "HighestAltitude")
			{
				Style = TableCellLayout.Default,
				FormatString = "{0:n0} ft amsl",
				UseMainLabel = true
			});
			categories.Add(new TableViewCategory(LanguageStrings.HeadingFirstTimeAltitude, items));

			// Roads and railways.
			//
			items = new List<TableViewItem>();
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckFirstTimeRoadsRailways, this, "ShowRoadsRailways"));
			categories.Add(new TableViewCategory(LanguageStrings.HeadingMapping, items));

			// Map orientation
			items = new List<TableViewItem>();
			// Only the row that matches the current mode gets the checkmark; the rows are rebuilt
			// on every populate, so the checkmark reflects mapFollowMode at that moment.
			items.Add(new TableViewItem(LanguageStrings.ButtonNorthUp) { Accessory = this.mapFollowMode == MapFollowMode.FollowNorthUp ? TableCellAccessory.Checkmark : TableCellAccessory.None });
			items[items.Count - 1].Clicked += delegate
			{
				SetMapFollowMode(MapFollowMode.FollowNorthUp);
			};
			items.Add(new TableViewItem(LanguageStrings.ButtonTrackUp) {  Accessory = (this.mapFollowMode == MapFollowMode.FollowHeadingUp ? TableCellAccessory.Checkmark : TableCellAccessory.None) });
			items[items.Count - 1].Clicked += delegate
			{
				SetMapFollowMode(MapFollowMode.FollowHeadingUp);
			};

			categories.Add(new TableViewCategory(LanguageStrings.HeadingFirstTimeMapOrientation, items));

			return new TableViewItemSource(categories);
		}

		/// <summary>
		/// Repopulating after the assignment rebuilds both orientation rows, which moves the
		/// checkmark to the new choice.
		/// </summary>
		private void SetMapFollowMode(MapFollowMode followMode)
		{
			this.MapFollowMode = followMode;
			this.Populate();
		}

		public int HighestAltitude
		{
			get { return this.highestAltitude; }
			set { this.highestAltitude = value; }
		}

		public bool ShowRoadsRailways
		{
			get { return this.showRoadsRailways; }
			set { this.showRoadsRailways = value; }
		}

		public bool Helicopter
		{
			get { return this.helicopter; }
			set { this.helicopter = value; }
		}

		public bool Instrument
		{
			get { return this.instrument; }
			set { this.instrument = value; }
		}

		public MapFollowMode MapFollowMode
		{
			get { return this.mapFollowMode; }
			set { this.mapFollowMode = value; }
		}
	}
}
