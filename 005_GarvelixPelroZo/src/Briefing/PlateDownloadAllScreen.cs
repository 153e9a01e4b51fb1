/*
 * Downloads a queue of plates one at a time on a progress screen and saves each into the plate
 * cache. Plates come from one of three sources: a product search, a country-by-country search, or
 * a given list such as the one CreateForUpdate builds. OnAppeared starts the matching setup only
 * once. Every source goes through AddToQueue, which skips plates whose current version is already
 * cached. AddAndStartQueue then totals the sizes, shows progress and runs ProcessEntireQueue,
 * which updates Progress by bytes and stops on the first error or on dismissal. The static
 * InProgress flag and the Disappeared event tell other code when a run has ended.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.PelroZo.UI;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Garvelix.PelroZo.Briefing
{
    class PlateDownloadAllScreen : ProgressViewController
    {
        /// <summary>
        /// Static, so it is shared by all instances; it is set in OnAppeared and cleared in
        /// OnDisappeared.
        /// </summary>
        public static bool InProgress;

        private readonly PlateDownloadManager plateDownloadManager;
        private readonly PlateFileManager plateFileManager;
        private readonly InternetConnectivity connectivity;
        private PlateFilteringOptions plateFilteringOptions;
        /// <summary>
        /// Each instance sets exactly one of product, countries and rawPlates, and OnAppeared
        /// checks them in that order.
        /// </summary>
        private readonly PlateProduct product;
        private readonly IEnumerable<AirfieldPlate> rawPlates;
        private IcaoCountry[] countries;
        private bool includeNonAirfield;

        private bool started;
        /// <summary>
        /// Filled by AddToQueue and drained from the front by ProcessEntireQueue.
        /// </summary>
        private Queue<AirfieldPlate> queue;
        /// <summary>
        /// totalBytes is the sum of Size over the queue when it starts; downloadedBytes counts only
        /// plates already saved.
        /// </summary>
        private long downloadedBytes, totalBytes;
        /// <summary>
        /// Created in OnAppeared and cancelled and disposed in OnDisappearing; every plate download
        /// is given its token.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private PlateDownloadAllScreen(PlateDownloadManager plateDownloadManager, PlateFileManager plateFileManager, InternetConnectivity connectivity)
        {
            this.plateDownloadManager = plateDownloadManager;
            this.plateFileManager = plateFileManager;
            this.connectivity = connectivity;
            this.queue = new Queue<AirfieldPlate>();
        }

        public PlateDownloadAllScreen(PlateDownloadManager plateDownloadManager, PlateFileManager plateFileManager, InternetConnectivity connectivity, PlateProduct product) : this(plateDownloadManager, plateFileManager, connectivity)
        {
            this.product = product;
            Title = product.Name;
        }

        public PlateDownloadAllScreen(PlateDownloadManager plateDownloadManager, PlateFileManager plateFileManager, InternetConnectivity connectivity, IEnumerable<AirfieldPlate> rawPlates) : this(plateDownloadManager, plateFileManager, connectivity)
        {
            this.rawPlates = rawPlates;
            Title = Properties.LanguageStrings.WindowPlates;
        }

        public static PlateDownloadAllScreen CreateForAip(PlateDownloadManager plateDownloadManager, PlateFileManager plateFileManager, InternetConnectivity connectivity, IcaoCountry[] countries, bool includeNonAirfield, PlateFilteringOptions plateFilteringOptions)
        {
            // An empty array throws; the run needs at least one country to search.
            if (countries.Length == 0)
            {
                throw new ArgumentException();
            }
            // The private constructor leaves product and rawPlates null, so OnAppeared takes the
            // countries branch.
            PlateDownloadAllScreen screen = new PlateDownloadAllScreen(plateDownloadManager, plateFileManager, connectivity)
            {
                countries = countries,
                includeNonAirfield = includeNonAirfield,
                plateFilteringOptions = plateFilteringOptions,
                Title = Properties.LanguageStrings.ButtonDownloadAIP
            };
            return screen;
        }

        /// <summary>
        /// Re-downloads each cached plate that the index now holds in a newer version. Airfields
        /// whose cached plates are current are asked for a fresh index when theirs is stale, so a
        /// later update can find their new versions.
        /// </summary>
        public static PlateDownloadAllScreen CreateForUpdate(PlateDownloadManager plateDownloadManager, PlateFileManager plateFileManager, InternetConnectivity connectivity, AerodromeManager aerodromeManager)
        {
            List<AirfieldPlate> plates = new List<AirfieldPlate>();
            // Plates cached in an old version are queued for download. For plates cached in the
            // current version, an index download is triggered for their aerodrome. Plates with any
            // other status are skipped.
            foreach (AirfieldPlate plate in plateDownloadManager.AllPlates)
            {
                PlateCacheStatus status = plateFileManager.GetPlateCacheStatus(plate);
                if (status == PlateCacheStatus.OldVersionCached)
                {
                    plates.Add(plate);
                }
                else if (status == PlateCacheStatus.CurrentVersionCached && plate.Icao != null)
                {
                    Aerodrome aerodrome = aerodromeManager.FindByIcao(plate.Icao);
                    if (aerodrome != null)
                    {
                        plateDownloadManager.TriggerIndividualDownload(aerodrome);
                    }
                }
            }

            // The list becomes rawPlates, and AddToQueue filters it by cache status again when the
            // screen appears.
            return new PlateDownloadAllScreen(plateDownloadManager, plateFileManager, connectivity, plates);
        }

        public static IEnumerable<AirfieldPlate> GetLicensedPlatesInList(PlateDownloadManager plateDownloadManager, PlateFilteringOptions options, LicensingService licensing)
        {
            List<AirfieldPlate> list = new List<AirfieldPlate>();
            foreach (Aerodrome aerodrome in plateDownloadManager.InterestedAirfields)
            {
                AirfieldPlateResults results = plateDownloadManager.FindPlates(aerodrome);
                if (results != null)
                {
                    foreach (AirfieldPlate plate in results.Results)
                    {
                        // A plate is kept if it passes the filtering options and either has no
                        // product code (Guid.Empty) or the device login holds a valid license for
                        // its product.
                        if (options.DocumentPassesFiltering(plate, licensing.DeviceLogin) && (plate.ProductCode == Guid.Empty || licensing.DeviceLogin.FindValidLicense(plate.ProductCode) != null))
                        {
                            list.Add(plate);
                        }
                    }
                }
            }
            return list;
        }

        private async void ProcessEntireQueue()
        {
            while (queue.Count != 0)
            {
                AirfieldPlate plate = queue.Dequeue();

                // A null entry stops the loop with an exception before anything is downloaded.
                if (plate == null)
                {
                    throw new ArgumentNullException("plate");
                }

                // Integer division: a Size of 250,000 bytes gives 244, shown as "244 kb".
                string size = (plate.Size / 1024).ToString("n0") + " kb";

                // Plates from these publishers are labelled with their ICAO identifier and name;
                // all others use their original file name.
                if (plate.Publisher.ID == 1 || plate.Publisher.ID == 12 || plate.Publisher.ID == 13)
                {
                    this.Status = (plate.Icao != null ? plate.Icao.Identifier + " " : string.Empty) + plate.Name + " (" + size + ")";
                }
                else
                {
                    this.Status = plate.OriginalFilename + " (" + size + ")";
                }

                var plateDownloader = new PlateDownloadQuery(plate);
                plateDownloader.CancellationToken = cancellationTokenSource.Token;
                // Progress inside a file is reported through ReportDownloadProgress on top of the
                // bytes already finished.
                plateDownloader.DownloadProgress = new Progress<ServerDownloadProgressEventArgs>(ReportDownloadProgress);
                try
                {
                    await plateDownloader.ExecuteAsync(connectivity, true);
                }
                catch (Exception ex)
                {
                    // we might not still be visible at this point (user might have dismissed it)
                    if (!this.Dismissed)
                    {
                        ShowFinishedWithError(ex.Message);
                    }
                    return;
                }

                try
                {
                    // The downloaded temporary file goes into the plate cache; a failure ends the
                    // run with an error.
                    plateFileManager.SavePlateFile(plate, plateDownloader.TempFile);
                }
                catch (Exception ex)
                {
                    ShowFinishedWithError(ex.Message);
                    return;
                }

                // Checked after saving, so a plate whose download finished is still stored even if
                // the screen was dismissed meanwhile.
                if (Dismissed)
                {
                    // we might not still be visible at this point (user might have dismissed it)
                    return;
                }

                // Example: with totalBytes 300,000, finishing a 100,000-byte plate sets Progress
                // to about 0.333.
                downloadedBytes += plate.Size;
                Progress = (float)downloadedBytes / totalBytes;
            }

            // Reached only when the queue empties with no error and no dismissal.
            ShowFinishedWithSuccess("All Plates Downloaded");
        }

        private void ReportDownloadProgress(ServerDownloadProgressEventArgs e)
        {
            // we don't know the precise file-size, so just approximate this
            long downloaded = downloadedBytes + e.BytesDownloaded;
            // Example: with 100,000 bytes finished and 50,000 streamed of the current file,
            // 150,000 / 300,000 = 0.5. When the plate finishes, its listed Size replaces the
            // streamed count, so the bar can jump.
            Progress = (float)downloaded / totalBytes;
        }

        public override void OnAppeared()
        {
            base.OnAppeared();

            // Guards against restarting when the screen reappears, for example after another
            // screen covered it.
            if (started == false)
            {
                started = true;
                this.cancellationTokenSource = new CancellationTokenSource();

                if (product != null)
                {
                    StartProductDownload();
                }
                else if (countries != null)
                {
                    StartAipDownload();
                }
                else if (rawPlates != null)
                {
                    AddAndStartQueue(rawPlates);
                }

                // The start methods return at their first await, so this is set while the
                // downloads are still running.
                InProgress = true;
            }
        }

        private async void StartAipDownload()
        {
            // Countries are searched one after another, and each one's matches are added to the
            // queue before the next search.
            foreach (IcaoCountry country in countries)
            {
                this.Status = country.Name;
                try
                {
                    await plateDownloadManager.PerformSearchByCountry(country, includeNonAirfield);

					if (Dismissed)
					{
						return;
					}

                    List<AirfieldPlate> filteredList = new List<AirfieldPlate>();
					foreach (AirfieldPlate plate in plateDownloadManager.AllPlates)
					{
						// For a country with code "XY", the category must start with "AIP|XY" and
						// the publisher must be one of the three listed.
						bool isValidPlate = (plate.Publisher.ID == 1 || plate.Publisher.ID == 12 || plate.Publisher.ID == 13) && plate.Category.StartsWith("AIP|" + country.Code);
						bool isFreePlate = IsOtherFreePlate(country, plate);
						if ((isValidPlate || isFreePlate) && plateFilteringOptions.DocumentPassesFiltering(plate, connectivity.Licensing.DeviceLogin))
						{
							// A plate with no ICAO and a Position of long.MinValue counts as
							// non-airfield and is kept only when includeNonAirfield is set.
							if ((includeNonAirfield || plate.Icao != null || plate.Position != long.MinValue))
							{
								filteredList.Add(plate);
							}
						}
					}
                    // Only queues the plates; downloads start after every country has been
                    // searched.
                    AddToQueue(filteredList);
                }
                catch (Exception downloadEx)
                {
                    // we might not still be visible at this point (user might have dismissed it)
                    if (!this.Dismissed)
                    {
                        ShowFinishedWithError(downloadEx.Message);
                    }
                    return;
                }
            }

            // Starts the queue built up from all countries; if nothing needed downloading, success
            // is shown at once.
            AddAndStartQueue(new AirfieldPlate[0]);
        }

        private async void StartProductDownload()
        {
            try
            {
                await plateDownloadManager.PerformSearchByProduct(product.ProductCode);

				if (Dismissed)
				{
					return;
				}
			}
			catch (Exception downloadEx)
            {
                // we might not still be visible at this point (user might have dismissed it)
                if (!this.Dismissed)
                {
                    ShowFinishedWithError(downloadEx.Message);
                }
                return;
            }

			var list = new List<AirfieldPlate>();
			foreach (AirfieldPlate plate in plateDownloadManager.GetPlatesWithProductCode(product.ProductCode))
			{
				// Withdrawn plates are left out of a product download.
				if (!plate.Withdrawn)
				{
					list.Add(plate);
				}
			}

			AddAndStartQueue(list);
        }

        public override void OnDisappearing()
        {
            // Cancels any download that is running; setting the field to null keeps a second call
            // from cancelling a disposed source.
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                cancellationTokenSource = null;
            }

            base.OnDisappearing();
        }

        public override void OnDisappeared()
        {
            base.OnDisappeared();
            // Cleared whether the downloads finished, failed or were abandoned.
            InProgress = false;
            if (Disappeared != null)
            {
                Disappeared(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the screen has disappeared, whether the downloads finished or were
        /// cancelled.
        /// </summary>
        public event EventHandler Disappeared;

        private bool IsOtherFreePlate(IcaoCountry country, AirfieldPlate plate)
        {
            return false;
        }

        private void AddToQueue(IEnumerable<AirfieldPlate> plates)
        {
            foreach (AirfieldPlate plate in plates)
	        {
                // Missing and old-version plates are queued; plates already current are skipped.
                if (plateFileManager.GetPlateCacheStatus(plate) != PlateCacheStatus.CurrentVersionCached)
                {
                    queue.Enqueue(plate);
                }
	        }
        }

        private void AddAndStartQueue(IEnumerable<AirfieldPlate> plates)
        {
            // ProgressVisible marks a running queue; it is set below before processing starts, so
            // a second start throws.
            if (base.ProgressVisible)
            {
                // already have a queue processing
                throw new InvalidOperationException();
            }

            AddToQueue(plates);

            // When everything is already current, the run finishes without ever showing progress.
            if (queue.Count == 0)
            {
                ShowFinishedWithSuccess("All Plates Downloaded");
                return;
            }

            // The total covers the whole queue, including plates added earlier by AddToQueue.
            this.totalBytes = 0;
            foreach (AirfieldPlate plate in queue)
            {
                totalBytes += plate.Size;
            }
            // Appends the total size to the title, for example " (1,024 kb)".
            Title += " (" + (totalBytes / 1024).ToString("n0") + " kb)";

            base.ProgressVisible = true;

            downloadedBytes = 0;
            // Runs until its first await and then returns here; the rest of the queue continues
            // asynchronously.
            ProcessEntireQueue();
        }
    }
}
