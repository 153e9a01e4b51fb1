/*
 * Tracks the user waypoint files in one directory, registers each file's waypoints with the base
 * manager as a package, and maps them subject to per-file visibility options. Loading has two
 * phases: the static BeginInitialLoad prepares the directory and parses every file without
 * touching instance state, then EndInitialLoad adds the results and sets successfullyLoaded, which
 * RefreshFromDisk requires. Save, rename, add and delete change the disk first and the in-memory
 * state after. FoldersChanged is raised for list changes and FolderChanged for the affected file.
 * Files are GPX 1.1, with identifier and category kept under an extensions element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Garvelix.Mapping;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class UserWaypointManager : PositionEntityManager<UserWaypoint>
    {
        /// <summary>
        /// These are titles for generated files: waypoints migrated with an empty category, and the
        /// example file written into an empty directory. Both get a NoSync_ prefix in front of the
        /// title.
        /// </summary>
        public static readonly string LegacyWaypointsFileTitle = "Old Waypoints from This Device";
        public static readonly string DroppedWaypointsFileTitle = "Dropped in Flight";
        public static readonly string ExampleWaypointsFileTitle = "SkyDemon Waypoints";

        private IUserWaypointVisibilityOptions visibilityOptions;

		/// <summary>
		/// Files in load order. A file that failed to parse stays in the list with null Waypoints,
		/// so RefreshFromDisk can retry it.
		/// </summary>
		private List<UserWaypointFile> loadedFiles;
        /// <summary>
        /// Set once by EndInitialLoad. It makes a second initial load throw, and it makes
        /// refreshing throw until the first load is done.
        /// </summary>
        private bool successfullyLoaded;

        public event EventHandler FoldersChanged;
        public event EventHandler<UserWaypointFolderEventArgs> FolderChanged;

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

        /// <summary>
        /// Searches linearly through every loaded file's entities, comparing with ==. Files that
        /// failed to load are skipped, and null means no file holds the waypoint.
        /// </summary>
        public UserWaypointFile FindFolder(UserWaypoint waypoint)
        {
            foreach (var parent in loadedFiles)
            {
                if (parent.Waypoints == null)
                    continue;
                foreach (var child in parent.Waypoints.Entities)
                {
                    if (child == waypoint)
                        return parent;
                }
            }
            return null;
        }

        public UserWaypointFile FindFolder(string filetitle)
        {
            foreach (var file in loadedFiles)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(file.Title, filetitle) == 0)
                    return file;
            }
            return null;
        }

        /// <summary>
        /// Assigning null throws, and assigning the same instance does nothing. A new instance
        /// takes over the OptionsChanged handler from the old one, so only the current options
        /// trigger remaps. Assigning does not remap by itself.
        /// </summary>
        public IUserWaypointVisibilityOptions UserWaypointVisibilityOptions
        {
            get { return visibilityOptions; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value != visibilityOptions)
                {
                    if (visibilityOptions != null)
                        visibilityOptions.OptionsChanged -= OnVisibilityOptionsChanged;
                    visibilityOptions = value;
                    if (visibilityOptions != null)
                        visibilityOptions.OptionsChanged += OnVisibilityOptionsChanged;
                }
            }
        }

        public bool SuccessfullyLoaded { get { return successfullyLoaded; } }
        public static string Extension { get { return ".userwaypoints.gpx"; } }

        void OnVisibilityOptionsChanged(object sender, EventArgs e)
        {
            RemapEntities();
        }

        /// <summary>
        /// Unmaps every loaded package before mapping any again, so each file's visibility is
        /// judged afresh against the current options. One mapped-entities change is then raised for
        /// the whole pass.
        /// </summary>
        void RemapEntities()
        {
            foreach (UserWaypointFile file in loadedFiles)
            {
                if (file.Waypoints != null)
                    UnmapEntities(file.Waypoints.Entities);
            }
            foreach (UserWaypointFile file in loadedFiles)
            {
                if (file.Waypoints != null)
                    MapEntities(file.Waypoints.Entities);
            }

            MapDataManager.RaiseMappedEntitiesChanged();
        }

        /// <summary>
        /// The base is called only when MapDataManager still holds the package; because &amp;&amp;
        /// short-circuits, an unregistered package returns false without any unmapping.
        /// </summary>
        protected override bool UnmapEntities(IReadOnlyList<UserWaypoint> entities)
        {
            return MapDataManager.ContainsEntityPackage(entities) && base.UnmapEntities(entities);
        }

        /// <summary>
        /// The owning file is found by package reference, and the visibility options may veto it. A
        /// package that belongs to no loaded file is mapped without consulting the options.
        /// </summary>
        protected override bool MapEntities(IReadOnlyList<UserWaypoint> entities)
        {
            var file = FindWaypointsForEntities(entities);
            if (file != null && !visibilityOptions.ShouldMapUserWaypointFile(file))
                return false;
            return base.MapEntities(entities);
        }

        /// <summary>
        /// A file with null Waypoints is still listed, so a later refresh can retry it, but no
        /// package is registered for it.
        /// </summary>
        private void AddFile(UserWaypointFile file)
        {
            loadedFiles.Add(file);
            if (file.Waypoints != null)
                base.AddPackage(file.Waypoints, false);
        }

        private void RemoveFile(UserWaypointFile file)
        {
            if (file.Waypoints != null)
                base.RemovePackage(file.Waypoints, false);
            loadedFiles.Remove(file);
        }

        /// <summary>
        /// Writes newContents to the file's path plus ".temp" first. If that write fails, the temp
        /// file is deleted and the exception rethrown with the original file untouched. After the
        /// swap, FileModified is re-read so RefreshFromDisk sees no change. The old package is then
        /// replaced by one built from newContents before the events fire.
        /// </summary>
        public void SaveChanges(string directory, UserWaypointFile waypointsFile, List<UserWaypoint> newContents)
        {
            string tempFile = waypointsFile.File + ".temp";
            try
            {
                using (var stream = FileSystem.OpenWriteStream(tempFile))
                {
                    ExportToGpx(newContents, stream, "SkyDemon");
                }
            }
            catch
            {
                FileSystem.TryDeleteFile(tempFile);
                throw;
            }

            FileSystem.DeleteFile(waypointsFile.File);
            FileSystem.MoveFile(tempFile, waypointsFile.File);
            waypointsFile.FileModified = FileSystem.GetLastModifiedUtc(waypointsFile.File);

            base.RemovePackage(waypointsFile.Waypoints, false);
            waypointsFile.Waypoints = new EntityPackage<UserWaypoint>(newContents);
            base.AddPackage(waypointsFile.Waypoints, false);
            
            MapDataManager.RaiseMappedEntitiesChanged();

            OnFoldersChanged(EventArgs.Empty);
            OnFolderChanged(new UserWaypointFolderEventArgs(waypointsFile));
        }

        /// <summary>
        /// Deletes the file on disk and records the deletion time. The entry stays in loadedFiles
        /// until RefreshFromDisk finds the file missing, so FolderChanged fires while the entry is
        /// still listed. The directory passed in must be the one the manager scans.
        /// </summary>
        public void DeleteFile(string directory, UserWaypointFile waypointsFile)
        {
            FileSystem.DeleteFile(waypointsFile.File);
            DeletedFileManager.SetDeletedInformation(waypointsFile.File, DateTime.UtcNow);

            OnFolderChanged(new UserWaypointFolderEventArgs(waypointsFile));

            RefreshFromDisk(directory);
        }

        /// <summary>
        /// The new path is directory plus newFiletitle plus Extension, so "Alps" becomes
        /// Alps.userwaypoints.gpx, and an existing target throws before anything moves. The old
        /// path is recorded as deleted and the new file is stamped with the same UtcNow, and
        /// FileModified is then read back so a refresh treats the file as unchanged. FolderChanged
        /// fires once before the object is repointed and once after.
        /// </summary>
        public void RenameFile(string directory, UserWaypointFile waypointsFile, string newFiletitle)
        {
            string newFile = Path.Combine(directory, newFiletitle + Extension);
            if (FileSystem.FileExists(newFile))
                throw new Exception("The specified file already exists.");
            FileSystem.MoveFile(waypointsFile.File, newFile);

            var now = DateTime.UtcNow;
            DeletedFileManager.SetDeletedInformation(waypointsFile.File, now);
            FileSystem.SetLastModifiedUtc(newFile, now);

            OnFolderChanged(new UserWaypointFolderEventArgs(waypointsFile));

            waypointsFile.File = newFile;
            waypointsFile.FileModified = FileSystem.GetLastModifiedUtc(newFile);

            OnFoldersChanged(EventArgs.Empty);
            OnFolderChanged(new UserWaypointFolderEventArgs(waypointsFile));
        }

        public UserWaypointFile AddNewFolder(string directory, string filetitle)
        {
            string newFile = Path.Combine(directory, filetitle + Extension);
            // Picks the first free name by counting up from 2: if "Trip" is taken, the candidates
            // are "Trip 2", then "Trip 3", and so on.
            if (FileSystem.FileExists(newFile))
            {
                int index = 2;
                while (true)
                {
                    newFile = Path.Combine(directory, filetitle + " " + index.ToString() + Extension);
                    if (!FileSystem.FileExists(newFile))
                        break;
                    index++;
                }
            }

            // An empty GPX document is written and then read back through LoadFrom, so the new
            // entry carries a real timestamp and an empty package like any other loaded file.
            using (var stream = FileSystem.OpenWriteStream(newFile))
            {
                ExportToGpx(new UserWaypoint[0], stream, "SkyDemon");
            }

            var result = UserWaypointFile.LoadFrom(newFile);
            AddFile(result);
            
            OnFoldersChanged(EventArgs.Empty);
            OnFolderChanged(new UserWaypointFolderEventArgs(result));

            return result;
        }

        /// <summary>
        /// Throws until EndInitialLoad has run. Missing files are dropped, files whose timestamp
        /// differs or that failed before are parsed again, and files on disk that are not yet
        /// listed are added. Events fire only when something changed.
        /// </summary>
        public void RefreshFromDisk(string directory)
        {
			if (!successfullyLoaded)
				throw new InvalidOperationException();

            bool changed = false;

            // loop backwards so we can delete while enumerating
            for (int i = loadedFiles.Count - 1; i >= 0; i--)
            {
                UserWaypointFile pair = loadedFiles[i];
                if (!FileSystem.FileExists(pair.File))
                {
                    RemoveFile(pair);
                    changed = true;
                }
                else
                {
                    // Any difference in timestamp, earlier or later, counts as a change. The
                    // reloaded object goes back at the same index, so list order is kept.
                    if (FileSystem.GetLastModifiedUtc(pair.File) != pair.FileModified || pair.LoadingException != null)
                    {
                        // file was changed or previously failed to load
                        if (pair.Waypoints != null)
                            base.RemovePackage(pair.Waypoints, false);
                        pair = UserWaypointFile.LoadFrom(pair.File);
                        loadedFiles[i] = pair;
                        if (pair.Waypoints != null)
                            base.AddPackage(pair.Waypoints, false);
                        changed = true;
                    }
                }
            }

			string[] files = FileSystem.GetFiles(directory, "*" + Extension);
            foreach (string file in files)
            {
                // Paths are compared without regard to case, so a file whose path differs from a
                // listed one only in case is not added a second time.
                if (FindWaypointsForFile(file) == null)
                {
                    var pair = UserWaypointFile.LoadFrom(file);
                    AddFile(pair);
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
            foreach (UserWaypointFile pair in loadedFiles)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(pair.File, file) == 0)
                    return pair;
            }
            return null;
        }

        /// <summary>
        /// == on the interface type compares references, so only the exact list held by a file's
        /// package matches.
        /// </summary>
        private UserWaypointFile FindWaypointsForEntities(IReadOnlyList<UserWaypoint> entities)
        {
            foreach (UserWaypointFile pair in loadedFiles)
            {
                if (pair.Waypoints != null && pair.Waypoints.Entities == entities)
                    return pair;
            }
            return null;
        }

        /// <summary>
        /// Must be called once, after BeginInitialLoad, and a second call throws. Files are added
        /// without a mapped-entities change, then FoldersChanged is raised once.
        /// </summary>
        public void EndInitialLoad(IEnumerable<UserWaypointFile> pendingFiles)
        {
            if (successfullyLoaded)
                throw new InvalidOperationException();
            
            foreach (var file in pendingFiles)
                AddFile(file);
            
            successfullyLoaded = true;

            OnFoldersChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Touches only the file system. It creates the directory if needed, renames any
        /// NoSync_Default file to the legacy title, migrates the legacy XML file, writes an example
        /// file if the directory is still empty, and then loads every file with the extension.
        /// Errors in creating, renaming and writing the example are swallowed, so they leave fewer
        /// files rather than throwing; the final GetFiles has no guard.
        /// </summary>
        public static IEnumerable<UserWaypointFile> BeginInitialLoad(string legacyDirectory, string directory)
        {
            List<UserWaypointFile> result = new List<UserWaypointFile>();

            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch { }
            }

            string noSyncFile = Path.Combine(directory, "NoSync_Default" + Extension);
            if (FileSystem.FileExists(noSyncFile))
            {
                //might be sitting around from previous versions
                try
                {
                    string renamedFile = Path.Combine(directory, "NoSync_" + LegacyWaypointsFileTitle + Extension);
                    FileSystem.MoveFile(noSyncFile, renamedFile);
                }
                catch { }
            }

            string legacyUserWaypointsFile = Path.Combine(legacyDirectory, "userwaypoints.xml");

            // Migration runs only while the directory has no waypoint files, so once any file
            // exists a remaining legacy file is left where it is.
            if (FileSystem.FileExists(legacyUserWaypointsFile) && FileSystem.GetFiles(directory, "*" + Extension).Length == 0)
                MigrateLegacyUserWaypointsFile(legacyUserWaypointsFile, directory);

            try
            {
                if (FileSystem.GetFiles(directory, "*" + Extension).Length == 0)
                {
                    var exampleWaypoint = new UserWaypoint("Example Waypoint", string.Empty, EarthPosition.Parse("N513000 W0010000"));

                    string file = Path.Combine(directory, "NoSync_" + ExampleWaypointsFileTitle + Extension);
                    using (var stream = FileSystem.OpenWriteStream(file))
                    {
                        ExportToGpx(new[] { exampleWaypoint }, stream, "SkyDemon");
                    }

                    // The example file gets a fixed old modification time rather than the time it
                    // was written.
                    FileSystem.SetLastModifiedUtc(file, new DateTime(2001, 1, 1));
                }
            }
            catch { }

            foreach (string file in FileSystem.GetFiles(directory, "*" + Extension))
            {
                var pair = UserWaypointFile.LoadFrom(file);

                result.Add(pair);
            }

            return result;
        }

        /// <summary>
        /// Reads the legacy file with the GPX importer and groups the waypoints by category without
        /// regard to case. It then writes one NoSync_ file per category, with an empty category
        /// using LegacyWaypointsFileTitle; for example, "", "Alps" and "alps" give two files, the
        /// second named after whichever spelling came first. A failed read returns with nothing
        /// written. A failed write deletes every file with the extension in directory and keeps the
        /// legacy file. Only full success deletes the legacy file and writes a one-byte marker
        /// file.
        /// </summary>
        static void MigrateLegacyUserWaypointsFile(string legacyUserWaypointsFile, string directory)
        {
            List<UserWaypoint> legacyUserWaypoints;
            try
            {
                using (var stream = FileSystem.OpenReadStream(legacyUserWaypointsFile))
                {
                    legacyUserWaypoints = ImportFromGpx(stream);
                    if (legacyUserWaypoints == null)
                        return;
                }
            }
            catch
            {
                // We were unable to load the file on-disk, so we can't migrate it. Return now to allow the user
                // to (potentially) have a chance to recover the old file
                return;
            }

            // Group all the legacy user-waypoints by category
            Dictionary<string, List<UserWaypoint>> byCategory = new Dictionary<string, List<UserWaypoint>>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var legacyUserWaypoint in legacyUserWaypoints)
            {
                List<UserWaypoint> categoryList;
                if (!byCategory.TryGetValue(legacyUserWaypoint.Category, out categoryList))
                {
                    categoryList = new List<UserWaypoint>();
                    byCategory[legacyUserWaypoint.Category] = categoryList;
                }

                categoryList.Add(legacyUserWaypoint);
            }

            // Try to export each of the categories as a separate waypoint file

            foreach (var valuePair in byCategory)
            {
                string filetitle = (valuePair.Key.Length == 0 ? LegacyWaypointsFileTitle : valuePair.Key) + UserWaypointManager.Extension;
                filetitle = "NoSync_" + filetitle;
                string file = Path.Combine(directory, filetitle);

                try
                {
                    using (var stream = FileSystem.OpenWriteStream(file))
                    {
                        ExportToGpx(valuePair.Value, stream, "SkyDemon");
                    }

                    FileSystem.SetLastModifiedUtc(file, DateTime.UtcNow);
                }
                catch
                {
                    // If we failed to write a waypoint file, delete any that we have written this session
                    foreach (var generatedFileToDelete in FileSystem.GetFiles(directory, "*" + Extension))
                    {
                        // We can't do much in the case of an error
                        FileSystem.TryDeleteFile(generatedFileToDelete);
                    }

                    return;
                }
            }

            // If we got this far, everything has been converted, so (try and) delete the legacy file:
            FileSystem.TryDeleteFile(legacyUserWaypointsFile);

            // Also, Write the 'waypoints migrated' marker file
            string migratedMarkerFile = Path.Combine(directory, "waypointsmigrated");
            try
            {
                FileSystem.WriteFileContents(migratedMarkerFile, new byte[1]);
            }
            catch { }
        }

        /// <summary>
        /// Returns the internal list itself rather than a copy.
        /// </summary>
        public IEnumerable<UserWaypointFile> LoadedFiles { get { return loadedFiles; } }

        /// <summary>
        /// Writes one wpt per waypoint: lat and lon as invariant-culture text with eight decimals
        /// (51.5 becomes 51.50000000), then name, sym as the enum name, and identifier and category
        /// inside extensions. That is the layout ImportFromGpx reads back. Disposing the XmlWriter
        /// leaves the stream open for the caller.
        /// </summary>
        public static void ExportToGpx(IEnumerable<UserWaypoint> waypoints, Stream stream, string creator)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = Encoding.UTF8;

            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("gpx", "http://www.topografix.com/GPX/1/1");
                writer.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
                writer.WriteAttributeString("xsi", "schemaLocation", null, "http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd");
                writer.WriteAttributeString("version", "1.1");
                writer.WriteAttributeString("creator", creator);

                foreach (UserWaypoint waypoint in waypoints)
                {
                    writer.WriteStartElement("wpt");
                    writer.WriteAttributeString("lat", waypoint.Position.LatitudeInDegrees.ToString("f8", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("lon", waypoint.Position.LongitudeInDegrees.ToString("f8", CultureInfo.InvariantCulture));
                    writer.WriteElementString("name", waypoint.Name);
                    writer.WriteElementString("sym", waypoint.Symbol.ToString());
                    writer.WriteStartElement("extensions");
                    writer.WriteElementString("identifier", waypoint.Identifier);
                    writer.WriteElementString("category", waypoint.Category);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>
        /// Returns null when no gpx element is found, and otherwise a list that may be empty.
        /// Elements are matched by Name alone, and reading stops at the closing gpx. A missing or
        /// malformed lat or lon throws from double.Parse. Missing name, identifier and category
        /// stay empty strings.
        /// </summary>
        public static List<UserWaypoint> ImportFromGpx(Stream stream)
        {
            List<UserWaypoint> result = new List<UserWaypoint>();

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            XmlReader reader = XmlReader.Create(stream, settings);

            if (!reader.ReadToFollowing("gpx"))
                return null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "gpx")
                    break;

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "wpt")
                {
                    double latitude = double.Parse(reader.GetAttribute("lat"), CultureInfo.InvariantCulture);
                    double longitude = double.Parse(reader.GetAttribute("lon"), CultureInfo.InvariantCulture);
                    string name = string.Empty;
                    string identifier = string.Empty;
                    string category = string.Empty;
                    UserWaypointSymbol symbol = UserWaypointSymbol.Circle;

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "wpt")
                            break;

                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "name" && !reader.IsEmptyElement)
                        {
                            // Steps onto the element's first child and takes its Value, which is
                            // the text for simple content such as a plain name.
                            reader.Read();
                            name = reader.Value;
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name == "sym" && !reader.IsEmptyElement)
                        {
                            reader.Read();
                            try
                            {
                                // Matching ignores case, and an unrecognised symbol keeps the
                                // Circle default.
                                symbol = (UserWaypointSymbol)Enum.Parse(typeof(UserWaypointSymbol), reader.Value, true);
                            }
                            catch (ArgumentException) { }
                        }
                        else if (reader.NodeType == XmlNodeType.Element && reader.Name == "extensions" && !reader.IsEmptyElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "extensions")
                                    break;

                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "identifier" && !reader.IsEmptyElement)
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
                    result.Add(waypoint);
                }
            }

            return result;
        }
    }
}
