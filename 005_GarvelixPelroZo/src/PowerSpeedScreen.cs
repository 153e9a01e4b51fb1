/*
 * Lets the user choose the journey's cruise profile from those the aircraft has, or define a new
 * one. PopulateCore builds one section of profile rows, with a checkmark on the current profile,
 * and a second section with one row that opens the editor. Picking a profile row sets the
 * journey's profile and pops back to the previous screen. Saving a new profile adds it to the
 * aircraft, writes the aircraft file through AircraftLibraryFileOperations, selects the profile
 * and rebuilds the list.
 */
namespace Garvelix.PelroZo
{
	using System;
	using System.Collections.Generic;
	using Garvelix.PelroZo.Properties;
	using Garvelix.PelroZo.UI;
	using Garvelix.Aviation;
	using FlightPerformanceCruiseProfile = Garvelix.Aviation.CruiseProfile;
	using Garvelix.PelroZo.Planning;
	
	
	internal class PowerSpeedScreen : SimpleTableViewController
    {
		Journey journey;
		
		public PowerSpeedScreen(Journey journey)
        {
			this.journey = journey;
			Title = Garvelix.PelroZo.UI.SettingsScreen.TrimColon(Garvelix.PelroZo.Properties.LanguageStrings.LabelPwrSpeed);
		}

		/// <summary>
		/// Ignores any profile the aircraft does not report having, and does nothing when there is
		/// no trip.
		/// </summary>
		public void SelectProfile(FlightPerformanceCruiseProfile profile)
		{
			if(this.journey == null || this.journey.Trip == null || !this.journey.Trip.Aircraft.HasCruiseProfile(profile))
			    return;
			
			this.journey.CruiseProfile = profile;
			// Go back to the screen before this one
			NavigationController parent = Parent as NavigationController;
			if(parent != null)
			    parent.Pop();
		}
		
		protected override TableViewItemSource PopulateCore()
        {
			List<TableViewCategory> categories = new List<TableViewCategory>();
			
			// Without a trip there is no aircraft whose profiles could be listed, so the screen
			// shows no sections.
			if(this.journey == null || this.journey.Trip == null)
			    return new TableViewItemSource(new List<TableViewCategory>());
			
			// Cruise profiles
			List<TableViewItem> profilesItems = new List<TableViewItem>();
			foreach(FlightPerformanceCruiseProfile profile in this.journey.Trip.Aircraft.GetCruiseProfiles())
			{
				CruiseProfileItem item = new CruiseProfileItem(this, profile);
    			if(profile == this.journey.CruiseProfile)
			        item.Accessory = Garvelix.PelroZo.UI.TableCellAccessory.Checkmark;
			    profilesItems.Add(item);
			}
			categories.Add(new TableViewCategory(null, profilesItems));
			
			List<TableViewItem> newItems = new List<TableViewItem>();
			newItems.Add(new TableViewItem("Different Power/Speed...") { Accessory = Garvelix.PelroZo.UI.TableCellAccessory.None });
    		newItems[newItems.Count-1].Clicked += delegate { this.ShowNewPowerScreen(); };
    		categories.Add(new TableViewCategory(null, newItems));
			
			return new TableViewItemSource(categories);
		}
		
		private void ShowNewPowerScreen()
        {
			// The editor starts from a one-entry profile, which is added to the aircraft only if
			// the user saves.
			FlightPerformanceCruiseProfile profile = new FlightPerformanceCruiseProfile("New Power Setting", AirspeedType.True, new CruiseProfileEntry[] { new CruiseProfileEntry(Garvelix.Mapping.VerticalPosition.Altitude(1000), 100.0, 30.0) });
			UserInterfaceHelpers.DismissPopovers();
			this.editorScreen = new CruiseProfileEditorScreen(this.Context, this.journey.Trip.Aircraft, 
			    profile, true);
			UserInterfaceHelpers.LaunchModally(this.editorScreen, this, true);
		    this.editorScreen.SaveButtonClick += delegate(object a, EventArgs b)
            {
				this.journey.Trip.Aircraft.AddPerformanceProfile(profile);
                AircraftLibraryFileOperations.SaveAircraft(this.journey.Trip.Aircraft);
				this.journey.CruiseProfile = profile;
				// Repopulating puts the new profile in the list, already checked as the journey's
				// current one.
				this.Populate();
			};
		}

		CruiseProfileEditorScreen editorScreen;
	}
	
	/// <summary>
	/// One row per cruise profile, labelled with the profile's text, that passes clicks back to its
	/// screen's SelectProfile.
	/// </summary>
	internal class CruiseProfileItem : TableViewItem
    {
		private PowerSpeedScreen screen;
		private FlightPerformanceCruiseProfile profile;
		
		public CruiseProfileItem(PowerSpeedScreen screen, FlightPerformanceCruiseProfile profile) : base(profile.ToString())
        {
			this.screen = screen;
			this.profile = profile;
			this.Clicked += this.OnClicked;
		}
		
		private void OnClicked(object sender, EventArgs e)
		{
			this.screen.SelectProfile(this.profile);
		}
		
		public FlightPerformanceCruiseProfile Profile
		{
			get { return this.profile; }
		}
	}	
}
