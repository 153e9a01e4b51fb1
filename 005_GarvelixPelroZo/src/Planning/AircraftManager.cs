/*
 * Keeps an in-memory list of aircraft files from one directory in step with the disk, and raises
 * AnyAircraftChanged when that list or a saved aircraft changes. Loading has two phases: the
 * static BeginInitialLoad scans the folder without touching any instance, and EndInitialLoad
 * adopts its results once; RefreshFromDisk throws until that has happened. Saves go through a temp
 * file and may rename the file to match the aircraft's name and registration, stamping deleted and
 * modified times for cloud sync. New and duplicated aircraft get a unique numbered filename, and
 * DeleteDuplicates prunes files whose serialized content is identical.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Planning
{
    public class AircraftManager
    {
        public event EventHandler AnyAircraftChanged;
        protected virtual void OnAnyAircraftChanged(EventArgs e)
        {
            if (AnyAircraftChanged != null)
                AnyAircraftChanged(this, e);
        }

        private string directory;
        /// <summary>
        /// Entries may hold a null Aircraft when their file failed to load; ValidAircraft and
        /// DeleteDuplicates filter those out.
        /// </summary>
        private List<AircraftFile> loadedFiles;
        /// <summary>
        /// Set once by EndInitialLoad; it blocks a second initial load and any refresh before the
        /// first.
        /// </summary>
        private bool successfullyLoaded;

        public AircraftManager(string directory)
        {
            this.directory = directory;
            loadedFiles = new List<AircraftFile>();
        }

        /// <summary>
        /// Matches on the file name without directory or extension, ignoring case, so "g-abcd"
        /// finds ...\G-ABCD.aircraft; returns the first match or null.
        /// </summary>
        public AircraftFile FindAircraftFile(string filetitle)
        {
            foreach (AircraftFile loadedFile in loadedFiles)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetFileNameWithoutExtension(loadedFile.File), filetitle) == 0)
                    return loadedFile;
            }
            return null;
        }

        public bool SuccessfullyLoaded
        {
            get { return successfullyLoaded; }
        }

        public static string Extension
        {
            get
            {
                return ".aircraft";
            }
        }

        private void AddFile(AircraftFile file)
        {
            loadedFiles.Add(file);
        }

        private void RemoveFile(AircraftFile file)
        {
            loadedFiles.Remove(file);
        }

        /// <summary>
        /// Built from the aircraft's friendly name and registration made valid by
        /// FileSystem.GetValidFilename; no directory or extension is added here.
        /// </summary>
        public static string GetIdealFiletitle(Aircraft aircraft)
        {
            return FileSystem.GetValidFilename(aircraft.FriendlyNameAndRegistration);
        }

        /// <summary>
        /// Needs a loaded aircraft. If the ideal path differs from the current one, ignoring case,
        /// the file is moved first; a failed move is swallowed and the save goes to the old path.
        /// The content is written to a temp file and only replaces the real file once fully
        /// written, so a failed write leaves the previous file intact and the error is rethrown.
        /// </summary>
        public void SaveChanges(AircraftFile aircraftFile)
        {
            if (aircraftFile.Aircraft == null)
                throw new InvalidOperationException();

            // Get the ideal and current file titles and compare them.
            string idealFilename = Path.Combine(this.directory, GetIdealFiletitle(aircraftFile.Aircraft) + AircraftManager.Extension);
            if (StringComparer.InvariantCultureIgnoreCase.Compare(idealFilename, aircraftFile.File) != 0)  // If the ideal filetitle is different to the current file title, rename the file.
            {
                try
                {
                    FileSystem.MoveFile(aircraftFile.File, idealFilename);

                    DateTime now = DateTime.UtcNow;
                    DeletedFileManager.SetDeletedInformation(aircraftFile.File, now);     // Mark the old file as deleted to force sync to update appropriately.
                    FileSystem.SetLastModifiedUtc(idealFilename, now);                    // Mark the new file as modified to force sync to update appropriately.

                    // Reassigned only after the move, so the temp file and final write below use
                    // the new name.
                    aircraftFile.File = idealFilename;
                }
                catch
                {
                    // Don't worry if we can't rename the file; just continue and save.
                }
            }

            // Example: a file at ...\G-ABCD.aircraft is first written to ...\G-ABCD.aircraft.temp.
            string tempFilename = aircraftFile.File + ".temp";
            try
            {
                using (Stream stream = FileSystem.OpenWriteStream(tempFilename))
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.Encoding = System.Text.Encoding.UTF8;

                    using (XmlWriter writer = XmlWriter.Create(stream, settings))
                    {
                        writer.WriteStartDocument();
                        AircraftSerializationServices.SerializeAircraft(aircraftFile.Aircraft, writer, "Aircraft");
                        writer.WriteEndDocument();
                    }
                }
            }
            catch
            {
                // Not ideal, but nothing can be done if writing fails.
                FileSystem.TryDeleteFile(tempFilename);
                throw;
            }

            // FileModified is re-read after the move so the next RefreshFromDisk sees this save as
            // already loaded instead of reloading it.
            FileSystem.DeleteFile(aircraftFile.File);
            FileSystem.MoveFile(tempFilename, aircraftFile.File);
            aircraftFile.FileModified = FileSystem.GetLastModifiedUtc(aircraftFile.File);

            OnAnyAircraftChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Deletes the file, records the deletion for sync, then rescans the directory, which drops
        /// the entry from loadedFiles because its file no longer exists; the rescan throws if the
        /// initial load has not completed.
        /// </summary>
        public void DeleteFile(AircraftFile aircraftFile)
        {
            FileSystem.DeleteFile(aircraftFile.File);
            DeletedFileManager.SetDeletedInformation(aircraftFile.File, DateTime.UtcNow);

            RefreshFromDisk();
        }

        /// <summary>
        /// Produces the same indented UTF-8 XML that files on disk contain, as a string; used for
        /// content comparison and for the deep copy in Duplicate.
        /// </summary>
        public static string SerializeAircraft(Aircraft aircraft)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.Encoding = System.Text.Encoding.UTF8;

                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartDocument();
                    AircraftSerializationServices.SerializeAircraft(aircraft, writer, "Aircraft");
                    writer.WriteEndDocument();
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Name and registration are checked first so the full serialization only runs for likely
        /// matches; two aircraft count as the same only if their whole XML is identical.
        /// </summary>
        private static bool AreAircraftTheSame(Aircraft aircraft1, Aircraft aircraft2)
        {
            return aircraft1.Name == aircraft2.Name && aircraft1.Registration == aircraft2.Registration && SerializeAircraft(aircraft1) == SerializeAircraft(aircraft2);
        }

        /// <summary>
        /// Restarts the scan after each group is deleted, because deleting rescans the folder and
        /// changes loadedFiles under the loops. Ends when a full pass removes no file.
        /// </summary>
        public void DeleteDuplicates(Aircraft aircraftInUse)
        {
            // Find duplicates. This is done repeatedly in case a number of loadedFiles are duplicated so they must be deleted in sequence.
            while (true)
            {
                // Must copy the list of loadedFiles since not all of them are valid aircraft and can't be passed to DeleteDuplicates.
                List<AircraftFile> temp = new List<AircraftFile>();
                // Rebuilt on each pass from the current loadedFiles, which the deletions below
                // shrink.
                foreach (AircraftFile file in loadedFiles)
                {
                    if (file.Aircraft != null)
                        temp.Add(file);
                }

                bool deletedDuplicates = false;
                // Each file is compared with every later one. Example: identical files A, B, C are
                // found from A as the group [A, B, C]; from B only [B, C] would be found, but the
                // scan restarts before then if A's group lost a file.
                for (int i = 0; i < temp.Count - 1; i++)
                {
                    AircraftFile a1 = temp[i];

                    List<AircraftFile> duplicates = null;

                    for (int j = i + 1; j < temp.Count; j++)
                    {
                        AircraftFile a2 = temp[j];
                        if (AreAircraftTheSame(a1.Aircraft, a2.Aircraft))
                        {
                            if (duplicates == null)
                                duplicates = new List<AircraftFile>(new AircraftFile[] { a1 });
                            duplicates.Add(a2);
                        }
                    }

                    if (duplicates != null)
                    {
                        // If every delete in the group fails, no member leaves loadedFiles,
                        // deletedDuplicates stays false and the scan moves on to the next i
                        // instead of restarting endlessly.
                        DeleteDuplicates(duplicates, aircraftInUse);
                        // Only rescan if a file of this group was actually removed.
                        foreach (AircraftFile duplicate in duplicates)
                        {
                            if (!loadedFiles.Contains(duplicate))
                                deletedDuplicates = true;
                        }
                        if (deletedDuplicates)
                            break;
                    }
                }

                if (!deletedDuplicates)
                    break;
            }
        }

        /// <summary>
        /// Picks the survivors of one group: the file holding the aircraft in use, otherwise any
        /// files whose title equals the ideal title, otherwise the first file of the group. Delete
        /// errors are ignored, so losers can remain.
        /// </summary>
        private void DeleteDuplicates(List<AircraftFile> duplicates, Aircraft aircraftInUse)
        {
            // Prefer AircraftFile in use, if present.
            AircraftFile aircraftInUseFile = FindFileForAircraft(aircraftInUse);
            if (aircraftInUseFile != null && duplicates.Contains(aircraftInUseFile))
            {
                for (int i = 0; i < duplicates.Count; i++)
                {
                    AircraftFile candidateFile = duplicates[i];
                    if (candidateFile != aircraftInUseFile)
                        DeleteFileAndIgnoreErrors(candidateFile);
                }
                return;
            }

            // Prefer aircraft with the expected filename.
            string expectedFiletitle = GetIdealFiletitle(duplicates[0].Aircraft);

            bool foundAircraftWithExpectedFilename = false;
            foreach (AircraftFile candidateFile in duplicates)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetFileNameWithoutExtension(candidateFile.File), expectedFiletitle) == 0)
                {
                    foundAircraftWithExpectedFilename = true;
                    break;
                }
            }

            if (foundAircraftWithExpectedFilename)
            {
                for (int i = 0; i < duplicates.Count; i++)
                {
                    AircraftFile candidateFile = duplicates[i];
                    if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetFileNameWithoutExtension(candidateFile.File), expectedFiletitle) != 0)
                        DeleteFileAndIgnoreErrors(candidateFile);
                }
                return;
            }

            // If all else fails...delete all but first file.
            for (int i = 1; i < duplicates.Count; i++)
            {
                AircraftFile candidateFile = duplicates[i];
                DeleteFileAndIgnoreErrors(candidateFile);
            }
        }

        /// <summary>
        /// Lets duplicate pruning carry on past a locked or missing file; a failed delete leaves
        /// the entry in loadedFiles.
        /// </summary>
        private void DeleteFileAndIgnoreErrors(AircraftFile aircraftFile)
        {
            try
            {
                DeleteFile(aircraftFile);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies by serializing to XML and reading it back, so the copy is a separate Aircraft
        /// object; " (copy)" is appended to its name before it is saved as a new file.
        /// </summary>
        public AircraftFile Duplicate(Aircraft aircraft)
        {
            string xmlString = SerializeAircraft(aircraft);

            Aircraft duplicate;
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlString)))
            {
                XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });
                if (!reader.ReadToFollowing("Aircraft"))
                    throw new Exception("File corrupt.");

                duplicate = AircraftSerializationServices.DeserializeAircraft(reader);
            }
            duplicate.Name += " (copy)";

            return AddNewAircraft(duplicate);
        }

        /// <summary>
        /// Writes the aircraft to a new file and adds the entry directly, without a rescan. The
        /// caller's object replaces the one LoadFrom parsed, so FindFileForAircraft and Contains
        /// can match it by reference.
        /// </summary>
        public AircraftFile AddNewAircraft(Aircraft newAircraft)
        {
            string idealFiletitle = GetIdealFiletitle(newAircraft);
            string path = Path.Combine(this.directory, idealFiletitle + AircraftManager.Extension);

            if (FileSystem.FileExists(path))
            {
                // There's already a file with that filename. Choose a number to add on the end instead.
                int extraNumber = 2;         // If not unique, append extraNumber to filename.
                while (true)
                {
                    path = Path.Combine(this.directory, idealFiletitle + " " + extraNumber.ToString() + AircraftManager.Extension);
                    if (!FileSystem.FileExists(path))
                        break;

                    ++extraNumber;
                }
            }

            using (Stream stream = FileSystem.OpenWriteStream(path))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.Encoding = System.Text.Encoding.UTF8;

                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartDocument();
                    AircraftSerializationServices.SerializeAircraft(newAircraft, writer, "Aircraft");
                    writer.WriteEndDocument();
                }
            }

            // Loading the file back gives the entry its real last-modified time, so the next
            // refresh does not treat it as changed.
            AircraftFile newFile = AircraftFile.LoadFrom(path);
            newFile.Aircraft = newAircraft;
            AddFile(newFile);

            OnAnyAircraftChanged(EventArgs.Empty);

            return newFile;
        }

        /// <summary>
        /// Walks backwards so RemoveFile can drop entries without skipping any. Files gone from
        /// disk are removed; files whose timestamp differs from the recorded one, or whose earlier
        /// load failed, are reloaded in place; then files on disk not yet listed are loaded. The
        /// event fires once at the end if anything was added, removed or reloaded.
        /// </summary>
        public void RefreshFromDisk()
        {
            if (!successfullyLoaded)
                throw new InvalidOperationException();

            bool addedOrRemovedFiles = false;
            // Update loaded files.
            for (int i = loadedFiles.Count - 1; i >= 0; i--)
            {
                AircraftFile aircraftFile = loadedFiles[i];

                if (!FileSystem.FileExists(aircraftFile.File))
                {
                    // Remove deleted aircraft from loaded files.
                    RemoveFile(aircraftFile);
                    addedOrRemovedFiles = true;
                }
                else if (FileSystem.GetLastModifiedUtc(aircraftFile.File) != aircraftFile.FileModified ||
                    (aircraftFile.LoadingException != null))     // Previous failed loading attempts must always be retried.
                {
                    try
                    {
                        aircraftFile.RefreshFromDisk();
                    }
                    catch
                    {
                        // Ignore errors. No point adding the aircraft again otherwise it'll end up being added more than once.
                    }

                    // Counts as a change even when the reload failed, so listeners still refresh.
                    addedOrRemovedFiles = true;
                }
            }

            // Add new loadedFiles.
            foreach (string file in FileSystem.GetFiles(directory, "*" + AircraftManager.Extension))
            {
                // Full-path match ignoring case; unknown paths are loaded and kept even when
                // parsing fails, with a null aircraft.
                if (FindAircraftFileForFile(file) == null)
                {
                    AircraftFile aircraftFile = AircraftFile.LoadFrom(file);
                    AddFile(aircraftFile);
                    addedOrRemovedFiles = true;
                }
            }

            if (addedOrRemovedFiles)
                OnAnyAircraftChanged(EventArgs.Empty);
        }

        private AircraftFile FindAircraftFileForFile(string file)
        {
            foreach (AircraftFile aircraftFile in loadedFiles)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(aircraftFile.File, file) == 0)
                {
                    return aircraftFile;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches by reference, not by content, so a deserialized copy of an aircraft is not
        /// found.
        /// </summary>
        public AircraftFile FindFileForAircraft(Aircraft aircraft)
        {
            foreach (AircraftFile aircraftFile in loadedFiles)
            {
                if ((aircraftFile.Aircraft != null) && (aircraftFile.Aircraft == aircraft))
                    return aircraftFile;
            }
            return null;
        }

        /// <summary>
        /// Must be called once with the result of BeginInitialLoad; a second call throws. The event
        /// fires even when no files were found.
        /// </summary>
        public void EndInitialLoad(IEnumerable<AircraftFile> pendingFiles)
        {
            if (successfullyLoaded)
                throw new InvalidOperationException();

            foreach (AircraftFile file in pendingFiles)
                AddFile(file);

            successfullyLoaded = true;
            OnAnyAircraftChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Static and independent of any manager instance; returns an entry for every matching
        /// file, including ones that failed to load.
        /// </summary>
        public static IEnumerable<AircraftFile> BeginInitialLoad(string directory)
        {
            List<AircraftFile> loadedFiles = new List<AircraftFile>();

            // Create the aircraft directory if it doesn't exist. Otherwise, users will be given a "cannot find specified path" error when adding new aircraft.
            if (!Directory.Exists(directory))
            {
                try
                {
                    Directory.CreateDirectory(directory);
                }
                catch
                {
                    // Ignore if directory can't be created.
                }
            }

            foreach (string filename in FileSystem.GetFiles(directory, "*" + AircraftManager.Extension))
            {
                AircraftFile aircraftData = AircraftFile.LoadFrom(filename);
                loadedFiles.Add(aircraftData);
            }
            return loadedFiles;
        }

        /// <summary>
        /// Exposes the live list itself, including entries whose aircraft failed to load.
        /// </summary>
        public IEnumerable<AircraftFile> LoadedFiles
        {
            get
            {
                return loadedFiles;
            }
        }

        /// <summary>
        /// Lazy: evaluated against the current list each time it is enumerated.
        /// </summary>
        public IEnumerable<Aircraft> ValidAircraft
        {
            get
            {
                foreach (AircraftFile aircraftFile in loadedFiles)
                {
                    if (aircraftFile.Aircraft != null)
                        yield return aircraftFile.Aircraft;
                }
            }
        }

        /// <summary>
        /// Reference comparison, as in FindFileForAircraft; DocumentManagement uses it to decide
        /// whether a saved route must embed its aircraft.
        /// </summary>
        public bool Contains(Aircraft aircraft)
        {
            foreach (Aircraft candidate in ValidAircraft)
            {
                if (candidate == aircraft)
                    return true;
            }
            return false;
        }
    }
}
