/*
 * Shows the journey's estimated landing time and total duration as a table row's detail text. The
 * text is recomputed when the row appears and whenever the journey's route changes while it is
 * visible; the handler is unhooked when the cell disappears.
 */
using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Planning
{
	internal class RouteLandingTimeTableItem : TableViewDetailItem
	{
		private Journey journey;
		public RouteLandingTimeTableItem(Journey journey)
			: base(SettingsScreen.TrimColon(Properties.LanguageStrings.LabelLanding), string.Empty)
		{
			this.journey = journey;
			Style = TableCellLayout.Value1;
		}

		protected internal override void OnWillAppear()
		{
			base.OnWillAppear();
			UpdateDetail();
			journey.RouteChanged += OnDependentItemChanged;
		}

		protected override void OnDidDisappear(TableCell oldCell)
		{
			base.OnDidDisappear(oldCell);
			journey.RouteChanged -= OnDependentItemChanged;
		}

		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			UpdateDetail();
		}

		private void UpdateDetail()
		{
			string timeString = FormattingOptions.Default.FormatTimeSpan(journey.TotalTime);

			// There are three cases. A takeoff time (not DateTime.MinValue) plus at least one leg
			// gives the landing time, legs without a takeoff time give only the duration through
			// DataAfter, and no legs gives the unavailable text.
			if (journey.TakeoffTime != DateTime.MinValue && journey.Legs.Count != 0)
			{
				DateTime landingTime = journey.TakeoffTime + journey.TotalTime;
				// The time alone is shown only if landing falls on the takeoff date; takeoff 23:00
				// plus 2h lands the next day, so the full date and time is shown.
				string dateString = landingTime.Date == journey.TakeoffTime.Date ? FormattingOptions.Default.FormatTime(landingTime) : FormattingOptions.Default.FormatDateTime(landingTime);

				Detail = dateString + " (" + timeString + ")";
			}
			else if (journey.Legs.Count != 0)
			{
				Detail = string.Format(Properties.LanguageStrings.DataAfter, timeString);
			}
			else
			{
				Detail = Properties.LanguageStrings.DataUnavailable;
			}
		}
	}
}
