/*
 * Decides which airfield documents are shown and how they are labelled. The instrument categories
 * follow the planning options' IFR setting, and withdrawn licensed documents are hidden. A user
 * toggle can hide unpurchased products. Any planning-option change, or a real change to the
 * toggle, raises a property-change notice through the BufferedOptions base. GetPlateText builds
 * two display lines from a plate's name, publisher and license state.
 */
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using System;

namespace Garvelix.PelroZo.Briefing
{
    using Garvelix.Aviation;
    using Garvelix.Aviation.Managers;
    using Garvelix.PelroZo.Planning;
    using Garvelix.PelroZo.Properties;

    public class PlateFilteringOptions : BufferedOptions
    {
        private PlanningOptions planningOptions;
        private bool showUnpurchasedDocuments = true;

        public PlateFilteringOptions(PlanningOptions planningOptions)
        {
            this.planningOptions = planningOptions;
            // The lambda keeps this object subscribed to planningOptions. Every planning change,
            // IFR-related or not, raises a notice here.
            planningOptions.OptionsChanged += (o, e) => NotifyPropertyChanged();
        }

        public bool ShowWithdrawnDocuments { get { return false; } }
        public bool ShowUnpurchasedDocuments 
        { 
            get { return showUnpurchasedDocuments; }
            set 
            { 
                // Only a real change notifies, so setting the same value again raises nothing.
                if (value != showUnpurchasedDocuments)
                {
                    showUnpurchasedDocuments = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool ShowInstrumentApproachCharts { get { return planningOptions.Ifr; } }
        public bool ShowInstrumentSupportingDocuments { get { return planningOptions.Ifr; } }
        public bool ShowInstrumentArrivalDepartureCharts { get { return planningOptions.Ifr; } }
        public bool ShowOtherDocuments { get { return true; } }
        public bool ShowTextualInformation { get { return true; } }
        public bool ShowVisualApproachCharts { get { return true; } }
        public bool ShowAerodromeCharts { get { return true; } }

        /// <summary>
        /// These are the same four types that GetPlateTypeSortOrder places in groups 0 and 2.
        /// </summary>
        public static bool IsInstrumentPlate(AirfieldDocumentType type)
        {
            return type == AirfieldDocumentType.InstrumentApproachChart ||
                 type == AirfieldDocumentType.IacChart ||
                 type == AirfieldDocumentType.InstrumentSupportingDocument ||
                 type == AirfieldDocumentType.SupportingDocument;
        }

        /// <summary>
        /// Without a login, the second line is a fixed notice and withdrawal is not marked.
        /// Otherwise the publisher name gets at most one suffix. The purchase notice wins when a
        /// product code has no valid license, and expiry is checked only when that does not apply.
        /// An ExpiresDate of MaxValue means the plate never expires.
        /// </summary>
        internal static void GetPlateText(AirfieldPlate plate, DeviceLogin deviceLogin, 
            out string text1, out string text2)
        {
            if (deviceLogin == null)
            {
                text1 = plate.Name;
                text2 = "Not Logged In";
                return;
            }

            text1 = plate.Name;
            if (plate.Withdrawn)
                text1 += " (Withdrawn)";

            text2 = plate.Publisher.Name;

            if (plate.ProductCode != Guid.Empty && deviceLogin.FindValidLicense(plate.ProductCode) == null)
                text2 += " (" + LanguageStrings.DataRequiresPurchase + ")";
            else if (plate.ExpiresDate != DateTime.MaxValue && plate.ExpiresDate < DateTime.UtcNow)
                text2 += " (" + LanguageStrings.DataExpired + ")";
        }

        /// <summary>
        /// The checks run in order: the unpurchased gate, then the withdrawn gate, then the type
        /// switch. Documents without a product code pass both gates. Because ShowWithdrawnDocuments
        /// is always false, a withdrawn document with a product code is always rejected, while a
        /// withdrawn one without a code still reaches the switch.
        /// </summary>
        internal bool DocumentPassesFiltering(AirfieldPlate plate, DeviceLogin deviceLogin)
        {
            if (!ShowUnpurchasedDocuments && plate.ProductCode != Guid.Empty)
            {
                if (deviceLogin == null || deviceLogin.FindValidLicense(plate.ProductCode) == null)
                    return false;
            }

            if (plate.Withdrawn && plate.ProductCode != Guid.Empty)
            {
                if (!ShowWithdrawnDocuments)
                    return false;
                if (deviceLogin == null || deviceLogin.FindValidLicense(plate.ProductCode) == null)
                    return false;
            }

            // Every instrument category resolves to planningOptions.Ifr, so with IFR off an
            // instrument approach chart returns false. Types with no case fall to
            // ShowOtherDocuments, which is always true.
            switch(plate.Type)
            {
                case AirfieldDocumentType.AerodromeChart:
                    return ShowAerodromeCharts;
                case AirfieldDocumentType.TextualInformation:
                    return ShowTextualInformation;
                case AirfieldDocumentType.InstrumentApproachChart:
                    return ShowInstrumentApproachCharts;
                case AirfieldDocumentType.SupportingDocument:
                    return ShowInstrumentSupportingDocuments;
                case AirfieldDocumentType.VisualApproachChart:
                    return ShowVisualApproachCharts;
                case AirfieldDocumentType.IacChart:
                case AirfieldDocumentType.InstrumentSupportingDocument:
                    return ShowInstrumentArrivalDepartureCharts;
                case AirfieldDocumentType.ObstacleSafeguarding:
                case AirfieldDocumentType.NonAerodromeDocument:
                    // Always show this - no filter available.
                    return true;
                default:
                    return ShowOtherDocuments;
            }
        }
    }
}
