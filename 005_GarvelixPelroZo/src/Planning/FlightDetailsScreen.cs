/*
 * Shows the selected journey's flight details as generated HTML in a web view, and turns commands
 * raised from that page into native pickers, menus and windows. These change the journey, the trip
 * or the aircraft defaults. A helper object generates the HTML, handles any command the screen
 * does not know, and asks for a reload through its ShouldRefreshBrowser event. The helper is
 * created when the screen appears and unhooked when it disappears. PopupLevelSelector is the
 * drop-down used for the cruise level, offering a typed entry and a list of levels set by the
 * flight rules.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.UI;
using Garvelix.PelroZo.Briefing;
using System.Windows.Forms;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Provides a view presented for the FlightDetailsScreen class.
	/// </summary>
	class FlightDetailsScreen : UI.Primitives.SimpleWebViewController
	{
		ApplicationEnvironment environment;
		
		/// <summary>
		/// Set only between OnAppearing and OnDisappeared; RefreshBrowser and the default command
		/// branch read it.
		/// </summary>
		FlightDetailsHtmlOutputInteraction html;

		/// <summary>
		/// Creates a new FlightDetailsScreen.
		/// </summary>
		public FlightDetailsScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;
			ToolBar.Visible = false;
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);

			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedFlightDetails);
		}

		/// <summary>
		/// Known command names open a picker at the mouse position; any other name is passed on to
		/// the HTML helper with its parameters.
		/// </summary>
		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			switch (command)
			{
				case "chooseAircraft":
					ChooseAircraft();
					break;
				case "chooseFuel":
					ChooseFuel();
					break;
				case "showWeightBalance":
					ShowWeightBalance();
					break;
				case "chooseLevel":
					ChooseLevel();
					break;
				case "chooseFlightRules":
					ChooseFlightRules();
					break;
				case "chooseSimpleAirspeed":
					ChooseSimpleAirspeed();
					break;
				case "chooseCruisePower":
					ChooseCruisePower();
					break;
				case "chooseTakeoffTime":
					ChooseTakeoffTime();
					break;
				default:
					html.HandleBrowserCommand(command, parameters);
					break;
			}
		}

		private void ChooseTakeoffTime()
		{
			// Shown non-modally and moved so its right and bottom edges stay inside the working
			// area: with the mouse at x 1800, a window 300 wide and a right edge of 1920, x
			// becomes 1620.
			var form = new TakeoffTimeWindow(this.environment.PlanningServices, this.environment.AtmosphericModelManager.TimeService);
			Point point = Control.MousePosition;
			Rectangle workingArea = Screen.FromControl(this).WorkingArea;
			if (point.X + form.Bounds.Size.Width > workingArea.Right)
			{
				point.X = workingArea.Right - form.Bounds.Size.Width;
			}
			if (point.Y + form.Bounds.Size.Height > workingArea.Bottom)
			{
				point.Y = workingArea.Bottom - form.Bounds.Size.Height;
			}
			form.Location = point;

			form.Show(this);
		}

		private void ChooseCruisePower()
		{
			var journey = this.environment.Trip.SelectedJourney;
            var menu = new ToolStripDropDownMenu();

            foreach (CruiseProfile profile in journey.Trip.Aircraft.GetCruiseProfiles())
            {
                var menuItem = new ToolStripMenuItem(profile.ToString());
                // Ticks the profile the journey already uses; a click sets the profile captured
                // for this item.
                menuItem.Checked = journey.CruiseProfile == profile;
                menuItem.Click += (o, e) =>
                {
                    journey.CruiseProfile = profile;
                };
                menu.Items.Add(menuItem);
            }

			menu.Show(this, PointToClient(Control.MousePosition));
		}

		/// <summary>
		/// Yields airspeed choices in the display unit, inclusive at both ends: 60 to 120 in steps
		/// of 5 by default, 110 to 220 in steps of 10 for UKMph, and 70 to 140 in steps of 5 for
		/// MilesPerHour, giving 13, 12 and 15 choices.
		/// </summary>
		IEnumerable<int> GetSimpleSpeeds()
		{
			int lowSpeed = 60;
			int highSpeed = 120;
			int speedStep = 5;

			if (FormattingOptions.Default.SpeedType == SpeedType.UKMph)
			{
				lowSpeed = 110;
				highSpeed = 220;
				speedStep = 10;
			}
			else if (FormattingOptions.Default.SpeedType == SpeedType.MilesPerHour)
			{
				lowSpeed = 70;
				highSpeed = 140;
			}

			for (int speed = lowSpeed; speed <= highSpeed; speed += speedStep)
			{
				yield return speed;
			}
		}

		private void ChooseSimpleAirspeed()
		{
            var journey = this.environment.Trip.SelectedJourney;
            var menu = new ToolStripDropDownMenu();

            foreach (int kts in GetSimpleSpeeds())
            {
				// Each choice is converted back from the display unit before it is labelled,
				// compared and stored, so the tick appears only on a value exactly equal to the
				// current default. The click sets the static Aircraft.DefaultAircraftAirspeed, not
				// a value on the journey.
				var speedNm = FormattingOptions.Default.ConvertSpeedBack(kts);
                var menuItem = new ToolStripMenuItem(FormattingOptions.Default.FormatSpeed(speedNm));
                menuItem.Checked = Aircraft.DefaultAircraftAirspeed == speedNm;
                menuItem.Click += (o, e) =>
                {
					Aircraft.DefaultAircraftAirspeed = speedNm;
                };
                menu.Items.Add(menuItem);
            }

            menu.Show(this, PointToClient(Control.MousePosition));
		}

		private void ChooseFlightRules()
		{
			var journey = this.environment.Trip.SelectedJourney;
			var menu = new ToolStripDropDownMenu();

			var flightRules = new JourneyFlightRules[] { JourneyFlightRules.Vfr, JourneyFlightRules.Ifr, JourneyFlightRules.SVFR };

            for (int a = 0; a < flightRules.Length; ++a)
            {
				// Copied into a loop-local variable so each click handler captures its own rule
				// and not the shared loop index.
				var rules = flightRules[a];
                var menuItem = new ToolStripMenuItem(Obstruction.GetFriendlyEnum(typeof(JourneyFlightRules), rules));
                menuItem.Tag = rules;
                menuItem.Click += (o, e) =>
                {
					journey.FlightRules = rules;
                };
                menu.Items.Add(menuItem);
			}

            menu.Show(this, PointToClient(Control.MousePosition));
		}

		private void ChooseLevel()
		{
			PopupLevelSelector form = new PopupLevelSelector(this.environment.Trip.SelectedJourney);

			form.Show(this, PointToClient(Control.MousePosition));

			// Focus is posted with BeginInvoke so it runs after the current message has been
			// handled.
			BeginInvoke(new EventHandler((a, b) =>
			{
				form.TextBox.Focus();
			}));
		}

		private void ShowWeightBalance()
		{
			UserInterfaceHelpers.PushOnStack(new WeightBalanceScreen(this.environment.DataManager, this.environment.Trip, this.environment.Licensing));
		}

		private void ChooseFuel()
		{
			// Modal; the using block disposes the window once ShowDialog returns.
			using (var form = new FuelWindow(this.environment.Trip.SelectedJourney))
			{
				form.ShowDialog(this);
			}
		}

		private void ChooseAircraft()
		{
			// With a placeholder aircraft and no valid aircraft, the user is asked first and the
			// manager opens with true only on yes; otherwise it opens at once with false.
			if (this.environment.Trip.Aircraft.IsPlaceholder && new List<Aircraft>(environment.AircraftManager.ValidAircraft).Count == 0)
			{
				// show simple aircraft message
				UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.NoticeSimpleAircraft, () =>
				{
					environment.Interface.LaunchAircraftManager(true);
				});
			}
			else
			{
				environment.Interface.LaunchAircraftManager(false);
			}
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.OpenedFlightDetails);

			// The helper is created once per appearance and subscribed before the first refresh,
			// which needs it.
			if (this.html == null)
			{
				html = new FlightDetailsHtmlOutputInteraction();
				html.Hook(this.environment);
				html.ShouldRefreshBrowser += ShouldRefreshBrowser;
			}

			RefreshBrowser(false, false);
		}

		public override void OnDisappeared()
		{
			base.OnDisappeared();

			// Pairs with OnAppearing: unhooking and unsubscribing leaves no handler on the old
			// helper, and the next appearance builds a fresh one.
			if (this.html != null)
			{
				html.Unhook();
				html.ShouldRefreshBrowser -= ShouldRefreshBrowser;
				this.html = null;
			}
		}

		void ShouldRefreshBrowser(object sender, HtmlRefreshEventArgs e)
		{
			RefreshBrowser(e.ShouldSaveScrollPosition, e.ShouldRestoreScrollPosition);
		}

		/// <summary>
		/// The whole page is regenerated and reloaded; the flags tell whether to keep the scroll
		/// position across the reload.
		/// </summary>
		private void RefreshBrowser(bool shouldSaveScrollPosition, bool shouldRestoreScrollPosition)
		{
			var html = this.html.GenerateHtml();

			LoadHtmlString(html, shouldSaveScrollPosition, shouldRestoreScrollPosition);
		}
	}

	/// <summary>
	/// Drop-down holding a text box for a typed level, followed by a list of altitudes chosen by
	/// the journey's flight rules.
	/// </summary>
	class PopupLevelSelector : ToolStripDropDownMenu
	{
		Journey journey;
		TextBox textBox;

		public PopupLevelSelector(Journey journey)
		{
			this.journey = journey;

			var textBoxMenuItem = new ToolStripTextBox();
			textBoxMenuItem.Text = journey.Level.ToPlainString();
			textBoxMenuItem.TextBox.KeyPress += OnTextBoxKeyPress;
			this.textBox = textBoxMenuItem.TextBox;
			Items.Add(textBoxMenuItem);

			int bottom;
			int interval;
			string vfrHeadingName;

			switch (journey.FlightRules)
			{
				default:
				case JourneyFlightRules.Vfr:
					bottom = 1500;
					interval = 1000;
					vfrHeadingName = string.Format(LanguageStrings.HeadingVfrIfrCruiseLevels, "VFR");
					break;

				case JourneyFlightRules.Ifr:
					bottom = 1000;
					interval = 1000;
					vfrHeadingName = string.Format(LanguageStrings.HeadingVfrIfrCruiseLevels, "IFR");
					break;

				case JourneyFlightRules.SVFR:
					bottom = 1000;
					interval = 500;
					vfrHeadingName = string.Format(LanguageStrings.HeadingVfrIfrCruiseLevels, "VFR/IFR");
					break;
			}

			Items.Add(new ToolStripSeparator());

			Items.Add(new ToolStripLabel(vfrHeadingName));
			// Levels start at 1500 in steps of 1000 for VFR and any unlisted rule, at 1000 in
			// steps of 1000 for IFR, and at 1000 in steps of 500 for SVFR, and they stay below the
			// service ceiling: a 5000 ceiling under VFR gives 1500, 2500, 3500 and 4500.
			for (int altitude = bottom; altitude < journey.Trip.Aircraft.ServiceCeiling; altitude += interval)
			{
				var menuItem = new ToolStripMenuItem(FormattingOptions.Default.FormatVerticalDistance(altitude));
				menuItem.Tag = altitude;
				menuItem.Click += OnAltitudeItemClick;
				Items.Add(menuItem);
			}
		}

		public TextBox TextBox
		{
			get { return this.textBox; }
		}

		void OnTextBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			TextBox textBoxMenuItem = (TextBox)sender;

			// Enter parses the trimmed text; an unparsable level is ignored, but the drop-down
			// closes either way.
			if (e.KeyChar == '\r')
			{
				VerticalPosition userLevel = FlightDetailsHtmlOutput.ParseLevel(textBoxMenuItem.Text.Trim());
				if (userLevel != VerticalPosition.Invalid)
				{
					SelectNewLevel(userLevel);
				}

				this.Close(ToolStripDropDownCloseReason.Keyboard);
			}
		}

		void OnAltitudeItemClick(object sender, EventArgs e)
		{
			ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
			// Tag holds the boxed int altitude in feet stored when the item was built.
			int altitudeFt = (int)menuItem.Tag;
			SelectNewLevel(VerticalPosition.Altitude(altitudeFt));
		}

		/// <summary>
		/// Sets the journey level, then looks for any leg whose own level is not SeaLevel. If one
		/// exists the user is asked whether to reset the leg levels; on yes every leg in AllLegs
		/// gets SeaLevel, although the check read only Legs. The reset runs between
		/// BeginBulkChanges and EndBulkChanges.
		/// </summary>
		void SelectNewLevel(VerticalPosition level)
		{
			this.journey.SetLevel(level);

			bool hasCustomLevel = false;
			foreach (RhumbLineLeg leg in this.journey.Legs)
			{
				if (leg.Level != VerticalPosition.SeaLevel)
				{
					hasCustomLevel = true;
				}
			}

			if (hasCustomLevel)
			{
				UserInterfaceServices.Instance.ShowYesNo(LanguageStrings.NoticeResetLegLevels, () =>
				{
					this.journey.BeginBulkChanges();
					foreach (RhumbLineLeg leg in journey.AllLegs)
					{
						leg.Level = VerticalPosition.SeaLevel;
					}
					this.journey.EndBulkChanges();
				});
			}
		}
	}
}
