/*
 * Lists the instrument approach charts for one runway end and turns a chosen chart into an active
 * approach or an opened PDF. The constructor fetches the aerodrome's plates once and drops those
 * the filtering options reject. It stores each remaining plate's parsed name in its Tag, and
 * PopulateCore reads that back to pick the charts for the runway. OnPlateSelected then acts on the
 * cached file stored in each row's Tag.
 */
using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Navigation
{
	class InstrumentApproachScreen : SimpleTableViewController
	{
		ApplicationEnvironment environment;
		RunwayAtAirfield selectedRunway;
		List<AirfieldPlate> plates;
		
		public InstrumentApproachScreen (ApplicationEnvironment environment, RunwayAtAirfield selectedRunway)
		{
			this.environment = environment;
			this.selectedRunway = selectedRunway;
			this.Title = "Runway " + selectedRunway.RunwayEnd.Identifier + " Instrument Approach";
			
			AirfieldPlateResults results = environment.PlanningServices.PlateDownloadManager.FindPlates(selectedRunway.Airfield);
			plates = new List<AirfieldPlate>();
			// When FindPlates returns null, the list stays empty and PopulateCore adds no
			// category.
			if (results != null)
			{
				plates.AddRange(results.Results);
			}
			
			// Walking backwards lets RemoveAt delete entries without shifting the ones not yet
			// visited.
			for (int i = plates.Count - 1; i >= 0; i--)
			{
				if (!environment.Options.PlateFilteringOptions.DocumentPassesFiltering(plates[i], environment.Licensing.DeviceLogin))
				{
					plates.RemoveAt(i);
					continue;
				}
				
				plates[i].Tag = AirfieldDocumentName.Parse(plates[i].Type, plates[i].Name);
			}
		}
		
		protected override TableViewItemSource PopulateCore ()
		{
			List<TableViewCategory> categories = new List<TableViewCategory>();
			List<AirfieldPlate> instrumentPlates = new List<AirfieldPlate>();
			// The order of this walk does not matter, because SortInstrumentApproachPlates
			// re-sorts the matching charts before rows are built.
			for (int i = plates.Count - 1; i >= 0; i--)
			{
				AirfieldDocumentName name = (AirfieldDocumentName) plates[i].Tag;
				if (plates[i].Type == AirfieldDocumentType.InstrumentApproachChart &&
				    name.AppliesToRunway(selectedRunway.RunwayEnd.Identifier))
				{
					instrumentPlates.Add(plates[i]);
				}
			}
			
			if (instrumentPlates.Count != 0)
			{
				AirfieldPlate.SortInstrumentApproachPlates(instrumentPlates);
				List<TableViewItem> items = new List<TableViewItem>();
				foreach (AirfieldPlate plate in instrumentPlates)
				{
					CachedPlateFile file;
					environment.PlateFileManager.GetPlateCacheStatus(plate, out file);
					// Only charts with a cached file are clickable. The rest show as plain "Not
					// Downloaded" rows with no handler.
					if (file != null)
					{
						AirfieldDocumentName name = (AirfieldDocumentName) plate.Tag;
						LongTableViewItem item = new LongTableViewItem(name.CleanedName != null ? name.CleanedName : plate.Name)
						{
							Tag = file
						};
						item.Clicked += this.OnPlateSelected;
						items.Add(item);
					}
					else
					{
						items.Add(new TableViewDetailItem(plate.Name, "Not Downloaded"));
					}
				}
				categories.Add(new TableViewCategory(null, items));
			}
			
			return new TableViewItemSource(categories);
		}
		
		void OnPlateSelected (object sender, EventArgs e)
		{
			UserInterfaceHelpers.DismissPopovers();
			CachedPlateFile file = (CachedPlateFile) ((TableViewItem) sender).Tag;
			
			// Only the first geo-referenced page is used to build the explicit approach for the
			// centreline plotter. A chart without such pages is opened as a PDF instead.
			GeoReferencingInformation gEoReferencingInformation = file.HasGeoReferencedPages ? file.GeoReferencedPages[0] : null;
			if (gEoReferencingInformation != null)
			{
				environment.InFlightServices.ExtendedCentrelinePlotter.SelectExplicitApproach(new InstrumentApproach(selectedRunway.Airfield, selectedRunway.RunwayEnd, file.Plate, gEoReferencingInformation));
			}
			else
			{
				PlateWebViewController.LaunchPdf(file.Filename);
			}
		}
	}
}
