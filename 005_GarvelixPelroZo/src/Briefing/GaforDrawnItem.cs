/*
 * Represents one GAFOR forecast on the map, tied either to an airway section or to an airspace,
 * along with an effective time and a public CurrentState entry. The display name prefers the
 * airspace when one is set. ShouldCull always returns true and IsInside always returns false.
 */
using System;
using Garvelix.Aviation;
using Garvelix.Aviation.Weather;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Briefing
{
	internal class GaforDrawnItem : Entity
	{
		public GaforRouteForecastEntry CurrentState;

		/// <summary>
		/// Both public constructors chain here, so every item has an effective time and exactly one
		/// of Route or AirspaceArea set.
		/// </summary>
		private GaforDrawnItem(DateTime effectiveTime)
		{
			EffectiveTime = effectiveTime;
		}

		public GaforDrawnItem(AirwaySection route, DateTime effectiveTime)
			: this(effectiveTime)
		{
			Route = route;
		}

		public GaforDrawnItem(AirspaceEntity airspace, DateTime effectiveTime)
			: this(effectiveTime)
		{
			AirspaceArea = airspace;
		}

		public override string GetNameForDisplay()
		{
			if (AirspaceArea != null)
				return "GAFOR Area " + AirspaceArea.Name;
			// Only items built from an airway section reach this line; their label comes from the
			// parent airway's identifier.
			return "GAFOR Route " + Route.Parent.Identifier;
		}

		public AirspaceEntity AirspaceArea { get; private set; }
		public AirwaySection Route { get; private set; }
		public DateTime EffectiveTime { get; private set; }

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSizePixels, float smallestDetailSizeNm)
		{
			return true;
		}

		public override bool IsInside(SphereRegion clippingRegion)
		{
			return false;
		}
	}
}
