/*
 * Keeps the user's list of interested airfields and fetches airfield plate data, merging it into
 * the inherited AirfieldPlateContainer store. The constructor creates an
 * AirfieldPlateDownloadAgent and registers it with the BulletinDownloadManager. That agent reads
 * InterestedAirfields and AirfieldNeedsUpdating, then feeds its replies back through
 * AdviseNewResultsFromInternet. Separate server queries list the plate products and search plates
 * by product or by country. A static comparer orders plates by type group, then by name.
 */
namespace Garvelix.PelroZo.Briefing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;
    using Garvelix.Aviation;

    class PlateDownloadManager : AirfieldPlateContainer
    {
        private InternetConnectivity connectivity;
        private BulletinDownloadManager bulletinDownloadManager;
        private List<Aerodrome> registeredAirfields;
        private AirfieldPlateDownloadAgent agent;

        /// <summary>
        /// The agent keeps a reference back to this manager, so it is created and registered only
        /// after registeredAirfields exists.
        /// </summary>
        public PlateDownloadManager(InternetConnectivity connectivity, BulletinDownloadManager bulletinDownloadManager)
        {
            this.connectivity = connectivity;
            this.bulletinDownloadManager = bulletinDownloadManager;
            registeredAirfields = new List<Aerodrome>();

            agent = new AirfieldPlateDownloadAgent(this);
            bulletinDownloadManager.AddAgent(agent);
        }

        public static List<AirfieldPlate> SortAirfieldPlates(IEnumerable<AirfieldPlate> unsortedPlates)
        {
            List<AirfieldPlate> retv = new List<AirfieldPlate>(unsortedPlates);
            retv.Sort(SortAirfieldPlates);
            return retv;
        }

        /// <summary>
        /// Plates are compared by type group first and by name only within a group. For example, a
        /// visual approach chart (group 1) sorts before an aerodrome chart (group 3) whatever their
        /// names. string.CompareTo compares the names culture-sensitively.
        /// </summary>
        private static int SortAirfieldPlates(AirfieldPlate plate1, AirfieldPlate plate2)
        {
            int typeComparison = GetPlateTypeSortOrder(plate1.Type).CompareTo(GetPlateTypeSortOrder(plate2.Type));
            if (typeComparison != 0)
            {
                return typeComparison;
            }
            return plate1.Name.CompareTo(plate2.Name);
        }

        /// <summary>
        /// Lower numbers sort first. IAC charts and instrument supporting documents share group 0,
        /// and instrument approach charts share group 2 with supporting documents, so within those
        /// groups the names alone decide. Types not listed here, such as ObstacleSafeguarding, get
        /// 100 and sort after textual information at 99.
        /// </summary>
        private static int GetPlateTypeSortOrder(AirfieldDocumentType type)
        {
            switch (type)
            {
                case AirfieldDocumentType.IacChart:
                case AirfieldDocumentType.InstrumentSupportingDocument:
                    return 0;
                case AirfieldDocumentType.VisualApproachChart:
                    return 1;
                case AirfieldDocumentType.InstrumentApproachChart:
                case AirfieldDocumentType.SupportingDocument:
                    return 2;
                case AirfieldDocumentType.AerodromeChart:
                    return 3;
                case AirfieldDocumentType.GroundMovementChart:
                    return 4;
                case AirfieldDocumentType.TextualInformation:
                    return 99;
                default:
                    return 100;
            }
        }

        /// <summary>
        /// Occurs when the list of interested airfields changes.
        /// </summary>
        public event EventHandler EntitiesChanged;

        /// <summary>
        /// Occurs when a RequestPlateProducts query has finished, with the products or the error.
        /// </summary>
        public event EventHandler<PlateProductsEventArgs> PlateProductsArrived;

        protected virtual void OnEntitiesChanged(EventArgs e)
        {
            if (EntitiesChanged != null)
                EntitiesChanged(this, e);
        }

        protected virtual void OnPlateProductsArrived(PlateProductsEventArgs e)
        {
            if (PlateProductsArrived != null)
                PlateProductsArrived(this, e);
        }

        /// <summary>
        /// Asks the server for the list of plate products; PlateProductsArrived reports the answer.
        /// </summary>
        public async void RequestPlateProducts()
        {
            // Because this method is async void, callers cannot await it. Every outcome is turned
            // into event args and raised through PlateProductsArrived after the await. A failed
            // query that carries no exception of its own becomes an IOException holding the
            // no-connection notice.
            ServerQuery job = new ServerQuery(
                InternetConnectivity.GetUrlForApi("Plate/Products"),
                "application/x-skydemon-plateproducts");
            PlateProductsEventArgs result;
            try
            {
                ServerQueryFinishedEventArgs eventArgs = await job.ExecuteAsync(
                    connectivity,
                    runInBackground: true);
                if (!eventArgs.Success)
                    throw eventArgs.Exception ?? new IOException(Properties.LanguageStrings.NoticeNoInternetConnection);

                using (MemoryStream stream = new MemoryStream(eventArgs.DownloadedBytes))
                {
                    result = new PlateProductsEventArgs(PlateProduct.Deserialize(stream));
                }
            }
            catch (Exception ex)
            {
                result = new PlateProductsEventArgs(ex);
            }

            OnPlateProductsArrived(result);
        }

        /// <summary>
        /// The InternetConnectivity instance.
        /// </summary>
        public InternetConnectivity Connectivity
        {
            get
            {
                return connectivity;
            }
        }

        /// <summary>
        /// Exceptions thrown by the query reach the awaiting caller. A query that only reports
        /// failure is dropped in OnFinishedPlateProductsDownload. The Guid in job.Data tells that
        /// handler which product's plates to pass to TrimProductResults.
        /// </summary>
        public async Task PerformSearchByProduct(Guid productCode)
        {
            ServerQuery job = new ServerQuery(
                InternetConnectivity.GetUrlForApi("Plate/SearchByProduct/" + productCode.ToString()),
                "application/x-skydemon-plateindex");
            job.Data = productCode;
            ServerQueryFinishedEventArgs eventArgs = await job.ExecuteAsync(
                connectivity, 
                runInBackground: true);

            OnFinishedPlateProductsDownload(job, eventArgs);
        }

        /// <summary>
        /// job.Data holds the country, so the completion handler asks TrimProductResults for that
        /// country's plates before merging.
        /// </summary>
        public async Task PerformSearchByCountry(IcaoCountry country, bool includeNonAirfield)
        {
            ServerQuery job = new ServerQuery(
                InternetConnectivity.GetUrlForApi("Plate/SearchByAip/" + country.Code),
                "application/x-skydemon-plateindex");
            job.Data = country;
            ServerQueryFinishedEventArgs eventArgs = await job.ExecuteAsync(
                connectivity,
                runInBackground: true);

            OnFinishedPlateProductsDownload(job, eventArgs);
        }

        /// <summary>
        /// This is the entry point for the agent's replies. It calls the single-argument
        /// MergeResults, with no TrimProductResults step.
        /// </summary>
        public void AdviseNewResultsFromInternet(List<AirfieldPlateResults> resultsContainer)
        {
            MergeResults(resultsContainer);
        }

        /// <summary>
        /// A failed query or a payload that fails to unzip or parse returns without touching the
        /// store. The type of job.Data picks which TrimProductResults overload supplies the plates
        /// passed to MergeResults alongside the new results. When Data is neither a Guid nor a
        /// country, that list is empty.
        /// </summary>
        private void OnFinishedPlateProductsDownload(object sender, ServerQueryFinishedEventArgs e)
        {
            if (!e.Success)
                return;

            List<AirfieldPlateResults> results;
            try
            {
                results = ParseSearchResults(InternetConnectivity.UncompressDataZipFormat(e.DownloadedBytes));
            }
            catch
            {
                return;
            }

            List<AirfieldPlate> plates = new List<AirfieldPlate>();
            ServerQuery job = (ServerQuery)sender;
            if (job.Data is Guid)
            {
                Guid product = (Guid)job.Data;
                plates.AddRange(TrimProductResults(product));
            }
            if (job.Data is IcaoCountry)
            {
                IcaoCountry country = (IcaoCountry)job.Data;
                plates.AddRange(TrimProductResults(country));
            }
            MergeResults(plates, results);
        }

        private List<AirfieldPlateResults> ParseSearchResults(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return Deserialize(stream);
            }
        }

        /// <summary>
        /// Specify the airfields that are order by the user, and let the PlateDownloadManager
        /// do the rest of the updating itself.
        /// </summary>
        public void SetInterestedAirfields(IEnumerable<Aerodrome> airfields)
        {
            // Replaces the whole list and raises EntitiesChanged before any download is requested.
            // Only the stale airfields among those given are then sent to the agent.
            registeredAirfields.Clear();
            registeredAirfields.AddRange(airfields);
            OnEntitiesChanged(EventArgs.Empty);

            RequestDownloadForNecessaryAirfields(airfields);
        }

        /// <summary>
        /// An empty filtered list sends no request. Otherwise the stale airfields go to the agent's
        /// RequestImmediateUpdate.
        /// </summary>
        private void RequestDownloadForNecessaryAirfields(IEnumerable<Aerodrome> airfields)
        {
            List<Aerodrome> airfieldsToDownload = new List<Aerodrome>();
            foreach (Aerodrome airfield in airfields)
            {
                if (AirfieldNeedsUpdating(airfield))
                {
                    airfieldsToDownload.Add(airfield);
                }
            }

            if (airfieldsToDownload.Count > 0)
            {
                agent.RequestImmediateUpdate(airfieldsToDownload);
            }
        }

        /// <summary>
        /// Returns the live list rather than a copy. The agent copies it before pruning.
        /// </summary>
        public IEnumerable<Aerodrome> InterestedAirfields
        {
            get { return registeredAirfields; }
        }

        /// <summary>
        /// Adds one airfield to the interested airfields, then requests its plates if they are
        /// stale.
        /// </summary>
        public void AddEntity(Aerodrome airfield)
        {
            // A duplicate is not added and raises no event, but the staleness check and any
            // download still run.
            if (!registeredAirfields.Contains(airfield))
            {
                registeredAirfields.Add(airfield);
                OnEntitiesChanged(EventArgs.Empty);
            }

            TriggerIndividualDownload(airfield);
        }

        public void TriggerIndividualDownload(Aerodrome airfield)
        {
            RequestDownloadForNecessaryAirfields(new Aerodrome[] { airfield });
        }

        /// <summary>
        /// An airfield is stale when no plates are stored for it, or when their ValidityTime is
        /// more than 24 hours before now. For example, plates valid from 08:00 stay current until
        /// 08:00 the next day and are requested again from just after that.
        /// </summary>
        public bool AirfieldNeedsUpdating(Aerodrome airfield)
        {
            var result = FindPlates(airfield);
            if (result != null)
            {
                return result.ValidityTime < DateTime.UtcNow.AddHours(-24);
            }
            return true;
        }
    }
}
