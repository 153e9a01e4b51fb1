using System;
using System.Collections.Generic;
using System.IO;
using Garvelix.Aviation;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Analysis
{
	/// <summary>
	/// An airfield that a recent flight landed at, with the time of landing.
	/// </summary>
	internal class VisitedAirfield
	{
		public VisitedAirfield(Aerodrome airfield, DateTime landingTime)
		{
			Airfield = airfield;
			LandingTime = landingTime;
		}

		public Aerodrome Airfield { get; private set; }

		public DateTime LandingTime { get; private set; }
	}

	/// <summary>
	/// Looks through the recent flight logs for an airfield the pilot landed at away from home,
	/// whose pilot feedback the logs screen then asks for.
	/// </summary>
	internal class FeedbackSuggestions
	{
		/// <summary>
		/// Only flights this recent lead to a suggestion.
		/// </summary>
		public static readonly TimeSpan SuggestionPeriod = TimeSpan.FromDays(3);

		/// <summary>
		/// A landing within this distance (nm) of an airfield counts as a landing there.
		/// </summary>
		public const double LandingProximity = 1.0;

		private ApplicationEnvironment environment;

		public FeedbackSuggestions(ApplicationEnvironment environment)
		{
			this.environment = environment;
		}

		/// <summary>
		/// The latest landing away from home in the recent logs, or null. Logs that can't be read
		/// are passed over.
		/// </summary>
		public VisitedAirfield AnalyseLogs(string logsPath, EarthPosition homePosition)
		{
			foreach (string path in GetRecentTrackLogs(logsPath, SuggestionPeriod, 5))
			{
				SavedFlightLog log;
				try
				{
					log = FlightLogSerialization.Deserialize(path, false);
				}
				catch
				{
					continue;
				}
				if (log == null)
				{
					continue;
				}

				List<FlightLogFlight> flights = new List<FlightLogFlight>(log.Flights);
				for (int i = flights.Count - 1; i >= 0; i--)
				{
					Aerodrome airfield = environment.DataManager.WaypointManager.AerodromeManager.FindNearest(flights[i].FlightTimes.StopPosition, LandingProximity);
					if (airfield != null && (homePosition == EarthPosition.Unknown || GreatCircle.CalculateDistance(homePosition, airfield.Position) > LandingProximity))
					{
						return new VisitedAirfield(airfield, flights[i].FlightTimes.StopTime);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// The paths of the newest flight logs, newest first: at most maximumCount, none older than
		/// maximumAge (TimeSpan.MaxValue for any age).
		/// </summary>
		public static List<string> GetRecentTrackLogs(string logsPath, TimeSpan maximumAge, int maximumCount)
		{
			DateTime now = DateTime.UtcNow;
			DateTime cutoff = maximumAge >= now - DateTime.MinValue ? DateTime.MinValue : now - maximumAge;

			List<KeyValuePair<DateTime, string>> logs = new List<KeyValuePair<DateTime, string>>();
			if (FileSystem.DirectoryExists(logsPath))
			{
				foreach (string path in FileSystem.GetFiles(logsPath, "*.flightlog"))
				{
					DateTime date = LegacyFlightLogDeserialization.GetFlightLogDateFromFilename(path);
					if (date >= cutoff)
					{
						logs.Add(new KeyValuePair<DateTime, string>(date, path));
					}
				}
			}

			logs.Sort((a, b) => b.Key.CompareTo(a.Key));

			List<string> result = new List<string>();
			for (int i = 0; i < logs.Count && i < maximumCount; i++)
			{
				result.Add(logs[i].Value);
			}

			return result;
		}
	}
}
