using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.IO;
using CancellationToken = Garvelix.Aviation.Managers.CancellationToken;

namespace Garvelix.PelroZo.UI
{
	/// <summary>
	/// Searches waypoints, map entities and typed positions for a finder's text, away from the
	/// UI thread. Only the newest search reports: starting a search cancels the one before.
	/// </summary>
	internal class AeronauticalEntityFinder
	{
		private DataManager dataManager;
		private PostCodeSearch postCodeSearch;
		private EarthPosition currentPosition;
		private CancellationToken currentSearch;

		public event EventHandler<AeronauticalEntityResultsEventArgs> ResultsArrived;

		/// <summary>
		/// With a valid current position, nearby instrument points are found first.
		/// </summary>
		public AeronauticalEntityFinder(DataManager dataManager, PostCodeSearch postCodeSearch, EarthPosition currentPosition)
		{
			this.dataManager = dataManager;
			this.postCodeSearch = postCodeSearch;
			this.currentPosition = currentPosition;
		}

		/// <summary>
		/// Also search map entities (airspace, airways, geography) and not only waypoints.
		/// </summary>
		public bool AllowGeometries { get; set; }

		/// <summary>
		/// Results arrive through ResultsArrived, on the thread that started the search when it
		/// has a synchronization context (a window's UI thread), otherwise on the worker thread.
		/// </summary>
		public void StartSearch(string searchText)
		{
			CancelCurrentSearch();
			var token = new CancellationToken();
			currentSearch = token;
			var context = SynchronizationContext.Current;
			ThreadPool.QueueUserWorkItem(delegate
			{
				AeronauticalEntityResults results;
				try
				{
					results = Search(searchText, token);
				}
				catch (Exception)
				{
					// A failed search reports nothing; the next keystroke starts another.
					return;
				}
				if (token.Cancelled)
					return;
				if (context != null)
					context.Post(delegate { Report(results, token); }, null);
				else
					Report(results, token);
			});
		}

		private void Report(AeronauticalEntityResults results, CancellationToken token)
		{
			// Checked again on the receiving thread: a search cancelled while its results were
			// being posted is dropped.
			if (token.Cancelled)
				return;
			var handler = ResultsArrived;
			if (handler != null)
				handler(this, new AeronauticalEntityResultsEventArgs(results));
		}

		public void CancelCurrentSearch()
		{
			if (currentSearch != null)
			{
				currentSearch.Cancel();
				currentSearch = null;
			}
		}

		/// <summary>
		/// The search itself, on the calling thread.
		/// </summary>
		internal AeronauticalEntityResults Search(string searchText, CancellationToken token)
		{
			var results = new AeronauticalEntityResults();
			results.Waypoints = new List<Waypoint>(dataManager.WaypointManager.Search(searchText, currentPosition, token).Distinct());
			if (AllowGeometries && !token.Cancelled)
				results.Entities = new List<Entity>(dataManager.SearchEntities(searchText));
			results.CodedLocationResult = FindCodedLocation(searchText);
			EarthPosition postcode = results.CodedLocationResult != null || postCodeSearch == null ? EarthPosition.Unknown : postCodeSearch.Search(searchText);
			if (EarthPosition.IsValid(postcode))
				results.CodedLocationResult = new CodedLocationResult("Postcode", new UserWaypoint(searchText.Trim().ToUpperInvariant(), string.Empty, postcode));
			return results;
		}

		/// <summary>
		/// A position typed as latitude and longitude, or as an OS grid reference ("SU 1234 5678").
		/// Returns null for any other text.
		/// </summary>
		internal static CodedLocationResult FindCodedLocation(string searchText)
		{
			var position = EarthPosition.ParseForgiving(searchText);
			if (EarthPosition.IsValid(position))
				return new CodedLocationResult("Position", new UserWaypoint(searchText, string.Empty, position));

			if (Regex.IsMatch(searchText, @"^[A-Za-z]{2}\s*[0-9][0-9 ]*$"))
			{
				var gridReference = OSGridReference.Parse(searchText);
				if (GridReference.IsValid(gridReference))
				{
					position = OSGridReference.GridReferenceToPosition(gridReference);
					if (EarthPosition.IsValid(position))
						return new CodedLocationResult("Grid Reference", new UserWaypoint(searchText.ToUpperInvariant(), string.Empty, position));
				}
			}
			return null;
		}

		/// <summary>
		/// Airfields in order of their display names.
		/// </summary>
		public static int SortAirfields(Waypoint x, Waypoint y)
		{
			return string.Compare(x.GetNameForDisplay(), y.GetNameForDisplay(), StringComparison.CurrentCultureIgnoreCase);
		}
	}

	/// <summary>
	/// What one finder search found. Entities is null when geometries were not asked for, and
	/// CodedLocationResult is null when the text is not a position.
	/// </summary>
	internal class AeronauticalEntityResults
	{
		public List<Waypoint> Waypoints { get; set; }

		public List<Entity> Entities { get; set; }

		public CodedLocationResult CodedLocationResult { get; set; }
	}

	/// <summary>
	/// A position typed into the finder, with the heading it is listed under.
	/// </summary>
	internal class CodedLocationResult
	{
		public CodedLocationResult(string header, Waypoint waypoint)
		{
			Header = header;
			Waypoint = waypoint;
		}

		public string Header { get; private set; }

		public Waypoint Waypoint { get; private set; }
	}

	internal class AeronauticalEntityResultsEventArgs : EventArgs
	{
		public AeronauticalEntityResultsEventArgs(AeronauticalEntityResults results)
		{
			Results = results;
		}

		public AeronauticalEntityResults Results { get; private set; }
	}
}
