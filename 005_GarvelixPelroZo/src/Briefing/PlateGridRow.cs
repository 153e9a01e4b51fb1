/*
 * Maps each airfield document type to an icon image loaded from embedded resources. The static
 * constructor fills one shared dictionary before first use, and several types share a single Image
 * instance. The lookup method falls back to the general chart icon for any type without an entry
 * and stores that choice.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;
using System.Collections.Generic;
using System.Drawing;

namespace Garvelix.PelroZo.Briefing
{
    internal class PlateGridRow
    { 
        /// <summary>
        /// Shared by all callers; the static constructor writes it, and so do lookups that miss.
        /// </summary>
        static Dictionary<AirfieldDocumentType, Image> documentImages = new Dictionary<AirfieldDocumentType, Image>();

        static PlateGridRow()
        {
            documentImages[AirfieldDocumentType.Chart] = Image.FromStream(typeof(PlateGridRow).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.document.png"));
            documentImages[AirfieldDocumentType.EnrouteChart] = Image.FromStream(typeof(PlateGridRow).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.document_chart.png"));
            // Points at the already loaded Image rather than reading the resource again.
            documentImages[AirfieldDocumentType.AerodromeChart] = documentImages[AirfieldDocumentType.EnrouteChart];
            documentImages[AirfieldDocumentType.Sketch] = documentImages[AirfieldDocumentType.EnrouteChart];
            documentImages[AirfieldDocumentType.InstrumentApproachChart] = Image.FromStream(typeof(PlateGridRow).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.document_approachplate.png"));
            documentImages[AirfieldDocumentType.Diagram] = documentImages[AirfieldDocumentType.InstrumentApproachChart];
            documentImages[AirfieldDocumentType.Minima] = documentImages[AirfieldDocumentType.Diagram];
            documentImages[AirfieldDocumentType.TextualInformation] = Image.FromStream(typeof(PlateGridRow).Assembly.GetManifestResourceStream("Garvelix.SkyDemon.Resources.document_text.png"));
            documentImages[AirfieldDocumentType.AirfieldData] = documentImages[AirfieldDocumentType.TextualInformation];

        } 
        public static Image GetDocumentImage(AirfieldDocumentType plateType)
        {
            Image image;
            // On a miss, for example a type with no entry, the Chart icon is returned and recorded
            // under that type, so the next lookup finds it directly.
            if (!documentImages.TryGetValue(plateType, out image))
            {
                image = documentImages[AirfieldDocumentType.Chart];
                documentImages[plateType] = image;
            }
            return image;
        } 
    }
}
