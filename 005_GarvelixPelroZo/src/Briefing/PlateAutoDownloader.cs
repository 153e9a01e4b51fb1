/*
 * Feeds the idle file downloader with plate download jobs while the download strategy is
 * Automatic. Changes to the interested airfields, plate availability or filtering set a
 * pending-check flag and prompt the downloader. When the downloader fishes for work, the code
 * scans each interested airfield's plates and hands back a job for the first plate that passes
 * filtering, is free or licensed, lacks a current cached copy and has not failed before. Failed
 * plates are kept in a list carried in the fish event's State, and the job adds to that list when
 * its download throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garvelix.Aviation;
using Garvelix.PelroZo.Planning;
using Garvelix.Aviation.Managers;

namespace Garvelix.PelroZo.Briefing
{
    internal class PlateAutoDownloader
    {
        private IdleFileDownloader downloader;
        private Garvelix.PelroZo.Planning.PlanningServices planningServices;
        private PlateFileManager plateFileManager;
        private PlateFilteringOptions filteringOptions;
        private PlateDownloaderOptions options;
        private LicensingService licensing;
        /// <summary>
        /// Starts false, so fishing finds nothing until an eligibility event sets it; cleared again
        /// once a full scan finds no plate to fetch.
        /// </summary>
        private bool pendingCheck;

        public PlateAutoDownloader(IdleFileDownloader downloader,
            Garvelix.PelroZo.Planning.PlanningServices planningServices, PlateFileManager plateFileManager,
            PlateFilteringOptions filteringOptions, PlateDownloaderOptions options, LicensingService licensing)
        {
            this.downloader = downloader;
            this.planningServices = planningServices;
            this.plateFileManager = plateFileManager;
            this.filteringOptions = filteringOptions;
            this.options = options;
            this.licensing = licensing;

            downloader.FishForJobs += new EventHandler<IdleFileDownloadFishEventArgs>(OnFishForJobs);
            planningServices.InterestedAirfieldsChanged += new EventHandler(OnEligibilityChanged);
            planningServices.PlateDownloadManager.PlateAvailabilityChanged += new EventHandler(OnEligibilityChanged);
            filteringOptions.OptionsChanged += new EventHandler(OnEligibilityChanged);
            options.OptionsChanged += new EventHandler(OnOptionsChanged);
        }

        /// <summary>
        /// Sets the flag even when the strategy is not Automatic, so a scan is still owed if
        /// Automatic is chosen later.
        /// </summary>
        private void OnEligibilityChanged(object sender, EventArgs e)
        {
            pendingCheck = true;
            if (options.DownloadStrategy == PlateDownloadStrategy.Automatic)
                downloader.NotifyChange();
        }

        private void OnFishForJobs(object sender, IdleFileDownloadFishEventArgs e)
        {
            // Another handler has already supplied a job for this round, so nothing is added.
            if (e.Job != null) // already determined job
                return;
            if (options.DownloadStrategy != PlateDownloadStrategy.Automatic || !pendingCheck)
                return;

            // Reuses the failed list already in e.State, or creates one and stores it there so
            // later rounds and the job's ExecuteJob share it.
            List<AirfieldPlate> failedPlates = e.State as List<AirfieldPlate>;
            if (failedPlates == null) {
                failedPlates = new List<AirfieldPlate>();
                e.State = failedPlates;
            }

            List<Aerodrome> airfields = planningServices.GetInterestedAirfields(true);
            foreach (Aerodrome airfield in airfields) {
                AirfieldPlateResults plates = planningServices.PlateDownloadManager.FindPlates(airfield);
                if (plates == null)
                    continue;
                foreach (AirfieldPlate plate in plates.Results) {
                    // Returns on the first match, so each fishing round yields at most one plate
                    // job and the scan restarts from the first airfield next time.
                    if (ShouldDownloadPlate(plate) && !failedPlates.Contains(plate)) {
                        e.Job = new DownloadPlateJob(downloader.ConnectivityQueue, plate, plateFileManager);
                        return;
                    }
                }
            }

            // None of the plates needed to be downloaded. No point checking repeatedly.
            pendingCheck = false;
        }

        /// <summary>
        /// All three must hold. A plate with an empty ProductCode is free; otherwise a logged-in
        /// device needs a valid licence for that code. A plate whose status is OldVersionCached or
        /// NotCached still qualifies, while CurrentVersionCached does not.
        /// </summary>
        private bool ShouldDownloadPlate(AirfieldPlate plate)
        {
            if (filteringOptions.DocumentPassesFiltering(plate, this.licensing.DeviceLogin) &&
                (plate.ProductCode == Guid.Empty || (licensing.DeviceLogin != null && licensing.DeviceLogin.FindValidLicense(plate.ProductCode) != null)) &&
                (this.plateFileManager.GetPlateCacheStatus(plate) != PlateCacheStatus.CurrentVersionCached))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaves pendingCheck untouched, so switching to Automatic only causes a scan if an
        /// eligibility change is still unresolved.
        /// </summary>
        private void OnOptionsChanged(object sender, EventArgs e)
        {
            if (options.DownloadStrategy == PlateDownloadStrategy.Automatic)
                downloader.NotifyChange();
        }


        private class DownloadPlateJob : IdleJob
        {
            public DownloadPlateJob(ConnectivityQueue connectivity, AirfieldPlate plate, PlateFileManager plateFileManager)
            {
                this.Connectivity = connectivity;
                this.Plate = plate;
                this.PlateFileManager = plateFileManager;
            }

            /// <summary>
            /// Any exception from the download puts the plate on the shared failed list and skips
            /// saving, so OnFishForJobs will not offer it again while that list is in use; errors
            /// from SavePlateFile are not caught here.
            /// </summary>
            public override async Task ExecuteJob(object state)
            {
                List<AirfieldPlate> failedPlates = (List<AirfieldPlate>)state;

                PlateDownloadQuery downloadJob = new PlateDownloadQuery(Plate);
                try {
                    await downloadJob.ExecuteAsync(this.Connectivity.Connectivity, true);
                }
                catch {
                    failedPlates.Add(Plate);
                    return;
                }
                // Moves the downloaded temp file into the cache, which removes that plate's _old
                // files and raises DownloadedPlatesChanged.
                this.PlateFileManager.SavePlateFile(Plate, downloadJob.TempFile);
            }

            public ConnectivityQueue Connectivity { get; private set; }

            public AirfieldPlate Plate { get; private set; }

            public PlateFileManager PlateFileManager { get; private set; }
        }
    }
}
