using System.Collections.Generic;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation;

/// <summary>Represents an ICAO country code.</summary>
public class IcaoCountry
{
	/// <summary>Cache of ICAO countries.</summary>
	private static IcaoCountry[] countries;

	/// <summary>Name of ICAO country.</summary>
	public string Name;

	/// <summary>ICAO country code.</summary>
	public string Code;

	/// <summary>Constructor for a new instance.</summary>
	/// <param name="name">Name.</param>
	/// <param name="code">ICAO country code.</param>
	public IcaoCountry(string name, string code)
	{
		Name = name;
		Code = code;
	}

	/// <summary>Gets all ICAO countries in which airfields are present.</summary>
	/// <param name="airfieldManager">Airfield manager.</param>
	/// <returns>A list of ICAO countries.</returns>
	public static IEnumerable<IcaoCountry> GetUsedIcaoCountries(AerodromeManager airfieldManager)
	{
		Dictionary<string, bool> usedCountries = new Dictionary<string, bool>();
		foreach (Aerodrome af in airfieldManager)
		{
			if (af.IcaoEntity == null) continue;
			// Identifiers always have four characters, so the two-letter prefix is always present
			// and is taken as the country code.
			string code = af.IcaoEntity.Identifier.Substring(0, 2);
			// The dictionary serves only as a set; repeated prefixes overwrite the same entry.
			usedCountries[code] = true;
		}
		List<IcaoCountry> usedIcaoCountries = new List<IcaoCountry>();
		// The result keeps the order of the Countries table, not the order in which aerodromes
		// were visited.
		foreach (IcaoCountry co in Countries)
		{
			// Prefixes that have no entry in the table are dropped, so aerodromes from unlisted
			// countries add nothing to the result.
			if (usedCountries.ContainsKey(co.Code)) usedIcaoCountries.Add(co);
		}
		return usedIcaoCountries;
	}

	/// <summary>Gets ICAO countries.</summary>
	public static IcaoCountry[] Countries
	{
		get
		{
			// The table is built on first use. Two threads arriving together may each build one,
			// and the last assignment wins; the contents are the same either way.
			if (countries == null)
			{
				countries = new IcaoCountry[] {
					new IcaoCountry("Albania", "LA"),
					new IcaoCountry("Algeria", "DA"),
					new IcaoCountry("Austria", "LO"),
					new IcaoCountry("Belarus", "UM"),
					new IcaoCountry("Belgium", "EB"),
					new IcaoCountry("Bosnia and Herzegovina", "LQ"),
					new IcaoCountry("Bulgaria", "LB"),
					new IcaoCountry("Croatia", "LD"),
					new IcaoCountry("Cyprus", "LC"),
					new IcaoCountry("Czech Republic", "LK"),
					new IcaoCountry("Denmark", "EK"),
					new IcaoCountry("Estonia", "EE"),
					new IcaoCountry("Finland", "EF"),
					new IcaoCountry("France", "LF"),
					new IcaoCountry("Georgia", "UG"),
					new IcaoCountry("Germany", "ED"),
					new IcaoCountry("Greece", "LG"),
					new IcaoCountry("Greenland", "BG"),
					new IcaoCountry("Hungary", "LH"),
					new IcaoCountry("Iceland", "BI"),
					new IcaoCountry("Ireland", "EI"),
					new IcaoCountry("Italy", "LI"),
					new IcaoCountry("Latvia", "EV"),
					new IcaoCountry("Lithuania", "EY"),
					new IcaoCountry("North Macedonia", "LW"),
					new IcaoCountry("Malta", "LM"),
					new IcaoCountry("Moldova", "LU"),
					new IcaoCountry("Morocco", "GM"),
					new IcaoCountry("Netherlands", "EH"),
					new IcaoCountry("Norway", "EN"),
					new IcaoCountry("Poland", "EP"),
					new IcaoCountry("Portugal", "LP"),
					new IcaoCountry("Romania", "LR"),
					new IcaoCountry("Serbia and Montenegro", "LY"),
					new IcaoCountry("Slovakia", "LZ"),
					new IcaoCountry("Slovenia", "LJ"),
					new IcaoCountry("Spain", "LE"),
					new IcaoCountry("Sweden", "ES"),
					new IcaoCountry("Switzerland", "LS"),
					new IcaoCountry("Turkey", "LT"),
					new IcaoCountry("Ukraine", "UK"),
					new IcaoCountry("United Kingdom", "EG")
				};
			}
			return countries;
		}
	}

	/// <summary>Gets the ICAO country code of an ICAO identifier (a FIR or aerodrome): its two-letter prefix.</summary>
	public static string GetCountryCodeFromIdentifier(string identifier) => identifier.Substring(0, 2);

	/// <summary>Finds ICAO country by code.</summary>
	/// <param name="code">Code.</param>
	/// <returns>An ICAO country, or null if not found.</returns>
	public static IcaoCountry Find(string code)
	{
		foreach (IcaoCountry co in Countries)
		{
			// The comparison is exact and case-sensitive, so "li" does not find Italy. A null code
			// returns null.
			if (co.Code == code) return co;
		}
		return null;
	}

	/// <summary>String representation of ICAO country.</summary>
	/// <returns>String.</returns>
	public override string ToString() => Code + ", " + Name;
}
