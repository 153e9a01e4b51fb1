/*
 * Helpers for counting sequences and for converting numbers to and from invariant-culture text,
 * where an empty string stands for a missing float or double (NaN).
 */
using System.Collections.Generic;
using System.Collections;
using System.Globalization;

namespace Garvelix.Aviation.Loaders;

public static class SerializationUtilities
{
	/// <summary>
	/// Counts by walking the whole enumerator, so a sequence that can be enumerated only once is
	/// used up.
	/// </summary>
	public static int GetEnumCount(IEnumerable ie)
	{
		int result = 0;
		
		IEnumerator enumerator = ie.GetEnumerator();
		while (enumerator.MoveNext())
		{
			result++;
		}
		
		return result;
	}
	
	/// <summary>
	/// Arrays and List&lt;T&gt; give their length directly; any other sequence is walked item by
	/// item.
	/// </summary>
	public static int GetEnumCount<T>(this IEnumerable<T> ie)
	{
		if (ie is T[] == true)
		{
			return (ie as T[]).Length;
		}
		
		if (ie is List<T> == true)
		{
			return (ie as List<T>).Count;
		}
		
		int result = 0;
		
		IEnumerator<T> enumerator = ie.GetEnumerator();
		while (enumerator.MoveNext())
		{
			result++;
		}
		
		return result;
	}

	public static string ConvertToString(float value)
	{
		return ConvertToString(value, 2);
	}
	
	public static string ConvertToString(float value, int decimalPlaces)
	{
		// NaN becomes an empty string, which ParseFloat turns back into NaN. Other values use
		// fixed-point format, e.g. with 2 places 1.5 gives "1.50".
		return float.IsNaN(value) == true ? string.Empty : value.ToString("f" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
	}
	
	public static float ParseFloat(string value)
	{
		return value.Length == 0 ? float.NaN : float.Parse(value, CultureInfo.InvariantCulture);
	}
	
	/// <summary>
	/// NaN is handled only here; the two-argument overload formats whatever it is given.
	/// </summary>
	public static string ConvertToString(double value)
	{
		if (double.IsNaN(value))
			return string.Empty;

		return ConvertToString(value, 2);
	}
	
	public static string ConvertToString(double value, int decimalPlaces)
	{
		return value.ToString("f" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
	}
	
	public static double ParseDouble(string value)
	{
		return value.Length == 0 ? double.NaN : double.Parse(value, CultureInfo.InvariantCulture);
	}

	public static string ConvertToString(decimal value)
	{
		return ConvertToString(value, 2);
	}
	
	public static string ConvertToString(decimal value, int decimalPlaces)
	{
		return value.ToString("f" + decimalPlaces.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
	}
	
	/// <summary>
	/// Unlike ParseFloat and ParseDouble, an empty string is not mapped to a missing value and is
	/// passed to decimal.Parse as is.
	/// </summary>
	public static decimal ParseDecimal(string value)
	{
		return decimal.Parse(value, CultureInfo.InvariantCulture);
	}
}
