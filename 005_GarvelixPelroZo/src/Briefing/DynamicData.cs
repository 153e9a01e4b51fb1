/*
 * Holds a plate id and an effective time window, and formats that window as one readable range
 * string using the default formatting options.
 */
using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
	public class DynamicData
	{
		private int plateId;
		private DateTime effectiveStartDate;
		private DateTime effectiveEndDate;

		public DynamicData(int plateId, DateTime effectiveStartDate, DateTime effectiveEndDate)
		{
			this.plateId = plateId;
			this.effectiveStartDate = effectiveStartDate;
			this.effectiveEndDate = effectiveEndDate;
		}

		public int PlateId
		{
			get { return this.plateId; }
		}

		public DateTime EffectiveStartDate
		{
			get { return this.effectiveStartDate; }
		}

		public DateTime EffectiveEndDate
		{
			get { return this.effectiveEndDate; }
		}

		public string GetFriendlyEffective()
		{
			return this.GetFriendlyEffective(" ");
		}

		public string GetFriendlyEffective(string delimiter)
		{
			string firstPart = FormattingOptions.Default.FormatDateTime(this.EffectiveStartDate);
			string secondPart;
			// When start and end fall on the same calendar day, the end shows only its time, so
			// 08:00 to 17:00 gives the full start followed by just 17:00.
			if (this.EffectiveEndDate.Date == this.EffectiveStartDate.Date)
			{
				secondPart = FormattingOptions.Default.FormatTime(this.EffectiveEndDate);
			}
			else
			{
				// An end exactly at midnight is shown one minute earlier, so 00:00 on the next day
				// reads as 23:59 of the day before.
				if (this.EffectiveEndDate.Date == this.EffectiveEndDate)
				{
					secondPart = FormattingOptions.Default.FormatDateTime(this.EffectiveEndDate.AddMinutes(-1));
				}
				else
				{
					secondPart = FormattingOptions.Default.FormatDateTime(this.EffectiveEndDate);
				}
			}

			return firstPart + " - " + secondPart;
		}
	}
}
