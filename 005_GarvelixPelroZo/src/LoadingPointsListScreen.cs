/*
 * Lists an aircraft's fuel tanks or its weight points, as chosen by the flag given at
 * construction, and lets the user add, edit and delete them. Adding or deleting changes the
 * aircraft's LoadingPoints collection directly and then calls Populate, which rebuilds the rows
 * through PopulateCore; a new point then opens straight into an editor screen pushed on the
 * navigation stack.
 */
using System;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

using LanguageStrings = Garvelix.PelroZo.Properties.LanguageStrings;

namespace Garvelix.PelroZo
{

	internal class LoadingPointsListScreen : SimpleTableViewController
	{
		#region Constructor

		public LoadingPointsListScreen(Aircraft aircraft, bool fuelTanks)
		{
			this.aircraft = aircraft;
			this.fuelTanks = fuelTanks;

			// The same flag picks the title, and the loading points label has its colon trimmed.
			Title = fuelTanks ? LanguageStrings.HeadingFuelTanks : SettingsScreen.TrimColon(LanguageStrings.LabelLoadingPoints);
			buttonAdd = new TableViewButton(LanguageStrings.ButtonCreate, this.OnAddButtonClick);
			RightButton = buttonAdd;
		}

		#endregion Constructor

		#region Event handlers

		private void OnAddButtonClick(object sender, EventArgs e)
		{
			if (fuelTanks)
				LaunchAddFuelTank();
			else
				this.LaunchAddLoadingPoint();
		}

		#endregion Event handlers

		#region Properties

		public Aircraft Aircraft
		{
			get { return aircraft; }
		}

		#endregion Properties

		#region Methods

		private void LaunchAddFuelTank()
		{
			// The tank starts with a placeholder name and numbers and is added to the aircraft
			// first, so the rebuilt list and the editor refer to the same object.
			FuelLoadingPoint point = new FuelLoadingPoint("New Fuel Tank", 0, 0, 120, 182);
			aircraft.LoadingPoints.Add(point);
			Populate();
			ShowLoadingPointEditor(point);
		}

		private void LaunchAddLoadingPoint()
		{
			WeightLoadingPoint point = new WeightLoadingPoint("New Loading Point", 0, 0, 0);
			aircraft.LoadingPoints.Add(point);
			Populate();
			ShowLoadingPointEditor(point);
		}

		protected internal override void OnDeleteClicked(TableViewItem item)
		{
			base.OnDeleteClicked(item);
			// Only rows of this screen's item type map to a loading point, so any other item gets
			// the base handling alone.
			LoadingPointItem pointItem = item as LoadingPointItem;
			if (pointItem != null)
			{
				aircraft.LoadingPoints.Remove(pointItem.LoadingPoint);
				Populate();
			}
		}

		internal void ShowLoadingPointEditor(LoadingPointBase loadingPoint)
		{
			// Each call builds a fresh editor, and the field keeps only the latest one.
			loadingPointScreen = new LoadingPointScreen(aircraft, loadingPoint);
			UserInterfaceHelpers.PushOnStack(loadingPointScreen);
		}

		protected override TableViewItemSource PopulateCore()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();

			List<TableViewItem> items = new List<TableViewItem>();

			if (fuelTanks)
			{
				var tanks = aircraft.GetFuelTanks();
				foreach (FuelLoadingPoint loadingPoint in tanks)
					items.Add(new LoadingPointItem(this, loadingPoint));
			}
			else
			{
				var weightPoints = aircraft.GetWeightPoints();
				foreach (LoadingPointBase loadingPoint in weightPoints)
					items.Add(new LoadingPointItem(this, loadingPoint));
			}

			// All rows go into a single category with no heading.
			categories.Add(new TableViewCategory(null, items));
			return new TableViewItemSource(categories);
		}

		#endregion Methods

		#region Fields

		private Aircraft aircraft;
		private bool fuelTanks;
		private TableViewButton buttonAdd;
		private LoadingPointScreen loadingPointScreen;

		#endregion Fields
	}

}
