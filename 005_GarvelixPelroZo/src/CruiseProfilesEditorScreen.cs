/*
 * Lets the user list, create, delete and edit an aircraft's cruise profiles. The list screen
 * builds one CruiseProfileItem2 row per profile, and tapping a row calls back into
 * LaunchCruiseProfileEditor, which pushes a CruiseProfileEditorScreen for that profile. The editor
 * binds its fields straight to the profile object and its entry, so edits change the aircraft's
 * profile as they are made; fuel burn instead goes through the editor's own FuelBurn property,
 * which converts units through the aircraft. Each change that alters the list or a checkmark calls
 * Populate to rebuild the table.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Garvelix.Aviation;
using FlightPerformanceCruiseProfile = Garvelix.Aviation.CruiseProfile;

namespace Garvelix.PelroZo
{
	class CruiseProfilesEditorScreen : SimpleTableViewController
	{
		Aircraft aircraft;
		TableViewButton newCruiseProfileButton;

		public CruiseProfilesEditorScreen(Context context, Aircraft aircraft) : base(context)
		{
			this.aircraft = aircraft;

			Title = LanguageStrings.HeadingPowerSettings;
			this.newCruiseProfileButton = new TableViewButton(LanguageStrings.ButtonCreate, OnNewCruiseProfileClicked);
			RightButton = newCruiseProfileButton;
		}

		private void OnNewCruiseProfileClicked (object sender, EventArgs e)
		{
			// The new profile gets a placeholder name and a single entry, so the editor's airspeed
			// field has a FirstEntry to bind to.
			FlightPerformanceCruiseProfile flightPerformanceCruiseProfile = new FlightPerformanceCruiseProfile ("New Power Setting", AirspeedType.Indicated, new CruiseProfileEntry[] { new CruiseProfileEntry (Garvelix.Mapping.VerticalPosition.Altitude (1000), 100, 30d) });
			aircraft.AddPerformanceProfile (flightPerformanceCruiseProfile);
			// The list is repopulated before the editor opens, so the new row is already present
			// when the user comes back.
			Populate ();

			LaunchCruiseProfileEditor (flightPerformanceCruiseProfile);
		}

		CruiseProfileEditorScreen cruiseProfileEditorScreen;

		public void LaunchCruiseProfileEditor (FlightPerformanceCruiseProfile cruiseProfile)
		{
			// Passing false leaves out the Save and Cancel buttons, so edits made here are not
			// held back for a save and land directly on the profile.
			cruiseProfileEditorScreen = new CruiseProfileEditorScreen (Context, aircraft, cruiseProfile, false);
			UserInterfaceHelpers.PushOnStack (cruiseProfileEditorScreen);
		}

		protected internal override void OnDeleteClicked (TableViewItem item)
		{
			// The base handler runs first, before the last-profile check, so it runs even when the
			// deletion is then refused.
			base.OnDeleteClicked (item);

			List<FlightPerformanceCruiseProfile> cruiseProfiles = new List<FlightPerformanceCruiseProfile>(aircraft.GetCruiseProfiles ());
			// With two profiles the tapped one is removed and one remains; with exactly one, the
			// method returns and the aircraft keeps it.
			if (cruiseProfiles.Count == 1)
			{
				// Don't allow the last cruise profile to be deleted.
				return;
			}

			// The cast holds because PopulateCore fills this table only with CruiseProfileItem2
			// rows.
			CruiseProfileItem2 cruiseProfileItem = (CruiseProfileItem2)item;
			aircraft.RemovePerformanceProfile (cruiseProfileItem.CruiseProfile);
			Populate ();
		}

		protected override TableViewItemSource PopulateCore ()
		{
			List<TableViewItem> items = new List<TableViewItem> ();
			foreach (FlightPerformanceCruiseProfile cruiseProfile in aircraft.GetCruiseProfiles ())
			{
				CruiseProfileItem2 cruiseProfileItem = new CruiseProfileItem2 (aircraft, cruiseProfile, this);
				// Every row offers delete, including the last one; the rule against removing the
				// final profile is enforced in OnDeleteClicked, not here.
				cruiseProfileItem.AllowDelete = true;
				items.Add (cruiseProfileItem);
			}

			TableViewItemSource itemSource = new TableViewItemSource (items);
			return itemSource;
		}
	}

	class CruiseProfileEditorScreen : SimpleTableViewController
	{
		Aircraft aircraft;
		FlightPerformanceCruiseProfile cruiseProfile;
		TableViewButton saveButton;
		TableViewButton cancelButton;

		/// <summary>
		/// Raised only when the Save button exists, which requires showSaveButton, and only after
		/// the modal has been closed.
		/// </summary>
		public event EventHandler SaveButtonClick;

		public CruiseProfileEditorScreen(Context context, Aircraft aircraft, FlightPerformanceCruiseProfile cruiseProfile, 
			bool showSaveButton) : base(context)
		{
			this.aircraft = aircraft;
			this.cruiseProfile = cruiseProfile;

			Title = LanguageStrings.HeadingPowerSettings;

			if (showSaveButton)
			{
				this.saveButton = new TableViewButton(LanguageStrings.ButtonSave, OnSaveButtonClick);
				this.saveButton.Color = Drawing.PelroZoColorTable.GreenButtonColor;
				RightButton = this.saveButton;

				this.cancelButton = new TableViewButton(LanguageStrings.ButtonCancel, OnCancelButtonClick);
				this.cancelButton.Color = Drawing.PelroZoColorTable.RedButtonColor;
				LeftButton = this.cancelButton;
			}
		}

		void OnSaveButtonClick (object sender, EventArgs e)
		{
			// The modal is closed before subscribers are told of the save.
			UserInterfaceHelpers.CloseModal ();

			OnSaveButtonClick (e);
		}

		void OnCancelButtonClick (object sender, EventArgs e)
		{
			UserInterfaceHelpers.CloseModal ();
		}

		protected virtual void OnSaveButtonClick (EventArgs e)
		{
			if (SaveButtonClick != null)
				SaveButtonClick (this, e);
		}

		public double FuelBurn
		{
			// The profile stores fuel burn in one form and the aircraft converts it to and from
			// its display units; a NaN value is ignored, leaving the stored burn unchanged.
			get { return aircraft.ConvertFuel (cruiseProfile.FuelBurn); }
			set
			{
				if (!double.IsNaN(value))
				    cruiseProfile.FuelBurn = aircraft.ConvertFuelBack (value);
			}
		}

		protected override TableViewItemSource PopulateCore ()
		{
			List<TableViewCategory> categories = new List<TableViewCategory> ();
			List<TableViewItem> items = new List<TableViewItem> ();

			items.Add(new TableViewBoundTextViewItem (40, cruiseProfile, "Text"));
			((TableViewBoundTextViewItem)items[items.Count-1]).InputType |= Android.Text.InputTypes.TextFlagCapSentences;
			categories.Add (new TableViewCategory (UI.SettingsScreen.TrimColon (LanguageStrings.LabelName), items));
			
			items = new List<TableViewItem> ();
			// Airspeed is bound to the profile's first entry, and the format and parse functions
			// convert between the stored speed and the default speed units shown.
			items.Add (new DoubleBoundTextField(UI.SettingsScreen.TrimColon(LanguageStrings.LabelAirspeed), cruiseProfile.FirstEntry, "Airspeed", "{0:f0} " + FormattingOptions.Default.GetSpeedUnits ())
			{
				Style = TableCellLayout.Value1,
				FormatFunction = FormattingOptions.Default.ConvertSpeed,
				ParseFunction = FormattingOptions.Default.ConvertSpeedBack,
				ClearsOnFocus = true
			});

			// These two rows behave as a radio choice: the checkmark reflects the current
			// AirspeedType, and a tap sets the type and rebuilds the table so the checkmark moves.
			items.Add(new TableViewItem ("Indicated") 
				{
					Accessory = cruiseProfile.AirspeedType == AirspeedType.Indicated ? TableCellAccessory.Checkmark : TableCellAccessory.None
				});
			items [items.Count - 1].Clicked += (object o, EventArgs e) => {
				SelectAirspeedType (AirspeedType.Indicated);
			};
			items.Add (new TableViewItem ("True")
				{
					Accessory = cruiseProfile.AirspeedType == AirspeedType.True ? TableCellAccessory.Checkmark : TableCellAccessory.None
				});
			items [items.Count - 1].Clicked += (object o, EventArgs e) => {
				SelectAirspeedType (AirspeedType.True);
			};

			categories.Add (new TableViewCategory (null, items));

			// Add fuel use.
			FormattingOptions fuelUseFormattingOptions = aircraft.CreateFuelFormatting();
			string fuelUseFormat = aircraft.FuelMeasurementType == FuelMeasurementType.Volume ? 
				fuelUseFormattingOptions.GetLiquidVolumeUnits() :
				fuelUseFormattingOptions.GetMassUnits();
			// For a unit string u the pattern becomes "{0:f1} u/hr", so a burn of 12.34 shows as
			// 12.3 followed by the unit and "/hr".
			fuelUseFormat = "{0:f1} " + fuelUseFormat+"/hr";

			items = new List<TableViewItem> ();
			// Bound to this screen's FuelBurn rather than to the profile, so the unit conversion
			// and the NaN guard apply.
			items.Add (new DoubleBoundTextField (UI.SettingsScreen.TrimColon(LanguageStrings.LabelFuelBurn), this, "FuelBurn", fuelUseFormat) 
				{ 
					Style = TableCellLayout.Value1,
					ClearsOnFocus = true
				});
			
			categories.Add (new TableViewCategory (null, items));
			
			TableViewItemSource itemSource = new TableViewItemSource (categories);
			return itemSource;
		}

		private void SelectAirspeedType (AirspeedType airspeedType)
		{
			cruiseProfile.AirspeedType = airspeedType;
			Populate ();
		}
	}
	/// <summary>
	/// A list row for one profile; the base is given empty strings and Update fills in the text and
	/// detail.
	/// </summary>
	internal class CruiseProfileItem2 : TableViewDetailItem
	{
		Aircraft aircraft;
		FlightPerformanceCruiseProfile cruiseProfile;
		CruiseProfilesEditorScreen screen;

		public CruiseProfileItem2 (Aircraft aircraft, FlightPerformanceCruiseProfile cruiseProfile, CruiseProfilesEditorScreen screen) : base (string.Empty, string.Empty)
		{
			this.aircraft = aircraft;
			this.cruiseProfile = cruiseProfile;
			this.screen = screen;

			Accessory = TableCellAccessory.RightArrow;
			Clicked += OnClicked;
			
			// Update runs only here, so a row shows a profile's values as of when the list was
			// last populated.
			Update ();	
		}

		void OnClicked (object sender, EventArgs e)
		{
			screen.LaunchCruiseProfileEditor (cruiseProfile);
		}
	
		public FlightPerformanceCruiseProfile CruiseProfile
		{
			get { return cruiseProfile; }
		}

		void Update ()
		{
			Text = cruiseProfile.Text;
			// The detail pairs the formatted airspeed with the aircraft-formatted fuel burn and
			// "/hr", separated by a comma.
			Detail = FormattingOptions.Default.FormatSpeed (cruiseProfile.Airspeed) + ", " + aircraft.FormatFuel (cruiseProfile.FuelBurn) + "/hr";
		}
	}
}
