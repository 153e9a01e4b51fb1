/*
 * Tracks the current route's filename and sends opening and saving either to the native
 * .flightplan reader and writer or to a registered importer/exporter chosen by file extension.
 * Opening clears the trip, loads inside a bulk-change block and, only on success, sets the
 * filename and raises RouteLoaded; RouteLoaded and RouteCleared both reset the undo stack first.
 * Saving writes to a caller's stream, then records the filename and clears the undo modified flag;
 * SaveAsShell adds the write to disk and an optional cloud upload. Importers live in a static list
 * shared by all instances and also drive the file-dialog filter string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.PelroZo.IO;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Planning
{
    internal class DocumentManagement
    {
        public event EventHandler FilenameChanged;
        protected virtual void OnFilenameChanged(EventArgs e)
        {
            if (FilenameChanged != null)
                FilenameChanged(this, e);
        }

        public event EventHandler RouteLoaded;
        protected virtual void OnRouteLoaded(EventArgs e)
        {
            if (UndoManager != null)
                UndoManager.ResetUndoStack();

            if (RouteLoaded != null)
                RouteLoaded(this, e);
        }

        public event EventHandler RouteCleared;
        protected virtual void OnRouteCleared(EventArgs e)
        {
            if (UndoManager != null)
                UndoManager.ResetUndoStack();

            if (RouteCleared != null)
                RouteCleared(this, e);
        }

        public const string EXTENSION = ".flightplan";
        /// <summary>
        /// Shared by every instance, filled only through AddImporterExporter and searched in
        /// insertion order, so the first exporter claiming an extension wins.
        /// </summary>
        private static List<FileImportExportBase> exporters;
        static DocumentManagement()
        {
            exporters = new List<FileImportExportBase>();
        }
        private string filename = String.Empty;

        private ApplicationEnvironment environment;
        private UndoManager undoManager;

        public DocumentManagement(ApplicationEnvironment environment)
        {
            this.environment = environment;
        }

        public static void AddImporterExporter(FileImportExportBase exporter)
        {
            exporters.Add(exporter);
        }

        /// <summary>
        /// True only for a non-empty rooted path; any exception from the path check counts as
        /// false.
        /// </summary>
        public bool CanSaveWithoutParameters()
        {
            // The filename is also valid if it is relative and within the mandatory route path, but this non-rooted filename cannot be set by the user.
            try
            {
                return (Filename.Length != 0 && Path.IsPathRooted(Filename));
            }
            catch { return false; }

        }

        public UndoManager UndoManager
        {
            get
            {
                return undoManager;
            }
            set
            {
                undoManager = value;
            }
        }

        /// <summary>
        /// Clears the trip before the filename and then raises RouteCleared, which also empties the
        /// undo stack.
        /// </summary>
        public void StartAgain()
        {
            environment.Trip.Clear();
            Filename = String.Empty;
            OnRouteCleared(EventArgs.Empty);
        }

        /// <summary>
        /// Example: "route.GPX" gives "GPX", which matches an exporter listing "gpx". Returns null
        /// when no exporter matches.
        /// </summary>
        private FileImportExportBase FindExporter(string filename)
        {
            string extension = Path.GetExtension(filename);
            if (extension.StartsWith("."))              // Strip any leading period off the extension
                extension = extension.Substring(1);

            foreach (FileImportExportBase exporter in exporters)
            {
                foreach (string ext in exporter.Extensions)
                {
                    if (StringComparer.InvariantCultureIgnoreCase.Compare(ext, extension) == 0)
                        return exporter;
                }
            }

            return null;
        }

        /// <summary>
        /// Every failure returns false with the filename left empty by StartAgain; the filename and
        /// RouteLoaded follow only a successful load. EndBulkChanges runs on every path, including
        /// the early returns inside the try.
        /// </summary>
        public bool OpenRoute(string filename, Stream stream)
        {
            StartAgain();

            environment.Trip.BeginBulkChanges();

            try
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetExtension(filename), DocumentManagement.EXTENSION) == 0)
                {
                    if (!OpenSkyDemonRoute(stream))
                        return false;
                }
                else
                {
                    if (!OpenRouteWithImporter(filename, stream))
                        return false;
                }
            }
            catch
            {
                // Failed to open route. Clear the legs, which may be partially populated.
                environment.Trip.SelectedJourney.Legs.Clear();
                return false; // Failure.
            }
            finally
            {
                environment.Trip.EndBulkChanges();
            }

            Filename = filename;
            NotifyRouteImported();

            return true; // Success.
        }

        /// <summary>
        /// Loads the native format into the trip, passing the managed valid aircraft; any exception
        /// becomes false with no message shown.
        /// </summary>
        private bool OpenSkyDemonRoute(Stream stream)
        {
            try
            {
                FlightplanFile.Open(stream, environment.Trip, environment.DataManager, environment.AircraftManager.ValidAircraft, false, true);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tells the user itself about an unsupported type or an import exception and returns
        /// false; a non-empty message from a successful import is shown as a warning but still
        /// counts as success.
        /// </summary>
        private bool OpenRouteWithImporter(string filename, Stream stream)
        {
            FileImportExportBase exporter = FindExporter(filename);

            if ((exporter == null) || !exporter.CanImport)
            {
                UserInterfaceServices.Instance.ShowMessage(ApplicationEnvironment.ProductName + " does not support files of the selected type. The supplied filename was \"" + filename + "\".");
                return false;
            }
            else
            {
                try
                {
                    string message;
                    exporter.ImportFrom(filename, stream, environment.Trip.SelectedJourney, environment.DataManager, out message);
                    if (message != null && message.Length != 0)
                        UserInterfaceServices.Instance.ShowWarningMessage(message);
                }
                catch (Exception ex)
                {
                    UserInterfaceServices.Instance.ShowWarningMessage("Failed to open route: " + ex.Message);
                    return false;
                }

            }

            return true;
        }

        internal void NotifyRouteImported()
        {
            OnRouteLoaded(EventArgs.Empty);
        }

        public string GetDefaultFilenameForSaving()
        {
            // With no filename yet, a name is built from the trip's text form and made valid for
            // the file system; otherwise the current name without its directory is used.
            return Filename.Length == 0 ? FileSystem.GetValidFilename(environment.Trip.ToString(environment.DataManager.WaypointManager)) : Path.GetFileName(Filename);
        }

        /// <summary>
        /// Serializes the route into memory first, so a failed or rejected SaveRoute writes nothing
        /// to disk; the bytes go to Filename, which SaveRoute has just set to the given name.
        /// Errors are shown to the user rather than thrown.
        /// </summary>
        public async void SaveAsShell(string filename)
        {
            byte[] bytes;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    if (!this.SaveRoute(stream, filename))
                        return;

                    bytes = stream.ToArray();
                    FileSystem.WriteFileContents(Filename, bytes);
                }
            }
            catch (Exception ex)
            {
                UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                return;
            }

            ApplicationEnvironment.RegisterFeatureUseInPeriod(UsageFeature.SavedRoute);

            // Automatically save to the cloud, if successfully saved, the auto-save option is checked, and cloud connection exists.
            if (environment.Options.PlanningOptions.AutoSaveToCloud && environment.InternetConnectivity.ConnectionMonitor.IsConnectionAvailable
                && WillFileBeAutomaticallySavedToCloud(filename))
            {
                CloudStoragePutFileJob job = new CloudStoragePutFileJob(
                    Path.GetFileName(environment.DocumentManagement.Filename), bytes, FileSystem.GetLastModifiedUtc(environment.DocumentManagement.Filename));
                try
                {
                    await job.ExecuteAsync(environment.InternetConnectivity);
                }
                catch (Exception ex)
                {
                    string errorMessage = string.Format(LanguageStrings.NoticeAutomaticCloudSaveFailed, ex.Message);
                    UserInterfaceServices.Instance.ShowErrorMessage(errorMessage);
                }
            }
        }

        /// <summary>
        /// Extension and containing directory are both compared ignoring case; a file in a
        /// subfolder of the routes path does not qualify.
        /// </summary>
        public static bool WillFileBeAutomaticallySavedToCloud(string filename)
        {
            return StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetExtension(filename), DocumentManagement.EXTENSION) == 0
                && StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetDirectoryName(filename), StorageServices.Instance.RoutesPath) == 0;
        }

        public bool SaveRoute(Stream stream, string filename)
        {
            // Save file using the appropriate method.
            if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetExtension(filename), DocumentManagement.EXTENSION) == 0)
            {
                // The aircraft is embedded in the file only when it is not one of the managed
                // aircraft, matched by reference.
                bool shouldIncludeAircraft = !environment.AircraftManager.Contains(environment.Trip.Aircraft);
                FlightplanFile.Save(stream, environment.DataManager, environment.Trip, shouldIncludeAircraft);
            }
            else
            {
                if (!SaveRouteWithImporter(filename, stream))
                    return false;
            }

            // Reached only after a successful write, so a rejected export keeps the old filename
            // and modified flag.
            this.Filename = filename;

            if (UndoManager != null)
            {
                UndoManager.Modified = false;
            }

            return true;
        }

        private bool SaveRouteWithImporter(string filename, Stream stream)
        {
            FileImportExportBase exporter = FindExporter(filename);

            if (exporter == null || !exporter.CanExport)
            {
                UserInterfaceServices.Instance.ShowMessage(ApplicationEnvironment.ProductName + " does not support files of the selected type.");
                return false;
            }

            string appName = ApplicationEnvironment.ProductName + " v" + typeof(DocumentManagement).Assembly.GetName().Version.ToString();
            exporter.ExportTo(filename, stream, environment.Trip.SelectedJourney, environment.DataManager, appName);

            return true;
        }

        public string Filename
        {
            get { return filename; }
            // Null is rejected; FilenameChanged fires only when the value differs by ordinal
            // comparison.
            private set
            {
                if (value == null)
                    throw new ArgumentNullException();

                if (value != filename)
                {
                    filename = value;
                    OnFilenameChanged(EventArgs.Empty);
                }
            }
        }

        public void SetFilename(string filename)
        {
            this.Filename = filename;
        }

        public void ClearFilename()
        {
            this.Filename = String.Empty;
        }

        /// <summary>
        /// When opening, the first entry lists every readable extension, native one first. Example:
        /// with one importer named "GPX" for "gpx", opening gives "Supported
        /// Types|*.flightplan;*.gpx|&lt;product&gt; Files (*.flightplan)|*.flightplan|GPX Files
        /// (*.gpx)|*.gpx", and saving with an exporting "GPX" omits the first pair.
        /// </summary>
        public static string GetDialogFilter(bool saving)
        {
            string filter = string.Empty;

            if (!saving)
            {
                // Start off all supported files list.
                List<string> allExtensions = new List<string>();
                allExtensions.Add(EXTENSION.Substring(1));
                foreach (FileImportExportBase exporter in exporters)
                {
                    if ((saving && exporter.CanExport) || (!saving && exporter.CanImport))
                    {
                        allExtensions.AddRange(exporter.Extensions);
                    }
                }

                filter = "Supported Types|" + ConcatenateExtensions(allExtensions);
            }

            if (filter.Length != 0)
                filter += "|";
            filter += ApplicationEnvironment.ProductName + " Files (*.flightplan)|*.flightplan";

            foreach (FileImportExportBase exporter in exporters)
            {
                if ((saving && exporter.CanExport) || (!saving && exporter.CanImport))
                {
                    // The label shows only the first extension, while the pattern lists them all.
                    filter += "|" + exporter.Name + " Files (*." + exporter.Extensions[0] + ")|" + ConcatenateExtensions(exporter.Extensions);
                }
            }

            return filter;
        }

        /// <summary>
        /// Empty input gives an empty string; otherwise "*.a;*.b" with no trailing separator.
        /// </summary>
        private static string ConcatenateExtensions(IEnumerable<string> extensions)
        {
            string res = String.Empty;

            foreach (string ext in extensions)
            {
                if (res.Length != 0)
                    res += ";";
                res += "*." + ext;
            }

            return res;
        }
    }
}
