/*
 * Builds a radio briefing table for the current flight: a pressure setting from the nearest
 * aerodrome with a recent METAR, then current and next flight information frequencies, then
 * aerodrome frequencies split into sections by category. PopulateCore gathers the frequency lists
 * from LivePlogPreparation and the QNH from FindPressureSetting, and wraps each group in a
 * TableViewCategory. While the screen is visible, position changes and approaching-feature changes
 * call Populate, which rebuilds the whole table on each event. Handlers are added in OnAppearing
 * and removed in OnDisappeared, so those two calls must stay paired.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Briefing
{
	internal class NearbyAtsScreen: SimpleTableViewController
	{
		private ApplicationEnvironment environment;

		public NearbyAtsScreen(ApplicationEnvironment environment)
		{
			this.environment = environment;
			this.Title = "Radio";
		}
		
		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			this.Populate();
		}
		
		public override void OnAppearing()
		{
			base.OnAppearing();
			this.environment.InFlightServices.NavigationData.GetPositionMonitor(1).ValueChanged += new EventHandler(this.OnDependentItemChanged);
			this.environment.InFlightServices.ApproachingFeaturesData.DataChanged += new EventHandler(this.OnDependentItemChanged);
		}
		
		public override void OnDisappeared()
		{
			base.OnDisappeared();
			// Removing with new delegate instances works because delegate equality compares target
			// and method.
			this.environment.InFlightServices.NavigationData.GetPositionMonitor(1).ValueChanged -= new EventHandler(this.OnDependentItemChanged);
			this.environment.InFlightServices.ApproachingFeaturesData.DataChanged -= new EventHandler(this.OnDependentItemChanged);
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> tableViewCategoryList = new List<TableViewCategory>();
			List<TableViewItem> items;
			List<PlogFrequencyDetail> informationNows;
			List<PlogFrequencyDetail> informationNexts;
			List<PlogFrequencyDetail> airfieldFrequencies;
			// The third out list is discarded; only the now, next and airfield lists are shown.
			LivePlogPreparation.GetCommunicationFrequencies(this.environment.DataManager, this.environment.InFlightServices, this.environment.Trip.SelectedJourney, out informationNows, out informationNexts, out _, out airfieldFrequencies);
			Aerodrome bestAirfield;
			float qnh = this.FindPressureSetting(out bestAirfield);
			// NaN means no position or no usable METAR, so the pressure section is left out;
			// otherwise bestAirfield is non-null because it is set together with qnh.
			if (!float.IsNaN(qnh))
			{
				items = new List<TableViewItem>();
				string title = "Pressure Setting";
				string fromAerodrome = "From " + ((Waypoint) bestAirfield).FriendlyNameAndIdentifier;
				string formattedPressure = FormattingOptions.Default.FormatPressure(qnh);
				var transparent = ColorUtility.Transparent;
				TableViewThreeItem tableViewThreeItem = new TableViewThreeItem(title, fromAerodrome, formattedPressure, transparent);
				items.Add(tableViewThreeItem);
				// A null title gives the pressure row a section with no heading.
				tableViewCategoryList.Add(new TableViewCategory((string) null, items));
			}
			if (informationNows.Count != 0)
			{
				items = new List<TableViewItem>();
				foreach (PlogFrequencyDetail fd in informationNows)
					items.Add((TableViewItem) new AtsFrequencyItem(fd, this.environment.HighlightingService));
				tableViewCategoryList.Add(new TableViewCategory((string) LanguageStrings.HeadingFlightInformationNow, items));
			}
			if (informationNexts.Count != 0)
			{
				items = new List<TableViewItem>();
				foreach (PlogFrequencyDetail fd in informationNexts)
					items.Add((TableViewItem) new AtsFrequencyItem(fd, this.environment.HighlightingService));
				tableViewCategoryList.Add(new TableViewCategory((string) LanguageStrings.HeadingFlightInformationNext, items));
			}
			if (airfieldFrequencies.Count != 0)
			{
				// Sections follow runs of equal Category in list order: for categories A, A, B the
				// loop emits A with two rows and B with one, and a category that reappears later
				// gets a second section.
				string category = string.Empty;
				items = new List<TableViewItem>();
				foreach (PlogFrequencyDetail fd in airfieldFrequencies)
				{
					if (fd.Category != category)
					{
						// The empty starting category is never emitted here, so the first change
						// only starts a new list.
						if (category.Length != 0)
							tableViewCategoryList.Add(new TableViewCategory(category, items));
						category = fd.Category;
						items = new List<TableViewItem>();
					}
					items.Add((TableViewItem) new AtsFrequencyItem(fd, this.environment.HighlightingService));
				}
				// The last run is not closed inside the loop, so it is added here.
				tableViewCategoryList.Add(new TableViewCategory(category, items));
			}
			return new TableViewItemSource(tableViewCategoryList);
		}
		
		private float FindPressureSetting(out Aerodrome bestAirfield)
		{
			bestAirfield = (Aerodrome) null;
			// Without a known position there is no search centre, so NaN is returned and
			// bestAirfield stays null.
			if (this.environment.InFlightServices.NavigationData.Position == EarthPosition.Unknown)
				return float.NaN;
			float qnh = float.NaN;
			float bestDistance = float.NaN;
			foreach (Aerodrome entity in ((PositionEntityManager<Aerodrome>) this.environment.DataManager.WaypointManager.AerodromeManager).FindWithin(this.environment.InFlightServices.NavigationData.Position, 50.0))
			{
				Metar entityCachedMetar = (object) entity.IcaoEntity != null ? this.environment.TafMetarContainer.GetCachedMetar(entity.IcaoEntity) : (Metar) null;
				// A METAR counts only if observed at most 1.5 hours before now in UTC and its
				// decoded QNH is a number; one observed 2 hours ago is skipped even if its
				// aerodrome is closer.
				if ((object) entityCachedMetar != null && entityCachedMetar.Observed >= DateTime.UtcNow.AddHours(-1.5) && !float.IsNaN(entityCachedMetar.Decode.Qnh))
				{
					float distance = (float) GreatCircle.CalculateDistance(entity.Position, this.environment.InFlightServices.NavigationData.Position);
					// A NaN bestDistance means no candidate has been taken yet. After that, only a strictly
					// closer aerodrome replaces the current one, so the first one found wins a
					// tie.
					if (float.IsNaN(bestDistance) || (double) distance < (double) bestDistance)
					{
						qnh = entityCachedMetar.Decode.Qnh;
						bestAirfield = entity;
						bestDistance = distance;
					}
				}
			}
			return qnh;
		}
	}
}
