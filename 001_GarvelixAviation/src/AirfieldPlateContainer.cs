using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Globalization;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
    /// <summary>
    /// Indexes availability of working copies of aerodrome plates and other plates, and information required to
    /// keep these up to date.
    /// </summary>
    public class AirfieldPlateContainer
    {
        /// <summary>
        /// A single result object may be held in several of these dictionaries at once, depending
        /// on which keys it carries.
        /// </summary>
        private Dictionary<IcaoEntity, AirfieldPlateResults> resultsByIcao;
        private Dictionary<long, AirfieldPlateResults> resultsByPosition;
        private Dictionary<Guid, AirfieldPlateResults> resultsByProduct;
        private Dictionary<string, AirfieldPlateResults> resultsByCountry;

        // For interface performance, we provide plate lookup by ID.
        private Dictionary<int, AirfieldPlate> platesById;
        
        /// <summary>
        /// Creates an empty plate container.
        /// </summary>
        public AirfieldPlateContainer()
        {
            // Create the empty dictionaries.
            resultsByIcao = new Dictionary<IcaoEntity,AirfieldPlateResults>();
            // Position keys are EarthPosition values packed into a long via ConvertToLong.
            // long.MinValue is reserved to mean "no position".
            resultsByPosition = new Dictionary<long,AirfieldPlateResults>();
            resultsByProduct = new Dictionary<Guid,AirfieldPlateResults>();
            resultsByCountry = new Dictionary<string, AirfieldPlateResults>();
            platesById = new Dictionary<int, AirfieldPlate>();
        }
        
        /// <summary>
        /// Creates a plate container from the given sets of dictionaries.
        /// </summary>
        /// <param name="resultsByIcao">The list of search results by ICAO.</param>
        /// <param name="resultsByPosition">The list of search results by position.</param>
        /// <param name="resultsByProduct">The list of search results by product GUID.</param>
        /// <param name="resultsByCountry">The list of search results by country ISO code.</param>
        public AirfieldPlateContainer(Dictionary<IcaoEntity, AirfieldPlateResults> resultsByIcao, Dictionary<long, AirfieldPlateResults> resultsByPosition,
            Dictionary<Guid, AirfieldPlateResults> resultsByProduct, Dictionary<string, AirfieldPlateResults> resultsByCountry)
        {
            // Keep a reference to the dictionaries.
            this.resultsByIcao = resultsByIcao;
            // The caller's dictionaries are shared, not copied, so later outside changes show up
            // here. Those changes do not refresh the ID lookup.
            this.resultsByPosition = resultsByPosition;
            this.resultsByProduct = resultsByProduct;
            this.resultsByCountry = resultsByCountry;
            // This must exist before RebuildPlateIdLookup runs, which clears and refills it.
            this.platesById = new Dictionary<int, AirfieldPlate>();

            // For better manageability we create an ID lookup table.
            RebuildPlateIdLookup();
        }

        /// <summary>
        /// Fires whenever the availability of a plate changes.
        /// </summary>
        public event EventHandler PlateAvailabilityChanged;

        /// <summary>
        /// Fires whenever a plate is being replaced by another, with the same product code.
        /// </summary>
        public event EventHandler<AirfieldPlateReplacementEventArgs> PlateReplaced;

        /// <summary>
        /// Raises the PlateReplaced event.
        /// </summary>
        /// <param name="e">Event arguments containing the old and new plates.</param>
        protected virtual void OnPlateReplaced(AirfieldPlateReplacementEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the check and the call cannot leave it null.
            EventHandler<AirfieldPlateReplacementEventArgs> eh = PlateReplaced;
            if (eh != null)
            {
                eh(this, e);
            }
        }        

        /// <summary>
        /// Returns all known plates for the given product code.
        /// </summary>
        /// <param name="productCode">GUID of product in Publisher's Subscriptions.</param>
        /// <returns>Plates with the specified product code.</returns>
        public IEnumerable<AirfieldPlate> GetPlatesWithProductCode(Guid productCode)
        {
            // Loop the objects.
            foreach (AirfieldPlateResults result in resultsByIcao.Values)
            {
                // Loop the plates.
                foreach (AirfieldPlate plate in result.Results)
                {
                    // Compare the product code.
                    if (plate.ProductCode == productCode)
                    {
                        // Yield one plate of a matching product code.
                        yield return plate;
                    }
                }
            }
            
            // Loop the objects.
            foreach (AirfieldPlateResults result in resultsByPosition.Values)
            {
                // Loop the plates.
                foreach (AirfieldPlate plate in result.Results)
                {
                    // Compare the product code.
                    if (plate.ProductCode == productCode)
                    {
                        // Yield one plate of a matching product code.
                        yield return plate;
                    }
                }
            }
            
            // Entries are produced lazily, so the dictionaries must not change while the caller is
            // still enumerating. A result stored under both ICAO and position yields its plates
            // twice.
            AirfieldPlateResults productPlates;

            // Check whether we have product results for the code.
            if (resultsByProduct.TryGetValue(productCode, out productPlates))
            {
                // Loop the plates.
                foreach (AirfieldPlate plate in productPlates.Results)
                {
                    // Yield one plate of a matching product code.
                    yield return plate;
                }
            }
        }

        /// <summary>
        /// Gets a list of all plates indexed by position corresponding to entries
        /// in the master airfield database.
        /// </summary>
        public IDictionary<long, AirfieldPlateResults> PlatesByPosition
        {
            // This returns the live dictionary. Edits made through it bypass MergeResults, so the
            // ID lookup is not rebuilt and no events fire.
            get { return resultsByPosition;}
        }
        /// <summary>
        /// Gets a list of all plates indexed by ICAO code corresponding to entries
        /// in the master airfield database.
        /// </summary>
        public IDictionary<IcaoEntity, AirfieldPlateResults> PlatesByIcao
        {
            get { return resultsByIcao;}
        }
        /// <summary>
        /// Gets a list of all plates indexed by product code corresponding to country-level
        /// document codes.
        /// </summary>
        public IDictionary<Guid, AirfieldPlateResults> PlatesByProduct
        {
            get { return resultsByProduct; }
        }

        /// <summary>
        /// Gets a list of all plates indexed by country ISO codes,
        /// corresponding to sole country-level documents.
        /// </summary>
        public IDictionary<string, AirfieldPlateResults> PlatesByCountry
        {
            get { return resultsByCountry; }
        }

        /// <summary>
        /// Gets all plates.
        /// </summary>
        public IEnumerable<AirfieldPlate> AllPlates
        {
            // Enumeration is lazy and reads the live dictionaries. Changing the container mid-loop
            // throws, and a result held under several keys is yielded more than once.
            get
            {
                // Loop through the ICAO admin areas.
                foreach (AirfieldPlateResults areaResults in this.resultsByIcao.Values)
                    // Loop through the pairs in this admin area.
                    foreach (AirfieldPlate plate in areaResults.Results)
                        // Return the plate.
                        yield return plate;

                // Loop through the positions.
                foreach (AirfieldPlateResults positionResults in this.resultsByPosition.Values)
                    // Loop through the plates at this position.
                    foreach (AirfieldPlate plate in positionResults.Results)
                        // Return the plate.
                        yield return plate;

                // Loop through the products.
                foreach (AirfieldPlateResults countryResults in this.resultsByProduct.Values)
                    // Loop through the plates of this product.
                    foreach (AirfieldPlate plate in countryResults.Results)
                        // Return the plate.
                        yield return plate;

                // Loop through the countries.
                foreach (AirfieldPlateResults countryResults in this.resultsByCountry.Values)
                    // Loop through the plates of this country.
                    foreach (AirfieldPlate plate in countryResults.Results)
                        // Return the plate.
                        yield return plate;
            }
        }

        /// <summary>
        /// Fires the PlateAvailabilityChanged event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnPlateAvailabilityChanged(EventArgs e)
        {
            // The handler is copied first here too, for the same reason as in OnPlateReplaced.
            EventHandler eh = PlateAvailabilityChanged;
            if (eh != null)
            {
                eh(this, e);
            }
        }

        /// <summary>
        /// Extracts all plates from the internal containers relating to the given country, so they can be removed.
        /// </summary>
        /// <param name="country">ISO Country Code</param>
        /// <returns>All the plates found in the given country.</returns>
        protected List<AirfieldPlate> TrimProductResults(IcaoCountry country)
        {
            // Keys are collected first and removed afterwards, because removing from a dictionary
            // during its own foreach throws InvalidOperationException.
            List<AirfieldPlate> removedPlates = new List<AirfieldPlate>();

            // First check if there is sole country-level list.
            if (resultsByCountry.ContainsKey(country.Code))
            {
                // We found it.
                removedPlates.AddRange(resultsByCountry[country.Code].Results);

                // Remove it.
                resultsByCountry.Remove(country.Code);
            }

            // This list is reused for the second pass after being cleared.
            List<IcaoEntity> toRemove = new List<IcaoEntity>();

            // Loop through the international entity codes.
            foreach (IcaoEntity icao in resultsByIcao.Keys)
            {
                // Check if the code starts with the country code.
                if (icao.Identifier.StartsWith(country.Code))
                {
                    // Remember to remove that category.
                    removedPlates.AddRange(resultsByIcao[icao].Results);
                    // StartsWith without a comparison argument is culture-sensitive. The match is
                    // on the leading characters of the identifier, not on an exact country field.
                    toRemove.Add(icao);
                }
            }

            // Remove all the categories in the relevant country.
            foreach (IcaoEntity icao in toRemove)
            {
                // Remove the category from the dictionary.
                resultsByIcao.Remove(icao);
            }

            // Empty the list.
            toRemove.Clear();

            // Loop through the international entity codes.
            foreach (IcaoEntity icao in resultsByIcao.Keys)
            {
                // Loop through all AD 2.x foldouts and country-specific national publications.
                foreach (AirfieldPlate plate in resultsByIcao[icao].Results)
                {
                    // Check the entity.
                    if (plate.Publisher.ID == 1 || plate.Publisher.ID == 12 || plate.Publisher.ID == 13)
                    {
                        // Check if the country code appears.
                        if (plate.OriginalFilename.StartsWith(country.Code + "_", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Remember this category for removal.
                            toRemove.Add(icao);
                            removedPlates.AddRange(resultsByIcao[icao].Results);
                            // One matching plate marks the whole entry, and the break stops the
                            // same key from being queued twice.
                            break;
                        }
                    }
                }
            }

            // Remove all the categories.
            foreach (IcaoEntity icao in toRemove)
            {
                // Remove the category from the dictionary.
                resultsByIcao.Remove(icao);
            }

            // Plates removed in the second pass are also added to this list.
            return removedPlates;
        }

        /// <summary>
        /// Extracts all plates from the internal containers relating to the given product GUID, so they can be removed.
        /// </summary>
        /// <param name="productGuid">GUID of the product.</param>
        /// <returns>All the plates found with given product GUID.</returns>
        protected List<AirfieldPlate> TrimProductResults(Guid productGuid )
        {
            // Product-level entries are removed whole. ICAO and position entries lose only their
            // matching plates, and are dropped once they become empty.
            List<AirfieldPlate> removedPlates = new List<AirfieldPlate>();

            // First check if there is a product-level list.
            if (resultsByProduct.ContainsKey(productGuid))
            {
                // We found it.
                removedPlates.AddRange(resultsByProduct[productGuid].Results);

                // Remove it.
                resultsByProduct.Remove(productGuid);
            }

            //create list of removed keys
            List<IcaoEntity> removedKeys = new List<IcaoEntity>();

            // Loop through the international entity codes.
            foreach (var admin in resultsByIcao)
            {
                //remove all matching
                for (int i = admin.Value.Results.Count-1; i >= 0; i--)
                {
                    //equal?
                    if (admin.Value.Results[i].ProductCode == productGuid)
                    {
                        //remove it
                        removedPlates.Add(admin.Value.Results[i]);
                        // The loop walks backwards so RemoveAt does not shift plates that are
                        // still to be visited. Changing the inner list is allowed here because the
                        // dictionary itself is not modified during the foreach.
                        admin.Value.Results.RemoveAt(i);
                    }
                }

                //admin empty?
                if (admin.Value.Results.Count == 0)
                {
                    //add to removed list
                    removedKeys.Add(admin.Key);
                }
            }


            //remove empty admin areas
            foreach (var key in removedKeys)
            {
                //remove
                resultsByIcao.Remove(key);
            }

            
            //create removed keys collection
            var rkw = new List<long>();

            //remove all results with productcode
            foreach (var admin in resultsByPosition)
            {

                //remove all matching
                for (int i = admin.Value.Results.Count - 1; i >= 0; i--)
                {
                    //equal?
                    if (admin.Value.Results[i].ProductCode == productGuid)
                    {
                        //remove it
                        removedPlates.Add(admin.Value.Results[i]);
                        // This uses the same backwards removal as for ICAO entries. Empty position
                        // entries are removed only after the loop, since a dictionary cannot
                        // change while it is being enumerated.
                        admin.Value.Results.RemoveAt(i);
                    }
                }

                //admin empty?
                if (admin.Value.Results.Count == 0)
                {
                    //add to removed list
                    rkw.Add(admin.Key);
                }
            }

            //remove empty admin areas
            foreach (var key in rkw)

            {
                //remove
                resultsByPosition.Remove(key);
            }

            return removedPlates;
        }

        /// <summary>
        /// Merges the given search results into those already existing in the cache.
        /// </summary>
        /// <remarks>
        /// Existing results are overwritten.
        /// </remarks>
        /// <param name="results">A collection of results that define plate collections given the search criteria (ICAO, position, product code).</param>
        public void MergeResults(IEnumerable<AirfieldPlateResults> results)
        {
            // No replaced-plate list means no PlateReplaced events are raised, only
            // PlateAvailabilityChanged.
            this.MergeResults(null, results);
        }
        
        /// <summary>
        /// Merges the given search results into those already existing in the cache.
        /// </summary>
        /// <remarks>
        /// Existing results are overwritten.
        /// </remarks>
        /// <param name="replacedPlates">A reference to a list that will contain any airfield plate that was replaced while merging the results into this container.</param>
        /// <param name="results">A collection of results that define plate collections given the search criteria (ICAO, position, product code).</param>
        public void MergeResults(List<AirfieldPlate> replacedPlates, IEnumerable<AirfieldPlateResults> results)
        {
            // Each result is indexed under every key it carries, so one object can sit in several
            // dictionaries. A later result with the same key replaces the earlier one. When
            // replacedPlates is given, results is enumerated twice, so it must yield the same
            // sequence both times.
            foreach (AirfieldPlateResults result in results)
            {
                // Check for ICAO lookups.
                if (result.Icao != null)
                {
                    // Check whether we'll need to remove any plates.
                    if (null != replacedPlates && this.resultsByIcao.ContainsKey(result.Icao))
                    {
                        // Add all previous values.
                        replacedPlates.AddRange(this.resultsByIcao[result.Icao].Results);
                    }

                    // Add the entry to the ICAO code dictionary.
                    resultsByIcao[result.Icao] = result;
                }

                // Check for positioning.
                if (result.Position != long.MinValue)
                {
                    // Check whether we'll need to remove any plates.
                    if (null != replacedPlates && this.resultsByPosition.ContainsKey(result.Position))
                    {
                        // Add all previous values.
                        replacedPlates.AddRange( this.resultsByPosition[result.Position].Results );
                    }

                    // Add the entry to the positions dictionary.
                    resultsByPosition[result.Position] = result;

                    // Purge spurious lookups.
                    PurgePositionResultsNearPosition(result.Position);
                }

                // Check for product code lookups.
                if (result.ProductCode != Guid.Empty)
                {
                    // Check whether we'll need to remove any plates.
                    if (null != replacedPlates && this.resultsByProduct.ContainsKey(result.ProductCode))
                    {
                        // Add all previous values.
                        replacedPlates.AddRange(this.resultsByProduct[result.ProductCode].Results);
                    }

                    // Add the entry to the products dictionary.
                    resultsByProduct[result.ProductCode] = result;
                }

                // Check for country results.
                if (result.CountryCode != null)
                {
                    // Check whether we'll need to remove any plates.
                    if (null != replacedPlates && this.resultsByCountry.ContainsKey(result.CountryCode))
                    {
                        // Add all previous values.
                        replacedPlates.AddRange(this.resultsByCountry[result.CountryCode].Results);
                    }

                    // Add the entry to the countries dictionary.
                    this.resultsByCountry[result.CountryCode] = result;
                }
            }

            // Recreate the ID lookup table to reflect the new changes.
            RebuildPlateIdLookup();

            // Check whether the list of replaced plates was passed.
            if (null != replacedPlates)
            {
                // Loop through the new results again.
                foreach (AirfieldPlateResults result in results)
                {
                    // Loop the new plates.
                    foreach (AirfieldPlate plate in result.Results)
                    {
                        // Try to find an old plate.
                        AirfieldPlate oldPlate = FindOldPlate(replacedPlates, plate.Publisher.ID, plate.OriginalFilename, plate.ID);

                        // Did we find an old plate?
                        if (null != oldPlate)
                        {
                            // Raise the replacement event.
                            OnPlateReplaced(new AirfieldPlateReplacementEventArgs(oldPlate, plate));
                        }
                    }
                }
            }

            // Fire the event to indicate that new results are available.
            OnPlateAvailabilityChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Regenerates the internal dictionary that aids in fast plate lookup by unique plate ID.
        /// </summary>
        private void RebuildPlateIdLookup()
        {
            // Empty the dictionary.
            platesById.Clear();

            // Loop through all result collections.
            foreach (var enumerable in new IEnumerable<AirfieldPlateResults>[] { resultsByCountry.Values, resultsByIcao.Values, resultsByPosition.Values, resultsByProduct.Values })
            {
                // The dictionaries are visited in the order country, ICAO, position, product. If
                // one ID appears in more than one place, the later dictionary's plate wins the
                // lookup.
                foreach (AirfieldPlateResults result in enumerable)
                {
                    // Loop through the plates.
                    foreach (AirfieldPlate plate in result.Results)
                    {
                        // Add the plate.
                        this.platesById[plate.ID] = plate;
                    }
                }
            }
        }

        /// <summary>
        /// Finds a plate within a list that is not identical to the given plate,
        /// but has a different file with the same publisher and original filename.
        /// </summary>
        /// <param name="plates">A collection of airfield plates to browse.</param>
        /// <param name="publisherId">The publisher of the old plate.</param>
        /// <param name="originalFilename">The original filename of the old plate.</param>
        /// <param name="newPlateId">The unique plate ID of the new plate.</param>
        /// <returns>A reference to the plate that is the old version of the given plate.</returns>
        private AirfieldPlate FindOldPlate(List<AirfieldPlate> plates, int publisherId, string originalFilename, int newPlateId)
        {
            // Loop the plates.
            foreach (AirfieldPlate plate in plates)
            {
                // Check for the same publisher.
                if (plate.Publisher.ID == publisherId &&
                    // Check for the same filename.
                    plate.OriginalFilename == originalFilename &&
                    // Check that this is not the same plate.
                    plate.ID != newPlateId)
                {
                    // Return the old plate reference.
                    return plate;
                }
            }

            // Nothing found.
            return null;
        }

        /// <summary>
        /// Removes position based results that are close to the given position.
        /// </summary>
        /// <param name="positionLong">Position as a long integer.</param>
        private void PurgePositionResultsNearPosition(long positionLong)
        {
            // Convert the input.
            EarthPosition position = EarthPosition.ConvertFromLong(positionLong);

            // Create a container for removed keys.
            List<long> removedKeys = new List<long>();

            // Check nearby positions.
            foreach (long key in resultsByPosition.Keys)
            {
                // Convert the key.
                EarthPosition keyPosition = EarthPosition.ConvertFromLong(key);

                // Within bounds?
                if (key != positionLong && Math.Abs(keyPosition.LatitudeInDegrees - position.LatitudeInDegrees) < 0.1 &&
                    Math.Abs(keyPosition.LongitudeInDegrees - position.LongitudeInDegrees) < 0.1 &&
                    GreatCircle.CalculateDistance(keyPosition, position) <= 0.5)
                {
                    // Remove this one.
                    removedKeys.Add(key);
                }
            }

            // Remove results for those positions.
            foreach (long key in removedKeys)
            {
                // Remove the results dictionary.
                resultsByPosition.Remove(key);
            }
        }

        /// <summary>
        /// Finds a plate by unique ID.
        /// </summary>
        /// <param name="id">The unique ID of the plate to return.</param>
        /// <returns>An AirfieldPlate object with the provided unique ID.</returns>
        public AirfieldPlate FindPlate(int id)
        {
            // The lookup is only as current as the last rebuild, which happens in the loading
            // constructor and in MergeResults.
            AirfieldPlate plate;

            // Attempt looking up the plate.
            if (this.platesById.TryGetValue(id, out plate))
            {
                // Return the plate.
                return plate;
            }

            // Not found.
            return null;
        }

        /// <summary>
        /// Finds plate results by product code.
        /// </summary>
        /// <param name="productCode">The product code of the collection to return.</param>
        /// <returns>An AirfieldPlateResults object with the provided criteria.</returns>
        public AirfieldPlateResults FindPlates(Guid productCode)
        {
            AirfieldPlateResults resultSet;

            // Attempt looking up the entry.
            if (this.resultsByProduct.TryGetValue(productCode, out resultSet))
            {
                // Return the result set.
                return resultSet;
            }

            // Not found.
            return null;
        }

        /// <summary>
        /// Finds plate results by country code.
        /// </summary>
        /// <param name="countryCode">The country ISO code of the collection to return.</param>
        /// <returns>An AirfieldPlateResults object with the provided criteria.</returns>
        public AirfieldPlateResults FindPlates(String countryCode)
        {
            AirfieldPlateResults resultSet;

            // Attempt looking up the entry.
            if (this.resultsByCountry.TryGetValue(countryCode, out resultSet))
            {
                // Return the result set.
                return resultSet;
            }

            // Not found.
            return null;
        }

        /// <summary>
        /// Finds plate results by ICAO code.
        /// </summary>
        /// <param name="icao">ICAO code of given aerodrome or administrative region.</param>
        /// <returns>An AirfieldPlateResults object with the provided criteria.</returns>
        public AirfieldPlateResults FindPlates(IcaoEntity icao)
        {
            AirfieldPlateResults resultSet;

            // Attempt looking up the entry.
            if (this.resultsByIcao.TryGetValue(icao, out resultSet))
            {
                // Return the result set.
                return resultSet;
            }

            // Not found.
            return null;
        }

        /// <summary>
        /// Finds plate results by exact position.
        /// </summary>
        /// <param name="position">Earth position of given aerodrome or administrative region.</param>
        /// <returns>An AirfieldPlateResults object with the provided criteria.</returns>
        public AirfieldPlateResults FindPlates(EarthPosition position)
        {
            // Only an exact match of the long encoding is found here; there is no proximity
            // search.
            AirfieldPlateResults resultSet;

            // Attempt looking up the entry.
            if (this.resultsByPosition.TryGetValue(EarthPosition.ConvertToLong(position), out resultSet))
            {
                // Return the result set.
                return resultSet;
            }

            // Not found.
            return null;
        }

        /// <summary>
        /// Finds plate results by airfield, either using ICAO code or position.
        /// </summary>
        /// <param name="airfield">Aerodrome.</param>
        /// <returns>An AirfieldPlateResults object with the provided criteria.</returns>
        public AirfieldPlateResults FindPlates(Aerodrome airfield)
        {
            // An aerodrome with an ICAO entity never falls back to position matching, even when no
            // ICAO entry exists.
            AirfieldPlateResults resultSet;

            // Try ICAO first.
            if (airfield.IcaoEntity != null)
            {
                // Check for existence.
                if (this.resultsByIcao.TryGetValue(airfield.IcaoEntity, out resultSet))
                {
                    // Return the result set.
                    return resultSet;
                }

                // No exact ICAO results found.
                return null;
            }
            else
            {
                // Check for any results at the exact position.
                if (this.resultsByPosition.TryGetValue(EarthPosition.ConvertToLong(airfield.Position), out resultSet))
                {
                    // Return the result set.
                    return resultSet;
                }

                // Loop for possible plate results somewhere in the proximity.
                foreach (KeyValuePair<long, AirfieldPlateResults> pair in this.resultsByPosition)
                {
                    // Convert the key value.
                    EarthPosition position = EarthPosition.ConvertFromLong(pair.Key);

                    // Within bounds?
                    if (Math.Abs(airfield.Position.LatitudeInDegrees - position.LatitudeInDegrees) < 0.1 &&
                        Math.Abs(airfield.Position.LongitudeInDegrees - position.LongitudeInDegrees) < 0.1 &&
                        GreatCircle.CalculateDistance(airfield.Position, position) <= 0.5)
                    {
                        //Return the result set.
                        return pair.Value;
                    }
                }

                // No positional results found nearby.
                return null;
            }
        }

        /// <summary>
        /// Takes an input stream of an XML file and deserializes it into a collection of
        /// airfield plate results.
        /// </summary>
        /// <param name="stream">A stream carrying the XML data.</param>
        /// <returns>A collection of AirfieldPlateResults.</returns>
        public static List<AirfieldPlateResults> Deserialize(Stream stream)
        {
            // Create the XML reader.
            XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings() { IgnoreWhitespace = true });
            
            // Start reading.
            if (!reader.ReadToFollowing("AirfieldPlateIndex"))
                throw new ArgumentException("stream");

            // Prepare the list of AirfieldPlateResults.
            List<AirfieldPlateResults> resultsList = new List<AirfieldPlateResults>();
            
            // The publishers list will be reset for each <AirfieldPlateIndex> element.
            Dictionary<int, AirfieldPlatePublisher> publishers = null;

            // Read all elements.
            while (reader.Read())
            {
                // Top level element end?
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "AirfieldPlateIndex")
                    break;
                
                // Publishers descriptor?
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Publishers")
                {
                    // Read the publishers list, storing it into an integer-indexed dictionary.
                    publishers = DeserializePublishers(reader);
                }

                // Airfield plate results descriptor ?
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Airfield")
                {
                    // Deserialize the element.
                    AirfieldPlateResults result = DeserializePlateResults(reader, publishers);

                    // Add it to the list.
                    resultsList.Add(result);
                }
            }

            // Each Publishers element replaces the table used by the Airfield elements that follow
            // it. Elements after the root's end tag are never read.
            return resultsList;
        }

        /// <summary>
        /// Takes an input stream of an XML file and deserializes it into a new
        /// plate container.
        /// </summary>
        /// <param name="stream">A stream carrying the XML data.</param>
        /// <returns>A populated AirfieldPlateContainer.</returns>
        public static AirfieldPlateContainer DeserializeContainer(Stream stream)
        {
            // Create the empty container.
            AirfieldPlateContainer container = new AirfieldPlateContainer();

            // Read into it.
            container.MergeResults(AirfieldPlateContainer.Deserialize(stream));

            // Return it.
            return container;
        }
        
        /// <summary>
        /// Reads an XML reader position on an &lt;Airfield&gt; element and deserializes into an AirfieldPlateResults object.
        /// </summary>
        /// <param name="reader">XML reader to read from.</param>
        /// <param name="publishers">Dictionary of publishers.</param>
        /// <returns>An AirfieldPlateResults object containing all details in the XML.</returns>
        private static AirfieldPlateResults DeserializePlateResults(XmlReader reader, Dictionary<int, AirfieldPlatePublisher> publishers)
        {
            // Attributes.
            IcaoEntity icao = null;
            // long.MinValue is the "no position" sentinel checked by MergeResults and Serialize. A
            // stored position must therefore never equal it.
            long position = long.MinValue;
            // Guid.Empty and null likewise mean "no product" and "no country" to MergeResults and
            // Serialize.
            Guid productCode = Guid.Empty;
            String countryCode = null;
            DateTime validityTime;

            // ICAO?
            if (reader.GetAttribute("ICAO") != null)
                icao = IcaoEntity.GetIcaoEntity(reader.GetAttribute("ICAO"));

            // Position
            if (reader.GetAttribute("Position") != null)
                position = long.Parse(reader.GetAttribute("Position"), NumberStyles.Integer, CultureInfo.InvariantCulture);

            // Product code
            if (reader.GetAttribute("ProductCode") != null)
                productCode = new Guid(reader.GetAttribute("ProductCode"));


            // Country code
            if (reader.GetAttribute("CountryCode") != null)
                countryCode = reader.GetAttribute("CountryCode");


            // Must have validity time.
            validityTime = DateTime.ParseExact(reader.GetAttribute("ValidityTime"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            // ParseExact yields an Unspecified kind. Marking it as UTC keeps later comparisons
            // from treating it as local time. The same is done for EffectiveDate but not for
            // ExpiresDate.
            validityTime = DateTime.SpecifyKind(validityTime, DateTimeKind.Utc);
            
            // Create the result structure.
            AirfieldPlateResults results = new AirfieldPlateResults(icao, position, productCode, countryCode, validityTime);

            // Any plates?
            if (!reader.IsEmptyElement)
            {
                // Loop the elements.
                while (reader.Read())
                {
                    // End of plates list?
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Airfield")
                        break;
                    
                    // Plate?
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Plate")
                    {
                        // Attributes
                        int iD = int.Parse(reader.GetAttribute("ID"), CultureInfo.InvariantCulture);
                        // Publisher IDs are resolved through the dictionary built from the
                        // Publishers element, so that element must come before any Airfield
                        // element. If it is absent, publishers is null and this throws. An unknown
                        // ID throws KeyNotFoundException.
                        AirfieldPlatePublisher publisher = publishers[int.Parse(reader.GetAttribute("Publisher"), CultureInfo.InvariantCulture)];
                        String name = reader.GetAttribute("Name");
                        String originalFilename = reader.GetAttribute("OriginalFilename");
                        int size = int.Parse(reader.GetAttribute("Size"), CultureInfo.InvariantCulture);
                        // This reuses the header's productCode variable. The results object was
                        // already built with the header value, so overwriting it here changes only
                        // what each plate receives.
                        productCode = new Guid(reader.GetAttribute("ProductCode"));
                        DateTime effectiveDate = DateTime.ParseExact(reader.GetAttribute("EffectiveDate"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        effectiveDate = DateTime.SpecifyKind(effectiveDate, DateTimeKind.Utc);

                        // DateTime.MaxValue stands for "never expires". The writer omits
                        // ExpiresDate for exactly that value, so the round trip preserves it.
                        DateTime expiresDate = DateTime.MaxValue;
                        if (reader.GetAttribute("ExpiresDate") != null)
                            expiresDate = DateTime.ParseExact(reader.GetAttribute("ExpiresDate"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);

                        AirfieldDocumentType type;
                        // The value is parsed as int and cast to byte, so anything above 255
                        // wraps, e.g. 260 becomes 4. The result is then validated against the
                        // enum, and undefined values become Unknown.
                        byte typeByte = (byte)int.Parse(reader.GetAttribute("Type"), CultureInfo.InvariantCulture);
                        if (Enum.IsDefined(typeof(AirfieldDocumentType), typeByte))
                            type = (AirfieldDocumentType)typeByte;
                        else
                            type = AirfieldDocumentType.Unknown;

                        // The writer emits "True"/"False", and bool.Parse accepts these regardless
                        // of case.
                        bool withdrawn = false;
                        if (reader.GetAttribute("Withdrawn") != null)
                            withdrawn = bool.Parse(reader.GetAttribute("Withdrawn"));

                        // A missing Category becomes an empty string rather than null. Serialize
                        // always writes the attribute, so a round trip yields the same value.
                        string category = string.Empty;
                        if (reader.GetAttribute("Category") != null)
                            category = reader.GetAttribute("Category");

                        // Add this to the results.
                        AirfieldPlate plate = new AirfieldPlate(iD, publisher, icao, position, name, originalFilename, category, size, productCode, effectiveDate, expiresDate, type, withdrawn);

                        // Any georeferenced pages?
                        if (!reader.IsEmptyElement)
                        {
                            // Loop the elements.
                            while (reader.Read())
                            {
                                // End of plates list?
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Plate")
                                    break;

                                // Only GeoReferencing children are read. Any other child element
                                // of a Plate is skipped until the Plate end tag.
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "GeoReferencing")
                                    ReadGeoReferencedPages(reader, plate.GeoReferencedPages);
                            }
                        }

                        // A plate is added only after its children are consumed, so the reader is
                        // left on the Plate end tag before the outer loop continues.
                        results.Results.Add(plate);
                    }
                }
            }

            // Now we have the finished plate results.
            return results;
        }

        /// <summary>
        /// Reads an XML reader position on a &lt;Publishers&gt; element and deserializes it.
        /// </summary>
        /// <param name="reader">XML reader holding the data.</param>
        /// <returns>A dictionary of publishers keyed by unique ID.</returns>
        private static Dictionary<int, AirfieldPlatePublisher> DeserializePublishers(XmlReader reader)
        {
            // Make the dictionary.
            Dictionary<int, AirfieldPlatePublisher> publishers = new Dictionary<int, AirfieldPlatePublisher>();

            // Any publishers?
            if (!reader.IsEmptyElement)
            {
                // Read inside the element.
                while (reader.Read())
                {
                    // End of this element?
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Publishers")
                        break;
                    
                    // A publisher element?
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Publisher")
                    {
                        // Create the publisher object for the item.
                        AirfieldPlatePublisher publisher = new AirfieldPlatePublisher(int.Parse(reader.GetAttribute("ID"), CultureInfo.InvariantCulture), reader.GetAttribute("Name"));

                        // Add it to the publisher dictionary.
                        publishers[publisher.ID] = publisher;
                    }
                }
            }

            // When two Publisher elements share an ID, the later one overwrites the earlier.
            return publishers;
        }

        /// <summary>
        /// Saves the current plate container content in XML format.
        /// </summary>
        /// <param name="stream">A stream to write to.</param>
        public void Serialize(System.IO.Stream stream)
        {
            // Make a list of all AirfieldPlateResults.
            List<AirfieldPlateResults> all = new List<AirfieldPlateResults>(this.resultsByIcao.Count + this.resultsByPosition.Count + this.resultsByProduct.Count + this.resultsByCountry.Count);
            all.AddRange(this.resultsByIcao.Values);
            all.AddRange(this.resultsByPosition.Values);
            all.AddRange(this.resultsByProduct.Values);
            all.AddRange(this.resultsByCountry.Values);

            // We need to generate a list of all publishers.
            Dictionary<int, AirfieldPlatePublisher> publishers = new Dictionary<int, AirfieldPlatePublisher>();
            
            // Loop the results.
            foreach (AirfieldPlateResults result in all)
            {
                // Loop the plates.
                foreach( AirfieldPlate plate in result.Results)
                {
                    // The first publisher object seen for an ID is the one written. Other objects
                    // sharing that ID are not compared.
                    if (!publishers.ContainsKey(plate.Publisher.ID))
                    {
                        publishers[plate.Publisher.ID] = plate.Publisher;
                    }
                }
            }
            
            // Create the XML writer.
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings() { Indent = true, Encoding = Encoding.UTF8 }))
            {
                // Start.
                writer.WriteStartDocument();

                // Root element.
                writer.WriteStartElement("AirfieldPlateIndex");
                // Produced records the save time in UTC. Deserialize never reads it back.
                writer.WriteAttributeString("Produced", DateTime.UtcNow.ToString("yyyyMMddHHmmss"));

                // Output publishers.
                writer.WriteStartElement("Publishers");

                foreach(AirfieldPlatePublisher publisher in publishers.Values)
                {
                    writer.WriteStartElement("Publisher");
                    writer.WriteAttributeString("ID", publisher.ID.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Name", publisher.Name);
                    writer.WriteEndElement();
                }
                
                // The Publishers element is written before every Airfield element, because the
                // reader resolves plate publisher IDs against it.
                writer.WriteEndElement();

                // Output airfield results.
                foreach (AirfieldPlateResults resultSet in all)
                {
                    // Only one key attribute is written, in the priority ICAO, then position, then
                    // product, then country. A result indexed under several keys reloads under
                    // only the first. A result with none makes the whole save throw.
                    writer.WriteStartElement("Airfield");

                    // One result criteria shall be available.
                    if (resultSet.Icao != null)
                        writer.WriteAttributeString("ICAO", resultSet.Icao.Identifier);
                    else if (resultSet.Position != Int64.MinValue)
                        writer.WriteAttributeString("Position", resultSet.Position.ToString(CultureInfo.InvariantCulture));
                    else if (resultSet.ProductCode != Guid.Empty)
                        writer.WriteAttributeString("ProductCode", resultSet.ProductCode.ToString());
                    else if (resultSet.CountryCode != null)
                        writer.WriteAttributeString("CountryCode", resultSet.CountryCode);
                    else
                        throw new NotSupportedException();

                    // Writes the validity timestamp in the XML element.
                    writer.WriteAttributeString("ValidityTime", resultSet.ValidityTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));

                    // Loop the results.
                    foreach (AirfieldPlate plate in resultSet.Results)
                    {
                        // Write the plate element.
                        writer.WriteStartElement("Plate");
                        writer.WriteAttributeString("ID", plate.ID.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Publisher", plate.Publisher.ID.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Name", plate.Name);
                        writer.WriteAttributeString("OriginalFilename", plate.OriginalFilename);
                        writer.WriteAttributeString("Category", plate.Category);
                        writer.WriteAttributeString("Size", plate.Size.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("ProductCode", plate.ProductCode.ToString());
                        writer.WriteAttributeString("EffectiveDate", plate.EffectiveDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
                        // Omitting the attribute is how "never expires" is encoded. See the
                        // reader's DateTime.MaxValue default.
                        if (plate.ExpiresDate != DateTime.MaxValue)
                            writer.WriteAttributeString("ExpiresDate", plate.ExpiresDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
                        // The byte cast must match the reader's byte parsing. Enum values above
                        // 255 would not round-trip.
                        writer.WriteAttributeString("Type", ((byte)plate.Type).ToString(CultureInfo.InvariantCulture));
                        // This writes "True" or "False", which bool.Parse reads back.
                        writer.WriteAttributeString("Withdrawn", plate.Withdrawn.ToString(CultureInfo.InvariantCulture));

                        if (plate.HasGeoReferencedPages)
                        {
                            writer.WriteStartElement("GeoReferencing");
                            WriteGeoReferencedPages(writer, plate.GeoReferencedPages);
                            writer.WriteEndElement();
                        }

                        // End the plate element.
                        writer.WriteEndElement();
                    }

                    // End the result set element.
                    writer.WriteEndElement();
                }

                // End the root.
                writer.WriteEndElement();

                // End the document.
                writer.WriteEndDocument();

                // Flush it.
                writer.Flush();
            }
        }

        /// <summary>
        /// Writes out all given georeferenced pages to an XmlWriter.
        /// </summary>
        /// <param name="writer">An XmlWriter to write to that is currently inside a GeoReferencing element.</param>
        /// <param name="list">A list of GeoReferencingInformation objects to write out.</param>
        public static void WriteGeoReferencedPages(XmlWriter writer, List<GeoReferencingInformation> list)
        {
            foreach (GeoReferencingInformation pageGeoref in list)
            {
                writer.WriteStartElement("GeoReferencedPage");
                writer.WriteAttributeString("Index", pageGeoref.PageIndex.ToString(CultureInfo.InvariantCulture));
                // Description is optional, and the reader leaves it null when absent.
                if (pageGeoref.Description != null)
                    writer.WriteAttributeString("Description", pageGeoref.Description);
                // The "f6" format keeps six decimals, so plate coordinates and lat/long lose
                // precision beyond that on each save.
                writer.WriteAttributeString("PlateX", pageGeoref.PlateX.ToString("f6", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("PlateY", pageGeoref.PlateY.ToString("f6", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("PlateWidth", pageGeoref.PlateWidth.ToString("f6", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("PlateHeight", pageGeoref.PlateHeight.ToString("f6", CultureInfo.InvariantCulture));
                // A nonzero fine rotation is written by adding 3 to the orientation byte, and
                // ReadGeoReferencedPages subtracts 3 again. For example, orientation 1 with fine
                // rotation 12.5 is stored as "4" and read back as 1. Both methods must change
                // together.
                if (pageGeoref.FineRotation != 0)
                    writer.WriteAttributeString("Orientation", ((byte)pageGeoref.Orientation + 3).ToString(CultureInfo.InvariantCulture));
                else
                    writer.WriteAttributeString("Orientation", ((byte)pageGeoref.Orientation).ToString(CultureInfo.InvariantCulture));
                if (pageGeoref.FineRotation != 0)
                {
                    // AspectRatio is written only alongside a fine rotation. On reading, a missing
                    // value falls back to 1.
                    writer.WriteAttributeString("AspectRatio", pageGeoref.MapAspectRatio.ToString("f6", CultureInfo.InvariantCulture));
                    // The "f1" format keeps one decimal, so a fine rotation of 12.34 reloads as
                    // 12.3. A rotation below 0.05 in size is written as "0.0" or "-0.0" and
                    // reloads as 0. Its orientation was still shifted by 3, and the reader does
                    // not undo that shift when the rotation reads as zero.
                    writer.WriteAttributeString("FineRotation", pageGeoref.FineRotation.ToString("f1", CultureInfo.InvariantCulture));
                }

                foreach (GeoReferencePoint pagePoint in pageGeoref.Points)
                {
                    writer.WriteStartElement("ReferencePoint");
                    writer.WriteAttributeString("PlateX", pagePoint.PlateX.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PlateY", pagePoint.PlateY.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Longitude", pagePoint.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Latitude", pagePoint.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }

                // A profile is written only when present, and the reader leaves it null when the
                // element is absent.
                if (pageGeoref.VerticalProfile != null)
                {
                    writer.WriteStartElement("VerticalProfile");
                    writer.WriteAttributeString("PlateX", pageGeoref.VerticalProfile.PlateX.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PlateY", pageGeoref.VerticalProfile.PlateY.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PlateWidth", pageGeoref.VerticalProfile.PlateWidth.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PlateHeight", pageGeoref.VerticalProfile.PlateHeight.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("StartX", pageGeoref.VerticalProfile.StartX.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("FinishX", pageGeoref.VerticalProfile.FinishX.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PositionLon", pageGeoref.VerticalProfile.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PositionLat", pageGeoref.VerticalProfile.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Distance", pageGeoref.VerticalProfile.Distance.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }

                // End the page element.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads all georeferenced pages from an open XmlReader element into the given container
        /// that has been created by reading a GeoferencedPages element.
        /// </summary>
        /// <param name="reader">An open XmlReader.</param>
        /// <param name="list">A list to populate with GeoreferencingInformation.</param>
        /// <remarks>This method won't check the name of the current reader element.</remarks>
        public static void ReadGeoReferencedPages(XmlReader reader, List<GeoReferencingInformation> list)
        {
            // Remember the name of the containing element.
            string thisElement = reader.Name;

            // Any pages listed?
            if (!reader.IsEmptyElement)
            {
                // General input values.
                double iLong;
                // These locals are shared between the page header, the reference points and the
                // vertical profile. Each use assigns them before reading, so no value carries over
                // between elements.
                double iLat;
                float iPlateX;
                float iPlateY;
                float iPlateWidth;
                float iPlateHeight;

                // Read through the elements.
                while (reader.Read())
                {
                    // End of the GeoReferencedPages collection?
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == thisElement)
                        break;

                    // Individual page element?
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "GeoReferencedPage")
                    {
                        // Create the page container.
                        int pageIndex = int.Parse(reader.GetAttribute("Index"), CultureInfo.InvariantCulture);
                        string description = null;
                        if (reader.GetAttribute("Description") != null)
                            description = reader.GetAttribute("Description");
                        iPlateX = float.Parse(reader.GetAttribute("PlateX"), CultureInfo.InvariantCulture);
                        iPlateY = float.Parse(reader.GetAttribute("PlateY"), CultureInfo.InvariantCulture);
                        iPlateWidth = float.Parse(reader.GetAttribute("PlateWidth"), CultureInfo.InvariantCulture);
                        iPlateHeight = float.Parse(reader.GetAttribute("PlateHeight"), CultureInfo.InvariantCulture);
                        GeoReferencePlateOrientation orientation = GeoReferencePlateOrientation.NorthUp;
                        if (reader.GetAttribute("Orientation") != null)
                            orientation = (GeoReferencePlateOrientation)(byte)int.Parse(reader.GetAttribute("Orientation"), CultureInfo.InvariantCulture);
                        // These defaults apply when the attributes are absent, which is how the
                        // writer encodes a page with no fine rotation.
                        float fineRotation = 0;
                        float aspectRatio = 1;

                        if (reader.GetAttribute("FineRotation") != null)
                        {
                            // Read the fine rotation.
                            fineRotation = float.Parse(reader.GetAttribute("FineRotation"), CultureInfo.InvariantCulture);
                        }

                        if (reader.GetAttribute("AspectRatio") != null)
                            aspectRatio = float.Parse(reader.GetAttribute("AspectRatio"), CultureInfo.InvariantCulture);

                        // A page whose orientation byte is not a defined
                        // GeoReferencePlateOrientation value is dropped entirely. Its
                        // ReferencePoint and VerticalProfile children are then skipped by the
                        // outer loop, because their names never match "GeoReferencedPage".
                        if (Enum.IsDefined(typeof(GeoReferencePlateOrientation), orientation))
                        {
                            // We can process this.
                            if (fineRotation != 0 && (byte)orientation >= 3)
                            {
                                // Undo the transformation that was done for XML consistency.
                                orientation = (GeoReferencePlateOrientation)((byte)orientation - (byte)3);
                            }

                            // The page object is created before its children are read, so
                            // reference points and the profile are added to it in place. Only
                            // complete pages reach the list.
                            GeoReferencingInformation pageGeoRef = new GeoReferencingInformation(pageIndex, description, iPlateX, iPlateY, iPlateWidth, iPlateHeight, orientation, aspectRatio, fineRotation);

                            // Now inside the sub elements.
                            if (!reader.IsEmptyElement)
                            {
                                // Loop the sub elements.
                                while (reader.Read())
                                {
                                    // End of the GeoReferencedPage element?
                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "GeoReferencedPage")
                                        break;

                                    // ReferencePoint element?
                                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "ReferencePoint")
                                    {
                                        iPlateX = float.Parse(reader.GetAttribute("PlateX"), CultureInfo.InvariantCulture);
                                        iPlateY = float.Parse(reader.GetAttribute("PlateY"), CultureInfo.InvariantCulture);
                                        iLong = double.Parse(reader.GetAttribute("Longitude"), CultureInfo.InvariantCulture);
                                        iLat = double.Parse(reader.GetAttribute("Latitude"), CultureInfo.InvariantCulture);
                                        pageGeoRef.Points.Add(new GeoReferencePoint(iPlateX, iPlateY, new EarthPosition(iLong, iLat)));
                                    }

                                    // VerticalProfile?
                                    else if (reader.NodeType == XmlNodeType.Element && reader.Name == "VerticalProfile")
                                    {
                                        iPlateX = float.Parse(reader.GetAttribute("PlateX"), CultureInfo.InvariantCulture);
                                        iPlateY = float.Parse(reader.GetAttribute("PlateY"), CultureInfo.InvariantCulture);
                                        iPlateWidth = float.Parse(reader.GetAttribute("PlateWidth"), CultureInfo.InvariantCulture);
                                        iPlateHeight = float.Parse(reader.GetAttribute("PlateHeight"), CultureInfo.InvariantCulture);
                                        float startX = float.Parse(reader.GetAttribute("StartX"), CultureInfo.InvariantCulture);
                                        float finishX = float.Parse(reader.GetAttribute("FinishX"), CultureInfo.InvariantCulture);
                                        iLong = double.Parse(reader.GetAttribute("PositionLon"), CultureInfo.InvariantCulture);
                                        iLat = double.Parse(reader.GetAttribute("PositionLat"), CultureInfo.InvariantCulture);
                                        float distance = float.Parse(reader.GetAttribute("Distance"), CultureInfo.InvariantCulture);
                                        // If several VerticalProfile elements are present, the
                                        // last one read replaces the earlier ones.
                                        pageGeoRef.VerticalProfile = new VerticalProfileGeoref(iPlateX, iPlateY, 
                                            iPlateWidth, iPlateHeight, startX, finishX, new EarthPosition(iLong, iLat), distance);
                                    }
                                }
                            }

                            // Add this georef'd page to the list.
                            list.Add(pageGeoRef);
                        }
                    }
                }
            }
        }
    }


}
