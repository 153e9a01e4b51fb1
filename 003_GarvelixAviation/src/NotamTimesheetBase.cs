/*
 * Parses the schedule text of a NOTAM item D into a tree of timesheets, then answers whether a
 * time period at a given position falls inside that schedule. DecodeItemD splits the text on
 * commas. Each part is normalised by PreprocessFixes and then tokenised with
 * SigmetHeader.GetNextToken. Its first token picks one of three forms: a bare time group, weekdays
 * followed by time groups, or dates followed by time groups, with an optional EXC clause. The
 * results combine into LogicalOrTimesheet (true if any child matches) and
 * ExcludingDaysOrDatesTimesheet (drops excluded days before asking its inner timesheet), with
 * TimesOfDayTimesheet leaves. Any parse failure makes the whole decode return null.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation.Weather;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Root of the timesheet tree. Each subclass answers IntersectsWith for a period and a
	/// position; the position is only used to work out sunrise and sunset.
	/// </summary>
	public abstract class NotamTimesheetBase
	{
		public abstract bool IntersectsWith(SimpleDateTimePeriod period, EarthPosition position);

		/// <summary>
		/// effectiveDate and untilDate bound every date the text may name. The text is expected in
		/// upper case, because months, days and keywords are matched exactly.
		/// </summary>
		public static NotamTimesheetBase DecodeItemD(string itemD, DateTime effectiveDate, DateTime untilDate)
		{
			// One explicitDate is shared by every comma-separated part through ref. A month named
			// in one part therefore still applies to bare day numbers in later parts, for example
			// "APR 10 1000-1200, 12 1400-1500".
			DateTime explicitDate = DateTime.MinValue;
			if(itemD.IndexOf(',') == -1) return ParseDatesTimesEntries(itemD, ref explicitDate, effectiveDate, untilDate);
			string[] ss = itemD.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			NotamTimesheetBase[] timesheets = new NotamTimesheetBase[ss.Length];
			for(int i = 0; i < ss.Length; i++)
			{
				timesheets[i] = ParseDatesTimesEntries(ss[i].Trim(), ref explicitDate, effectiveDate, untilDate);
				// A single part that fails to parse makes the whole item fail, rather than
				// yielding a partial schedule.
				if(timesheets[i] == null) return null;
			}
			return new LogicalOrTimesheet(timesheets);
		}

		/// <summary>
		/// Removes whitespace on either side of each '-' and restarts the scan after every removal,
		/// so "SUN - THU" becomes "SUN-THU" and "0600 - 1800" becomes "0600-1800". It then joins
		/// "SR MINUS" / "SS PLUS" and similar into one word, so "SR MINUS15" becomes the single
		/// token "SRMINUS15".
		/// </summary>
		static string PreprocessFixes(string itemD)
		{
			for(int i = 0; i < itemD.Length; i++)
			{
				if(itemD[i] == '-')
				{
					if((i < itemD.Length - 1) && char.IsWhiteSpace(itemD, i + 1))
					{
						itemD = itemD.Substring(0, i + 1) + itemD.Substring(i + 2);
						// Setting i to -1 restarts the loop at index 0 after the string has
						// shrunk, so characters that have shifted position are still checked.
						i = -1;
						continue;
					}
					if((i > 0) && char.IsWhiteSpace(itemD, i - 1))
					{
						itemD = itemD.Substring(0, i - 1) + itemD.Substring(i);
						i = -1;
						continue;
					}
				}
			}
			if(itemD.IndexOf("SR MINUS") != -1 || itemD.IndexOf("SS MINUS") != -1 || itemD.IndexOf("SR PLUS") != -1 || itemD.IndexOf("SS PLUS") != -1)
			{
				itemD = itemD.Replace("SR MINUS", "SRMINUS").Replace("SS MINUS", "SSMINUS").Replace("SR PLUS", "SRPLUS").Replace("SS PLUS", "SSPLUS");
			}
			return itemD;
		}

		/// <summary>
		/// True for one weekday such as "MON", or a range such as "MON-FRI" whose two halves are
		/// both weekdays.
		/// </summary>
		static bool IsDaysSpecifier(string token)
		{
			if(token.Length == 3) return TimesOfDayTimesheet.ParseDayOfWeek(token) != -1;
			if(token.Length == 7)
			{
				if(token[3] != '-') return false;
				return TimesOfDayTimesheet.ParseDayOfWeek(token.Substring(0, 3)) != -1 && TimesOfDayTimesheet.ParseDayOfWeek(token.Substring(4, 3)) != -1;
			}
			return false;
		}

		/// <summary>
		/// Returns null on any token that is not a weekday or a weekday range. When stopping at a
		/// time group, the caller only succeeds if nextToken was set, so input that runs out after
		/// the days counts as a failure. Without stopAtTimegroup it reads to the end of the text,
		/// so in an EXC clause the days must come last.
		/// </summary>
		static BitArray ReadDaysUntilStop(string token, string itemD, ref int position, bool stopAtTimegroup, out string nextToken)
		{
			// This routine may be given a single explicit day ("SUN") or a range ("SUN - THU"); when we come out, the nextToken
			// parameter contains the next token. We read up until a day, a range of days, or a timegroup.
			BitArray days = new BitArray(7);
			nextToken = null;
			while(true)
			{
				if(stopAtTimegroup && ((token == "H24") || TimesOfDayTimesheet.IsTimeGroup(token)))
				{
					nextToken = token;
					return days;
				}
				if(token.Length == 0) return days;
				if(token.Length == 3)
				{
					int index = TimesOfDayTimesheet.ParseDayOfWeek(token);
					if(index == -1) return null;
					days[index] = true;
				}
				else if(token.Length == 7)
				{
					if(!TimesOfDayTimesheet.SetDaysOfWeek(days, token)) return null;
				}
				else return null;
				// Several day tokens accumulate into the same mask, so "MON WED FRI" sets three
				// bits.
				token = SigmetHeader.GetNextToken(itemD, ref position);
			}
		}

		/// <summary>
		/// Dispatches on the first meaningful token. A time group means every day; weekdays lead to
		/// a weekday mask; a date token starts the date-range grammar. Anything else returns null.
		/// </summary>
		private static NotamTimesheetBase ParseDatesTimesEntries(string itemD, ref DateTime explicitDate, DateTime effectiveDate, DateTime untilDate)
		{
			itemD = PreprocessFixes(itemD);
			int position = 0;
			string token = SigmetHeader.GetNextToken(itemD, ref position);
			// A leading "EVERY" and/or "DAILY" is skipped, so "DAILY 0600-1800" is handled like a
			// bare "0600-1800".
			if(token == "EVERY") token = SigmetHeader.GetNextToken(itemD, ref position);
			if(token == "DAILY") token = SigmetHeader.GetNextToken(itemD, ref position);

			if(TimesOfDayTimesheet.IsTimeGroup(token))
			{
				return CreateSingleOrMultipleTimesOfDay(TimesOfDayTimesheet.EveryDay, token, itemD, ref position, effectiveDate, untilDate);
			}
			if(IsDaysSpecifier(token))
			{
				// daySpecification.
				BitArray days = ReadDaysUntilStop(token, itemD, ref position, true, out var nextToken);
				if(days != null && !string.IsNullOrEmpty(nextToken))
				{
					return CreateSingleOrMultipleTimesOfDay(days, nextToken, itemD, ref position, effectiveDate, untilDate);
				}
				return null;
			}
			if(IsDateToken(token))
			{
				// Read the first date-token and then check what follows before deciding what to do with a first date.
				return CreateDateAndTimeRanges(token, itemD, ref position, ref explicitDate, effectiveDate, untilDate, false);
			}
			return null;
		}

		/// <summary>
		/// First loop: collects date periods, each a whole-day span [start, finish + 1 day), until
		/// a time group appears. Second loop: applies each time group to every collected period and
		/// reads EXC clauses. The result is one TimesOfDayTimesheet per time group and period, ORed
		/// together and wrapped by exclusions if any were given.
		/// </summary>
		static NotamTimesheetBase CreateDateAndTimeRanges(string token, string itemD, ref int position, ref DateTime explicitDate, DateTime effectiveDate, DateTime untilDate, bool excluding)
		{
			// token=date-token. 1 or more dates, then one or more time-groups [EXC ...].
			List<SimpleDateTimePeriod> dates = new List<SimpleDateTimePeriod>();
			for(;;)
			{
				// A bare day number is resolved against the current explicit month, or otherwise
				// against the NOTAM dates by GetDayInMonth.
				if(token.Length == 2) // DD
				{
					int dayOfMonth = ParseDayOfMonth(token);
					if(dayOfMonth == -1) return null;
					DateTime date = GetDayInMonth(explicitDate, effectiveDate, untilDate, dayOfMonth);
					if(date == DateTime.MinValue) return null;
					// A day that starts exactly where the previous period ends extends that
					// period. For example, "10 11 12" gives one period from day 10 to day 13
					// rather than three periods.
					if((dates.Count != 0) && (dates[dates.Count - 1].Finish == date))
					{
						// Combine two date ranges in one. e.g. 24APR-26APR
						dates[dates.Count - 1] = new SimpleDateTimePeriod(dates[dates.Count - 1].Start, date.AddDays(1));
					}
					else
					{
						dates.Add(new SimpleDateTimePeriod(date, date.AddDays(1)));
					}
				}
				else
				{
					if(token == "H24")
					{
						// H24 becomes a full-day time group and leaves the date loop immediately,
						// without reading another token.
						token = "0000-2400";
						break;
					}
					if(token.Length == 3) // MMM
					{
						int month = ParseMonth(token);
						if(month == -1) return null;
						// A month token sets only the month used for later day numbers; it adds no
						// period of its own.
						explicitDate = GetExplicitMonth(effectiveDate, month);
					}
					else if((token.Length == 7) && char.IsDigit(token, 0) && char.IsDigit(token, 1) && char.IsDigit(token, 2) && char.IsDigit(token, 3) && (token[4] == '-') && char.IsDigit(token, 5) && char.IsDigit(token, 6)) // /DDDD-DD
					{
						// Form "DD DDDD-DD DDDD": exactly one start day, a start time, a finish
						// day later in the same resolved month, then a finish time. It must end
						// the text and yields one continuous period, active all day, every day.
						// For example, "10 0600-12 1800" covers day 10 at 06:00 to day 12 at
						// 18:00.
						if((dates.Count != 1)) return null;
						var date = dates[dates.Count - 1];
						date.Start += TimesOfDayTimesheet.ParseHourMinute(token.Substring(0, 4));
						int finishDayOfMonth = ParseDayOfMonth(token.Substring(5, 2));
						if((finishDayOfMonth == -1) || (finishDayOfMonth <= date.Start.Day)) return null;

						token = SigmetHeader.GetNextToken(itemD, ref position);
						if(token.Length != 4 || !char.IsDigit(token, 0) || !char.IsDigit(token, 1) || !char.IsDigit(token, 2) || !char.IsDigit(token, 3)) return null;
						date.Finish = GetDayInMonth(explicitDate, effectiveDate, untilDate, finishDayOfMonth) + TimesOfDayTimesheet.ParseHourMinute(token);
						if(date.Finish == DateTime.MinValue) return null;
						token = SigmetHeader.GetNextToken(itemD, ref position);

						if(token.Length != 0) return null;
						return new TimesOfDayTimesheet(date, TimesOfDayTimesheet.EveryDay, new TimeSpan(0, 0, 0), new TimeSpan(24, 0, 0));
					}
					else if((token.Length == 5) && (token[2] == '-')) // DD-DD
					{
						int dayOfMonth = ParseDayOfMonth(token.Substring(0, 2));
						if(dayOfMonth == -1) return null;
						DateTime date = GetDayInMonth(explicitDate, effectiveDate, untilDate, dayOfMonth);
						if(date == DateTime.MinValue) return null;
						dayOfMonth = ParseDayOfMonth(token.Substring(3, 2));
						// The finish day must be after the start day and uses the start day's year
						// and month, so a DD-DD range never crosses a month end.
						if((dayOfMonth == -1) || (dayOfMonth <= date.Day)) return null;
						DateTime finish = new DateTime(date.Year, date.Month, dayOfMonth);
						SimpleDateTimePeriod range = new SimpleDateTimePeriod(date, finish.AddDays(1));
						dates.Add(range);
					}
					else if(token.Length == 6) // DDMMM
					{
						// Characters 0-1 are the start day and 3-5 a month. The start day is
						// resolved with the month in effect before this token. The month then
						// becomes the explicit month, and the next token is the finish day within
						// that month.
						int dayOfMonth = ParseDayOfMonth(token.Substring(0, 2));
						int month = ParseMonth(token.Substring(3, 3));
						if((dayOfMonth == -1) || (month == -1)) return null;
						DateTime start = GetDayInMonth(explicitDate, effectiveDate, untilDate, dayOfMonth);
						if(start == DateTime.MinValue) return null;
						explicitDate = GetExplicitMonth(effectiveDate, month);
						token = SigmetHeader.GetNextToken(itemD, ref position);
						dayOfMonth = ParseDayOfMonth(token);
						if(dayOfMonth == -1) return null;
						DateTime finish = new DateTime(explicitDate.Year, explicitDate.Month, dayOfMonth);
						SimpleDateTimePeriod range = new SimpleDateTimePeriod(start, finish.AddDays(1));
						dates.Add(range);
					}
					else if(token == "DAILY")
					{
						// e.g. ... DAILY 0518-1120.
					}
					else return null;
				}
				token = SigmetHeader.GetNextToken(itemD, ref position);
				// The date loop ends at the first time group. That token is then handled by the
				// second loop below.
				if(TimesOfDayTimesheet.IsTimeGroup(token))
				{
					// DATE_RANGE (with exclusions) day_of_week timegroup
					break;
				}
			}
			// Having read the sequence of date tokens, we check that the overall range doesn't extend beyond the NOTAM effective/until dates.
			if(dates.Count == 0) return null;
			foreach(SimpleDateTimePeriod p in dates)
			{
				// The stored Finish is the day after the last covered day, hence AddDays(-1)
				// before comparing with untilDate.
				if((p.Start < effectiveDate.Date) || (p.Finish.AddDays(-1) > untilDate)) return null;
			}

			// DATE_RANGE day_of_week timegroup
			List<NotamTimesheetBase> results = new List<NotamTimesheetBase>();
			BitArray excludingDays = null;
			List<DateTime> excludingDates = null;
			while(true)
			{
				if(TimesOfDayTimesheet.IsTimeGroup(token))
				{
					// One or more timegroups can follow the dates, which are then simply repeated each day: e.g. 2230-2245 and 2345-0315.
					foreach(SimpleDateTimePeriod date in dates)
					{
						// Each time group is combined with each date period, so 2 periods and 2
						// time groups give 4 timesheets.
						TimesOfDayTimesheet timesheet = TimesOfDayTimesheet.AttemptParseTimegroup(date, TimesOfDayTimesheet.EveryDay, token);
						if(timesheet == null) return null;
						results.Add(timesheet);
					}
				}
				else if(token == "EXC")
				{
					// Exclusions are checked only against timesheets already in results, so time
					// groups must come before EXC. ReadExclusions also consumes the rest of the
					// text, so EXC ends the entry.
					if(!ReadExclusions(itemD, ref position, ref excludingDays, ref excludingDates, effectiveDate, untilDate)) return null;
					if(excludingDates != null)
					{
						// Check that all of the excluded dates are within the defined date-range (no dates of occurrence, no exclusion).
						if(!CheckAllExcludedDatesAreInsidePeriods(excludingDates, results)) return null;
					}
				}
				else return null;
				token = SigmetHeader.GetNextToken(itemD, ref position);
				if(token.Length == 0) break;
			}
			if(results.Count == 0) return null;
			// A single timesheet is used directly rather than wrapped in an OR of one.
			NotamTimesheetBase mainTimesheet = (results.Count == 1) ? results[0] : new LogicalOrTimesheet(results);
			return ((excludingDays == null) && (excludingDates == null)) ? mainTimesheet : new ExcludingDaysOrDatesTimesheet(mainTimesheet, excludingDays, excludingDates);
		}

		/// <summary>
		/// True only if each excluded date falls on a calendar day between the start date and the
		/// finish date of at least one result's DateRange. Both ends are inclusive and times of day
		/// are ignored.
		/// </summary>
		private static bool CheckAllExcludedDatesAreInsidePeriods(List<DateTime> excludingDates, List<NotamTimesheetBase> results)
		{
			foreach(DateTime explicitDate in excludingDates)
			{
				bool found = false;
				foreach(TimesOfDayTimesheet tt in results)
				{
					if((explicitDate >= tt.DateRange.Start.Date) && (explicitDate <= tt.DateRange.Finish.Date))
					{
						found = true;
						break;
					}
				}
				if(!found) return false;
			}
			return true;
		}

		/// <summary>
		/// Months before the effective month are taken to be in the following year. With an
		/// effective month of 11, JAN gives the first of January of the next year, while DEC stays
		/// in the same year.
		/// </summary>
		static DateTime GetExplicitMonth(DateTime effectiveDate, int month)
		{
			if(month >= effectiveDate.Month)
			{
				return new DateTime(effectiveDate.Year, month, 1);
			}
			else
			{
				return new DateTime(effectiveDate.Year + 1, month, 1);
			}
		}

		/// <summary>
		/// With no explicit month, a day number is resolved only when the NOTAM lasts at most one
		/// month. A day on or after the effective day stays in the effective month. A smaller day
		/// moves to the next month and must not be after the until date. If none of these holds,
		/// the result is DateTime.MinValue. For example, with an effective day of 20: day 25 is the
		/// 25th of the same month, and day 05 is the 5th of the following month.
		/// </summary>
		static DateTime GetDayInMonth(DateTime explicitMonth, DateTime notamEffectiveDate, DateTime notamUntilDate, int dayOfMonth)
		{
			if(explicitMonth != DateTime.MinValue) return new DateTime(explicitMonth.Year, explicitMonth.Month, dayOfMonth);
			// Date was like DD-DD. So the dates are in "the next" month. But it's not just 1 month back from the start date, because the start day vs end day may straddle New Year
			// For now, we assume that the "next" month doesn't end on or after the NOTAM end date, because we have no test data to check our assumption otherwise. E.g.
			// 01DEC-14DEC would be allowed, but not 20DEC-14JAN.
			if(notamUntilDate <= notamEffectiveDate.AddMonths(1))
			{
				if(dayOfMonth >= notamEffectiveDate.Day) return new DateTime(notamEffectiveDate.Year, notamEffectiveDate.Month, dayOfMonth);
				DateTime testDate = new DateTime(notamEffectiveDate.Year, notamEffectiveDate.Month, 1).AddMonths(1);
				testDate = new DateTime(testDate.Year, testDate.Month, dayOfMonth);
				if(testDate.Date <= notamUntilDate) return testDate;
			}
			return DateTime.MinValue;
		}

		/// <summary>
		/// Accepts the tokens that may open the date form: a month name, "DD" or "DD-DD". Other
		/// date shapes are only recognised later, inside CreateDateAndTimeRanges.
		/// </summary>
		static bool IsDateToken(string token)
		{
			if(ParseMonth(token) != -1) return true;
			if((token.Length == 2) && char.IsDigit(token, 0) && char.IsDigit(token, 1)) return true;
			if((token.Length == 5) && char.IsDigit(token, 0) && char.IsDigit(token, 1) && (token[2] == '-') && char.IsDigit(token, 3) && char.IsDigit(token, 4))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns -1 unless the token is exactly two digits between 01 and 31. Whether the day
		/// exists in a given month is left to the DateTime constructor.
		/// </summary>
		static int ParseDayOfMonth(string token)
		{
			if((token.Length == 2) && char.IsDigit(token, 0) && char.IsDigit(token, 1))
			{
				int day = int.Parse(token, CultureInfo.InvariantCulture);
				if((day >= 1) && (day <= 31)) return day;
			}
			return -1;
		}

		public static int ParseMonth(string s)
		{
			switch(s)
			{
				case("JAN"): return 1;
				case("FEB"): return 2;
				case("MAR"): return 3;
				case("APR"): return 4;
				case("MAY"): return 5;
				case("JUN"): return 6;
				case("JUL"): return 7;
				case("AUG"): return 8;
				case("SEP"): return 9;
				case("OCT"): return 10;
				case("NOV"): return 11;
				case("DEC"): return 12;
				default: return -1;
			}
		}

		/// <summary>
		/// Handles the weekday and every-day forms. The time groups carry an empty date range, so
		/// they repeat on every selected weekday. Further time groups are ORed together, and an
		/// optional EXC clause wraps the result.
		/// </summary>
		private static NotamTimesheetBase CreateSingleOrMultipleTimesOfDay(BitArray days, string timeGroup, string itemD, ref int position, DateTime effectiveDate, DateTime untilDate)
		{
			if(timeGroup == "H24") timeGroup = "0000-2400"; // Also seen in practice.
			TimesOfDayTimesheet timesheet = TimesOfDayTimesheet.AttemptParseTimegroup(SimpleDateTimePeriod.Empty, days, timeGroup);
			if(timesheet == null) return null;
			string token = SigmetHeader.GetNextToken(itemD, ref position);
			// A lone time group with nothing after it returns the bare timesheet without any OR
			// wrapper.
			if(token.Length == 0) return timesheet;

			List <NotamTimesheetBase> timesheets = new List<NotamTimesheetBase>() { timesheet };
			BitArray excludingDays = null;
			List<DateTime> excludingDates = null;
			while(true)
			{
				if(TimesOfDayTimesheet.IsTimeGroup(token))
				{
					timesheet = TimesOfDayTimesheet.AttemptParseTimegroup(SimpleDateTimePeriod.Empty, days, token);
					if(timesheet == null) return null;
					timesheets.Add(timesheet);
				}
				else if(token == "EXC")
				{
					if(!ReadExclusions(itemD, ref position, ref excludingDays, ref excludingDates, effectiveDate, untilDate)) return null;
				}
				else if(token.Length == 0) break;
				else return null;
				token = SigmetHeader.GetNextToken(itemD, ref position);
			}
			LogicalOrTimesheet mainTimesheet = new LogicalOrTimesheet(timesheets);
			return ((excludingDays == null) && (excludingDates == null)) ? (NotamTimesheetBase)mainTimesheet : new ExcludingDaysOrDatesTimesheet(mainTimesheet, excludingDays, excludingDates);
		}

		/// <summary>
		/// Parses what follows EXC. Weekdays give a day mask and return immediately, replacing any
		/// earlier mask. Otherwise it reads month names, single days and DD-DD ranges to the end of
		/// the text, expanding each range into individual dates. The month context starts afresh
		/// here and does not take the caller's explicitDate.
		/// </summary>
		private static bool ReadExclusions(string itemD, ref int position, ref BitArray excludingDays, ref List<DateTime> excludingDates, DateTime effectiveDate, DateTime untilDate)
		{
			DateTime explicitDate = DateTime.MinValue;
			string nextToken = SigmetHeader.GetNextToken(itemD, ref position);
			if(IsDaysSpecifier(nextToken))
			{
				BitArray days = ReadDaysUntilStop(nextToken, itemD, ref position, false, out _);
				if(days == null) return false;
				excludingDays = days;
				return true;
			}
			for(;;)
			{
				int month = ParseMonth(nextToken);
				if(month != -1)
				{
					explicitDate = GetExplicitMonth(effectiveDate, month);
				}
				else if((nextToken.Length == 2) && char.IsDigit(nextToken, 0) && char.IsDigit(nextToken, 1))
				{
					int dayOfMonth = ParseDayOfMonth(nextToken);
					if(dayOfMonth == -1) return false;

					DateTime date = GetDayInMonth(explicitDate, effectiveDate, untilDate, dayOfMonth);
					if(date == DateTime.MinValue) return false;
					if(excludingDates == null) excludingDates = new List<DateTime>();
					excludingDates.Add(date);
				}
				else if((nextToken.Length == 5) && (nextToken[2] == '-'))
				{
					if(excludingDates == null) excludingDates = new List<DateTime>();
					int dayOfMonth = ParseDayOfMonth(nextToken.Substring(0, 2));
					if(dayOfMonth == -1) return false;

					DateTime date = GetDayInMonth(explicitDate, effectiveDate, untilDate, dayOfMonth);
					if(date == DateTime.MinValue) return false;
					dayOfMonth = ParseDayOfMonth(nextToken.Substring(3, 2));
					if((dayOfMonth == -1) || (dayOfMonth <= date.Day)) return false;
					DateTime finish = new DateTime(date.Year, date.Month, dayOfMonth);
					// The range is inclusive at both ends, so "10-12" adds days 10, 11 and 12.
					for(DateTime d = date; d <= finish; d = d.AddDays(1)) excludingDates.Add(d);
				}
				else return false;
				nextToken = SigmetHeader.GetNextToken(itemD, ref position);
				if(nextToken.Length == 0) break;
			}
			foreach(DateTime exclDt in excludingDates)
			{
				// An excluded date outside the NOTAM's effective to until dates throws instead of
				// returning false.
				if(exclDt < effectiveDate.Date || exclDt > untilDate) throw new InvalidOperationException();
			}
			// Returns false if the clause named only a month and no day.
			return excludingDates.Count != 0;
		}
	}

	/// <summary>
	/// Removes whole calendar days from an inner timesheet, either by weekday (bit index =
	/// DayOfWeek, Sunday = 0, matching ParseDayOfWeek) or by exact date.
	/// </summary>
	class ExcludingDaysOrDatesTimesheet : NotamTimesheetBase
	{
		private NotamTimesheetBase includingTimesheet;
		private BitArray excludingDays;
		private List<DateTime> excludingDates;

		public ExcludingDaysOrDatesTimesheet(NotamTimesheetBase includingTimesheet, BitArray excludingDays, List<DateTime> excludingDates)
		{
			this.includingTimesheet = includingTimesheet;
			this.excludingDays = excludingDays;
			this.excludingDates = excludingDates;
		}

		/// <summary>
		/// A period matches only if at least one of its daily slices survives the exclusions and
		/// intersects the inner timesheet.
		/// </summary>
		public override bool IntersectsWith(SimpleDateTimePeriod period, EarthPosition position)
		{
			// We do this iteration so that excludingDays and excludingDates are applied correctly against daily timesheets split from a longer period.
			foreach(SimpleDateTimePeriod subperiod in BreakPeriodIntoDailyPeriods(period))
			{
				if((excludingDays != null) && excludingDays[(int)subperiod.Start.DayOfWeek])
				{
					continue;
				}
				if((excludingDates != null) && excludingDates.Contains(subperiod.Start.Date))
				{
					continue;
				}
				if(includingTimesheet.IntersectsWith(subperiod, position)) return true;
			}
			return false;
		}

		/// <summary>
		/// Splits a period at each midnight. For example, 22:00 on day 1 to 02:00 on day 3 yields
		/// 22:00 to midnight, the whole of day 2, and midnight to 02:00 on day 3. A period within
		/// one calendar date is returned unchanged.
		/// </summary>
		static IEnumerable<SimpleDateTimePeriod> BreakPeriodIntoDailyPeriods(SimpleDateTimePeriod period)
		{
			if(period.Finish.Date == period.Start.Date)
			{
				yield return period;
				yield break;
			}
			while(period.Finish > period.Start)
			{
				SimpleDateTimePeriod subperiod = new SimpleDateTimePeriod(period.Start, period.Start.Date.AddDays(1));
				if(period.Finish < subperiod.Finish) subperiod.Finish = period.Finish;
				yield return subperiod;
				period.Start = subperiod.Finish;
			}
		}
	}

	/// <summary>
	/// Matches when any child timesheet matches. With no children it never matches.
	/// </summary>
	class LogicalOrTimesheet : NotamTimesheetBase
	{
		private IEnumerable<NotamTimesheetBase> timesheets;

		public LogicalOrTimesheet(IEnumerable<NotamTimesheetBase> timesheets)
		{
			this.timesheets = timesheets;
		}

		public override bool IntersectsWith(SimpleDateTimePeriod period, EarthPosition position)
		{
			foreach(NotamTimesheetBase ntb in timesheets)
			{
				if(ntb.IntersectsWith(period, position)) return true;
			}
			return false;
		}
	}

	/// <summary>
	/// A daily window from Start to Finish on the weekdays set in Days, optionally limited to
	/// DateRange (an empty range means no date limit). Start and Finish use the seconds field as a
	/// tag: 0 means a clock time, ±1 is relative to sunrise and ±2 relative to sunset, with the
	/// minutes holding the offset. For example, SRMINUS15 is stored as -15 minutes and -1 second.
	/// </summary>
	class TimesOfDayTimesheet : NotamTimesheetBase
	{
		/// <summary>
		/// A shared mask with all seven weekdays set, used for schedules given without weekdays.
		/// </summary>
		public static BitArray EveryDay;
		public static TimesOfDayTimesheet SunriseToSunset;

		static TimesOfDayTimesheet()
		{
			EveryDay = new BitArray(7);
			EveryDay.SetAll(true);

			// Sunrise is tagged as 1 second and sunset as 2 seconds, both with no offset.
			// AttemptParseTimegroup copies these tags for "SR-SS".
			SunriseToSunset = new TimesOfDayTimesheet(SimpleDateTimePeriod.Empty, EveryDay, new TimeSpan(0, 0, 1), new TimeSpan(0, 0, 2));
		}

		public SimpleDateTimePeriod DateRange;
		public BitArray Days;
		public TimeSpan Start;
		public TimeSpan Finish;

		public TimesOfDayTimesheet(SimpleDateTimePeriod dateRange, BitArray days, TimeSpan start, TimeSpan finish)
		{
			if(days == null) throw new ArgumentNullException("days");
			// Overnight periods like SR-1230 are translated into a normal timesheet with a first day and second day.
			if(!dateRange.IsEmpty && IsExactTime(start) && IsExactTime(finish) && (finish < start))
			{
				if((dateRange.Finish.Hour != 0) || (dateRange.Finish.Minute != 0) || (dateRange.Finish.Second != 0)) throw new InvalidOperationException();
				dateRange.Finish = dateRange.Finish + finish;
			}
			DateRange = dateRange;
			Days = days;
			Start = start;
			Finish = finish;
		}

		/// <summary>
		/// Returns null for a token that is not a valid time group, or for an empty or reversed
		/// window built from the same kind of time. Windows that mix clock and sun-relative times
		/// are not checked here.
		/// </summary>
		public static TimesOfDayTimesheet AttemptParseTimegroup(SimpleDateTimePeriod period, BitArray days, string timeGroup)
		{
			if(!IsTimeGroup(timeGroup)) return null;
			// A plain SR-SS uses the same sunrise and sunset tags as the shared instance, with the
			// period and days passed in.
			if(timeGroup == "SR-SS") return new TimesOfDayTimesheet(period, days, SunriseToSunset.Start, SunriseToSunset.Finish);
			int separatorIndex = timeGroup.IndexOf('-');
			if(separatorIndex == -1) return null;
			TimeSpan start = ParseRelativeTime(timeGroup.Substring(0, separatorIndex));
			TimeSpan finish = ParseRelativeTime(timeGroup.Substring(separatorIndex + 1));
			// We return null if the start and finish are the same.
			if(((IsExactTime(start) && IsExactTime(finish)) && (start == finish))) return null;
			if(IsRelativeToSunrise(start) && IsRelativeToSunrise(finish) && (finish <= start)) return null; // e.g. SR-SRMINUS1
			if(IsRelativeToSunset(start) && IsRelativeToSunset(finish) && (finish <= start)) return null; // e.g. SS-SSMINUS1
			// A finish of 0000 becomes 24:00, so "2200-0000" runs to the end of the same day
			// instead of being treated as overnight.
			if(IsExactTime(finish) && (finish.Hours == 0) && (finish.Minutes == 0)) finish = new TimeSpan(24, 0, 0);
			return new TimesOfDayTimesheet(period, days, start, finish);
		}

		private static bool IsRelativeToSunrise(TimeSpan ts) // kludge
		{
			return (ts.Seconds == 1) || (ts.Seconds == -1);
		}

		private static bool IsRelativeToSunset(TimeSpan ts) // kludge
		{
			return (ts.Seconds == 2) || (ts.Seconds == -2);
		}

		private static bool IsExactTime(TimeSpan ts) // kludge
		{
			return ts.Seconds == 0;
		}

		/// <summary>
		/// Converts one half of a time group into the tagged TimeSpan. SSPLUS30 gives 30 minutes
		/// and 2 seconds. Inputs have already passed IsTimeGroup, so the final throw is reached
		/// only if that check is bypassed.
		/// </summary>
		static TimeSpan ParseRelativeTime(string s)
		{
			if((s.Length == 4) && char.IsDigit(s, 0) && char.IsDigit(s, 1) && char.IsDigit(s, 2) && char.IsDigit(s, 3))
			{
				return ParseHourMinute(s);
			}
			if((s.Length == 2) && (s == "SR")) return new TimeSpan(0, 0, 1);
			if((s.Length == 2) && (s == "SS")) return new TimeSpan(0, 0, 2);
			if((s.Length == 8) && (s[0] == 'S') && ((s[1] == 'R') || (s[1] == 'S')) && (s.Substring(2, 4) == "PLUS" && char.IsDigit(s, 6) && char.IsDigit(s, 7)))
			{
				int offset = int.Parse(s.Substring(6, 2), CultureInfo.InvariantCulture);
				return new TimeSpan(0, offset, (s[1] == 'R') ? 1 : 2);
			}
			if((s.Length == 9) && (s[0] == 'S') && ((s[1] == 'R') || (s[1] == 'S')) && (s.Substring(2, 5) == "MINUS" && char.IsDigit(s, 7) && char.IsDigit(s, 8)))
			{
				int offset = int.Parse(s.Substring(7, 2), CultureInfo.InvariantCulture);
				return new TimeSpan(0, -offset, (s[1] == 'R') ? -1 : -2);
			}
			throw new NotSupportedException();
		}

		public static int ParseDayOfWeek(string s)
		{
			switch(s)
			{
				case("SUN"): return 0;
				case("MON"): return 1;
				case("TUE"): return 2;
				case("WED"): return 3;
				case("THU"): return 4;
				case("FRI"): return 5;
				case("SAT"): return 6;
				default: return -1;
			}
		}

		/// <summary>
		/// The token is split at its first '-'. Each half must be four digits, SR, SS, SR/SSPLUSdd
		/// or SR/SSMINUSdd. For example, "0600-1800" and "SRMINUS15-SS" pass, while "0600-12"
		/// fails.
		/// </summary>
		public static bool IsTimeGroup(string token)
		{
			if(token.Length < 5) return false;
			int separatorIndex = token.IndexOf('-');
			if(separatorIndex == -1) return false;
			return IsTimeGroupPartOk(token.AsSpan(0, separatorIndex)) && IsTimeGroupPartOk(token.AsSpan(separatorIndex + 1, token.Length - separatorIndex - 1));
		}

		private static bool IsTimeGroupPartOk(ReadOnlySpan<char> token)
		{
			if(token.Length == 4) return char.IsDigit(token[0]) && char.IsDigit(token[1]) && char.IsDigit(token[2]) && char.IsDigit(token[3]);
			if(token.Length == 2) return (token[0] == 'S') && ((token[1] == 'S') || (token[1] == 'R'));
			if(token.Length == 8) return (token[0] == 'S') && ((token[1] == 'S') || (token[1] == 'R')) && ((token[2] == 'P') && (token[3] == 'L') && (token[4] == 'U') && (token[5] == 'S') && char.IsDigit(token[6])) && char.IsDigit(token[7]);
			if(token.Length == 9) return (token[0] == 'S') && ((token[1] == 'S') || (token[1] == 'R')) && ((token[2] == 'M') && (token[3] == 'I') && (token[4] == 'N') && (token[5] == 'U') && (token[6] == 'S') && char.IsDigit(token[7])) && char.IsDigit(token[8]);
			return false;
		}

		/// <summary>
		/// Sun-relative times are computed for the date of the given DateTime at the position, with
		/// the tagged offset then added. Sunrise must fall on that date, and sunset on that date or
		/// the next. Otherwise TimeSpan.MinValue is returned as an "unknown" marker.
		/// </summary>
		static TimeSpan CalculateActualTime(DateTime date, TimeSpan value, EarthPosition position)
		{
			if(IsExactTime(value)) return value;
			SunCalculations calculations = SunCalculations.ForDate(position.LatitudeInDegrees, position.LongitudeInDegrees, date, false);
			if(IsRelativeToSunrise(value))
			{
				DateTime sunrise = calculations.Sunrise;
				if(sunrise.Date != date.Date) return TimeSpan.MinValue;
				return sunrise.TimeOfDay + new TimeSpan(value.Hours, value.Minutes, 0);
			}
			if(IsRelativeToSunset(value))
			{
				DateTime sunset = calculations.Sunset;
				if((sunset.Date != date.Date) && (sunset.Date != date.Date.AddDays(1))) return TimeSpan.MinValue;
				return sunset.TimeOfDay + new TimeSpan(value.Hours, value.Minutes, 0);
			}
			throw new NotSupportedException();
		}

		public override bool IntersectsWith(SimpleDateTimePeriod period, EarthPosition position)
		{
			// The date-range check compares the whole period with DateRange. The sun times below
			// are computed once, from the period's start date, and are used for every day of the
			// period.
			if((DateRange.IsEmpty == false) && ((period.Start >= DateRange.Finish) || (period.Finish <= DateRange.Start))) return false;
			TimeSpan start = CalculateActualTime(period.Start, this.Start, position); // function must not return TimeSpan.Zero under any circumstances unless 0000.
			TimeSpan finish = CalculateActualTime(period.Start, this.Finish, position);
			// If sunrise or sunset cannot be placed on the day, the period is counted as
			// intersecting.
			if((start == TimeSpan.MinValue) || (finish == TimeSpan.MinValue)) return true;
			// e.g. SR-SS as a default timeframe.
			if(finish < start) return OvernightIntersectsWith(period, DateRange, Days, start, finish);
			return DaytimeIntersectsWith(period, DateRange, Days, start, finish);
		}

		/// <summary>
		/// On a single day the period must overlap [start, finish) and fall on a selected weekday.
		/// Across days, the first day only needs to begin before finish, the last day only needs to
		/// end after start, and any selected day in between matches outright. For example, with a
		/// 0800-1700 window and a period from 18:00 to 07:00 the next day, neither end reaches the
		/// window, so the result is false.
		/// </summary>
		private static bool DaytimeIntersectsWith(SimpleDateTimePeriod period, SimpleDateTimePeriod dateRange, BitArray days, TimeSpan start, TimeSpan finish)
		{
			if(period.Start.Date == period.Finish.Date)
			{
				if(days[(int)period.Start.DayOfWeek])
				{
					return (period.Start.TimeOfDay < finish) && (period.Finish.TimeOfDay > start);
				}
				return false;
			}
			foreach(DateTime day in period.EnumerateDays(dateRange))
			{
				if(days[(int)day.DayOfWeek])
				{
					if(day == period.Start.Date)
					{
						if(period.Start.TimeOfDay < finish) return true;
					}
					else if(day == period.Finish.Date)
					{
						if(start < period.Finish.TimeOfDay) return true;
					}
					else
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The window runs from start in the evening into finish the next morning, for example
		/// 2200-0600. The morning part belongs to the previous day's window, so it is tested
		/// against the previous weekday's bit.
		/// </summary>
		private static bool OvernightIntersectsWith(SimpleDateTimePeriod period, SimpleDateTimePeriod dateRange, BitArray days, TimeSpan start, TimeSpan finish)
		{
			if(period.Start.Date == period.Finish.Date)
			{
				// Evening part: the day itself is selected and the period ends after the window
				// opens.
				if(days[(int)period.Start.DayOfWeek] && (period.Finish.TimeOfDay > start)) return true;
				if(days[(int)period.Start.AddDays(-1).DayOfWeek] && (period.Start.TimeOfDay < finish)) return true;
				return false;
			}
			foreach(DateTime day in period.EnumerateDays(dateRange))
			{
				if(day == period.Start.Date)
				{
					// 27JUL2020 0000-0030
					if(days[(int)day.DayOfWeek] && ((period.Finish.TimeOfDay > start) || (period.Finish.TimeOfDay == TimeSpan.Zero))) return true;
				}
				else
				{
					// We verify intersection with Day - 1 and Day.
					if(days[(int)day.AddDays(-1).DayOfWeek]) return true;
					if(days[(int)day.DayOfWeek] && (period.Finish.TimeOfDay > start)) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Minutes above 59 throw FormatException. Hours have no upper bound, so "2400" gives a
		/// span of exactly one day, which DescribeRelativeTime prints as "24:00". Non-digit input
		/// throws from int.Parse.
		/// </summary>
		public static TimeSpan ParseHourMinute(string s)
		{
			int hours = int.Parse(s.Substring(0, 2), CultureInfo.InvariantCulture);
			int minutes = int.Parse(s.Substring(2, 2), CultureInfo.InvariantCulture);
			if((hours < 0) || (minutes < 0) || (minutes > 59)) throw new FormatException(s);
			return new TimeSpan(hours, minutes, 0);
		}

		/// <summary>
		/// Sets bits in the given mask without clearing it, wrapping past Saturday. For SAT-MON,
		/// first = 6 and last = 1 + 7 = 8, so i runs through 6, 7 and 8, setting bits 6, 0 and 1.
		/// </summary>
		public static bool SetDaysOfWeek(BitArray days, string token)
		{
			// token is like SAT-MON.
			if((token.Length != 7) || (token[3] != '-')) return false;
			int first = ParseDayOfWeek(token.Substring(0, 3));
			int last = ParseDayOfWeek(token.Substring(4, 3));
			if((first == -1) || (last == -1)) return false;
			if(last < first) last += 7;
			for(int i = first; i <= last; i++)
			{
				int dayOfWeek = i % 7;
				days[dayOfWeek] = true;
			}
			return true;
		}

		/// <summary>
		/// Builds a readable text for display: the date range if set, an "Overnight" marker when
		/// Finish &lt; Start, then both times.
		/// </summary>
		public override string ToString()
		{
			string text = string.Empty;
			if(DateRange.IsEmpty == false) text += DescribeDateTime(DateRange.Start) + "-" + DescribeDateTime(DateRange.Finish) + " ";
			text += ((Finish < Start) ? "Overnight " : string.Empty);
			text += DescribeRelativeTime(Start) + "-" + DescribeRelativeTime(Finish);
			return text;
		}

		private string DescribeDateTime(DateTime d)
		{
			string text = d.ToShortDateString();
			if(d.TimeOfDay != TimeSpan.Zero) text += " " + d.ToShortTimeString();
			return text;
		}

		private string DescribeRelativeTime(TimeSpan ts)
		{
			// Sun-relative times print the offset in minutes straight after the word, sign
			// included, so SRMINUS15 shows as "Sunrise-15" and SSPLUS30 as "Sunset30".
			if(IsRelativeToSunrise(ts)) return "Sunrise" + ((ts.Minutes != 0) ? ts.Minutes.ToString() : string.Empty);
			if(IsRelativeToSunset(ts)) return "Sunset" + ((ts.Minutes != 0) ? ts.Minutes.ToString() : string.Empty);
			if(ts.Days != 0)
			{
				// Only exactly one day (24:00, made from 0000 or 2400) is printable; any other
				// span of a day or more shows as "Invalid".
				if((ts.Days == 1) && (ts.Hours == 0) && (ts.Minutes == 0)) return "24:00";
				return "Invalid";
			}
			return ts.Hours.ToString("00") + ts.Minutes.ToString("00");
		}
	}
}
