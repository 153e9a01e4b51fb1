/*
 * Tracks geography entities through the base entity manager and keeps its own index of terrain
 * outlines by country code. The overridden add and remove hooks update that index under a private
 * lock and set or clear each terrain's Manager back-reference. GetHighestDetailTerrainType reads
 * the index under the same lock, while GetCountryCodeFromPosition scans every entity through the
 * base enumeration.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping.Managers;

namespace Garvelix.Aviation.Managers
{
    public class GeographyManager : EntityManager<GeographyEntity>
    {
        private object sync = new object();

        Dictionary<string, List<TerrainGeography>> worldViewCountries;
        Dictionary<string, List<TerrainGeography>> terrainByCountry;

        public GeographyManager(MapDataManager entityLoader)
            : base(entityLoader)
        {
            worldViewCountries = new Dictionary<string, List<TerrainGeography>>();
            terrainByCountry = new Dictionary<string, List<TerrainGeography>>();
        }

        /// <summary>
        /// Runs the base bookkeeping first, then files each TerrainGeography under its country code
        /// and creates the list on first use; other geography kinds are ignored here.
        /// </summary>
        protected override void EntitiesAdded(IReadOnlyList<GeographyEntity> entities)
        {
            base.EntitiesAdded(entities);
            lock (sync)
            {
                foreach (GeographyEntity geography in entities)
                {
                    if (!(geography is TerrainGeography terrainGeography))
                        continue;
                    
                    terrainGeography.Manager = this;
                    
                    if (!terrainByCountry.TryGetValue(terrainGeography.CountryCode, out var country))
                    {
                        country = new List<TerrainGeography>();
                        terrainByCountry[terrainGeography.CountryCode] = country;
                    }
                    // Adding the same terrain twice leaves it listed twice.
                    country.Add(terrainGeography);
                }
            }
        }

        protected override void EntitiesRemoved(IReadOnlyList<GeographyEntity> entities)
        {
            base.EntitiesRemoved(entities);
            lock (sync)
            {
                foreach (GeographyEntity geography in entities)
                {
                    if (!(geography is TerrainGeography terrainGeography))
                        continue;
                    
                    terrainGeography.Manager = null;
                    
                    // Removes one occurrence, and a country whose list becomes empty keeps its
                    // empty entry.
                    if (terrainByCountry.TryGetValue(terrainGeography.CountryCode, out var country))
                    {
                        int index = country.IndexOf(terrainGeography);
                        if (index != -1)
                            country.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// The country code of the terrain (country outline) that contains the position, or null
        /// when none does; the first containing terrain wins.
        /// </summary>
        public string GetCountryCodeFromPosition(Garvelix.Mapping.EarthPosition position)
        {
            foreach (GeographyEntity geography in this)
            {
                if (geography is TerrainGeography terrainGeography && terrainGeography.Geometry.ContainsPosition(position))
                    return terrainGeography.CountryCode;
            }
            return null;
        }

        internal TerrainGeographyType GetHighestDetailTerrainType(string countryCode)
        {
            TerrainGeographyType result = TerrainGeographyType.Unknown;

            lock (sync)
            {
                // A country with no entry yields Unknown; a null code makes the dictionary throw
                // ArgumentNullException.
                if (terrainByCountry.TryGetValue(countryCode, out var list))
                {
                    foreach (TerrainGeography geogrpahy in list)
                    {
                        // Picks the largest Type by enum value, so the detail ranking follows the
                        // declared order of TerrainGeographyType, and a country with two types
                        // returns the later-declared one.
                        if (geogrpahy.Type > result)
                            result = geogrpahy.Type;
                    }
                }
            }
            
            return result;
        }
    }
}
