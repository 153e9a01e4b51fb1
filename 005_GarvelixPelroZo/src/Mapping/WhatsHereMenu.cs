using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	internal class WhatsHereMenu : SimpleWebViewController
	{
		public WhatsHereMenu(WhatsHere whatsHere, ApplicationEnvironment environment)
		{
			WhatsHere = whatsHere;
			this.environment = environment;

			Title = LanguageStrings.HeadingWhatsHere;
		}

		private void OnRemoveButtonClicked(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			Turningpoint turningpoint = WhatsHere.Items.Turningpoint;
			turningpoint.Journey.DeleteTurningpoint(turningpoint, true);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();

			PopulateHtml();
		}

		private void PopulateHtml()
		{
			string html = GenerateHtml();

			LoadHtmlString(html, true, true);
		}

		/// <summary>
		/// Gets the <see cref="WhatsHere"/> object used by the view controller.
		/// </summary>
		public WhatsHere WhatsHere { get; private set; }

		protected override void OnWebViewCommand(string command, string parameters, PointF point)
		{
			base.OnWebViewCommand(command, parameters, point);

			// Parameters are the comma-separated indices written into the ios: links in
			// GenerateHtmlParts. For example, "itemClick(2, 5)" arrives as "2, 5", which splits to
			// "2" and " 5". NumberStyles.Integer allows leading white space, so " 5" still parses
			// as 5.
			string[] arguments = parameters.Split(',');

			int sectionIndex, itemIndex;

			// These command names must match the ios: URLs emitted in GenerateHtmlParts and
			// AppendCommFrequencyGroup. A renamed command silently does nothing.
			if (command == "itemClick")
			{
				if (!int.TryParse(arguments[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out sectionIndex))
					return;

				if (sectionIndex < 0 || sectionIndex > WhatsHere.Sections.Count)
					return;

				var section = WhatsHere.Sections[sectionIndex];

				if (!int.TryParse(arguments[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out itemIndex))
					return;

				if (itemIndex < 0 || itemIndex > section.Items.Count)
					return;

				var item = section.Items[itemIndex];

				OnItemClick(item);
			}
			else if (command == "buttonClick")
			{
				if (!int.TryParse(arguments[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out sectionIndex))
					return;

				if (sectionIndex < 0 || sectionIndex > WhatsHere.Sections.Count)
					return;

				var section = WhatsHere.Sections[sectionIndex];

				if (!int.TryParse(arguments[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out itemIndex))
					return;

				if (itemIndex < 0 || itemIndex > section.Items.Count)
					return;

				var item = section.Items[itemIndex];

				int buttonIndex;

				if (!int.TryParse(arguments[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out buttonIndex))
					return;

				if (buttonIndex < 0 || buttonIndex > item.Buttons.Count)
					return;

				OnButtonClick(item, item.Buttons[buttonIndex]);
			}
			else if (command == "frequencyClicked")
			{
				if (!int.TryParse(arguments[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out sectionIndex))
					return;

				if (sectionIndex < 0 || sectionIndex > WhatsHere.Sections.Count)
					return;

				var section = WhatsHere.Sections[sectionIndex];

				if (!int.TryParse(arguments[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out itemIndex))
					return;

				if (itemIndex < 0 || itemIndex > section.Items.Count)
					return;

				var item = section.Items[itemIndex];

				// Frequency entries are only marked "cansendtoradio" when this is true, so the
				// same test decides whether a click tunes the radio or acts as an item click.
				if (environment.InFlightServices.CanSendFrequencyToRadio)
				{
					int frequencyIndex;

					if (!int.TryParse(arguments[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out frequencyIndex))
						return;

					if (frequencyIndex < 0 || frequencyIndex > item.Frequencies.Length)
						return;

					var frequency = item.Frequencies[frequencyIndex];

					// An entry in Frequencies may be null; a null entry is ignored rather than
					// highlighted.
					if (frequency != null)
						environment.HighlightingService.RequestHighlight(frequency.RadioService);
				}
				else
				{
					// If we can't send the frequency to the radio, just treat it as routing to the item.
					OnItemClick(item);
				}
			}
			else if (command == "spawnAircraft")
			{
				SpawnAircraft();
			}
		}

		private void SpawnAircraft()
		{
			UserInterfaceHelpers.DismissPopovers();

			const float defaultAltitude = 2000.0F;

			float altitude = defaultAltitude;

			// A NaN altitude means no current altitude is known, so the spawned aircraft uses the
			// 2000 default.
			if (!float.IsNaN(environment.InFlightServices.NavigationData.Altitude))
				altitude = environment.InFlightServices.NavigationData.Altitude;

			// The "Spawn Aircraft" button is only rendered when the primary device is a
			// GpsSimulator, so this cast relies on that same condition still holding when the
			// command arrives.
			GpsSimulator gps = ((GpsSimulator)environment.InFlightServices.GpsServices.PrimaryDevice);

			// Next(9) yields 0 to 8 inclusive, which is cast straight to a symbol type. The enum
			// must therefore define at least nine values starting at zero.
			AircraftSymbolType symbolType = (AircraftSymbolType)new Random().Next(9);

			gps.SpawnOtherAircraft(WhatsHere.Position, altitude, 0, symbolType, 0, 100);
		}

		private void OnButtonClick(WhatsHereItem item, WhatsHereButton button)
		{
			// The routing button is recognised by its display text, so it must use exactly
			// LanguageStrings.ButtonRouting. Every other button handles its own click.
			if (button.Text == LanguageStrings.ButtonRouting)
			{
				OnItemClick(item);
			}
			else
			{
				button.NotifyClick(this);
			}
		}

		private void SetWidthOfChildScreen(SimpleWebViewController screen)
		{
		}

		private void OnItemClick(WhatsHereItem item)
		{
			// Monsters are handled and the method returns. The type checks after this do not
			// return, so each of them runs in turn on the same item.
			var monster = item.Item as Monster;

			if (monster != null)
			{
				OnMonsterClicked(monster);
				return;
			}

			var entity = item.Item as Entity;

			if (entity != null)
			{
				OnBeforeEntityInspected(entity);

				// Any WhatsHere context not mapped below throws NotSupportedException before the
				// screen is created.
				var entityContext = WhatsHereContextToEntityInformationContext(WhatsHere.Context);

				var entityInformationScreen = new Briefing.EntityInformationScreen(entity, environment, entityContext) { LaunchScreen = LaunchScreen };

				SetWidthOfChildScreen(entityInformationScreen);

				PushScreen(entityInformationScreen);
			}

			var leg = item.Item as RhumbLineLeg;

			if (leg != null)
			{
				this.ShowLegProperties(environment.DataManager, leg);
			}

			var taf = item.Item as Taf;

			if (taf != null)
			{
				var screen = new TafMetarBulletinScreen(environment.DataManager, environment.Options.WeatherWarningOptions, taf);

				screen.HideSettingsButton();

				SetWidthOfChildScreen(screen);

				PushScreen(screen);
			}

			var metar = item.Item as Metar;

			if (metar != null)
			{
				var screen = new TafMetarBulletinScreen(environment.DataManager, environment.Options.WeatherWarningOptions, metar);

				screen.HideSettingsButton();

				SetWidthOfChildScreen(screen);

				PushScreen(screen);
			}
		}

		private void OnMonsterClicked(Monster monster)
		{
			UserInterfaceHelpers.DismissPopovers();

			// A second click on a found monster only shows a message; it neither counts again nor
			// toggles the symbol.
			if (monster.Found)
			{
				UserInterfaceServices.Instance.ShowMessage("You have already found " + monster.Name);
				return;
			}

			// Mark the monster as found
			monster.Found = true;

			// The use is registered only on the first find of each monster, because the repeat
			// case has already returned.
			ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.FoundMonster);

			// Work out how many monsters remain
			int found = 0;

			foreach (Monster monsterDefinition in environment.Monsters)
			{
				if (!monsterDefinition.Found)
					found++;
			}

			// Finding the last monster flips the fast jet option each time the set is completed.
			// It switches on when off and off when on.
			if (found == 0)
			{
				// Finding every monster toggles the fast jet symbol in the device options
				if (environment.Options.AircraftDisplayOptions.EnableFastJetSymbol)
				{
					// Already unlocked, turn it off
					UserInterfaceServices.Instance.ShowMessage(
						"The fast jet symbol is no longer available.");

					environment.Options.AircraftDisplayOptions.EnableFastJetSymbol = false;
				}
				else
				{
					UserInterfaceServices.Instance.ShowMessage(
						"Achievement Unlocked! You can now use the fast jet symbol for your aircraft on this device.");

					environment.Options.AircraftDisplayOptions.EnableFastJetSymbol = true;
					ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.UnlockedFastJet);
				}
			}
			else if (found == 1)
			{
				var remainingMonster = environment.Monsters.Where(m => !m.Found).FirstOrDefault();

				// The last remaining monster gets a special message only when its name is exactly
				// "Kraken".
				if (remainingMonster != null && remainingMonster.Name == "Kraken")
				{
					UserInterfaceServices.Instance.ShowMessage("Congratulations, you have found " + monster.Name + "!" +
						Environment.NewLine + Environment.NewLine +
						"Only the elusive " + remainingMonster.Name + " remains.");
				}
				else
				{
					UserInterfaceServices.Instance.ShowMessage("Congratulations, you have found " + monster.Name + "!" +
						Environment.NewLine + Environment.NewLine +
						found + " left to find.");
				}
			}
			else
			{
				UserInterfaceServices.Instance.ShowMessage("Congratulations, you have found " + monster.Name + "!" +
					Environment.NewLine + Environment.NewLine +
					found + " left to find.");
			}
		}

		/// <summary>
		/// Performs a generic action before inspecting an entity arising from our context menu.
		/// </summary>
		private void OnBeforeEntityInspected(Entity entity)
		{
			HighlightEntity(entity);

			// Make generating the drawn item forecast data more efficient and cache it
			var wind = entity as WindDrawnItem;

			if (wind != null)
			{
				wind.EnsureAllForecastData(
					environment.AtmosphericModelManager,
					environment.DataManager.TerrainElevation,
					environment.Trip.Aircraft);
			}
		}

		private void ShowLegProperties(DataManager dataManager, RhumbLineLeg leg)
		{
			// We've been requested to show properties for a route. 
			// Need to close the dialog...
			this.Close();

			// ...and show the properties window
#if __ANDROID__
			UserInterfaceHelpers.LaunchModally(new LegPropertiesTableView(leg, dataManager.WaypointManager), this, true);
#else
			using (LegPropertiesWindow portrayer = new LegPropertiesWindow(leg, dataManager.WaypointManager))
			{
				portrayer.ShowDialog();
			}
#endif
		}

		/// <summary>
		/// Dismisses this control and shows the user waypoint creation dialog.
		/// </summary>
		/// <param name="position">The position to be illustrated on the user waypoint
		/// creation dialog.</param>
		internal void ShowCreateUserWaypoint(EarthPosition position)
		{
			// Close this What's Here window
			this.Close();

			// See if the user has asked to create some user waypoints
			UserWaypointManager userManager = environment.DataManager.WaypointManager.UserWaypointManager;

			// If the user waypoints failed to load, nothing is created and no message is shown.
			if (!userManager.SuccessfullyLoaded)
				return;

			// Do we have a folder for user waypoints?
			UserWaypointFile waypointFile = UserWaypointShell.GetMostRecentlyUpdatedWaypointFolder(userManager);

			// At least one waypoint folder must exist before the dialog can offer one.
			if (waypointFile == null)
			{
				UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeWaypointFolderRequired);
				return;
			}

#if __ANDROID__
			// The Android editor offers the folder, creates the waypoint and saves the file itself.
			UserInterfaceHelpers.LaunchModally(new Garvelix.PelroZo.Navigation.Instruments.WaypointEditor(userManager, waypointFile, string.Empty, position, null), this, true);
#else
			// Let the user enter any preferences for a new user waypoint
			UserWaypoint userWaypoint;
			using (frmCreateWaypoint form = frmCreateWaypoint.CreateDialogForCreation(environment, position))
			{
				form.EnableFolderSelection = true;

				if (form.ShowDialog(environment.Interface) != DialogResult.OK)
					return;

				// The user may pick a different folder in the dialog, so the file chosen earlier
				// is replaced.
				waypointFile = form.SelectedFolder;
				userWaypoint = form.CreateUserWaypoint();
			}

			// Now try to save the user waypoint file
			List<UserWaypoint> list = new List<UserWaypoint>(waypointFile.Waypoints.Entities);

			list.Add(userWaypoint);

			try
			{
				userManager.SaveChanges(
					StorageServices.Instance.WaypointsPath,
					waypointFile,
					list);
			}
			catch (Exception ex)
			{
				// A failed save is reported by its message, and the pop-up is already closed by
				// then.
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
			}
#endif
		}

		public PlanningScreen LaunchScreen { get; set; }

		private static EntityInformationContext WhatsHereContextToEntityInformationContext(WhatsHereContext context)
		{
			switch (context)
			{
				case WhatsHereContext.MainMap:
					return EntityInformationContext.WhatsHereScreenMainMap;

				case WhatsHereContext.AerialPhotography:
					return EntityInformationContext.WhatsHereAerialPhotography;

				case WhatsHereContext.VirtualRadar:
					return EntityInformationContext.WhatsHereScreenVirtualRadar;

				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Used to highlight an entity, just like the info service would.
		/// </summary>
		private void HighlightEntity(Entity entity)
		{
			// We no longer highlight aerodromes. This ensures the object does not get drawn twice
			// (once in its normal symbol, again in its highlighted style).
			if (entity is Aerodrome)
				return;

			var drawnItem = entity as GaforDrawnItem;

			// A GAFOR drawn item is highlighted through its route or, without one, through its
			// airspace area.
			if (drawnItem != null)
				entity = drawnItem.Route ?? drawnItem.AirspaceArea as Entity;

			var notamAirspace = entity as NotamDefaultAirspace;
			var notam = notamAirspace?.Notam;

			// A NOTAM airspace is highlighted through its NOTAM, bypassing the general request
			// below.
			if (notam != null)
			{
				MapHighlightingUtilities.HighlightNotam(environment.HighlightingService, notam, environment.DataManager, false);
				return;
			}

			// Polygons are buffered in the highlight except for information airspace.
			bool bufferPolygons = true;

			if (entity is AirspaceEntity && ((AirspaceEntity)entity).Type == AirspaceType.Info)
				bufferPolygons = false;

			// ZoomAndScrollMap is false so the map stays where the user tapped.
			environment.HighlightingService.RequestHighlight(new HighlightRequestedEventArgs(entity, Entity.GetGeometry(entity))
			{
				ZoomAndScrollMap = false,
				BufferPolygons = bufferPolygons
			});
		}

		private string GenerateHtml()
		{
			var htmlParts = this.GenerateHtmlParts();

			return HtmlOutput.CreateHtmlDocument(htmlParts, false);
		}

		private HtmlParts GenerateHtmlParts()
		{
			StringBuilder html = new StringBuilder();

			html.AppendLine("<div class=\"sections\">");

			for (int i = 0; i < WhatsHere.Sections.Count; i++)
			{
				var section = WhatsHere.Sections[i];

				html.AppendLine("<div class=\"sectiontitle\">" + HtmlOutput.HtmlEncode(section.Title) + "</div>");

				html.AppendLine("<div class=\"verticalbuttonstrip\">");

				for (int j = 0; j < section.Items.Count; j++)
				{
					var item = section.Items[j];

					// An item with buttons, frequencies or annotations gets an extras block
					// beneath it, and its own border is removed so no separator line falls between
					// the two.
					bool needSeparator = item.Buttons.Count > 0 || (item.Frequencies != null && item.Frequencies.Length > 0) || (item.Annotations != null && item.Annotations.Length > 0);

					string extraClassForButtons = "hideseparator";
					// This onclick is reused on the frequency group and the annotations, so
					// clicking them behaves like clicking the item itself.
					string onclickExtraForButtons = "onclick=\"window.location.href='ios:itemClick(" + i.ToString(CultureInfo.InvariantCulture) + ", " + j.ToString(CultureInfo.InvariantCulture) + ")'\"";

					html.Append("<a class=\"button " + (needSeparator ? extraClassForButtons : string.Empty) + "\"");

					// An item only gets an href and the right arrow when Clickable is set.
					// Otherwise the row is inert apart from its extras.
					if (item.Clickable)
					{
						html.Append(" href=\"ios:itemClick(" + i.ToString(CultureInfo.InvariantCulture) + ", " + j.ToString(CultureInfo.InvariantCulture) + ")\"");
					}

					// Don't close the end of the tag, because the button's content needs to go inside it

					html.AppendLine(">");

					html.Append("<div class=\"imagecontainer\">" + (item.Image != null ? "<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(item.Image) + "\" />" : string.Empty));

					AirspaceEntity airspaceEntity = item.Item as AirspaceEntity;

					// A classification letter is overlaid on the icon only for control zones whose
					// classification lies above None and up to E.
					if (airspaceEntity != null && airspaceEntity.Type == AirspaceType.ControlZone && airspaceEntity.Classification > AirspaceClassification.Unknown && airspaceEntity.Classification <= AirspaceClassification.E)
					{
						html.Append("<div class=\"airspaceclassificationannotation\">" + airspaceEntity.Classification.ToString() + "</div>");
					}

					html.AppendLine("</div>");

					html.AppendLine("<div class=\"textcontainer\">");

					html.AppendLine("<div class=\"buttontitle\">" + HtmlOutput.HtmlEncode(item.Title) + "</div>");

					// An empty subtitle adds no element, so the title sits alone in the text
					// container.
					if (!string.IsNullOrEmpty(item.Subtitle))
						html.Append("<div class=\"buttonsubtitle\">" + HtmlOutput.HtmlEncode(item.Subtitle) + "</div>");

					html.AppendLine("</div>");

					if (item.Clickable)
						html.AppendLine("<div class=\"rightarrow\">&rsaquo;</div>");

					html.AppendLine("</a>"); // (button)

					if (needSeparator)
					{
						html.AppendLine("<div class=\"whatshereextras\">");

						if (item.Buttons.Count > 0)
						{
							html.Append("<div class=\"inlinebuttons\">");

							for (int k = 0; k < item.Buttons.Count; k++)
							{
								var button = item.Buttons[k];

								string extraClass = button.IsCancelButon ? "cancelbutton" : string.Empty;

								html.Append("<a class=\"inlinebutton " + extraClass + "\"");

								// The three indices map to sectionIndex, itemIndex and buttonIndex
								// in OnWebViewCommand, in that order.
								html.Append(" href=\"ios:buttonClick(" +
									i.ToString(CultureInfo.InvariantCulture) + ", " +
									j.ToString(CultureInfo.InvariantCulture) + ", " +
									k.ToString(CultureInfo.InvariantCulture) + ")\">");

								html.Append(HtmlOutput.HtmlEncode(item.Buttons[k].Text) + "</a>");
							}

							html.AppendLine("</div>");
						}

						if (item.Frequencies != null && item.Frequencies.Length > 0)
						{
							html.AppendLine("<div class=\"frequencygroup\" " + onclickExtraForButtons + ">");
							AppendCommFrequencyGroup(html, item.Frequencies, i, j);
							html.AppendLine("</div>");
						}

						if (item.Annotations != null && item.Annotations.Length > 0)
						{
							foreach (var annotation in item.Annotations)
								AppendAnnotation(html, annotation, onclickExtraForButtons);
						}

						html.AppendLine("</div>");
					}
				}

				html.AppendLine("</div>"); // (verticalbuttonstrip)
			}

			// Simulated traffic can only be added when the primary GPS device is the simulator.
			if (environment.InFlightServices.GpsServices.PrimaryDevice is GpsSimulator)
			{
				html.AppendLine("<div class=\"verticalbuttonstrip\">");

				html.AppendLine("<a class=\"button\" href=\"ios:spawnAircraft()\">");

				html.AppendLine(HtmlOutput.HtmlEncode("Spawn Aircraft"));

				html.AppendLine("</a>");

				html.AppendLine("</div>");
			}

			html.AppendLine("</div>"); // (sections)


			var result = new HtmlParts(
				LanguageStrings.HeadingWhatsHere,
				whatsHereCss,
				html.ToString());

			// These stylesheets are embedded along with whatsHereCss. Classes such as "button" and
			// "verticalbuttonstrip" come from them.
			result.EmbeddedStylesheets = new[] { "general.css", "pilotlog.css", "buttons.css" };

			return result;
		}

		private void AppendCommFrequencyGroup(StringBuilder html, PlogFrequency[] frequencies, int sectionIndex, int itemIndex)
		{
			// The index follows array order, so frequencyClicked(…, n) refers to frequencies[n]
			// when the click is handled.
			int frequencyIndex = 0;

			foreach (var frequency in frequencies)
			{
				if (frequency == null)
				{
					frequencyIndex++;
					continue;
				}

				string jsFunction = "frequencyClicked(" + sectionIndex.ToString(CultureInfo.InvariantCulture) + "," +
					itemIndex.ToString(CultureInfo.InvariantCulture) + "," +
					frequencyIndex.ToString(CultureInfo.InvariantCulture) + ")";

				// stopPropagation keeps a frequency click from also reaching the group's onclick,
				// which would send an itemClick as well.
				html.Append("<div class=\"frequencyentry\" onclick=\"event.stopPropagation();window.location.href='ios:" + jsFunction + "'\">");

				// Callsign section

				html.Append("<div class=\"frequencycallsign\">");

				html.Append(HtmlOutput.HtmlEncode(frequency.Callsign));

				if (!string.IsNullOrEmpty(frequency.Qualifier))
					html.Append("<br /><span class=\"qualifier\">" + HtmlOutput.HtmlEncode(frequency.Qualifier) + "</span>");

				html.Append("</div>");

				// Tuning arrow

				html.Append("<div class=\"frequencyspacer\"></div>");

				// Frequency box

				html.Append("<div class=\"frequencyfrequency " + (environment.InFlightServices.CanSendFrequencyToRadio ? "cansendtoradio" : string.Empty) + "\">" + HtmlOutput.HtmlEncode(frequency.FormattedFrequency) + "</div>");

				html.AppendLine("</div>"); // frequencyentry

				frequencyIndex++;
			}
		}

		private void AppendAnnotation(StringBuilder html, WhatsHereAnnotation annotation, string onclick)
		{
			html.Append("<div class=\"annotation\" " + onclick + " style=\"");

			// Neutral annotations are tinted from the activated colour and positive ones from the
			// deactivated colour, each mixed 0.66 toward white. Any other type uses the changed
			// colour at 0.8, which is paler still.
			if (annotation.Type == WhatsHereAnnotationType.Neutral)
			{
				html.Append("background: " + ColorUtility.GetHtmlColor(ColorUtility.InterpolateColors(PelroZoColorTable.ActivatedColor, Color.White, 0.66F)) + ";");
			}
			else if (annotation.Type == WhatsHereAnnotationType.Positive)
			{
				html.Append("background: " + ColorUtility.GetHtmlColor(ColorUtility.InterpolateColors(PelroZoColorTable.DeactivatedColor, Color.White, 0.66F)) + ";");
			}
			else
			{
				html.Append("background: " + ColorUtility.GetHtmlColor(ColorUtility.InterpolateColors(PelroZoColorTable.ChangedColor, Color.White, 0.8F)) + ";");
			}

			html.Append("\">");

			html.Append(HtmlOutput.HtmlEncode(annotation.Text));

			html.AppendLine("</div>");
		}

		private ApplicationEnvironment environment;

		private static string whatsHereCss = @"
<style>
body
{
	user-select: none;
}

/* There is so much text on this screen that we increase the button title size, unlike on other buttons */
div.verticalbuttonstrip .buttontitle
{
    font-size: 110%;
}

div.whatshereextras
{
	display: flex;
    flex-direction: column;
    align-items: stretch;
    gap: 0.5em;
	padding-left: 2.5em; /* Using padding instead of margin because we want to detect a click inside here */
    padding-bottom: 0.33em;
}

div.whatshereextras .annotation
{
    font-size: 90%;
    padding: 0.25em;
}

a.hideseparator
{
    border: none !important;
}

a.cancelbutton
{
    border-color: #d00;
	color: #d00 !important;
}

div.airspaceclassificationannotation
{
	position: absolute;
	left: 50%;
	top: 50%;
	transform: translate(-50%,-50%);
    text-shadow: 2px 2px 2px white, -2px -2px 2px white, -2px 2px 2px white, 2px -2px 2px white;
	font-weight: bold
}
</style>
";
	}
}
