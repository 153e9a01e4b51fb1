/*
 * Displays one airfield plate as a table row and opens it from the local cache, or downloads it
 * first. The constructor reads the plate's cache status and sets up the text, icon and optional
 * georef button. A tap or a press of the georef button goes through LaunchPlate, which checks
 * licensing, decides whether the cached copy can be used, and then either hands the file to the
 * display delegate or starts a download. The download is held in a static field shared by all
 * plate rows, so while one is running no other row starts one. The completion is moved onto the UI
 * thread, saves the file, re-reads the cache status and calls LaunchPlate again in the same mode.
 */
using System;
using System.Drawing;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using TableCell = Garvelix.PelroZo.UI.TableCell;
using SkyDemonGraphicResources = Garvelix.PelroZo.PelroZoGraphicResources;

namespace Garvelix.PelroZo.Briefing
{
    internal class PlateItem : TableViewDetailItem
    {
        static PlateItem()
        {
            // The three row colours are computed once per process: a green tint for a current
            // cached plate, an orange tint for an outdated cached plate, and the default cell
            // colour for an uncached one.
            normalBackgroundColor = TableCell.DefaultBackgroundColor;
            currentBackgroundColor = ColorUtility.InterpolateColors(ColorUtility.Green, ColorUtility.White, 0.85f).ToAndroidColor();
            oldBackgroundColor = ColorUtility.InterpolateColors(ColorUtility.Orange, ColorUtility.White, 0.75f).ToAndroidColor();
        }

        public static Android.Graphics.Bitmap GetDocumentImage(AirfieldDocumentType plateType)
        {
            // Several document types share each icon. Pdf and any type not listed here get the
            // generic document image.
            switch (plateType)
            {
                case AirfieldDocumentType.Image: // image
                case AirfieldDocumentType.VerticalProfileImage: // vert profile
                case AirfieldDocumentType.SurfaceMovementGuidanceImage: // sgc
                    return SkyDemonGraphicResources.DocumentChartImage;

                case AirfieldDocumentType.InstrumentApproachProcedure: // iapp
                case AirfieldDocumentType.RNavInstrumentApproachProcedure: // rnav iapp
                    return SkyDemonGraphicResources.DocumentApproachPlateImage;

                case AirfieldDocumentType.SpecialInformationText: // sit
                case AirfieldDocumentType.TextualInformation: // txti
                    return SkyDemonGraphicResources.DocumentTextImage;

                case AirfieldDocumentType.Pdf: // pdf
                default:
                    return SkyDemonGraphicResources.DocumentImage;
            }
        }


        /// <summary>
        /// Receives the cached file and either a chosen georeferenced page or null, where null
        /// means the whole document.
        /// </summary>
        private DisplayPlateDelegate displayPlateDelegate;
        private ApplicationEnvironment environment;
        private AirfieldPlate plate;
        /// <summary>
        /// Null when the plate has no cached copy. The rest of the class treats null as "must
        /// download".
        /// </summary>
        private CachedPlateFile cachedPlate;

        private PlateGeorefButtonBehaviour georefBehaviour;
        /// <summary>
        /// Remembers which mode the user asked for, so the relaunch after a finished download opens
        /// the plate in that same mode.
        /// </summary>
        private bool launchingGeoref = false;
        private bool tableViewHasIndex = false;
        
        /// <summary>
        /// Starts true and has no setter here, so OnWillAppear always colours the cell.
        /// </summary>
        private bool setBackgroundColor = true;

        public PlateItem(DisplayPlateDelegate displayPlateDelegate, ApplicationEnvironment environment, AirfieldPlate plate, PlateGeorefButtonBehaviour georefBehaviour, bool showImage)
            : base(plate.Name, plate.Publisher.Name)
        {
            this.displayPlateDelegate = displayPlateDelegate;
            this.environment = environment;
            this.plate = plate;
            this.georefBehaviour = georefBehaviour;

            // Fills cachedPlate before any other step, since both the georef button decision below
            // and later taps depend on it.
            environment.PlateFileManager.GetPlateCacheStatus(plate, out cachedPlate);

            SetText();

            if (showImage)
            {
                Image = GetDocumentImage(plate.Type);
            }
            else
            {
                Image = null; // Plates in bullet-list overview (e.g. airfield chart overviews in Operational Briefings briefing screen)
            }

            Clicked += OnClicked;

            bool showGeorefButton = false;

            // The button appears only under ShowWhenAvailable, and only when either the plate or
            // its cached copy has georeferenced pages. Otherwise georefButton stays null and the
            // row shows no accessory.
            if (georefBehaviour == PlateGeorefButtonBehaviour.ShowWhenAvailable)
            {
                if (plate.HasGeoReferencedPages || (cachedPlate != null && cachedPlate.HasGeoReferencedPages))
                {
                    showGeorefButton = true;
                }
            }

            if (showGeorefButton)
            {
                this.georefButton = new PlateGeorefButton(environment.Interface);
                georefButton.Click += OnGeorefButtonClick;
            }
        }

        public bool SetBackgroundColor
        {
            get { return setBackgroundColor; }
        }

        public bool TableViewHasIndex
        {
            get { return tableViewHasIndex; }
            set { tableViewHasIndex = value; }
        }



        private void SetText()
        {
            string title, subtitle;
            // GetPlateText supplies both lines, but a cleaned name stored in the plate's Tag
            // replaces the title. The subtitle is always kept.
            PlateFilteringOptions.GetPlateText(plate, environment.Licensing.DeviceLogin, out title, out subtitle);
            this.Text = title;

            // If a "clean" name is in the original plate Tag, use that instead..
            AirfieldDocumentName cleanDocumentName = plate.Tag as AirfieldDocumentName;
            if (cleanDocumentName != null)
            {
                this.Text = cleanDocumentName.CleanedName;
                
            }

            this.Detail = subtitle;
        }

        /// <summary>
        /// Static, so only one plate download can be in progress across all PlateItem instances.
        /// </summary>
        private static PlateDownloadQuery downloader;
        private ProgressDialog progressDialog;

        private static Android.Graphics.Color currentBackgroundColor, oldBackgroundColor, normalBackgroundColor;
        private PlateGeorefButton georefButton;

        private void OnGeorefButtonClick(object sender, EventArgs e)
        {
            // Forces the georef mode and anchors any page menu to the button itself rather than to
            // the whole cell.
            LaunchPlate(true, georefButton, new RectangleF(0, 0, georefButton.Width, georefButton.Height));
        }

        protected internal override void OnWillAppear()
        {
            // Only cached plates can be deleted from the row.
            this.AllowDelete = (this.cachedPlate != null);
            base.OnWillAppear();

            Cell.AccessoryView = georefButton;

            // Colour rule: cached and Current gives the green tint, cached but not Current gives
            // the orange tint, and not cached gives the default colour.
            if (SetBackgroundColor)
            {
                if (this.cachedPlate != null)
                {
                    if (this.cachedPlate.Current)
                    {
                        Cell.BackgroundColor = currentBackgroundColor;
                    }
                    else
                    {
                        Cell.BackgroundColor = oldBackgroundColor;
                    }
                }
                else
                {
                    Cell.BackgroundColor = normalBackgroundColor;
                }
            }
        }

        public AirfieldPlate Plate
        {
            get { return plate; }
        }


        private void OnClicked(object sender, EventArgs e)
        {
            // Don't launch just because the index is being displayed
            if (Cell == null)
                return;

            // Under AlwaysGeoref, a plate with no georeferenced pages still opens normally through
            // the fallback call below.
            if (georefBehaviour == PlateGeorefButtonBehaviour.AlwaysGeoref)
            {
                if (plate.HasGeoReferencedPages || (cachedPlate != null && cachedPlate.HasGeoReferencedPages))
                {
                    LaunchPlate(true, Cell, new RectangleF(0, 0, Cell.Width, Cell.Height));
                    return;
                }
            }

            LaunchPlate(false, Cell, new RectangleF(0, 0, Cell.Width, Cell.Height));

        }

        private void LaunchPlate(bool georef, View view, RectangleF justifyBounds)
        {
            // Stored before any early return, so a download started from this call will relaunch
            // in the requested mode.
            this.launchingGeoref = georef;

            // Check if plate is licensed
            // 'Standard' NavData file (with no ProductCode set, as opposed to 'Advanced' one) will not add licensing info for individual airports, so all plates for those are given an empty ProductCode. ProductCode equal to empty guid means: "Plate is not licensed".
            if (plate.ProductCode != Guid.Empty)
            {
                // When no valid licence exists, the user is offered the store page for the plate's
                // product code, and the plate is not opened.
                if (environment.Licensing.Licenses.FindValidLicense(plate.ProductCode) == null)
                {
                    string noticePlateNotLicensed = LanguageStrings.NoticePlateNotLicensed;

                    UserInterfaceServices.Instance.ShowYesNo(noticePlateNotLicensed, delegate()
                    {
                        UserInterfaceServices.Instance.OpenUrl("http://www.chart-store.example/store/productinformation.aspx?productcode=" + this.plate.ProductCode.ToString());
                    });

                    return;
                }
            }

            // Works on a local copy so that dropping an outdated file here does not clear the
            // cachedPlate field. OnWillAppear still colours the row from the field.
            CachedPlateFile cachedFile = cachedPlate;

            // Not using cached version while online -- check for a newer version
            if (cachedFile != null && !cachedFile.Current && !environment.ConnectivityQueue.Offline)
            {
                cachedFile = null;
            }

            // When a cached copy is used: a plain request shows the whole document, one
            // georeferenced page opens directly, and several pages open a menu. A georef request
            // on a copy with zero georeferenced pages shows nothing.
            if (cachedFile != null)
            {
                if (!georef)
                {
                    this.displayPlateDelegate(cachedFile, null);
                }
                else if (cachedFile.GeoReferencedPages.Count == 1)
                {
                    this.displayPlateDelegate(cachedFile, cachedFile.GeoReferencedPages[0]);
                }
                else if (cachedFile.GeoReferencedPages.Count > 1)
                {
                    ShowPageSelection(cachedFile, view, justifyBounds);
                }
            }
            else
            {
                // With no connection the user gets a message. If a download is already running for
                // any row, the tap is silently ignored.
                if (!environment.ConnectivityQueue.Connectivity.ConnectionMonitor.IsConnectionAvailable)
                {
                    UserInterfaceServices.Instance.ShowMessage(LanguageStrings.NoticeNoInternetConnection);
                    return;
                }

                if (downloader == null)
                {
                    StartDownload();
                }
            }
        }

        public void ShowPageSelection(CachedPlateFile cachedPlate, View view, RectangleF justifyBounds)
        {
            var dialog = new SimpleActionSheet(string.Empty);
            // Buttons are added in page order, so a button index is also the index into
            // GeoReferencedPages.
            foreach (var page in cachedPlate.GeoReferencedPages)
            {
                dialog.AddButton(page.GetDescription());
            }

            dialog.ButtonClicked += (s, ev) =>
            {
                // Indexes outside the page range, for example a negative index, are ignored and
                // nothing is displayed.
                if (ev.ButtonIndex >= 0 && ev.ButtonIndex < cachedPlate.GeoReferencedPages.Count)
                {
                    displayPlateDelegate(cachedPlate, cachedPlate.GeoReferencedPages[ev.ButtonIndex]);
                }
            };

            dialog.Show(environment.Interface.MainScreen, view, justifyBounds);
        }

        protected override void OnDidDisappear(TableCell cell)
        {
            // Abort downloading if the table gets swiped sideways
            if (progressDialog != null) DestroyDownloader();

            base.OnDidDisappear(cell);
        }

        private void StartDownload()
        {
            // If the view has gone away, abort
            if (Cell == null)
                return;

            // Progress runs from 0 to 100 so that OnDownloadProgressChanged can feed it a whole
            // percentage.
            progressDialog = new ProgressDialog(environment.Interface);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Horizontal);
            progressDialog.Progress = 0;
            progressDialog.Max = 100;

            progressDialog.CancelEvent += OnDialogCancelled;

            progressDialog.Show();

            downloader = new PlateDownloadQuery(plate);
            // Both events fire on a background thread, and both handlers move their work onto the
            // UI thread.
            downloader.DownloadProgressBackgroundThread += OnDownloadProgressChanged;
            downloader.FinishedBackgroundThread += OnDownloadCompleted;
            downloader.Execute(environment.InternetConnectivity);
        }

        private void OnDialogCancelled(object sender, EventArgs e)
        {
            DestroyDownloader();
        }

        private void DestroyDownloader()
        {
            if (this.progressDialog != null)
            {
                // Any exception from dismissing is swallowed, so the handler and downloader
                // cleanup below always runs.
                try
                {
                    if (this.progressDialog.IsShowing)
                        this.progressDialog.Dismiss();
                }
                catch
                {

                }

                this.progressDialog.CancelEvent -= OnDialogCancelled;
                this.progressDialog = null;
            }

            if (downloader != null)
            {
                // Handlers are detached before Cancel, so a cancelled query can no longer reach
                // this row. Setting the static field to null then lets a new download start.
                downloader.DownloadProgressBackgroundThread -= OnDownloadProgressChanged;
                downloader.FinishedBackgroundThread -= OnDownloadCompleted;
                downloader.Cancel();
                downloader = null;
            }
        }

        private void OnDownloadCompleted(object sender, ServerQueryFinishedEventArgs e)
        {
            // UI work and the static downloader are only touched on the UI thread, which keeps
            // this completion ordered with a cancel from the dialog.
            environment.RunOnUIThread(delegate()
            {
                MarshaledDownloadCompleted(e);
            });
        }

        private void MarshaledDownloadCompleted(ServerQueryFinishedEventArgs e)
        {
            // A null downloader means the download was already cancelled or torn down, so a late
            // completion is ignored.
            if (downloader == null)
                return;

            // Read before DestroyDownloader, which clears the downloader field.
            var tempFile = downloader.TempFile;

            DestroyDownloader();

            if (e.Exception != null)
            {
                // The message is filled with the exception text and the operation name.
                string message = string.Format(LanguageStrings.NoticeWebCommunicationFailure, e.Exception.Message, "Download Plate");
                UserInterfaceServices.Instance.ShowMessage(message);
                return;
            }

            // The anchor view and bounds are captured from the current cell so the relaunch can
            // place a page menu.
            var view = this.Cell;
            var bounds = new RectangleF(0, 0, this.Cell.Width, this.Cell.Height);

            try
            {
                environment.PlateFileManager.SavePlateFile(plate, tempFile);
            }
            catch (Exception ex)
            {
                UserInterfaceServices.Instance.ShowErrorMessage(ex.Message);
                return;
            }

            // Re-reading the cache status makes cachedPlate non-null once the save succeeds. The
            // LaunchPlate call below then takes the cached path instead of downloading again.
            environment.PlateFileManager.GetPlateCacheStatus(plate, out cachedPlate);
            
            LaunchPlate(launchingGeoref, view, bounds);
        }

        private void OnDownloadProgressChanged(object sender, ServerDownloadProgressEventArgs e)
        {
            // For example, 150 of a 200 byte plate gives 0.75, shown as 75. The ratio is capped at
            // 1.0, so the bar never goes past 100.
            float percentage = ((float)e.BytesDownloaded / (float)this.plate.Size);
            percentage = Math.Min(percentage, 1.0f);

            environment.RunOnUIThread(delegate()
            {
                if (progressDialog != null)
                {
                    this.progressDialog.Progress = (int)Math.Round(percentage * 100);
                }
            });
        }
    }
}
