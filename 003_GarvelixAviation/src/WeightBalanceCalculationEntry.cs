/*
 * One row of a weight and balance table, holding a name, a weight and its longitudinal and lateral
 * arms, with both moments fixed at construction as weight times arm. Rows are built from loading
 * points and summed into a totals row whose arms are the weight-averaged arms.
 */
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	public class WeightBalanceCalculationEntry
	{
		private string name;
		private double weight;
		private double armLon, armLat;
		private double momentLon, momentLat;

		public WeightBalanceCalculationEntry(string name, double weight, double armLon, double armLat)
		{
			this.name = name;
			this.weight = weight;
			this.armLon = armLon;
			this.armLat = armLat;
			this.momentLon = weight * armLon;
			this.momentLat = weight * armLat;
		}

		public static WeightBalanceCalculationEntry FromLoadingPoint(LoadingPointBase loadingPoint, double value)
		{
			double weight = loadingPoint.GetWeight(value);
			string name = loadingPoint.Name;
			FuelLoadingPoint flp = loadingPoint as FuelLoadingPoint;
			// Fuel rows show the entered amount, formatted by the aircraft, after the name, while
			// the row weight is the value converted by GetWeight.
			if (flp != null)
				name += " (" + loadingPoint.Aircraft.FormatFuel(value) + ")";

			WeightBalanceCalculationEntry result = new WeightBalanceCalculationEntry(name, weight,
				loadingPoint.LeverArmLon, loadingPoint.LeverArmLat);
			return result;
		}

		public static WeightBalanceCalculationEntry CalculateTotals(IEnumerable<WeightBalanceCalculationEntry> entries)
		{
			double totalWeight = 0, totalLonMoment = 0, totalLatMoment = 0;
			foreach (WeightBalanceCalculationEntry entry in entries)
			{
				totalWeight += entry.Weight;
				totalLonMoment += entry.MomentLon;
				totalLatMoment += entry.MomentLat;
			}
			// Example: 600 at arm 2 plus 100 at arm 3 gives weight 700 and arm (1200+300)/700 ≈
			// 2.14; a zero total weight gives 0/0 arms, which are NaN.
			return new WeightBalanceCalculationEntry("Totals",
				totalWeight, totalLonMoment / totalWeight, totalLatMoment / totalWeight);
		}

		public string Name { get { return name; } }
		public double Weight { get { return weight; } }
		public double ArmLon { get { return armLon; } }
		public double ArmLat { get { return armLat; } }
		public double MomentLon { get { return momentLon; } }
		public double MomentLat { get { return momentLat; } }
	}
}
