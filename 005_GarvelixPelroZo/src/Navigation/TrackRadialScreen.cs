/*
 * Shows a single numeric field for picking a radial through a given waypoint, and it applies the
 * choice as soon as a value is entered. Setting Radial hides the soft keyboard and calls OnGo.
 * OnGo closes the screen, adjusts the value for a radio aid's magnetic declination, and hands the
 * waypoint and radial to CourseGuard.SetTrackingWaypoint.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Views.InputMethods;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
    internal class TrackRadialScreen : SimpleTableViewController
    {
        private Waypoint waypoint;
        private CourseGuard courseGuard;
        private double radial;

        public TrackRadialScreen(Waypoint waypoint, CourseGuard courseGuard)
        {
            this.waypoint = waypoint;
            this.courseGuard = courseGuard;
            Title = "Track Radial";
        }

        public override void OnAppeared()
        {
            base.OnAppeared();

            // Posting defers the focus change until after the appear pass has run, so the field
            // gets focus once the view is in place.
            Post(() => FocusFirstItem());
        }

        protected override TableViewItemSource PopulateCore()
        {
            var categories = new List<TableViewCategory>();
            var items = new List<TableViewItem>();
            // The field binds to this screen's Radial property and shows it as three digits with a
            // degree sign, so 45 displays as 045°. It clears on focus so a fresh value can be
            // typed.
            items.Add(new DoubleBoundTextField("Radial", this, "Radial", "{0:000}°") { ClearsOnFocus = true });
            categories.Add(new TableViewCategory(waypoint.GetNameForDisplay(), items));
            return new TableViewItemSource(categories);
        }

        private void OnGo(object sender, EventArgs e)
        {
            Close();
            double chosenRadial = Radial;
            // The declination adjustment is made here before the radial is stored, and
            // AdvancedToolsOverlay reverses it with UnadjustRadialForMagneticDeclination when it
            // labels the line.
            if (waypoint is RadioAid radioAid)
                chosenRadial = radioAid.AdjustRadialForMagneticDeclination(chosenRadial);

            courseGuard.SetTrackingWaypoint(waypoint, chosenRadial);
        }

        /// <summary>
        /// The setter has side effects: every assignment commits the radial to the CourseGuard and
        /// closes this screen.
        /// </summary>
        public double Radial
        {
            get { return radial; }
            set
            {
                radial = value;
                View focusedView = UserInterfaceHelpers.CurrentActivity.CurrentFocus;
                if (focusedView != null)   // Will be null if focus has been cleared (e.g. single pane)
                {
                    InputMethodManager manager = (InputMethodManager)UserInterfaceHelpers.CurrentActivity.GetSystemService(Android.Content.Context.InputMethodService);
                    manager.HideSoftInputFromWindow(focusedView.WindowToken, HideSoftInputFlags.None);
                }
                OnGo(this, EventArgs.Empty);
            }
        }

    }
}
