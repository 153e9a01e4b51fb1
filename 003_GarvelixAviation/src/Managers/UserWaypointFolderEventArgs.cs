/*
 * Carries the UserWaypointFile affected by a change, exposed as Folder.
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

        public UserWaypointFile Folder
        {
            get { return folder; }
        }
    }
}
