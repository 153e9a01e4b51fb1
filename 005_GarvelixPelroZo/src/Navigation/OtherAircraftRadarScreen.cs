/*
 * Builds the traffic radar silencing menu. The first section lists recent warnings, and tapping
 * one silences that aircraft temporarily. A second section offers ignoring aircraft until landing
 * and a toggle for general silence. A radar size toggle is added only when a permanent traffic
 * display exists. Each aircraft item carries its OtherAircraft in Tag, and the click handlers read
 * it back from there.
 */
using System;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Provides a list of options affecting how the radar is silenced. Also provides for hiding the screen in favour
	/// of the full 'fullscreen radar'.
	/// </summary>
	class OtherAircraftRadarScreen : SimpleTableViewController
	{
		private PlanningScreen mainScreen;
		private NavigationServices navigationServices;

		/// <summary>
		/// Creates the screen
		/// </summary>
		public OtherAircraftRadarScreen(PlanningScreen mainScreen, NavigationServices navigationServices)
		{
			this.mainScreen = mainScreen;
			this.navigationServices = navigationServices;

			Title = "Traffic Radar";
		}

		protected override TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();

			var aircraftItems = new List<TableViewItem>();
			// A warning is skipped if its aircraft can no longer be found, is already temporarily
			// silenced, or has a threat type of None or Unspecified. The category is added only if
			// at least one warning remains.
			foreach (PreviousAircraftWarning warning in navigationServices.RadarService.GetRecentAircraftWarnings())
			{
				var aircraft = navigationServices.OtherAircraftService.FindAircraft(warning.AircraftIdentifier);

				if (aircraft != null && !navigationServices.RadarService.IsTemporarilySilenced(aircraft.UniqueIdentifier))
				{
					if (aircraft.ThreatAnalysis.Type != AircraftThreatType.None && aircraft.ThreatAnalysis.Type != AircraftThreatType.Unspecified)
					{
						aircraftItems.Add(CreateItemForAircraft(aircraft, warning));
						aircraftItems[aircraftItems.Count - 1].Clicked += OnAircraftSighted;
					}
				}
			}
			if (aircraftItems.Count > 0)
			{
				categories.Add(new TableViewCategory("Temporarily Silence", aircraftItems));
			}

			aircraftItems = new List<TableViewItem>();
			aircraftItems.Add(new TableViewItem("Ignore Aircraft Until Landing")
			{
				Accessory = TableCellAccessory.RightArrow,
			});
			aircraftItems[aircraftItems.Count - 1].Clicked += OnIgnoreUntilLanding;
			// The label shows the action the next click will take, because OnSilenceAll inverts
			// the current general silence.
			aircraftItems.Add(new TableViewItem(navigationServices.RadarService.IsGeneralSilence ?
				"Cancel Silence All" : "Silence All"));
			aircraftItems[aircraftItems.Count - 1].Clicked += OnSilenceAll;
			categories.Add(new TableViewCategory(null, aircraftItems));

			if (NavigationShell.HasPermanentTrafficDisplay)
			{
				aircraftItems = new List<TableViewItem>();
				aircraftItems.Add(new TableViewItem("Toggle Radar Size"));
				aircraftItems[aircraftItems.Count - 1].Clicked += OnToggleRadarSize;
				categories.Add(new TableViewCategory(null, aircraftItems));
			}

			return new TableViewItemSource(categories);
		}

		private void OnSilenceAll(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			navigationServices.RadarService.SetGeneralSilence(!navigationServices.RadarService.IsGeneralSilence);
		}

		private void OnIgnoreUntilLanding(object sender, EventArgs e)
		{
			var items = new List<TableViewItem>();
			foreach (OtherAircraft aircraft in navigationServices.OtherAircraftService.AircraftWithPosition)
			{
				// If the own position is unknown, no aircraft is listed, and the "no known
				// aircraft in range" message is shown.
				if (navigationServices.NavigationData.Position != EarthPosition.Unknown)
				{
					var distance = GreatCircle.CalculateDistance(navigationServices.NavigationData.Position, aircraft.LastSighting.Position);
					// Only aircraft closer than 3 to the own position are offered, and the
					// distance is shown formatted as the item's detail.
					if (distance < 3)
					{
						var item = new TableViewDetailItem(aircraft.LastSighting.DisplayIdentifier, FormattingOptions.Default.FormatDistance(distance))
						{
							Tag = aircraft,
							Accessory = navigationServices.OtherAircraftService.IsAircraftIgnored(aircraft.UniqueIdentifier) ? TableCellAccessory.Checkbox : TableCellAccessory.None,
						};
						item.Clicked += OnTogglePermanentIgnore;
						items.Add(item);
					}
				}
			}

			if (items.Count == 0)
			{
				UserInterfaceServices.Instance.ShowMessage("There are no known aircraft in range.");
			}
			else
			{
				UserInterfaceHelpers.PushOnStack(new UI.PredefinedListScreen(items) { Title = "Ignore Aircraft Until Landing" });
			}
		}

		private void OnTogglePermanentIgnore(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();

			var item = (TableViewItem)sender;
			var aircraft = (OtherAircraft)item.Tag;
			// The new ignore state is the inverse of the one read at click time, so a second tap
			// on the same aircraft undoes the first.
			navigationServices.OtherAircraftService.SetIgnoreAircraft(aircraft.UniqueIdentifier, !navigationServices.OtherAircraftService.IsAircraftIgnored(aircraft.UniqueIdentifier));
		}

		private void OnToggleRadarSize(object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			mainScreen.ToggleTrafficExpansion();
		}

		private TableViewItem CreateItemForAircraft(OtherAircraft aircraft, PreviousAircraftWarning warning)
		{
			var item = new TableViewDetailItem(RadarService.ProduceHeadlinePhrase(warning.Parameters), aircraft.LastSighting.DisplayIdentifier);
			// Urgent warnings are tinted with a red–white blend at factor 0.8, and important ones
			// with a yellow–white blend. Any other type uses Color.Empty.
			if (warning.ThreatType == AircraftThreatType.Urgent)
			{
				item.BackColor = ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.8f);
			}
			else if (warning.ThreatType == AircraftThreatType.Important)
            {
				item.BackColor = ColorUtility.InterpolateColors(ColorUtility.Yellow, ColorUtility.White, 0.8f);
			}
			else
            {
				item.BackColor = System.Drawing.Color.Empty;
            }
			item.Tag = aircraft;
			return item;
		}

		private void OnAircraftSighted(object sender, EventArgs e)
		{
			var item = (TableViewItem)sender;
			var aircraft = (OtherAircraft)item.Tag;

			// Only this aircraft is silenced, and only temporarily. On the next populate, it drops
			// out of the list because IsTemporarilySilenced returns true.
			navigationServices.RadarService.SilenceTemporarily(aircraft.UniqueIdentifier);

			UserInterfaceHelpers.DismissPopovers();
		}
	}
}
