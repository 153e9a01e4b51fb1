/*
 * A town or city waypoint whose importance level sets the largest map scale at which it is still
 * shown, checked before the base culling rules.
 */
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	public class Town : Waypoint
	{
		private TownImportance importance;
		public Town(string name, EarthPosition position, TownImportance importance)
			: base(name, position)
		{
			this.importance = importance;
		}

		public override int MapLayer
		{
			get { return 132; }
		}
		public override string FriendlyType
		{
			get { return "Town/City"; }
		}

		public TownImportance Importance
		{
			get { return importance; }
			// The setter changes the culling threshold after construction.
			set { importance = value; }
		}
		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// Each ShowBelow level culls the town above its named scale, so ShowBelow500k culls at
			// 600,000 but not at 500,000. Any importance value not listed goes straight to the
			// base check.
			switch (Importance)
			{
				case TownImportance.ShowBelow2Mil:
					if (scale > 2000000)
						return true;
					break;
				case TownImportance.ShowBelow1Mil:
					if (scale > 1000000)
						return true;
					break;
				case TownImportance.ShowBelow750k:
					if (scale > 750000)
						return true;
					break;
				case TownImportance.ShowBelow500k:
					if (scale > 500000)
						return true;
					break;
				case TownImportance.ShowBelow350k:
					if (scale > 350000)
						return true;
					break;
				case TownImportance.ShowBelow250k:
					if (scale > 250000)
						return true;
					break;
				case TownImportance.ShowBelow100k:
					if (scale > 100000)
						return true;
					break;
			}

			return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}
}
