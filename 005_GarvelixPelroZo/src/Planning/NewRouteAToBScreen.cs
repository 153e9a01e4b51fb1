/*
 * Shows a form for a flight from a start airfield to a finish airfield, with an optional
 * alternate, aircraft and typed route, and creates or updates that route when the user taps done.
 * PopulateCore builds the rows from the screen's fields. The selectors opened from those rows
 * write the chosen waypoint, position or aircraft back into the same fields. The route text
 * reaches the Route property through a bound text item. In editing mode the start, finish and
 * aircraft are fixed. The done handler checks any typed route before passing everything to
 * RouteCreationServices and closing the modal.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Annotation;

using Garvelix.Aviation;
using Garvelix.Mapping;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	internal class NewRouteAToBScreen : SimpleTableViewController
	{
		/// <summary>
		/// Start and finish must be non-null because PopulateCore and OnDoneButtonClick read their
		/// Position without further checks; the other arguments are stored as given.
		/// </summary>
		public NewRouteAToBScreen(ApplicationEnvironment environment,
				Waypoint startWaypoint,
				Waypoint finishWaypoint,
				EarthPosition alternatePosition,
				Aircraft aircraft,
				String route,
				Boolean editing)
		{
			if (startWaypoint == null)
			{
				throw new ArgumentNullException("startWaypoint");
			}
			if (finishWaypoint == null)
			{
				throw new ArgumentNullException("finishWaypoint");
			}
			this.environment = environment;
			this.startWaypoint = startWaypoint;
			this.finishWaypoint = finishWaypoint;
			this.alternatePosition = alternatePosition;
			this.aircraft = aircraft;
			this.route = route;
			this.editing = editing;

			// The editing flag picks both the window title and the done button label, so one
			// screen serves both new and edited routes.
			this.Title = this.editing ? LanguageStrings.ButtonEditRoute : LanguageStrings.WindowNewRoute;
			
			doneButton = new TableViewButton(this.editing ? LanguageStrings.ButtonSaveChanges : LanguageStrings.ButtonCreateRoute, OnDoneButtonClick);
			doneButton.Color = SkyDemonColorTable.GreenButtonColor;
			
			this.RightButton = doneButton;
		}

		private void OnCloseButtonClick(Object sender, EventArgs e)
		{
			UserInterfaceHelpers.CloseModal();
		}
		private void OnDoneButtonClick(Object sender, EventArgs e)
		{
			// An empty route skips parsing entirely; for example, route "" goes straight to
			// creation with only the start and finish airfields.
			if (this.route.Length != 0)
			{
				String errorMessage, specialMessage;
				Int32 defaultFlightLevel;
				// The parse serves as a check only: the legs are tested for null and not passed
				// on, and CreateLandAwayFlight later receives the raw route text with a fresh
				// parameter object. A null result means the text could not be parsed, so the error
				// is shown and the screen stays open. A special message is a non-blocking warning,
				// and creation still continues after it is shown.
				RhumbLineLeg[] parsedTrip = FlightPlanImporter.ParseFlightPlan(this.route, this.environment.DataManager, this.startWaypoint.Position, this.finishWaypoint.Position, new FlightPlanParseParameters(), out defaultFlightLevel, out errorMessage, out specialMessage);
				if (parsedTrip == null)
				{
					UserInterfaceServices.Instance.ShowWarningMessage(errorMessage);
					return;
				}
				else if (specialMessage != null && specialMessage.Length != 0)
				{
					UserInterfaceServices.Instance.ShowWarningMessage(specialMessage);
				}
			}

			if (this.editing)
			{
				// Feature usage is recorded only when an existing route is being edited.
				ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.EditedRouteByTyping);
			}
			try
			{
				RouteCreationServices.CreateLandAwayFlight(
					this.environment.DocumentManagement,
					this.environment.Trip,
					this.environment.DataManager,
					this.environment.Options.NotamBriefingOptions,
					this.startWaypoint,
					this.finishWaypoint,
					this.alternatePosition,
					this.aircraft,
					new FlightPlanParseParameters(),
					this.route,
					this.editing);
				// The modal closes only after creation returns; if creation throws, the screen
				// stays and the wrapped exception propagates.
				UserInterfaceHelpers.CloseModal();
			}
			catch (Exception x)
			{
				// Wraps the failure with the start, finish, alternate and route text so the report
				// carries the inputs, keeping the original exception as the inner one.
				throw new Exception("Crash on CreateRoute: " + this.startWaypoint.Position.ToPlainString() + ", " + this.finishWaypoint.Position.ToPlainString() + ", " + this.alternatePosition.ToPlainString() + ", " + this.route, x);
			}
		}
		/// <summary>
		/// Rebuilt on each Populate call, such as after a selector changes a field, so the rows
		/// reflect the current fields; it yields endpoints, then alternate and aircraft, then the
		/// route text.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();

			// ***** Start and finish airfields
			var firstItems = new List<TableViewItem>();
			firstItems.Add(this.CreateWaypointItem(this.startWaypoint.Position));
			// In editing mode the start and finish rows are still shown but get no click handler,
			// so the endpoints cannot be changed.
			if (!this.editing)
			{
				// The handler goes on the row just added; the index passed is 0 for start, 1 for
				// finish and 2 for alternate, matching ShowSelector.
				firstItems[firstItems.Count - 1].Clicked += (sender, e) => this.ShowSelector(0);
			}
			firstItems.Add(this.CreateWaypointItem(this.finishWaypoint.Position));
			if (!this.editing)
			{
				firstItems[firstItems.Count - 1].Clicked += (sender, e) => this.ShowSelector(1);
			}
			categories.Add(new TableViewCategory(LanguageStrings.HeadingTakeoffLanding, firstItems));

			// ***** More options and aircraft
			var secondItems = new List<TableViewItem>();

			// An Unknown alternate shows the "none" text instead of looking up a position name.
			secondItems.Add(new TableViewDetailItem(
				SettingsScreen.TrimColon(LanguageStrings.LabelAlternate),
				this.alternatePosition == EarthPosition.Unknown ? LanguageStrings.DataNone : this.environment.DataManager.WaypointManager.GetPositionName(this.alternatePosition))
				{
					Style = TableCellLayout.Value1,
					Accessory = TableCellAccessory.RightArrow
				});
			secondItems[secondItems.Count - 1].Clicked += (sender, e) => this.ShowSelector(2);
			// The aircraft row appears only when at least one valid aircraft exists and the route
			// is new; the sequence is copied to a list just to count it.
			if (new List<Aircraft>(this.environment.AircraftManager.ValidAircraft).Count > 0 &&
				!this.editing)
			{
				secondItems.Add(new TableViewDetailItem(SettingsScreen.TrimColon(LanguageStrings.LabelAircraft), this.aircraft.IsPlaceholder ? LanguageStrings.LabelAircraftNotSpecified : this.aircraft.ToString())
				{
					Accessory = TableCellAccessory.RightArrow,
					Style = TableCellLayout.Value1
				});
				secondItems[secondItems.Count - 1].Clicked += (sender, e) => this.ShowAircraftSelector();
			}

			categories.Add(new TableViewCategory(null, secondItems));

			// ***** Route
			var thirdItems = new List<TableViewItem>();
			// The item is given this screen and the name "Route", which matches the Route
			// property, so renaming that property must be matched here. The next line adds the
			// capital-characters flag while keeping the item's existing input flags.
			thirdItems.Add(new TableViewBoundTextViewItem(ScaledRendering.MM(20.0f), this, "Route"));
			((TableViewBoundTextViewItem)thirdItems[thirdItems.Count - 1]).InputType = ((TableViewBoundTextViewItem)thirdItems[thirdItems.Count - 1]).InputType | Android.Text.InputTypes.TextFlagCapCharacters;
			String routeHelpMessage = LanguageStrings.HelpRouteField;
			String trimmedRouteHeading = SettingsScreen.TrimColon(LanguageStrings.LabelRoute);
			categories.Add(new TableViewCategory(trimmedRouteHeading, thirdItems) { Footer = routeHelpMessage });

			return new TableViewItemSource(categories);
		}
		private void ShowAircraftSelector()
		{
			AircraftSelectionScreen aircraftSelector = new AircraftSelectionScreen(this.environment.Trip, this.environment.AircraftManager, this.aircraft);
			aircraftSelector.AircraftSelected += (sender, e) =>
			{
				// The chosen aircraft replaces the field and the selector is popped off the stack.
				this.aircraft = e.Aircraft;
				UserInterfaceHelpers.PopFromStack();
			};
			UserInterfaceHelpers.PushOnStack(aircraftSelector);
		}
		private void ShowSelector(Int32 part)
		{
			// Each call creates a new finder in airfield mode that pops itself when done,
			// replacing the previous reference.
			this.waypointFinder = new WaypointFinder(this.environment.DataManager, this.environment.PostCodeSearch, WaypointFinderDismissType.Pop);
			this.waypointFinder.AirfieldMode = true;
			this.waypointFinder.WaypointSelected += (sender, e) =>
			{
				// An invalid position throws instead of being stored in any field.
				if (!EarthPosition.IsValid(e.Position))
				{
					throw new ArgumentException("Selected Position " + e.Position.ToString());
				}
				// Parts 0 and 1 store the whole waypoint, while part 2 stores only its position as
				// the alternate. Any other value changes nothing but still repopulates.
				if (part == 0)
				{
					this.startWaypoint = e.Waypoint;
				}
				else if (part == 1)
				{
					this.finishWaypoint = e.Waypoint;
				}
				else if (part == 2)
				{
					this.alternatePosition = e.Position;
				}
				this.Populate();
			};

			this.waypointFinder.ShowDialog();
		}
		/// <summary>
		/// When no waypoint resolves at the position, the row falls back to plain text showing the
		/// formatted coordinates.
		/// </summary>
		private TableViewItem CreateWaypointItem(EarthPosition position)
		{
			Waypoint waypoint = this.environment.DataManager.WaypointManager.ResolveWaypoint(position);
			if (waypoint != null)
			{
				return new WaypointTableViewItem(waypoint, this.environment.DataManager);
			}
			else
			{
				return new TableViewItem(FormattingOptions.Default.FormatPosition(position));
			}
		}

		/// <summary>
		/// Read by the done handler and written by the bound route text item.
		/// </summary>
		public String Route
		{
			get
			{
				return this.route;
			}
			set
			{
				this.route = value;
			}
		}

		private ApplicationEnvironment environment;
		private Waypoint startWaypoint;
		private Waypoint finishWaypoint;
		/// <summary>
		/// Unknown means no alternate and is displayed as "none".
		/// </summary>
		private EarthPosition alternatePosition = EarthPosition.Unknown;
		private Aircraft aircraft;
		/// <summary>
		/// The empty default makes the done handler skip parsing when nothing has been typed.
		/// </summary>
		private String route = String.Empty;
		private Boolean editing;
		private WaypointFinder waypointFinder;
		private TableViewButton doneButton;
	}
}
