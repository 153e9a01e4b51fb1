/*
 * Keeps downloaded plate PDFs in one folder, each named by plate ID, so ID 4711 maps to
 * "4711.pdf", with an earlier version kept as "4711_old.pdf" and its georeferencing in
 * "4711_old.georef". Status lookups check the current file first, then the _old file. Saving a
 * current file removes that ID's _old files. Once Initialize is called, a replaced plate's current
 * or _old file is moved to the new plate's _old name, so an earlier version stays available until
 * the new one is downloaded. Saving, deleting and clearing raise DownloadedPlatesChanged, but the
 * replacement move does not.
 */
using System;
using System.IO;
using System.Globalization;

using Garvelix.Aviation;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
    internal class PlateFileManager
    {
        private string plateFolder;

        public event EventHandler DownloadedPlatesChanged;
        protected virtual void OnDownloadedPlatesChanged(EventArgs e)
        {
            if (DownloadedPlatesChanged != null)
                DownloadedPlatesChanged(this, e);
        }

        /// <summary>
        /// Creates the folder if it is missing, so later saves and moves have a target directory.
        /// </summary>
        public PlateFileManager(string plateFolder)
        {
            this.plateFolder = plateFolder;
            if (!FileSystem.DirectoryExists(plateFolder))
                FileSystem.CreateDirectory(plateFolder);
        }

        public string PlateFolder
        {
            get { return plateFolder; }
        }

        public string SavePlateFile(AirfieldPlate plate, string tempFile)
        {
            // Removes any existing current file first, so the move lands on a free name.
            string file = GetPlateFile(plate);
            if (FileSystem.FileExists(file))
                FileSystem.DeleteFile(file);
            FileSystem.MoveFile(tempFile, file);

            // The pattern "4711_old.*" matches both the old PDF and its .georef, since a current
            // copy supersedes them.
            foreach (string old in FileSystem.GetFiles(plateFolder, Path.GetFileNameWithoutExtension(file) + "_old.*"))
                FileSystem.TryDeleteFile(old);

            this.OnDownloadedPlatesChanged(EventArgs.Empty);

            return file;
        }

        public string SavePlateFile(AirfieldPlate plate, byte[] data)
        {
            string file = GetPlateFile(plate);
            // FileMode.Create truncates an existing file, so unlike the temp-file overload no
            // delete step is needed.
            using (Stream stream = new FileStream(file, FileMode.Create, FileAccess.Write))
                stream.Write(data, 0, data.Length);

            foreach (string old in FileSystem.GetFiles(plateFolder, Path.GetFileNameWithoutExtension(file) + "_old.*"))
                FileSystem.TryDeleteFile(old);

            this.OnDownloadedPlatesChanged(EventArgs.Empty);

            return file;
        }

        public bool DeletePlateFile(AirfieldPlate plate)
        {
            bool deleted = false;
            CachedPlateFile cachedPlate;
            // The status lookup finds whichever copy exists, current or _old, and only that one
            // file is deleted; the event fires only when a deletion succeeded.
            this.GetPlateCacheStatus(plate, out cachedPlate);
            if (cachedPlate != null && FileSystem.FileExists(cachedPlate.Filename) && FileSystem.TryDeleteFile(cachedPlate.Filename))
                deleted = true;
            if (deleted)
                this.OnDownloadedPlatesChanged(EventArgs.Empty);
            return deleted;
        }

        /// <summary>
        /// Checks only the current "ID.pdf" file and ignores any _old copy.
        /// </summary>
        public bool IsPlateCached2(AirfieldPlate plate)
        {
            string file = GetPlateFile(plate);
            return File.Exists(file);
        }

        public PlateCacheStatus GetPlateCacheStatus(AirfieldPlate plate)
        {
            CachedPlateFile dummy;
            return GetPlateCacheStatus(plate, out dummy);
        }

        public PlateCacheStatus GetPlateCacheStatus(AirfieldPlate plate, out CachedPlateFile cachedPlate)
        {
            cachedPlate = null;
            string file = GetPlateFile(plate);
            if (File.Exists(file)) {
                // A current copy takes its effective date and georeferenced pages from the plate's
                // own metadata, not from the disk.
                cachedPlate = new CachedPlateFile(plate, true, file, plate.EffectiveDate, plate.HasGeoReferencedPages ? plate.GeoReferencedPages : null);
                return PlateCacheStatus.CurrentVersionCached;
            }

            // Inserts "_old" before the extension, e.g. "folder/4711.pdf" becomes
            // "folder/4711_old.pdf".
            file = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "_old" + Path.GetExtension(file));
            if (File.Exists(file)) {
                cachedPlate = this.LoadOldPlateFile(plate, file);
                return PlateCacheStatus.OldVersionCached;
            }

            return PlateCacheStatus.NotCached;
        }

        private CachedPlateFile LoadOldPlateFile(AirfieldPlate plate, string file)
        {
            // The file's write time is used as its effective date; SaveCurrentPlateAsOldPlate sets
            // it to the old plate's EffectiveDate for this reason.
            DateTime effectiveDate = File.GetLastWriteTimeUtc(file);
            List<GeoReferencingInformation> geoReferencedPages = null;
            // Built from the _old PDF name, so "4711_old.pdf" pairs with "4711_old.georef".
            string georef = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".georef");
            if (FileSystem.FileExists(georef)) {
                geoReferencedPages = new List<GeoReferencingInformation>();
                try {
                    using (Stream stream = FileSystem.OpenReadStream(georef)) {
                        XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings() { IgnoreWhitespace = true });
                        // A file without the root element goes to the catch below, leaving the
                        // list empty, so HasGeoReferencedPages reports false.
                        if (!reader.ReadToFollowing("GeoReferencingInformation"))
                            throw new ArgumentException("stream");
                        AirfieldPlateContainer.ReadGeoReferencedPages(reader, geoReferencedPages);
                    }
                }
                catch {
                }
            }
            return new CachedPlateFile(plate, false, file, effectiveDate, geoReferencedPages);
        }

        public string GetPlateFile(AirfieldPlate plate)
        {
            return Path.Combine(plateFolder, GetPlateFilename(plate));
        }

        public static string GetPlateFilename(AirfieldPlate plate)
        {
            // The invariant culture keeps the file name the same whatever the device locale.
            return plate.ID.ToString(CultureInfo.InvariantCulture) + ".pdf";
        }

        public void ClearCache()
        {
            // "*.pdf" also matches _old PDFs such as "4711_old.pdf", but not .georef files; the
            // event is raised even if nothing was deleted.
            foreach (string file in FileSystem.GetFiles(plateFolder, "*.pdf"))
                FileSystem.TryDeleteFile(file);
            this.OnDownloadedPlatesChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Replacement handling is active only after this is called.
        /// </summary>
        public void Initialize(PlateDownloadManager plates)
        {
            plates.PlateReplaced += new EventHandler<AirfieldPlateReplacementEventArgs>(OnPlateReplaced);
        }

        private void OnPlateReplaced(object sender, AirfieldPlateReplacementEventArgs e)
        {
            string newReplacedFile = GetPlateFile(e.NewPlate);
            string newReplacedOldFile = Path.Combine(this.plateFolder, Path.GetFileNameWithoutExtension(newReplacedFile) + "_old" + Path.GetExtension(newReplacedFile));
            // If the new plate already has a current or _old file, it is left as is and the old
            // plate's files are not moved.
            if (FileSystem.FileExists(newReplacedFile) || FileSystem.FileExists(newReplacedOldFile))
                return; // Already have file or older file saved

            string oldReplacedFile = GetPlateFile(e.OldPlate);
            string oldReplacedOldFile = Path.Combine(this.plateFolder, Path.GetFileNameWithoutExtension(oldReplacedFile) + "_old" + Path.GetExtension(oldReplacedFile));
            // The old plate's current file is preferred; only if that is absent is its _old file
            // carried over.
            if (FileSystem.FileExists(oldReplacedFile))
                this.SaveCurrentPlateAsOldPlate(oldReplacedFile, e.OldPlate, newReplacedOldFile);
            else if (FileSystem.FileExists(oldReplacedOldFile))
                this.SaveOldPlateAsOldPlate(oldReplacedOldFile, newReplacedOldFile);
        }

        private void SaveOldPlateAsOldPlate(string oldReplacedFile, string newReplacedFile)
        {
            // Errors are ignored, and the .georef move below is still attempted even when the PDF
            // move failed.
            try {
                FileSystem.MoveFile(oldReplacedFile, newReplacedFile);
            }
            catch {
                // Ignore errors when saving old file.
            }

            string oldReplacedGeorefFile = Path.Combine(Path.GetDirectoryName(oldReplacedFile), Path.GetFileNameWithoutExtension(oldReplacedFile) + ".georef");
            if (FileSystem.FileExists(oldReplacedGeorefFile)) {
                string newReplacedGeorefFile = Path.Combine(Path.GetDirectoryName(newReplacedFile), Path.GetFileNameWithoutExtension(newReplacedFile) + ".georef");
                try {
                    FileSystem.MoveFile(oldReplacedGeorefFile, newReplacedGeorefFile);
                }
                catch {
                    // Ignore errors when saving old geo-ref file.
                }
            }
        }

        private void SaveCurrentPlateAsOldPlate(string oldCurrentFile, AirfieldPlate oldPlate, string newReplacedFile)
        {
            try {
                FileSystem.MoveFile(oldCurrentFile, newReplacedFile);
                // Stamps the plate's effective date onto the file so LoadOldPlateFile can later
                // read it back as the write time; skipped if the move throws.
                File.SetLastWriteTimeUtc(newReplacedFile, oldPlate.EffectiveDate);
            }
            catch {
                // Ignore errors when saving old file.
            }

            if (oldPlate.HasGeoReferencedPages) {
                string newReplacedGeorefFile = Path.Combine(Path.GetDirectoryName(newReplacedFile), Path.GetFileNameWithoutExtension(newReplacedFile) + ".georef");
                try {
                    // Writes a GeoReferencingInformation root element, which is what
                    // LoadOldPlateFile looks for; this runs even if the PDF move above failed.
                    using (Stream stream = FileSystem.OpenWriteStream(newReplacedGeorefFile)) {
                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.Indent = true;
                        settings.Encoding = Encoding.UTF8;
                        using (XmlWriter writer = XmlWriter.Create(stream, settings)) {
                            writer.WriteStartDocument();
                            writer.WriteStartElement("GeoReferencingInformation");
                            AirfieldPlateContainer.WriteGeoReferencedPages(writer, oldPlate.GeoReferencedPages);
                            writer.WriteEndElement();
                            writer.WriteEndDocument();
                            writer.Flush();
                        }
                    }
                }
                catch {
                    // Ignore errors when saving old geo-ref file.
                }
            }
        }
    }

    /// <summary>
    /// Describes one cached copy of a plate; Current is true for "ID.pdf" and false for the "_old"
    /// copy.
    /// </summary>
    internal class CachedPlateFile
    {
        private AirfieldPlate plate;
        private bool current;
        private string filename;
        private DateTime effectiveDate;
        private List<GeoReferencingInformation> geoReferencedPages;

        public CachedPlateFile(AirfieldPlate plate, bool current, string filename, DateTime effectiveDate, List<GeoReferencingInformation> geoReferencedPages)
        {
            this.plate = plate;
            this.current = current;
            this.filename = filename;
            this.effectiveDate = effectiveDate;
            this.geoReferencedPages = geoReferencedPages;
        }

        public AirfieldPlate Plate
        {
            get { return plate; }
        }

        public bool Current
        {
            get { return current; }
        }

        public string Filename
        {
            get { return filename; }
        }

        public DateTime EffectiveDate
        {
            get { return effectiveDate; }
        }

        public bool HasGeoReferencedPages
        {
            get { return geoReferencedPages != null && geoReferencedPages.Count > 0; }
        }

        public List<GeoReferencingInformation> GeoReferencedPages
        {
            get
            {
                // Created on first access, so callers never get null; HasGeoReferencedPages checks
                // without creating a list.
                if (geoReferencedPages == null)
                    geoReferencedPages = new List<GeoReferencingInformation>();
                return geoReferencedPages;
            }
        }
    }
}
