/*
 * Builds the in-flight navigation settings screen as a table of categories whose rows are tied by
 * property-name strings to the option objects passed in. Rows that lead elsewhere have click
 * handlers that build a category list on the spot and push a PredefinedListScreen, or another
 * screen, through UserInterfaceHelpers. The `options` and `environment` fields are shared by
 * PopulateCore and the handlers. The glideslope toggle changes InstrumentOptions.EnableVerticalIls
 * and then calls Populate, because PopulateCore reads that flag to pick a row label and decide
 * whether the glideslope stepper appears. Two small stepper subclasses at the end format their
 * values as minutes and as degrees.
 */
using System;
using System.Collections.Generic;

using Android.Graphics;
using Android.OS;
using Android.Speech.Tts;
using Android.Views;
using Android.Widget;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Properties;
using Environment = System.Environment;

namespace Garvelix.PelroZo.UI
{
	class NavigationOptionsScreen : SimpleTableViewController
	{
		/// <summary>
		/// Read only for InstrumentOptions on the instruments sub-screen and for the trip aircraft
		/// on the symbol screen; every other row binds to `options`.
		/// </summary>
		ApplicationEnvironment environment;
		Options options;
		NavigationServices navigationServices;

		/// <summary>
		/// Replaced with a new TimersScreen each time ShowTimersScreen runs, so it holds the most
		/// recently opened one.
		/// </summary>
		TimersScreen timersScreen;

		public NavigationOptionsScreen(ApplicationEnvironment environment, Options options, NavigationServices navigationServices)
		{
			this.environment = environment;
			this.options = options;
			this.navigationServices = navigationServices;

			Title = LanguageStrings.MenuNavigationOptions;
		}

		public override bool AutoFocusFirstItem
		{
			get { return false; }
		}

		/// <summary>
		/// Categories are appended in display order, and a null title means the category has no
		/// header. The speech category is added only on Lollipop and later, so the number of
		/// categories depends on the device's API level.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			var O = options;
			List<TableViewCategory> categories = new List<TableViewCategory>();

			// Page 1
			List<TableViewItem> page1Items = new List<TableViewItem>();

			// The string names the property the switch is bound to on CommunicationOptions; being
			// a literal, it is not checked by the compiler, so renaming the property needs this
			// text changed too.
			page1Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckUseInternetInFlight, O.CommunicationOptions, "UseInternetWhileFlying") { Style = TableCellLayout.Subtitle, Detail = LanguageStrings.CheckUseInternetInFlightHelp });

			categories.Add(new TableViewCategory(null, page1Items));

			// Page 2
			List<TableViewItem> page2Items = new List<TableViewItem>();

			page2Items.Add(new TableViewItem(LanguageStrings.ButtonAircraftSymbolAndColours) { Accessory = TableCellAccessory.RightArrow });
			// Handlers are attached through Count - 1, so each `Clicked +=` must come straight
			// after the Add of the item it belongs to.
			page2Items[page2Items.Count - 1].Clicked += delegate(object sender, EventArgs e)
				{
					ShowSymbolSizeColoursScreen();
				};

			{
				// Values and labels are parallel arrays: label i describes value i, and their
				// order is the order shown. GetFriendlyTrajectoryDisplay throws
				// NotSupportedException for any value it has no case for, so a new value here
				// needs a case there.
				object[] trajectoryDisplayValues = { TrajectoryDisplayType.TimeAhead, TrajectoryDisplayType.DistanceAhead, TrajectoryDisplayType.None };
				string[] trajectoryDisplayLabels = { GetFriendlyTrajectoryDisplay(TrajectoryDisplayType.TimeAhead), GetFriendlyTrajectoryDisplay(TrajectoryDisplayType.DistanceAhead), GetFriendlyTrajectoryDisplay(TrajectoryDisplayType.None) };
				page2Items.Add(new TableViewEnumItem2(this, LanguageStrings.ButtonAircraftTrajectoryDisplay, O.AircraftDisplayOptions, "TrajectoryDisplay", trajectoryDisplayValues, trajectoryDisplayLabels));
			}

			page2Items.Add(new TableViewItem(LanguageStrings.MenuInstruments) { Accessory = TableCellAccessory.RightArrow });
			page2Items[page2Items.Count - 1].Clicked += OnInstrumentsClicked;

			categories.Add(new TableViewCategory(null, page2Items));

			// Page 3
			List<TableViewItem> page3Items = new List<TableViewItem>();

			page3Items.Add(new TableViewItem(LanguageStrings.HeadingAirspaceWarnings) { Accessory = TableCellAccessory.RightArrow });
			page3Items[page3Items.Count - 1].Clicked += OnAirspaceWarningsClicked;

			page3Items.Add(new TableViewItem(LanguageStrings.HeadingObstacleWarnings) { Accessory = TableCellAccessory.RightArrow });
			page3Items[page3Items.Count - 1].Clicked += OnObstacleWarningsClicked;

			page3Items.Add(new TableViewItem(LanguageStrings.HeadingTerrainWarnings) { Accessory = TableCellAccessory.RightArrow });
			page3Items[page3Items.Count - 1].Clicked += OnTerrainWarningsClicked;

			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckProduceSoundsForWarnings, O.NavigationOptions, "ProduceSoundForWarnings"));
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckProduceSpeechForWarnings, O.NavigationOptions, "ProduceSpeechForWarnings"));
			page3Items.Add(new TableViewItem(LanguageStrings.ButtonPlayTestWarningNow));
			page3Items[page3Items.Count - 1].Clicked += OnPlayTestWarning;

			categories.Add(new TableViewCategory(null, page3Items));

			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				List<TableViewItem> speechOptionsItems = new List<TableViewItem>();
				// The detail text is taken once, while the table is built, from the stored
				// AndroidVoice name.
				string voiceName = SpeechQueue.Instance.GetVoiceName(this.options.SpeechSynthesisOptions.AndroidVoice);
				speechOptionsItems.Add(new TableViewDetailItem("Voice", voiceName) { Style = TableCellLayout.Value1, Accessory = TableCellAccessory.RightArrow });
				speechOptionsItems[speechOptionsItems.Count - 1].Clicked += OnSelectSpeechVoice;

				// The voice row is still added when speech is not ready; the bubble is sized to
				// this screen's Width and is added as an extra row under it.
				if (!SpeechQueue.Instance.IsSpeechReady)
				{
					InfoBubbleView bubble = new InfoBubbleView("No English voice was found on your device so speech will not be available.", Width);
					speechOptionsItems.Add(new TableViewControlHostItem(bubble, 0));
				}

				categories.Add(new TableViewCategory("Speech", speechOptionsItems));
			}

			// Page 4
			List<TableViewItem> page4Items = new List<TableViewItem>();
			page4Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckSpokenTrafficInformation, O.NavigationOptions, "EnableRadar"));
			page4Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowCallsigns, O.OtherAircraftDisplayOptions, "ShowCallsigns"));
			// Runs from 1000 to 50000 in steps of 500 and is shown through the format string, so a
			// value of 1500 reads "1500 ft".
			page4Items.Add(new TableViewBoundStepperItem("Vertical Filter", 1000, 50000, 500, O.OtherAircraftDisplayOptions, "ShowWithinVertically") { FormatString = "{0} ft" });
			page4Items.Add(new TableViewBoundSwitchItem("Show Bearingless Targets", O.OtherAircraftDisplayOptions, "ShowBearinglessTargets"));

			categories.Add(new TableViewCategory(LanguageStrings.HeadingOtherAircraft, page4Items));

			// Page 5
			List<TableViewItem> page5Items = new List<TableViewItem>();
			page5Items.Add(new TableViewBoundSwitchItem(LanguageStrings.LabelEnabled, O.ExtendedCentrelineOptions, "EnableExtendedCentrelines"));
			page5Items.Add(new HorizontalDistanceStepper(LanguageStrings.OptionProximityToDestination, 1, O.ExtendedCentrelineOptions, "ApproachToolsDistance") { Style = TableCellLayout.Value1 });
			// The label names the action a tap will take: it reads "Disable" while the flag is set
			// and "Enable" while it is clear.
			page5Items.Add(new TableViewItem(O.InstrumentOptions.EnableVerticalIls ? "Disable GPS ILS Glideslope" : "Enable GPS ILS Glideslope"));
			page5Items[page5Items.Count - 1].Clicked += OnVerticalIlsGuidanceClicked;
			// The glideslope stepper exists only while vertical ILS is on;
			// OnVerticalIlsGuidanceClicked calls Populate after changing the flag so this row
			// comes and goes.
			if (O.InstrumentOptions.EnableVerticalIls)
			{
				page5Items.Add(new GlideslopeStepper(LanguageStrings.LabelGlideslopeAngle, 0.1, O.ExtendedCentrelineOptions, "Glideslope") { Style = TableCellLayout.Value1 });
			}
			page5Items.Add(new WrappingBoundSwitchItem("Automatically Show Georeferenced Plates", O.NavigationOptions, "AutoShowGeorefPlates"));

			categories.Add(new TableViewCategory(LanguageStrings.ButtonApproachTools, page5Items));

			// Page 6
			List<TableViewItem> page6Items = new List<TableViewItem>();
			page6Items.Add(new TableViewBoundSwitchItem("Track Radial", O.AdvancedToolsOptions, "ShowTrackRadial"));

			categories.Add(new TableViewCategory("Advanced Tools", page6Items));

			List<TableViewItem> page7Items = new List<TableViewItem>();
			{
				// Parallel arrays again, in the order Off, WhenOverWater, On; each label comes
				// from GetFriendlyGlideSafeMode, which throws for unlisted values.
				object[] enumValues = { GlideSafeMode.Off, GlideSafeMode.WhenOverWater, GlideSafeMode.On };
				string[] labels = { GetFriendlyGlideSafeMode(GlideSafeMode.Off), GetFriendlyGlideSafeMode(GlideSafeMode.WhenOverWater), GetFriendlyGlideSafeMode(GlideSafeMode.On) };
				page7Items.Add(new TableViewEnumItem2(this, LanguageStrings.ButtonShowGlideRange, O.GlideSafeOptions, "Mode", enumValues, labels));
			}
			// With 0 to 2000 in steps of 500, the selectable heights are 0, 500, 1000, 1500 and
			// 2000 ft.
			page7Items.Add(new TableViewBoundStepperItem(LanguageStrings.LabelGlideToHeight, 0, 2000, 500, O.GlideSafeOptions, "ThresholdFeet") { FormatString = "{0} ft" });
			page7Items.Add(new TableViewItem(LanguageStrings.ButtonInFlightTimers) { Accessory = TableCellAccessory.RightArrow });
			page7Items[page7Items.Count - 1].Clicked += delegate(object sender, EventArgs e)
				{
					ShowTimersScreen();
				};

			categories.Add(new TableViewCategory("Other", page7Items));

			return new TableViewItemSource(categories);
		}

		/// <summary>
		/// Queues a High-priority item carrying both a sound and text on SpeechQueue.Instance, so
		/// the chosen sound and voice settings can be heard straight away.
		/// </summary>
		private void OnPlayTestWarning(object sender, EventArgs e)
		{
			SpeechItem item = new SpeechItem(SkyDemonSound.EnterAirspaceNormal, "This is an example warning. Do not run with scissors.", SpeechPriority.High);
			SpeechQueue.Instance.EnqueueSpeech(item);
		}

		/// <summary>
		/// Groups voices into one category per language by watching for a change of language
		/// between consecutive voices, so the grouping follows the order GetSupportedVoices
		/// returns. For example, voices in en, en, fr give two categories, but en, fr, en gives
		/// three, with en appearing twice.
		/// </summary>
		private void OnSelectSpeechVoice(object sender, EventArgs e)
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items = null;
			string currentLanguage = null;

			foreach (System.Speech.Synthesis.InstalledVoice voice in SpeechQueue.Instance.GetSupportedVoices())
			{
				string language;
				string voiceName;
				SpeechQueue.Instance.GetVoiceParts(voice.VoiceInfo.Name, out language, out voiceName);

				if (language != currentLanguage)
				{
					// On the first voice `items` is still null, so nothing is flushed; after that,
					// the finished group is stored under the language it was built for, before
					// `currentLanguage` is overwritten.
					if (items != null && items.Count > 0)
					{
						categories.Add(new TableViewCategory(currentLanguage, items));
					}

					currentLanguage = language;
					items = new List<TableViewItem>();
				}

				// The checkmark goes on the voice whose full VoiceInfo.Name equals the stored
				// setting. Tag keeps the voice object for OnSpeechVoiceSelected to read.
				bool isCurrent = voice.VoiceInfo.Name == this.options.SpeechSynthesisOptions.AndroidVoice;
				items.Add(new TableViewItem(voiceName) { Accessory = isCurrent ? TableCellAccessory.Checkmark : TableCellAccessory.None, Tag = voice });
				items[items.Count - 1].Clicked += OnSpeechVoiceSelected;
			}

			// The last group is never flushed inside the loop, because no later language change
			// follows it, so it is added here.
			if (items != null && items.Count > 0)
			{
				categories.Add(new TableViewCategory(currentLanguage, items));
			}

			// When no voices come back, a message is shown instead of pushing an empty list.
			if (categories.Count == 0)
			{
				UserInterfaceServices.Instance.ShowMessage("No compatible voices were found on this device.");
			}
			else
			{
				UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(categories) { Title = "Select Voice" });
			}
		}

		/// <summary>
		/// The sender must be one of the voice rows built in OnSelectSpeechVoice, whose Tag holds
		/// an InstalledVoice; any other sender makes the casts throw. The handler stores the name,
		/// speaks a sample, then pops the voice list.
		/// </summary>
		private void OnSpeechVoiceSelected(object sender, EventArgs e)
		{
			System.Speech.Synthesis.InstalledVoice voice = (System.Speech.Synthesis.InstalledVoice)((TableViewItem)sender).Tag;
			this.options.SpeechSynthesisOptions.AndroidVoice = voice.VoiceInfo.Name;
			SpeechQueue.Instance.EnqueueSpeech(new SpeechItem("This is an example of how I will sound."));
			UserInterfaceHelpers.PopFromStack();
		}

		private void OnInstrumentsClicked(object sender, EventArgs e)
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<TableViewItem> items;

			// Binds to environment.Options.InstrumentOptions rather than to the `options` field
			// used everywhere else in this class.
			var O = environment.Options.InstrumentOptions;

			items = new List<TableViewItem>();
			// Text size runs from 0.80 to 1.50 in steps of 0.1 and is shown with one decimal, so
			// 1.2 reads "1.2".
			items.Add(new TableViewBoundStepperItem(SettingsScreen.TrimColon(LanguageStrings.LabelTextSize), 0.80, 1.50, 0.1, O, "FontSizeMultiplier") { FormatString = "{0:f1}" });
			categories.Add(new TableViewCategory(null, items));


			items = new List<TableViewItem>();
			items.Add(new TableViewBoundSwitchItem("Show Groundspeed", O, "ShowGroundspeed"));
			items.Add(new TableViewBoundSwitchItem("Show Distance to Next", O, "ShowDistanceNext"));
			items.Add(new TableViewBoundSwitchItem("Show Time to Next", O, "ShowTimeNext"));
			items.Add(new TableViewBoundSwitchItem("Show Altitude", O, "ShowAltitude"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowTrack, O, "ShowTrack"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowWind, O, "ShowWind"));
			categories.Add(new TableViewCategory(null, items));

			items = new List<TableViewItem>();
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowDirectionIndicator, O, "ShowDirectionIndicator"));
			items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckShowVirtualRadar, O, "ShowEnrouteFeatures"));
			object[] trackEnumValues = { TrackDisplayType.DegreesMagnetic, TrackDisplayType.DegreesTrue };
			string[] trackLabels = { GetFriendlyTrackDisplay(TrackDisplayType.DegreesMagnetic), GetFriendlyTrackDisplay(TrackDisplayType.DegreesTrue) };
			// Only DegreesMagnetic and DegreesTrue are offered, matching the two cases
			// GetFriendlyTrackDisplay can label.
			items.Add(new TableViewEnumItem2(this, "Track Display", O, "TrackDisplayType", trackEnumValues, trackLabels));
			categories.Add(new TableViewCategory(null, items));

			// The sub-screen's title is the text of the row that was tapped, which assumes the
			// sender is a TableViewItem whose Text is a string.
			UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(categories) { Title = (string)((TableViewItem)sender).Text });
		}

		/// <summary>
		/// Any TrackDisplayType other than these two throws NotSupportedException.
		/// </summary>
		private string GetFriendlyTrackDisplay(TrackDisplayType type)
		{
			switch (type)
			{
				case TrackDisplayType.DegreesTrue:
					return "Degrees True";
				case TrackDisplayType.DegreesMagnetic:
					return "Degrees Magnetic";
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Builds three categories: the enable switch; the vertical clearance (step 100) and
		/// horizontal clearance (step 0.1), both on InFlightWarningThresholdOptions; and the
		/// warning time in whole minutes on NavigationOptions.
		/// </summary>
		private void OnTerrainWarningsClicked(object sender, EventArgs e)
		{
			List<TableViewCategory> page3Categories = new List<TableViewCategory>();
			List<TableViewItem> page3Items;

			page3Items = new List<TableViewItem>();
			page3Items.Add(new TableViewBoundSwitchItem("Warn about Terrain", options.NavigationOptions, "WarnAboutTerrain"));
			page3Categories.Add(new TableViewCategory(null, page3Items));

			page3Items = new List<TableViewItem>();
			page3Items.Add(new VerticalDistanceStepper(SettingsScreen.TrimColon(LanguageStrings.LabelVerticalClearance), 100, options.InFlightWarningThresholdOptions, "VerticalTerrainClearance") { Style = TableCellLayout.Value1 });
			page3Items.Add(new HorizontalDistanceStepper(SettingsScreen.TrimColon(LanguageStrings.LabelHorizontalClearance), 0.1, options.InFlightWarningThresholdOptions, "HorizontalTerrainClearance") { Style = TableCellLayout.Value1 });
			page3Categories.Add(new TableViewCategory(null, page3Items));

			page3Items = new List<TableViewItem>();
			page3Items.Add(new MinutesStepper(LanguageStrings.LabelWarningTime, 1, options.NavigationOptions, "TerrainWarningMinutes") { Style = TableCellLayout.Value1 });
			page3Categories.Add(new TableViewCategory(null, page3Items));

			UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(page3Categories) { Title = (string)((TableViewItem)sender).Text });
		}

		/// <summary>
		/// Same layout as the terrain screen, bound to the obstacle properties instead.
		/// </summary>
		private void OnObstacleWarningsClicked(object sender, EventArgs e)
		{
			List<TableViewCategory> page3Categories = new List<TableViewCategory>();
			List<TableViewItem> page3Items;

			page3Items = new List<TableViewItem>();
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutObstacles, options.NavigationOptions, "WarnAboutObstructions"));
			page3Categories.Add(new TableViewCategory(null, page3Items));

			page3Items = new List<TableViewItem>();
			page3Items.Add(new VerticalDistanceStepper(SettingsScreen.TrimColon(LanguageStrings.LabelVerticalClearance), 100, options.InFlightWarningThresholdOptions, "VerticalObstacleClearance") { Style = TableCellLayout.Value1 });
			page3Items.Add(new HorizontalDistanceStepper(SettingsScreen.TrimColon(LanguageStrings.LabelHorizontalClearance), 0.1, options.InFlightWarningThresholdOptions, "HorizontalObstacleClearance") { Style = TableCellLayout.Value1 });
			page3Categories.Add(new TableViewCategory(null, page3Items));

			page3Items = new List<TableViewItem>();
			page3Items.Add(new MinutesStepper(LanguageStrings.LabelWarningTime, 1, options.NavigationOptions, "ObstructionWarningMinutes") { Style = TableCellLayout.Value1 });
			page3Categories.Add(new TableViewCategory(null, page3Items));

			UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(page3Categories) { Title = (string)((TableViewItem)sender).Text });
		}

		/// <summary>
		/// The class switches share one category carrying the VFR-only footer; the warning time and
		/// the suppress option each get a category of their own.
		/// </summary>
		private void OnAirspaceWarningsClicked(object sender, EventArgs e)
		{
			List<TableViewCategory> page3Categories = new List<TableViewCategory>();
			List<TableViewItem> page3Items;

			page3Items = new List<TableViewItem>();
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutClassA, options.NavigationOptions, "WarnAboutClassA"));
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutClassBCD, options.NavigationOptions, "WarnAboutClassBToD"));
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutClassEF, options.NavigationOptions, "WarnAboutClassEAndF"));
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutATZ, options.NavigationOptions, "WarnAboutAtz"));
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutMATZ, options.NavigationOptions, "WarnAboutMatz"));
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutTMZ, options.NavigationOptions, "WarnAboutTmz"));
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutRMZ, options.NavigationOptions, "WarnAboutRmz"));
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutParachuteDropzones, options.NavigationOptions, "WarnAboutParachuteDropzones"));
			page3Items.Add(new TableViewBoundSwitchItem(LanguageStrings.CheckWarnAboutSporting, options.NavigationOptions, "WarnAboutSporting"));
			page3Categories.Add(new TableViewCategory(null, page3Items) { Footer = "Airspace warnings apply in VFR mode only" });

			page3Items = new List<TableViewItem>();
			page3Items.Add(new MinutesStepper(LanguageStrings.LabelWarningTime, 1, options.NavigationOptions, "AirspaceWarningMinutes") { Style = TableCellLayout.Value1 });
			page3Categories.Add(new TableViewCategory(null, page3Items));

			page3Items = new List<TableViewItem>();
			// The wrapping switch is used for this label, as it is for other long labels such as
			// the georeferenced plates row.
			page3Items.Add(new WrappingBoundSwitchItem(LanguageStrings.CheckSuppressAirspaceWarnings, options.NavigationOptions, "SuppressAirspaceWarningsWhenOnCourse"));
			page3Categories.Add(new TableViewCategory(null, page3Items));

			UserInterfaceHelpers.PushOnStack(new PredefinedListScreen(page3Categories) { Title = (string)((TableViewItem)sender).Text });
		}

		/// <summary>
		/// Turning the feature off happens at once. Turning it on sets the flag only inside the
		/// delegate handed to ShowYesNo, so the option stays off unless that delegate runs.
		/// </summary>
		private void OnVerticalIlsGuidanceClicked(object sender, EventArgs e)
		{
			if (options.InstrumentOptions.EnableVerticalIls)
			{
				// Straight back out
				options.InstrumentOptions.EnableVerticalIls = false;
				Populate();
				return;
			}

			string promptString = "This feature can only be enabled if you acknowledge the following:" + Environment.NewLine +
				"1. It is designed for ILS training purposes and to assist early lining up in VFR conditions" + Environment.NewLine +
				"2. That your GPS altitude, on which this instrument relies, can differ from your actual altitude and should always be cross-checked" + Environment.NewLine +
				"3. The facility will stop offering vertical guidance at 500 feet AGL." + Environment.NewLine +
				"Do you agree?";

			// Populate runs after the flag is set so that the row label and the glideslope stepper
			// match the new state.
			UserInterfaceServices.Instance.ShowYesNo(promptString, delegate()
				{
					options.InstrumentOptions.EnableVerticalIls = true;
					Populate();
				});
		}

		private void ShowTimersScreen()
		{
			// A fresh screen is built on each tap from navigationServices.TimerService.
			timersScreen = new TimersScreen(navigationServices.TimerService);
			UserInterfaceHelpers.PushOnStack(timersScreen);
		}

		private void ShowSymbolSizeColoursScreen()
		{
			// Reads environment.Trip.Aircraft.AirframeType, so a trip and its aircraft must be set
			// when this row is tapped.
			UserInterfaceHelpers.PushOnStack(new AircraftSymbolOptionsScreen(environment.Trip.Aircraft.AirframeType, options.AircraftDisplayOptions));
		}

		/// <summary>
		/// Public and static so other code can use the same labels: On maps to Always, Off to
		/// Never, and any other value throws.
		/// </summary>
		public static string GetFriendlyGlideSafeMode(GlideSafeMode value)
		{
			switch (value)
			{
				case GlideSafeMode.On:
					return LanguageStrings.OptionAlways;
				case GlideSafeMode.Off:
					return LanguageStrings.OptionNever;
				case GlideSafeMode.WhenOverWater:
					return LanguageStrings.OptionWhenOverWater;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The DistanceAhead label has the current distance unit from FormattingOptions.Default
		/// filled into its format string, so it reflects whatever unit is set when the table is
		/// built.
		/// </summary>
		public static string GetFriendlyTrajectoryDisplay(TrajectoryDisplayType value)
		{
			switch (value)
			{
				case TrajectoryDisplayType.DistanceAhead:
					return String.Format(LanguageStrings.OptionDistanceAhead, FormattingOptions.Default.GetDistanceUnits());
				case TrajectoryDisplayType.TimeAhead:
					return LanguageStrings.OptionTimeAhead;
				case TrajectoryDisplayType.None:
					return LanguageStrings.DataNone;
				default:
					throw new NotSupportedException();
			}
		}
	}

	/// <summary>
	/// Fixes the range at 0 to 100000 and shows values rounded to whole minutes, so 5 reads "5
	/// mins" and 2.6 reads "3 mins".
	/// </summary>
	class MinutesStepper : TableViewBoundStepperItem
	{
		public MinutesStepper(string text, double increment, object classInstance, string propertyName)
			:
				base(text, 0, 100000, increment, classInstance, propertyName)
		{
		}

		protected override string FormatEditorValue(double editorValue)
		{
			return editorValue.ToString("f0") + " mins";
		}
	}

	/// <summary>
	/// Uses the same fixed range and shows one decimal followed by a degree sign, so 3 reads
	/// "3.0°".
	/// </summary>
	class GlideslopeStepper : TableViewBoundStepperItem
	{
		public GlideslopeStepper(string text, double increment, object classInstance, string propertyName)
			:
				base(text, 0, 100000, increment, classInstance, propertyName)
		{
		}

		protected override string FormatEditorValue(double editorValue)
		{
			return editorValue.ToString("f1") + "°";
		}
	}
}
