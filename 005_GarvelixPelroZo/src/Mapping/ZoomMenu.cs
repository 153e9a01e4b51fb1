/*
 * Builds a popover list of map scales with the current one checked, and applies the tapped scale
 * to the map. The constructor merges the current scale into the fixed scale list when it matches
 * none of them. PopulateCore turns that list into rows tagged with their scale, and OnAppeared
 * scrolls the checked row into view after a short delay. When the selected journey has legs, a
 * route button fits the map to the whole route instead.
 */
using System;
using System.Collections.Generic;
using Android.Widget;
using Android.Content;
using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;
using Android.Graphics;
using Garvelix.PelroZo.Properties;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;
using System.Linq;

namespace Garvelix.PelroZo.Mapping
{
    class ZoomMenu : SimpleTableViewController
	{
        readonly MapView mapView;
        readonly MapFollower follower;
        readonly Trip trip;
        float pickerWidth = 175;
        float pickerHeight;
        TableViewButton routeButton;
        double[] zoomLevels;

        public ZoomMenu(MapView mapView, MapFollower follower, Trip trip)
            : base(mapView.Context)
        {
            this.mapView = mapView;
            this.follower = follower;
            this.trip = trip;
            this.Title = "Scale";
            // The route button is offered only when there are legs to fit; with none, no right
            // button is set.
            if (trip.SelectedJourney.Legs.Count != 0)
            {
                routeButton = new TableViewButton(LanguageStrings.HeadingRoute,
                     new EventHandler(OnRouteClick));
                routeButton.Color = PelroZoColorTable.BlueButtonColor;
                this.RightButton = routeButton;
            }

            List<double> levels = new List<double>(MapScaleUtilities.FixedZoomSizes);
            int currentIndex = -1;
            for (int i = 0; i < levels.Count; i++)
            {
                // A fixed size counts as the current scale when it is within 1 of it, so small
                // floating-point drift still matches.
                if (System.Math.Abs(levels[i] - mapView.Projection.Scale) < 1)
                {
                    currentIndex = i;
                    break;
                }
            }
            // No fixed size matched, so the exact current scale is inserted in sorted order, which
            // gives the list a row that will get the checkmark.
            if (currentIndex == -1)
            {
                levels.Add(mapView.Projection.Scale);
                levels.Sort();
                currentIndex = levels.IndexOf(mapView.Projection.Scale);
            }
            zoomLevels = levels.ToArray();
        }

        public override void OnAppeared()
        {
            base.OnAppeared();
            // PostDelayed waits 100 ms before scrolling; if the target row's cell does not exist
            // yet when it runs, no scroll happens.
            this.PostDelayed(() => ScrollToSelectedZoom(), 100);
        }

        void ScrollToSelectedZoom()
        {
            TableViewItem selected = null;
            var source = this.Source;
            if (source != null)
            {
                if (source.Categories.Count != 0 && source.Categories[0].Items.Count != 0)
                {
                    foreach (TableViewItem item in source.Categories[0].Items)
                    {
                        // Tag holds the boxed double set in PopulateCore, so this unboxing cast
                        // relies on every row having been created there.
                        double scale = (double)item.Tag;
                        if (Math.Abs(mapView.Projection.Scale - scale) < 1)
                        {
                            selected =  item;
                            break;
                        }
                    }
                }
            }
            if (selected != null && selected.Cell != null)
            {
                var top = selected.Cell.Top;
                var bottom = selected.Cell.Bottom;
                int height = ScrollView.Height;
                // Centres the row in the viewport: with top 400, bottom 460 and height 300 it
                // scrolls to (860 - 300) / 2 = 280, placing the row centre 430 in the middle of
                // 280..580.
                ScrollView.ScrollTo(0, (top+bottom-height)/2);
            }
        }

        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewItem> items = new List<TableViewItem>();
            foreach (double item in zoomLevels)
            {
                TableViewItem tvi = new TableViewItem(
                    MapScaleUtilities.GetFriendlyZoomLevel(item));
                if (Math.Abs(mapView.Projection.Scale - item) < 1)
                {
                    tvi.Accessory = TableCellAccessory.Checkmark;
                }
                tvi.Tag = item;
                tvi.Clicked += delegate(object o, EventArgs e)
                {
                    this.NotifySelected((double)(o as TableViewItem).Tag);
                };
                items.Add(tvi);
            }
            return new TableViewItemSource(items);
        }

        void OnRouteClick(object sender, EventArgs e)
        {
            UserInterfaceHelpers.DismissPopovers();
            // The region starts at the journey start and grows to include every leg's finish
            // point, so the projection covers the whole route.
            SphereRegion region = new SphereRegion(
                trip.SelectedJourney.Start.Position);
            foreach (RhumbLineLeg leg in trip.SelectedJourney.Legs)
            {
                region.AddRangePoint(leg.Finish.Position);
            }
            MercatorProjection projection = MercatorProjection.CreateProjectionFor(
                region, 5, this.mapView.Bounds.Size,
                Garvelix.PelroZo.Drawing.ScaledRendering.DotsPerInch);
            mapView.AnimateTo(projection, 800);
        }

        void NotifySelected(double scale)
        {
            UserInterfaceHelpers.DismissPopovers();
            PlanningShellFunctions.SetMapScale(mapView, this.follower, scale);
        }
    }
}
