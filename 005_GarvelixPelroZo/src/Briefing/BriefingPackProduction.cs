/*
 * Builds one print job for the briefing pack from the sections enabled in BriefingPackOptions,
 * adding one printable document per section in a fixed order: pilot log, en-route charts, virtual
 * radar, airfields, weather, NOTAM, and weight and balance. Sections that need a route or aircraft
 * data are left out when that data is missing. The list is then wrapped in a MultiPrintDocument
 * that uses the two-per-page setting.
 */
using System.Collections.Generic;
using System.Linq;
using Garvelix.PelroZo;
using System.Drawing.Printing;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.Aviation;

namespace Garvelix.PelroZo.Briefing
{
	static class BriefingPackProduction
	{
		public static MultiPrintDocument CreateBriefingPackDocument(ApplicationEnvironment environment)
		{
			var documents = new List<SkyDemonPrintDocument>();
			var briefingPackOptions = environment.Options.BriefingPackOptions;
			var deviceLogin = environment.Licensing.DeviceLogin;

		if (briefingPackOptions.IncludePlog)
			documents.Add(new PilotLogPrinter(environment.InFlightServices, deviceLogin, briefingPackOptions));
		if (briefingPackOptions.IncludeEnrouteCharts)
		{
			// With a route, the charts follow the selected journey; without one, a single point
			// chart at the configured en-route scale is printed around the local flight centre.
			if (environment.PlanningServices.Trip.SelectedJourney.Legs.Count > 0)
				documents.Add(new JourneyChartPrinter(environment.PlanningServices, environment.DataManager, environment.Trip,
					environment.Options, environment.SelectiveGeographyLoader, deviceLogin, environment.TerrainTileDiskCache));
			else
				documents.Add(new PointChartPrinter(deviceLogin, environment.PlanningServices.LocalFlightCentre, 
					environment.Options.EnrouteChartPrintingOptions.Scale, environment.DataManager, environment.Options, null,
					environment.Interface.MapController.RouteInteractionOverlay, environment.TerrainTileDiskCache));
		}
			if (briefingPackOptions.IncludeVirtualRadar)
			{
				// There is no fallback here: without legs, the virtual radar section is omitted.
				if (environment.PlanningServices.Trip.SelectedJourney.Legs.Count > 0)
				documents.Add(new VirtualRadarPrinter(environment.PlanningServices, environment.Options, deviceLogin));
			}
			if (briefingPackOptions.IncludeAirfieldInformation) 
		{
				// Adds one AirfieldPrinter, and so one section, for each airfield returned.
				foreach (Aerodrome airfield in environment.PlanningServices.GetInterestedAirfields(false))
					documents.Add(new AirfieldPrinter(airfield, environment.DataManager, environment.AirfieldFeedbackManager, environment.Options, deviceLogin, environment.TerrainTileDiskCache));
			}
			if (briefingPackOptions.IncludeWeather)
			{
				documents.Add(new TafMetarPrinter(environment.PlanningServices, environment.BulletinDownloadManager, environment.SigmetContainer, environment.TafMetarContainer, environment.Options.WeatherWarningOptions, deviceLogin, briefingPackOptions));
		}
			if (briefingPackOptions.IncludeNotam)
			{
				documents.Add(new NotamBriefPrinter(environment.PlanningServices, environment.NotamDownloadManager, environment.Options.NotamBriefingOptions, deviceLogin,	briefingPackOptions));
			}
			if(briefingPackOptions.IncludeWeightBalance)
			{
				if(environment.Trip.Aircraft.HasWeightAndBalance)
				{
					documents.Add(new WeightBalancePrintDocument(environment.PlanningServices, deviceLogin, environment.Options.BriefingPackOptions));
				}
			}
			// If nothing was added, the array is empty.
			return new MultiPrintDocument(documents.ToArray(), briefingPackOptions.TwoPerPage);
			
		}
	}
}
