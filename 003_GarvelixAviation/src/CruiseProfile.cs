/*
 * Holds a cruise performance table: a non-empty list of level, airspeed and fuel burn entries kept
 * sorted by level value, plus whether the airspeeds are indicated or true. Each entry points back
 * to its profile, so changing an entry's level re-sorts the list. Changes to entries or to the
 * profile are passed on through NotifyPropertyChanged to the owning aircraft.
 * GetIndicatedAirspeed, GetTrueAirspeed and GetFuelBurn all call FindPerformanceForAltitude, which
 * picks the bracketing entries and a blend factor from 0 to 1. They then blend linearly, and the
 * airspeed is converted through Altimetry when the table holds the other kind of speed.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
    public class CruiseProfile : FlightPerformanceProfile
    {
        #region Constructors

        /// <summary>
        /// Rejects an empty array or one holding a null entry before anything is stored. The list
        /// starts empty so that SetEntries can fill it, set each entry's back-reference and sort
        /// it.
        /// </summary>
        public CruiseProfile(string text, AirspeedType airspeedType, CruiseProfileEntry[] entries)
            : base(text)
        {
            if (entries.Length < 1)
                throw new ArgumentException();
            foreach (var entry in entries)
            {
                if (entry == null)
                    throw new ArgumentException();
            }

            this.airspeedType = airspeedType;

            this.entries = new List<CruiseProfileEntry>();
            this.SetEntries(entries);
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Replaces the whole table: each given entry is pointed at this profile and the list is
        /// sorted by level value before one change notification is raised. An empty array is
        /// refused, which keeps at least one entry for FirstEntry and for the fallback in
        /// FindPerformanceForAltitude.
        /// </summary>
        public void SetEntries(CruiseProfileEntry[] entries)
        {
            if (entries == null)
                throw new ArgumentNullException();
            if (entries.Length < 1)
                throw new ArgumentException();

            foreach (var entry in entries)   // bring them out first
                entry.CruiseProfile = null;

            this.entries.Clear();
            this.entries.AddRange(entries);

            foreach (var entry in entries)  // then put them in
                entry.CruiseProfile = this;

            this.SortEntries();
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Rejects null and an entry already in the list. CruiseProfileEntry does not override
        /// Equals, so Contains compares references. The list is then re-sorted so the new entry
        /// lands at its level's place.
        /// </summary>
        public void AddEntry(CruiseProfileEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException();

            if (entries.Contains(entry))
                throw new InvalidOperationException();

            entries.Add(entry);
            entry.CruiseProfile = this;

            this.SortEntries();
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Refuses an entry that is not in the list and refuses the only remaining entry, so the
        /// table never becomes empty. The back-reference is cleared so later changes to the removed
        /// entry no longer reach this profile. Removing an entry keeps the rest in order, so no
        /// re-sort is needed.
        /// </summary>
        public void DeleteEntry(CruiseProfileEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException();

            if (!this.entries.Contains(entry))
                throw new InvalidOperationException();

            if (this.entries.Count == 1)
                throw new InvalidOperationException();

            entry.CruiseProfile = null;
            entries.Remove(entry);
            NotifyPropertyChanged();
        }

        /// <summary>
        /// Orders entries by Level.Value ascending, whatever the level type. List.Sort is not
        /// stable, so entries with equal values may change places.
        /// </summary>
        void SortEntries()
        {
            entries.Sort((s1, s2) =>
            {
                return s1.Level.Value.CompareTo(s2.Level.Value);
            });
        }

        #endregion Public methods

        #region Public properties

        public override FlightPerformanceProfileType Type
        {
            get { return FlightPerformanceProfileType.Cruise; }
        }

        public AirspeedType AirspeedType
        {
            get { return this.airspeedType; }
            set
            {
                if (value != this.airspeedType)
                {
                    this.airspeedType = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Yields each entry through an iterator, so callers get a read-only sequence in level
        /// order rather than the list itself. Changing the table while a caller is enumerating
        /// makes the underlying list enumerator throw.
        /// </summary>
        public IEnumerable<CruiseProfileEntry> Entries { get { foreach (var entry in this.entries) yield return entry; } }

        /// <summary>
        /// After sorting, this is the entry with the lowest level value. It always exists because
        /// the table is never empty.
        /// </summary>
        public CruiseProfileEntry FirstEntry { get { return this.entries[0]; } }

        [Obsolete]
        public double FuelBurn { get { return this.FirstEntry.FuelBurn; } set { this.FirstEntry.FuelBurn = value; } }

        /// <summary>
        /// The first entry's airspeed, as FuelBurn is its fuel burn.
        /// </summary>
        public double Airspeed { get { return this.FirstEntry.Airspeed; } }

        #endregion Public properties

        #region Aircraft Performance model

        /// <summary>
        /// Blends the airspeed between the two bracketing entries. For example, entries at 2000
        /// with 100 and at 4000 with 120, asked for 3000, give 100 + 20 × 0.5 = 110. Unless the
        /// table holds indicated speeds, the blend is treated as true airspeed and converted to
        /// calibrated airspeed for that altitude.
        /// </summary>
        public override double GetIndicatedAirspeed(double altitude)
        {
            CruiseProfileEntry p1;
            CruiseProfileEntry p2;
            float interpolation;

            FindPerformanceForAltitude(altitude, out p1, out p2, out interpolation);

            var airspeed = p1.Airspeed + (p2.Airspeed - p1.Airspeed) * interpolation;

            if (this.AirspeedType == AirspeedType.Indicated)
                return airspeed;

            return Altimetry.TrueAirspeedToCalibratedAirspeed(airspeed, altitude);
        }


        /// <summary>
        /// Mirrors GetIndicatedAirspeed: a true-airspeed table returns the blend unchanged, and any
        /// other type is converted from calibrated to true airspeed for the altitude.
        /// </summary>
        public override double GetTrueAirspeed(double altitude)
        {
            CruiseProfileEntry p1;
            CruiseProfileEntry p2;
            float interpolation;

            FindPerformanceForAltitude(altitude, out p1, out p2, out interpolation);

            var airspeed = p1.Airspeed + (p2.Airspeed - p1.Airspeed) * interpolation;
            if (this.AirspeedType == AirspeedType.True)
                return airspeed;

            return Altimetry.CalibratedAirspeedToTrueAirspeed(airspeed, altitude);
        }

        /// <summary>
        /// Only entries whose level type is VFL take part. An entry within 10 of the altitude is
        /// used on its own. Otherwise the nearest VFL entries below and above are found, and with
        /// both the fraction of the way between them is returned; for example, 2500 between 2000
        /// and 4000 gives 0.25. With only one side found, that entry is used flat, so altitudes
        /// past the table's ends hold the end value. A single-entry table, or one with no VFL
        /// entry, falls back to the first entry.
        /// </summary>
        private void FindPerformanceForAltitude(double altitude, out CruiseProfileEntry performance1, out CruiseProfileEntry performance2, out float interpolation)
        {
            if (this.entries.Count > 1)
            {
                CruiseProfileEntry lowest = null;
                CruiseProfileEntry highest = null;

                foreach (var entry in entries)
                {
                    if (entry.Level.Type != VerticalPositionType.VFL)
                        continue;

                    if (Math.Abs(altitude - entry.Level.Value) < 10)
                    {
                        interpolation = 0;
                        performance1 = entry;
                        performance2 = entry;
                        return;
                    }

                    // An entry exactly at the altitude never reaches this test, because the 10
                    // tolerance above already caught it, so the two branches cover every remaining
                    // entry.
                    if (entry.Level.Value < altitude)
                    {
                        if (lowest == null || entry.Level.Value > lowest.Level.Value)
                        {
                            lowest = entry;
                        }
                    }
                    else if (entry.Level.Value > altitude)
                    {
                        if (highest == null || entry.Level.Value < highest.Level.Value)
                        {
                            highest = entry;
                        }
                    }
                }

                if (lowest != null && highest != null)
                {
                    interpolation = ((float)altitude - lowest.Level.Value) / (highest.Level.Value - lowest.Level.Value);
                    // With lowest strictly below and highest strictly above the altitude, the
                    // fraction already lies between 0 and 1, and this clamp only keeps it there.
                    interpolation = Math.Max(Math.Min(interpolation, 1), 0);
                    performance1 = lowest;
                    performance2 = highest;
                    return;
                }
                else if (lowest != null)
                {
                    interpolation = 0;
                    performance1 = lowest;
                    performance2 = lowest;
                    return;
                }
                else if (highest != null)
                {
                    interpolation = 0;
                    performance1 = highest;
                    performance2 = highest;
                    return;
                }
            }

            interpolation = 0;
            performance1 = entries[0];
            performance2 = entries[0];
        }

        /// <summary>
        /// Uses the same bracketing and blend as the airspeeds, with no airspeed-type conversion.
        /// For example, fuel burns of 20 and 30 at a fraction of 0.25 give 22.5.
        /// </summary>
        public double GetFuelBurn(double altitude)
        {
            CruiseProfileEntry performance1;
            CruiseProfileEntry performance2;
            float interpolation;

            FindPerformanceForAltitude(altitude, out performance1, out performance2, out interpolation);

            double fuelBurn = performance1.FuelBurn + (performance2.FuelBurn - performance1.FuelBurn) * interpolation;

            return fuelBurn;
        }

        #endregion Aircraft Performance model

        #region Miscellaneous

        /// <summary>
        /// Only Indicated maps to IAS; every other airspeed type shows as TAS.
        /// </summary>
        public string FriendlyAirspeedType
        {
            get
            {
                if (this.AirspeedType == AirspeedType.Indicated)
                    return "IAS";

                return "TAS";
            }
        }

        public override string ToString()
        {
            return this.Text;
        }

        #endregion Miscellaneous

        #region Callbacks from CruiseProfileEntry

        /// <summary>
        /// Called from an entry's Level setter so the list stays sorted after a level edit. The
        /// entry argument is not used because the whole list is re-sorted.
        /// </summary>
        internal void NotifyEntryLevelChanged(CruiseProfileEntry cruiseProfileEntry)
        {
            SortEntries();
            NotifyPropertyChanged();
        }

        #endregion Callbacks from CruiseProfileEntry

        #region Public summary

        /// <summary>
        /// A single entry is shown as its level and formatted airspeed. More than one is shown as a
        /// count, for example "3 level, speed and fuel burn entries".
        /// </summary>
        public string Summarise()
        {
            if (entries.Count == 1)
                return entries[0].Level.ToString() + ", " + FormattingOptions.Default.FormatSpeed(entries[0].Airspeed);

            return entries.Count.ToString() + " level, speed and fuel burn entries";
        }

        #endregion Public summary

        /// <summary>
        /// Tries altitudes 1000, 2000, 3000 and so on, and returns the first one that no entry's
        /// level equals. For example, entries at 1000 and 2000 give 3000.
        /// </summary>
        public VerticalPosition GetNextAvailableLevel()
        {
            int level = 1000;

            while (true)
            {
                var vp = VerticalPosition.Altitude(level);
                if (!DoWeHaveEntryForLevel(vp))
                    return vp;

                level += 1000;
            }
        }

        private bool DoWeHaveEntryForLevel(VerticalPosition level)
        {
            foreach (var entry in entries)
            {
                if (entry.Level == level)
                    return true;
            }

            return false;
        }

        #region Private Fields

        /// <summary>
        /// Never empty after construction, because SetEntries refuses empty arrays and DeleteEntry
        /// refuses to remove the last entry.
        /// </summary>
        private List<CruiseProfileEntry> entries;
        private AirspeedType airspeedType;

        #endregion Private Fields
    }
}
