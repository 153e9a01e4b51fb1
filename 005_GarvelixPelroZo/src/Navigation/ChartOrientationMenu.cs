/*
 * Builds the popover menu that picks the moving map's orientation and its follow and auto-zoom
 * settings, all kept in one AircraftDisplayOptions object and one MapFollower. PopulateCore reads
 * the current options to mark the active orientation and to pick the auto-zoom row. The click
 * handlers write back to those same options, and the bound switches do the same. Each handler
 * first dismisses the popovers.
 */
using System;
using System.Collections.Generic;

using Garvelix.Mapping;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// The menu keeps no state of its own beyond the two references it is given. Every row
	/// reflects, or writes to, the shared options object.
	/// </summary>
	internal class ChartOrientationMenu : SimpleTableViewController
	{
        public ChartOrientationMenu(MapFollower follower, AircraftDisplayOptions aircraftDisplayOptions)
		{
            this.follower = follower;
            this.aircraftDisplayOptions = aircraftDisplayOptions;
			Title = LanguageStrings.HeadingMovingMap;
		}
		
		MapFollower follower;
        AircraftDisplayOptions aircraftDisplayOptions;


        /// <summary>
        /// Returns two untitled sections: first the three orientation rows, then the follow and
        /// auto-zoom controls.
        /// </summary>
        protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items = new List<TableViewItem>();

            // The arrow marks a row only while following is on. For example, with FollowEnabled
            // false and the mode FollowCourseUp, no row shows an arrow.
            bool following = aircraftDisplayOptions.FollowEnabled;

            items.Add(new TableViewItem(LanguageStrings.ButtonNorthUp) { Accessory = (following && aircraftDisplayOptions.MapFollowMode == MapFollowMode.FollowNorthUp) ? TableCellAccessory.RightArrow : TableCellAccessory.None });
            // Picking an orientation also turns following on, so choosing one while following is
            // off starts following in that mode.
            items[items.Count - 1].Clicked += delegate { SetOrientation(MapFollowMode.FollowNorthUp); };

            items.Add(new TableViewItem(LanguageStrings.ButtonTrackUp) { Accessory = (following && aircraftDisplayOptions.MapFollowMode == MapFollowMode.FollowHeadingUp) ? TableCellAccessory.RightArrow : TableCellAccessory.None });
            items[items.Count - 1].Clicked += delegate { SetOrientation(MapFollowMode.FollowHeadingUp); };

            items.Add(new TableViewItem(LanguageStrings.ButtonCourseUp) { Accessory = (following && aircraftDisplayOptions.MapFollowMode == MapFollowMode.FollowCourseUp) ? TableCellAccessory.RightArrow : TableCellAccessory.None });
            items[items.Count - 1].Clicked += delegate { SetOrientation(MapFollowMode.FollowCourseUp); };

            categories.Add(new TableViewCategory(null, items));

            items = new List<TableViewItem>();


            // The switch binds to the property by its string name, so the compiler will not catch
            // a rename of FollowEnabled.
            items.Add(new TableViewBoundSwitchItem(LanguageStrings.MenuFollowPosition, aircraftDisplayOptions, "FollowEnabled"));

            // A suspended auto-zoom gets a one-shot resume button instead of the switch, because
            // the switch would already read as on.
            if (follower.IsAutoZoomEnabledButSuspended)
            {
                items.Add(new TableViewItem(LanguageStrings.ButtonResumeAutoZooming));
                items[items.Count-1].Clicked += new EventHandler(OnResumeAutoZooming);
            }
            else
            {
                items.Add(new TableViewBoundSwitchItem(LanguageStrings.ButtonAutoZoom, aircraftDisplayOptions, "AutoZoom"));
            }

            categories.Add(new TableViewCategory(null, items));


            return new TableViewItemSource(categories);
		}

        void OnResumeAutoZooming(object sender, EventArgs e)
        {
            UserInterfaceHelpers.DismissPopovers();
            follower.ResumeAutoZoom();
        }

        void OnStopFollowingPosition(object sender, EventArgs e)
        {
            UserInterfaceHelpers.DismissPopovers();
            aircraftDisplayOptions.FollowEnabled = false;
        }

        /// <summary>
        /// The mode is set before following is enabled, so following starts in the chosen
        /// orientation.
        /// </summary>
        void SetOrientation(MapFollowMode orientation)
        {
            UserInterfaceHelpers.DismissPopovers();
            aircraftDisplayOptions.MapFollowMode = orientation;
            aircraftDisplayOptions.FollowEnabled = true;
        }
	}
}
