/*
 * Watches changes to other aircraft and to the flight situation. Once enabled, it hands the
 * warning service a traffic warning for the urgent aircraft with the lowest severity value, or
 * null when there is none. Enabling is checked once until the next navigating change. The first
 * change that finds any aircraft while valid and flying turns warnings on only if a positioned
 * aircraft's last sighting has an unspecified threat type. The warning carries distance, height
 * difference and bearing relative to own track.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    internal class TrafficWarningService
    {
        public TrafficWarningService(OtherAircraftService otherAircraft, NavigationData navigationData, SituationService situationService, WarningService warningService)
        {
            this.otherAircraft = otherAircraft;
            this.navigationData = navigationData;
            this.situationService = situationService;
            this.warningService = warningService;

            otherAircraft.AircraftChanged += OnDependentItemChanged;
            situationService.SituationChanged += OnDependentItemChanged;
            navigationData.NavigatingChanged += OnNavigatingChanged;
        }

        private void OnNavigatingChanged(object sender, EventArgs e)
        {
            enabled = false;
            seenOtherAircraft = false;
        }

        private void OnDependentItemChanged(object sender, EventArgs e)
        {
            // Changes are ignored until all navigation data is valid and the situation is Flying,
            // so the one-time check below is not used up on the ground.
            if (!navigationData.AllValid || situationService.Situation != FlightSituation.Flying)
                return;
            if (!seenOtherAircraft && otherAircraft.AircraftCount != 0)
            {
                foreach (var aircraft in otherAircraft.AircraftWithPosition)
                    if (aircraft.LastSighting.ThreatType == AircraftThreatType.Unspecified)
                        enabled = true;

                // Set even when no aircraft qualified, so later aircraft cannot enable warnings
                // until a navigating change resets this flag.
                seenOtherAircraft = true;
            }

            // While enabled, each change replaces the warning, passing null once no urgent
            // aircraft remains.
            if (enabled)
                warningService.SetTrafficWarning(AnalyseTraffic());
        }

        private TrafficWarning AnalyseTraffic()
        {
            if (otherAircraft.AircraftCount == 0)
                return null;
            double minimumSeverity = double.MaxValue;
            OtherAircraft nearestAircraft = null;
            foreach (OtherAircraft aircraft in otherAircraft.AircraftWithPosition)
                if (aircraft.ThreatAnalysis.Type == AircraftThreatType.Urgent)
                {
                    // Of the urgent aircraft (each tracked one has a position), the one with the lowest
                    // severity value is chosen; ties keep the first one found.
                    if (aircraft.ThreatAnalysis.Severity < minimumSeverity)
                    {
                        minimumSeverity = aircraft.ThreatAnalysis.Severity;
                        nearestAircraft = aircraft;
                    }
                }
            if (nearestAircraft == null)
                return null;
            return GenerateTrafficWarning(nearestAircraft);
        }

        private TrafficWarning GenerateTrafficWarning(OtherAircraft aircraft)
        {
            double distance = GreatCircle.CalculateDistance(aircraft.LastSighting.Position, navigationData.Position);
            // The bearing is the difference between own track and the great-circle heading from
            // own position to the other aircraft.
            double relativeBearing = BearingUtilities.GetDifference((double)navigationData.Track, GreatCircle.CalculateHeading(navigationData.Position, aircraft.LastSighting.Position));
            // The height difference is the other aircraft's altitude minus own, so a positive
            // value means the other aircraft is higher.
            return new TrafficWarning(aircraft, (float)distance, (float)(aircraft.LastSighting.Altitude - navigationData.Altitude), (float)relativeBearing);
        }

        private OtherAircraftService otherAircraft;
        private NavigationData navigationData;
        private SituationService situationService;
        private WarningService warningService;
        private bool enabled;
        private bool seenOtherAircraft;
    }
}
