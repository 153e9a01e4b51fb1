/*
 * Loads one user waypoint file into a package of waypoints without letting read errors escape: any
 * exception is kept in LoadingException and the object is still returned. Instances come only from
 * LoadFrom. File, FileModified and Waypoints can later be changed by code in the same assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// Represents a file in the user waypoints directory, which may or
    /// may not be loaded sucessfully.
    /// </summary>
    public class UserWaypointFile
    {
        private UserWaypointFile()
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This method is intended to represent errors.")]
        public static UserWaypointFile LoadFrom(string path)
        {
            var f = new UserWaypointFile()
            {
                file = path,
            };

            try
            {
                f.fileModified = FileSystem.GetLastModifiedUtc(path);
            }
            catch (Exception x)
            {
                // If the timestamp cannot be read, the file is not opened, Waypoints stays null
                // and FileModified keeps its default.
                f.loadingException = x;
                return f;
            }

            try
            {
                using (Stream inputStream = FileSystem.OpenReadStream(path))
                {
                    List<UserWaypoint> all = UserWaypointManager.ImportFromGpx(inputStream);
                    // ImportFromGpx returns null when no gpx element is found, and that is turned
                    // into an exception so it is recorded like any other failure.
                    if (all == null)
                        throw new Exception("File appears to be corrupted.");
                    f.waypoints = new EntityPackage<UserWaypoint>(all);
                }
            }
            catch (Exception x)
            {
                // Waypoints remains null after any failure here, which callers check before using
                // it.
                f.loadingException = x;
            }

            return f;
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "There's no cost issue.")]
        public string Title
        {
            get
            {
                string s = Path.GetFileName(File);
                // The extension is stripped ignoring case, so Trip.UserWaypoints.GPX gives Trip;
                // other names are kept whole.
                if (s.EndsWith(UserWaypointManager.Extension, StringComparison.InvariantCultureIgnoreCase))
                    s = s.Substring(0, s.Length - UserWaypointManager.Extension.Length);
                return s;
            }
        }

        private string file;
        public string File
        {
            get { return file; }
            internal set { this.file = value; }
        }

        private DateTime fileModified;
        public DateTime FileModified
        {
            get { return fileModified; }
            internal set { this.fileModified = value; }
        }

        private EntityPackage<UserWaypoint> waypoints;
        public EntityPackage<UserWaypoint> Waypoints
        {
            get { return waypoints; }
            internal set { this.waypoints = value; }
        }

        /// <summary>
        /// Null when the last load succeeded.
        /// </summary>
        private Exception loadingException;
        public Exception LoadingException
        {
            get { return loadingException; }
        }

        public override string ToString()
        {
            // Gives the same text as Title.
            string s = Path.GetFileName(File);
            if (s.EndsWith(UserWaypointManager.Extension, StringComparison.InvariantCultureIgnoreCase))
                s = s.Substring(0, s.Length - UserWaypointManager.Extension.Length);
            return s;
        }
    }
}
