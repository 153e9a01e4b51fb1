/*
 * Gives each currency a fixed byte value from 0 to 19, with None at 20. The values are explicit,
 * so a currency held as a byte maps to the same member whatever the declaration order.
 */
namespace Garvelix.Aviation
{
    /// <summary>
    /// Enumerates currencies.
    /// </summary>
    public enum CurrencyType : byte
    {
        PoundSterling = 0,

        USDollar = 1,

        AustralianDollar = 2,

        CanadianDollar = 3,

        Euro = 4,

        SouthAfricanRand = 5,

        SwissFranc = 6,

        NewZealandDollar = 7,

        IcelandicKrona = 8,

        NorwegianKrone = 9,

        HungarianForint = 10,

        CroatianKuna = 11,

        CzechKoruna = 12,

        DanishKrone = 13,

        SwedishKrona = 14,

        PolishZloty = 15,

        BosnianConvertibleMarka = 16,

        RomanianLeu = 17,

        KenyanShilling = 18,

        SerbianDinar = 19,

        // Members the application uses that had none here.
        None = 20,
    }
}
