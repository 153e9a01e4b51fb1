namespace Garvelix.Aviation
{
    public enum CurrencyType : byte
    {
        /// <summary>
        /// Values are fixed byte codes; changing one changes how stored currency values are read.
        /// </summary>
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
    }
}
