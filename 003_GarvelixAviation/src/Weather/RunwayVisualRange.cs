using System;
using System.Globalization;

namespace Garvelix.Aviation.Weather
{
	/// <summary>
	/// Contains decoded information regarding runway visual range.
	/// </summary>
	public class RunwayVisualRange
	{
		private RunwayVisualRange() { }

		/// <summary>
		/// Gets the instance decoded from a raw RVR string.
		/// </summary>
		/// <param name="data">A string containing RVR information.</param>
		/// <returns></returns>
		internal static RunwayVisualRange Parse(string data)
		{
			// Drops the leading letter before the runway identifier, e.g. "R24L/1200" gives "24L".
			data = data.Substring(1);

			string number = data.Substring(0, data.IndexOf('/'));
			string rawValue = data.Substring(data.IndexOf('/') + 1);

			// A trailing FT marks the value as feet, converted below to metres with 0.3048;
			// despite its name the flag is true for feet.
			bool isMetric = rawValue.EndsWith("FT");
			if (isMetric)
				rawValue = rawValue.Substring(0, rawValue.Length - 2);

			RunwayVisualRangeTendency tendency = RunwayVisualRangeTendency.NoChange;
			// N means no change and is just removed.
			if (rawValue.EndsWith("N")) rawValue = rawValue.Substring(0, rawValue.Length - 1);
			else if (rawValue.EndsWith("U"))
			{
				tendency = RunwayVisualRangeTendency.Up;
				rawValue = rawValue.Substring(0, rawValue.Length - 1);
			}
			else if (rawValue.EndsWith("D"))
			{
				tendency = RunwayVisualRangeTendency.Down;
				rawValue = rawValue.Substring(0, rawValue.Length - 1);
			}

			// Stays NaN when no upper value is given.
			double topValue = double.NaN;
			RunwayVisualRangeValueQuantifier topQuantifier =
				RunwayVisualRangeValueQuantifier.Exactly;

			// A V splits lower and upper values; the upper part is parsed first and then cut off.
			if (rawValue.IndexOf('V') != -1)
			{
				string rawTopValue = rawValue.Substring(rawValue.IndexOf('V') + 1);
				if (rawTopValue.StartsWith("P") ||
					rawTopValue.StartsWith("M"))
				{
					topQuantifier = rawTopValue.StartsWith("P") ?
						RunwayVisualRangeValueQuantifier.MoreThan :
						RunwayVisualRangeValueQuantifier.LessThan;
					rawTopValue = rawTopValue.Substring(1);
				}

				// Returns null rather than throwing when a number cannot be parsed.
				if (!TryParseDouble(rawTopValue, out topValue))
					return null;

				if (isMetric)
					topValue *= 0.3048;

				rawValue = rawValue.Substring(0, rawValue.IndexOf('V'));
			}

			RunwayVisualRangeValueQuantifier quantifier =
				RunwayVisualRangeValueQuantifier.Exactly;

			if (rawValue.StartsWith("P") ||
				rawValue.StartsWith("M"))
			{
				quantifier = rawValue.StartsWith("P") ?
					RunwayVisualRangeValueQuantifier.MoreThan :
					RunwayVisualRangeValueQuantifier.LessThan;
				rawValue = rawValue.Substring(1);
			}

			double value;
			if (!TryParseDouble(rawValue, out value))
				return null;

			if (isMetric)
				value *= 0.3048;

			return new RunwayVisualRange
			{
				RunwayIdentifier = number,
				UpperValueQuantifier = topQuantifier,
				UpperValueInMetres = topValue,
				ValueQuantifier = quantifier,
				ValueInMetres = value,
				Tendency = tendency
			};
		}

		private static bool TryParseDouble(string input, out double result)
		{
			return double.TryParse(input, NumberStyles.Number, CultureInfo.InvariantCulture, out result);
		}

		/// <summary>
		/// Gets the identifier of a runway (e.g. 01L or 36).
		/// </summary>
		public string RunwayIdentifier { get; private set; }

		/// <summary>
		/// Gets the runway visual range value in metres.
		/// </summary>
		public double ValueInMetres { get; private set; }

		/// <summary>
		/// Gets the upper value of <see cref="ValueInMetres"/>  such that the visual range
		/// is bounded by <see cref="ValueInMetres"/> and <see cref="UpperValueInMetres"/>.
		/// </summary>
		public double UpperValueInMetres { get; private set; }

		/// <summary>
		/// Gets a value indicating how the <see cref="UpperValueInMetres"/> value relates to the
		/// quantifier of <see cref="ValueInMetres"/>.
		/// </summary>
		public RunwayVisualRangeValueQuantifier UpperValueQuantifier { get; private set; }

		/// <summary>
		/// Gets a value indicating whether <see cref="ValueInMetres"/> is to be interpreted as
		/// an exact value or as a threshold value.
		/// </summary>
		public RunwayVisualRangeValueQuantifier ValueQuantifier { get; private set; }

		/// <summary>
		/// Gets a value describing the observation of the visibility compared to the previous
		/// measurements, if any, or <see cref="RunwayVisualRangeTendency.NoChange"/>.
		/// </summary>
		public RunwayVisualRangeTendency Tendency { get; private set; }
	}
}
