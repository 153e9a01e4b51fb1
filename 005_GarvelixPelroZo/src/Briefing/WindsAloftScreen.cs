/*
 * Shows a one-section table of wind direction and speed at one fixed position, from the surface up
 * through a ladder of altitudes, at the time service's effective inspection time. The constructor
 * fixes the altitude range once, from terrain elevation and the aircraft's service ceiling.
 * PopulateCore and AddLevelRequirements both step through that range with IncreaseAltitude. While
 * visible, the screen registers those levels with the atmospheric model and repopulates when
 * forecast data change. On time updates it also resets the title first. OnDisappeared removes the
 * handlers that OnAppearing attached.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
    class WindsAloftScreen : SimpleTableViewController
    {
        private DataManager dataManager;
        private AtmosphericModelManager atmosphericModel;
        private EarthPosition position;
        private int minimumAltitude;
        private int maximumAltitude;

        public WindsAloftScreen(DataManager dataManager,
                                AtmosphericModelManager atmosphericModel,
                                Aircraft aircraft,
                                EarthPosition position)
        {
            this.dataManager = dataManager;
            this.atmosphericModel = atmosphericModel;
            this.position = position;

            double groundLevel = dataManager.TerrainElevation.Srtm30.GetElevationFeet(position);
            // Ground elevation is rounded up to the next thousand feet, so 1,234 ft gives 2000;
            // unknown (NaN) terrain falls back to 1000.
            minimumAltitude = Double.IsNaN(groundLevel) ? 1000 : ((int)Math.Ceiling(groundLevel / 1000.0)) * 1000;
            // Keeps the lowest altitude row at 1000 ft or higher, for example when terrain is at
            // or below sea level.
            minimumAltitude = Math.Max(minimumAltitude, 1000);
            int ceilingRounded = ((int)Math.Ceiling(aircraft.ServiceCeiling / 1000.0)) * 1000;
            // The ceiling is rounded up to a thousand feet and capped at 25000, so 14,500 ft gives
            // 15000.
            maximumAltitude = Math.Min(ceilingRounded, 25000);
            // Guarantees at least two altitude rows even when the rounded terrain is at or above
            // the rounded ceiling.
            maximumAltitude = Math.Max(maximumAltitude, minimumAltitude + 1000);

            UpdateTitle();
        }

        protected override TableViewItemSource PopulateCore()
        {
            var categories = new List<TableViewCategory>();
            var entries = new List<TableViewItem>();

            // The surface row is added outside the altitude loop, so it is listed first even
            // though AddLevelRequirements never registers it.
            AddWindLevelEntry(entries, VerticalPosition.Surface);
            for (int altitude = minimumAltitude; altitude <= maximumAltitude; altitude = IncreaseAltitude(altitude))
            {
                // Below 18000 ft rows are altitudes; from 18000 up they become flight levels, so
                // 20000 gives flight level 200.
                var level = altitude < 18000 ? VerticalPosition.Altitude(altitude) : VerticalPosition.FlightLevel(altitude / 100);
                AddWindLevelEntry(entries, level);
            }

            categories.Add(new TableViewCategory(null, entries));
            return new TableViewItemSource(categories);
        }

        private void AddWindLevelEntry(List<TableViewItem> items, VerticalPosition level)
        {
            var velocity = atmosphericModel.GetWind(atmosphericModel.TimeService.EffectiveInspectionTime, position, level);

            var tacMapItem = new WindDrawnItem(atmosphericModel.TimeService.EffectiveInspectionTime, level, position, velocity);
            // An invalid wind gets no image, and the not-available status text replaces direction
            // and speed.
            var image = (velocity == Velocity.Invalid) ? null :
                        InspectionTableViewItem.GetInformationImage(tacMapItem, dataManager, atmosphericModel.TimeService, null);

            var value = (velocity == Velocity.Invalid) ? LanguageStrings.StatusNotAvailable :
                        FormattingOptions.Default.FormatAngle(velocity.Direction) +
                        " at " +
                        FormattingOptions.Default.FormatSpeed(velocity.Speed);

            var item = new TableViewDetailItem(FormattingOptions.Default.FormatLevel(level, false, false),
                                               value)
            {
                Image = image,
                Style = TableCellLayout.Value2
            };

            items.Add(item);
        }

        private int IncreaseAltitude(int altitude)
        {
            // Starting at 1000 the ladder runs 1000, 2000, 3000, 6000, 9000, 12000, 15000, 18000,
            // 20000, 22000, 24000. From 15000 the +3000 step lands exactly on 18000.
            if (altitude < 3000)
                return altitude + 1000;
            else if (altitude < 6000)
                return 6000;
            else if (altitude <= 15000)
                return altitude + 3000;
            else if (altitude < 18000)
                return 18000;
            return altitude + 2000;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            atmosphericModel.TimeService.TimeUpdated += OnTimeUpdated;
            atmosphericModel.ForecastDataChanged += OnDependentItemChanged;
            // Levels are registered again each time the screen appears.
            AddLevelRequirements();
        }

        public override void OnDisappeared()
        {
            atmosphericModel.TimeService.TimeUpdated -= OnTimeUpdated;
            atmosphericModel.ForecastDataChanged -= OnDependentItemChanged;
            base.OnDisappeared();
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            Populate();
        }

        private void AddLevelRequirements()
        {
            // Begin and End must pair. The loop matches PopulateCore's, so the registered levels
            // equal the listed altitude rows.
            atmosphericModel.Requirements.BeginBulkChanges();

            for (int altitude = minimumAltitude; altitude <= maximumAltitude; altitude = IncreaseAltitude(altitude))
            {
                var level = altitude < 18000 ? VerticalPosition.Altitude(altitude) : VerticalPosition.FlightLevel(altitude / 100);
                atmosphericModel.Requirements.RegisterLevelRequirement(level);
            }

            atmosphericModel.Requirements.EndBulkChanges();
        }

        private void OnTimeUpdated(object sender, EventArgs e)
        {
            UpdateTitle();
            // The title is refreshed before the rows are rebuilt.
            OnDependentItemChanged(sender, e);
        }

        private void UpdateTitle()
        {
            Title = "Wind at " + FormattingOptions.Default.FormatTime(atmosphericModel.TimeService.EffectiveInspectionTime);
        }
    }
}
