/*
 * Holds an index of airfield plates in four lookup dictionaries keyed by ICAO entity, packed
 * position, product Guid and country code, plus a plate-ID index rebuilt from all four.
 * MergeResults stores each incoming AirfieldPlateResults under every key it carries, replacing
 * whole entries, and can pair displaced plates with new ones to raise PlateReplaced before raising
 * PlateAvailabilityChanged. The protected TrimProductResults overloads strip a country's or a
 * product's entries and return the removed plates, in the shape MergeResults accepts as its
 * replacedPlates list. Deserialize reads an XML plate index into results, and Serialize writes the
 * same element and attribute shape back. ReadGeoReferencedPages and WriteGeoReferencedPages share
 * the per-page geo-referencing format between both directions.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

using Garvelix.Mapping;

namespace Garvelix.Aviation
{        
    public class AirfieldPlateContainer
    {
        /// <summary>
        /// One entry per ICAO entity; MergeResults replaces entries whole, while
        /// TrimProductResults(Guid) edits their Results lists in place.
        /// </summary>
        private Dictionary<IcaoEntity, AirfieldPlateResults> resultsByIcao;
        /// <summary>
        /// Keyed by the long from EarthPosition.ConvertToLong; MergeResults never adds
        /// long.MinValue here, because that value marks a result with no position.
        /// </summary>
        private Dictionary<long, AirfieldPlateResults> resultsByPosition;
        /// <summary>
        /// Keyed by product Guid; MergeResults skips Guid.Empty, which marks a result with no
        /// product.
        /// </summary>
        private Dictionary<Guid, AirfieldPlateResults> resultsByProduct;
        /// <summary>
        /// Keyed by country code string; MergeResults skips results whose CountryCode is null.
        /// </summary>
        private Dictionary<string, AirfieldPlateResults> resultsByCountry;
        /// <summary>
        /// Derived index filled only by RebuildPlateIdLookup; the trim methods do not touch it, so
        /// trimmed plates stay findable by ID until the next rebuild.
        /// </summary>
        private Dictionary<int, AirfieldPlate> platesById;

        /// <summary>
        /// Raised whenever plate availability changes, such as when new products are downloaded or unlocked.
        /// </summary>
        public event EventHandler PlateAvailabilityChanged;

        /// <summary>
        /// Raised when a plate's data is replaced with modified content due to an update.
        /// Native code should use this to update cached references, re-render thumbnails, etc.
        /// </summary>
        public event EventHandler<AirfieldPlateReplacementEventArgs> PlateReplaced;
        
        
        /// <summary>
        /// Starts with empty dictionaries, so FindPlate and all FindPlates overloads return null
        /// until results are merged.
        /// </summary>
        public AirfieldPlateContainer()
        {
            this.resultsByIcao = new Dictionary<IcaoEntity,AirfieldPlateResults>();
            this.resultsByPosition = new Dictionary<long, AirfieldPlateResults>();
            this.resultsByProduct = new Dictionary<Guid, AirfieldPlateResults>();
            this.resultsByCountry = new Dictionary<string, AirfieldPlateResults>();
            this.platesById = new Dictionary<int, AirfieldPlate>();
        }

        /// <summary>
        /// The caller's dictionaries are kept as they are, not copied, so later edits through
        /// either reference are shared; the ID index is built from their current contents at once.
        /// </summary>
        public AirfieldPlateContainer(Dictionary<IcaoEntity, AirfieldPlateResults> resultsByIcao, Dictionary<long, AirfieldPlateResults> resultsByPosition, Dictionary<Guid, AirfieldPlateResults> resultsByProduct, Dictionary<string, AirfieldPlateResults> resultsByCountry)
        {
            this.resultsByIcao = resultsByIcao;
            this.resultsByPosition = resultsByPosition;
            this.resultsByProduct = resultsByProduct;
            this.resultsByCountry = resultsByCountry;
            this.platesById = new Dictionary<int, AirfieldPlate>();
            RebuildPlateIdLookup();
        }

        /// <summary>
        /// Only raises the event when a handler is attached; MergeResults calls this once for each
        /// matched old and new plate pair.
        /// </summary>
        protected virtual void OnPlateReplaced(AirfieldPlateReplacementEventArgs e)
        {
            if (PlateReplaced != null)
                PlateReplaced(this, e);
        }
        
        /// <summary>
        /// Lazily walks ICAO and position entries, filtering plates by their own ProductCode, then
        /// yields the whole product entry; country entries are not searched. A results object
        /// stored under several keys is walked once per dictionary, so its plates can be yielded
        /// more than once, and changing a dictionary while this is being enumerated makes the
        /// Dictionary enumerator throw.
        /// </summary>
        public IEnumerable<AirfieldPlate> GetPlatesWithProductCode(Guid productCode)
        {
            foreach (AirfieldPlateResults results in resultsByIcao.Values)
            {
                foreach (AirfieldPlate plate in results.Results)
                {
                    if (plate.ProductCode.Equals(productCode))
                        yield return plate;
                }
            }
            foreach (AirfieldPlateResults results in resultsByPosition.Values)
            {
                foreach (AirfieldPlate plate in results.Results)
                {
                    if (plate.ProductCode.Equals(productCode))
                        yield return plate;
                }
            }
            // Plates of the product entry are yielded without checking each plate's ProductCode,
            // which Deserialize reads separately from the airfield-level code.
            AirfieldPlateResults productResults;
            if (resultsByProduct.TryGetValue(productCode, out productResults))
            {
                foreach (AirfieldPlate plate in productResults.Results)
                    yield return plate;
            }
        }

        /// <summary>
        /// These properties hand out the live dictionaries; edits made through them skip the
        /// plate-ID index and raise no events.
        /// </summary>
        public IDictionary<long, AirfieldPlateResults> PlatesByPosition { get { return resultsByPosition; } }
        public IDictionary<IcaoEntity, AirfieldPlateResults> PlatesByIcao { get { return resultsByIcao; } }
        public IDictionary<Guid, AirfieldPlateResults> PlatesByProduct { get { return resultsByProduct; } }
        public IDictionary<string, AirfieldPlateResults> PlatesByCountry { get { return resultsByCountry; } }
        /// <summary>
        /// Yields ICAO, position, product and then country entries in that order; a results object
        /// held under more than one key yields its plates once for each dictionary holding it.
        /// </summary>
        public IEnumerable<AirfieldPlate> AllPlates
        {
            get
            {
                foreach (AirfieldPlateResults plateResults in resultsByIcao.Values)
                {
                    foreach (AirfieldPlate plate in plateResults.Results)
                        yield return plate;
                }
                foreach (AirfieldPlateResults plateResults in resultsByPosition.Values)
                {
                    foreach (AirfieldPlate plate in plateResults.Results)
                        yield return plate;
                }
                foreach (AirfieldPlateResults plateResults in resultsByProduct.Values)
                {
                    foreach (AirfieldPlate plate in plateResults.Results)
                        yield return plate;
                }
                foreach (AirfieldPlateResults plateResults in resultsByCountry.Values)
                {
                    foreach (AirfieldPlate plate in plateResults.Results)
                        yield return plate;
                }
            }
        }


        /// <summary>
        /// Raised once at the end of every MergeResults call, even when nothing was merged.
        /// </summary>
        protected virtual void OnPlateAvailabilityChanged(EventArgs e)
        {
            if (PlateAvailabilityChanged != null)
                PlateAvailabilityChanged(this, e);
        }

        /// <summary>
        /// Removes the country entry and every ICAO entry whose identifier starts with the country
        /// code, so code "EG" removes "EGLL". A second sweep then drops entries by publisher and
        /// filename prefix. Position and product entries are left alone. Keys are collected first
        /// and removed after each loop, because removing from a Dictionary while enumerating its
        /// Keys throws.
        /// </summary>
        protected List<AirfieldPlate> TrimProductResults(IcaoCountry country)
        {
            List<AirfieldPlate> replacedPlates = new List<AirfieldPlate>();

            if (resultsByCountry.ContainsKey(country.Code))
            {
                replacedPlates.AddRange(resultsByCountry[country.Code].Results);
                resultsByCountry.Remove(country.Code);
            }

            // Collects keys to remove after the scan; the list is reused for the second sweep
            // below.
            List<IcaoEntity> temporaryReplacements = new List<IcaoEntity>();
            foreach (IcaoEntity icao in resultsByIcao.Keys)
            {
                if (icao.Identifier.StartsWith(country.Code))
                {
                    replacedPlates.AddRange(resultsByIcao[icao].Results);
                    temporaryReplacements.Add(icao);
                }
            }
            foreach (IcaoEntity icao in temporaryReplacements)
                resultsByIcao.Remove(icao);

            // Cleared so the second sweep's removals don't repeat the first sweep's keys, which
            // are already gone.
            temporaryReplacements.Clear();
            foreach (IcaoEntity icao in resultsByIcao.Keys)
            {
                foreach (AirfieldPlate plate in resultsByIcao[icao].Results)
                {
                    // A second sweep drops whole ICAO entries that hold a plate from publisher 1,
                    // 12 or 13 whose original filename starts with the country code and an
                    // underscore. The match ignores case. One such plate removes the entire entry,
                    // so the break stops the scan once it is recorded. These plates are also added
                    // to replacedPlates.
                    if ((plate.Publisher.ID == 1 ||
                        plate.Publisher.ID == 12 ||
                        plate.Publisher.ID == 13) &&
                         plate.OriginalFilename.StartsWith(country.Code + "_", StringComparison.InvariantCultureIgnoreCase))
                    {
                        temporaryReplacements.Add(icao);
                        replacedPlates.AddRange(resultsByIcao[icao].Results);
                        break;
                    }
                }
            }
            foreach (IcaoEntity icao in temporaryReplacements)
                resultsByIcao.Remove(icao);

            // The returned plates are meant for MergeResults(replacedPlates, ...), where they are
            // matched against incoming plates to raise PlateReplaced.
            return replacedPlates;
        }

        /// <summary>
        /// Removes the product entry whole, then removes matching plates from inside ICAO and
        /// position entries rather than the entries themselves, dropping any entry left with no
        /// plates. Country entries are not searched.
        /// </summary>
        protected List<AirfieldPlate> TrimProductResults(Guid productGuid)
        {
            List<AirfieldPlate> replacedPlates = new List<AirfieldPlate>();

            if (resultsByProduct.ContainsKey(productGuid))
            {
                replacedPlates.AddRange(resultsByProduct[productGuid].Results);
                resultsByProduct.Remove(productGuid);
            }

            List<IcaoEntity> purges = new List<IcaoEntity>();
            foreach (KeyValuePair<IcaoEntity, AirfieldPlateResults> kvp in resultsByIcao)
            {
                // Walks backwards so RemoveAt doesn't shift plates still to be visited: with [A,
                // B, C] where B and C match, i=2 removes C, i=1 removes B and A stays. Changing a
                // value's list is not a change to the dictionary, so the outer enumeration stays
                // valid.
                for (int i = kvp.Value.Results.Count - 1; i >= 0; --i)
                {
                    if (kvp.Value.Results[i].ProductCode.Equals(productGuid))
                    {
                        replacedPlates.Add(kvp.Value.Results[i]);
                        kvp.Value.Results.RemoveAt(i);
                    }
                }
                // Emptied entries are removed after the loop, since removing keys during the
                // foreach would throw.
                if (kvp.Value.Results.Count == 0)
                    purges.Add(kvp.Key);
            }
            foreach (IcaoEntity icao in purges)
                resultsByIcao.Remove(icao);

            // Same in-place removal for position entries, keyed by long.
            List<long> purgesLongs = new List<long>();
            foreach (KeyValuePair<long,AirfieldPlateResults> kvp in resultsByPosition)
            {
                for (int i = kvp.Value.Results.Count - 1; i >= 0; --i)
                {
                    if (kvp.Value.Results[i].ProductCode.Equals(productGuid))
                    {
                        replacedPlates.Add(kvp.Value.Results[i]);
                        kvp.Value.Results.RemoveAt(i);
                    }
                }
                if (kvp.Value.Results.Count == 0)
                    purgesLongs.Add(kvp.Key);
            }
            foreach (long l in purgesLongs)
                resultsByPosition.Remove(l);

            return replacedPlates;
        }

        /// <summary>
        /// Passes null for replacedPlates, so no displaced plates are collected and PlateReplaced
        /// is never raised.
        /// </summary>
        public void MergeResults(IEnumerable<AirfieldPlateResults> results)
        {
            MergeResults(null, results);
        }

        /// <summary>
        /// Each incoming result is stored under every key it carries, so one with both an ICAO and
        /// a position sits in two dictionaries as the same object. An existing entry under the same
        /// key is replaced whole, and its plates are added to replacedPlates when that list is
        /// given. When replacedPlates is non-null, results is enumerated a second time, so the
        /// sequence must give the same items again.
        /// </summary>
        public void MergeResults(List<AirfieldPlate> replacedPlates, IEnumerable<AirfieldPlateResults> results)
        {
            foreach (AirfieldPlateResults rs in results)
            {
                if (rs.Icao != null)
                {
                    if (replacedPlates != null && resultsByIcao.ContainsKey(rs.Icao))
                        replacedPlates.AddRange(resultsByIcao[rs.Icao].Results);
                    resultsByIcao[rs.Icao] = rs;
                }
                if (rs.Position != long.MinValue)
                {
                    if (replacedPlates != null && resultsByPosition.ContainsKey(rs.Position))
                        replacedPlates.AddRange(resultsByPosition[rs.Position].Results);
                    resultsByPosition[rs.Position] = rs;
                    // After storing the new position, older position keys within roughly the same
                    // spot are removed; the new key itself is excluded there.
                    PurgePositionResultsNearPosition(rs.Position);
                }
                if (!rs.ProductCode.Equals(Guid.Empty))
                {
                    if (replacedPlates != null && resultsByProduct.ContainsKey(rs.ProductCode))
                        replacedPlates.AddRange(resultsByProduct[rs.ProductCode].Results);
                    resultsByProduct[rs.ProductCode] = rs;
                }
                if (rs.CountryCode != null)
                {
                    if (replacedPlates != null && resultsByCountry.ContainsKey(rs.CountryCode))
                        replacedPlates.AddRange(resultsByCountry[rs.CountryCode].Results);
                    resultsByCountry[rs.CountryCode] = rs;
                }
            }

            // Rebuilt before any event fires, so handlers calling FindPlate already see the new
            // plates.
            RebuildPlateIdLookup();

            // A new plate is paired with a displaced plate that has the same publisher ID and
            // original filename but a different plate ID: old plate 10 and new plate 11, both
            // publisher 1 with the same filename, give one event from 10 to 11. A plate that keeps
            // its ID raises nothing. Plates returned by the trim methods and passed in by the
            // caller take part as well.
            if (replacedPlates != null)
            {
                // Find any new replacement plates and raise a replacement event for each
                foreach (AirfieldPlateResults results2 in results)
                {
                    foreach (AirfieldPlate plate2 in results2.Results)
                    {
                        AirfieldPlate oldPlate = FindOldPlate(replacedPlates, plate2.Publisher.ID, plate2.OriginalFilename, plate2.ID);

                        if (oldPlate != null)
                            OnPlateReplaced(new AirfieldPlateReplacementEventArgs(oldPlate, plate2));
                    }
                }
            }
            // Raised on every call, after any replacement events.
            OnPlateAvailabilityChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Clears and refills from country, ICAO, position and product entries in that order; when
        /// one plate ID appears in several collections, the last one seen wins, so product entries
        /// override the others.
        /// </summary>
        private void RebuildPlateIdLookup()
        {
            platesById.Clear();
            foreach (IEnumerable<AirfieldPlateResults> plateResultsCollection in new IEnumerable<AirfieldPlateResults>[]{ resultsByCountry.Values, resultsByIcao.Values, resultsByPosition.Values, resultsByProduct.Values })
            {
                foreach (AirfieldPlateResults plateResults in plateResultsCollection)
                {
                    foreach (AirfieldPlate plate in plateResults.Results)
                        platesById[plate.ID] = plate;
                }
            }
        }

        /// <summary>
        /// Linear search returning the first match; the filename is compared with ==, which is
        /// ordinal and case-sensitive, and null if nothing matches.
        /// </summary>
        private AirfieldPlate FindOldPlate(List<AirfieldPlate> plates, int publisherId, string originalFilename, int newPlateId)
        {
            foreach (AirfieldPlate plate in plates)
            {
                if (plate.Publisher.ID == publisherId && 
                    plate.OriginalFilename == originalFilename &&
                    (plate.ID != newPlateId))
                {
                    return plate;
                }
            }
            return null;
        }

        /// <summary>
        /// Remove positioning data that is close to the specified position.
        /// This happens when someone changes the ICAO code and it results in the airport data being returned by position
        /// instead of ICAO - so we end up with two entries for the same location.
        /// </summary>
        private void PurgePositionResultsNearPosition(long positionLong)
        {
            // A cheap check that both latitude and longitude differ by under 0.1 degree runs
            // before the great-circle distance, which must be at most 0.5 in the units
            // GreatCircle.CalculateDistance returns. Matching keys are gathered and removed after
            // the loop to keep the enumeration valid.
            EarthPosition ep = EarthPosition.ConvertFromLong(positionLong);
            List<long> purgeList = new List<long>();
            foreach (long key in resultsByPosition.Keys)
            {
                EarthPosition ep2 = EarthPosition.ConvertFromLong(key);
                if ((key != positionLong) &&
                    (Math.Abs(ep2.LatitudeInDegrees - ep.LatitudeInDegrees) < 0.1) &&
                    (Math.Abs(ep2.LongitudeInDegrees - ep.LongitudeInDegrees) < 0.1) &&
                    (GreatCircle.CalculateDistance(ep2, ep) <= 0.5))
                {
                    purgeList.Add(key);
                }
            }
            foreach (long l in purgeList)
                resultsByPosition.Remove(l);
        }

        
        /// <summary>
        /// Reads only the ID index, so it reflects the last rebuild; null when the ID is absent.
        /// </summary>
        public AirfieldPlate FindPlate(int id)
        {
            AirfieldPlate plate;
            if (platesById.TryGetValue(id, out plate))
                return plate;
            return null;
        }

        /// <summary>
        /// Exact key lookups like this one return null rather than throwing when the key is
        /// missing.
        /// </summary>
        public AirfieldPlateResults FindPlates(Guid productCode)
        {
            AirfieldPlateResults results;
            if (resultsByProduct.TryGetValue(productCode, out results))
                return results;
            return null;
        }

        public AirfieldPlateResults FindPlates(string countryCode)
        {
            AirfieldPlateResults results;
            if (resultsByCountry.TryGetValue(countryCode, out results))
                return results;
            return null;
        }

        public AirfieldPlateResults FindPlates(IcaoEntity icao)
        {
            AirfieldPlateResults results;
            if (resultsByIcao.TryGetValue(icao, out results))
                return results;
            return null;

        }
        
        /// <summary>
        /// The position is packed with ConvertToLong and must match a stored key exactly; use the
        /// Aerodrome overload for a nearby match.
        /// </summary>
        public AirfieldPlateResults FindPlates(EarthPosition position)
        {
            AirfieldPlateResults results;
            if (resultsByPosition.TryGetValue(EarthPosition.ConvertToLong(position), out results))
                return results;
            return null;
        }
                
        /// <summary>
        /// An aerodrome with an ICAO entity is looked up by ICAO only, with no fallback to its
        /// position. Without one, an exact packed-position match is tried first, then the first
        /// position entry in dictionary order within the same 0.1 degree box and 0.5 distance used
        /// by PurgePositionResultsNearPosition. That is the first hit, not the nearest one.
        /// </summary>
        public AirfieldPlateResults FindPlates(Aerodrome airfield)
        {
            AirfieldPlateResults results;
            if (airfield.IcaoEntity != null)
            {
                if (resultsByIcao.TryGetValue(airfield.IcaoEntity, out results))
                    return results;
                return null;
            }
            else
            {
                if (resultsByPosition.TryGetValue(EarthPosition.ConvertToLong(airfield.Position), out results))
                    return results;

                // Failed to find using simple lookup. Try harder using distance calcs.
                foreach (KeyValuePair<long, AirfieldPlateResults> kvp in resultsByPosition)
                {
                    EarthPosition ep = EarthPosition.ConvertFromLong(kvp.Key);
                    if (Math.Abs(airfield.Position.LatitudeInDegrees - ep.LatitudeInDegrees) < 0.1 &&
                        Math.Abs(airfield.Position.LongitudeInDegrees - ep.LongitudeInDegrees) < 0.1 &&
                        GreatCircle.CalculateDistance(airfield.Position, ep) <= 0.5)
                        return kvp.Value;
                }

                return null;
            }
        }

        /// <summary>
        /// Skips ahead to the first AirfieldPlateIndex element and throws ArgumentException if
        /// there is none, then reads until that element closes. The Publishers element must come
        /// before any Airfield with plates, because plate publisher IDs are looked up in the
        /// dictionary it builds, which is null until then.
        /// </summary>
        public static List<AirfieldPlateResults> Deserialize(Stream stream)
        {
            XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { IgnoreWhitespace = true });
            if (!reader.ReadToFollowing("AirfieldPlateIndex"))
                throw new ArgumentException("stream");

            List<AirfieldPlateResults> result = new List<AirfieldPlateResults>();
            Dictionary<int, AirfieldPlatePublisher> publishers = null;
            while(reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "AirfieldPlateIndex")
                    break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Publishers")
                {
                    publishers = DeserializePublishers(reader);
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Airfield")
                {
                    // A null result, caused by an unreadable EffectiveDate, leaves the reader
                    // inside that Airfield; this loop then skips its remaining Plate elements,
                    // since it only acts on Publishers and Airfield elements.
                    AirfieldPlateResults aResult = DeserializePlateResults(reader, publishers);
                    if (aResult != null)
                        result.Add(aResult);
                }
            }
            return result;
        }

        /// <summary>
        /// Merges without a replacedPlates list, and no handler can be attached yet, so the merge
        /// raises no events anyone sees.
        /// </summary>
        public static AirfieldPlateContainer DeserializeContainer(Stream stream)
        {
            AirfieldPlateContainer container = new AirfieldPlateContainer();
            container.MergeResults(Deserialize(stream));
            return container;
        }


        /// <summary>
        /// Called with the reader on an Airfield element. ICAO, Position, ProductCode and
        /// CountryCode are each optional and fall back to null, long.MinValue, Guid.Empty and null.
        /// ValidityTime is required as fourteen digits in the yyyyMMddHHmmss pattern.
        /// </summary>
        private static AirfieldPlateResults DeserializePlateResults(XmlReader reader, Dictionary<int, AirfieldPlatePublisher> publishers)
        {
            IcaoEntity icao = null;
            if (reader.GetAttribute("ICAO") != null)
            {
                icao = IcaoEntity.GetIcaoEntity(reader.GetAttribute("ICAO"));
            }
            long position = long.MinValue;
            if (reader.GetAttribute("Position") != null)
            {
                position = long.Parse(reader.GetAttribute("Position"), NumberStyles.Integer, CultureInfo.InvariantCulture);
            }
            Guid productCode = Guid.Empty;
            if (reader.GetAttribute("ProductCode") != null)
            {
                productCode = new Guid(reader.GetAttribute("ProductCode"));
            }
            string countryCode = null;
            if (reader.GetAttribute("CountryCode") != null)
            {
                countryCode = reader.GetAttribute("CountryCode");
            }

            DateTime validityTime;
            try
            {
                validityTime = DateTime.ParseExact(reader.GetAttribute("ValidityTime"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }
            catch (Exception x)
            {
                // A missing attribute also lands here, because ParseExact throws on null; the
                // attribute's text goes into the message.
                throw new Exception("Failed to parse validityTime " + reader.GetAttribute("ValidityTime"), x);
            }
            // The parsed time is only labelled UTC, not converted.
            validityTime = DateTime.SpecifyKind(validityTime, DateTimeKind.Utc);

            AirfieldPlateResults aResult = new AirfieldPlateResults(icao, position, productCode, countryCode, validityTime);

            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Airfield")
                        break;
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Plate")
                    {
                        // ID, Publisher, Size, ProductCode and Type are required on each Plate. A
                        // missing or non-numeric value throws, and a publisher ID absent from the
                        // Publishers section throws KeyNotFoundException.
                        int plateId =int.Parse(reader.GetAttribute("ID"),CultureInfo.InvariantCulture);
                        AirfieldPlatePublisher publisher = publishers[int.Parse(reader.GetAttribute("Publisher"), CultureInfo.InvariantCulture)];
                        string name = reader.GetAttribute("Name");
                        string originalFilename = reader.GetAttribute("OriginalFilename");
                        int size = int.Parse(reader.GetAttribute("Size"), CultureInfo.InvariantCulture);
                        // The local productCode is overwritten with the plate's own code; aResult
                        // was already built with the airfield-level code, so it is unaffected.
                        productCode = new Guid(reader.GetAttribute("ProductCode"));
                        DateTime effectiveDate;
                        DateTime expiryDate;
                        // Unlike ValidityTime and ExpiresDate, which throw, a bad or missing
                        // EffectiveDate discards the whole Airfield result by returning null.
                        try
                        {
                            effectiveDate = DateTime.ParseExact(reader.GetAttribute("EffectiveDate"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                            effectiveDate = DateTime.SpecifyKind(effectiveDate, DateTimeKind.Utc);
                        }
                        catch(Exception)
                        {
                            return null;
                        }

                        // DateTime.MaxValue stands for "no expiry"; Serialize omits ExpiresDate
                        // for that value, so the round trip keeps it. A parsed ExpiresDate keeps
                        // an unspecified Kind, unlike EffectiveDate.
                        expiryDate = DateTime.MaxValue;
                        if (reader.GetAttribute("ExpiresDate") != null)
                        {
                            try
                            {
                                expiryDate = DateTime.ParseExact(reader.GetAttribute("ExpiresDate"), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                            }
                            catch (Exception x)
                            {
                                throw new Exception("Failed to parse expiresDate " + reader.GetAttribute("ExpiresDate"), x);
                            }
                        }
                        // Type is parsed as an int and narrowed to byte; values that are not
                        // defined members of AirfieldDocumentType become Unknown.
                        byte typeByte = (byte)int.Parse(reader.GetAttribute("Type"), CultureInfo.InvariantCulture);
                        AirfieldDocumentType type = Enum.IsDefined(typeof(AirfieldDocumentType), typeByte) ? (AirfieldDocumentType)typeByte : AirfieldDocumentType.Unknown;
                        bool withdrawn = false;
                        // bool.Parse accepts "True" or "False" in any case, which matches what
                        // Serialize writes.
                        if (reader.GetAttribute("Withdrawn") != null)
                            withdrawn = bool.Parse(reader.GetAttribute("Withdrawn"));

                        // Defaults to an empty string so Serialize always has a Category value to
                        // write.
                        string category = String.Empty;
                        if (reader.GetAttribute("Category") != null)
                            category = reader.GetAttribute("Category");

                        AirfieldPlate plate = new AirfieldPlate(plateId, publisher, icao, position, name, originalFilename, category, size, productCode, effectiveDate, expiryDate, type, withdrawn);

                        // Only GeoReferencing children are read; any other child elements of a
                        // Plate are passed over until the Plate closes.
                        if (!reader.IsEmptyElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Plate")
                                    break;

                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "GeoReferencing")
                                    ReadGeoReferencedPages(reader, plate.GeoReferencedPages);
                            }
                        }
                        
                        aResult.Results.Add(plate);
                    }
                }
            }

            return aResult;
        }

        /// <summary>
        /// Reads Publisher children until Publishers closes; a repeated ID keeps the last one read,
        /// and an empty element gives an empty dictionary.
        /// </summary>
        private static Dictionary<int, AirfieldPlatePublisher> DeserializePublishers(XmlReader reader)
        {
            Dictionary<int, AirfieldPlatePublisher> publishers = new Dictionary<int, AirfieldPlatePublisher>();
            if (!reader.IsEmptyElement)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Publishers")
                        break;
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Publisher")
                    {
                        AirfieldPlatePublisher publisher = new AirfieldPlatePublisher(int.Parse(reader.GetAttribute("ID"), CultureInfo.InvariantCulture), reader.GetAttribute("Name"));
                        publishers[publisher.ID] = publisher;
                    }
                }
            }
            return publishers;
        }

        /// <summary>
        /// Each results object is written once for every dictionary holding it, and each Airfield
        /// element carries only its first key in the order ICAO, Position, ProductCode,
        /// CountryCode. A result held under both ICAO and position is therefore written twice, both
        /// times with the ICAO attribute only. A result with no key throws NotSupportedException.
        /// </summary>
        public void Serialize(Stream stream)
        {
            List<AirfieldPlateResults> results = new List<AirfieldPlateResults>(resultsByIcao.Count + resultsByPosition.Count + resultsByProduct.Count + resultsByCountry.Count);
            results.AddRange(resultsByIcao.Values);
            results.AddRange(resultsByPosition.Values);
            results.AddRange(resultsByProduct.Values);
            results.AddRange(resultsByCountry.Values);

            // Collects each distinct publisher by ID, keeping the first object seen, so the
            // Publishers section written below precedes every Airfield, as Deserialize needs.
            Dictionary<int, AirfieldPlatePublisher> publishers = new Dictionary<int, AirfieldPlatePublisher>();
            foreach (AirfieldPlateResults result in results)
            {
                foreach (AirfieldPlate plate in result.Results)
                {
                    if (!publishers.ContainsKey(plate.Publisher.ID))
                        publishers[plate.Publisher.ID] = plate.Publisher;
                }
            }

            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 }))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("AirfieldPlateIndex");
                writer.WriteAttributeString("Produced", DateTime.UtcNow.ToString("yyyyMMddHHmmss"));
                writer.WriteStartElement("Publishers");
                foreach (AirfieldPlatePublisher publisher in publishers.Values)
                {
                    writer.WriteStartElement("Publisher");
                    writer.WriteAttributeString("ID", publisher.ID.ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Name", publisher.Name);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                foreach (AirfieldPlateResults result in results)
                {
                    writer.WriteStartElement("Airfield");
                    if (result.Icao != null)
                        writer.WriteAttributeString("ICAO", result.Icao.Identifier);
                    else if (result.Position != long.MinValue)
                        writer.WriteAttributeString("Position", result.Position.ToString(CultureInfo.InvariantCulture));
                    else if (!result.ProductCode.Equals(Guid.Empty))
                        writer.WriteAttributeString("ProductCode", result.ProductCode.ToString());
                    else if (result.CountryCode != null)
                        writer.WriteAttributeString("CountryCode", result.CountryCode);
                    else
                        throw new NotSupportedException();
                    // Written in the same fourteen-digit pattern, without converting to UTC, and
                    // Deserialize labels it UTC when reading it back.
                    writer.WriteAttributeString("ValidityTime", result.ValidityTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));

                    foreach (AirfieldPlate plate in result.Results)
                    {
                        writer.WriteStartElement("Plate");
                        writer.WriteAttributeString("ID", plate.ID.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Publisher", plate.Publisher.ID.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Name", plate.Name);
                        writer.WriteAttributeString("OriginalFilename", plate.OriginalFilename);
                        writer.WriteAttributeString("Category", plate.Category);
                        writer.WriteAttributeString("Size", plate.Size.ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("ProductCode", plate.ProductCode.ToString());
                        writer.WriteAttributeString("EffectiveDate", plate.EffectiveDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
                        if (plate.ExpiresDate != DateTime.MaxValue)
                            writer.WriteAttributeString("ExpiresDate", plate.ExpiresDate.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
                        // Written as the enum's numeric byte value, which Deserialize maps back
                        // and turns into Unknown if the value is undefined.
                        writer.WriteAttributeString("Type", ((byte)plate.Type).ToString(CultureInfo.InvariantCulture));
                        writer.WriteAttributeString("Withdrawn", plate.Withdrawn.ToString(CultureInfo.InvariantCulture));
                        // The GeoReferencing wrapper is written here; WriteGeoReferencedPages
                        // emits only the pages inside it.
                        if (plate.HasGeoReferencedPages)
                        {
                            writer.WriteStartElement("GeoReferencing");
                            WriteGeoReferencedPages(writer, plate.GeoReferencedPages);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
            }
        }

        /// <summary>
        /// Remembers the name of the element it was called on and reads GeoReferencedPage children
        /// until that element closes, so it works under any wrapper name. An empty wrapper returns
        /// at once, leaving list unchanged.
        /// </summary>
        public static void ReadGeoReferencedPages(XmlReader reader, List<GeoReferencingInformation> list)
        {
            string startEl = reader.Name;
            
            if (reader.IsEmptyElement)
                return;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == startEl)
                    break;

                if (reader.NodeType != XmlNodeType.Element || reader.Name != "GeoReferencedPage")
                    continue;

                int index = int.Parse(reader.GetAttribute("Index"), NumberStyles.Integer, CultureInfo.InvariantCulture);
                string description = null;
                if (reader.GetAttribute("Description") != null)
                    description = reader.GetAttribute("Description");
                float plateX = float.Parse(reader.GetAttribute("PlateX"), CultureInfo.InvariantCulture);
                float plateY = float.Parse(reader.GetAttribute("PlateY"), CultureInfo.InvariantCulture);
                float plateWidth = float.Parse(reader.GetAttribute("PlateWidth"), CultureInfo.InvariantCulture);
                float plateHeight = float.Parse(reader.GetAttribute("PlateHeight"), CultureInfo.InvariantCulture);
                // Orientation, FineRotation and AspectRatio are optional and default to NorthUp, 0
                // and 1.
                GeoReferencePlateOrientation orientation = GeoReferencePlateOrientation.NorthUp;
                if (reader.GetAttribute("Orientation") != null)
                    orientation = (GeoReferencePlateOrientation)(byte)int.Parse(reader.GetAttribute("Orientation"), NumberStyles.Integer, CultureInfo.InvariantCulture);
                float angle = 0;
                float mapAspectRatio = 1;
                if (reader.GetAttribute("FineRotation") != null)
                    angle = float.Parse(reader.GetAttribute("FineRotation"), CultureInfo.InvariantCulture);
                if (reader.GetAttribute("AspectRatio") != null)
                    mapAspectRatio = float.Parse(reader.GetAttribute("AspectRatio"), CultureInfo.InvariantCulture);

                // The defined-member check runs on the raw value, before the shift below; a page
                // failing it is skipped and its child elements are then passed over by this loop.
                if (!Enum.IsDefined(typeof(GeoReferencePlateOrientation), orientation))
                    continue;

                // WriteGeoReferencedPages adds 3 to the orientation when there is a fine rotation,
                // so a nonzero angle with a value of 3 or more takes it back: a written 4 with
                // FineRotation 2.5 reads as orientation 1 with angle 2.5.
                if (angle != 0 && ((byte)orientation >= 3))
                    orientation -= 3;

                // Built before the page's children are read, and points and the vertical profile
                // are added to this object afterwards.
                GeoReferencingInformation gri = new GeoReferencingInformation(index, description, plateX, plateY, plateWidth, plateHeight, orientation, mapAspectRatio, angle);

                if (!reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "GeoReferencedPage")
                            break;

                        if (reader.NodeType != XmlNodeType.Element)
                            continue;

                        if (reader.Name == "ReferencePoint")
                        {
                            // The page-level locals are reused for each point's coordinates; the
                            // page values already went into gri, so they are unaffected.
                            plateX = float.Parse(reader.GetAttribute("PlateX"), CultureInfo.InvariantCulture);
                            plateY = float.Parse(reader.GetAttribute("PlateY"), CultureInfo.InvariantCulture);
                            double lon = double.Parse(reader.GetAttribute("Longitude"), CultureInfo.InvariantCulture);
                            double lat = double.Parse(reader.GetAttribute("Latitude"), CultureInfo.InvariantCulture);
                            // The EarthPosition constructor is given longitude first, then
                            // latitude.
                            gri.Points.Add(new GeoReferencePoint(plateX, plateY, new EarthPosition(lon, lat)));
                        }
                        else if (reader.Name == "VerticalProfile")
                        {
                            plateX = float.Parse(reader.GetAttribute("PlateX"), CultureInfo.InvariantCulture);
                            plateY = float.Parse(reader.GetAttribute("PlateY"), CultureInfo.InvariantCulture);
                            plateWidth = float.Parse(reader.GetAttribute("PlateWidth"), CultureInfo.InvariantCulture);
                            plateHeight = float.Parse(reader.GetAttribute("PlateHeight"), CultureInfo.InvariantCulture);
                            float startX = float.Parse(reader.GetAttribute("StartX"), CultureInfo.InvariantCulture);
                            float finishX = float.Parse(reader.GetAttribute("FinishX"), CultureInfo.InvariantCulture);

                            double posLon = double.Parse(reader.GetAttribute("PositionLon"), CultureInfo.InvariantCulture);
                            double posLat = double.Parse(reader.GetAttribute("PositionLat"), CultureInfo.InvariantCulture);
                            float distance = float.Parse(reader.GetAttribute("Distance"), CultureInfo.InvariantCulture);

                            // A page keeps only the last VerticalProfile read, which replaces any
                            // earlier one.
                            gri.VerticalProfile = new VerticalProfileGeoref(plateX, plateY, plateWidth, plateHeight, startX, finishX, new EarthPosition(posLon, posLat), distance);
                        }
                    }
                }
                // Added only after its end element, so a page is complete when it joins the list.
                list.Add(gri);
            }

            return;
        }

        /// <summary>
        /// Writes one GeoReferencedPage element per entry inside whatever element the caller has
        /// open. Coordinates use six decimals in invariant culture, and a null Description is left
        /// out, which reads back as null.
        /// </summary>
        public static void WriteGeoReferencedPages(XmlWriter writer, List<GeoReferencingInformation> list)
        {
            foreach (GeoReferencingInformation gri in list)
            {
                writer.WriteStartElement("GeoReferencedPage");
                writer.WriteAttributeString("Index", gri.PageIndex.ToString(CultureInfo.InvariantCulture));

                if (gri.Description != null)
                    writer.WriteAttributeString("Description", gri.Description);

                writer.WriteAttributeString("PlateX", gri.PlateX.ToString("f6", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("PlateY", gri.PlateY.ToString("f6", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("PlateWidth", gri.PlateWidth.ToString("f6", CultureInfo.InvariantCulture));
                writer.WriteAttributeString("PlateHeight", gri.PlateHeight.ToString("f6", CultureInfo.InvariantCulture));
                // Adding 3 flags a fine rotation in the Orientation value; ReadGeoReferencedPages
                // subtracts it again when FineRotation is nonzero.
                if (gri.FineRotation != 0)
                    writer.WriteAttributeString("Orientation", ((byte)gri.Orientation + 3).ToString(CultureInfo.InvariantCulture));
                else writer.WriteAttributeString("Orientation", ((byte)gri.Orientation).ToString(CultureInfo.InvariantCulture));
                // AspectRatio and FineRotation are written only with a fine rotation, and the
                // angle keeps one decimal, so 2.54 is written as 2.5; without them the reader
                // falls back to 1 and 0.
                if (gri.FineRotation != 0)
                {
                    writer.WriteAttributeString("AspectRatio", gri.MapAspectRatio.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("FineRotation", gri.FineRotation.ToString("f1", CultureInfo.InvariantCulture));
                }
                foreach (GeoReferencePoint point in gri.Points)
                {
                    writer.WriteStartElement("ReferencePoint");
                    writer.WriteAttributeString("PlateX", point.PlateX.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PlateY", point.PlateY.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Longitude", point.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Latitude", point.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                // Omitted when there is no vertical profile, and the reader then leaves
                // VerticalProfile unset.
                if (gri.VerticalProfile != null)
                {
                    writer.WriteStartElement("VerticalProfile");
                    writer.WriteAttributeString("PlateX", gri.VerticalProfile.PlateX.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PlateY", gri.VerticalProfile.PlateY.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PlateWidth", gri.VerticalProfile.PlateWidth.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PlateHeight", gri.VerticalProfile.PlateHeight.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("StartX", gri.VerticalProfile.StartX.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("FinishX", gri.VerticalProfile.FinishX.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PositionLon", gri.VerticalProfile.Position.LongitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("PositionLat", gri.VerticalProfile.Position.LatitudeInDegrees.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Distance", gri.VerticalProfile.Distance.ToString("f6", CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }
    }
}
