/*
 * A dialog that merges files from a local folder with files listed from the user's cloud storage
 * into one searchable list, and lets the user open, rename or delete them. Populate is the single
 * place the list is rebuilt: it gathers local files for every extension, filters them and the
 * cloud files by the search text, pairs a cloud file with a local file of the same name when their
 * times agree, sorts the items and fills the view. ListFiles refreshes the cloud array
 * asynchronously, and the Busy property disables the UI while a cloud job runs. The dismissed
 * flag, set on close, keeps awaited continuations from acting on a closed form. Opening ends in
 * CommitOpen, which passes the file bytes to the caller's delegate as a stream.
 */
namespace Garvelix.PelroZo.UI 
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;
    using Garvelix.PelroZo.IO;
    using Garvelix.PelroZo.Analysis;
    using Garvelix.Aviation;
    using System.Globalization;
    using System.IO;
    using System.Drawing;
    
    internal class HybridOpenScreen : Form
    {
        /// <summary>
        /// Stores what Populate and the cloud jobs read later; extensions[0] is also the pattern
        /// for the cloud listing and the extension appended on rename, so the array needs at least
        /// one entry. The optional image becomes index 0 of the image list, which every row points
        /// at.
        /// </summary>
        public HybridOpenScreen(InternetConnectivity connectivity, string directory, Image fileImage, string[] extensions, OpenFileDelegate finishDelegate)
        {
            this.connectivity = connectivity;
            this.directory = directory;
            this.extensions = extensions;
            this.finishDelegate = finishDelegate;
			// Set before InitializeComponent so the controls it creates inherit this font.
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));

            this.InitializeComponent();
            
            ImageList imageList = new ImageList();
            if (fileImage != null)
                imageList.Images.Add(fileImage);

            this.listView1.LargeImageList = imageList;
            this.listView1.SmallImageList = imageList;
        }

        /// <summary>
        /// Holds the last cloud listing; it stays null until ListFiles completes, and it stays null
        /// throughout when no connection was available at load.
        /// </summary>
        public CloudStorageFile[] CloudFiles
        {
            get
            {
                return this.cloudFiles;
            }
        }

        /// <summary>
        /// Put the dialog into Flight Log mode, displaying extra columns in the list view.
        /// </summary>
        public void ConfigureForFlightLogs()
        {
            columnLocation.Width = 70;
            listView1.Columns.Remove(columnLocation);
            listView1.Columns.Remove(columnLastModified);
            // Location and Last Modified are removed and re-added after the three new columns so
            // they come last, matching the order of the six strings Populate builds for flight
            // logs. A non-null columnDistance is what the rest of the class treats as flight-log
            // mode.
            columnDistance = new ColumnHeader { Width = 60, Text = "Distance" };
            columnAircraft = new ColumnHeader { Width = 60, Text = "Aircraft" };
            columnLogStart = new ColumnHeader { Width = 150, Text = "Log Start" };
            listView1.Columns.AddRange(new ColumnHeader[] { columnDistance, columnAircraft, columnLogStart, columnLocation, columnLastModified });
            listView1.HeaderStyle = ColumnHeaderStyle.Nonclickable;
        }

        private bool Busy
        {
            get
            {
                return this.busy;
            }

            set
            {
                // Acts only on a change. While busy, the list and OK are disabled; on clearing,
                // Delete, Rename and OK are recomputed from the current selection.
                if (value != busy)
                {
                    busy = value;
                    listView1.Enabled = !busy;
                    buttonDelete.Enabled = !busy && listView1.SelectedItems.Count == 1;
                    buttonRename.Enabled = !busy && listView1.SelectedItems.Count == 1;
                    if (busy)
                        btnOK.Enabled = false;
                    else
                        EnableOkButton();
                }
            }
        }


        /// <summary>
        /// Matches the whole name, extension included, case-insensitively in the invariant culture
        /// and returns the first hit or null. It walks cloudFiles directly, so callers check that
        /// array for null first.
        /// </summary>
        private CloudStorageFile FindExistingCloudFileWithName(string name)
        {
            foreach (CloudStorageFile file in cloudFiles)
            {
                if (StringComparer.InvariantCultureIgnoreCase.Compare(file.Name, name) == 0)
                {
                    return file;
                }
            }

            return null;
        }

        /// <summary>
        /// Completion handler for a delete job: on success only the first file named in the job is
        /// removed from the list. Busy is cleared before any error message is shown so the dialog
        /// is usable again behind it.
        /// </summary>
        private void CloudStorageDeleteFinished(CloudStorageDeleteFileJob job, CloudStorageResponseType status)
        {
            // Don't perform anything in response to the event if the form has been dismissed.                

            if (dismissed)
                return;

            // Display an error message if necessary.

            Busy = false;

            if (status != CloudStorageResponseType.OK)
            {
                string message = CloudStorageJob.GetCloudStorageErrorMessage(status);
                UserInterfaceServices.Instance.ShowErrorMessage(message);
            }
            else
            {
                DeleteFileInList(job.Files[0].Filename);
            }
        }

        private void DeleteFileInList(string filename)
        {
            List<CloudStorageFile> files = new List<CloudStorageFile>(cloudFiles);

            // Walks backwards so RemoveAt never shifts entries not yet visited; every
            // case-insensitive match is removed, not just the first.
            for (int index = files.Count - 1; index >= 0; index--)
            {
                CloudStorageFile file = files[index];
                if (StringComparer.InvariantCultureIgnoreCase.Compare(file.Name, filename) == 0)
                {
                    files.RemoveAt(index);
                }
            }

            // The array is replaced rather than edited, and Populate rebuilds the view from it.
            cloudFiles = files.ToArray();
            Populate();
        }

        private void HybridLoadScreen_Load(object sender, EventArgs e)
        {
            // Without connectivity or an available connection, no listing starts and the dialog
            // shows local files only.
            if (connectivity != null && connectivity.ConnectionMonitor.IsConnectionAvailable)
            {
                // If the listing hasn't finished within 800 ms, the tick clears Busy so the user
                // can work with local files while the request continues.
                cloudTimeoutTimer = new IndependentTimer(TimeSpan.FromMilliseconds(800.0));
                cloudTimeoutTimer.Tick += new EventHandler(OnCloudTimeoutTimerTick);
                cloudTimeoutTimer.Start();
                ListFiles();
            }

            // Runs at once with cloudFiles still null, so local files appear before the cloud
            // listing returns.
            Populate();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Set before the base call so any awaited cloud job that completes afterwards sees it
            // and returns without touching the form.
            dismissed = true;
            base.OnClosed(e);
        }

        protected string SearchText
        {
            // Trimmed, so whitespace-only input counts as empty and filters nothing.
            get { return this.textBox1.Text.Trim(); }
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            Populate();
        }

        private void OnCloudTimeoutTimerTick(object sender, EventArgs e)
        {
            // Unsubscribes and stops so the timeout acts once.
            cloudTimeoutTimer.Tick -= new EventHandler(OnCloudTimeoutTimerTick);
            cloudTimeoutTimer.Stop();            
			Busy = false;
        }

        public bool SortByLastModified
        {
            get
            {
                return this.sortByLastModified;
            }
            set
            {
                // Repopulates only on a change. In flight-log mode this setting has no effect on
                // order because Populate sorts by log start first.
                if (value != sortByLastModified)
                {
                    sortByLastModified = value;
                    Populate();
                }
            }
        }

        private void Populate()
        {
            var items = new List<HybridLoadItem>();
            var localNames = new List<string>();

            // List the existing local files.

            foreach (var extension in extensions)
            {
                // Each extension is matched with a "*" wildcard, and the results for all
                // extensions are pooled.
                localNames.AddRange(FileSystem.GetFiles(directory, "*" + extension));
            }

            foreach (string filter in localNames)
            {
                bool isMatch;

                // In the case of flight logs, the localName is going to be a full path.
                // We therefore have to extract out the filename to compare it with the
                // search string.

                string name = Path.GetFileNameWithoutExtension(filter);

                // Case-insensitive substring match on the name without extension: search text
                // "lon" keeps "London Trip" and drops "Paris".
                isMatch = this.SearchText.Length == 0 || name.IndexOf(this.SearchText, StringComparison.InvariantCultureIgnoreCase) != -1;

                if (isMatch)
                    items.Add(new ExistingLocalFileItem(filter));
            }

            // List the existing cloud files.
            if (cloudFiles != null)
            {
                foreach (CloudStorageFile file in cloudFiles)
                {
                    bool isMatch;

                    string name = Path.GetFileNameWithoutExtension(file.Name);

                    isMatch = this.SearchText.Length == 0 || name.IndexOf(this.SearchText, StringComparison.InvariantCultureIgnoreCase) != -1;

                    if (isMatch)
                    {
                        // Pairs a cloud file with a local item whose file name, extension
                        // included, matches case-insensitively.
                        ExistingLocalFileItem existingLocalFile = FindExistingLocalFileWithName(items, file.Name);
                        if (existingLocalFile != null)
                        {
                            // Counts as the same file only when the cloud time is at or after the
                            // local time and under 60 seconds later: local 10:00:00 with cloud
                            // 10:00:45 merges into one row, while cloud 10:01:00 or 09:59:59 gets
                            // its own cloud row.
                            if (file.LastModified >= existingLocalFile.LastModified &&
                                file.LastModified < existingLocalFile.LastModified.AddSeconds(60.0))
                            {
                                existingLocalFile.SetHybridDetail(file);
                            }
                            else
                            {
                                ExistingCloudFileItem item = new ExistingCloudFileItem(file);
                                items.Add(item);
                            }
                        }
                        else
                        {
                            items.Add(new ExistingCloudFileItem(file));
                        }
                    }
                }
            }

            // Record the selected item.

            int selectedIndex = listView1.SelectedIndices.Count == 1 ? listView1.SelectedIndices[0] : -1;

            // Populate the list.

            listView1.BeginUpdate();

            listView1.Items.Clear();
            // Groups are cleared as well, since flight-log mode rebuilds them from scratch on each
            // call.
            listView1.Groups.Clear();

            if (columnDistance != null)
            {
                // Flight-log mode takes priority over SortByLastModified.
                items.Sort(LogStartTimeComparer);
            }
            else if (SortByLastModified)
            {
                items.Sort(LastModifiedComparer);
            }
            else
            {
                items.Sort(AlphabeticalComparer);
            }

            // Keyed on the first day of each month so all logs from one month share a single
            // group.
            var months = new Dictionary<DateTime, ListViewGroup>();

            foreach (var item in items)
            {
                ListViewItem viewItem;
                
                if (columnDistance != null)
                {
                    // This is a flight log.

                    var flightLogStart = GetFlightLogStart(item);
                        
                    // Group by month.

                    ListViewGroup group;
                    if (!months.TryGetValue(new DateTime(flightLogStart.Year, flightLogStart.Month, 1), out group))
                    {
                        // Built with the invariant culture, so the group header is a month name
                        // and year whatever the user's locale.
                        group = new ListViewGroup(flightLogStart.ToString("MMMM yyyy", CultureInfo.InvariantCulture));
                        listView1.Groups.Add(group);
                        months[new DateTime(flightLogStart.Year, flightLogStart.Month, 1)] = group;
                    }

                    // Six strings in the column order set by ConfigureForFlightLogs; the displayed
                    // name has any 12-digit suffix removed.
                    viewItem = new ListViewItem(new string[]{ 
                        TrimFilename(Path.GetFileNameWithoutExtension(item.Filename)), 
                        FormattingOptions.Default.FormatDistance(GetFlightLogDistance(item)), 
                        GetFlightLogAircraft(item), 
                        FormattingOptions.Default.FormatDateTime(flightLogStart), 
                        item.Location, 
                        FormattingOptions.Default.FormatDateTime(item.LastModified)
                    });

                    viewItem.Group = group;
                }
                else
                {
                    // Not a flight log.

                    viewItem = new ListViewItem(new string[]{ 
                        Path.GetFileNameWithoutExtension(item.Filename), 
                        item.Location, 
                        FormattingOptions.Default.FormatDateTime(item.LastModified)
                    });
                }

                // The Tag holds the item, and the click, rename and delete handlers cast it back.
                viewItem.Tag = item;
                viewItem.ImageIndex = 0;

                listView1.Items.Add(viewItem);
            }
            
            listView1.EndUpdate();

            // Restore the selected item state.

            if (listView1.Items.Count == 1)
                selectedIndex = 0;

            // The bounds check covers a list that shrank below the remembered position.
            if (selectedIndex != -1 && selectedIndex < listView1.Items.Count)
            {
                listView1.SelectedIndices.Add(selectedIndex);
                listView1.FocusedItem = listView1.Items[selectedIndex];
                listView1.EnsureVisible(selectedIndex);
            }

            // Update other UI elements.

            listView1_SelectedIndexChanged(listView1, EventArgs.Empty);
        }

        /// <summary>
        /// Returns true when the name ends in a space followed by exactly twelve digits, giving
        /// those digits as the suffix. For example, "Trip 123456789012" has length 17: index 4 is
        /// the space and indexes 5 to 16 are digits, so the suffix is "123456789012". Char.IsDigit
        /// accepts any Unicode decimal digit.
        /// </summary>
        public static bool DoesFilenameHaveDateSuffix2(string filenameWithoutExtension, out string suffix)
        {
            string nonNullFilenameWithoutExtension = filenameWithoutExtension;

            if (nonNullFilenameWithoutExtension.Length >= 13 && nonNullFilenameWithoutExtension[nonNullFilenameWithoutExtension.Length - 13] == ' ')
            {
                var isMatch = true;

                for (var i = nonNullFilenameWithoutExtension.Length - 12; i < nonNullFilenameWithoutExtension.Length; i++)
                {
                    if (!Char.IsDigit(nonNullFilenameWithoutExtension, i))
                        isMatch = false;
                }

                if (isMatch)
                {
                    suffix = nonNullFilenameWithoutExtension.Substring(nonNullFilenameWithoutExtension.Length - 12);
                    return true;
                }
            }

            suffix = null;
            return false;
        }

        /// <summary>
        /// Removes 13 characters (the space and the twelve digits) when the suffix is present:
        /// "Trip 123456789012" becomes "Trip", and any other name is returned unchanged.
        /// </summary>
        public static string TrimFilename(string filenameWithoutExtension)
        {
            string suffix;

            // Remove the date from the end of a filename where it is in the old suffix format.

            if (DoesFilenameHaveDateSuffix2(filenameWithoutExtension, out suffix))
                filenameWithoutExtension = filenameWithoutExtension.Substring(0, filenameWithoutExtension.Length - 13);

            return filenameWithoutExtension;
        }

        /// <summary>
        /// Cloud items use the metadata the listing returned; local items read the saved log
        /// through the cache. A local item paired with a cloud file still reads the local log.
        /// </summary>
        private DateTime GetFlightLogStart(HybridLoadItem item)
        {
            ExistingCloudFileItem cloudFile = item as ExistingCloudFileItem;
            ExistingLocalFileItem localFile = item as ExistingLocalFileItem;

            CloudStorageFlightLogFile file = cloudFile != null ? cloudFile.File as CloudStorageFlightLogFile : null;

            if (file != null)
                return file.LogStartTime;
            else if (localFile != null)
            {
                var log = GetCachedFlightLog(localFile.File);
                if (log != null)
                    return log.LogStartTime;
            }

            // Fallback for items with no readable start, so they sort after every dated log in the
            // newest-first order and fall under a group for January of year 1.
            return DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
        }

        private string GetFlightLogAircraft(HybridLoadItem item)
        {
            ExistingCloudFileItem cloudFile = item as ExistingCloudFileItem;
            ExistingLocalFileItem localFile = item as ExistingLocalFileItem;

            CloudStorageFlightLogFile file = cloudFile != null ? cloudFile.File as CloudStorageFlightLogFile : null;

            if (file != null)
                return file.AircraftRegistration;
            else if (localFile != null)
            {
                var log = GetCachedFlightLog(localFile.File);
                if (log != null)
                    return log.AircraftRegistration;
            }

            // An empty registration when neither source yields a log.
            return string.Empty;
        }

        private double GetFlightLogDistance(HybridLoadItem item)
        {
            ExistingCloudFileItem cloudFile = item as ExistingCloudFileItem;
            ExistingLocalFileItem localFile = item as ExistingLocalFileItem;

            CloudStorageFlightLogFile file = cloudFile != null ? cloudFile.File as CloudStorageFlightLogFile : null;

            if (file != null)
                return file.TotalDistance;
            else if (localFile != null)
            {
                var log = GetCachedFlightLog(localFile.File);

                if (log != null)
                    return log.TotalDistance;
            }

            // A distance of 0 when neither source yields a log.
            return 0;
        }

        /// <summary>
        /// Builds the cache on first use and keys it by path. The sort comparer and the row builder
        /// call this repeatedly for the same files, so each file is parsed only once.
        /// </summary>
        private SavedFlightLog GetCachedFlightLog(string file)
        {
            if (cachedFlightLogs == null)
                cachedFlightLogs = new Dictionary<string, SavedFlightLog>();
            
            SavedFlightLog log;

            if (!cachedFlightLogs.TryGetValue(file, out log))
            {
                try
                {
                    log = FlightLogSerialization.Deserialize(file, true);
                    cachedFlightLogs[file] = log;
                }
                catch
                {
                    // Failures are cached as null so a file that can't be read isn't parsed again
                    // on each call.
                    cachedFlightLogs[file] = null;
                }
            }

            return log;
        }

        private async void btnOK_Click(object sender, EventArgs e)
        { 
            // Don't process the OK button if it was pressed less than 500 milliseconds after the list was refreshed.
            // This prevents double-clicks from opening files which have been changed in Skydemon since the hybrid
            // dialog was opened.

            if (DateTime.UtcNow <= listRefreshedTime.AddMilliseconds(500))
                return;

            // Opening needs exactly one selection; the list is single-select, so this mostly
            // rejects an empty selection.
            if (listView1.SelectedItems.Count != 1)
                return;

            HybridLoadItem selectedItem = (HybridLoadItem)this.listView1.SelectedItems[0].Tag;

            var localFile = selectedItem as ExistingLocalFileItem;
            var cloudFile = selectedItem as ExistingCloudFileItem;

            // If it is a local file, read the file contents.

            if (localFile != null)
            {
                byte[] contents;

                try
                {
                    contents = File.ReadAllBytes(localFile.File);
                }
                catch (Exception ex)
                {
                    UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                    return;
                }

                this.CommitOpen(localFile.File, contents);
            }

            // If it is a cloud file...

            if (cloudFile != null)
            {
                // Locks the UI for the download; the finally below clears Busy on every path,
                // including the early return after the dialog closes.
                this.Busy = true;

                var job = new CloudStorageGetFilesJob(CloudStorageRoot.User, new[] { cloudFile.File.Name });

                try
                {
                    await job.ExecuteAsync(this.connectivity);
					if (dismissed)
						return;
                }
                catch (Exception ex)
                {
					if (!dismissed)
						UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                    return;
                }
                finally
                {
                    this.Busy = false;
                }

                // Write the file locally if it doesn't exist or if the cloud version is newer.

                var filename = Path.Combine(this.directory, cloudFile.File.Name);

                // Writes when there is no local copy or the local copy is older. In flight-log
                // mode it always writes, replacing the local log.
                if (!File.Exists(filename) || FileSystem.GetLastModifiedUtc(filename) < cloudFile.LastModified || columnDistance != null)
                {
                    try
                    {
                        FileSystem.WriteFileContents(filename, job.DownloadedFiles[0].Contents);
                        // Copying the cloud time lets the next Populate pair this file with its
                        // cloud entry, since equal times fall within the 60-second window.
                        FileSystem.SetLastModifiedUtc(filename, cloudFile.LastModified);
                    }
                    catch
                    {
                        string message = "SkyDemon was prevented from saving the selected file to \"" + Path.GetDirectoryName(filename) + "\"." +
                            ApplicationEnvironment.NewLine + ApplicationEnvironment.NewLine + 
                            "Check your Windows security settings to ensure that nothing is preventing apps from writing " +
                            "to this folder and try again.";

                        UserInterfaceServices.Instance.ShowErrorMessage(message);
                        return;
                    }
                }

                // Passes only the cloud name, while the local branch passes a full path.
                this.CommitOpen(cloudFile.File.Name, job.DownloadedFiles[0].Contents);
            }
        }

        /// <summary>
        /// Sets the result first, then hands over a stream that the using block disposes once the
        /// delegate returns, so the delegate must read it before returning.
        /// </summary>
        private void CommitOpen(string filename, byte[] contents)
        {
            this.DialogResult = DialogResult.OK;

            using (MemoryStream memoryStream = new MemoryStream(contents))
            {
                this.finishDelegate(this, memoryStream, filename);
            }
        }

		int LogStartTimeComparer(HybridLoadItem x, HybridLoadItem y)
		{
            // Arguments are swapped so later log starts sort first.
            return this.GetFlightLogStart(y).CompareTo(this.GetFlightLogStart(x));
		}

		int AlphabeticalComparer(HybridLoadItem x, HybridLoadItem y)
		{
			// Local items are compared by the file name taken from their path and cloud items by
			// their name; any other item type fails the cast.
			var xName = x is ExistingLocalFileItem ? Path.GetFileName(((ExistingLocalFileItem)x).File) : ((ExistingCloudFileItem)x).File.Name;
			var yName = y is ExistingLocalFileItem ? Path.GetFileName(((ExistingLocalFileItem)y).File) : ((ExistingCloudFileItem)y).File.Name;

			return StringComparer.CurrentCulture.Compare(xName, yName);
		}

		int LastModifiedComparer(HybridLoadItem x, HybridLoadItem y)
		{
			var xModifiedTime = x is ExistingLocalFileItem ? ((ExistingLocalFileItem)x).LastModified : ((ExistingCloudFileItem)x).LastModified;
			var yModifiedTime = y is ExistingLocalFileItem ? ((ExistingLocalFileItem)y).LastModified : ((ExistingCloudFileItem)y).LastModified;

			// Swapped arguments give newest first.
			return yModifiedTime.CompareTo(xModifiedTime);
		}

		/// <summary>
		/// Returns the first local item whose file name matches case-insensitively, or null.
		/// </summary>
		ExistingLocalFileItem FindExistingLocalFileWithName(List<HybridLoadItem> items, string name)
		{
			foreach (var item in items)
			{
                var file = item as ExistingLocalFileItem;

                if (file != null)
                {
                    if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetFileName(file.File), name) == 0)
                        return file;
                }
            }

			return null;
		}

		void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.EnableOkButton();
            // Delete and Rename act on exactly one item.
            buttonDelete.Enabled = listView1.SelectedItems.Count == 1;
            buttonRename.Enabled = listView1.SelectedItems.Count == 1;
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Closes the dialog with Retry, which the caller can tell apart from OK and Cancel.
            DialogResult = DialogResult.Retry;
        }

        private void listView1_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Column 0 (File) sorts by name and column 2 (Last Modified) by time; other columns
            // are ignored.
            if (e.Column == 0)
                this.SortByLastModified = false;
            else if (e.Column == 2)
                this.SortByLastModified = true;
        }

        /// <summary>
        /// Lets Up and Down in the search box move the list selection. With MultiSelect off, adding
        /// an index replaces the old selection.
        /// </summary>
        private void textBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.listView1.SelectedIndices.Count > 1)
                return;

            int selectedIndex = listView1.SelectedIndices.Count == 1 ? listView1.SelectedIndices[0] : -1;

            if (e.KeyCode == Keys.Up && listView1.Items.Count > 0)
            {
                // Clamped to the list: with no selection (-1) Up gives max(min(-2, n-1), 0) = 0;
                // from row 3 it gives 2; at row 0 it stays at 0.
                selectedIndex = Math.Max(Math.Min(selectedIndex - 1, listView1.Items.Count - 1), 0);
                listView1.SelectedIndices.Add(selectedIndex);
                listView1.FocusedItem = listView1.SelectedItems[0];
                listView1.EnsureVisible(selectedIndex);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Down && listView1.Items.Count > 0)
            {
                // With no selection, Down gives 0; at the last row it stays there.
                selectedIndex = Math.Min(selectedIndex + 1, listView1.Items.Count - 1);
                listView1.SelectedIndices.Add(selectedIndex);
                listView1.FocusedItem = listView1.SelectedItems[0];
                listView1.EnsureVisible(selectedIndex);
                // Marked handled so the caret in the text box doesn't move.
                e.Handled = true;
            }
        }

        private async void listView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // The control never keeps the typed label; the row shows the new name only after
            // Populate or ListFiles rebuilds it following a successful rename.
            e.CancelEdit = true;

            var item = listView1.Items[e.Item];

            var baseItem = (HybridLoadItem)item.Tag;

            var localFileItem = baseItem as ExistingLocalFileItem;
            var cloudFileItem = baseItem as ExistingCloudFileItem;

            // A null label means the edit was cancelled without changes.
            if (e.Label == null)
                return;

            string newName = e.Label.Trim();

            if (newName.Length == 0)
            {
                e.CancelEdit = true;
                return;
            }

            if (this.columnDistance != null)
            {
                // Flight logs

                string suffix;
                // Keeps a log's numeric suffix when only the shown name was edited: a log named
                // "Trip 123456789012" is shown as "Trip", and typing "Long Trip" yields "Long Trip
                // 123456789012".
                if (DoesFilenameHaveDateSuffix2(Path.GetFileNameWithoutExtension(baseItem.Filename), out suffix))
                {
                    // Is this a change to just the human-readable portion of the log filename?

                    if (TrimFilename(Path.GetFileNameWithoutExtension(baseItem.Filename)) == item.Text)
                        newName = newName + " " + suffix;
                }
            }

            // Check for valid extensions.

            if (!IsSupportedExtension(Path.GetExtension(newName)))
                newName += extensions[0];

            // Rejects any name that FileSystem.GetValidFilename would alter, ignoring only case
            // differences.
            if (StringComparer.InvariantCultureIgnoreCase.Compare(FileSystem.GetValidFilename(newName), newName) != 0)
            {
                e.CancelEdit = true;
                return;
            }

            // For a local item this is its paired cloud file, which may be null; for a cloud item,
            // the file itself.
            CloudStorageFile file = localFileItem != null ? localFileItem.CloudFile : cloudFileItem.File;

            // The name clash is checked only in the local folder when a local file is being
            // renamed.
            if (localFileItem != null && FileSystem.FileExists(Path.Combine(this.directory, newName)))
            {
                UserInterfaceServices.Instance.ShowErrorMessage("There is an existing file with that name.");
                return;
            }

            // A clash in the cloud list is checked only when a cloud file will be renamed and a
            // listing exists.
            if (file != null && this.cloudFiles != null)
            {
                if (FindExistingCloudFileWithName(newName) != null)
                {
                    UserInterfaceServices.Instance.ShowErrorMessage("There is an existing file with that name.");
                    return;
                }
            }

            // Perform the rename.

            if (localFileItem != null)
            {
                // The local move runs first; if it fails, the method returns before the cloud
                // rename.
                var destination = Path.Combine(directory, newName);

                try
                {
                    FileSystem.MoveFile(localFileItem.File, destination);
                    Populate();
                }
                catch (Exception ex)
                {
                    UserInterfaceServices.Instance.ShowMessage(ex.Message);
                    return;
                }
            }

            if (file != null)
            {
                this.Busy = true;

                var job = new CloudStorageMoveFileJob(file.Name, newName);

                try
                {
                    await job.ExecuteAsync(this.connectivity);
					if (dismissed)
						return;
                }
                catch (Exception ex)
                {
					if (!dismissed)
						UserInterfaceServices.Instance.ShowMessage(ex.Message);
					return;
                }
                finally
                {
                    this.Busy = false;
                }

                // Relists so the renamed cloud entry and its pairing show up.
                ListFiles();
            }
        }

        /// <summary>
        /// Lists only files matching extensions[0] from the user root. The finally clears Busy and
        /// stops the timeout on every path.
        /// </summary>
        private async void ListFiles()
        {
            this.Busy = true;

            try
            {
                var request = new CloudStorageListFilesJob(CloudStorageRoot.User, string.Empty, "*" + extensions[0], true);
                cloudFiles = await request.ExecuteAsync(connectivity);
                if (dismissed)
                    return;
                this.Populate();

                // Busy is still true here unless the 800 ms timeout already released the UI. The
                // refresh time is recorded only in that case, so btnOK's 500 ms guard ignores a
                // click meant for the rows that were just replaced.
                if (!this.Busy)
                    listRefreshedTime = DateTime.UtcNow;
            }
            catch (Exception ex)
            {
                if (!dismissed)
                    UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                return;
            }
            finally
            {
				this.Busy = false;
				cloudTimeoutTimer.Stop();
			}
        }

        /// <summary>
        /// Compares case-insensitively against every entry; Path.GetExtension returns the leading
        /// dot, or an empty string when there is no extension.
        /// </summary>
        private bool IsSupportedExtension(string extension)
        {
            foreach (string supportedExtension in this.extensions)
                if (StringComparer.InvariantCultureIgnoreCase.Compare(extension, supportedExtension) == 0)
                    return true;

            return false;
        }

        private void buttonRename_Click(object sender, EventArgs e)
        {
            // Starts label editing on the single selected row; the button is enabled only when
            // exactly one row is selected.
            this.listView1.SelectedItems[0].BeginEdit();
        }

        private void listView1_KeyDown(object sender, KeyEventArgs e)
        {
            // Goes through the button so the Delete key follows the same enabled rules.
            if (e.KeyCode == Keys.Delete && buttonDelete.Enabled)
                buttonDelete.PerformClick();
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            HybridLoadItem selectedItem = (HybridLoadItem)this.listView1.SelectedItems[0].Tag;

            var localFileItem = selectedItem as ExistingLocalFileItem;
            var cloudFileItem = selectedItem as ExistingCloudFileItem;

            // Asks for confirmation first; the deletion runs only in the Yes callback.
            string message = "Are you sure you wish to delete " + (localFileItem != null ? System.IO.Path.GetFileName(localFileItem.File) : cloudFileItem.File.Name) + "?";
            UserInterfaceServices.Instance.ShowYesNo(message, delegate()
            {
                CloudStorageFile file = (localFileItem != null ? localFileItem.CloudFile : cloudFileItem.File);

                // The local file is deleted first; if that fails, the method returns before the
                // cloud copy is deleted.
                if (localFileItem != null)
                {
                    try
                    {
                        FileSystem.DeleteFile(localFileItem.File);
                        Populate();
                    }
                    catch (Exception ex)
                    {
                        UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                        return;
                    }
                }

                if (file != null)
                {
                    this.DeleteCloudFile(file);
                }
            });
        }

        /// <summary>
        /// On success, ListFiles refreshes the list and clears Busy in its finally; on failure,
        /// Busy is cleared here.
        /// </summary>
        private async void DeleteCloudFile(CloudStorageFile cloudFile)
        {
            this.Busy = true;

            var job = new CloudStorageDeleteFileJob(cloudFile.Name);

            try
            {
                await job.ExecuteAsync(this.connectivity);
                ListFiles();
            }
            catch (Exception ex)
            {
                Busy = false;
                UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
            }
        }

        private void EnableOkButton()
        {
            this.btnOK.Enabled = (listView1.SelectedItems.Count == 1);
        }

        private void listView1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The Enabled check keeps a double-click from opening while a cloud job is running.
            if (listView1.SelectedItems.Count == 1 && this.btnOK.Enabled)
                this.btnOK.PerformClick();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout. The list is single-select with label editing on; OK starts disabled;
        /// Enter and Esc map to OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HybridOpenScreen));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnLocation = new System.Windows.Forms.ColumnHeader();
            this.columnLastModified = new System.Windows.Forms.ColumnHeader();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.buttonDelete = new System.Windows.Forms.ToolStripButton();
            this.buttonRename = new System.Windows.Forms.ToolStripButton();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(398, 363);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(479, 363);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnLocation,
            this.columnLastModified});
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.LabelEdit = true;
            this.listView1.Location = new System.Drawing.Point(12, 38);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(542, 319);
            this.listView1.TabIndex = 2;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.listView1_AfterLabelEdit);
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView1_KeyDown);
            this.listView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseDoubleClick);
            // 
            // columnName
            // 
            this.columnName.Text = "File";
            this.columnName.Width = 250;
            // 
            // columnLocation
            // 
            this.columnLocation.Text = "Location";
            this.columnLocation.Width = 100;
            // 
            // columnLastModified
            // 
            this.columnLastModified.Text = "Last Modified";
            this.columnLastModified.Width = 150;
            // 
            // textBox1
            // 
            this.textBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBox1.Location = new System.Drawing.Point(75, 12);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(343, 20);
            this.textBox1.TabIndex = 1;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox1_KeyDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Search:";
            // 
            // linkLabel1
            // 
            this.linkLabel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(12, 368);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(269, 13);
            this.linkLabel1.TabIndex = 5;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "Open from a different location or with a different file type";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // toolStrip2
            // 
            this.toolStrip2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.buttonDelete,
            this.buttonRename});
            this.toolStrip2.Location = new System.Drawing.Point(427, 10);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(127, 25);
            this.toolStrip2.TabIndex = 7;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // buttonDelete
            // 
            this.buttonDelete.Enabled = false;
            this.buttonDelete.Image = ((System.Drawing.Image)(resources.GetObject("buttonDelete.Image")));
            this.buttonDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(58, 22);
            this.buttonDelete.Text = "Delete";
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonRename
            // 
            this.buttonRename.Enabled = false;
            this.buttonRename.Image = ((System.Drawing.Image)(resources.GetObject("buttonRename.Image")));
            this.buttonRename.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.buttonRename.Name = "buttonRename";
            this.buttonRename.Size = new System.Drawing.Size(66, 22);
            this.buttonRename.Text = "Rename";
            this.buttonRename.Click += new System.EventHandler(this.buttonRename_Click);
            // 
            // HybridOpenScreen
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(566, 398);
            this.Controls.Add(this.toolStrip2);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(550, 350);
            this.Name = "HybridOpenScreen";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Open File";
            this.Load += new System.EventHandler(this.HybridLoadScreen_Load);
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #region VariablesAndFields

        InternetConnectivity connectivity;
        OpenFileDelegate finishDelegate;

        string directory;
        string[] extensions;

        /// <summary>
        /// Non-null only after ConfigureForFlightLogs, which makes it the flag for flight-log mode
        /// throughout the class.
        /// </summary>
        ColumnHeader columnDistance;
        ColumnHeader columnAircraft;
        ColumnHeader columnLogStart;

        /// <summary>
        /// Parsed local logs by path; null values mark files that failed to parse.
        /// </summary>
        Dictionary<string, SavedFlightLog> cachedFlightLogs;

        /// <summary>
        /// Created only when a connection was available at load.
        /// </summary>
        IndependentTimer cloudTimeoutTimer;

        bool sortByLastModified;
        bool busy;
        /// <summary>
        /// Set once in OnClosed and checked after each await.
        /// </summary>
        bool dismissed;

        /// <summary>
        /// Starts at DateTime.MinValue, so the OK guard passes until a listing records a time.
        /// </summary>
        DateTime listRefreshedTime;

        /// <summary>
        /// Null until a cloud listing succeeds; Populate then shows local files only.
        /// </summary>
        private CloudStorageFile[] cloudFiles;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnLocation;
        private System.Windows.Forms.ColumnHeader columnLastModified;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton buttonDelete;
        private System.Windows.Forms.ToolStripButton buttonRename;

        #endregion
    }
}
