/*
 * Wraps a ScheduledTimer as a reminder that shows the timer text with a localized "every N
 * minutes" line and speaks the text. Dismissing it zeroes the timer's counter, which restarts the
 * interval; until then the counter stays past Duration and the timer does not signal again.
 */
using System;
using System.Globalization;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Navigation
{
	internal class TimerReminder : Reminder
	{
		public TimerReminder(ScheduledTimer timer)
		{
			this.Timer = timer;
		}

		protected internal override void OnDismissed()
		{
			base.OnDismissed();
			this.Timer.ResetCounter();
		}

        public override void GetDisplayParameters(out SkyDemonWarningColors colors, out string headerText, out string detailText)
        {
            headerText = Timer.Text;
            detailText = String.Format(LanguageStrings.NoticeOccursEveryMinutes, Timer.Duration.ToString(CultureInfo.CurrentCulture));
            colors = SkyDemonColorTable.WhitePlanningWarningColors;
        }

		public override string GetSpeech()
		{
			return Timer.Text;
		}

		public ScheduledTimer Timer
		{
			get;
			private set;
		}

		
	}
}
