/*
 * Holds the amount of each fuel category in one fuel plan, with MinimumFuel set to the sum of the
 * others; only TaxiFuel checks its value, throwing ArgumentException on NaN or infinity.
 */
namespace Garvelix.Aviation
{
	public class FuelCalculationResults
	{
		private double taxiFuel;

		public double TaxiFuel
		{
			get { return taxiFuel; }
			set
			{
				if (double.IsNaN(value) || double.IsInfinity(value))
					throw new System.ArgumentException();
				taxiFuel = value;
			}
		}
		public double CruiseFuel { get; set; }
		public double DiversionFuel { get; set; }
		public double HoldingFuel { get; set; }
		public double LandingFuel { get; set; }
		public double ContingencyFuel { get; set; }
		public double FinalReserveFuel { get; set; }

		public double MinimumFuel { get; set; }
	}
}
