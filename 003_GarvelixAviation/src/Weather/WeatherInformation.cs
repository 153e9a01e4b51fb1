/*
 * Turns a weather group such as '-SHRA' or 'VCFG' into one entry per phenomenon, each carrying the
 * strength, descriptor and location flags in force when it was read. Two static tables, built once
 * in the static constructor, map two-letter codes to phenomena and descriptors. Parse walks the
 * group two characters at a time against these tables. ToString builds a readable phrase from an
 * entry's fields.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace Garvelix.Aviation.Weather
{
	public class WeatherInformation
	{
		/// <summary>
		/// Several codes can map to the same value; both PE and PL give IcePellets.
		/// </summary>
		private static Dictionary<string, WeatherType> weatherTypes;
		private static Dictionary<string, WeatherVariant> weatherVariants;

		static WeatherInformation()
		{
			weatherTypes = new Dictionary<string, WeatherType>();
			weatherVariants = new Dictionary<string, WeatherVariant>();

			weatherTypes["DZ"] = WeatherType.Drizzle;
			weatherTypes["RA"] = WeatherType.Rain;
			weatherTypes["SN"] = WeatherType.Snow;
			weatherTypes["GR"] = WeatherType.Hail;
			weatherTypes["SQ"] = WeatherType.Squalls;
			weatherTypes["GS"] = WeatherType.SmallHail;
			weatherTypes["SG"] = WeatherType.SnowGrains;
			weatherTypes["IC"] = WeatherType.DiamondDust;
			weatherTypes["PE"] = WeatherType.IcePellets;
			weatherTypes["PL"] = WeatherType.IcePellets;
			weatherTypes["BR"] = WeatherType.Mist;
			weatherTypes["FG"] = WeatherType.Fog;
			weatherTypes["FU"] = WeatherType.Smoke;
			weatherTypes["HZ"] = WeatherType.Haze;
			weatherTypes["VA"] = WeatherType.VolcanicAsh;
			weatherTypes["DU"] = WeatherType.WidespreadDust;
			weatherTypes["SA"] = WeatherType.Sand;
			weatherTypes["SS"] = WeatherType.Sandstorm;
			weatherTypes["DS"] = WeatherType.Duststorm;
			weatherTypes["FC"] = WeatherType.FunnelCloud;
			weatherTypes["SH"] = WeatherType.Showers;
			weatherTypes["TS"] = WeatherType.Thunderstorm;
			weatherTypes["UP"] = WeatherType.UnknownPrecipitation;
			weatherTypes["PO"] = WeatherType.DustDevil;

			weatherVariants["MI"] = WeatherVariant.Shallow;
			weatherVariants["BC"] = WeatherVariant.Patches;
			weatherVariants["PR"] = WeatherVariant.PartialCoveringAerodrome;
			weatherVariants["DR"] = WeatherVariant.Drifting;
			weatherVariants["BL"] = WeatherVariant.Blowing;
			weatherVariants["FZ"] = WeatherVariant.Supercooled;
		}

		private WeatherStrength strength;
		private WeatherVariant variant;
		private WeatherType type;
		private bool vicinity;
		private bool recent;

		/// <summary>
		/// Instances are created only through Parse.
		/// </summary>
		private WeatherInformation(WeatherStrength strength, WeatherVariant variant, WeatherType type, bool vicinity, bool recent)
		{
			this.strength = strength;
			this.variant = variant;
			this.type = type;
			this.vicinity = vicinity;
			this.recent = recent;
		}

		public static WeatherInformation[] Parse(string weatherData)
		{
			List<WeatherInformation> infos = new List<WeatherInformation>();
			WeatherVariant variant = WeatherVariant.Normal;
			WeatherStrength strength = WeatherStrength.Moderate;
			bool vicinity = false;
			bool recent = false;

			// The vicinity prefix is checked before the recent one, so a group starting VCRE sets
			// both flags.
			if (weatherData.StartsWith("VC"))
			{
				vicinity = true;
				weatherData = weatherData.Substring(2);
			}

			if (weatherData.StartsWith("RE"))
			{
				recent = true;
				weatherData = weatherData.Substring(2);
			}
			
			// A '-' or '+' sets the strength, and a descriptor sets the variant, for every later
			// phenomenon in the group; '+SHRA' yields Heavy Showers and Heavy Rain, and 'FZFG'
			// yields Supercooled Fog.
			for (int i = 0; i < weatherData.Length; i++)
			{
				if (weatherData[i] == '-')
					strength = WeatherStrength.Light;
				else if (weatherData[i] == '+')
					strength = WeatherStrength.Heavy;
				else
				{
					WeatherVariant weatherVariant;

					if (weatherVariants.TryGetValue(weatherData.Substring(i, 2), out weatherVariant))
					{
						variant = weatherVariant;
						// This increment and the loop's own increment together consume the
						// two-letter code.
						i++;
					}
					else
					{
						WeatherType weatherType;

						if (weatherTypes.TryGetValue(weatherData.Substring(i, 2), out weatherType))
						{
							infos.Add(new WeatherInformation(strength, variant, weatherType, vicinity, recent));
							i++;
						}
						else
						{
							// An unrecognised pair is skipped as a whole, with a pause first when
							// a debugger is attached.
							if (Debugger.IsAttached)
								Debugger.Break();
							i++;
						}
					}
				}
			}

			return infos.ToArray();
		}

		/// <summary>
		/// Moderate strength and Normal variant are omitted. Recent heavy supercooled rain in the
		/// vicinity reads 'Recent Heavy Supercooled', then the friendly rain name, then ' in
		/// vicinity'.
		/// </summary>
		public override string ToString()
		{
			string info = string.Empty;

			if (this.Recent)
				info += "Recent ";

			if (this.Strength != WeatherStrength.Moderate)
				info += this.Strength.ToString() + " ";

			if (this.Variant != WeatherVariant.Normal)
				info += this.Variant.ToString() + " ";

			info += Obstruction.GetFriendlyEnum(typeof(WeatherType), this.Type);

			if (this.Vicinity)
				info += " in vicinity";

			return info;
		}

		public bool Recent
		{
			get { return this.recent; }
		}

		public bool Vicinity
		{
			get { return this.vicinity; }
		}

		public WeatherStrength Strength
		{
			get { return this.strength; }
		}

		public WeatherVariant Variant
		{
			get { return this.variant; }
		}

		public WeatherType Type
		{
			get { return this.type; }
		}
	}
}
