/*
 * Lets the user choose when the selected journey takes off: today, today or tomorrow, or a
 * specific date and time. DateTime.MinValue in the journey's TakeoffTime means no specific time is
 * set, and PlanningServices.TakeoffTimeWindow then says which unplanned window applies.
 * PopulateCore builds the rows from that state and adds a date picker only when a specific time is
 * set. The click handlers change that state and then either rebuild the table or leave the screen.
 * Each takeoff change here also updates the WeatherTimeService, either to the new time or back to
 * now.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.UI;
using LanguageStrings = Garvelix.PelroZo.Properties.LanguageStrings;
using Garvelix.PelroZo.Analysis;

namespace Garvelix.PelroZo.Planning {

	internal class TakeoffTimeScreen : SimpleTableViewController {
		private PlanningServices planningServices;
		private WeatherTimeService timeService;
		/// <summary>
		/// The picker is created on first need and kept, so later repopulations reuse it and its
		/// ValueChanged handler is attached only once.
		/// </summary>
		private DateTimePicker datePicker;

		public TakeoffTimeScreen(PlanningServices planningServices, WeatherTimeService timeService) {
			this.planningServices = planningServices;
			this.timeService = timeService;
			Title = FlightLogPrinter.TrimColon(LanguageStrings.LabelTakeoff);
		}

		private void CreateDateTimePicker() {
			DateTime value = this.planningServices.Trip.SelectedJourney.TakeoffTime;
			
			datePicker = new DateTimePicker(value);
			datePicker.ValueChanged += OnDatePickerValueChanged;
		}

		protected override TableViewItemSource PopulateCore() {

			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;

			items = new List<TableViewItem>();
			// A window row shows a checkmark only while no specific time is set and that window is
			// the active one.
			bool today = planningServices.Trip.SelectedJourney.TakeoffTime == DateTime.MinValue
				&& planningServices.TakeoffTimeWindow == UnplannedTakeoffTimeWindow.Today;
			items.Add(new Garvelix.PelroZo.UI.TableViewItem(LanguageStrings.LabelToday) { Accessory = today ? TableCellAccessory.Checkmark : TableCellAccessory.None });
			items[items.Count - 1].Clicked += OnTodayClicked;
			bool todayTomorrow = planningServices.Trip.SelectedJourney.TakeoffTime == DateTime.MinValue
				&& planningServices.TakeoffTimeWindow == UnplannedTakeoffTimeWindow.TodayOrTomorrow;
			items.Add(new Garvelix.PelroZo.UI.TableViewItem(LanguageStrings.LabelTodayOrTomorrow) { Accessory = todayTomorrow ? TableCellAccessory.Checkmark : TableCellAccessory.None });
			items[items.Count - 1].Clicked += OnTodayTomorrowClicked;

			bool specific = (planningServices.Trip.SelectedJourney.TakeoffTime != DateTime.MinValue);
			items.Add(new TableViewItem("Specific Date/Time") { Accessory = specific? TableCellAccessory.Checkmark : TableCellAccessory.None });
			items[items.Count - 1].Clicked += OnSpecificClicked;
			categories.Add(new TableViewCategory(null, items));

			if (specific) {
				if (datePicker == null) {
					CreateDateTimePicker();
				}
				items = new List<TableViewItem>();
				items.Add(new TableViewControlHostItem(datePicker));
				categories.Add(new TableViewCategory(null, items));
			}

			return new TableViewItemSource(categories);
		}

		private void OnSpecificClicked(object sender, EventArgs e) {
			// If a specific time is already set, there is nothing to change and the table is not
			// rebuilt.
			if (planningServices.Trip.SelectedJourney.TakeoffTime != DateTime.MinValue)
				return;

			Journey journey = planningServices.Trip.SelectedJourney;
			if (journey.TakeoffTime == DateTime.MinValue) {
				DateTime takeoffTime = DateTime.UtcNow.AddHours(1.5);

				// Starts the specific time 1.5 hours from now in UTC, with the minute, second and
				// millisecond parts removed. For example, 10:20:45.300 plus 1.5 hours is
				// 11:50:45.300, which becomes 11:00.
				takeoffTime -= new TimeSpan(0, 0, takeoffTime.Minute, takeoffTime.Second, takeoffTime.Millisecond);

				journey.TakeoffTime = takeoffTime;
				timeService.SetInspectionTime(takeoffTime);
			}

			// Rebuilding moves the checkmark to this row and adds the date picker section.
			Populate();
		}

		private void OnTodayClicked(object sender, EventArgs e) {
			// Resetting to MinValue removes any specific time, so the chosen window row is the one
			// checked next time, and the weather time is reset to now.
			SetTakeoffTime(DateTime.MinValue);
			planningServices.TakeoffTimeWindow = UnplannedTakeoffTimeWindow.Today;

			UserInterfaceHelpers.PopFromStack();
		}

		private void OnTodayTomorrowClicked(object sender, EventArgs e) {
			SetTakeoffTime(DateTime.MinValue);
			planningServices.TakeoffTimeWindow = UnplannedTakeoffTimeWindow.TodayOrTomorrow;

			UserInterfaceHelpers.PopFromStack();
		}

		private void OnDatePickerValueChanged(object sender, EventArgs e) {
			// Each picker change is written straight to the journey while the screen stays open.
			DateTime value = datePicker.Date;
			SetTakeoffTime(value);
		}

		private void SetTakeoffTime(DateTime value) {
			planningServices.Trip.SelectedJourney.TakeoffTime = value;
			// MinValue is the no-specific-time marker, so it resets the weather service to the
			// present instead of inspecting that date.
			if (value != DateTime.MinValue) {
				timeService.SetInspectionTime(value);
			}
			else {
				timeService.SetNow();
			}
		}
	}
}
