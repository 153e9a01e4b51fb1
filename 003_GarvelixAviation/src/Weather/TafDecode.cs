using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Contains a decoded TAF bulletin.
	/// </summary>
	public class TafDecode : TafPart
	{
		private string undecodedTokens;
		private string parsingErrors;

		private string remarks;
		private bool cancelled;

		private DateTime forecastDate = DateTime.MinValue;

		private List<TafPart> parts;

		internal TafDecode()
			: base(TafPartType.Main)
		{
			parts = new List<TafPart>();
		}

		/// <summary>
		/// Gets the <see cref="TafPart"/> valid on the specified date and time. If the report doesn't contain a prevailing condition for the time, <c>null</c> is returned instead. Also, all the temporary conditions are returned in the output paramter <paramref name="temporaryConditions"/>.
		/// </summary>
		/// <param name="time">Value to check against the time periods of the report's forecasts.</param>
		/// <param name="temporaryConditions">An output parameter returning all <see cref="T:TafConditionType.Temporary"/> conditions on the given date and time, if any.</param>
		/// <returns>The forecast defining the prevailing conditions for the given date; or <c>null</c> if the given time is outside the report's validity period or if no prevailing condition is specified for the time.</returns>
		public TafPart GetPart(DateTime time, out List<TafPart> temporaryConditions)
		{
			// Always a fresh list, so callers get an empty list rather than null when the time
			// falls outside the validity period.
			temporaryConditions = new List<TafPart>();

			// A time in the hour just before FromDate still yields the main part, so a lookup
			// slightly ahead of validity returns the base forecast.
			if (time < FromDate && time > FromDate.AddHours(-1))
				return this;

			if (time < FromDate || time > ToDate)
				return null;

			// The main part is the fallback; it is replaced only by a full-probability Becoming
			// part whose start has passed.
			TafPart prevailingCondition = this;
			// Sorting a copy by FromDate keeps Parts in bulletin order while letting later
			// Becoming parts override earlier ones in the loop below.
			List<TafPart> conditions = new List<TafPart>(Parts);
			conditions.Sort(
				delegate (TafPart s1, TafPart s2)
				{
					return s1.FromDate.CompareTo(s2.FromDate);
				});

			foreach (TafPart condition in conditions)
			{
				// Becoming parts are matched only on start time, so the latest one that has
				// started wins even if its ToDate has passed.
				if (condition.Probability == 100 && condition.Type == TafPartType.Becoming && time >= condition.FromDate)
					prevailingCondition = condition;

				// Temporary parts must contain the time within both bounds, inclusive at each end.
				if (condition.Type == TafPartType.Temporary &&
					time >= condition.FromDate && time <= condition.ToDate)
					temporaryConditions.Add(condition);
			}

			return prevailingCondition;
		}

		/// <summary>
		/// Gets the remarks for the decoded bulletin, if any.
		/// </summary>
		public string Remarks
		{
			get { return remarks; }
			internal set { remarks = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the weather report was cancelled. An observation may be cancelled in connection with corrections or re-issues.
		/// </summary>
		public bool Cancelled
		{
			get { return cancelled; }
		}

		/// <summary>
		/// Gets a collection of forecasts defining the temporary and the future conditions described in the original bulletin.
		/// </summary>
		public ICollection<TafPart> Parts
		{
			get { return parts; }
		}

		/// <summary>
		/// Gets the forecast date of the decoded bulletin.
		/// </summary>
		public DateTime ForecastDate
		{
			get { return forecastDate; }
		}

		/// <summary>
		/// Gets the parts of the report that were not properly decoded, or that could not be decoded.
		/// </summary>
		/// <value>The undecoded tokens.</value>
		public string UndecodedTokens
		{
			get { return undecodedTokens; }
			private set { undecodedTokens = value; }
		}

		/// <summary>
		/// Gets the portions of the weather report which raised exceptions in the parsing.
		/// </summary>
		/// <value>The parsing errors.</value>
		public string ParsingErrors
		{
			get { return parsingErrors; }
			private set { parsingErrors = value; }
		}

		/// <summary>
		/// Tokens are joined with single spaces in the order they were met.
		/// </summary>
		private void AddUndecodedToken(string part)
		{
			if (UndecodedTokens == null)
				UndecodedTokens = part;
			else
				UndecodedTokens += " " + part;
		}

		private void AddParsingError(string part)
		{
			if (ParsingErrors == null) ParsingErrors = part;
			else ParsingErrors = ParsingErrors + " " + part;
		}

		/// <summary>
		/// Gets the next time instance from a specific date and time, when the
		/// hour of day corresponds to the specific value. The minutes are set to zero
		/// in the returned time instance.
		/// </summary>
		public static DateTime GetForwardDateTime(DateTime start, int newHour)
		{
			// Steps forward an hour at a time, so a start already on newHour is returned unchanged
			// except for the minutes; newHour outside 0..23 never matches and loops forever.
			while (start.Hour != newHour)
				start = start.AddHours(1);

			// Only minutes are cleared; seconds and ticks of start are kept.
			start = start.AddMinutes(-start.Minute);
			return start;
		}

		/// <summary>
		/// Gets the next time instance from a specific date and time, when the
		/// day of month and the hour of day correspond to the specific values.
		/// The minutes are set to zero in the returned time instance.
		/// </summary>
		public static DateTime GetForwardDateTime(DateTime start, int newDay, int newHour)
		{
			// Walks forward at most about a month of hours; a day that never occurs with this hour
			// would not terminate.
			while (!(start.Hour == newHour && start.Day == newDay))
			{
				// Hour 24 never occurs, so it is matched as midnight at the start of the day after
				// newDay.
				if (newHour == 24 && start.Hour == 0 && start.AddHours(-1).Day == newDay)
					break;

				start = start.AddHours(1);
			}

			start = start.AddMinutes(-start.Minute);
			return start;
		}

		/// <summary>
		/// Fills this instance out with decoded information from a raw decoded bulletin.
		/// </summary>
		public void HydrateFrom(Taf parent, string rawBulletin)
		{
			// Parsing fills this instance directly; part tracks which forecast the following
			// groups belong to, starting with the main part.
			TafDecode bulletin = this;
			TafPart part = bulletin;
			// A PROBnn group only sets this value; it is consumed by the next Temporary part and
			// then reset to 100.
			int probability = 100;

			bool expectingDateRange = false;
			bool nextPartIsMainPart = false;

			// Line endings are normalised first because the RMK and INTER handling below count
			// characters to find offsets into rawBulletin.
			rawBulletin = rawBulletin.Replace("\r\n", "\n");
			rawBulletin = MetarDecode.ReplaceAmericanFractionalVisibilityGroup(rawBulletin);
			// Consecutive separators produce empty tokens, skipped in the loop.
			string[] parts = rawBulletin.Split(new char[] { ' ', '\n', '\r', '\t' });

			for (int i = 0; i < parts.Length; i++)
			{
				string token = parts[i];
				if (token.Length == 0)
					continue;

				// After TEMPO or BECMG the very next token must be a validity period; anything
				// else discards that part and ends parsing.
				if (expectingDateRange)
				{
					if (Regex.IsMatch(token, @"^([0-9]{4})$"))
					{
						expectingDateRange = false;

						int f = int.Parse(token.Substring(0, 2));
						int t = int.Parse(token.Substring(2, 2));

						// Hour 24 becomes 0 before the range check, so the check can only fail on
						// hours above 24.
						if (f == 24) f = 0;
						if (t == 24) t = 0;

						if (f < 0 || f > 24 || t < 0 || t > 24)
						{
							bulletin.parts.Remove(part);
							// Starts at i - 1 so the TEMPO or BECMG keyword is recorded with the
							// rest of the bulletin.
							for (int n = i - 1; n < parts.Length; n++)
								AddParsingError(parts[n]);
							return;
						}

						// The old hhhh form rolls forward from the main part's start to the next
						// matching hour; ToDate then rolls forward from there.
						part.FromDate = GetForwardDateTime(bulletin.FromDate, f);
						part.ToDate = GetForwardDateTime(part.FromDate, t);
					}

					else if (Regex.IsMatch(token, @"^([0-9]{4})/([0-9]{4})$"))
					{
						expectingDateRange = false;

						int fm = int.Parse(token.Substring(0, 2));
						int fh = int.Parse(token.Substring(2, 2));
						int tm = int.Parse(token.Substring(5, 2));
						int th = int.Parse(token.Substring(7, 2));

						// Day/hour 24 is turned into hour 0 of the next day, wrapping to day 1
						// past the month's length; e.g. 3024/3106 in a 30-day month gives day 1,
						// 00h.
						if (fh == 24)
						{
							fm = fm + 1;
							if (fm > DateTime.DaysInMonth(bulletin.FromDate.Year, bulletin.FromDate.Month))
								fm = 1;
							fh = 0;
						}

						if (th == 24)
						{
							tm = tm + 1;
							if (tm > DateTime.DaysInMonth(bulletin.FromDate.Year, bulletin.FromDate.Month))
								tm = 1;
							th = 0;
						}

						// On an out-of-range period the part falls back to the whole bulletin
						// validity rather than being dropped.
						if (fh < 0 || fh > 24 || th < 0 || th > 24 || fm < 1 || fm > 31 || tm < 1 || tm > 31)
						{
							AddParsingError(token);
							part.FromDate = bulletin.FromDate;
							part.ToDate = bulletin.ToDate;
						}
						else
						{
							// The main part's start anchors the search; if it is not yet known the
							// parent forecast time is used.
							part.FromDate = GetForwardDateTime(bulletin.FromDate != DateTime.MinValue ? bulletin.FromDate : parent.Forecast, fm, fh);
							part.ToDate = GetForwardDateTime(bulletin.FromDate != DateTime.MinValue ? bulletin.FromDate : parent.Forecast, tm, th);
						}
					}

					else
					{
						bulletin.parts.Remove(part);
						for (int n = i - 1; n < parts.Length; n++)
							AddParsingError(parts[n]);
						return;
					}

					continue;
				}

				// A day/hour period outside TEMPO/BECMG: before wind is decoded it is the main
				// validity, afterwards it opens a new Temporary part.
				if (Regex.IsMatch(token, @"^([0-9]{4})/([0-9]{4})$"))
				{
					if (bulletin.Wind != null)
					{
						part = new TafPart(TafPartType.Temporary);
						part.Probability = probability;
						probability = 100;
						bulletin.parts.Add(part);
					}

					expectingDateRange = false;

					int fd = int.Parse(token.Substring(0, 2));
					int fh = int.Parse(token.Substring(2, 2));
					int td = int.Parse(token.Substring(5, 2));
					int th = int.Parse(token.Substring(7, 2));

					if (fh < 0 || fh > 24 || th < 0 || th > 24 || fd < 1 || fd > 31 || td < 1 || td > 31)
						bulletin.AddParsingError(token);
					else
					{
						// FromDate is anchored on the parent forecast date while ToDate is
						// anchored on the main part's start, which must already be set.
						part.FromDate = GetForwardDateTime(parent.Forecast.Date, fd, fh);
						part.ToDate = GetForwardDateTime(bulletin.FromDate, td, th);
					}
				}

				else if (token == "TEMPO")
				{
					part = new TafPart(TafPartType.Temporary);
					part.Probability = probability;
					probability = 100;
					bulletin.parts.Add(part);
					expectingDateRange = true;
				}

				else if (token == "BECMG")
				{
					part = new TafPart(TafPartType.Becoming);
					bulletin.parts.Add(part);
					expectingDateRange = true;
				}


				else if (Regex.IsMatch(token, @"^FM([0-9]{4})([0-9]{2})?$"))
				{
					DateTime fromDate;
					// FMhhmm has six characters; FMddhhmm has eight. Minutes are read but not
					// used.
					if (token.Length == 6)
					{
						int h = int.Parse(token.Substring(2, 2));
						int m = int.Parse(token.Substring(4, 2));

						fromDate = GetForwardDateTime(parent.Forecast, h);
					}
					else
					{
						int d = int.Parse(token.Substring(2, 2));
						int h = int.Parse(token.Substring(4, 2));
						int m = int.Parse(token.Substring(6, 2));

						fromDate = GetForwardDateTime(parent.Forecast, d, h);
					}

					part = new TafPart(TafPartType.Becoming);
					bulletin.parts.Add(part);
					part.FromDate = fromDate;
					// A FM part lasts until a later part takes over, so it is given an open end.
					part.ToDate = DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);
				}

				else if (Regex.IsMatch(token, @"^(PROB[0-9]{2})$"))
					probability = int.Parse(token.Substring(4, 2));
				else if (token == "RMK")
				{
					// Rebuilds the character offset of this token, assuming one separator per
					// token; +3 skips "RMK" itself.
					int p = 0;
					for (int l = 0; l < i; l++)
						p += parts[l].Length + 1;
					bulletin.Remarks = rawBulletin.Substring(p + 3).Trim();
					return;
				}
				else if (Regex.IsMatch(token, @"INTER|NOSIG"))
				{
					// The rest of the bulletin from this token on is kept verbatim as undecoded
					// text and parsing stops.
					int p = 0;
					for (int l = 0; l < i; l++)
						p += parts[l].Length + 1;
					AddUndecodedToken(rawBulletin.Substring(p));
					return;
				}
				else if (Regex.IsMatch(token, @"^[A-Z]{4}$", RegexOptions.IgnoreCase) && !nextPartIsMainPart)
				{ // This is the head of the report - skip it
					nextPartIsMainPart = true;
					continue;
				}
				else if (Regex.IsMatch(token, @"^([0-9]{2})([0-9]{2})([0-9]{2})Z$", RegexOptions.IgnoreCase))
				{
					try
					{
						DateTime time = MetarDecode.ParseWeatherReportMonthHourMinute(token.Substring(0, token.Length - 1));
						// A second issue-time group is accepted only within 3 hours of the first.
						if (bulletin.forecastDate == DateTime.MinValue ||
							Math.Abs((time - bulletin.forecastDate).TotalHours) < 3)
							bulletin.forecastDate = MetarDecode.ParseWeatherReportMonthHourMinute(token.Substring(0, token.Length - 1));
					}
					catch (ArgumentOutOfRangeException)
					{
						// The time was invalid. We'll add it to the list of parsing
						// errors, just to make it explicit that the parsing wasn't
						// entirely satisfactory.
						AddParsingError(token);
					}
				}
				else if (Regex.IsMatch(token, @"^6([0-9]{5})$", RegexOptions.IgnoreCase))
				{
					IcingLayer layer = IcingLayer.Parse(token);
					part.IcingLayers.Add(layer);
				}
				else if (Regex.IsMatch(token, @"^5([0-9]{5})$", RegexOptions.IgnoreCase))
				{
					// Skip - undefined turbulence layer
					AddUndecodedToken(token);
				}
				else if (Regex.IsMatch(token, @"^([0-9]{2})([0-9]{2})([0-9]{2})$", RegexOptions.IgnoreCase)
					&& (part == bulletin || expectingDateRange))
				{
					try
					{
						DateTime month = MetarDecode.ParseWeatherReportMonth(token.Substring(0, 2));

						// The day comes from the token but year and month follow the issue time
						// when one was parsed.
						if (bulletin.forecastDate != DateTime.MinValue)
							month = new DateTime(bulletin.forecastDate.Year, bulletin.forecastDate.Month, month.Day);

						bulletin.FromDate = DateTime.SpecifyKind(new DateTime(month.Year, month.Month, month.Day, int.Parse(token.Substring(2, 2)), 0, 0), DateTimeKind.Utc);

						int th = int.Parse(token.Substring(4));
						// Hour 24 is mapped to 0 so the forward search ends at the following
						// midnight.
						if (th == 24) th = 0;
						if (th > 24) bulletin.AddParsingError(token);
						else bulletin.ToDate = GetForwardDateTime(bulletin.FromDate.AddHours(1), th);
					}
					catch
					{
						bulletin.AddParsingError(token);
					}
				}
				else if (Regex.IsMatch(token, @"^VV((///)|([0-9]{3}))(CB|TCU)?$", RegexOptions.IgnoreCase))
					part.VerticalVisibility = VerticalVisibility.Parse(token);
				else if (Regex.IsMatch(token, @"^T(X|N)([0-9]{2})/([0-9]{2})([0-9]{2})?Z$", RegexOptions.IgnoreCase))
				{
					// Temperature - we'll just skip these bits for the time being
					AddUndecodedToken(token);
				}
				else if (Regex.IsMatch(token, @"^([0-9]{3}|VRB)([0-9]{2,3})G?([0-9]{2,3})?(KT|MPS|KMH)$", RegexOptions.IgnoreCase))
					part.Wind = WindInformation.Parse(token);
				else if (Regex.IsMatch(token, @"^([0-9]{4})(N|E|W|S|NE|NW|SE|SW|NDV)?$") ||
					Regex.IsMatch(token, @"^([0-9]{1,2})(/[0-9]{1,2})?SM$") ||
					Regex.IsMatch(token, @"^P([0-9]{1})SM$"))
				{
					// Once CAVOK is set for this part, later visibility groups are kept as
					// undecoded tokens.
					if (part.CloudCoverage == CloudCoverageDescription.Cavok) // If we've already encountered CAVOK, we don't go there
						AddUndecodedToken(token);
					else
					{
						VisibilityInformation visibilityInfo = VisibilityInformation.Parse(token);
						// The first visibility without a direction becomes the prevailing one;
						// every group is also listed.
						if (visibilityInfo.DirectionSpecified == false && part.PrevailingVisibility == null)
							part.PrevailingVisibility = visibilityInfo;
						part.Visibility.Add(visibilityInfo);
					}
				}
				else if (Regex.IsMatch(token, @"^" + CloudInformation.Regex + "$", RegexOptions.IgnoreCase))
				{
					CloudInformation info = CloudInformation.Parse(token);
					if (info != null)
						part.CloudLayers.Add(CloudInformation.Parse(token));
				}
				else if (Regex.IsMatch(token, @"^(VC|RE)?(-|\+)?(MI|PR|BC|DR|BL|SH|TS|FZ)?((DZ|RA|SN|SG|IC|PL|GR|GS|UP)+)?(BR|FG|FU|VA|DU|SA|HZ|PY)?(PO|SQ|FC|SS)?$"))
				{
					foreach (WeatherInformation information in WeatherInformation.Parse(token))
						part.Weather.Add(information);
				}
				else if (token == "CNL" || token == "CANCEL")
					bulletin.cancelled = true;
				else if (Regex.IsMatch(token, @"(AMD|COR)"))
				{ }
				else if (Regex.IsMatch(token, @"NSC"))
					part.CloudCoverage |= CloudCoverageDescription.NoSignificantCloud;
				else if (Regex.IsMatch(token, @"^(SKC|CLR|NCD)$", RegexOptions.IgnoreCase))
					part.CloudCoverage |= CloudCoverageDescription.SkyClear;
				else if (Regex.IsMatch(token, @"CAVOK"))
					part.CloudCoverage |= CloudCoverageDescription.Cavok;
				else if (token == "NSW")
					part.NoSignificantWeather = true;
				else if (token == "TAF")
				{
					// Ignore this one, it is only here to separate consecutive reports
				}
				else if (Regex.IsMatch(token, @"^(QNH)([0-9]{3,4})(INS)$"))
				{
					var cut = token.Substring(3);
					cut = cut.Substring(0, cut.Length - 3);
					// The factor 0.338637 is applied to the parsed digits, e.g. QNH2992INS gives
					// 2992 × 0.338637 ≈ 1013.2.
					part.Pressure = float.Parse(cut, CultureInfo.InvariantCulture) * 0.338637f; // convert from inches to millibar
				}
				else
					AddUndecodedToken(token);
			}
		}
	}
}
