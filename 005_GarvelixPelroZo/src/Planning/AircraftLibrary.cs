using System;
using System.Xml;
using Garvelix.Aviation;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;

namespace Garvelix.PelroZo.Planning
{
    class AircraftLibrary
    {
        private string folder;
        private string[] aircraftFiles; // Sorted, valid matches for *.aircraft in 'folder'
        private Aircraft[] aircraftModels; // Corresponds with aircraftFiles

        // Raised when the collection contents change. The collection can be in a state
        // between 'not ready' and 'ready', in which case the collection changes might not be noticed.
        public event EventHandler AircraftChanged;

        public AircraftLibrary(string folder)
        {
            this.folder = folder;
        }

        // Base directory
        public string Folder
        {
            get
            {
                return folder;
            }
        }

        // All aircraft
        public IEnumerable<Aircraft> GetAllAircraft()
        {
            EnsureReady();
            for (int i = 0; i < aircraftFiles.Length; ++i)
            {
                Aircraft aircraft = null;
                try
                {
                    aircraft = GetAircraftModel(i);
                }
                catch
                {

                }

                // Files that fail to open or parse are skipped silently, so fewer items may be
                // yielded than Count reports.
                if (aircraft != null)
                    yield return aircraft;
            }
        }

        // Ensures this collection is ready to be queried by fetching the information if neccessary.
        public void EnsureReady()
        {
            // The folder is scanned only once. Files added or removed outside this class
            // afterwards are not seen until a new instance is made.
            if (aircraftFiles == null)
            {
                // Fetch the valid files sorted
                aircraftFiles = GetSortedAircraftFiles();

                // Create a corresponding array to store cached models that we load
                aircraftModels = new Aircraft[aircraftFiles.Length];
            }
        }

        // Empties the collection and marks it ready; the files in the folder are left as they are.
        public void Clear()
        {
            aircraftFiles = new string[0];
            aircraftModels = new Aircraft[0];
            OnAircraftChanged(EventArgs.Empty);
        }

        // Determines the index of a specific aircraft in the collection (loaded or not), or -1 if it is not in the collection.
        public int IndexOf(Aircraft aircraft)
        {
            // Before the folder has been scanned this reports -1 rather than scanning.
            if (aircraftModels == null)
                return -1;
            return Array.IndexOf(aircraftModels, aircraft);
        }

        // Determines whether an aircraft is from this collection or not.
        public bool Contains(Aircraft aircraft)
        {
            return IndexOf(aircraft) != -1;
        }

        // Number of aircraft
        public int Count
        {
            get
            {
                EnsureReady();
                return aircraftFiles.Length;
            }
        }

        // Gets the aircraft model at a given index.
        public Aircraft GetAircraftModel(int index)
        {
            EnsureReady();
            // A null slot means not loaded yet. The result is cached, so each file is parsed at
            // most once unless it holds no Aircraft element.
            if (aircraftModels[index] == null)
            {
                using (Stream stream = FileSystem.OpenReadStream(aircraftFiles[index]))
                {
                    XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Only the first Aircraft element is read. If none exists, the slot
                            // stays null, null is returned and the file is read again on the next
                            // call.
                            if (reader.Name == "Aircraft")
                            {
                                Aircraft aircraft = Aircraft.CreateBasic("temp");

                                AircraftSerializationServices.DeserializeAircraft(aircraft, reader);

                                aircraftModels[index] = aircraft;
                                break;
                            }
                        }
                    }
                }
            }
            return aircraftModels[index];
        }

        // Helper method for EnsureReady to get the sorted list of aircraft files.
        private string[] GetSortedAircraftFiles()
        {
            // The folder is created on first use, so an absent folder yields an empty collection
            // rather than an error.
            if (!FileSystem.DirectoryExists(folder))
                FileSystem.CreateDirectory(folder);
            string[] files = FileSystem.GetFiles(folder, "*.aircraft");
            Array.Sort(files);
            return files;
        }

        // Raises the AircraftChanged event.
        protected virtual void OnAircraftChanged(EventArgs e)
        {
            if (AircraftChanged != null)
                AircraftChanged(this, e);
        }

        // Save an aircraft model to disk (must already be in the collection)
        public bool Save(Aircraft aircraft)
        {
            // EnsureReady must have run first. Failures while writing are reported as false, not
            // thrown.
            if (aircraftFiles == null)
                throw new InvalidOperationException();

            int index = Array.IndexOf(aircraftModels, aircraft);
            if (index == -1)
                throw new InvalidOperationException();

            try
            {
                using (Stream stream = FileSystem.OpenWriteStream(aircraftFiles[index]))
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.Encoding = Encoding.UTF8;
                    using (XmlWriter writer = XmlWriter.Create(stream, settings))
                    {
                        writer.WriteStartDocument();
                        AircraftSerializationServices.SerializeAircraft(aircraft, writer, "Aircraft");
                        writer.WriteEndDocument();
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Saves an aircraft and adds to the collection.
        // Returns true if saved and added, false otherwise.
        // If it already exists, an exception will be thrown; call Contains() first.
        public bool Add(Aircraft aircraft)
        {
            if (aircraftFiles == null)
                throw new InvalidOperationException("not yet ready");

            if (Array.IndexOf(aircraftModels, aircraft) != -1)
                throw new InvalidOperationException("already exists");

            // Determine filename to use
            string filename = GetUniqueFilename(folder, aircraft.Name, aircraft.Registration);

            // Do some validation
            if (FileSystem.FileExists(filename))
                return false;

            // The arrays have a fixed size, so they are rebuilt through lists to append the new
            // pair at the same index.
            List<string> filesNew = new List<string>(aircraftFiles);
            List<Aircraft> modelsNew = new List<Aircraft>(aircraftModels);

            filesNew.Add(filename);
            modelsNew.Add(aircraft);

            this.aircraftFiles = filesNew.ToArray();
            this.aircraftModels = modelsNew.ToArray();

            // Save the file
            if (!Save(aircraft))
            {
                filesNew.RemoveAt(filesNew.Count - 1);
                modelsNew.RemoveAt(modelsNew.Count - 1);
                this.aircraftFiles = filesNew.ToArray();
                this.aircraftModels = modelsNew.ToArray();
                FileSystem.TryDeleteFile(filename);
                return false;
            }

            // Sorting the models as the items array moves each model with its file, so both arrays
            // stay index-aligned and ordered by file path.
            Array.Sort(aircraftFiles, aircraftModels);

            OnAircraftChanged(EventArgs.Empty);

            return true;
        }

        // Deletes an aircraft from the collection.
        // Returns true if deleted, false otherwise.
        // Silently returns false if the aircraft isn't in the collection; call Contains() first to
        // determine this information.
        public bool Delete(Aircraft aircraft)
        {
            if (aircraftFiles == null)
                throw new InvalidOperationException("not yet initialized");

            int index = Array.IndexOf(aircraftModels, aircraft);
            if (index == -1)
                return false;

            // The entry is removed only after the file is deleted, so a failed delete leaves the
            // collection unchanged and raises no event.
            if (FileSystem.TryDeleteFile(aircraftFiles[index]))
            {
                List<string> filesNew = new List<string>(aircraftFiles);
                List<Aircraft> modelsNew = new List<Aircraft>(aircraftModels);

                filesNew.RemoveAt(index);
                modelsNew.RemoveAt(index);

                this.aircraftFiles = filesNew.ToArray();
                this.aircraftModels = modelsNew.ToArray();

                OnAircraftChanged(EventArgs.Empty);
                return true;
            }

            return false;
        }

        // Attempts a rename of an aircraft's file.
        // Returns true if renamed, false otherwise.
        public bool Rename(Aircraft aircraft, string newName, string newRegistration)
        {
            if (aircraftFiles == null)
                throw new InvalidOperationException();

            int index = Array.IndexOf(aircraftModels, aircraft);
            if (index == -1)
                throw new InvalidOperationException();

            try
            {
                // Move the file to a new name and make sure the collection contains
                // the new filename.
                string filename = GetUniqueFilename(folder, newName, newRegistration);

                if (Garvelix.Aviation.FileSystem.FileExists(filename))
                {
                    return false;
                }

                // Only the file moves. The path is replaced in place, and the model stays in the
                // same slot.
                Garvelix.Aviation.FileSystem.MoveFile(aircraftFiles[index], filename);
                aircraftFiles[index] = filename;

                // The new path may sort to a different position, so both arrays are re-sorted
                // together to keep files sorted and models paired with them.
                Array.Sort(aircraftFiles, aircraftModels);
                OnAircraftChanged(EventArgs.Empty);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Returns a unique filename to use for an aircraft name
        public static string GetUniqueFilename(string directory, string aircraftName, string aircraftRegistration)
        {
            // Numbering starts at 1 with no suffix. For name Cessna and registration G-ABCD the
            // first name tried is "Cessna G-ABCD.aircraft", then "Cessna G-ABCD (2).aircraft", and
            // so on.
            int i = 1;
            while (true)
            {
                // Determine a filename
                string aircraft = aircraftName;
                // An empty registration adds nothing, so there is no trailing space. A null
                // registration throws here.
                if (aircraftRegistration.Length > 0)
                    aircraft += " " + aircraftRegistration;
                if (i != 1)
                    aircraft += " (" + i.ToString(CultureInfo.InvariantCulture) + ")";
                aircraft += ".aircraft";
                aircraft = FileSystem.GetValidFilename(aircraft);

                // Check it doesn't exist
                string test = Path.Combine(directory, aircraft);
                if (!FileSystem.FileExists(test))
                    return test;

                // Prepare for next iteration, if any
                ++i;
            }
        }
    }
}
