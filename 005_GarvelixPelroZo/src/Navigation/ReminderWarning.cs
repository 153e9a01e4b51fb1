/*
 * Wraps a Reminder as a flying warning. Its speech and all its display text and colours come from
 * the reminder itself. Reminders can be dismissed but offer no further information and draw
 * nothing on the map or the radar.
 */
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;

namespace Garvelix.PelroZo.Navigation
{
	/// <summary>
	/// Presents a reminder warning.
	/// </summary>
	class ReminderWarning : FlyingWarning
	{
		#region Member variables

		private Reminder reminder;

		#endregion

		#region Constructors
        
        public ReminderWarning(Reminder reminder)
		{
			this.reminder = reminder;
		}

		#endregion

		#region Attributes

        public Reminder Reminder
        {
            get
            {
                return reminder;
            }
        }
		
		#endregion

		#region Methods

		#region FlyingWarning overrides

		public override SpeechItem ProduceSound(NavigationData navigationData)
		{
            // When the reminder has no speech text, null is returned so nothing is announced.
            // Otherwise the text is spoken with the information sound at Low priority.
            string speechText = reminder.GetSpeech();
            if (!string.IsNullOrEmpty(speechText))
            {
                return new SpeechItem(SkyDemonSound.Information, speechText, SpeechPriority.Low);
            }
            return null;
		}

		public override void GetPresentationParameters(NavigationData navigationData,
			out SkyDemonWarningColors colors, out string headerText,
			out string detailText, out bool allowDismiss, 
            out bool allowMoreInformation)
		{
            // Colours, header and detail come straight from the reminder; only the two flags are
            // set here.
            reminder.GetDisplayParameters(out colors, out headerText, out detailText);
            allowMoreInformation = false;
            allowDismiss = true;
		}
		#endregion

		#endregion
	}
}
