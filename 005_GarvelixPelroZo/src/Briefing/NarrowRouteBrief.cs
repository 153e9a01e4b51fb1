using System;
using System.Collections.Generic;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// The NOTAM briefing along a route: the NOTAMs of the departure, destination and alternate
	/// aerodromes, the en-route and warning NOTAMs the route passes within the briefing
	/// proximity of, and the general information NOTAMs of the FIRs it crosses, grouped under
	/// the headings of NotamComparer.
	/// </summary>
	internal static class NarrowRouteBrief
	{
		public static NotamBriefing PrepareNarrowRouteBrief(NotamNarrowRouteBriefParameters parameters)
		{
			NotamBriefing briefing = new NotamBriefing(new List<NotamBriefingCategory>(), new List<PlanningWarning>());
			NotamManager notamManager = parameters.DataManager.NotamManager;
			WaypointManager waypointManager = parameters.DataManager.WaypointManager;
			Journey journey = parameters.Journey;
			HashSet<IcaoEntity> firs = parameters.PenetratedFirs ?? new HashSet<IcaoEntity>();

			List<Notam> notams = new List<Notam>();

			if (journey != null && journey.Legs.Count > 0)
			{
				AddAerodromeNotam(notams, notamManager, waypointManager, journey.Start.Position);
				AddAerodromeNotam(notams, notamManager, waypointManager, journey.FinishPosition);
				if (journey.Alternate != null)
					AddAerodromeNotam(notams, notamManager, waypointManager, journey.Alternate.Finish.Position);
			}

			foreach (Notam notam in parameters.EnrouteAndWarningNotams)
			{
				if (!AlreadyHaveNotam(notams, notam))
					notams.Add(notam);
			}

			// General information covers whole FIRs, so every one in a FIR the route crosses is
			// briefed.
			List<IcaoEntity> firList = new List<IcaoEntity>(firs);
			foreach (Notam notam in notamManager.FilteredNotams)
			{
				if (NotamBriefing.IsNotamMiscInformation(notam) && NotamBriefing.NotamBelongsToFir(firList, notam) && !AlreadyHaveNotam(notams, notam))
					notams.Add(notam);
			}

			NotamComparer comparer = new NotamComparer(journey, waypointManager.AerodromeManager);
			// Sorting comes before grouping, because a category is a run of equal headings.
			notams.Sort(comparer);

			NotamBriefingCategory lastCategory = null;
			foreach (Notam notam in notams)
			{
				string heading = comparer.GetNarrowRouteGroupHeadingText(notam, comparer.GetPrimaryCategory(notam));
				if (lastCategory == null || lastCategory.Heading != heading)
				{
					lastCategory = new NotamBriefingCategory(heading, new List<Notam>());
					briefing.Categories.Add(lastCategory);
				}
				lastCategory.Notams.Add(notam);
			}

			briefing.PopulateUnsupportedFirWarnings(parameters.NotamDownloadManager, notamManager, firs);
			briefing.PopulateBriefingAgeWarnings(notamManager, firs, parameters.DataManager.AirspaceManager);

			return briefing;
		}

		/// <summary>
		/// Adds the NOTAMs in force for the aerodrome at a position (within 2 of it, as
		/// NotamComparer looks aerodromes up) that are not already listed. Returns true when
		/// there is no aerodrome with an ICAO identifier there.
		/// </summary>
		public static bool AddAerodromeNotam(List<Notam> notams, NotamManager notamManager, WaypointManager waypointManager, EarthPosition position)
		{
			Aerodrome aerodrome = waypointManager.AerodromeManager.FindNearest(position, 2);
			if (aerodrome == null || aerodrome.IcaoEntity == null)
				return true;

			foreach (Notam notam in notamManager.GetFilteredAirfieldNotams(aerodrome.IcaoEntity))
			{
				if (!AlreadyHaveNotam(notams, notam))
					notams.Add(notam);
			}
			return false;
		}

		/// <summary>
		/// The same NOTAM can arrive in the briefing of more than one FIR; a NOTAM counts as
		/// listed when it, or one with its identifier, is in the list.
		/// </summary>
		public static bool AlreadyHaveNotam(List<Notam> notams, Notam notam)
		{
			foreach (Notam other in notams)
			{
				if (other == notam)
					return true;
				if (!notam.Identifier.IsEmpty && other.Identifier == notam.Identifier)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The NOTAMs that the route penetrated, as hit-test NOTAMs, that belong to a FIR the
		/// route crosses, each once.
		/// </summary>
		public static List<Notam> GetNotamsWithinPenetratedFirs(HashSet<IcaoEntity> penetratedFirs, IEnumerable<HitTestNotam> hitTestNotams)
		{
			List<Notam> notams = new List<Notam>();
			if (penetratedFirs == null)
				return notams;

			foreach (HitTestNotam hitTestNotam in hitTestNotams)
			{
				Notam notam = hitTestNotam.OriginalNotam;
				if (notam.BelongsToAtLeastOneFir(penetratedFirs) && !AlreadyHaveNotam(notams, notam))
					notams.Add(notam);
			}
			return notams;
		}

		/// <summary>
		/// Each candidate NOTAM as a cylinder widened by the briefing proximity, for the
		/// penetration calculation to test the route against.
		/// </summary>
		public static IEnumerable<AirspaceEntity> GetNarrowRouteNotamInput(NotamManager notamManager, double horizontalProximity, int verticalProximity)
		{
			foreach (Notam notam in GetNotamsForNarrowRouteInput(notamManager))
				yield return new HitTestNotam(notam, horizontalProximity, verticalProximity);
		}

		/// <summary>
		/// The NOTAMs in force that a route can pass by: those with an en-route or warning scope,
		/// less the general information ones, which are briefed per FIR.
		/// </summary>
		public static IEnumerable<Notam> GetNotamsForNarrowRouteInput(NotamManager notamManager)
		{
			foreach (Notam notam in notamManager.FilteredNotams)
			{
				switch (notam.Scope2)
				{
					case NotamScope.Enroute:
					case NotamScope.Warning:
					case NotamScope.AerodromeEnroute:
					case NotamScope.AerodromeWarning:
					case NotamScope.En_Route_Low:
					case NotamScope.En_Route_Medium:
					case NotamScope.En_Route_High:
						if (!NotamBriefing.IsNotamMiscInformation(notam))
							yield return notam;
						break;
				}
			}
		}
	}
}
