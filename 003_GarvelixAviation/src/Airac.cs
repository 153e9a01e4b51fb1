using System;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Provides utilities related to AIRAC.
	/// </summary>
	public static class Airac
	{
		/// <summary>
		/// Gets the start date of the AIRAC period containing an arbitrary epoch.
		/// </summary>
		/// <param name="epoch">The epoch at which to determine the period.</param>
		/// <returns>The period's start date UTC.</returns>
		public static DateTime GetAiracPeriodStartDate(DateTime epoch)
		{
			// Reference cycle start; periods step forward 28 days at a time from here.
			DateTime current = DateTime.SpecifyKind(new DateTime(2011, 3, 10), DateTimeKind.Utc);
			// Only steps forward, so an epoch before the reference date returns the reference date
			// itself; the loop runs once per period, so far-future dates cost more.
			while (epoch >= current.AddDays(28))
				current = current.AddDays(28);
			return current;
		}

		/// <summary>
		/// Gets the end date of the AIRAC period containing an arbitrary epoch.
		/// </summary>
		/// <param name="epoch">The epoch at which to determine the period.</param>
		/// <returns>The end of the period.</returns>
		public static DateTime GetAiracPeriodEndDate(DateTime epoch)
		{
			DateTime start = GetAiracPeriodStartDate(epoch);
			// An epoch that is exactly a period start also gets the date 28 days later as its end.
			if (start == epoch)
				return start.AddDays(28);
			return start.AddDays(28);
		}

		/// <summary>
		/// Gets the AIRAC period of the current date-time.
		/// </summary>
		public static DateTime CurrentPeriodStartDate
		{
			get { return GetAiracPeriodStartDate(DateTime.UtcNow); }
		}
	}
}
