/*
 * Base for representations that point at airspace already held by an AirspaceManager. Resolve runs
 * the subclass MatchCore once, caches the matched array and reports each match to the alterations
 * manager. Invalidate clears the cache so the next Resolve searches again. PerformSearch filters
 * identifier lookups by region and hint, and GetAirspaceTypeFromNotam maps Code1 to an airspace
 * type.
 */
using System;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Managers
{
	public abstract class NotamReferenceToExistingAirspace : NotamGraphicalRepresentation
	{
		protected NotamReferenceToExistingAirspace(Notam notam, GraphicalNotamOriginalAction originalAction)
			: base(notam, originalAction)
		{
		}

		public void Invalidate()
		{
			airspaces = null;
			resolved = false;
		}

		public void Resolve(AirspaceManager airspaceManager, AirspaceAlterationsManager alterationsManager)
		{
			if (!resolved)
			{
				airspaces = MatchCore(airspaceManager);

				if (airspaces != null)
				{
					foreach (AirspaceEntity airspace in airspaces)
						alterationsManager.NotifyNotamAlterationResolved(airspace, Notam);
				}

				// Set even when MatchCore returns null, so a failed match is not retried until
				// Invalidate is called.
				resolved = true;
			}
		}

		protected abstract AirspaceEntity[] MatchCore(AirspaceManager airspaceManager);

		/// <summary>
		/// Candidates come only from identifier lookups, and hints with null identifiers are
		/// skipped. Each candidate's geometry is cast to MultiplePointsGeometry and must lie wholly
		/// inside the region. Duplicates across hints are dropped, and an empty result comes back
		/// as null.
		/// </summary>
		public static AirspaceEntity[] PerformSearch(AirspaceManager airspaceManager, SphereRegion containedWithinRegion, NotamAirspaceSearchHint[] searchHints)
		{
			System.Collections.Generic.List<AirspaceEntity> list = new System.Collections.Generic.List<AirspaceEntity>();

			// We gather stuff together via the identifers

			foreach (NotamAirspaceSearchHint hint in searchHints)
			{
				if (hint.AcceptableIdentifiers == null)
				{
					// This algorithm does not try to use acceptable names;
					continue;
				}

				foreach (string identifier in hint.AcceptableIdentifiers)
				{
					foreach (AirspaceEntity airspace in airspaceManager.FindAirspacesByIdentifier(identifier))
					{
						if (!containedWithinRegion.Contains(((MultiplePointsGeometry)airspace.Geometry).ClippingRegion))
							continue;

						if (!hint.IsMatch(airspace))
							continue;

						if (list.Contains(airspace))
							continue;

						list.Add(airspace);
					}
				}
			}

			if (list.Count == 0)
				return null;
			else
				return list.ToArray();
		}

		/// <summary>
		/// RT maps like RR to RestrictedArea. RM and any unlisted code give Unknown. AC, AT and AE
		/// give CtrCta with subtype CTR, TMA or CTA.
		/// </summary>
		public static AirspaceType GetAirspaceTypeFromNotam(Notam notam, out string subtype)
		{
			subtype = null;

			switch (notam.Code1)
			{
				case "RD":
					return AirspaceType.DangerArea;

				case "RP":
					return AirspaceType.ProhibitedArea;

				case "RR":
				case "RT":
					// Intentionally treat the deprecated RT as RR
					return AirspaceType.RestrictedArea;

				case "RM":
					return AirspaceType.Unknown;

				case "AC":
					subtype = "CTR";
					return AirspaceType.CtrCta;

				case "AT":
					subtype = "TMA";
					return AirspaceType.CtrCta;

				case "AE":
					subtype = "CTA";
					return AirspaceType.CtrCta;
			}

			return AirspaceType.Unknown;
		}

		public bool Resolved
		{
			get { return resolved; }
		}

		public AirspaceEntity[] Airspaces
		{
			get { return airspaces; }
		}

		private AirspaceEntity[] airspaces;
		private bool resolved;
	}
}
