/*
 * A reminder with fixed header and detail text drawn in the white planning colours. Its speech is
 * the header only when EnunciateHeader is set, and null otherwise.
 */
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Navigation
{
	internal class SimpleReminder : Reminder
	{
		public SimpleReminder(string header, string detail)
		{
			this.header = header;
			this.detail = detail;
		}

        public override void GetDisplayParameters(out SkyDemonWarningColors colors, out string headerText, out string detailText)
		{
			colors = SkyDemonColorTable.WhitePlanningWarningColors;
			headerText = header;
			detailText = detail;
		}

		public override string GetSpeech()
		{
			if (!EnunciateHeader)
				return null;
			return header;
		}

		public bool EnunciateHeader
		{
			get;
			set;
		}

		private string header;
		private string detail;
	}
}
