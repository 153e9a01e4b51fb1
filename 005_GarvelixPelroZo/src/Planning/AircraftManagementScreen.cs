/*
 * Manages the aircraft library and picks the trip's aircraft. The table has an untitled
 * sync-with-cloud row, then library aircraft sorted by name and registration, then the trip's own
 * aircraft when it is neither a placeholder nor in the library. Tapping a row opens an action
 * sheet whose choices depend on whether the manager contains that aircraft. The add button offers
 * either a public online library of ".aircraft" files or a creation wizard. The screen repopulates
 * on the manager's AnyAircraftChanged event only between OnAppearing, which subscribes, and
 * OnDisappeared, which unsubscribes, so those two must stay paired.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Android.Content;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	internal class AircraftManagementScreen : SimpleTableViewController
	{
		private ApplicationEnvironment environment;
		private AircraftManager aircraftManager;

		private Trip trip;
		private TableViewButton addButton;
		/// <summary>
		/// When set, the next OnAppeared clears it and queues the add-aircraft choices as if the
		/// add button had been tapped.
		/// </summary>
		public bool ShowImmediateCreate;

		public AircraftManagementScreen(ApplicationEnvironment environment, AircraftManager aircraftManager, Trip trip)
		{
			this.environment = environment;
            this.aircraftManager = aircraftManager;
			this.trip = trip;

			Title = LanguageStrings.ButtonAircraft;

            addButton = new TableViewButton(LanguageStrings.ButtonAddAircraft, OnAddButtonClick);
            RightButton = addButton;
        }


        /// <summary>
        /// Neither argument is read, which lets OnAppeared call this with null and EventArgs.Empty.
        /// </summary>
        void OnAddButtonClick(object sender, EventArgs e)
        {
			var options = new SimpleActionSheet(LanguageStrings.ButtonAddAircraft);
            options.AddButton("Choose From Library");
            options.AddButton("Create Using Wizard");
            // Indices follow the AddButton order above: 0 opens the library and 1 opens the
            // wizard; any other index does nothing.
            options.ButtonClicked += delegate (object sender2, ActionSheetButtonEventArgs ev)
            {
                if (ev.ButtonIndex == 0)
                {
                    ShowOurAircraftLibrary();
                }
                else if (ev.ButtonIndex == 1)
                {
                    ShowCreateAircraftWizard();
                }
            };
            options.Show(this, addButton);
        }

        private void ShowCreateAircraftWizard()
        {
			Aircraft aircraft = CreateAircraftWizard1.CreateNewAircraft();
            UserInterfaceHelpers.PushOnStack(new CreateAircraftWizard1(this, aircraftManager, aircraft, environment.Options.AircraftDisplayOptions.EnableFastJetSymbol));
        }

        private void ShowOurAircraftLibrary()
        {
			// The callback reads the chosen stream as XML and skips ahead to the first Aircraft
			// element; a file without one is ignored with no message. A deserialization failure is
			// rethrown with the filename as its message, but a failure while adding is shown to
			// the user instead.
			CloudStorageOpenDialog dialog = CloudStorageOpenDialog.OpenFileShell(environment.ConnectivityQueue, CloudStorageRoot.Public, ".aircraft", false, null,
				(filename, stream, entry) =>
				{
					XmlReader reader = System.Xml.XmlReader.Create(stream, new System.Xml.XmlReaderSettings { IgnoreWhitespace = true });
					if (!reader.ReadToFollowing("Aircraft"))
						return;
					Aircraft aircraft;
					try
					{
						aircraft = AircraftSerializationServices.DeserializeAircraft(reader);
					}
					catch (Exception ex)
					{
						throw new Exception(filename, ex);
					}
					try
					{
						aircraftManager.AddNewAircraft(aircraft);
						// The pop and the success notice run only after AddNewAircraft returns; if
						// it throws, the error is shown and the stack is left as it is.
						UserInterfaceHelpers.PopFromStack();
						UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNewAircraftConfigure);
					}
					catch (Exception ex)
					{
						UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
					}
				});
			dialog.Title = LanguageStrings.ButtonAddAircraft;
			dialog.HintText = LanguageStrings.NoticeNewAircraftOnline;
        }

		/// <summary>
		/// Both arguments are required, because the aircraft names the sheet and the view anchors
		/// it. A library aircraft offers select, edit, send and duplicate; any other aircraft
		/// offers only add-to-library and edit.
		/// </summary>
		internal void NotifyAircraftClicked(Aircraft aircraft, Android.Views.View view)
		{
			if (aircraft == null)
				throw new ArgumentNullException("aircraft");
			if (view == null)
				throw new ArgumentNullException("view");

			var options = new SimpleActionSheet(aircraft.Name);
			if (this.aircraftManager.Contains(aircraft))
			{
				options.AddButton(LanguageStrings.ButtonSelectAircraft);
				options.AddButton(LanguageStrings.ButtonEditAircraft);
				options.AddButton(LanguageStrings.ButtonSendByEmail);
				options.AddButton(LanguageStrings.ButtonDuplicate);
				// Only indices 0 to 2 are matched, so every other index falls through to
				// Duplicate.
				options.ButtonClicked += delegate(Object o, ActionSheetButtonEventArgs e)
				{
					if (e.ButtonIndex == 0)
						UseAircraft(aircraft);
					else if (e.ButtonIndex == 1)
						EditAircraft(aircraft);
					else if (e.ButtonIndex == 2)
						SendAircraftByEmail(aircraft);
					else
						Duplicate(aircraft);
				};
			}
			else
			{
				options.AddButton(LanguageStrings.ButtonAddToLibrary);
				options.AddButton(LanguageStrings.ButtonEditAircraft);
				options.ButtonClicked += delegate(Object o, ActionSheetButtonEventArgs e)
				{
					// Any index other than 0 opens the editor, not just index 1.
					if (e.ButtonIndex == 0)
						AddToLibrary(aircraft);
					else
						EditAircraft(aircraft);
				};
			}
			options.Show(this, view);
		}

		/// <summary>
		/// Popovers are dismissed first, then a send-multiple intent goes to the system chooser. It
		/// carries a subject, a body text and the serialized aircraft as a temporary attachment
		/// named from the manager's ideal file title plus its extension.
		/// </summary>
		private void SendAircraftByEmail(Aircraft aircraft)
		{
			UserInterfaceHelpers.DismissPopovers();

			string subject = "SkyDemon Aircraft Profile for " + aircraft.FriendlyNameAndRegistration;
			string message = "Attached to this email is the SkyDemon Aircraft Profile for " + aircraft.FriendlyNameAndRegistration + ". This can be loaded into SkyDemon by opening the file.";
			string filename = AircraftManager.GetIdealFiletitle(aircraft) + AircraftManager.Extension;
			byte[] file = aircraft.Serialize();
			string mimeType = "application/skydemonaircraft";

			Intent intent = new Intent(Intent.ActionSendMultiple);
			// The intent type is plain text while the attachment carries its own MIME type, set
			// when it is attached below.
			intent.SetType("text/plain");
			intent.PutExtra(Intent.ExtraSubject, subject);
			intent.PutExtra(Intent.ExtraText, message);

			var files = new System.Collections.Generic.List<Android.OS.IParcelable>();
			EmailUtilities.AttachTemporaryFile(files, filename, mimeType, file);
			intent.PutParcelableArrayListExtra(Intent.ExtraStream, files);

			environment.Interface.StartActivity(Intent.CreateChooser(intent, LanguageStrings.ButtonSendByEmail));
		}

		/// <summary>
		/// Errors from the manager are shown as a message instead of propagating out of the
		/// action-sheet handler.
		/// </summary>
		private void Duplicate(Aircraft aircraft)
		{
			try
			{
				this.aircraftManager.Duplicate(aircraft);
			}
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
			}
		}

		/// <summary>
		/// Only the trip's aircraft reference changes; the library is left untouched before the
		/// screen closes.
		/// </summary>
		private void UseAircraft(Aircraft aircraft)
		{
			this.trip.Aircraft = aircraft;
			Close();
		}

		/// <summary>
		/// Holds the editor most recently pushed; each launch replaces it.
		/// </summary>
		private AircraftEditorScreen aircraftEditorScreen;

		private void EditAircraft(Aircraft aircraft)
		{
			LaunchAircraftEditor(aircraft, false);
		}

		/// <summary>
		/// EditAircraft passes false for addToLibraryOnCompletion; other callers can pass true to
		/// have the editor add the aircraft when done.
		/// </summary>
		public void LaunchAircraftEditor(Aircraft aircraft, bool addToLibraryOnCompletion)
		{
			this.aircraftEditorScreen = new AircraftEditorScreen(aircraftManager, aircraft, addToLibraryOnCompletion, environment.Options.AircraftDisplayOptions.EnableFastJetSymbol);
			UserInterfaceHelpers.PushOnStack(this.aircraftEditorScreen);
		}

		private void AddToLibrary(Aircraft aircraft)
		{
			try
			{
				this.aircraftManager.AddNewAircraft(aircraft);
            }
			catch (Exception ex)
			{
				UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
			}
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			Populate();
		}

		/// <summary>
		/// The base handling runs first. The file is deleted only when the row's Tag is an
		/// Aircraft, so the sync row is skipped, and failures from finding or deleting the file are
		/// shown as a message.
		/// </summary>
		protected internal override void OnDeleteClicked(TableViewItem item)
		{
			base.OnDeleteClicked(item);

			Aircraft aircraft = item.Tag as Aircraft;
			if (aircraft != null)
			{
				try
				{
					this.aircraftManager.DeleteFile(this.aircraftManager.FindFileForAircraft(aircraft));
				}
				catch (Exception ex)
				{
					UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
				}
			}
		}

		/// <summary>
		/// The flag is cleared before the operation is queued, so a later appearance won't open the
		/// choices again.
		/// </summary>
		public override void OnAppeared()
		{
			base.OnAppeared();

			if (ShowImmediateCreate)
			{
				ShowImmediateCreate = false;
				environment.EnqueueOperation(() => { OnAddButtonClick(null, EventArgs.Empty); });
			}
		}

		/// <summary>
		/// Duplicates of the environment trip's aircraft are removed before base.OnAppearing runs,
		/// and the change handler is attached only afterwards.
		/// </summary>
		public override void OnAppearing()
		{
			aircraftManager.DeleteDuplicates(environment.Trip.Aircraft);
			base.OnAppearing();

			this.aircraftManager.AnyAircraftChanged += OnDependentItemChanged;
		}

		public override void OnDisappeared()
		{
			base.OnDisappeared();

			this.aircraftManager.AnyAircraftChanged -= OnDependentItemChanged;
        }

		/// <summary>
		/// The library category is left out when it is empty. For example, with an empty library
		/// and a non-placeholder trip aircraft, the table holds just the sync row and a
		/// current-route category with that one aircraft. Sorting uses culture-sensitive string
		/// comparison of FriendlyNameAndRegistration.
		/// </summary>
		protected override TableViewItemSource PopulateCore()
		{
			var items = new System.Collections.Generic.List<TableViewCategory>();
            List<TableViewItem> categoryItems = new List<TableViewItem>();
            categoryItems.Add(new TableViewItem(LanguageStrings.ButtonSyncWithCloud) { Image = PelroZoGraphicResources.SyncWithCloudImage });
            categoryItems[categoryItems.Count - 1].Clicked += OnSyncWithCloudClicked;
            items.Add(new TableViewCategory(null, categoryItems));

            categoryItems = new List<TableViewItem>();
            List<Aircraft> aircraft = new List<Aircraft>(this.aircraftManager.ValidAircraft);
            aircraft.Sort((Aircraft s1, Aircraft s2) => s1.FriendlyNameAndRegistration.CompareTo(s2.FriendlyNameAndRegistration));
            foreach (Aircraft craft in aircraft)
            {
                categoryItems.Add(CreateAircraftItem(craft));
            }
            if (categoryItems.Count != 0)
            {
                items.Add(new TableViewCategory(LanguageStrings.HeadingAircraftInMyLibrary, categoryItems));
            }

			if (!this.trip.Aircraft.IsPlaceholder && !this.aircraftManager.Contains(this.trip.Aircraft))
			{
				categoryItems = new List<TableViewItem>();

				categoryItems.Add(CreateAircraftItem(this.trip.Aircraft));

				items.Add(new TableViewCategory(LanguageStrings.HeadingCurrentRoute, categoryItems));
			}

			return new TableViewItemSource(items);
		}

        /// <summary>
        /// With no connection, a notice is shown and the sync screen is never pushed.
        /// </summary>
        private void OnSyncWithCloudClicked(object sender, EventArgs e)
        {
            if (!environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable)
            {
                UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
                return;
            }
            LaunchSyncCore();
        }

        private void LaunchSyncCore()
        {
            // The sync screen receives OnNotifyChanges as its callback for reporting changes.
            AircraftSyncScreen syncScreen = new AircraftSyncScreen(environment, OnNotifyChanges);
            syncScreen.ConfigureForBack();
            UserInterfaceHelpers.PushOnStack(syncScreen);
        }

        /// <summary>
        /// Duplicates are removed before the library is reloaded from disk.
        /// </summary>
        private void OnNotifyChanges()
        {
            this.aircraftManager.DeleteDuplicates(environment.Trip.Aircraft);
            this.aircraftManager.RefreshFromDisk();
        }

		private TableViewItem CreateAircraftItem(Aircraft aircraft)
		{
			// The detail text is the registration when it is non-empty or the aircraft is a
			// placeholder. A non-placeholder with an empty registration shows "No Registration".
			TableViewDetailItem item = new TableViewDetailItem(aircraft.Name, (aircraft.Registration.Length != 0 || aircraft.IsPlaceholder ? aircraft.Registration : "No Registration" ));
			item.Style = TableCellLayout.Value1;
			// The checkmark goes on the row whose aircraft == the trip's current aircraft.
			item.Accessory = ((trip.Aircraft == aircraft) ? TableCellAccessory.Checkmark : TableCellAccessory.None);
			var icon = AircraftSelectionScreen.GetOrCreateImageForAirframeType(aircraft.AirframeType, SimpleTableViewController.IdealImageHeight);
			item.Image = icon;
			item.Clicked += this.OnAircraftItemClicked;
			item.Tag = aircraft;
            // Only library aircraft can be deleted; the current-route row can't, since
            // OnDeleteClicked works through the manager's files.
            item.AllowDelete = this.aircraftManager.Contains(aircraft);
			return item;
		}

		private void OnAircraftItemClicked(object sender, EventArgs e)
		{
			// A row without a cell is ignored, because NotifyAircraftClicked throws on a null view
			// and needs one to anchor the sheet.
			TableViewItem item = (TableViewItem)sender;
            if (item.Cell == null)
            {
                return;
            }
			Aircraft aircraft = (Aircraft)item.Tag;
			NotifyAircraftClicked(aircraft, item.Cell);
		}

		public Trip Trip
		{
			get
			{
				return trip;
			}
		}
	}
}
