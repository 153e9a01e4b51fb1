/*
 * Looks up per-currency display and storage rules in a fixed table indexed by CurrencyType,
 * formats amounts for display, and packs them into 16-bit integers. The static constructor fills
 * the table once, and GetCurrency is the single lookup. The other methods fall back to defaults, a
 * multiplier of 100 and the "{0:n2}" format, when the lookup returns null. GetCurrencyFromCountry
 * maps two-letter country codes to a currency type and gives pound sterling for any code it does
 * not list. Serializing and deserializing must use the same currency type, because the multiplier
 * it selects decides how the stored integer is scaled.
 */
using System;

namespace Garvelix.Aviation
{
    public class CurrencyInformation
    {
        static CurrencyInformation()
        {
            // Slots are addressed by the numeric value of CurrencyType, so each entry's index must
            // match its enum value. Slot 11 is left null and looks up as unknown.
            information = new CurrencyInformation[20];
            // The last argument is the serialization multiplier: 100 stores hundredths, and 1
            // stores whole units.
            information[0] = new CurrencyInformation(
                CurrencyType.PoundSterling, "GBP", "Pound Sterling", "£{0:n2}", 100);
            information[1] = new CurrencyInformation(
                CurrencyType.USDollar, "USD", "US Dollar", "${0:n2}", 100);
            information[2] = new CurrencyInformation(
                CurrencyType.AustralianDollar, "AUD", "Australian Dollar", "${0:n2}", 100);
            information[3] = new CurrencyInformation(
                CurrencyType.CanadianDollar, "CAD", "Canadian Dollar", "${0:n2}", 100);
            information[4] = new CurrencyInformation(
                CurrencyType.Euro, "EUR", "Euro", "€{0:n2}", 100);
            information[5] = new CurrencyInformation(
                CurrencyType.SouthAfricanRand, "ZAR", "South African Rand", "R{0:n0}", 100);
            information[6] = new CurrencyInformation(
                CurrencyType.SwissFranc, "CHF", "Swiss Franc", "CHF {0:n2}", 100);
            information[7] = new CurrencyInformation(
                CurrencyType.NewZealandDollar, "NZD", "New Zealand Dollar", "${0:n2}", 100);
            information[8] = new CurrencyInformation(
                CurrencyType.IcelandicKrona, "ISK", "Icelandic Krona", "kr{0:n2}", 100);
            information[9] = new CurrencyInformation(
                CurrencyType.NorwegianKrone, "NOK", "Norwegian Krone", "kr{0:n2}", 100);
            // The forint, and further down the shilling and the dinar, use a multiplier of 1, so
            // fractions are rounded away when stored.
            information[10] = new CurrencyInformation(
                CurrencyType.HungarianForint, "HUF", "Hungarian Forint", "Ft{0:n0}", 1);
            information[12] = new CurrencyInformation(
                CurrencyType.CzechKoruna, "CZK", "Czech Koruna", "{0:n2}Kč", 100);
            information[13] = new CurrencyInformation(
                CurrencyType.DanishKrone, "DKK", "Danish Krone", "kr{0:n2}", 100);
            information[14] = new CurrencyInformation(
                CurrencyType.SwedishKrona, "SEK", "Swedish Krona", "kr{0:n2}", 100);
            information[15] = new CurrencyInformation(
                CurrencyType.PolishZloty, "PLN", "Polish Zloty", "zł{0:n2}", 100);
            information[16] = new CurrencyInformation(
                CurrencyType.BosnianConvertibleMarka, "BAM", "Bosnian Convertible Marka", "KM{0:n2}", 100);
            information[17] = new CurrencyInformation(
                CurrencyType.RomanianLeu, "RON", "Romanian Leu", "lei{0:n2}", 100);
            information[18] = new CurrencyInformation(
                CurrencyType.KenyanShilling, "KES", "Kenyan Shilling", "KSh{0:n0}", 1);
            information[19] = new CurrencyInformation(
                CurrencyType.SerbianDinar, "RSD", "Serbian Dinar", "РСД{0:n2}", 1);
        }


        public CurrencyInformation(CurrencyType type, string identifier, string description, string formatString, int serializationMultiplier)
        {
            Type = type;
            Identifier = identifier;
            Description = description;
            FormatString = formatString;
            SerializationMultiplier = serializationMultiplier;
        }


        /// <summary>
        /// These are public writable fields, so changing one on a table entry affects every later
        /// lookup of that currency.
        /// </summary>
        public CurrencyType Type;
        public string Identifier;
        public string Description;
        public string FormatString;
        public int SerializationMultiplier;


        public static ushort SerializeCurrencyValue(CurrencyType currencyType, decimal value)
        {
            var info = GetCurrency(currencyType);
            var multiplier = info != null ? info.SerializationMultiplier : 100;
            // For example, 12.34 GBP times 100 gives 1234. Math.Round on decimal rounds halves to
            // even, so 12.345 becomes 1234.5 and then 1234. Only 0 to 65535 units of the
            // multiplier round-trip, which is 0 to 655.35 for a multiplier of 100.
            var result = (ushort)(int)Math.Round(value * multiplier);
            return result;
        }

        
        public static decimal DeserializeCurrencyValue(CurrencyType currencyType, ushort value)
        {
            var info = GetCurrency(currencyType);
            var multiplier = info != null ? info.SerializationMultiplier : 100;
            // Reverses SerializeCurrencyValue: 1234 with a multiplier of 100 gives 12.34.
            return (decimal)value / multiplier;
        }


        public static CurrencyInformation GetCurrency(CurrencyType type)
        {
            // The bounds check and the null check together make out-of-range values and the empty
            // slot return null instead of throwing.
            if ((byte)type < information.Length && information[(int)type] != null)
                return information[(int)type];
            return null;
        }


        static CurrencyInformation[] information;


        public static string FormatCurrency(CurrencyType currency, decimal value)
        {
            var info = GetCurrency(currency);
            // Group and decimal separators come from the current culture; Euro 1234.5 under a
            // culture with comma grouping gives "€1,234.50".
            return info != null ? string.Format(info.FormatString, value) : string.Format("{0:n2}", value);
        }


        public static CurrencyType GetCurrencyFromCountry(string countryCode)
        {
            // Matching is exact and case-sensitive, so "us" or a null code falls through to the
            // default.
            switch (countryCode)
            {
                case "US": return CurrencyType.USDollar;
                case "NZ": return CurrencyType.NewZealandDollar;
                case "ZA": return CurrencyType.SouthAfricanRand;
                case "CA": return CurrencyType.CanadianDollar;
                case "AU": return CurrencyType.AustralianDollar;
                case "CH": return CurrencyType.SwissFranc;
                case "AT":
                case "BE":
                case "CY":
                case "EE":
                case "FI":
                case "FR":
                case "DE":
                case "GR":
                case "IE":
                case "IT":
                case "LU":
                case "MT":
                case "NL":
                case "PT":
                case "SK":
                case "SI":
                case "ES":
                case "LT":
                case "LV":
                case "SM":
                case "VA":
                // All of these codes share the single Euro return.
                case "HR": return CurrencyType.Euro;
                case "IS": return CurrencyType.IcelandicKrona;
                case "NO": return CurrencyType.NorwegianKrone;
                case "HU": return CurrencyType.HungarianForint;
                case "CZ": return CurrencyType.CzechKoruna;
                case "DK":
                case "GL": return CurrencyType.DanishKrone;
                case "SE": return CurrencyType.SwedishKrona;
                case "PL": return CurrencyType.PolishZloty;
                case "BA": return CurrencyType.BosnianConvertibleMarka;
                case "RO": return CurrencyType.RomanianLeu;
                case "KE": return CurrencyType.KenyanShilling;
                case "RS": return CurrencyType.SerbianDinar;
            }
            // Any unlisted code, including "GB", ends up here.
            return CurrencyType.PoundSterling;
        }
    }
}
