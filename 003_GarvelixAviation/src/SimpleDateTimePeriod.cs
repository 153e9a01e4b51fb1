/*
 * A start/finish time pair. It is empty when both ends equal DateTime.MinValue, which is the
 * default value and therefore also Empty. The constructor throws unless the start is strictly
 * before the finish.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	public struct SimpleDateTimePeriod
	{
		public static readonly SimpleDateTimePeriod Empty;

		public SimpleDateTimePeriod(DateTime start, DateTime finish)
		{
			if (start >= finish)
				throw new InvalidOperationException();

			this.Start = start;
			this.Finish = finish;
		}

		public DateTime Start;
		public DateTime Finish;

		public bool IsEmpty
		{
			get { return Start == DateTime.MinValue && Finish == DateTime.MinValue; }
		}

		/// <summary>
		/// Yields each midnight from the start's date while it is before Finish, keeping only dates
		/// inside the given range unless that range is empty. For example, the 1st at 18:00 to the
		/// 3rd at 06:00 yields the 1st, 2nd and 3rd.
		/// </summary>
		public IEnumerable<DateTime> EnumerateDays(SimpleDateTimePeriod dateRange)
		{
			for (DateTime date = Start.Date; date < Finish; date = date.AddDays(1))
				if (dateRange.IsEmpty)
					yield return date;
				else if (date >= dateRange.Start.Date && date < dateRange.Finish)
					yield return date;
		}

		public override string ToString()
		{
			return Start.ToString() + " - " + Finish.ToString();
		}

		public static SimpleDateTimePeriod CreateTest(string range)
		{
			// Expects two 12-digit yyyyMMddHHmm stamps at offsets 0 and 13, with one separator
			// character between them.
			var dtp1 = System.DateTime.ParseExact(range.Substring(0, 12), "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);
			var dtp2 = System.DateTime.ParseExact(range.Substring(13, 12), "yyyyMMddHHmm", System.Globalization.CultureInfo.InvariantCulture);

			return new SimpleDateTimePeriod(dtp1, dtp2);
		}
	}
}
