/*
 * Keeps one loaded value per loading point name for a journey and derives a fuel plan and a set of
 * weight and balance calculations from them. SetLoadingPointValue clamps a value, recomputes the
 * fuel plan when a fuel point changed, then rebuilds the weight and balance results and raises
 * ResultsChanged. The fuel plan is lazy: InvalidateFuel marks it stale and the next read of
 * FuelResults recomputes it, rebuilding weight and balance when cruise fuel changes, because the
 * landing rows subtract cruise fuel. Static helpers convert fuel between volume and weight and
 * label fuel types.
 */
using Garvelix.Mapping;
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation
{
	public class WeightBalanceFuel
	{
		/// <summary>
		/// Raised at the end of each rebuild of the weight and balance results.
		/// </summary>
		public event EventHandler ResultsChanged;
		/// <summary>
		/// Raised when the fuel plan is invalidated and again each time it is recomputed.
		/// </summary>
		public event EventHandler FuelResultsChanged;

		private Journey journey;
		/// <summary>
		/// Loaded value per loading point name, in the units the user enters; the comparer is
		/// case-insensitive, so names differing only by case share one value.
		/// </summary>
		private Dictionary<string, double> loadingPointValues;
		private WeightAndBalanceResults results;
		/// <summary>
		/// Last computed plan; UpdateWeightBalanceCalculations reads this field directly rather
		/// than the lazy property, so it uses whatever plan was computed last.
		/// </summary>
		private FuelCalculationResults fuelResults;
		/// <summary>
		/// False from construction, so the first read of FuelResults computes the plan.
		/// </summary>
		private bool fuelPlanValid;

		/// <summary>
		/// An envelope vertex or a test point for the ray-cast check, with the CoG arm on X and the
		/// weight on Y.
		/// </summary>
		private struct PF
		{
			public double X;// Longitudinal CoG
			public double Y;// Weight

			public PF(double x, double y)
			{
				X = x;
				Y = y;
			}
		}

		internal WeightBalanceFuel(Journey journey)
		{
			this.journey = journey;
			loadingPointValues = new Dictionary<string, double>(StringComparer.InvariantCultureIgnoreCase);
			// Must exist before Reset because the weight and balance pass reads its TaxiFuel; its
			// zero amounts make the first takeoff rows equal the startup rows and leave out the
			// landing rows.
			fuelResults = new FuelCalculationResults();

			Reset();
		}

		internal void Reset()
		{
			// Overwrites the value of every current point with its default; names no longer on the
			// aircraft stay in the dictionary.
			foreach (LoadingPointBase loadingPoint in journey.Trip.Aircraft.LoadingPoints)
				loadingPointValues[loadingPoint.Name] = loadingPoint.DefaultValue;

			UpdateWeightBalanceCalculations();
		}

		/// <summary>
		/// Sums Capacity of each fuel loading point; Unusable is not deducted here.
		/// </summary>
		public double GetMaximumUsableFuel()
		{
			double result = 0.0;

			foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
			{
				FuelLoadingPoint fuellp = lp as FuelLoadingPoint;
				if (fuellp != null)
					result += fuellp.Capacity;
			}

			return result;
		}

		public double GetTotalPlannedFuel()
		{
			double usable;
			return GetTotalPlannedFuel(out usable);
		}

		/// <summary>
		/// The planned fuel in all tanks; usable receives the part of it above each tank's
		/// unusable fuel.
		/// </summary>
		public double GetTotalPlannedFuel(out double usable)
		{
			double result = 0.0;
			usable = 0.0;

			foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
			{
				FuelLoadingPoint fuellp = lp as FuelLoadingPoint;
				if (fuellp != null)
				{
					double value = journey.WeightBalanceFuel.GetLoadingPointValue(fuellp);
					result += value;
					// Example: 50 loaded with 5 unusable adds 45; 3 loaded with 5 unusable adds 0,
					// not -2.
					usable += Math.Max(value - fuellp.Unusable, 0.0);
				}
			}

			return result;
		}

		/// <summary>
		/// The fuel left in the tanks at the end of the journey: the planned fuel less the taxi and
		/// cruise fuel, and never below zero.
		/// </summary>
		public double GetRemainingFuel()
		{
			// Reading FuelResults first recomputes the plan if it was invalidated.
			return Math.Max(GetTotalPlannedFuel() - FuelResults.TaxiFuel - FuelResults.CruiseFuel, 0.0);
		}

		internal void InvalidateFuel()
		{
			// Nothing is recomputed here; that waits for the next read of FuelResults.
			fuelPlanValid = false;
			OnFuelResultsChanged(EventArgs.Empty);
		}

		private void UpdateFuelCalculations()
		{
			// Kept so that weight and balance is rebuilt only when cruise fuel changes, since the
			// landing rows subtract it and are built only when it is above zero.
			double previousCruiseFuel = fuelResults != null ? fuelResults.CruiseFuel : 0;
			fuelResults = CalculateFuel(journey);
			if (fuelResults.CruiseFuel != previousCruiseFuel)
				UpdateWeightBalanceCalculations();

			fuelPlanValid = true;
			OnFuelResultsChanged(EventArgs.Empty);
		}

		public FuelCalculationResults FuelResults
		{
			get
			{
				if (!fuelPlanValid)
					UpdateFuelCalculations();
				return fuelResults;
			}
		}

		/// <summary>
		/// Raises the <see cref="FuelResultsChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnFuelResultsChanged(EventArgs e)
		{
			if (FuelResultsChanged != null)
				FuelResultsChanged(this, e);
		}

		/// <summary>
		/// Multiplies by a fixed factor per fuel type, e.g. 100 of JetA gives 80; None, Electricity
		/// and any other unlisted type throw NotSupportedException.
		/// </summary>
		public static double GetFuelWeight(double fuelVolume, FuelType fuelType)
		{
			switch (fuelType)
			{
				case FuelType.AvGas100LL:
				case FuelType.AvGasUL91:
					return fuelVolume * 0.71849031408;
				case FuelType.JetA:
					return fuelVolume * 0.8;
				case FuelType.Mogas:
					return fuelVolume * 0.75;
				case FuelType.MoDiesel:
					return fuelVolume * 0.832;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Inverse of GetFuelWeight with the same factors, e.g. 80 of JetA gives 100; the same
		/// types throw.
		/// </summary>
		public static double GetFuelVolume(double fuelWeight, FuelType fuelType)
		{
			switch (fuelType)
			{
				case FuelType.AvGas100LL:
				case FuelType.AvGasUL91:
					return fuelWeight / 0.71849031408;
				case FuelType.JetA:
					return fuelWeight / 0.8;
				case FuelType.Mogas:
					return fuelWeight / 0.75;
				case FuelType.MoDiesel:
					return fuelWeight / 0.832;
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Any type not listed returns an empty string.
		/// </summary>
		public static string GetShortFuelType(FuelType fuelType)
		{
			switch (fuelType)
			{
				case FuelType.None: return "None";
				case FuelType.AvGas100LL: return "100LL";
				case FuelType.JetA: return "Jet A";
				case FuelType.Mogas: return "MoGas";
				case FuelType.AvGasUL91: return "UL91";
				case FuelType.MoDiesel: return "Diesel";
				case FuelType.Electricity: return "Electric";
			}
			return string.Empty;
		}

		/// <summary>
		/// Differs from GetShortFuelType only in the longer AvGas labels; unlisted types also
		/// return an empty string.
		/// </summary>
		public static string GetFriendlyFuelType(FuelType fuelType)
		{
			switch (fuelType)
			{
				case FuelType.None: return "None";
				case FuelType.AvGas100LL: return "AvGas 100LL";
				case FuelType.JetA: return "Jet A";
				case FuelType.Mogas: return "MoGas";
				case FuelType.AvGasUL91: return "AvGas UL91";
				case FuelType.MoDiesel: return "Diesel";
				case FuelType.Electricity: return "Electric";
			}
			return string.Empty;
		}

		/// <summary>
		/// Time the planned fuel lasts at the profile's burn for the level: planned minus taxi and
		/// landing fuel, floored at zero, divided by the burn per hour. Example: 100 planned, 5
		/// taxi, 5 landing and a burn of 30 give 3 hours. A zero burn returns TimeSpan.Zero instead
		/// of dividing.
		/// </summary>
		public static TimeSpan CalculateEndurance(CruiseProfile cruiseProfile, double plannedFuel, VerticalPosition level, FuelCalculationResults results)
		{
			double enduranceFuel = Math.Max(plannedFuel - results.TaxiFuel - results.LandingFuel, 0);

			if(cruiseProfile.GetFuelBurn(level.GetAltitude(0)) == 0)
				return TimeSpan.Zero;

			double fuelBurn = cruiseProfile.GetFuelBurn(level.GetAltitude(0));
			if (fuelBurn == 0.0)
				return TimeSpan.Zero;

			// TimeSpan.FromHours throws on NaN or out-of-range hours; the rethrown exception
			// carries the inputs in its message and the original as inner exception.
			try
			{
				return TimeSpan.FromHours(enduranceFuel / fuelBurn);
			}
			catch (Exception e)
			{
				throw new Exception(plannedFuel + ", " + results.TaxiFuel + ", " + results.LandingFuel + ", " + enduranceFuel + ", " + fuelBurn, e);
			}
		}

		/// <summary>
		/// Minimum fuel is the sum of seven parts, each also stored in the results; the time-based
		/// parts multiply a fuel burn per hour by a duration in hours.
		/// </summary>
		public static FuelCalculationResults CalculateFuel(Journey journey)
		{
			FuelCalculationResults results = new FuelCalculationResults();
			double total = 0.0;

			// Taxi
			double taxiFuel = journey.Trip.Aircraft.TaxiFuel;
			total += taxiFuel;
			results.TaxiFuel = taxiFuel;

			// Cruise
			double cruiseFuel = journey.TotalFuel;
			total += cruiseFuel;
			results.CruiseFuel = cruiseFuel;

			// Diversion
			TimeSpan diversionTime = journey.HasAlternate ? journey.GetRouteSimpleData(journey.Alternate).Time : TimeSpan.Zero;
			double diversionFuel = journey.HasAlternate
				? journey.Alternate.EffectiveCruiseProfile.GetFuelBurn(journey.Alternate.EffectiveLevel.GetAltitude(0)) *
				diversionTime.TotalHours
				: 0.0;
            total += diversionFuel;
			results.DiversionFuel = diversionFuel;

			// Holding
			TimeSpan holdingTime = TimeSpan.FromMinutes(journey.Trip.Aircraft.HoldingMinutes);
			double holdingFuel = holdingTime.TotalHours
				* journey.Trip.Aircraft.GetCheapestCruiseProfile().GetFuelBurn(journey.Level.GetAltitude(0));
			total += holdingFuel;
			results.HoldingFuel = holdingFuel;

			// Landing
			double landingFuel = journey.Trip.Aircraft.LandingFuel;
			total += landingFuel;
			results.LandingFuel = landingFuel;

			// Contingency
			double contFuel = cruiseFuel * journey.Trip.Aircraft.FuelContingencyMultiplier;
			total += contFuel;
			results.ContingencyFuel = contFuel;

			// Final Reserve
			TimeSpan finalReserveTime = TimeSpan.FromMinutes(journey.Trip.Aircraft.FinalReserveMinutes);
			double finalReserveFuel = finalReserveTime.TotalHours
				* journey.Trip.Aircraft.GetCheapestCruiseProfile().GetFuelBurn(journey.Level.GetAltitude(0));
			total += finalReserveFuel;
			results.FinalReserveFuel = finalReserveFuel;

			// End
			results.MinimumFuel = total;
			return results;
		}

		private void UpdateWeightBalanceCalculations()
		{
			// A new object on each rebuild, so the takeoff and landing lists stay null when they
			// are not built below.
			results = new WeightAndBalanceResults();
			// Null unless the aircraft has exactly one fuel point; takeoff and landing rows are
			// built only then, because only that tank has fuel taken from it.
			FuelLoadingPoint fuelLoadingPoint = GetSingleFuelLoadingPoint();

			// Every calculation starts with this empty-aircraft row, which SetSituations later
			// uses as the base entry.
			WeightBalanceCalculationEntry emptyEntry = new WeightBalanceCalculationEntry("Empty",
				journey.Trip.Aircraft.EmptyWeight, journey.Trip.Aircraft.EmptyArmLon, journey.Trip.Aircraft.EmptyArmLat);
			results.StartupEntries = new List<WeightBalanceCalculationEntry>(new WeightBalanceCalculationEntry[] { emptyEntry });
			foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
				results.StartupEntries.Add(WeightBalanceCalculationEntry.FromLoadingPoint(lp, GetLoadingPointValue(lp)));
			results.StartupResult = WeightBalanceCalculationEntry.CalculateTotals(results.StartupEntries);

			// Takeoff: the startup values less taxi fuel on the single fuel point.
			results.TakeoffEntries = new List<WeightBalanceCalculationEntry>(new WeightBalanceCalculationEntry[] { emptyEntry });
			if (fuelLoadingPoint != null)
			{
				foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
				{
					double value = GetLoadingPointValue(lp);
					// Taxi fuel is subtracted from the entered value before GetWeight converts it,
					// so both are taken to be in the same units.
					if (lp == fuelLoadingPoint)
						value -= fuelResults.TaxiFuel;
					results.TakeoffEntries.Add(WeightBalanceCalculationEntry.FromLoadingPoint(lp, value));
				}
				results.TakeoffResult = WeightBalanceCalculationEntry.CalculateTotals(results.TakeoffEntries);
			}

			results.EmptyFuelEntries = new List<WeightBalanceCalculationEntry>(new WeightBalanceCalculationEntry[] { emptyEntry });
			foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
			{
				// Empty tanks: each fuel point at 0, every other point at its loaded value.
				double value = lp is FuelLoadingPoint ? 0 : GetLoadingPointValue(lp);
				results.EmptyFuelEntries.Add(WeightBalanceCalculationEntry.FromLoadingPoint(lp, value));
			}
			results.EmptyFuelResult = WeightBalanceCalculationEntry.CalculateTotals(results.EmptyFuelEntries);

			results.FullFuelEntries = new List<WeightBalanceCalculationEntry>(new WeightBalanceCalculationEntry[] { emptyEntry });
			foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
			{
				// Full tanks: each fuel point at its capacity.
				double value = lp is FuelLoadingPoint ? ((FuelLoadingPoint)lp).Capacity : GetLoadingPointValue(lp);
				results.FullFuelEntries.Add(WeightBalanceCalculationEntry.FromLoadingPoint(lp, value));
			}
			results.FullFuelResult = WeightBalanceCalculationEntry.CalculateTotals(results.FullFuelEntries);

			// Landing: cruise and taxi fuel both come off the single fuel point; this is skipped
			// when there is no cruise fuel.
			if (fuelLoadingPoint != null && fuelResults.CruiseFuel > 0.0)
			{
				results.LandingEntries = new List<WeightBalanceCalculationEntry>(new WeightBalanceCalculationEntry[] { emptyEntry });
				foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
				{
					double value = GetLoadingPointValue(lp);
					if (lp == fuelLoadingPoint)	// Get rid of cruise and taxi fuel
						value -= fuelResults.CruiseFuel + fuelResults.TaxiFuel;
					results.LandingEntries.Add(WeightBalanceCalculationEntry.FromLoadingPoint(lp, value));
				}
				results.LandingResult = WeightBalanceCalculationEntry.CalculateTotals(results.LandingEntries);
			}

			// Limits are checked at takeoff where it exists, otherwise at startup.
			WeightBalanceCalculationEntry wbResult = (results.TakeoffResult != null) ? results.TakeoffResult : results.StartupResult;
			if (journey.Trip.Aircraft.WeightBalanceType == WeightBalanceType.Simple)
			{
				// Simple type: only the weight range from empty weight to maximum weight is
				// checked, not the CoG.
				results.Overweight = wbResult.Weight > journey.Trip.Aircraft.MaximumWeight;
				results.LonEnvelopeValid = wbResult.Weight >= journey.Trip.Aircraft.EmptyWeight &&
					wbResult.Weight <= journey.Trip.Aircraft.MaximumWeight;
			}
			else
			{
				// Envelope type: the highest envelope weight is the weight limit, and the takeoff
				// or startup point, then the landing point if there is one, must lie inside the
				// polygon.
				double maxWeight = 0.0;
				foreach (KeyValuePair<double, double> p in journey.Trip.Aircraft.WeightCogEnvelope)
					maxWeight = Math.Max(maxWeight, p.Value);
				results.Overweight = wbResult.Weight > maxWeight;
				results.LonEnvelopeValid = PointInPolygon(journey.Trip.Aircraft.WeightCogEnvelope,
					wbResult.ArmLon, wbResult.Weight);
				if ( results.LonEnvelopeValid && results.LandingResult!=null)
					results.LonEnvelopeValid = PointInPolygon(journey.Trip.Aircraft.WeightCogEnvelope,
						results.LandingResult.ArmLon, results.LandingResult.Weight);
			}
			// No lateral check is made; the flag is always set true.
			results.LatEnvelopeValid = true;
			results.SetSituations(journey.Trip.Aircraft);

			OnResultsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Envelope keys are CoG arms and values are weights, matching PF.X and PF.Y.
		/// </summary>
		private bool PointInPolygon(List<KeyValuePair<double, double>> envelope, double cog, double weight)
		{
			PF[] e = new PF[envelope.Count];
			for (int c = 0; c < e.Length; c++)
				e[c] = new PF(envelope[c].Key, envelope[c].Value);

			return PointInPolygon(e, new PF(cog, weight));
		}

		/// <summary>
		/// Even-odd ray cast: counts the edges crossed by a ray from the point towards greater X,
		/// where an odd count means inside; j trails i, so the last vertex pairs with the first and
		/// closes the polygon.
		/// </summary>
		private static bool PointInPolygon(PF[] points, PF position)
		{
			bool result = false;
			for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
			{
				// The half-open weight test counts a shared vertex once and skips horizontal
				// edges, so the division never has a zero divisor. Example: square
				// (0,0),(10,0),(10,10),(0,10) with point (5,5) crosses only the edge at X=10 to
				// its right, so the result is true.
				if ((((points[i].Y <= position.Y) && (position.Y < points[j].Y)) ||
					((points[j].Y <= position.Y) && (position.Y < points[i].Y))) &&
					(position.X < (points[j].X - points[i].X) * (position.Y - points[i].Y) / (points[j].Y - points[i].Y) + points[i].X))
					result = !result;
			}

			return result;
		}

		/// <summary>
		/// Returns the only fuel loading point, or null when there is none or more than one.
		/// </summary>
		public FuelLoadingPoint GetSingleFuelLoadingPoint()
		{
			FuelLoadingPoint result = null;
			foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
			{
				FuelLoadingPoint fuelLP = lp as FuelLoadingPoint;
				if (fuelLP != null)
				{
					if (result == null)
						result = fuelLP;
					else
						return null;
				}
			}
			return result;
		}

		/// <summary>
		/// Raises the <see cref="ResultsChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnResultsChanged(EventArgs e)
		{
			if (ResultsChanged != null)
				ResultsChanged(this, e);
		}

		/// <summary>
		/// Drops values for names no longer on the aircraft; when properties is false every point
		/// is reset to its default, otherwise current values stay and points without one read as 0.
		/// </summary>
		internal void NotifyTripAircraftChanged(bool properties)
		{
			// Keys are copied first because removing from a Dictionary while enumerating its keys
			// throws.
			string[] keys = new string[loadingPointValues.Count];
			loadingPointValues.Keys.CopyTo(keys, 0);
			foreach (string key in keys)
			{
				if (journey.Trip.Aircraft.LoadingPoints.Find(key) == null)
					loadingPointValues.Remove(key);
			}

			if (!properties)
			{
				foreach (LoadingPointBase lp in journey.Trip.Aircraft.LoadingPoints)
					loadingPointValues[lp.Name] = lp.DefaultValue;
			}

			UpdateWeightBalanceCalculations();
		}

		/// <summary>
		/// Clamps to zero and, for fuel, to capacity: -3 stores 0, and 120 into a 100 tank stores
		/// 100. Returns true only when the stored value changes; a point with no stored value
		/// counts as 0.
		/// </summary>
		public bool SetLoadingPointValue(LoadingPointBase loadingPoint, double value)
		{
			value = Math.Max(value, 0.0);

			FuelLoadingPoint flp = loadingPoint as FuelLoadingPoint;
			if (flp != null)
				value = Math.Min(value, flp.Capacity);

			double oldValue = GetLoadingPointValue(loadingPoint);
			if (value != oldValue)
			{
				loadingPointValues[loadingPoint.Name] = value;
				// Fuel is recomputed before weight and balance so that the rows use the new taxi
				// and cruise amounts.
				if (flp != null)
					UpdateFuelCalculations();
				UpdateWeightBalanceCalculations();
				return true;
			}

			return false;
		}

		public double GetLoadingPointValue(LoadingPointBase loadingPoint)
		{
			double value;
			// Names with no stored value read as 0.
			if (loadingPointValues.TryGetValue(loadingPoint.Name, out value))
				return value;
			return 0.0;
		}

		public WeightAndBalanceResults Results { get { return results; } }
	}

	/// <summary>
	/// Holds the five calculations from one rebuild and the limit flags derived from them.
	/// </summary>
	public class WeightAndBalanceResults
	{
		public List<WeightBalanceCalculationEntry> StartupEntries, TakeoffEntries,
			EmptyFuelEntries, FullFuelEntries, LandingEntries;
		public WeightBalanceCalculationEntry StartupResult, TakeoffResult,
			EmptyFuelResult, FullFuelResult, LandingResult;
		/// <summary>
		/// Set by UpdateWeightBalanceCalculations, which always sets LatEnvelopeValid to true.
		/// </summary>
		public bool LonEnvelopeValid, LatEnvelopeValid;
		public bool Overweight;

		internal WeightAndBalanceResults()
		{ }

		/// <summary>
		/// The calculations above as situations checked against the aircraft's envelope: at startup,
		/// takeoff and landing (null where there is no single fuel point), and with empty and full tanks.
		/// </summary>
		public WeightAndBalanceSituation Startup, Takeoff, Landing, EmptyFuel, FullFuel;

		/// <summary>
		/// The takeoff situation, or the startup one where there is no takeoff calculation.
		/// </summary>
		public WeightAndBalanceSituation InitialSituation
		{
			get { return Takeoff ?? Startup; }
		}

		/// <summary>
		/// True when the initial and landing situations lie within the longitudinal envelope.
		/// </summary>
		public bool AllLongitudinalWithinLimits
		{
			// Landing is also null when cruise fuel is zero, and then only the initial situation
			// is checked.
			get { return InitialSituation.LonEnvelopeValid && (Landing == null || Landing.LonEnvelopeValid); }
		}

		/// <summary>
		/// True when the initial and landing situations lie within the lateral limits.
		/// </summary>
		public bool AllLateralWithinLimits
		{
			get { return InitialSituation.LatEnvelopeValid && (Landing == null || Landing.LatEnvelopeValid); }
		}

		/// <summary>
		/// Takeoff is passed null when no takeoff result exists, so its situation is null too.
		/// </summary>
		internal void SetSituations(Aircraft aircraft)
		{
			Startup = CreateSituation(StartupEntries, aircraft);
			Takeoff = CreateSituation(TakeoffResult != null ? TakeoffEntries : null, aircraft);
			Landing = CreateSituation(LandingEntries, aircraft);
			EmptyFuel = CreateSituation(EmptyFuelEntries, aircraft);
			FullFuel = CreateSituation(FullFuelEntries, aircraft);
		}

		/// <summary>
		/// The first entry, the empty aircraft, becomes the situation's base and the rest its
		/// entries, so a non-null list needs at least one entry.
		/// </summary>
		private static WeightAndBalanceSituation CreateSituation(List<WeightBalanceCalculationEntry> entries, Aircraft aircraft)
		{
			if (entries == null)
				return null;
			WeightAndBalanceSituation situation = new WeightAndBalanceSituation(entries[0]);
			situation.Entries.AddRange(entries.GetRange(1, entries.Count - 1));
			situation.UpdateTotal(aircraft);
			return situation;
		}
	}
}
