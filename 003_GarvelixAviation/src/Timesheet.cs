/*
 * Turns a stored operating period (a date range, a day range, a time range and notes) into display
 * strings for a schedule. Timesheet holds the values and builds each range text from three
 * sources: GetFriendlyDate on its two TimesheetDate values, the static GetFriendlyDay on its day
 * codes, and GetFriendlyTime on its two TimesheetTime values with its own reference system.
 * TimesheetTime and TimesheetDate each pair a kind with a value and are built only through their
 * static factories. Their equality and hashing compare both the kind and the value. None of the
 * shown members change a value after construction.
 */
using System;
using System.Text;

namespace Garvelix.Aviation {
	public class Timesheet {

		private TimeReferenceSystem referenceSystem;
		private TimesheetDate dateFrom, dateTo;
		private TimesheetTime timeFrom, timeTo;
		private string dayFrom, dayTo;
		private string notes;

		/// <summary>
		/// Stores the arguments as given, with no checks; a null date or time only fails later,
		/// when a friendly-range method dereferences it.
		/// </summary>
		public Timesheet(TimeReferenceSystem referenceSystem, TimesheetDate dateFrom, TimesheetDate dateTo, TimesheetTime timeFrom, TimesheetTime timeTo, string dayFrom, string dayTo, string notes) {
			this.referenceSystem = referenceSystem;
			this.dateFrom = dateFrom;
			this.dateTo = dateTo;
			this.timeFrom = timeFrom;
			this.timeTo = timeTo;
			this.dayFrom = dayFrom;
			this.dayTo = dayTo;
			this.notes = notes;
		}

		/// <summary>
		/// The special pairs are tested before the general fallback. Start to End of Daylight
		/// Savings gives "Summer", and End to Start gives "Winter". Only the exact explicit dates 1
		/// Jan and 31 Dec of year 1000 give "All Year". Any mixed pair falls through, so a start of
		/// daylight savings paired with an explicit 20 October gives "Start of Daylight Savings -
		/// 20 Oct".
		/// </summary>
		public string GetFriendlyDateRange() {
			if (DateFrom.Type == TimesheetDateType.StartOfDaylightSavings
				&& DateTo.Type == TimesheetDateType.EndOfDaylightSavings)
				return "Summer";
			if (DateFrom.Type == TimesheetDateType.EndOfDaylightSavings
				&& DateTo.Type == TimesheetDateType.StartOfDaylightSavings)
				return "Winter";
			if (DateFrom.Type == TimesheetDateType.Explicit && DateFrom.Value == new DateTime(1000,1,1)
				&& DateTo.Type == TimesheetDateType.Explicit && DateTo.Value == new DateTime(1000,12,31))
				return "All Year";

			return DateFrom.GetFriendlyDate() + " - " + DateTo.GetFriendlyDate();
		}

		public TimeReferenceSystem ReferenceSystem { get { return referenceSystem; } }
		public TimesheetDate DateFrom { get { return dateFrom; } }
		public TimesheetDate DateTo { get { return dateTo; } }
		public TimesheetTime TimeFrom { get { return timeFrom; } }
		public TimesheetTime TimeTo { get { return timeTo; } }
		public string DayFrom { get { return dayFrom; } }
		public string DayTo { get { return dayTo; } }
		public string Notes { get { return notes; } }


		/// <summary>
		/// Uses ordinal string equality, so "SAT" to "SAT" gives "Saturday" while "MON" to "FRI"
		/// gives "Monday-Friday".
		/// </summary>
		public string GetFriendlyDayRange() {
			if (DayFrom == DayTo)
				return GetFriendlyDay(DayFrom);

			return GetFriendlyDay(DayFrom) + "-" + GetFriendlyDay(DayTo);
		}

		/// <summary>
		/// Matching is case-sensitive; any unlisted code, including null, is returned unchanged.
		/// </summary>
		public static string GetFriendlyDay(string day) {
			switch (day) {
				case "WORK_DAY": return "Mon-Fri";
				case "HOL": return "Holidays";
				case "SAT": return "Saturday";
				case "SUN": return "Sunday";
				case "MON": return "Monday";
				case "TUE": return "Tuesday";
				case "WED": return "Wednesday";
				case "THU": return "Thursday";
				case "FRI": return "Friday";
				default: return day;
			}
		}

		/// <summary>
		/// Both ends use the sheet's reference system, so under UTCW each explicit end gets its own
		/// shifted time in brackets.
		/// </summary>
		public string GetFriendlyTimeRange() {
			return TimeFrom.GetFriendlyTime(referenceSystem) + " - " + TimeTo.GetFriendlyTime(referenceSystem);
		}


	}

	public class TimesheetTime {
		TimesheetTimeType type;
		TimeSpan value;

		public static TimesheetTime Explicit(TimeSpan value) {
			return new TimesheetTime { type = TimesheetTimeType.Explicit, value = value };
		}

		/// <summary>
		/// Accepts any type, including Explicit, so the caller decides whether the value is a clock
		/// time or an offset.
		/// </summary>
		public static TimesheetTime Relative(TimesheetTimeType type, TimeSpan value) {
			return new TimesheetTime { type = type, value = value };
		}

		public TimesheetTimeType Type { get { return type; } }
		public TimeSpan Value { get { return value; } }

		/// <summary>
		/// Sunrise and sunset types give "SR" or "SS" plus the signed offset, such as "SS-30" for
		/// minus 30 minutes. All other types print Value's hours and minutes, and the Days part is
		/// dropped, so 25 hours shows as "01:00".
		/// </summary>
		public string GetFriendlyTime(TimeReferenceSystem referenceSystem) {
			switch (Type) {
				case TimesheetTimeType.RelativeToSunrise:
					return "SR" + GetFriendlyRelativeTime();
				case TimesheetTimeType.RelativeToSunset:
					return "SS" + GetFriendlyRelativeTime();
			} //switch

			string result = Value.Hours.ToString("00") + ":" + Value.Minutes.ToString("00");
			// Under UTCW the time one hour earlier is appended, for example "14:00 (13:00)".
			if(referenceSystem == TimeReferenceSystem.UTCW) {
				TimeSpan utc = value.Add(TimeSpan.FromHours(-1));
				// Wraps past midnight, so 00:30 becomes "00:30 (23:30)" rather than a negative
				// time.
				if (utc < TimeSpan.Zero)
					utc = utc.Add(TimeSpan.FromDays(1));
				result = result + " (" + utc.Hours.ToString("00") + ":" + utc.Minutes.ToString("00") + ")";
			}

			return result; 
		}

		private string GetFriendlyRelativeTime() {
			// A zero offset adds nothing, so the result is a bare "SR" or "SS".
			if (Value == TimeSpan.Zero)
				return string.Empty;

			StringBuilder sb = new StringBuilder();
			if (value.TotalMinutes > 0)
				sb.Append("+");
			else
				sb.Append("-");
			// The sign is written separately and the absolute value is used, which avoids a
			// doubled minus; 90 minutes gives "+90".
			sb.Append(Math.Abs(value.TotalMinutes).ToString("0"));
			return sb.ToString();
		}


		/// <summary>
		/// Combines the same two fields that == compares, so equal instances hash alike.
		/// </summary>
		public override int GetHashCode() {
			return value.GetHashCode() ^ type.GetHashCode();
		}
		/// <summary>
		/// For a non-TimesheetTime argument it falls back to reference equality, which returns
		/// false.
		/// </summary>
		public override bool Equals(object obj) {
			if (obj is TimesheetTime)
				return ((TimesheetTime)obj) == this;

			return base.Equals (obj);
		}

		public static bool operator == (TimesheetTime left, TimesheetTime right) {
			// The object casts stop this operator from calling itself. Two nulls are equal, and a
			// single null is unequal.
			if ((object)left == null || (object)right == null) {
				// They could both be null refs
				// And in fact can not be null objects
				return (object)left == (object)right;
			}

			return (left.type == right.type) && (left.value == right.value);
		}
		public static bool operator != (TimesheetTime left, TimesheetTime right) {
			return !(left == right);
		}

	}

	public class TimesheetDate {
		TimesheetDateType type;
		DateTime value;

		public static TimesheetDate Explicit(DateTime value) {
			return new TimesheetDate { type = TimesheetDateType.Explicit, value = value };
		}
		/// <summary>
		/// Leaves value at the default DateTime, so two Special dates of the same type compare
		/// equal.
		/// </summary>
		public static TimesheetDate Special(TimesheetDateType type) {
			return new TimesheetDate { type = type };
		}

		public TimesheetDateType Type { get { return type; } }
		public DateTime Value { get { return value; } }


		public string GetFriendlyDate() {
			switch (Type) {
				case TimesheetDateType.StartOfDaylightSavings: return "Start of Daylight Savings";
				case TimesheetDateType.EndOfDaylightSavings: return "End of Daylight Savings";
			}

			// Explicit dates print day and abbreviated month in the current culture, such as "5
			// Mar", with the year dropped.
			return Value.ToString("d MMM");
		}
		public override int GetHashCode() {
			return value.GetHashCode() ^ type.GetHashCode();
		}
		public override bool Equals(object obj) {
			if (obj is TimesheetDate)
				return ((TimesheetDate)obj) == this;

			return base.Equals (obj);
		}

		public static bool operator == (TimesheetDate left, TimesheetDate right) {
			// The object casts avoid recursion into this operator; two nulls are equal.
			if ((object)left == null || (object)right == null) {
				// They could both be null refs
				// And in fact can not be null objects
				return (object)left == (object)right;
			}

			return (left.type == right.type) && (left.value == right.value);
		}
		public static bool operator != (TimesheetDate left, TimesheetDate right) {
			return !(left == right);
		}
	}
}
