/*
 * Holds one waypoint file's path, its last-modified time and its parsed waypoints as an
 * EntityPackage, and is created only through LoadFrom. Load failures are stored in
 * LoadingException rather than thrown. If the timestamp cannot be read, nothing more is attempted;
 * if parsing fails, Waypoints stays null, and callers must check for that before use.
 */
using System;
using System.IO;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
    public class UserWaypointFile
    {
        private string file;
        private DateTime fileModified;
        private EntityPackage<UserWaypoint> waypoints;
        private Exception loadingException;

        private UserWaypointFile()
        {

        }

        /// <summary>
        /// The timestamp is read before the content. When a load fails, the manager's refresh
        /// treats the non-null LoadingException as a reason to try the file again.
        /// </summary>
        public static UserWaypointFile LoadFrom(string path)
        {
            UserWaypointFile result = new UserWaypointFile();
            result.file = path;

            // Load file date-time
            try
            {
                result.fileModified = FileSystem.GetLastModifiedUtc(path);
            }
            catch (Exception ex)
            {
                result.loadingException = ex;
                return result;
            }

            // Try deserialising the xml into waypoints
            // (Leave null in the event that the file cannot be loaded)
            try
            {
                using (Stream stream = FileSystem.OpenReadStream(path))
                {
                    var waypoints = UserWaypointManager.ImportFromGpx(stream);
                    // ImportFromGpx returns null when it finds no gpx element, and throwing here
                    // records that in LoadingException like any other parse failure.
                    if (waypoints == null)
                        throw new Exception("File appears to be corrupted.");
                    result.waypoints = new EntityPackage<UserWaypoint>(waypoints);
                }
            }
            catch (Exception ex)
            {
                result.loadingException = ex;
            }

            return result;
        }

        /// <summary>
        /// The extension is stripped from the file name without regard to case, so
        /// "Alps.UserWaypoints.GPX" gives "Alps"; a name without the extension is returned whole.
        /// </summary>
        public string Title
        {
            get
            {
                string title = Path.GetFileName(File);
                if (title.EndsWith(UserWaypointManager.Extension, StringComparison.InvariantCultureIgnoreCase))
                   title = title.Substring(0, title.Length - UserWaypointManager.Extension.Length);
                return title;
            }
        }

        /// <summary>
        /// The internal setters let the manager repoint this object after renaming or saving,
        /// without building a new instance.
        /// </summary>
        public string File { get { return file; } internal set { file = value; } }
        public DateTime FileModified { get { return fileModified; } internal set { fileModified = value; } }
        public EntityPackage<UserWaypoint> Waypoints { get { return waypoints; } internal set { waypoints = value; } }
        public Exception LoadingException { get { return loadingException; } }

        public override string ToString()
        {
            string title = Path.GetFileName(File);
            if (title.EndsWith(UserWaypointManager.Extension, StringComparison.InvariantCultureIgnoreCase))
                title = title.Substring(0, title.Length - UserWaypointManager.Extension.Length);
            return title;
        }
    }
}
