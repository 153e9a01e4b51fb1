/*
 * Shows the loaded user waypoint folders that accept new waypoints as a pick list and reports the
 * one the user taps. PopulateCore filters and sorts the manager's folders, marks the current
 * SelectedFolder with a checkmark and tags each row with its folder. A row click stores that
 * folder in SelectedFolder and then raises FolderSelected, so handlers can read the choice from
 * the property. Set SelectedFolder before the list is populated if its row should show the
 * checkmark.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation.Managers;


namespace Garvelix.PelroZo.UI
{
    internal class ChooseWaypointsFolderScreen : SimpleTableViewController
    {
        private UserWaypointManager userWaypointManager;
        private UserWaypointFile selectedFolder;


        public event EventHandler FolderSelected;


        public ChooseWaypointsFolderScreen(UserWaypointManager userWaypointManager)
        {
            this.userWaypointManager = userWaypointManager;

            Title = "Choose Folder";
        }


        protected virtual void OnFolderSelected(EventArgs e)
        {
            // The null test skips raising the event when nothing has subscribed, since invoking a
            // null delegate would throw.
            if( FolderSelected != null )
                FolderSelected(this, e);
        }


        public UserWaypointFile SelectedFolder
        {
            get { return selectedFolder; }
            set { selectedFolder = value; }
        }


        protected override TableViewItemSource PopulateCore()
        {
            List<TableViewCategory> categories = new List<TableViewCategory>();

            List<UserWaypointFile> loadedFiles = new List<UserWaypointFile>();

            foreach( UserWaypointFile file in userWaypointManager.LoadedFiles )
            {
                // Folders where the user may not create waypoints are left out, so they can never
                // be chosen here.
                if( UserWaypointShell.CanUserCreateWaypointsIn( file ) )
                    loadedFiles.Add( file );
            }

            loadedFiles.Sort(
                delegate ( UserWaypointFile s1, UserWaypointFile s2 )
                {
                    return s1.Title.CompareTo( s2.Title );
                }
            );

            List<TableViewItem> items = new List<TableViewItem>();
            List<TableViewItem> localOnlyItems = new List<TableViewItem>();
            foreach( UserWaypointFile loadedFile in loadedFiles )
            {
                TableViewItem item = new TableViewItem(
                    IO.CloudStorageSync.StripNoSyncPrefix( loadedFile.Title )
                );
                item.Accessory = ( loadedFile == SelectedFolder ) ? TableCellAccessory.Checkmark : TableCellAccessory.None;
                item.Image = PelroZoGraphicResources.FolderImage;
                item.Tag = loadedFile;
                item.Clicked += OnFolderItemClicked;

                // Rows go under a local-and-cloud heading or a local-only heading, depending on
                // whether the file is exempt from syncing. A heading with no rows is not added, so
                // with no eligible folders the source has no categories.
                if( IO.CloudStorageSync.IsLocalFileExemptFromSyncing( loadedFile.File ) )
                    localOnlyItems.Add( item );
                else
                    items.Add( item );
            }

            if( items.Count != 0 )
                categories.Add( new TableViewCategory( Properties.LanguageStrings.HeadingLocalAndCloud, items ) );
            if( localOnlyItems.Count != 0 )
                categories.Add( new TableViewCategory( IO.CloudStorageSync.HeadingLocalOnly, localOnlyItems ) );

            return new TableViewItemSource( categories );
        }

        private void OnFolderItemClicked( object sender, EventArgs e )
        {
            TableViewItem item = (TableViewItem) sender;

            // The folder is stored before the event fires, so handlers already see the new value.
            SelectedFolder = (UserWaypointFile) item.Tag;

            OnFolderSelected( EventArgs.Empty );
        }
    }
}
