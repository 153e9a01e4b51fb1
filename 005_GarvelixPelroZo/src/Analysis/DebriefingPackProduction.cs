/*
 * Holds debriefing pack settings and builds the printable pack for a saved flight log. The builder
 * reads the pack options from the environment, wraps a flight log printer in a list, and hands the
 * array to a multi-document print together with the two-per-page setting.
 */
using System.Collections.Generic;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Analysis
{
    public class DebriefingPackOptions : PrintedOutputOptions
    {
        public DebriefingPackOptions()
        {
        }

        /// <summary>
        /// Both flags default to true, so a new options object has them set until cleared.
        /// </summary>
        private bool includeChart = true;
        public bool IncludeChart
        {
            get { return includeChart; }
            set { includeChart = value; }
        }

        private bool includeVirtualRadar = true;
        public bool IncludeVirtualRadar
        {
            get { return includeVirtualRadar; }
            set { includeVirtualRadar = value; }
        }
    }

    internal static class DebriefingPackProduction
    {
        public static MultiPrintDocument CreateDebriefingPackDocument(ApplicationEnvironment environment, SavedFlightLog flightLog)
        {
            List<SkyDemonPrintDocument> documents = new List<SkyDemonPrintDocument>();

            DebriefingPackOptions options = environment.Options.DebriefingPackOptions;

            documents.Add(new FlightLogPrinter(flightLog, environment.DataManager,
                environment.Options, environment.SelectiveGeographyLoader, environment.Licensing.DeviceLogin,
                environment.TerrainTileDiskCache));

            // TwoPerPage comes from the PrintedOutputOptions base; here the array holds exactly
            // one document.
            return new MultiPrintDocument(documents.ToArray(), options.TwoPerPage);
        }
    }
}
