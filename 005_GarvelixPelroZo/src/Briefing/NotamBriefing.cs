/*
 * Builds NOTAM briefings. Each briefing is a list of headed categories of NOTAMs plus a list of
 * planning warnings. The aerodrome factory filters every known NOTAM itself, by the mapping time
 * window and by whether it applies to the airfield. The route and area factories pack their inputs
 * into parameter objects and hand them to NarrowRouteBrief and AreaBrief. Once categories are
 * filled, the populate methods append warnings about FIRs whose download is unsupported or absent,
 * and about stale stored briefings. NotamComparer orders NOTAMs into keyed groups and names each
 * group, and NotamBriefingOptions holds clamped proximity and area settings that notify listeners
 * only when a value actually changes.
 */
using System;
using System.Collections.Generic;
using System.Web;




using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using System.Globalization;

using Garvelix.Aviation.Managers;


namespace Garvelix.PelroZo.Briefing
{
    ///<summary>
    /// Class for creating NOTAM briefings
    ///</summary>
    internal class NotamBriefing
    {
        /// <summary>
        /// Keeps the two lists by reference rather than copying them. The factories pass new empty
        /// lists and then fill them through Categories and Warnings.
        /// </summary>
        public NotamBriefing(List<NotamBriefingCategory> categories, List<PlanningWarning> warnings)
        {
            this.categories = categories;
            this.warnings = warnings;
        }

        /// <summary>
        /// Yields at most one category, headed with the airfield name, plus warnings. When the FIR
        /// cannot be found it returns early, so the unsupported-FIR and age warnings are never
        /// added.
        /// </summary>
        public static NotamBriefing CreateAerodromeBriefing(
            DataManager dataManager,
            NotamDownloadManager notamDownloadManager,
            Aerodrome airfield)
        {
            if (airfield == null || airfield.IcaoEntity == null)
            {
                throw new ArgumentNullException();
            }

            NotamBriefing briefing = new NotamBriefing(new List<NotamBriefingCategory>(), new List<PlanningWarning>());

            // The FIR is only used for package checks and warnings. The NOTAMs themselves are
            // matched against the airfield's own entity.
            IcaoEntity firForAerodrome = dataManager.AirspaceManager.GetFirFromPoint(airfield.Position);

            if (firForAerodrome == null)
            {
                string errorString = "A NOTAM briefing is not available because the FIR for the specified airfield could not be determined.";
                // Red warning colours mark this as the only result: the briefing returned here has
                // no categories.
                briefing.Warnings.Add(new PlanningWarning(errorString, SkyDemonColorTable.RedWarningColors));
                return briefing;
            }

            List<Notam> applicableNotams = new List<Notam>();

            foreach (Notam notam in dataManager.NotamManager.AllNotams)
            {
                // Skips NOTAMs that start at or after MaxDate, or that end before MinDate unless
                // their end is estimated. With a 10:00–14:00 window, a NOTAM effective at 14:00 is
                // dropped. One ending at 09:00 is dropped unless UntilEstimated is set. One ending
                // exactly at 10:00 is kept, because the test is strict.
                if ((notam.EffectiveDate >= dataManager.NotamManager.MappingOptions.MaxDate)
                    || ((notam.UntilDate < dataManager.NotamManager.MappingOptions.MinDate)
                     && !notam.UntilEstimated))
                {
                    continue;
                }

                if (!notam.AppliesTo(airfield.IcaoEntity))
                {
                    continue;
                }

                applicableNotams.Add(notam);
            }

            if (applicableNotams.Count > 0)
            {
                briefing.Categories.Add(new NotamBriefingCategory(airfield.Name, applicableNotams));
            }

            // The blue "none in force" notice is added only when a package for the FIR is held.
            // Without one, an empty result is instead reported by the absent or unsupported
            // warnings added next.
            if (applicableNotams.Count == 0)
            {
                if (dataManager.NotamManager.GetPackageForFir(firForAerodrome) != null)
                {
                    string noNotamsString = "There are no NOTAMs in force for the selected airfield within the specified timeframe.";
                    briefing.Warnings.Add(new PlanningWarning(noNotamsString, SkyDemonColorTable.BlueWarningColors));
                }
            }

            // Wraps the single FIR in a set so the shared route and area warning logic can be
            // reused.
            briefing.PopulateUnsupportedFirWarnings(notamDownloadManager, dataManager.NotamManager, new HashSet<IcaoEntity>(new IcaoEntity[] { firForAerodrome }));

            briefing.PopulateBriefingAgeWarnings(dataManager.NotamManager, new IcaoEntity[] { firForAerodrome }, dataManager.AirspaceManager);

            return briefing;
        }

        public static NotamBriefing CreateNarrowRouteBrief(
            NotamBriefingOptions notamBriefingOptions, 
            DataManager dataManager, 
            NotamDownloadManager notamDownloadManager, 
            Journey journey, 
            PlanningPenetrationCalculation penetrationData)
        {
            // Copies the arguments into a parameter bag for the preparer. The threshold options
            // are built with false.
            NotamNarrowRouteBriefParameters brief = new NotamNarrowRouteBriefParameters();
            brief.DataManager = dataManager;
            brief.NotamDownloadManager = notamDownloadManager;
            brief.EnrouteAndWarningNotams = penetrationData.EnrouteAndWarningNotams;
            brief.PenetratedFirs = penetrationData.PenetratedFirs;
            brief.Journey = journey;
            brief.NotamBriefingOptions = notamBriefingOptions;
            brief.ThresholdOptions = new WarningThresholdOptions(false);

            // A null NOTAM sequence from the penetration data becomes an empty list, so the
            // preparer always receives a sequence to enumerate.
            if(brief.EnrouteAndWarningNotams == null)
            {
                brief.EnrouteAndWarningNotams = new List<Notam>();
            }

            return NarrowRouteBrief.PrepareNarrowRouteBrief(brief);
        }

        public static NotamBriefing CreateAreaBrief(
            EarthPosition areaCentre,
            double areaRadius,
            DataManager dataManager,
            NotamDownloadManager notamDownloadManager)
        {
            // Only position, radius and managers are passed. Area-brief options such as proximity
            // are not part of this parameter object.
            NotamAreaBriefParameters brief = new NotamAreaBriefParameters();

            brief.DataManager = dataManager;
            brief.NotamDownloadManager = notamDownloadManager;
            brief.CentrePosition = areaCentre;
            brief.Radius = areaRadius;

            return AreaBrief.PrepareAreaBrief(brief);
        }

        public static NotamBriefing CreateSelectedNotamBriefing(
            BriefingType briefingType,
            EarthPosition areaCentre,
            double areaRadius,
            NotamBriefingOptions options,
            DataManager dataManager,
            NotamDownloadManager notamDownloadManager,
            Journey journey,
            PlanningPenetrationCalculation penetrationData)
        {
            return null;
        }

        public List<NotamBriefingCategory> Categories
        {
            get { return categories; }
        }

        public List<PlanningWarning> Warnings
        {
            get { return warnings; }
        }

        /// <summary>
        /// Sorts the FIRs into two comma-style lists. Unsupported is tested first, so an
        /// unsupported FIR is never also reported as absent, even when no package is held.
        /// Identifiers are joined with the current culture's list separator plus a space, e.g.
        /// "EGTT, EGPX" where the separator is ",". The order follows HashSet enumeration. At most
        /// two yellow warnings result, one per non-empty list.
        /// </summary>
        public void PopulateUnsupportedFirWarnings(NotamDownloadManager notamDownloadManager, NotamManager notamManager, HashSet<IcaoEntity> applicableFirs)
        {
            string unsupportedFirs = null;
            string absentFirs = null;

            foreach (IcaoEntity fir in applicableFirs)
            {
                if (notamDownloadManager.IsNotamBriefingUnsupported(fir))
                {
                    if (unsupportedFirs == null)
                        unsupportedFirs = fir.Identifier;
                    else
                        unsupportedFirs = unsupportedFirs + CultureInfo.CurrentCulture.TextInfo.ListSeparator + " " + fir.Identifier;
                }
                else if (notamManager.GetPackageForFir(fir) == null)
                {
                    if (absentFirs == null)
                        absentFirs = fir.Identifier;
                    else
                        absentFirs = absentFirs + CultureInfo.CurrentCulture.TextInfo.ListSeparator + " " + fir.Identifier;
                }
            }

            if (unsupportedFirs != null)
            {
                string str = string.Format(Garvelix.PelroZo.Properties.LanguageStrings.NoticeNOTAMDownloadNotSupportedPermanent, unsupportedFirs);
                Warnings.Add(new PlanningWarning(str, SkyDemonColorTable.YellowWarningColors));
            }
            if (absentFirs != null)
            {
                string str = string.Format(Garvelix.PelroZo.Properties.LanguageStrings.NoticeNOTAMDownloadNotPresentTemporary, absentFirs);
                Warnings.Add(new PlanningWarning(str, SkyDemonColorTable.YellowWarningColors));
            }
        }

        /// <summary>
        /// For each FIR with a stored package, the age is the current UTC time minus the package's
        /// ValidAt. NotamDownloadManager decides whether that age deserves a warning. FIRs without
        /// a package are skipped silently, because the unsupported/absent warnings cover them.
        /// </summary>
        public void PopulateBriefingAgeWarnings(NotamManager notamManager, IEnumerable<IcaoEntity> firs, AirspaceManager airspaceManager)
        {
            foreach (IcaoEntity fir in firs)
            {
                DiskFirBriefing briefing = notamManager.GetPackageForFir(fir);
                if (briefing == null)
                    continue;
                TimeSpan shownAge = DateTime.UtcNow - briefing.ValidAt;
                if (!NotamDownloadManager.ShouldWarnAboutStaleBriefing(shownAge))
                    continue;
                // Names the FIR stored in the package, preferring its airspace name over the bare
                // identifier.
                string firName = GetFirDescription(airspaceManager, briefing.Fir);
                string ageFormatted = FormattingOptions.Default.FormatTimeSpan(shownAge);
                string notice = string.Format(Garvelix.PelroZo.Properties.LanguageStrings.NoticeNOTAMDownloadNotSupportedTemporaryOld, firName, ageFormatted);
                // Unlike the other warnings, this one uses the constructor without an explicit
                // colour table.
                Warnings.Add(new PlanningWarning(notice));
            }
        }

        /// <summary>
        /// Scans every airspace linearly for an FIR whose identifier matches. When none matches,
        /// the identifier itself is used as the description.
        /// </summary>
        private static string GetFirDescription(AirspaceManager airspaceManager, IcaoEntity fir)
        {
            foreach (AirspaceEntity airspace in airspaceManager)
            {
                if (airspace.Type == AirspaceType.Fir && airspace.Identifier == fir.Identifier)
                    return airspace.Name;
            }
            return fir.Identifier;
        }

        /// <summary>
        /// Returns true at the first FIR the NOTAM applies to, and false for an empty list.
        /// </summary>
        public static bool NotamBelongsToFir(IList<IcaoEntity> firs, Notam notam)
        {
            foreach (IcaoEntity fir in firs)
            {
                if (notam.AppliesToFir(fir))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decides purely from Code1, Code2 and Radius. A Radius of 100 or more adds two cases: the
        /// OE/CH pair, and any Code2 of XX. For example, Code1 "AB" with Code2 "XX" is not misc at
        /// radius 50 but is misc at radius 150. A Code2 of TT is misc at any radius.
        /// </summary>
        public static bool IsNotamMiscInformation(Notam notam)
        {
            if (notam.Code2 == "XX" && notam.Code1 == "AF")
                return true;
            if (notam.Radius >= 100)
            {
                if (notam.Code1 == "OE" && notam.Code2 == "CH")
                    return true;
                if (notam.Code2 == "XX")
                    return true;
            }
            if (notam.Code2 == "TT")
                return true;
            return false;
        }

        private List<NotamBriefingCategory> categories;
        private List<PlanningWarning> warnings;
    }

    internal class NotamBriefingCategory
    {
        /// <summary>
        /// Stores both values by reference; the NOTAM list is not copied.
        /// </summary>
        public NotamBriefingCategory(string heading, List<Notam> notams)
        {
            this.heading = heading;
            this.notams = notams;
        }
        String heading;
        List<Notam> notams;

        public string Heading
        {
            get { return heading; }
        }

        public List<Notam> Notams
        {
            get { return notams; }
        }
    }

    /// <summary>
    /// Public-field bag filled by CreateNarrowRouteBrief and consumed by
    /// NarrowRouteBrief.PrepareNarrowRouteBrief.
    /// </summary>
    internal class NotamNarrowRouteBriefParameters
    {
        public DataManager DataManager;
        public NotamDownloadManager NotamDownloadManager;

        public HashSet<IcaoEntity> PenetratedFirs;
        public Journey Journey;

        public IEnumerable<Notam> EnrouteAndWarningNotams;
        public WarningThresholdOptions ThresholdOptions;
        public NotamBriefingOptions NotamBriefingOptions;
    }

    /// <summary>
    /// Public-field bag filled by CreateAreaBrief and consumed by AreaBrief.PrepareAreaBrief.
    /// </summary>
    internal class NotamAreaBriefParameters
    {
        public DataManager DataManager;
        public NotamDownloadManager NotamDownloadManager;

        public EarthPosition CentrePosition;
        public double Radius;
    }

    /// <summary>
    /// Orders NOTAMs by group key from GetPrimaryCategory, ascending. The keys are 0 takeoff, 3
    /// warnings, 4 enroute, 6 landing, 8 alternate, 10 other aerodromes, 20 misc and 99 others.
    /// Within a group, it orders by aerodrome (key 10 only), then effective date, then ItemE text.
    /// </summary>
    internal class NotamComparer : IComparer<Notam>
    {
        public NotamComparer(Journey journey, AerodromeManager aerodromeManager)
        {
            this.aerodromeManager = aerodromeManager;

            // With no journey or no legs, all three identifiers stay null. Aerodrome NOTAMs with
            // an identifier then fall through to the later keys.
            if (journey != null && journey.Legs.Count > 0)
            {
                startIdentifier = AirfieldFuzzyLookup(journey.Start.Position);
                finishIdentifier = AirfieldFuzzyLookup(journey.FinishPosition);
                if (journey.Alternate != null)
                { // else leaves alternateIdentifier as null, which is fine
                    alternateIdentifier = AirfieldFuzzyLookup(journey.Alternate.Finish.Position);
                }
            }
        }

        private string AirfieldFuzzyLookup(EarthPosition position)
        {
            // Returns null when no aerodrome is found or the one found has no ICAO entity. That
            // null identifier then simply never matches.
            Aerodrome aeros = aerodromeManager.FindNearest(position, 2);
            if (aeros != null && aeros.IcaoEntity != null)
            {
                return aeros.IcaoEntity.Identifier;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Each tie-breaker runs only when every earlier comparison is equal. The string
        /// comparisons use the culture-sensitive String.CompareTo.
        /// </summary>
        public int Compare(Notam x, Notam y)
        {
            int xPriKey = GetPrimaryCategory(x);
            int yPriKey = GetPrimaryCategory(y);
            int priResult = xPriKey.CompareTo(yPriKey);
            if (priResult != 0)
            {
                return priResult;
            }

            // Where primary sort key is 10, we want to group them all together by EntityA.
            // If different aerodromes, just sort by identifier.
            if (xPriKey == 10 && x.SingleItemA != null && y.SingleItemA != null)
            {
                int singleCompareIdentifierResult = x.SingleItemA.Identifier.CompareTo(y.SingleItemA.Identifier);
                if (singleCompareIdentifierResult != 0)
                {
                    return singleCompareIdentifierResult;
                }
            }

            // Otherwise, sort by time after the primary.
            int effectiveResult = x.EffectiveDate.CompareTo(y.EffectiveDate);
            if (effectiveResult != 0)
            {
                return effectiveResult;
            }

            // If time is the same, sort by the NOTAM text.
            return x.ItemE.CompareTo(y.ItemE);
        }

        /// <summary>
        /// The order of checks sets precedence. A misc NOTAM at the finish airfield gets 6, not 20.
        /// An aerodrome NOTAM elsewhere with a Warning scope gets 3, not 10. When start and finish
        /// are the same airfield, its NOTAMs all get 0, because start is tested first.
        /// </summary>
        public int GetPrimaryCategory(Notam notam)
        {
            if (notam.IsAerodrome && notam.SingleItemA != null)
            {
                if (notam.SingleItemA.Identifier == startIdentifier)
                {
                    return 0;
                }
                else if (notam.SingleItemA.Identifier == finishIdentifier)
                {
                    return 6;
                }
                else if (notam.SingleItemA.Identifier == alternateIdentifier)
                {
                    return 8;
                }
            }
            if (NotamBriefing.IsNotamMiscInformation(notam))
            {
                return 20;
            }
            if (notam.Scope2 == NotamScope.Warning || notam.Scope2 == NotamScope.AerodromeWarning)
            {
                return 3;
            }
            if (notam.Scope2 == NotamScope.AerodromeEnroute || notam.Scope2 == NotamScope.Enroute)
            {
                return 4;
            }
            if (notam.IsAerodrome && notam.SingleItemA != null)
            {
                return 10;
            }

            return 99;
        }

        /// <summary>
        /// Expects the key GetPrimaryCategory gave this same NOTAM. The aerodrome cases read
        /// notam.SingleItemA, which only those keys guarantee is non-null. Any unlisted key, such
        /// as 99, gives "Others".
        /// </summary>
        public string GetNarrowRouteGroupHeadingText(Notam notam, int sortKey)
        {
            switch (sortKey)
            {
                case 0:
                    return "Takeoff: " + GetAirfieldNameFromIdentifier(aerodromeManager, notam.SingleItemA);
                case 6:
                    return "Landing: " + GetAirfieldNameFromIdentifier(aerodromeManager, notam.SingleItemA);
                case 8:
                    return "Alternate: " + GetAirfieldNameFromIdentifier(aerodromeManager, notam.SingleItemA);
                case 10:
                    return "Enroute: " + GetAirfieldNameFromIdentifier(aerodromeManager, notam.SingleItemA);
                case 3:
                    return LanguageStrings.HeadingWarnings;
                case 4:
                    return LanguageStrings.HeadingEnroute;
                case 20:
                    return LanguageStrings.HeadingGeneralInformation;
                default:
                    return "Others";
            }
        }

        /// <summary>
        /// Falls back to the raw ICAO identifier when the aerodrome manager has no match.
        /// </summary>
        private static string GetAirfieldNameFromIdentifier(AerodromeManager aerodromeManager, IcaoEntity identifier)
        {
            Aerodrome aeros = aerodromeManager.FindByIcao(identifier);
            if (aeros != null)
            {
                return aeros.Name;
            }
            return identifier.Identifier;
        }

        private string alternateIdentifier;

        private string finishIdentifier;

        private string startIdentifier;

        private AerodromeManager aerodromeManager;
    }

    /// <summary>
    /// Narrow-route proximity settings and area-brief settings. Each setter raises a change
    /// notification only when the stored value actually differs.
    /// </summary>
    public class NotamBriefingOptions : BufferedOptions
    {
        #region Construction etc

        public NotamBriefingOptions() : base()
        {
            ;
        }

        #endregion

        #region Settings

        /// <summary>
        /// Clamped to 1–15 before comparing. Setting 20 stores 15, and 0.5 stores 1. Setting 20
        /// twice notifies once, because the second clamped value equals the stored one.
        /// </summary>
        public double HorizontalProximity
        {
            get { return horizontalProximity; }
            set
            {
                value = Math.Max(value, 1);
                value = Math.Min(value, 15);
                if (value != horizontalProximity)
                {
                    horizontalProximity = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Clamped to 5–50, so 60 stores 50 and 0 stores 5.
        /// </summary>
        public int VerticalProximity
        {
            get { return verticalProximity; }
            set
            {
                value = Math.Max(value, 5);
                value = Math.Min(value, 50);
                if (value != verticalProximity)
                {
                    verticalProximity = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether the briefing follows the route or covers the area around CentrePosition.
        /// </summary>
        public BriefingType BriefingType
        {
            get { return briefingType; }
            set
            {
                if (value != briefingType)
                {
                    briefingType = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The centre of an area brief.
        /// </summary>
        public EarthPosition CentrePosition
        {
            get { return centrePosition; }
            set
            {
                // Compares positions with the != operator; a notification fires only when that
                // operator reports a difference.
                if (value != centrePosition)
                {
                    centrePosition = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The radius of an area brief in nautical miles.
        /// </summary>
        public double Radius
        {
            get { return radius; }
            set
            {
                // Unlike the proximities, Radius is not clamped, so zero or negative values are
                // stored as given.
                if (value != radius)
                {
                    radius = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The initial values bypass the setters. They start within the clamp ranges, and Radius
        /// starts at zero.
        /// </summary>
        private int verticalProximity = 10;

        private double horizontalProximity = 5;

        private BriefingType briefingType = BriefingType.NarrowRoute;

        private EarthPosition centrePosition = EarthPosition.Unknown;

        private double radius;

        #endregion
    }

    /// <summary>
    /// Carries a single NOTAM for events. The getter returns the reference passed to the
    /// constructor.
    /// </summary>
    internal class NotamEventArgs : EventArgs
    {
        public NotamEventArgs(Notam notam)
        {
            this.notam = notam;
        }

        public Notam Notam
        {
            get { return notam; }
        }

        private Notam notam;
    }
}
