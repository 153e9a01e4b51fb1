/*
 * Shows a GPS or device-connection warning whose header and detail text come from its creator. It
 * also carries the location status and whether a backup should be offered. It speaks a fixed
 * high-priority "Device Connection Lost" alert only for the first loss of the device, and
 * otherwise uses the base warning's sound. It is shown in green and cannot be dismissed.
 */
using System;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Navigation
{
    internal class GpsWarning : FlyingWarning
    {
        string headerText;
        string detailText;

        public GpsWarning(string headerText, string detailText, NoLocationStatus noLocationStatus, bool offerBackup, bool firstLossOfDevice)
        {
            this.headerText = headerText;
            this.detailText = detailText;

            this.OfferBackup = offerBackup;
            this.NoLocationStatus = noLocationStatus;
            this.FirstLossOfDevice = firstLossOfDevice;
        }

        /// <summary>
        /// Only the first loss of the device gets its own spoken phrase; later warnings fall back
        /// to the base sound.
        /// </summary>
        public override SpeechItem ProduceSound(NavigationData navigationData)
        {
            if (FirstLossOfDevice)
            {
                var lostmsg = "Device Connection Lost";
                return new SpeechItem(SkyDemonSound.AlarmNonUrgent, lostmsg, SpeechPriority.High);
            }
            else
            {
                return base.ProduceSound(navigationData);
            }
        }

        /// <summary>
        /// The current property values are read here, so text changed after construction appears
        /// the next time the warning is shown.
        /// </summary>
        public override void GetPresentationParameters(NavigationData navigationData, out SkyDemonWarningColors colors, out String headerText, out string detailText, out bool allowDismiss, out bool allowMoreInformation)
        {
            headerText = this.HeaderText;
            detailText = this.DetailText;
            colors = SkyDemonColorTable.GreenPlanningWarningColors;
            allowDismiss = false;
            allowMoreInformation = false;
        }

        /// <summary>
        /// Both texts are settable, which lets an existing warning be reworded without building a
        /// new one.
        /// </summary>
        public string HeaderText { get { return this.headerText; } set { this.headerText = value; } }
        public string DetailText { get { return this.detailText; } set { this.detailText = value; } }

        internal bool OfferBackup { get; set; }
        public NoLocationStatus NoLocationStatus { get; private set; }
        public bool FirstLossOfDevice { get; private set; }
    }
}
