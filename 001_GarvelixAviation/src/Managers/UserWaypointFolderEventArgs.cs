/*
 * Event data carrying one UserWaypointFile, exposed as Folder, for the manager's FolderChanged
 * event.
 */
using System;

namespace Garvelix.Aviation.Managers
{
    public class UserWaypointFolderEventArgs : EventArgs
    {
        private UserWaypointFile folder;

        public UserWaypointFolderEventArgs(UserWaypointFile folder)
        {
            this.folder = folder;
        }

        public UserWaypointFile Folder { get { return folder; } }
    }
}
