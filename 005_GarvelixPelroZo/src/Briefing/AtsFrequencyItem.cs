/*
 * Builds a three-column briefing row from a frequency detail. When the frequency has a map entity,
 * a click requests a highlight of that entity and its geometry, with map zooming and scrolling
 * turned off.
 */
using System;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Briefing
{
    // A simple derivation of TableViewThreeItem that just sets the clicked
    // event to request a highlighting in the MapHighlightingService
	class AtsFrequencyItem : TableViewThreeItem
	{
        private PlogFrequencyDetail frequency;
        private MapHighlightingService highlightingService;

        public AtsFrequencyItem(PlogFrequencyDetail frequency, MapHighlightingService highlightingService) : base(frequency.Callsign, frequency.Designation, frequency.FormattedFrequency,frequency.Color)
        {
            this.frequency = frequency;
            this.highlightingService = highlightingService;

            // Rows without an entity get no click handler, so clicking them sends no highlight
            // request.
            if (frequency.Entity != null)
            {
                Clicked += OnClicked;
            }
        }
   
        void OnClicked(object sender, EventArgs e)
        {
            HighlightRequestedEventArgs args = new HighlightRequestedEventArgs(frequency.Entity, Garvelix.Mapping.Entity.GetGeometry(frequency.Entity));
          
            // Asks for the highlight without moving the map view.
            args.ZoomAndScrollMap = false;
            highlightingService.RequestHighlight(args);
        }
	}
}
