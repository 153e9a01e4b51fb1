/*
 * Builds the simulator control table for one simulated aircraft, and the content differs depending
 * on whether that aircraft is the simulator's own. The own aircraft gets a speed stepper while it
 * has a GPS fix, plus a toggle that loses or regains the fix. Every other aircraft gets speed,
 * vertical speed and turn-rate steppers, circling commands and a removal item. Click handlers
 * change the simulator or aircraft directly, and the GPS toggle calls Populate so the table is
 * rebuilt.
 */
using System;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Control menu for simulator control.
	/// </summary>
	class OtherAircraftControlMenu : SimpleTableViewController
	{
		private GpsSimulator simulator;
		private AircraftSimulator aircraft;

		/// <summary>
		/// Creates the page for a given aircraft.
		/// </summary>
		/// <param name="simulator">Simulator reference</param>
		/// <param name="aircraft">Aircraft to configure</param>
		public OtherAircraftControlMenu(GpsSimulator simulator, AircraftSimulator aircraft)
		{
			this.simulator = simulator;
			this.aircraft = aircraft;

			// The main aircraft is titled "Simulator Control". Any other aircraft is titled by its
			// number.
			Title = IsMainAircraft ? "Simulator Control" : "Control SKD" + aircraft.Number.ToString();
		}

		private bool IsMainAircraft
        {
			get 
			{ 
				return aircraft == simulator.Aircraft; 
			}
		}

		protected override TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();
			List<TableViewItem> settings;

			// Other aircraft always get this category. The main aircraft gets it only while it has
			// a GPS fix.
			if (!IsMainAircraft || !simulator.LostFix)
			{
				settings = new List<TableViewItem>();
				settings.Add(new SpeedStepper(SettingsScreen.TrimColon(LanguageStrings.LabelAirspeed), 
					500, 5, aircraft, "Speed"));

				if (!IsMainAircraft)
				{
					settings.Add(new TableViewBoundStepperItem("Vertical Speed", -10000, 10000, 100, aircraft, "VerticalSpeedFpm") 
					{ 
						FormatString = "{0:n0} fpm",
					});
					settings.Add(new TableViewBoundStepperItem("Turn Rate", -720, 720, 10, aircraft, "TurnRateDpm") 
					{ 
						FormatString = "{0:n0} dpm",
					});
				}

				categories.Add(new TableViewCategory(null, settings));
			}

			if (IsMainAircraft)
			{
				settings = new List<TableViewItem>();
				// The label shows the action the next click will take. OnToggleGpsFix flips
				// LostFix and repopulates the table, so the label flips too.
				settings.Add(new TableViewItem(simulator.LostFix ? "Regain GPS Fix" : "Lose GPS Fix"));
				settings[settings.Count - 1].Clicked += OnToggleGpsFix;
				categories.Add(new TableViewCategory(null, settings));
			}

			if (!IsMainAircraft)
			{
				// Circling is offered only when the aircraft is at least 1.0 away from its
				// spawning position, since that distance becomes the circle's radius.
				if (GreatCircle.CalculateDistance(aircraft.Position, aircraft.InitialPosition) >= 1.0)
				{
					settings = new List<TableViewItem>();
					settings.Add(new TableViewDetailItem("Fly Clockwise Circles", "Around Spawning Position"));
					settings[settings.Count - 1].Clicked += (object sender, EventArgs e) => { FlyCircles(true); };
					settings.Add(new TableViewDetailItem("Fly Anti-clockwise Circles", "Around Spawning Position"));
					settings[settings.Count - 1].Clicked += (object sender, EventArgs e) => { FlyCircles(false); };
					categories.Add(new TableViewCategory(null, settings));
				}

				settings = new List<TableViewItem>();
				settings.Add(new TableViewItem("Remove (Delayed)"));
				settings[settings.Count - 1].Clicked += OnRemoveAircraft;
				categories.Add(new TableViewCategory(null, settings));
			}

			return new TableViewItemSource(categories);
		}

		private void OnToggleGpsFix(object sender, EventArgs e)
		{
			simulator.LostFix = !simulator.LostFix;

			Populate();
		}

		private void FlyCircles(bool clockwise)
		{
			UserInterfaceHelpers.DismissPopovers();

			// Calculate the circumference in nm and then the time for one circle at current speed
			var nmCircumference = GreatCircle.CalculateDistance(aircraft.Position, aircraft.InitialPosition) * 2 * Math.PI;
			// Example: a radius of 2 gives a circumference of about 12.57. At a speed of 120 per
			// hour, that takes about 6.28 minutes, so the turn rate comes out at about 57.3
			// degrees per minute.
			var minsForCircle = nmCircumference / aircraft.Speed * 60;

			// Work out bearing from spawning position
			var brgToAircraft = (float)GreatCircle.CalculateHeading(aircraft.InitialPosition, aircraft.Position);

			// The heading is set perpendicular to the radial from the spawning position. Example:
			// with the aircraft due north of the spawn point (bearing 0), clockwise gives heading
			// 90 and a positive turn rate, so it turns right around the spawn point.
			aircraft.Heading = clockwise ? brgToAircraft + 90 : brgToAircraft - 90;
			aircraft.TurnRateDpm = (360 / (float)minsForCircle) * (clockwise ? 1 : -1);
		}

		private void OnRemoveAircraft(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			simulator.RemoveSimulatedAircraft(aircraft);
		}
	}
}
