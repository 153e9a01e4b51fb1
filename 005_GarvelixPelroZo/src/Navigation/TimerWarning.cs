/*
 * Warning for a scheduled timer that is both spoken and shown. The speech uses the timer's text at
 * low priority, and the banner shows that text with a detail line built from the timer's duration,
 * in white planning colours, dismissible and with no further information. A version number is
 * carried with the warning and can be changed after construction.
 */
using System;
using System.Globalization;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;

using LanguageStrings = Garvelix.PelroZo.Properties.LanguageStrings;

namespace Garvelix.PelroZo.Navigation
{
	internal class TimerWarning : FlyingWarning
	{
		public TimerWarning(ScheduledTimer timer, int version)
		{
			this.timer = timer;
			this.version = version;
		}

		public override SpeechItem ProduceSound(NavigationData navigationData)
		{
			return new SpeechItem(SkyDemonSound.Information, Timer.Text, SpeechPriority.Low);
		}

		public override void GetPresentationParameters(NavigationData navigationData, out SkyDemonWarningColors colors, out string headerText, out string detailText, out bool allowDismiss, out bool allowMoreInformation)
		{
			headerText = Timer.Text;
			detailText = string.Format(LanguageStrings.NoticeOccursEveryMinutes, Timer.Duration.ToString(CultureInfo.CurrentCulture));
			colors = PelroZoColorTable.WhitePlanningWarningColors;
			allowMoreInformation = false;
			allowDismiss = true;
		}

		public ScheduledTimer Timer
		{
			get { return timer; }
		}

		
		internal int Version
		{
			get { return version; }
			set { version = value; }
		}

		private ScheduledTimer timer;
		private int version;
	}
}
