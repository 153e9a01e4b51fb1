/*
 * Shows one user waypoint folder: its name and map visibility for non-temporary folders, then its
 * waypoints sorted by name. It also offers tools to create, edit, delete and email waypoints and
 * to toggle the folder's sync exemption. It acts as the IRelativeWaypointParent for
 * RelativeWaypointScreen, so relative creation ends in the same LaunchCreateManually path as
 * manual entry. Changes to the folder go through the UserWaypointManager with the waypoints path,
 * and failed manager calls are shown as error messages. FileTitle and ShowOnMap are bound by name
 * from PopulateCore, so their names must match the strings there.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation.Instruments;
using Garvelix.PelroZo.Properties;
using Android.Content;
using Android.OS;

namespace Garvelix.PelroZo.UI
{
    internal class WaypointsScreen2 : SimpleTableViewController, IRelativeWaypointParent
    {
        private ApplicationEnvironment environment;
        private UserWaypointManager userWaypointManager;
        private UserWaypointFile waypointsFolder;
        /// <summary>
        /// This is true for a folder that was just created, so the name field is focused once, on
        /// first appearance.
        /// </summary>
        private bool focusName;
        private TableViewButton addButton;
        private TableViewButton toolsButton;


        public WaypointsScreen2( ApplicationEnvironment environment, UserWaypointFile waypointsFolder, bool focusName )
        {
            this.environment = environment;
            this.userWaypointManager = environment.DataManager.WaypointManager.UserWaypointManager;
            this.waypointsFolder = waypointsFolder;
            this.focusName = focusName;

            SetTitle();

            addButton = new TableViewButton( LanguageStrings.ButtonNewWaypoint, OnAddButtonClick );
            toolsButton = new TableViewButton( LanguageStrings.ButtonTools, OnToolsButtonClick );

            // Folders that do not accept new waypoints get no add button.
            if( UserWaypointShell.CanUserCreateWaypointsIn( waypointsFolder ) )
                RightButton = addButton;

            LeftButton = toolsButton;

            // Temporary folders explain themselves in a header bubble. The legacy folder,
            // recognised by its title without the no-sync prefix, gets its own notice.
            if( UserWaypointShell.IsTemporaryWaypointFolder( waypointsFolder ) )
            {
                if( IO.CloudStorageSync.StripNoSyncPrefix( waypointsFolder.Title ) == UserWaypointManager.LegacyWaypointsFileTitle )
                    HeaderView = new InfoBubbleView( LanguageStrings.NoticeWaypointFolderLegacy );
                else
                    HeaderView = new InfoBubbleView( LanguageStrings.NoticeWaypointFolderTemporary );
            }
        }


        private void SetTitle()
        {
            // The shown title drops the no-sync prefix, so local-only and synced folders look
            // alike apart from their grouping.
            Title = IO.CloudStorageSync.StripNoSyncPrefix( waypointsFolder.Title );
        }


        protected override internal void OnDeleteClicked( TableViewItem item )
        {
            UserWaypoint waypoint = (UserWaypoint) item.Tag;
            // A single row delete reuses the list-based deletion.
            DeleteWaypointsCore( new System.Collections.Generic.List<UserWaypoint>( new UserWaypoint[] { waypoint } ) );
        }


        public static bool DeleteWaypointsCore( UserWaypointManager userWaypointManager, UserWaypointFile waypointsFolder, System.Collections.Generic.List<UserWaypoint> waypointsToDelete )
        {
            // Works on a copy of the folder's waypoints and hands the whole remaining list to
            // SaveChanges.
            System.Collections.Generic.List<UserWaypoint> waypoints = new System.Collections.Generic.List<UserWaypoint>( waypointsFolder.Waypoints.Entities );

            int earliestIndexToDelete = int.MaxValue;

            foreach( UserWaypoint waypoint in waypointsToDelete )
            {
                // Waypoints not found in the folder are skipped without error.
                int index = waypoints.IndexOf( waypoint );
                if( index != -1 )
                {
                    waypoints.RemoveAt( index );
                    earliestIndexToDelete = Math.Min( earliestIndexToDelete, index );
                }
            }

            try
            {
                // Returns false after showing the error, so the caller knows not to repopulate.
                userWaypointManager.SaveChanges( StorageServices.Instance.WaypointsPath, waypointsFolder, waypoints );
            }
            catch( Exception ex )
            {
                UserInterfaceServices.Instance.ShowErrorMessage( ex.Message );
                return false;
            }

            return true;
        }


        private void DeleteWaypointsCore( System.Collections.Generic.List<UserWaypoint> waypointsToDelete )
        {
            // The list is rebuilt only when the save succeeded.
            if( DeleteWaypointsCore( userWaypointManager, waypointsFolder, waypointsToDelete ) )
                Populate();
        }


        private void OnToolsButtonClick(object sender,EventArgs e)
        {
            SimpleActionSheet actionSheet = new SimpleActionSheet( null );
            string toggleSyncingText = IO.CloudStorageSync.IsLocalFileExemptFromSyncing( waypointsFolder.File ) ?
                "Make Eligible for Syncing" :
                "Lock to this " + ApplicationEnvironment.FriendlyDeviceType;

            actionSheet.AddButton( Properties.LanguageStrings.ButtonSendByEmail );
            if( !UserWaypointShell.IsTemporaryWaypointFolder( waypointsFolder ) )
                actionSheet.AddButton( toggleSyncingText );

            actionSheet.ButtonClicked += delegate( object o, ActionSheetButtonEventArgs e2 )
                { 
                    // Index 1 is the sync toggle, which is only added for non-temporary folders.
                    if( e2.ButtonIndex == 0 )  // Send by email
                        ShowSendByEmail();
                    else if( e2.ButtonIndex == 1 )
                        ToggleSyncExemptionStatus();
                };
            actionSheet.Show( this, toolsButton );
        }


        private void ToggleSyncExemptionStatus()
        {
            // Toggling renames the file, adding or removing the no-sync prefix on the file name.
            string newFileName = System.IO.Path.GetFileName( waypointsFolder.File );
            if( IO.CloudStorageSync.IsLocalFileExemptFromSyncing( waypointsFolder.File ) )
                newFileName = IO.CloudStorageSync.StripNoSyncPrefix( newFileName );
            else
                newFileName = IO.CloudStorageSync.AddNoSyncPrefix( newFileName );
            try
            {
                string temporaryTitle = newFileName;
                // RenameFile takes a title, so the extension is cut off, matched
                // case-insensitively. A name not ending in Extension is passed as it is.
                if( temporaryTitle.EndsWith( UserWaypointManager.Extension, System.StringComparison.InvariantCultureIgnoreCase ) )
                    temporaryTitle = temporaryTitle.Substring( 0, temporaryTitle.Length - UserWaypointManager.Extension.Length );
                userWaypointManager.RenameFile( StorageServices.Instance.WaypointsPath, waypointsFolder, temporaryTitle );
            }
            catch( Exception ex )
            {
                UserInterfaceServices.Instance.ShowErrorMessage( ex.Message );
                return;
            }

            // On success the screen closes rather than updating its own title.
            UserInterfaceHelpers.PopFromStack();
        }


        protected override TableViewItemSource PopulateCore()
        {
            System.Collections.Generic.List<TableViewCategory> categories = new System.Collections.Generic.List<TableViewCategory>();
            System.Collections.Generic.List<TableViewItem> items;

            // Temporary folders cannot be renamed or hidden from this screen, so these rows are
            // omitted.
            if( !UserWaypointShell.IsTemporaryWaypointFolder( waypointsFolder ) )
            {
                items = new System.Collections.Generic.List<TableViewItem>();
                items.Add( (TableViewItem) new TableViewBoundTextFieldItem( "Folder Name", this, "FileTitle" ) );
                items.Add( (TableViewItem) new TableViewBoundSwitchItem( "Show on Map", this, "ShowOnMap" ) );

                categories.Add( new TableViewCategory( null, items ) );
            }

            items = new System.Collections.Generic.List<TableViewItem>();

            {
				// Waypoints is read without a null check; the folders screen opens a tapped folder
				// only when its Waypoints is non-null.
				System.Collections.Generic.List<Waypoint> waypoints = new System.Collections.Generic.List<Waypoint>( waypointsFolder.Waypoints.Entities );
				waypoints.Sort(
					delegate ( Waypoint s1, Waypoint s2 )
					{
						// Sorting a copy leaves the folder's own entity order untouched.
						return s1.Name.CompareTo( s2.Name );
					}
				);

				foreach( Waypoint waypoint in waypoints )
				{
					WaypointTableViewItem nextWaypoint = new WaypointTableViewItem( waypoint, environment.DataManager );
					nextWaypoint.Accessory = TableCellAccessory.RightArrow;
					nextWaypoint.Tag = waypoint;
					nextWaypoint.Clicked += OnWaypointSelected;
					nextWaypoint.AllowDelete = true;

					items.Add( nextWaypoint );
				}

				// An empty folder shows no waypoint category at all.
				if( items.Count != 0 )
					categories.Add( new TableViewCategory( null, items ) );
			}

            return new TableViewItemSource( categories );
        }

        private void OnWaypointSelected( object sender, EventArgs e )
        {
            // Tags hold the folder's waypoints, which are cast to UserWaypoint here and in
            // OnDeleteClicked.
            UserWaypoint waypoint = (UserWaypoint) ( (TableViewItem) sender ).Tag;
            WaypointEditor editor = new WaypointEditor( environment.DataManager.WaypointManager.UserWaypointManager, waypointsFolder, waypoint, this );
            UserInterfaceHelpers.PushOnStack( editor );
        }


        public override void OnAppeared()
        {
            base.OnAppeared();

            if( focusName )
            {
                // Posting queues the focus to run later rather than during OnAppeared. Clearing
                // the flag limits it to the first appearance.
                Post( () => FocusFirstItem() );
                focusName = false;
            }
        }


        public DataManager DataManager
        {
            get { return environment.DataManager; }
        }


        private void OnAddButtonClick( object sender, EventArgs e )
        {
            SimpleActionSheet actionSheet = new SimpleActionSheet( LanguageStrings.ButtonNewWaypoint );
            actionSheet.AddButton( LanguageStrings.ButtonEnterPositionManually );
            actionSheet.AddButton( LanguageStrings.ButtonRelativeToExistingWaypoint );
            actionSheet.AddButton( "Using Aerial Photography" );
            actionSheet.ButtonClicked += delegate( object sender2, ActionSheetButtonEventArgs ev )
                { 
                    // Button indexes follow AddButton order: 0 is manual entry seeded with the
                    // current map centre, 1 is relative to a found waypoint, and 2 is aerial
                    // photography.
                    if( ev.ButtonIndex == 0 )
                        LaunchCreateManually( environment.Interface.MapController.MapView.Projection.CentrePoint );
                    else if( ev.ButtonIndex == 1 )
                        LaunchCreateRelative();
                    else if( ev.ButtonIndex == 2 )
                        LaunchAerialPhotography();
                };
            actionSheet.Show( this, addButton );
        }


        private void LaunchAerialPhotography()
        {
            WaypointFinder finder = new WaypointFinder( environment.DataManager, environment.PostCodeSearch, WaypointFinderDismissType.Modal ) { Title = "Find Existing Location" };
            finder.WaypointSelected += delegate( object sender, WaypointFinderEventArgs e )
            {
                // The finder is modal, so it is closed before the main screen shows the
                // photography.
                UserInterfaceHelpers.CloseModal();
                // The photography view gets a region of radius 0.1 centred on the chosen position
                // and a draft waypoint named after the found feature, with this folder passed
                // along.
                SphereRegion context = new SphereRegion( e.Position, 0.1 );
                UserWaypoint waypoint = new UserWaypoint( e.FeatureName, string.Empty, e.Position );
                environment.Interface.MainScreen.ShowAerialPhotography( context, waypoint, true, waypointsFolder );
            };
            finder.ShowDialog();
        }


        public void LaunchCreateManually( EarthPosition position )
        {
            // This is also where RelativeWaypointScreen ends up, passing its computed position
            // here.
            UserInterfaceHelpers.PushOnStack( new WaypointEditor( userWaypointManager, waypointsFolder, "New Waypoint", position, this ) );
        }


        public void LaunchCreateRelative()
        {
            WaypointFinder finder = new WaypointFinder( environment.DataManager, environment.PostCodeSearch, WaypointFinderDismissType.Modal ) { Title = "Find Base Waypoint" };
            finder.WaypointSelected +=
                delegate( object sender, WaypointFinderEventArgs e )
                {
                    // The base position picked in the finder becomes the origin for the distance
                    // and bearing.
                    UserInterfaceHelpers.PushOnStack( new RelativeWaypointScreen( e.Position, this ) );
                };
            finder.ShowDialog();
        }


        public bool ShowOnMap
        {
            get
            {
                return environment.Options.UserWaypointVisibilityOptions.ShouldMapUserWaypointFile( waypointsFolder );
            }
            set
            {
                // Visibility is stored per file in the options, not on the folder itself.
                environment.Options.UserWaypointVisibilityOptions.SetVisibilityForFile( waypointsFolder, value );
            }
        }


        public string FileTitle
        {
            get
            {
                return CloudStorageSync.StripNoSyncPrefix( waypointsFolder.Title );
            }
            set
            {
                // For example, "  Alps  " is trimmed to "Alps" and then made a valid file name. An
                // empty result, or one equal to the current title ignoring case, leaves the folder
                // alone.
                string validFilename = Garvelix.Aviation.FileSystem.GetValidFilename( value.Trim() );

                if( validFilename.Length == 0 || System.StringComparer.InvariantCultureIgnoreCase.Compare( validFilename, FileTitle ) == 0 )
                    return;
                // A local-only folder keeps its no-sync prefix across the rename, so renaming
                // never changes its sync status.
                if( IO.CloudStorageSync.IsLocalFileExemptFromSyncing( waypointsFolder.File ) )
                    validFilename = CloudStorageSync.AddNoSyncPrefix( validFilename );

                try
                {
                    userWaypointManager.RenameFile( StorageServices.Instance.WaypointsPath, waypointsFolder, validFilename );
                }
                catch( Exception ex )
                {
                    UserInterfaceServices.Instance.ShowErrorMessage( ex.Message );
                    return;
                }

                // The title is refreshed only after a successful rename.
                SetTitle();
            }
        }

        private void ShowSendByEmail()
        {
            UserInterfaceHelpers.DismissPopovers();  // Rather than push on to the modal stack

            string subject = "My SkyDemon Waypoints";
            string message = "Attached to this email are all my user waypoints, exported from " + ApplicationEnvironment.ProductName + " and in GPX format for importing into other software.";

            // The attachment is named after the displayed folder title plus the waypoint file
            // extension.
            string filename = Garvelix.PelroZo.IO.CloudStorageSync.StripNoSyncPrefix( this.waypointsFolder.Title ) + Garvelix.Aviation.Managers.UserWaypointManager.Extension;

            byte[] buffer;
            using( System.IO.MemoryStream stream = new System.IO.MemoryStream() )
            {
                // The export is built in memory. The generator text is the product name and
                // version, with nothing after "v" when the version is null.
                Garvelix.Aviation.Managers.UserWaypointManager.ExportToGpx( this.waypointsFolder.Waypoints.Entities, stream, ApplicationEnvironment.ProductName + " v" + ApplicationEnvironment.ProductVersion?.ToString() );
                buffer = stream.ToArray();
            }

            string mimeType = "application/gpx+xml";

            Intent intent = new Intent( Intent.ActionSendMultiple );
            // The intent itself is typed as plain text for the chooser, while the attachment
            // carries the GPX MIME type.
            intent.SetType( "text/plain" );

            intent.PutExtra( Intent.ExtraSubject, subject );
            intent.PutExtra( Intent.ExtraText, message );
            System.Collections.Generic.List<IParcelable> uris = new System.Collections.Generic.List<IParcelable>();
            // The exported bytes are attached through EmailUtilities, which adds an entry to uris
            // for the stream extra.
            Briefing.EmailUtilities.AttachTemporaryFile( uris, filename, mimeType, buffer );
            intent.PutParcelableArrayListExtra( Intent.ExtraStream, uris );

            // The chooser lets the user pick which app sends the message.
            environment.Interface.StartActivity( Intent.CreateChooser( intent, LanguageStrings.ButtonSendByEmail ) );
        }
    }
}
