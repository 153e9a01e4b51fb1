using System;
using System.Collections.Generic;
using System.Text;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;
using System.IO;
using System.Xml;
using System.Globalization;

namespace Garvelix.Aviation.Managers
{
    /// <summary>
    /// A manager class for UserWaypoint entities.
    /// </summary>
    public class UserWaypointManager : PositionEntityManager<UserWaypoint>
    {
        public event EventHandler FoldersChanged;
        public event EventHandler<UserWaypointFolderEventArgs> FolderChanged;
        private IUserWaypointVisibilityOptions visibilityOptions;
        private List<UserWaypointFile> loadedFiles;
        private bool successfullyLoaded;
        /// <summary>
        /// These titles double as file titles on disk, so changing them changes which files are
        /// recognised as special.
        /// </summary>
        public static readonly string LegacyWaypointsFileTitle = "Old Waypoints from This Device";
        public static readonly string DroppedWaypointsFileTitle = "Dropped in Flight";
        public static readonly string ExampleWaypointsFileTitle = "SkyDemon Waypoints";

        /// <summary>
        /// UserWaypointManager constructor function, requires an instance of the EntityLoader for the current application
        /// </summary>
        /// <param name="entityLoader">A valid instance of an MapDataManager subclass, used in the loading of resources to the map</param>
        public UserWaypointManager(MapDataManager entityLoader)
            : base(entityLoader)
        {
            loadedFiles = new List<UserWaypointFile>();
        }

        protected virtual void OnFoldersChanged(EventArgs e)
        {
            if (FoldersChanged != null)
                FoldersChanged(this, e);
        }

        protected virtual void OnFolderChanged(UserWaypointFolderEventArgs e)
        {
            if (FolderChanged != null)
                FolderChanged(this, e);
        }

        //
        // Lookup
        //

        public UserWaypointFile FindFolder(UserWaypoint waypoint)
        {
            // Folders that failed to load have null Waypoints and are skipped. The match is by
            // reference, so only the instance held by a folder is found.
            foreach (var f in loadedFiles)
            {
                if (f.Waypoints == null)
                    continue;
                foreach (var w in f.Waypoints.Entities)
                    if (w == waypoint)
                        return f;
            }
            return null;
        }

        /// <summary>
        /// Titles are compared without regard to case, so the first folder whose title matches in
        /// any case wins.
        /// </summary>
        public UserWaypointFile FindFolder(string filetitle)
        {
            foreach (var f in loadedFiles)
                if (StringComparer.InvariantCultureIgnoreCase.Compare(f.Title, filetitle) == 0)
                    return f;
            return null;
        }

        //
        // Extra configuration
        //

        /// <summary>
        /// Provides an interface which configures which waypoints
        /// are visible on the chart.
        /// </summary>
        public IUserWaypointVisibilityOptions UserWaypointVisibilityOptions
        {
            get { return visibilityOptions; }
            set
            {
                // Null is rejected, because MapEntities calls visibilityOptions without a null
                // check.
                if (value == null)
                    throw new ArgumentNullException("value");

                if (visibilityOptions != value)
                {
                    if (visibilityOptions != null) visibilityOptions.OptionsChanged -= OnVisibilityOptionsChanged;
                    visibilityOptions = value;
                    if (visibilityOptions != null) visibilityOptions.OptionsChanged += OnVisibilityOptionsChanged;
                }
            }
        }

        /// <summary>
        /// True if we successfully completed our initial load from disk.
        /// </summary>
        public bool SuccessfullyLoaded
        {
            get { return successfullyLoaded; }
        }

        /// <summary>
        /// The proper file extension (including periods) for an XML file containing
        /// user waypoints.
        /// </summary>
        public static string Extension
        {
            get { return ".userwaypoints.gpx"; }
        }

        private void OnVisibilityOptionsChanged(object sender, EventArgs e)
        {
            RemapEntities();
        }

        /// <summary>
        /// Ensures that the correct subset of the available waypoints are mapped
        /// onto the screen.
        /// </summary>
        private void RemapEntities()
        {
            foreach (var waypointsFile in loadedFiles)
                if (waypointsFile.Waypoints != null)
                    UnmapEntities(waypointsFile.Waypoints.Entities);
            foreach (var waypointsFile in loadedFiles)
                if (waypointsFile.Waypoints != null)
                    MapEntities(waypointsFile.Waypoints.Entities);

            MapDataManager.RaiseMappedEntitiesChanged();
        }

        protected override bool UnmapEntities(IReadOnlyList<UserWaypoint> entities)
        {
            // Only packages currently held by the map data manager are unmapped, so unmapping one
            // that is already gone does nothing and returns false.
            if (MapDataManager.ContainsEntityPackage(entities))
                return base.UnmapEntities(entities);
            else
                return false;
        }

        protected override bool MapEntities(IReadOnlyList<UserWaypoint> entities)
        {
            var file = FindWaypointsForEntities(entities);
            // Lists that do not belong to a loaded folder skip the visibility check and are always
            // mapped.
            if (file != null && !visibilityOptions.ShouldMapUserWaypointFile(file))
                return false;

            return base.MapEntities(entities);
        }

        private void AddFile(UserWaypointFile file)
        {
            loadedFiles.Add(file);
            if (file.Waypoints != null)
                AddPackage(file.Waypoints, false);
        }

        private void RemoveFile(UserWaypointFile file)
        {
            if (file.Waypoints != null)
                RemovePackage(file.Waypoints, false);
            loadedFiles.Remove(file);
        }

        /// <summary>
        /// Attempts to save changes to the specified waypoint file,
        /// modifying it to contain newContents. If an error occurs,
        /// an exception is thrown and the file is not modified
        /// and newContents is not examined.
        /// </summary>
        /// <param name="directory">The directory in which user waypoint files are kept.</param>
        /// <param name="waypointsFile">The waypoints file we are modifying.</param>
        /// <param name="newContents">The list of all waypoints we'd like to appear in the file.</param>
        public void SaveChanges(string directory, UserWaypointFile waypointsFile, List<UserWaypoint> newContents)
        {
            // Writes to a temporary file first, so an export failure leaves the real file
            // untouched and the temporary file is removed.
            string tempFilename = waypointsFile.File + ".temp";

            try
            {
                using (var outputStream = FileSystem.OpenWriteStream(tempFilename))
                {
                    ExportToGpx(newContents, outputStream, "SkyDemon");
                }
            }
            catch
            {
                FileSystem.TryDeleteFile(tempFilename);
                throw;
            }

            // The old file is deleted before the move, so a failure between these two steps leaves
            // only the .temp file on disk.
            FileSystem.DeleteFile(waypointsFile.File);
            FileSystem.MoveFile(tempFilename, waypointsFile.File);

            // Stores the new timestamp so that RefreshFromDisk does not treat the manager's own
            // save as an outside change and reload it.
            waypointsFile.FileModified = FileSystem.GetLastModifiedUtc(waypointsFile.File);
            RemovePackage(waypointsFile.Waypoints, false);
            waypointsFile.Waypoints = new EntityPackage<UserWaypoint>(newContents);
            AddPackage(waypointsFile.Waypoints, false);
            MapDataManager.RaiseMappedEntitiesChanged();
            OnFoldersChanged(EventArgs.Empty);
            OnFolderChanged(new UserWaypointFolderEventArgs(waypointsFile));
        }

        /// <summary>
        /// Deletes the specified UserWaypointFile.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="waypointsFile"></param>
        public void DeleteFile(string directory, UserWaypointFile waypointsFile)
        {
            FileSystem.DeleteFile(waypointsFile.File);
            // Records the deletion time for the path, presumably so the deletion is carried over
            // rather than the file being restored.
            DeletedFileManager.SetDeletedInformation(waypointsFile.File, DateTime.UtcNow);
            OnFolderChanged(new UserWaypointFolderEventArgs(waypointsFile));

            // Rescans the directory, which drops this folder because its file no longer exists.
            RefreshFromDisk(directory);
        }

        /// <summary>
        /// Renames the specified waypoint file to have the new filetitle.
        /// The user waypoint file will also be reloaded, as part of this operation.
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="waypointsFile"></param>
        /// <param name="newFiletitle"></param>
        public void RenameFile(string directory, UserWaypointFile waypointsFile, string newFiletitle)
        {
            string file = Path.Combine(directory, newFiletitle + Extension);

            // An existing target is not overwritten. This check depends on the file system's case
            // sensitivity.
            if (FileSystem.FileExists(file))
                throw new Exception("The specified file already exists.");

            FileSystem.MoveFile(waypointsFile.File, file);
            DateTime now = DateTime.UtcNow;
            // The old path is recorded as deleted and the new file is stamped with the same time,
            // so the rename looks like a deletion followed by a new file.
            DeletedFileManager.SetDeletedInformation(waypointsFile.File, now);
            FileSystem.SetLastModifiedUtc(file, now);
            // Raised once with the old path and again after File is updated, so listeners see both
            // names.
            OnFolderChanged(new UserWaypointFolderEventArgs(waypointsFile));

            waypointsFile.File = file;
            waypointsFile.FileModified = FileSystem.GetLastModifiedUtc(file);

            OnFoldersChanged(EventArgs.Empty);
            OnFolderChanged(new UserWaypointFolderEventArgs(waypointsFile));
        }

        /// <summary>
        /// Creates a new UserWaypointFile, with the specified name and then loads it
        /// from disk, returning that file.
        /// </summary>
        /// <param name="filetitle"></param>
        /// <returns></returns>
        public UserWaypointFile AddNewFolder(string directory, string filetitle)
        {
            string file = Path.Combine(directory, filetitle + Extension);
            // On a name clash, appends " 2", " 3" and so on. For example, "Trip" becomes "Trip
            // 2.userwaypoints.gpx" when "Trip.userwaypoints.gpx" exists.
            if (FileSystem.FileExists(file))
            {
                int index = 2;
                while (true)
                {
                    file = Path.Combine(directory, filetitle + " " + index.ToString() + Extension);
                    if (!FileSystem.FileExists(file))
                        break;
                    ++index;
                }
            }

            using (Stream outputStream = FileSystem.OpenWriteStream(file))
            {
                ExportToGpx(new UserWaypoint[0], outputStream, "SkyDemon");
            }

            // Reloaded from disk so that File, FileModified and Waypoints match what was actually
            // written.
            UserWaypointFile f = UserWaypointFile.LoadFrom(file);

            AddFile(f);
            OnFoldersChanged(EventArgs.Empty);
            OnFolderChanged(new UserWaypointFolderEventArgs(f));

            return f;
        }

        /// <summary>
        /// Synchronises our view of the disk against what the user has in
        /// the waypoints directory.
        /// </summary>
        /// <param name="directory">The directory where we store the user waypoints.</param>
        public void RefreshFromDisk(string directory)
        {
            // Only allowed after EndInitialLoad, otherwise it would duplicate the pending files.
            if (!successfullyLoaded)
                throw new InvalidOperationException();

            bool changed = false;

            // Check to see if each of our files has disappeared or has changed.
            for (int index = loadedFiles.Count - 1; index >= 0; index--)
            {
                UserWaypointFile waypointFile = loadedFiles[index];
                if (!FileSystem.FileExists(waypointFile.File))
                {
                    // Uh-oh, the file has vanished or been renamed.
                    RemoveFile(waypointFile);
                    changed = true;
                }
                else if (FileSystem.GetLastModifiedUtc(waypointFile.File) != waypointFile.FileModified ||
                         waypointFile.LoadingException != null)
                {
                    // Reload the file.
                    if (waypointFile.Waypoints != null)
                        RemovePackage(waypointFile.Waypoints, false);

                    waypointFile = UserWaypointFile.LoadFrom(waypointFile.File);
                    loadedFiles[index] = waypointFile;

                    if (waypointFile.Waypoints != null)
                        AddPackage(waypointFile.Waypoints, false);

                    changed = true;
                }
            }

            // Now check to see if the user has added any new files.

            foreach (string s in FileSystem.GetFiles(directory, "*" + Extension))
            {
                // Files already loaded are matched by path without regard to case, so only new
                // files are added.
                if (FindWaypointsForFile(s) == null)
                {
                    UserWaypointFile waypointFile = UserWaypointFile.LoadFrom(s);
                    AddFile(waypointFile);

                    changed = true;
                }
            }

            if (changed)
            {
                MapDataManager.RaiseMappedEntitiesChanged();
                OnFoldersChanged(EventArgs.Empty);
            }
        }

        private UserWaypointFile FindWaypointsForFile(string file)
        {
            foreach (var f in loadedFiles)
                if (StringComparer.InvariantCultureIgnoreCase.Compare(f.File, file) == 0)
                    return f;
            return null;
        }

        private UserWaypointFile FindWaypointsForEntities(IReadOnlyList<UserWaypoint> entities)
        {
            foreach (var f in loadedFiles)
                if (f.Waypoints != null && f.Waypoints.Entities == entities)
                    return f;
            return null;
        }

        /// <summary>
        /// Must be called exactly once, with the result of BeginInitialLoad. A second call throws.
        /// </summary>
        public void EndInitialLoad(IEnumerable<UserWaypointFile> pendingFiles)
        {
            if (successfullyLoaded)
                throw new InvalidOperationException();

            foreach (var f in pendingFiles)
                AddFile(f);

            successfullyLoaded = true;
            OnFoldersChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Static so it can run before the manager exists. It only prepares the directory and reads
        /// files, and EndInitialLoad adds them.
        /// </summary>
        public static IEnumerable<UserWaypointFile> BeginInitialLoad(string legacyDirectory, string directory)
        {
            var loadedFiles = new List<UserWaypointFile>();

            // Failure to create the directory is ignored. The later file calls will then fail or
            // find nothing.
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch
                {
                }
            }

            // An earlier version used "Default" as a file title; any such file is
            // renamed to the legacy waypoints file title.
            string sd1_2_1_TempDefaultFile = Path.Combine(directory, "NoSync_Default" + Extension);
            if (FileSystem.FileExists(sd1_2_1_TempDefaultFile))
            {
                try
                {
                    string droppedFile = Path.Combine(directory, "NoSync_" + UserWaypointManager.LegacyWaypointsFileTitle + Extension);
                    FileSystem.MoveFile(sd1_2_1_TempDefaultFile, droppedFile);
                }
                catch
                {
                }
            }

            // Old SkyDemon 1 installations would have userwaypoints in the
            // legacy data directory, so we migrate from there if possible
            string legacyDataFilePath = Path.Combine(legacyDirectory, "userwaypoints.xml");
            // Legacy migration runs only when the directory has no waypoint files yet, so it never
            // mixes with existing folders.
            if (FileSystem.FileExists(legacyDataFilePath) &&
                FileSystem.GetFiles(directory, "*" + Extension).Length == 0)
                MigrateLegacyUserWaypointsFile(legacyDataFilePath, directory);

            try
            {
                // If there are no waypoint files, create an example one, which the user
                // can experiment with.
                if (FileSystem.GetFiles(directory, "*" + Extension).Length == 0)
                {
                    var exampleWaypoint = new UserWaypoint("SkyDemon HQ", "", EarthPosition.Parse("N511343 W0021915"));

                    var filePath = Path.Combine(directory, "NoSync_" + ExampleWaypointsFileTitle + Extension);
                    using (var s = FileSystem.OpenWriteStream(filePath))
                    {
                        UserWaypointManager.ExportToGpx(new UserWaypoint[] { exampleWaypoint }, s, "SkyDemon");
                    }
                    // The fixed old timestamp makes the example file older than any real edit.
                    FileSystem.SetLastModifiedUtc(filePath, new DateTime(2001, 1, 1));
                }
            }
            catch
            {
            }

            foreach (string file in FileSystem.GetFiles(directory, "*" + Extension))
            {
                // A file that fails to load is still kept, with LoadingException set, so it shows
                // in the list and is retried on the next refresh.
                UserWaypointFile wf = UserWaypointFile.LoadFrom(file);
                loadedFiles.Add(wf);
            }

            return loadedFiles;
        }

        /// <summary>
        /// Migrates an old user waypoints file from SkyDemon 1.x installations, writing out
        /// its contents to a series of XML files in the new format.
        /// </summary>
        /// <param name="legacyUserWaypointsFile"></param>
        /// <param name="directory"></param>
        private static void MigrateLegacyUserWaypointsFile(string legacyUserWaypointsFile, string directory)
        {
            List<UserWaypoint> legacyWaypoints;
            try
            {
                using (Stream inputStream = FileSystem.OpenReadStream(legacyUserWaypointsFile))
                {
                    legacyWaypoints = ImportFromGpx(inputStream);
                    if (legacyWaypoints == null)
                        return;
                }
            }
            catch
            {
                return;
            }

            // Groups waypoints by category without regard to case, one file per category. An empty
            // category goes to the legacy title.
            var filesToWrite = new Dictionary<string, List<UserWaypoint>>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var waypoint in legacyWaypoints)
            {
                List<UserWaypoint> l;
                if (!filesToWrite.TryGetValue(waypoint.Category, out l))
                {
                    l = new List<UserWaypoint>();
                    filesToWrite[waypoint.Category] = l;
                }

                l.Add(waypoint);
            }

            foreach (var kvp in filesToWrite)
            {
                string title = kvp.Key.Length == 0 ? LegacyWaypointsFileTitle : kvp.Key;
                title = title + Extension;

                // Every migrated file gets the "NoSync_" prefix, like the other files created at
                // startup.
                title = "NoSync_" + title;

                string migratedFile = Path.Combine(directory, title);

                try
                {
                    using (Stream outputStream = FileSystem.OpenWriteStream(migratedFile))
                    {
                        UserWaypointManager.ExportToGpx(kvp.Value, outputStream, "SkyDemon");
                    }

                    FileSystem.SetLastModifiedUtc(migratedFile, DateTime.UtcNow);
                }
                catch
                {
                    // In case of error, try to clean up everything we managed to write
                    // start again on the next startup.
                    foreach (string s in FileSystem.GetFiles(directory, "*" + Extension))
                        FileSystem.TryDeleteFile(s);
                    return;
                }
            }

            // For housekeeping reasons, the only thing we let ourselves do is delete the old
            // file, leaving an empty directory behind. So, we write an empty file to make
            // sure the user is not puzzled by an empty folder in an odd place.
            FileSystem.TryDeleteFile(legacyUserWaypointsFile);
            string emptyFile = Path.Combine(directory, "waypointsmigrated");
            try
            {
                // A single-byte marker file is left in place of the deleted legacy file.
                FileSystem.WriteFileContents(emptyFile, new byte[1]);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets an enumeration of all of the files loaded.
        /// </summary>
        public IEnumerable<UserWaypointFile> LoadedFiles
        {
            get { return loadedFiles; }
        }


        /// <summary>
        /// Exports the specified collection of user waypoints to the given
        /// stream, using the GPX format.
        /// </summary>
        /// <param name="waypoints"></param>
        /// <param name="stream"></param>
        /// <param name="creator">The name of the application to mark as the creator of this file.</param>
        public static void ExportToGpx(IEnumerable<UserWaypoint> waypoints, Stream stream, string creator)
        {
            // Writes GPX 1.1. Coordinates use invariant culture with 8 decimals, and identifier
            // and category go inside each wpt's extensions element, which ImportFromGpx reads
            // back.
            var settings = new XmlWriterSettings()
            {
                Indent = true,
                Encoding = UTF8Encoding.UTF8
            };

            using (var w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");

                w.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                w.WriteAttributeString("xsi", "schemaLocation", null, "http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd");

                w.WriteAttributeString("version", "1.1");
                w.WriteAttributeString("creator", creator);

                foreach (var waypoint in waypoints)
                {
                    w.WriteStartElement("wpt");
                    w.WriteAttributeString("lat", waypoint.Position.LatitudeInDegrees.ToString("f8", CultureInfo.InvariantCulture));
                    w.WriteAttributeString("lon", waypoint.Position.LongitudeInDegrees.ToString("f8", CultureInfo.InvariantCulture));

                    w.WriteElementString("name", waypoint.Name);
                    w.WriteElementString("sym", waypoint.Symbol.ToString());

                    w.WriteStartElement("extensions");
                    w.WriteElementString("identifier", waypoint.Identifier);
                    w.WriteElementString("category", waypoint.Category);
                    w.WriteEndElement();

                    w.WriteEndElement();
                }

                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        /// <summary>
        /// Attempts to parse the specified stream of bytes to retrieve the user
        /// waypoints from the GPX format.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static List<UserWaypoint> ImportFromGpx(Stream stream)
        {
            // Returns null when there is no gpx element. A missing or malformed lat or lon
            // attribute makes Double.Parse throw. Unknown elements are skipped.
            var formattedWaypoints = new List<UserWaypoint>();
            var reader = XmlReader.Create(stream, new XmlReaderSettings() { IgnoreWhitespace = true });

            if (!reader.ReadToFollowing("gpx"))
                return null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "gpx")
                {
                    // This is the end of the GPX file.
                    break;
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "wpt")
                {
                    double latitude = Double.Parse(reader.GetAttribute("lat"), CultureInfo.InvariantCulture);
                    double longitude = Double.Parse(reader.GetAttribute("lon"), CultureInfo.InvariantCulture);
                    string name = String.Empty;
                    string identifier = String.Empty;
                    string category = String.Empty;
                    UserWaypointSymbol symbol = UserWaypointSymbol.Circle;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "wpt")
                        {
                            // It's the end of this waypoint element.
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name == "name" && !reader.IsEmptyElement)
                        {
                            // Moves to the text node. An element holding a child element instead
                            // of text would give that node's empty Value.
                            reader.Read();
                            name = reader.Value;
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name == "sym" && !reader.IsEmptyElement)
                        {
                            reader.Read();
                            // Symbol names are matched without regard to case. An unknown name
                            // keeps Circle.
                            try { symbol = (UserWaypointSymbol)Enum.Parse(typeof(UserWaypointSymbol), reader.Value, true); }
                            catch (ArgumentException) { } // just use the default
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name == "extensions" && !reader.IsEmptyElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "extensions")
                                    break;
                                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "identifier" && !reader.IsEmptyElement)
                                {
                                    reader.Read();
                                    identifier = reader.Value;
                                }
                                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "category" && !reader.IsEmptyElement)
                                {
                                    reader.Read();
                                    category = reader.Value;
                                }
                            }
                        }
                    }

                    // EarthPosition takes longitude before latitude.
                    var waypoint = new UserWaypoint(name, identifier, new EarthPosition(longitude, latitude), category, symbol);
                    formattedWaypoints.Add(waypoint);
                }
            }

            return formattedWaypoints;
        }
    }
}
