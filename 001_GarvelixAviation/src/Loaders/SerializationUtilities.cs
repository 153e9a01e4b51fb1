/*
 * Helpers for counting sequences and for converting numbers to and from invariant-culture text,
 * with NaN and empty text standing for a missing value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Garvelix.Aviation.Loaders
{
	public static class SerializationUtilities
	{
		/// <summary>
		/// Counts by enumerating every element, which consumes a one-shot sequence.
		/// </summary>
		public static Int32 GetEnumCount(IEnumerable ie)
		{
			int result = 0;
			var enumerator = ie.GetEnumerator();
			while (enumerator.MoveNext())
				result++;
			return result;
		}

        /// <summary>
        /// Arrays and List&lt;T&gt; are counted directly; any other sequence is enumerated in full.
        /// </summary>
        public static Int32 GetEnumCount<T>(IEnumerable<T> ie)
        {
            {
                var e = ie as T[];
                if (e != null)
                    return e.Length;
            }

            {
                var e = ie as List<T>;
                if (e != null)
                    return e.Count;
            }

            int result = 0;
            var enumerator = ie.GetEnumerator();
            while (enumerator.MoveNext())
                result++;
            return result;
        }

		public static String ConvertToString(float value)
		{
            return ConvertToString(value, 2);
		}

        /// <summary>
        /// Formats with a fixed number of decimals, so 12.5 with 2 places gives 12.50. NaN gives
        /// empty text, which ParseFloat turns back into NaN.
        /// </summary>
        public static String ConvertToString(float value, int decimalPlaces)
        {
            if (Single.IsNaN(value))
                return String.Empty;
            return value.ToString("f" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

		public static float ParseFloat(String value)
		{
			if (value.Length == 0)
                return Single.NaN;
			return float.Parse(value, CultureInfo.InvariantCulture);
		}

        /// <summary>
        /// Only this overload maps NaN to empty text; the overload that takes decimal places
        /// formats the value as it is.
        /// </summary>
        public static String ConvertToString(double value)
        {
            if (Double.IsNaN(value))
                return String.Empty;
            return ConvertToString(value, 2);
        }

        public static String ConvertToString(double value, int decimalPlaces)
        {
            return value.ToString("f" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        public static double ParseDouble(String value)
        {
            if (value.Length == 0)
                return Double.NaN;
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        public static String ConvertToString(decimal value)
		{
            return ConvertToString(value, 2);
        }

        public static String ConvertToString(decimal value, int decimalPlaces)
		{
            return value.ToString("f" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Unlike ParseFloat and ParseDouble, this treats empty text not as missing but as text
        /// that fails to parse.
        /// </summary>
        public static decimal ParseDecimal(String value)
		{
			return decimal.Parse(value, CultureInfo.InvariantCulture);
		}
	}
}
