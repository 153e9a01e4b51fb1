/*
 * Lets the user edit NOTAM filter settings on buffered copies and commit them on save. The
 * constructor copies the mapping options' date range and VFR/IFR flags into local fields, and
 * copies the briefing proximities into a separate options object. The table rows bind to this
 * screen's properties by name, so edits touch only those copies. Saving writes the copies back
 * inside BeginChanges/EndChanges pairs and closes the modal, while cancelling closes it without
 * writing anything.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using System;
using System.Collections.Generic;

namespace Garvelix.PelroZo.Briefing
{
	internal class NotamFilteringScreen : SimpleTableViewController
	{
		NotamBriefingOptions notamBriefingOptions;
		NotamMappingOptions notamMappingOptions;
		bool allowManualDates;
		DataManager dataManager;
		NotamDownloadManager notamDownloadManager;
		PlanningPenetrationCalculation penetrationData;
		TableViewButton buttonCancel;
		TableViewButton buttonSave;
		DateTime minDate;
		DateTime maxDate;
		bool vfr;
		bool ifr;
		/// <summary>
		/// Holds only the two proximity values, which are copied in the constructor and written
		/// back to the real briefing options on save.
		/// </summary>
		NotamBriefingOptions fakeBriefingOptions;
		WaypointFinder waypointFinder;

		public NotamFilteringScreen(NotamBriefingOptions notamBriefingOptions, NotamMappingOptions notamMappingOptions, bool allowManualDates, DataManager dataManager, NotamDownloadManager notamDownloadManager, PlanningPenetrationCalculation penetrationData)
		{
			this.notamBriefingOptions = notamBriefingOptions;
			this.notamMappingOptions = notamMappingOptions;
			this.allowManualDates = allowManualDates;
			this.dataManager = dataManager;
			this.notamDownloadManager = notamDownloadManager;
			this.penetrationData = penetrationData;

			minDate = notamMappingOptions.MinDate;
			maxDate = notamMappingOptions.MaxDate;
			vfr = notamMappingOptions.Vfr;
			ifr = notamMappingOptions.Ifr;
			fakeBriefingOptions = new NotamBriefingOptions();
			fakeBriefingOptions.HorizontalProximity = notamBriefingOptions.HorizontalProximity;
			fakeBriefingOptions.VerticalProximity = notamBriefingOptions.VerticalProximity;

			Title = LanguageStrings.WindowNOTAMFiltering;
			buttonSave = new TableViewButton(LanguageStrings.ButtonSaveChanges, OnSaveButtonClick) { Color = PelroZoColorTable.GreenButtonColor };
			RightButton = buttonSave;
		}

		void OnSaveButtonClick(object sender, EventArgs e)
		{
			// Placing the updates between BeginChanges and EndChanges groups the date, VFR and IFR
			// changes into one batch on the mapping options.
			notamMappingOptions.BeginChanges();
			if (allowManualDates)
			{
				// Dates are written only when manual dates are allowed and at least one bound
				// differs from the stored value, so an untouched range leaves the mapping options'
				// dates as they were.
				if (MinDate != notamMappingOptions.MinDate || MaxDate != notamMappingOptions.MaxDate)
					notamMappingOptions.SetSpecificDates(MinDate, MaxDate, true);
			}
			notamMappingOptions.Vfr = Vfr;
			notamMappingOptions.Ifr = Ifr;
			notamMappingOptions.EndChanges();
			notamBriefingOptions.BeginChanges();
			notamBriefingOptions.HorizontalProximity = fakeBriefingOptions.HorizontalProximity;
			notamBriefingOptions.VerticalProximity = fakeBriefingOptions.VerticalProximity;
			notamBriefingOptions.EndChanges();
			UserInterfaceHelpers.CloseModal();
		}

		void OnCancelButtonClick(object sender, EventArgs e)
		{
			UserInterfaceHelpers.CloseModal();
		}

		protected override TableViewItemSource PopulateCore()
		{
			var categories = new List<TableViewCategory>();

			var items = new List<TableViewItem>();
			// The bound items look up this screen's properties by the strings "MinDate",
			// "MaxDate", "Vfr" and "Ifr", so renaming those properties breaks the binding. The
			// date rows are disabled when manual dates are not allowed.
			items.Add(new TableViewBoundDateTimeItem(SettingsScreen.TrimColon(LanguageStrings.LabelStart), this, "MinDate", false) { IsEnabled = allowManualDates });
			items.Add(new TableViewBoundDateTimeItem(SettingsScreen.TrimColon(LanguageStrings.LabelFinish), this, "MaxDate", false) { IsEnabled = allowManualDates });
			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelEffectiveBetween), items));

			items = new List<TableViewItem>();
			items.Add(new TableViewBoundSwitchItem("VFR", this, "Vfr"));
			items.Add(new TableViewBoundSwitchItem("IFR", this, "Ifr"));
			categories.Add(new TableViewCategory(SettingsScreen.TrimColon(LanguageStrings.LabelFlightTypes), items));

			return new TableViewItemSource(categories);
		}

		public DateTime MinDate
		{
			get { return minDate; }
			set { minDate = value; }
		}

		public DateTime MaxDate
		{
			get { return maxDate; }
			set { maxDate = value; }
		}

		public bool Vfr
		{
			get { return vfr; }
			set { vfr = value; }
		}

		public bool Ifr
		{
			get { return ifr; }
			set { ifr = value; }
		}
	}
}
