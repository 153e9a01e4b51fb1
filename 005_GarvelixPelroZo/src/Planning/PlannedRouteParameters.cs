using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Briefing;

namespace Garvelix.PelroZo.Planning
{
	/// <summary>
	/// Calculation input for a planned journey. Legs holds a buffer leg, then each journey leg and
	/// the alternate if there is one, then a second buffer leg; PlannedLevels has one entry per
	/// journey leg and alternate, so Legs[i] pairs with PlannedLevels[i - 1].
	/// </summary>
	public class PlannedRouteParameters : PenetrationCalculationParameters
	{
		private DataManager dataManager;
		private NotamBriefingOptions notamBriefingOptions;
		private VerticalPosition[] plannedLevels;
		private bool hasAlternate;
		private FlightModel flightModel;

		private PlannedRouteParameters(DataManager dataManager, NotamBriefingOptions notamBriefingOptions)
		{
			this.dataManager = dataManager;
			this.notamBriefingOptions = notamBriefingOptions;
		}

		/// <summary>
		/// Test to see whether leg is a leg in the given PlannedRouteParameters, and if so returns is index in the parameters, or else -1
		/// </summary>
		/// <param name="parameters"></param>
		/// <param name="leg"></param>
		/// <returns></returns>
		public static int GetLegIndexInParameters(PlannedRouteParameters parameters, RhumbLineLeg leg)
		{
			// The length check makes sure these parameters were built from a journey with the same
			// number of legs, so the offset indexes line up.
			if (parameters.Legs.Length - 2 == leg.Journey.Legs.Count + (leg.Journey.HasAlternate ? 1 : 0))
			{
				if (leg == leg.Journey.Alternate)
					return parameters.Legs.Length -2;

				var i = leg.Journey.Legs.IndexOf(leg);
				if (i != -1)
					return i + 1;
			}
			return -1;
		}


		/// <summary>
		/// True only when every leg's endpoints and effective level still equal those captured when
		/// the parameters were built.
		/// </summary>
		public bool MatchesJourney(Journey journey)
		{
			if (Legs.Length - 2 == journey.Legs.Count + (journey.HasAlternate ? 1 : 0))
			{
				var i = 1;
				foreach (var leg in journey.AllLegs)
				{
					if (Legs[i].Start != leg.Start.Position ||
						Legs[i].Finish != leg.Finish.Position ||
						PlannedLevels[i - 1] != leg.EffectiveLevel
						)
						return false;

					i++;
				}
				return true;
			}
			return false;
		}

		public static PlannedRouteParameters FromJourney(Journey journey, DataManager dataManager, NotamBriefingOptions notamBriefingOptions)
		{
			// Returns null for a journey with no legs or no length, matching the check in the
			// penetration calculation's Refresh.
			if (journey.Legs.Count == 0 || journey.TotalDistance == 0.0)
				return null;

			var parameters = new PlannedRouteParameters(dataManager, notamBriefingOptions);
			parameters.Legs = GetLegsForPenetrationCalculation(journey);

			parameters.plannedLevels = new VerticalPosition[journey.Legs.Count + (journey.HasAlternate ? 1 : 0)];
			int i = 0;
			foreach (RhumbLineLeg item in journey.AllLegs)
				parameters.plannedLevels[i++] = item.EffectiveLevel;

			parameters.hasAlternate = journey.HasAlternate;
			parameters.flightModel = journey.Model;
			return parameters;
		}

		public override IEnumerable<SpotEntity> InputSpotEntities
		{
			get { return GetAllSpotEntities(dataManager); }
		}

		/// <summary>
		/// The distance is measured along all legs including the start buffer; both buffers report
		/// zero altitude.
		/// </summary>
		public override float GetAltitude(double distance)
		{
			if (distance < StartBufferDistance)
				return 0f;
			distance -= StartBufferDistance;
			if (distance > TotalDistance - StartBufferDistance - FinishBufferDistance)
				return 0f;

			if (flightModel != null)
				return (float)flightModel.GetAltitudeFromDistance(distance);
			else
			{
				// The buffer distance is added back because GetLegFromDistance works on the full
				// leg array, which includes the start buffer.
				var leg = GetLegFromDistance(distance + StartBufferDistance, out double _);
				if (leg == null)
					return 0f;

				var i = Array.IndexOf(Legs, leg);
				// Buffer legs have no planned level, so they give zero.
				if (i >= 1 && i < plannedLevels.Length + 1)
					return plannedLevels[i - 1].GetAltitude(0);
				else
					return 0f;
			}
		}

		public override IEnumerable<AirspaceEntity> InputAirspace
		{
			get
			{
				return GetPlanningCandidateAirspace();
			}
		}

		/// <summary>
		/// Order matters: real airspace first, so the NOTAM filter can skip references that resolve
		/// to existing airspace already yielded here.
		/// </summary>
		private IEnumerable<AirspaceEntity> GetPlanningCandidateAirspace()
		{
			foreach (var item in dataManager.AirspaceManager)
			{
				yield return item;
			}

			foreach (var notam in GetNotamAirspaceForPenetrationCalculation(dataManager))
				yield return notam;

			foreach (var hitTestNotam in GenerateHitTestNotamForNarrowRouteBrief(dataManager.NotamManager, Legs, notamBriefingOptions))
				yield return hitTestNotam;
		}

		/// <summary>
		/// Gets HitTestNotams for a narrow route brief.
		/// All notams that are within the configured horizontal and vertical ranges are represented as a hit test notam,
		/// which is basically a cylinder with a radius of (notam.Radius + horizontalTargetClearance), and extending from notam.Bottom to notam.Top + verticalTargetClearance.
		/// (For simplicity, notam.Bottom vertical offsets are ignored and the bottom of the cylinder is just ground level)
		///      
		/// No 3D checks are being done at this stage.
		/// </summary>
		/// <param name="notamManager"></param>
		/// <param name="legs"></param>
		/// <param name="notamBriefingOptions"></param>
		/// <returns></returns>
		public static IEnumerable<AirspaceEntity> GenerateHitTestNotamForNarrowRouteBrief(NotamManager notamManager, CourseBase[] legs, NotamBriefingOptions notamBriefingOptions)
		{
			foreach (var notam in NarrowRouteBrief.GetNotamsForNarrowRouteInput(notamManager))
			{
				// in this case 'horizontal target clearance' is how close the NOTAM is from the track of the aircraft
				// and 'vertical target clearance' is how close the NOTAM's vertical limits are to the planned level.
				// That is the raw NOTAM data. The PenetrationCalculation class also takes into account the specified
				// warning thresholds, however those warning thresholds are used to draw the warning boundary in SkyDemon,
				// and are ignored for the route brief

				if (PositionIsCloseToAnyLegs(legs, notam.Position, notamBriefingOptions.HorizontalProximity + notam.Radius)) 
					yield return new HitTestNotam(notam, notamBriefingOptions.HorizontalProximity, notamBriefingOptions.VerticalProximity); 
			}
		}

		private static bool PositionIsCloseToAnyLegs(CourseBase[] legs, EarthPosition position, double threshold)
		{
			foreach (var leg in legs)
			{
				if (DistanceFromCourse(leg, position) <= threshold)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Cross-track error can be NaN, for example when the position lies beyond the ends of the
		/// course; the nearer endpoint distance is used then.
		/// </summary>
		private static double DistanceFromCourse(CourseBase course, EarthPosition position)
		{
			var d = Math.Abs(course.CalculateCrossTrackError(position, out double _));
			if (double.IsNaN(d))
				d = Math.Min(GreatCircle.CalculateDistance(course.Start, position), GreatCircle.CalculateDistance(course.Finish, position));

			return d;
		}

		public static IEnumerable<AirspaceEntity> GetNotamAirspaceForPenetrationCalculation(DataManager dataManager)
		{
			var notams = dataManager.NotamManager.GetCurrentMappedEntities();
			if (notams == null)
				yield break;

			foreach (var entity in notams)
			{
				var notam = entity as NotamDefaultAirspace;
				if (notam == null)
				{
					// user loaded airspace file has been combined with SkyDemon Notam airspace file.
					yield return entity;
					continue;
				}

				// ignore notams where warningRadius is unforecast (ie 999nm)
				if (notam.Notam.Radius == 999)
					continue;

				var referenceToExistingAirspace = notam.Notam.OverrideRepresentation as NotamReferenceToExistingAirspace;
				if (referenceToExistingAirspace != null)
				{
					if (!referenceToExistingAirspace.Resolved)
						referenceToExistingAirspace.Resolve(dataManager.AirspaceManager, dataManager.AirspaceAlterationsManager);

					if (referenceToExistingAirspace.Airspaces != null && referenceToExistingAirspace.Airspaces.Length > 0)
						continue; // Ignore NOTAM airspace who has resolved successfully to an existing real airspace, because the Real Airspace will have already been yielded in the first loop.
				}

				// Ignore DynamicRepresentations, because the DynamicAirspaceRenderer (or the UnmappedRepresentation) will have already included them.
				var dynamicRouteAirspace = notam.Notam.OverrideRepresentation as NotamRouteRepresentation;
				var dynamicRegionAirspace = notam.Notam.OverrideRepresentation as NotamPositionsRepresentation;
				if (dynamicRouteAirspace != null || dynamicRegionAirspace != null)
					continue;

				yield return entity;
			}
		}

		/// <summary>
		/// Buffer is 2% of the total distance, clamped between 1 and 5: a 100 distance gives 2, 20
		/// gives 1, 400 gives 5.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "0.02*totalDistance", Justification = "Distance cannot be unfeasibly large")]
		public static double GetBufferDistance(double totalDistance)
		{
			const double factor = 0.02;
			const double max = 5.0;
			const double min = 1.0;
			return Math.Max(Math.Min(totalDistance * factor, max), min);
		}
		
		/// <summary>
		/// Buffers extend backwards from the start along the reciprocal of the first track, and
		/// forwards past the last leg, which is the alternate when there is one, so airspace just
		/// beyond the ends is detected.
		/// </summary>
		public static CourseBase[] GetLegsForPenetrationCalculation(Journey journey)
		{
			var bufferDistance = GetBufferDistance(journey.TotalDistance);

			var legs = new CourseBase[journey.Legs.Count + 2 + (journey.HasAlternate ? 1 : 0)];

			int c = 0;
			legs[c++] = new GreatCircle(GreatCircle.CalculatePosition(journey.Start.Position, journey.Legs[0].Track - 180, bufferDistance), journey.Start.Position);

			foreach (RhumbLineLeg leg in journey.AllLegs)
				legs[c++] = leg.CreateCourse();

			RhumbLineLeg lastLeg = (journey.HasAlternate ? journey.Alternate : journey.Legs[journey.Legs.Count-1]);
			legs[c++] = new GreatCircle(lastLeg.Finish.Position, GreatCircle.CalculatePosition(lastLeg.Finish.Position, lastLeg.Track, bufferDistance));

			return legs;
		}

		/// <summary>
		/// Returns VerticalPosition.Invalid for buffer legs and for courses not in Legs.
		/// </summary>
		public VerticalPosition GetVerticalPosition(CourseBase leg)
		{
			var i = Array.IndexOf(Legs, leg);
			if (i >= 1 && i < plannedLevels.Length + 1)
				return plannedLevels[i - 1];
			else
				return VerticalPosition.Invalid;
		}

		public double StartBufferDistance
		{
			get { return Legs[0].Distance; }
		}

		public double FinishBufferDistance
		{
			get { return Legs[Legs.Length - 1].Distance; }
		}

		public bool HasAlternate
		{
			get { return hasAlternate; }
		}

		public VerticalPosition[] PlannedLevels
		{
			get { return plannedLevels; }
		}

		public FlightModel VerticalNavigation
		{
			get { return flightModel; }
		}
	}
}
