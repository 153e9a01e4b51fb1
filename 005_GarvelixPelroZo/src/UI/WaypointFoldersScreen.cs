/*
 * Lists the user waypoint folders, splits them into cloud-syncable and local-only groups, and
 * drives folder creation, deletion, cloud sync and navigation into a folder. While the screen is
 * showing, it listens for folder changes and visibility option changes, subscribing in OnAppearing
 * and unsubscribing in OnDisappearing; each folder change repopulates the list. Creating or
 * opening a folder pushes a WaypointsScreen2 for it. The sync action pushes a sync screen that
 * calls back OnNotifyChanges to reread the folders from disk. A notice bubble in the header tracks
 * whether cloud files are dirty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.OS;
using Garvelix.Aviation.Managers;
using SkyDemonGraphicResources = Garvelix.PelroZo.PelroZoGraphicResources;


namespace Garvelix.PelroZo.UI
{

    internal class WaypointFoldersScreen : SimpleTableViewController
    {

        private ApplicationEnvironment environment;
        private UserWaypointManager userWaypointManager;


        public WaypointFoldersScreen(ApplicationEnvironment environment)
        {
            this.environment = environment;
            this.userWaypointManager = environment.DataManager.WaypointManager.UserWaypointManager;

            Title = Properties.LanguageStrings.WindowUserWaypoints;

            RightButton = new TableViewButton( Properties.LanguageStrings.ButtonNewFolder, OnAddButtonClick );
        }


        private void EvaluateCloudDirty()
        {
            // The header is replaced only when its presence disagrees with the dirty flag, so
            // repeated calls with nothing changed leave the existing bubble in place.
            if( environment.Options.UserWaypointVisibilityOptions.CloudFilesDirty && HeaderView == null )
                HeaderView = new InfoBubbleView( string.Format( Properties.LanguageStrings.NoticeCloudStorageDirty, ApplicationEnvironment.FriendlyDeviceType ) );
            else if( !environment.Options.UserWaypointVisibilityOptions.CloudFilesDirty && HeaderView != null )
                HeaderView = null;
        }


        private void OnAddButtonClick( object sender, EventArgs e )
        {
            // The toolbar button always creates a synced folder; the local-only path instead adds
            // the no-sync prefix to the title.
            CreateNewFolder( false );
        }


        private void CreateNewFolder( bool localOnly  )
        {
            UserWaypointFile waypointsFolder;

            // Create new folder
            try
            {
                string title = "New Folder";
                if( localOnly )
                    title = IO.CloudStorageSync.AddNoSyncPrefix( title );
                // Any exception from adding the folder is shown as an error message, and no screen
                // is opened.
                waypointsFolder = userWaypointManager.AddNewFolder( StorageServices.Instance.WaypointsPath, title );
            }
            catch( Exception ex )
            {
                UserInterfaceServices.Instance.ShowErrorMessage( ex.Message );
                return;
            }

            // The new folder opens with focusName set, so its name field gets focus for renaming
            // from the default title.
            SelectWaypointsFolder( waypointsFolder, true );
        }
        

        protected override internal void OnDeleteClicked( TableViewItem item )
        {
            UserWaypointFile waypointsFile = (UserWaypointFile) item.Tag;
            // Local-only folders get the generic delete confirmation and synced folders get a
            // folder-specific notice. Both show the title without the no-sync prefix.
            string message = IO.CloudStorageSync.IsLocalFileExemptFromSyncing( waypointsFile.File ) ?
                string.Format( Properties.LanguageStrings.NoticeConfirmDelete, IO.CloudStorageSync.StripNoSyncPrefix( waypointsFile.Title ) ) :
                string.Format( Properties.LanguageStrings.NoticeConfirmDeleteWaypointFolder, IO.CloudStorageSync.StripNoSyncPrefix( waypointsFile.Title ) );
            // Deletion runs only if the user answers yes.
            UserInterfaceServices.Instance.ShowYesNo( message, delegate()
            {
                DeleteFolderCore( waypointsFile );
            } );
        }
        private void DeleteFolderCore( UserWaypointFile waypointsFile )
        {
            try
            {
                userWaypointManager.DeleteFile( StorageServices.Instance.WaypointsPath, waypointsFile );
            }
            catch( Exception ex )
            {
                UserInterfaceServices.Instance.ShowErrorMessage( ex.Message );
                return;
            }

            // The list is repopulated only after a successful delete; on failure it is left as it
            // was.
            Populate();
        }


        private void OnNotifyChanges()
        {
            // This is passed to the sync screen as its change callback, so the folders are reread
            // from disk before the list is rebuilt.
            userWaypointManager.RefreshFromDisk( StorageServices.Instance.WaypointsPath );
            Populate();
        }


        public override void OnAppearing()
        {
            // Folders are reread on every appearance, so files changed while another screen was
            // showing are listed.
            userWaypointManager.RefreshFromDisk( StorageServices.Instance.WaypointsPath );

            // Handlers attached here are removed in OnDisappearing. The pair must stay balanced,
            // or handlers would pile up on each appearance.
            environment.Options.UserWaypointVisibilityOptions.OptionsChanged += OnUserWaypointVisibilityOptionsChanged;

            EvaluateCloudDirty();

            environment.DataManager.WaypointManager.UserWaypointManager.FoldersChanged += OnUserWaypointFoldersChanged;

            base.OnAppearing();
        }

        public override void OnAppeared()
        {
            base.OnAppeared();

            // If legacy waypoints have just been migrated, alert the user after everything has been displayed
            string markerFile = Path.Combine( StorageServices.Instance.WaypointsPath, "waypointsmigrated" );
            // The marker is deleted before the message is shown, so once it is gone the notice
            // does not repeat on later appearances.
            if( Garvelix.Aviation.FileSystem.FileExists( markerFile ) )
            {
                environment.EnqueueOperation( delegate()
					{
						Garvelix.Aviation.FileSystem.TryDeleteFile( markerFile );

						UserInterfaceServices.Instance.ShowMessage(
							string.Format( Properties.LanguageStrings.NoticeWaypointsMigrated, UserWaypointManager.LegacyWaypointsFileTitle )
						);
					} );
            }
        }

        public override void OnDisappearing()
        {
            environment.Options.UserWaypointVisibilityOptions.OptionsChanged -= OnUserWaypointVisibilityOptionsChanged;

            environment.DataManager.WaypointManager.UserWaypointManager.FoldersChanged -= OnUserWaypointFoldersChanged;

            base.OnDisappearing();
        }


        private void OnUserWaypointFoldersChanged( object sender, EventArgs e )
        {
            Populate();
        }


        private void OnUserWaypointVisibilityOptionsChanged( object sender, EventArgs e )
        {
            EvaluateCloudDirty();
        }


        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();

            
            // SYNC WITH CLOUD
            List<TableViewItem> items = new List<TableViewItem>();
            // The sync row sits in its own untitled first category above the folders.
            items.Add( new TableViewItem( Properties.LanguageStrings.ButtonSyncWithCloud ) { Image = SkyDemonGraphicResources.SyncWithCloudImage } );
            items[items.Count - 1].Clicked += OnSyncWithCloudClicked;
            categories.Add( new TableViewCategory( null, items ) );


            // USER WAYPOINT FOLDERS
            List<UserWaypointFile> loadedFiles = new List<UserWaypointFile>( userWaypointManager.LoadedFiles );

            loadedFiles.Sort(
                delegate ( UserWaypointFile s1, UserWaypointFile s2 )
                {
                    return s1.Title.CompareTo( s2.Title );
                }
            );

            List<TableViewItem> cloudSyncableItems = new List<TableViewItem>();
            List<TableViewItem> localOnlyItems = new List<TableViewItem>();
            
            foreach( UserWaypointFile loadedFile in loadedFiles )
            {
                string detail = string.Empty;
                // Detail text with the waypoint count and modified time is built only for folders
                // whose waypoints loaded; other folders show an empty detail.
                if( loadedFile.Waypoints != null )
                {
                    detail = string.Format( Properties.LanguageStrings.HelpWaypointFolder,
                        loadedFile.Waypoints.Entities.Count.ToString(),
                        Garvelix.Aviation.FormattingOptions.Default.FormatDateTime( loadedFile.FileModified, false )
                        );
                }

                TableViewDetailItem nextWaypointFile = new TableViewDetailItem(
                    IO.CloudStorageSync.StripNoSyncPrefix( loadedFile.Title ),
                    detail
                );
                nextWaypointFile.Accessory = TableCellAccessory.RightArrow;
                nextWaypointFile.AllowDelete = true;
                // The icon shows whether the folder's waypoints are currently drawn on the map.
                nextWaypointFile.Image = environment.Options.UserWaypointVisibilityOptions.ShouldMapUserWaypointFile( loadedFile ) ? SkyDemonGraphicResources.FolderImage : SettingsScreen.HiddenFolderImage;
                nextWaypointFile.Tag = loadedFile;
                nextWaypointFile.Clicked += OnFolderItemClicked;

                // Grouping matches the folder chooser: exempt files go under the local-only
                // heading, and empty groups are omitted.
                if( IO.CloudStorageSync.IsLocalFileExemptFromSyncing( loadedFile.File ) )
                    localOnlyItems.Add( nextWaypointFile );
                else
                    cloudSyncableItems.Add( nextWaypointFile );
            }

            if( cloudSyncableItems.Count != 0 )
                categories.Add( new TableViewCategory( Properties.LanguageStrings.HeadingLocalAndCloud, cloudSyncableItems ) );
            if( localOnlyItems.Count != 0 )
                categories.Add( new TableViewCategory( IO.CloudStorageSync.HeadingLocalOnly, localOnlyItems ) );

            return new TableViewItemSource( categories );
        }


        private void OnSyncWithCloudClicked( object sender, EventArgs e )
        {
            // Without a connection, the user is told and no sync screen opens.
            if( !environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable )
            {
                UserInterfaceServices.Instance.ShowMessage( Properties.LanguageStrings.NoticeNoInternetConnection );
                return;
            }

            // The explanation is shown until the user accepts it once. Answering no leaves the
            // flag unset, so no sync starts and the question is asked again next time.
            if( !environment.Options.UserWaypointVisibilityOptions.InitialInformationShown )
            {
                UserInterfaceServices.Instance.ShowYesNo(
                    string.Format( Properties.LanguageStrings.NoticeSyncWaypoints,
                        Properties.LanguageStrings.HeadingLocalAndCloud,
                        IO.CloudStorageSync.HeadingLocalOnly ),
                    delegate()
                    {
                        environment.Options.UserWaypointVisibilityOptions.InitialInformationShown = true;
                        LaunchSyncCore();
                    }
                );
            }
            else
            {
                LaunchSyncCore();
            }
        }


        private void LaunchSyncCore()
        {
            UserWaypointSyncScreen screen = new UserWaypointSyncScreen( environment, OnNotifyChanges );
            screen.ConfigureForBack();

            UserInterfaceHelpers.PushOnStack( screen );
        }


        private void OnFolderItemClicked( object sender, EventArgs e )
        {
            UserWaypointFile waypointsFolder = (UserWaypointFile) ( (TableViewItem) sender ).Tag;
            // Only folders whose waypoints loaded can be opened. Otherwise the loading error is
            // shown if there is one, and with no error the tap does nothing.
            if( waypointsFolder.Waypoints != null )
                SelectWaypointsFolder( waypointsFolder, false );
            else
            {
                if( waypointsFolder.LoadingException != null )
                    UserInterfaceServices.Instance.ShowErrorMessage( waypointsFolder.LoadingException.Message );
            }
        }


        private void SelectWaypointsFolder( UserWaypointFile waypointsFolder, bool focusName )
        {
            WaypointsScreen2 screen = new WaypointsScreen2( environment, waypointsFolder, focusName );
            UserInterfaceHelpers.PushOnStack( screen );
        }
    }
}
