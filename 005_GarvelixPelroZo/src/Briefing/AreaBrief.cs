/*
 * Builds a NOTAM briefing for a circle given by a centre and a radius. PrepareAreaBrief first
 * collects the aerodrome NOTAM through NarrowRouteBrief. It then adds en-route NOTAMs that reach
 * the circle and apply to one of the FIRs that GetFirsFromArea finds by intersecting airspace
 * geometry with the same circle. The list is sorted with NotamComparer, each NOTAM gets a group
 * heading, and runs of equal headings become categories, so the sort order decides the grouping.
 * The same FIR set feeds the unsupported-FIR and briefing-age warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Aviation;

using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing
{
    static class AreaBrief
    {
        /// <summary>
        /// Stops at the first FIR the NOTAM applies to. An empty sequence gives false.
        /// </summary>
        public static bool BelongsToAtLeastOneFir(this Notam notam, IEnumerable<IcaoEntity> firs)
        {
            foreach (var fir in firs)
            {
                if (notam.AppliesToFir(fir))
                    return true;
            }
            return false;
        }

        public static NotamBriefing PrepareAreaBrief(NotamAreaBriefParameters parameters)
        {
            var briefing = new NotamBriefing(new List<NotamBriefingCategory>(), new List<PlanningWarning>());

            List<Notam> notams = new List<Notam>();
            Dictionary<Notam, String> notamGroupHeadingTable = new Dictionary<Notam, string>();

            // The call fills notams itself. When it returns true, a yellow no-airfield notice is
            // added to the warnings.
            if (NarrowRouteBrief.AddAerodromeNotam(notams, parameters.DataManager.NotamManager, parameters.DataManager.WaypointManager, parameters.CentrePosition))
                briefing.Warnings.Add(new PlanningWarning(LanguageStrings.NoticeNOTAMNoAirfield, SkyDemonColorTable.YellowWarningColors));

            // calculate FIRs from the selected area (based on geometric intersection)
            var firs = GetFirsFromArea(parameters.DataManager.AirspaceManager, parameters.CentrePosition, parameters.Radius);

            // The search circle, tested against each NOTAM's own clipping region.
            var reg = new SphereRegion(parameters.CentrePosition, parameters.Radius);
            foreach (Notam notam in parameters.DataManager.NotamManager.FilteredNotams)
            {
                NotamScope scope = notam.Scope2;
                // Only the four en-route scopes have a case, so NOTAMs of any other scope are left
                // out of the area brief.
                switch (scope)
                {
                    case NotamScope.Enroute:
                    case NotamScope.En_Route_Low:
                    case NotamScope.En_Route_Medium:
                    case NotamScope.En_Route_High:
                        {
                            SphereRegion clippingRegion = notam.ClippingRegion;
                            // All four tests must pass: the clipping regions intersect, and the
                            // great-circle distance to the NOTAM position is within both radii
                            // summed (radius 20 with a NOTAM radius of 5 accepts positions up to
                            // 25 away). The NOTAM must also apply to a found FIR and not already
                            // be listed, for example by the aerodrome step.
                            if (clippingRegion.IntersectsWith(reg) &&
                                GreatCircle.CalculateDistance(parameters.CentrePosition, notam.Position) <= parameters.Radius + notam.Radius &&
                                notam.BelongsToAtLeastOneFir(firs) &&
                                !NarrowRouteBrief.AlreadyHaveNotam(notams, notam))
                            {
                                notams.Add(notam);
                            }
                            break;
                        }
                }
            }

            NotamComparer comparer = new NotamComparer(null, parameters.DataManager.WaypointManager.AerodromeManager);
            notams.Sort(comparer);

            // Headings are taken after sorting, from each NOTAM's primary category.
            foreach (Notam notam in notams)
            {
                int cat = comparer.GetPrimaryCategory(notam);
                notamGroupHeadingTable[notam] = comparer.GetNarrowRouteGroupHeadingText(notam, cat);
            }

            NotamBriefingCategory lastCategory = null;
            foreach (Notam notam in notams)
            {
                string heading = notamGroupHeadingTable[notam];
                // A category opens whenever the heading differs from the previous NOTAM's, so a
                // heading that recurs after a different one yields a second category with the same
                // name.
                if (lastCategory == null || lastCategory.Heading != heading)
                {
                    lastCategory = new NotamBriefingCategory(heading, new List<Notam>());
                    briefing.Categories.Add(lastCategory);
                }
                lastCategory.Notams.Add(notam);
            }

            // Both warning steps get the same FIR set that filtered the NOTAMs.
            briefing.PopulateUnsupportedFirWarnings(parameters.NotamDownloadManager, parameters.DataManager.NotamManager, firs);
            briefing.PopulateBriefingAgeWarnings(parameters.DataManager.NotamManager, firs, parameters.DataManager.AirspaceManager);

            return briefing;
        }

        /// <summary>
        /// Lazy: yields only FIR-type entries and filters again on each enumeration.
        /// </summary>
        private static IEnumerable<AirspaceEntity> GetFirs(IEnumerable<AirspaceEntity> airspace)
        {
            foreach (var item in airspace)
            {
                if (item.Type == AirspaceType.Fir)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Computes the set of FIRs intersecting the given area
        /// </summary>
        public static HashSet<IcaoEntity> GetFirsFromArea(IEnumerable<AirspaceEntity> airspaceSupply, EarthPosition centre, double radius)
        {
            var firs = new HashSet<IcaoEntity>();

            // Only FIR geometry is tested because of the prefilter; the type check below repeats
            // it.
            var buffer = GetAirspacesFromArea(GetFirs(airspaceSupply), centre, radius);

            foreach (var airspace in buffer)
            {
                if (airspace.Type == AirspaceType.Fir)
                {
                    // FIRs whose identifier fails IsValidIdentifier are dropped; the HashSet keeps
                    // one of each entity.
                    if (IcaoEntity.IsValidIdentifier(airspace.Identifier))
                    {
                        var entity = IcaoEntity.GetIcaoEntity(airspace.Identifier);
                        firs.Add(entity);
                    }
                }
            }
            return firs;
        }

        /// <summary>
        /// Lazy. The cheap clipping-region test runs first and the exact distance from the geometry
        /// to the centre second. The cast requires every Geometry to be a MultiplePointsGeometry,
        /// or it throws InvalidCastException.
        /// </summary>
        public static IEnumerable<AirspaceEntity> GetAirspacesFromArea(IEnumerable<AirspaceEntity> airspaces, EarthPosition centre, double radius)
        {
            var clippingRegion = new SphereRegion(centre, radius);

            foreach (var a in airspaces)
            {
                if (((MultiplePointsGeometry)a.Geometry).ClippingRegion.IntersectsWith(clippingRegion) &&
                            GeometryUtilities.DistanceFromGeometry(a.Geometry, centre) <= radius)
                {
                    yield return a;
                }
            }
        }
    }
}
