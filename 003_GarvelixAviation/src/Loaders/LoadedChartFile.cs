using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
    /// <summary>
    /// A chart package that ChartLoader has loaded, with what it loaded from it.
    /// </summary>
    public class LoadedChartFile
    {
        private ChartFile chart;
        private List<CountryMetadata> countryMetadata = new List<CountryMetadata>();
        private List<EntityPackageBase> entityPackages = new List<EntityPackageBase>();
        private List<SceneryFile> sceneryFiles = new List<SceneryFile>();

        public LoadedChartFile(ChartFile chart)
        {
            this.chart = chart;
        }

        public ChartFile Chart { get { return chart; } }
        public List<CountryMetadata> CountryMetadata { get { return countryMetadata; } }
        public List<EntityPackageBase> EntityPackages { get { return entityPackages; } }

        /// <summary>
        /// The scenery (.SKG) files of the package, loaded on demand for the map region shown.
        /// </summary>
        public List<SceneryFile> SceneryFiles { get { return sceneryFiles; } }
    }
}
