/*
 * Builds the plate list for one country and publisher, optionally narrowed to one AIP section. The
 * constructor caches the aerodromes that have at least one plate whose category starts with "AIP|"
 * plus the country code, sorted by name. GetPlates first collects the country-level plates for the
 * publisher. Only when no section is set does it add the matching plates of each cached aerodrome.
 * The cache is built once, so plates that appear later need a new provider.
 */
using Garvelix.Aviation;
using System.Collections.Generic;


namespace Garvelix.PelroZo.Briefing
{
    internal class AipPlateProvider : PlateProviderBase
    {
        private IcaoCountry country;
        private int publisherId;
        private string section;
        private List<Aerodrome> airfields;

        public AipPlateProvider(ApplicationEnvironment environment, IcaoCountry country, int publisherId, string section)
            : base(environment)
        {
            this.country = country;
            this.publisherId = publisherId;
            this.section = section;

            this.Title = country.Name;
            this.EmptyText = "No plates were found.";

            // Environment comes from the base constructor, which has already run; the cache stays
            // fixed for this provider's life.
            CreateAirfieldCache();
        }

        public IcaoCountry Country
        {
            get
            {
                return this.country;
            }
        }

        private void CreateAirfieldCache()
        {
            this.airfields = new List<Aerodrome>();

            foreach (Aerodrome airfield in Environment.DataManager.WaypointManager.AerodromeManager)
            {
                if (DoesAirfieldHaveAipPlatesFrom(airfield, country))
                    airfields.Add(airfield);
            }

            // The name order sets the order in which GetPlates visits aerodromes and appends their
            // plates.
            this.airfields.Sort(delegate(Aerodrome s1, Aerodrome s2) { return s1.Name.CompareTo(s2.Name); });
        }

        private bool DoesAirfieldHaveAipPlatesFrom(Aerodrome airfield, IcaoCountry country)
        {
            if (airfield.IcaoEntity != null)
            {
                AirfieldPlateResults results = Environment.PlanningServices.PlateDownloadManager.FindPlates(airfield.IcaoEntity);
                if (results != null)
                {
                    foreach (AirfieldPlate plate in results.Results)
                    {
                        // One matching plate is enough, and the publisher is not checked here, so
                        // GetPlates may find nothing for a cached aerodrome.
                        if (plate.Category.StartsWith("AIP|" + country.Code))
                            return true;
                    }
                }
            }
            return false;
        }

        public override List<PlateResult> GetPlates()
        {
            List<PlateResult> plateList = new List<PlateResult>();

            // Get the general AIPs for this country and publisher.
            AirfieldPlateResults results = this.Environment.PlanningServices.PlateDownloadManager.FindPlates(country.Code);
            if (results != null && results.Results.Count != 0)
            {
                foreach (AirfieldPlate plate in results.Results)
                {
                    if (plate.Publisher.ID == this.publisherId)
                    {
                        // A null section takes every country-level plate; otherwise the text after
                        // the second '|' must equal it exactly, e.g. "AIP|EK|ENR" matches "ENR".
                        if (this.section == null || DocumentBrowser.GetAipSectionFromPlateCategory(plate.Category) == this.section)
                            plateList.Add(new PlateResult(plate));
                    }
                }
            }

            // Aerodrome plates appear only in the unsectioned view; a section such as "AD" shows
            // country-level plates alone.
            if (this.section == null)
            {
                // Get the airfield-specific AIPs for this country and publisher.
                foreach (Aerodrome airfield in this.airfields)
                {
                    AirfieldPlateResults airfieldResults = this.Environment.PlanningServices.PlateDownloadManager.FindPlates(airfield);
                    if (airfieldResults != null)
                    {
                        // Filtering a copy leaves the manager's result list untouched; walking
                        // backwards keeps RemoveAt from shifting entries not yet checked.
                        List<AirfieldPlate> plates = new List<AirfieldPlate>(airfieldResults.Results);
                        for (int i = plates.Count - 1; i >= 0; i--)
                        {
                            // Unlike the country-level loop, this one also applies the plate
                            // filtering options for the current login.
                            if (plates[i].Publisher.ID != this.publisherId || plates[i].Category.StartsWith("AIP|" + country.Code) == false || Environment.Options.PlateFilteringOptions.DocumentPassesFiltering(plates[i], Environment.Licensing.DeviceLogin) == false)
                                plates.RemoveAt(i);
                        }

                        if (plates.Count != 0)
                        {
                            foreach (AirfieldPlate plate in plates)
                                plateList.Add(new PlateResult(plate, airfield));
                        }
                    }
                }
            }

            return plateList;
        }
    }
}
